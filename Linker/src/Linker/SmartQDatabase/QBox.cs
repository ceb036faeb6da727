/*
 * Holds the root folder, saved in XML as "SmartQLinks", along with tree and grid views that stay
 * out of the XML. It also tracks the ID and parent folder path of the most recently added
 * shortcut. When a shortcut is added, the handler sets a one-time "Backup" registry flag under the
 * QBox key, clearing the QBox grid's background image the first time. It then records the
 * last-added values.
 */
namespace Linker.SmartQDatabase
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.Resources;
    using System.Windows.Forms;
    using Linker;
    using Linker.CustomControls;
    using Microsoft.Win32;
    using LinkerUtil;
    using System.Xml.Serialization;
    public class QBox
    {
        /// <summary>
        /// Key of the tree node that shows the untagged items; QBoxTreeView gives the folderless
        /// node this name and lets the untagged items share it.
        /// </summary>
        public const string NODE_UNTAGGED_ITEMS = "Folderless";
        QFolder _root;
        QBoxTreeView _myTreeView;
        QBoxGridView _myGridView;
        int _lastAddedShortcutID;
        string _lastAddedQFolderPath;
        /// <summary>
        /// Root starts as a folder named Globals.RootFolderName with an empty second argument;
        /// deserialization replaces it through the Root setter.
        /// </summary>
        public QBox()
        {
            _root = new QFolder(Globals.RootFolderName, String.Empty);
        }
        [XmlElement("SmartQLinks")]
        public QFolder Root
        {
            get
            {
                return _root;
            }
            set
            {
                _root = value;
            }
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
        public QBoxGridView MyGridView
        {
            get
            {
                return _myGridView;
            }
            set
            {
                _myGridView = value;
            }
        }
        /// <summary>
        /// This property is not marked XmlIgnore, so as a public read/write property the XML
        /// serializer saves it along with the folder tree, and the same holds for
        /// LastAddedQfolderPath.
        /// </summary>
        public int LastAddedShortcutId
        {
            get
            {
                return _lastAddedShortcutID;
            }
            set
            {
                _lastAddedShortcutID = value;
            }
        }
        public string LastAddedQfolderPath
        {
            get
            {
                return _lastAddedQFolderPath;
            }
            set
            {
                _lastAddedQFolderPath = value;
            }
        }
        /// <summary>
        /// Registry errors are swallowed, so the last-added values below are still updated even
        /// when the flag cannot be read or written.
        /// </summary>
        public void QBoxShortcuts_OnShortcutItemAdded(Shortcut item)
        {
            try
            {
                RegistryKey key =
                    Registry.CurrentUser.CreateSubKey(Globals.SoftwareRegistryPath + LinkerUtil.General.ApplicationName + "/QBox");
                if (!Convert.ToBoolean(key.GetValue("Backup", false)))
                {
                    key.SetValue("Backup", true);
                    SmartQDatabase.GetInstance().QBoxItems.MyGridView.BackgroundImage = null;
                }
                key.Close();
            }
            catch { }
            // For an empty or null ID, the previous number stays while the path is still replaced.
            // For example, an item with ID "42" sets the ID to 42, and a later item with an empty
            // ID leaves it at 42. A non-numeric ID makes int.Parse throw out of the handler before
            // the path is set.
            if (!string.IsNullOrEmpty(item.ID))
            {
                LastAddedShortcutId = int.Parse(item.ID);
            }
            LastAddedQfolderPath = item.ParentFolderPath;
        }
    }
}
