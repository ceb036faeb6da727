using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Linker.SmartQDatabase
{
    /// <summary>
    /// A QBox folder with its subfolders and shortcuts. Its path is the parent's path, a
    /// separator and its name, e.g. "SmartQLinks/Docs"; the root's path is its name.
    /// </summary>
    public class QFolder
    {
        private string id;
        private string name;
        private string folderPath;
        private bool isHighPriority;
        private bool expanded;
        private string note;
        private QFolder parentQFolder;
        private TreeNode myTreeNode;
        private QFolderList childFolders = new QFolderList();
        private ShortcutList childShortcuts = new ShortcutList();

        /// <summary>
        /// Both child lists take this folder as their parent, so folders and shortcuts added to
        /// them get it as their ParentQFolder.
        /// </summary>
        public QFolder()
        {
            this.childFolders.ParentQFolder = this;
            this.childShortcuts.ParentQFolder = this;
            this.note = string.Empty;
        }

        /// <summary>
        /// A new folder below the folder at parentFolderPath; an empty parentFolderPath makes a
        /// root folder whose path is its name.
        /// </summary>
        public QFolder(string name, string parentFolderPath) : this()
        {
            this.name = name;
            if (string.IsNullOrEmpty(parentFolderPath))
                this.folderPath = name;
            else
                this.folderPath = parentFolderPath + Constants.FOLDER_SEPERATOR + name;
        }

        /// <summary>
        /// A folder read from the database. This constructor does not send update notifications;
        /// tags and guid are not kept, as nothing reads them from a folder.
        /// </summary>
        public QFolder(string id, string name, string folderPath, bool isHighPriority, bool expanded, string note, string tags, string guid) : this()
        {
            this.id = id;
            this.name = name;
            this.folderPath = folderPath;
            this.isHighPriority = isHighPriority;
            this.expanded = expanded;
            this.note = note;
        }

        #region Properties
        [XmlIgnore]
        public string ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [XmlIgnore]
        public string FolderPath
        {
            get { return this.folderPath; }
            set { this.folderPath = value; }
        }

        [XmlAttribute]
        public bool IsHighPriority
        {
            get
            {
                return this.isHighPriority;
            }
            set
            {
                if (this.isHighPriority != value)
                {
                    this.isHighPriority = value;

                    // As in Shortcut: saved only when the value really changes and the database
                    // is not loading.
                    if (!SmartQDatabase.GetInstance().Loading)
                        SmartQDatabase.GetInstance().UpdateInDatabase(this, ShortcutType.Qbox, UpdateActions.QfChangeHighPriority);
                }
            }
        }

        [XmlAttribute]
        public bool Expanded
        {
            get { return this.expanded; }
            set { this.expanded = value; }
        }

        [XmlAttribute]
        public string Note
        {
            get { return this.note; }
            set { this.note = value; }
        }

        [XmlIgnore]
        public QFolder ParentQFolder
        {
            get { return this.parentQFolder; }
            set { this.parentQFolder = value; }
        }

        [XmlArray("FolderList")]
        [XmlArrayItem(typeof(QFolder), ElementName = "QFolder")]
        public QFolderList ChildFolders
        {
            get { return this.childFolders; }
        }

        [XmlArray("ShortcutList")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        public ShortcutList ChildShortcuts
        {
            get { return this.childShortcuts; }
        }

        [XmlIgnore]
        public TreeNode MyTreeNode
        {
            get { return this.myTreeNode; }
            set { this.myTreeNode = value; }
        }

        /// <summary>
        /// The grid table of this folder's own shortcuts.
        /// </summary>
        [XmlIgnore]
        public DataTable MyDataTable
        {
            get { return this.childShortcuts.MyDataTable; }
        }
        #endregion

        /// <summary>
        /// Rebuilds the grid table from the shortcut list and links each shortcut to its row.
        /// </summary>
        public void PopulateMyDataTable()
        {
            this.childShortcuts.MyDataTable.Rows.Clear();
            foreach (Shortcut s in this.childShortcuts)
            {
                DataRow dr = this.childShortcuts.MyDataTable.NewRow();
                Shortcut.PopulateDataRow(dr, s);
                s.MyDataRow = dr;
                this.childShortcuts.MyDataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Takes the folder out of its parent's list and its node out of the tree. The folder
        /// keeps its children, node and record: callers delete the record (RemoveFromDatabase) or
        /// move the folder and its node elsewhere.
        /// </summary>
        public void Remove()
        {
            if (this.parentQFolder != null)
                this.parentQFolder.ChildFolders.Remove(this);

            if (this.myTreeNode != null)
                this.myTreeNode.Remove();
        }

        /// <summary>
        /// The stored update changes the folder path and the paths below it to the new name.
        /// </summary>
        public void Rename(string newName)
        {
            this.name = newName;
            SmartQDatabase.GetInstance().UpdateInDatabase(this, ShortcutType.Qbox, UpdateActions.RenameQFolder);
        }

        /// <summary>
        /// Searches this folder's shortcuts, then, when recursive, each subfolder in order. Returns
        /// null when nothing matches.
        /// </summary>
        public Shortcut FindShortcutByFileName(string fileName, bool recursive)
        {
            Shortcut found = this.childShortcuts.FindByFileName(fileName);
            if (found == null && recursive)
            {
                foreach (QFolder subFolder in this.childFolders)
                {
                    found = subFolder.FindShortcutByFileName(fileName, true);
                    if (found != null)
                        break;
                }
            }
            return found;
        }

        public List<Shortcut> FindAllShortcutByFileName(string fileName, bool recursive)
        {
            return FindAllShortcuts(list => list.FindAllByFileName(fileName), recursive);
        }

        public List<Shortcut> FindAllShortcutsByMissingTags(bool recursive)
        {
            return FindAllShortcuts(list => list.FindAllByMissingTags(), recursive);
        }

        /// <summary>
        /// Same matching as ShortcutList.FindAllByTags: null selects every tagged shortcut.
        /// </summary>
        public List<Shortcut> FindAllShortcutsByTags(List<string> selectedTags, bool recursive)
        {
            return FindAllShortcuts(list => list.FindAllByTags(selectedTags), recursive);
        }

        public List<Shortcut> FindAllWebShortcuts(bool recursive)
        {
            return FindAllShortcuts(list => list.FindAllWebShortcuts(), recursive);
        }

        /// <summary>
        /// Returns this folder when it has the path, otherwise the first folder below it that has
        /// it, or null.
        /// </summary>
        public QFolder GetChildQFolderByPath(string path)
        {
            if (this.folderPath == path)
                return this;

            foreach (QFolder subFolder in this.childFolders)
            {
                QFolder found = subFolder.GetChildQFolderByPath(path);
                if (found != null)
                    return found;
            }
            return null;
        }

        public int GetCountOfQBoxShortcutsRecursive()
        {
            int count = this.childShortcuts.Count;
            foreach (QFolder subFolder in this.childFolders)
                count += subFolder.GetCountOfQBoxShortcutsRecursive();
            return count;
        }

        /// <summary>
        /// The matches of this folder's list first, then those of each subfolder when recursive.
        /// </summary>
        private List<Shortcut> FindAllShortcuts(Converter<ShortcutList, List<Shortcut>> find, bool recursive)
        {
            List<Shortcut> found = find(this.childShortcuts);
            if (recursive)
            {
                foreach (QFolder subFolder in this.childFolders)
                    found.AddRange(subFolder.FindAllShortcuts(find, true));
            }
            return found;
        }
    }
}
