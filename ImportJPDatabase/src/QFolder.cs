/*
 * Models one node of a folder tree: Name, Expanded and Note are saved as XML attributes, and a
 * child folder list and a child shortcut list are saved as FolderList/QFolder and
 * ShortcutList/Shortcut elements. Every constructor chains to the parameterless one, which hands
 * both child lists a reference to this folder. FindShortcutByFileName walks the tree through those
 * lists.
 */
using System.Xml.Serialization;

namespace ImportJPDatabase
{
    /// <summary>
    /// A QBox folder with its subfolders and shortcuts. The handler members are kept by the two
    /// child lists, which raise them on Add and Remove.
    /// </summary>
    public class QFolder
    {
        private string name;
        private bool expanded;
        private string note;
        private QFolder parentQFolder;
        /// <summary>
        /// Created with the object, so every constructor and XmlSerializer find both lists in
        /// place.
        /// </summary>
        private QFolderList childFolders = new QFolderList();
        private ShortcutList childShortcuts = new ShortcutList();

        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute]
        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; }
        }

        [XmlAttribute]
        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        /// <summary>
        /// Not saved, so a folder read from XML gets no parent through this property.
        /// </summary>
        [XmlIgnore]
        public QFolder ParentQFolder
        {
            get { return parentQFolder; }
            set { parentQFolder = value; }
        }

        [XmlArray("FolderList")]
        [XmlArrayItem(typeof(QFolder), ElementName = "QFolder")]
        public QFolderList ChildFolders
        {
            // Has no setter: XmlSerializer fills this existing list by adding to it when reading.
            get { return childFolders; }
        }

        [XmlArray("ShortcutList")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        public ShortcutList ChildShortcuts
        {
            get { return childShortcuts; }
        }

        /// <summary>
        /// Forwards to the child list, so the handler lives on the list and not on the folder.
        /// </summary>
        [XmlIgnore]
        public QFolderListItemAddedEventHandler OnQFolderItemAdded
        {
            get { return childFolders.OnQFolderItemAdded; }
            set { childFolders.OnQFolderItemAdded = value; }
        }

        [XmlIgnore]
        public QFolderListItemRemovedEventHandler OnQFolderItemRemoved
        {
            get { return childFolders.OnQFolderItemRemoved; }
            set { childFolders.OnQFolderItemRemoved = value; }
        }

        [XmlIgnore]
        public ShortcutListItemAddedEventHandler OnShortcutItemAdded
        {
            get { return childShortcuts.OnShortcutItemAdded; }
            set { childShortcuts.OnShortcutItemAdded = value; }
        }

        [XmlIgnore]
        public ShortcutListItemRemovedEventHandler OnShortcutItemRemoved
        {
            get { return childShortcuts.OnShortcutItemRemoved; }
            set { childShortcuts.OnShortcutItemRemoved = value; }
        }

        public QFolder()
        {
            // Gives both lists their owning folder; the constructors taking a name rely on this
            // through the chain.
            childFolders.ParentQFolder = this;
            childShortcuts.ParentQFolder = this;
        }

        public QFolder(string name) : this()
        {
            this.name = name;
        }

        /// <summary>
        /// isHighPriority, tags and guid are not kept, as in Shortcut's constructor.
        /// </summary>
        public QFolder(string name, bool isHighPriority, bool expanded, string note, string tags, string guid) : this(name)
        {
            this.expanded = expanded;
            this.note = note;
        }

        /// <summary>
        /// Searches this folder's shortcuts, then, when recursive, each subfolder in order. Returns
        /// null when nothing matches.
        /// </summary>
        public Shortcut FindShortcutByFileName(string fileName, bool recursive)
        {
            // Depth first: a match in this folder's own shortcuts wins over any subfolder, and an
            // earlier subfolder over a later one.
            Shortcut found = childShortcuts.FindByFileName(fileName);
            if (found == null && recursive)
            {
                foreach (QFolder subFolder in childFolders)
                {
                    found = subFolder.FindShortcutByFileName(fileName, true);
                    if (found != null)
                        break;
                }
            }
            return found;
        }
    }
}
