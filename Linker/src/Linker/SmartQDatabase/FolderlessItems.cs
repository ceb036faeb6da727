/*
 * Keeps the shortcuts that have no folder, serialized as a "ShortcutList" array of "Shortcut"
 * elements, together with a tree view and tree node marked XmlIgnore. PopulateMyDataTable
 * refreshes the list's data table so it matches the shortcuts.
 */
namespace Linker.SmartQDatabase
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Resources;
    using System.Windows.Forms;
    using Linker;
    using Linker.Classes;
    using Linker.CustomControls;
    using LinkerUtil;
    using System.Xml.Serialization;
    public class FolderlessItems
    {
        QBoxTreeView _myTreeView;
        TreeNode _myTreeNode;
        ShortcutList _shortcuts;
        public FolderlessItems()
        {
            _shortcuts = new ShortcutList();
        }
        [XmlIgnore]
        public QBoxTreeView MyTreeView
        {
            get
            {
                return _myTreeView;
            }
            set
            {
                _myTreeView = value;
            }
        }
        [XmlIgnore]
        public TreeNode MyTreeNode
        {
            get
            {
                return _myTreeNode;
            }
            set
            {
                _myTreeNode = value;
            }
        }
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut"), XmlArray("ShortcutList")]
        public ShortcutList Shortcuts
        {
            get
            {
                return _shortcuts;
            }
            set
            {
                _shortcuts = value;
            }
        }
        /// <summary>
        /// Clearing first keeps repeated calls from piling up rows; for three shortcuts the table
        /// ends with exactly three rows. Each shortcut gets a reference to the row made from it, so
        /// later code can reach the row from the shortcut.
        /// </summary>
        public void PopulateMyDataTable()
        {
            Shortcuts.MyDataTable.Rows.Clear();
            foreach (Shortcut s in Shortcuts)
            {
                DataRow dr = Shortcuts.MyDataTable.NewRow();
                Shortcut.PopulateDataRow(dr, s);
                s.MyDataRow = dr;
                Shortcuts.MyDataTable.Rows.Add(dr);
            }
        }
    }
}
