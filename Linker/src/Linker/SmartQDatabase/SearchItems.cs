/*
 * Describes one search category whose ShortcutList XmlSerializer writes as a ShortcutList element
 * holding Shortcut elements. Its tree view and tree node are XmlIgnore runtime links, so they are
 * not persisted and must be assigned again after loading.
 */
using System.Windows.Forms;

namespace Linker.SmartQDatabase 
{
    /// <summary>
    /// 表示一个搜索分类。
    /// </summary>
    public class SearchItems 
    {
        /// <summary>
        /// 构造一个类的新实例。
        /// </summary>
        public SearchItems()
        {
            // Creating the list here gives a freshly constructed instance an empty Shortcuts
            // collection rather than null.
            _Shortcuts = new ShortcutList();
        }

        /// <summary>
        /// 该分类所在的树视图。
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public Linker.CustomControls.QBoxTreeView MyTreeView
        {
            set
            {
                _MyTreeView = value;
            }
            get
            {
                return _MyTreeView;
            }
        }
        private Linker.CustomControls.QBoxTreeView _MyTreeView = null;

        /// <summary>
        /// 该分类的节点。
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TreeNode MyTreeNode
        {
            set
            {
                _MyTreeNode = value;
            }
            get
            {
                return this._MyTreeNode;
            }
        }
        private TreeNode _MyTreeNode = null;

        /// <summary>
        /// 获取搜索列表里所有搜索项目的列表。
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        [System.Xml.Serialization.XmlArray("ShortcutList")]
        public ShortcutList Shortcuts
        {
            set
            {
                // The setter accepts any value, including null, and replaces the reference, so
                // code holding the previous list no longer sees this category's shortcuts.
                _Shortcuts = value;
            }
            get
            {
                return _Shortcuts;
            }
        }
        /// <summary>
        /// 所有搜索项目的列表。
        /// </summary>
        private ShortcutList _Shortcuts = null;

    }

}
