/*
 * Keeps a list of shortcuts that is written to XML as a "ShortcutList" array of "Shortcut"
 * elements. It also holds a tree view and a tree node, which are marked XmlIgnore and so stay out
 * of the saved XML. PopulateMyDataTable rebuilds the list's data table from the shortcuts and
 * links each shortcut to its new row.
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
    public class DoNotWatchItems
    {
        QBoxTreeView _myTreeView;
        TreeNode _myTreeNode;
        ShortcutList _shortcuts;
        public DoNotWatchItems()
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
        /// The rows are cleared first, so calling this again rebuilds the table instead of adding
        /// duplicate rows. Each row is stored on its shortcut before it joins the table, so the
        /// shortcut and its row stay paired; an empty list leaves an empty table.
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
