/*
 * Holds the shortcuts that carry tags and copies them into a grid data table.
 * SmartQDatabase.RefreshTaggedItems refills Shortcuts from the QBox tree and the folderless items.
 * PopulateMyDataTable builds rows only from that list, so it has to run after each refill for the
 * table to match.
 */
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Linker.CustomControls;
using LinkerUtil;

namespace Linker.SmartQDatabase
{
    /// <summary>
    /// The Tagged node in SmartQDatabase.xml
    /// </summary>
    public class TaggedItems
    {
        #region "Private fields"

        private QBoxTreeView _myTreeView;
        private TreeNode _myTreeNode;
        private ShortcutList _shortcuts;

        #endregion

        #region "Constructor"

        public TaggedItems()
        {
            _shortcuts = new ShortcutList();
        }

        #endregion

        #region "Get and set"

        [XmlIgnore]
        public QBoxTreeView MyTreeView
        {
            get { return this._myTreeView; }
            set { this._myTreeView = value; }
        }

        [XmlIgnore]
        public TreeNode MyTreeNode
        {
            get { return this._myTreeNode; }
            set { this._myTreeNode = value; }
        }

        /// <summary>
        /// Written to XML as a ShortcutList element with one Shortcut element per entry, while the
        /// tree view and node above stay out of the XML.
        /// </summary>
        [XmlArray("ShortcutList")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        public ShortcutList Shortcuts
        {
            get { return this._shortcuts; }
            set { this._shortcuts = value; }
        }

        #endregion

        #region "Populate the GridView DataTable"

        public void PopulateMyDataTable()
        {
            // Clearing first keeps repeated calls from adding the same rows twice.
            _shortcuts.MyDataTable.Rows.Clear();
            foreach (Shortcut sc in this.Shortcuts)
            {
                DataRow sdr = _shortcuts.MyDataTable.NewRow();
                Shortcut.PopulateDataRow(sdr, sc);
                // Links each shortcut to its own row in the table.
                sc.MyDataRow = sdr;
                _shortcuts.MyDataTable.Rows.Add(sdr);
            }
        }

        #endregion
    }
}
