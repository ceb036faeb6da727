/*
 * Represents one saved link to a file, folder or web target and keeps it in step with the shared
 * SmartQDatabase singleton. Values come in through one of four constructors or through
 * XmlSerializer, which sets the XmlAttribute properties. Setters such as IsHighPriority,
 * IsNetworkTarget and FileName, and the tag and rename methods, call NotifyUpdate. NotifyUpdate
 * refills the bound DataRow through PopulateDataRow and then asks the database to store the
 * change. The three setters skip that call while the database reports Loading. File details are
 * computed lazily and cached until the target path changes, and Remove detaches the shortcut from
 * its folder or list, its table row and the database's item collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Data;

namespace Linker.SmartQDatabase
{
    public class Shortcut
    {
        /// <summary>
        /// Owning folder; Remove detaches from it in preference to parentList when both are set.
        /// </summary>
        private QFolder parentQFolder;
        /// <summary>
        /// Holding list, used by Remove only when parentQFolder is null.
        /// </summary>
        private ShortcutList parentList;
        private string name;
        private string fileName;
        private ShortcutType type;
        private string shortcutID;
        private bool invalid;
        /// <summary>
        /// Cache filled on the first read of FileInformation; UpdateFileName clears it so the next
        /// read uses the new path.
        /// </summary>
        private System.IO.FileInfo fileInfo;
        /// <summary>
        /// Cache for the file manager's type lookup, cleared together with fileInfo.
        /// </summary>
        private string extendedFileType;
        private string url;
        /// <summary>
        /// Table row mirroring this shortcut: NotifyUpdate rewrites it from the fields and Remove
        /// deletes it from its table.
        /// </summary>
        private DataRow dataRow;
        /// <summary>
        /// Space-separated tag list; RemoveTag and ReplaceTag match only whole tags.
        /// </summary>
        private string tags;
        private string note;
        private string parentFolderPath;
        private bool isHighPriority;
        private bool isNetworkTarget;

        /// <summary>
        /// Used by XmlSerializer and by callers that set the properties one by one. Note, tags and
        /// url start empty, as in the target constructor, so the database code can store them.
        /// </summary>
        public Shortcut()
        {
            this.note = string.Empty;
            this.tags = string.Empty;
            this.url = string.Empty;
        }

        /// <summary>
        /// Copies all seventeen fields through the source's properties, so reading Name,
        /// FileInformation and ExtendedFileType may first fill the source's caches. Reference
        /// values such as the DataRow, FileInfo and parents are shared with the source.
        /// </summary>
        public Shortcut(Shortcut item)
        {
            this.fileName = item.FileName;
            this.name = item.Name;
            this.fileInfo = item.FileInformation;
            this.extendedFileType = item.ExtendedFileType;
            this.isHighPriority = item.IsHighPriority;
            this.invalid = item.IsInvalid;
            this.isNetworkTarget = item.IsNetworkTarget;
            this.dataRow = item.MyDataRow;
            this.parentList = item.ParentList;
            this.parentQFolder = item.ParentQFolder;
            this.note = item.Note;
            this.shortcutID = item.shortcutID;
            this.tags = item.tags;
            this.type = item.ShortcutType;
            this.parentFolderPath = item.ParentFolderPath;
            this.url = item.Url;
        }

        /// <summary>
        /// Takes stored values as given, without touching the file system: the name is not derived,
        /// no caches are filled and no database notification is sent.
        /// </summary>
        public Shortcut(string shortcutID, ShortcutType type, string shortcutName, string targetPath, string parentFolderPath, bool isHighPriority, bool isNetworkTarget, string note, string tags, string url)
        {
            this.shortcutID = shortcutID;
            this.name = shortcutName;
            this.fileName = targetPath;
            this.isHighPriority = isHighPriority;
            this.isNetworkTarget = isNetworkTarget;
            this.note = note;
            this.type = type;
            this.parentFolderPath = parentFolderPath;
            this.tags = tags;
            this.url = url;
        }


        /// <summary>
        /// Fields are set directly here, so no database notification is sent. The name comes from
        /// the target path, and the network check runs only when the target exists.
        /// </summary>
        public Shortcut(string target, ShortcutType type)
        {
            this.fileName = target;
            this.name = GetFileName();
            this.isNetworkTarget = false;
            this.note = string.Empty;
            this.tags = string.Empty;
            this.url = string.Empty;
            this.type = type;

            if (File.Exists(target) || Directory.Exists(target))
            {
                string filePath;

                // A drive root such as "C:\" has no containing directory, so GetDirectoryName
                // returns null and the target itself is checked instead.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(target)))
                    filePath = target;
                else
                    filePath = Path.GetDirectoryName(target);                

                if (LinkerUtil.FileManager.IsNetworkFolder(filePath))
                    this.isNetworkTarget = true;
            }
        }

        #region Properties
        #region Read/Write Properties

        [XmlIgnore]
        public QFolder ParentQFolder
        {
            get
            {
                return this.parentQFolder;
            }
            set
            {
                this.parentQFolder = value;
            }
        }

        [XmlIgnore]
        public ShortcutList ParentList
        {
            get
            {
                return this.parentList;
            }
            set
            {
                this.parentList = value;
            }
        }

        /// <summary>
        /// When no name was set but a path exists, the name is derived from the path and kept.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                if (this.name == null && this.fileName != null)
                    this.name = GetFileName();

                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// The setter goes through UpdateFileName, which clears cached file details and notifies
        /// the database unless it is loading.
        /// </summary>
        [XmlAttribute]
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                UpdateFileName(value);
            }
        }

        [XmlIgnore]
        public ShortcutType ShortcutType
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        [XmlIgnore]
        public string ID
        {
            get
            {
                return this.shortcutID;
            }
            set
            {
                this.shortcutID = value;
            }
        }
        #endregion


        #region Read Only Properties
        /// <summary>
        /// Last segment of the containing directory, e.g. "C:\Docs\a.txt" gives "Docs". For
        /// "C:\a.txt" the directory "C:\" splits into "C:" and "", so the result is empty; for
        /// "C:\" itself the directory is null and the result is empty too.
        /// </summary>
        [XmlIgnore]
        public string ParentDirectoryName
        {
            get
            {
                string directoryName = Path.GetDirectoryName(this.fileName);
                string[] pathElts = null;

                if (directoryName != null)
                    pathElts = directoryName.Split(new char[] { Path.DirectorySeparatorChar });

                if (pathElts == null)
                    return string.Empty;

                return pathElts[pathElts.Length - 1];
            }
        }

        [XmlIgnore]
        public bool IsInvalid
        {
            get
            {
                return this.invalid;
            }
            set
            {
                this.invalid = value;
            }
        }


        /// <summary>
        /// Built once per path. A path that is not rooted, or one that makes FileInfo throw, is
        /// replaced by a fixed path from the string table, so this never returns null.
        /// </summary>
        [XmlIgnore]
        public System.IO.FileInfo FileInformation
        {
            get
            {
                if (this.fileInfo == null)
                {
                    try
                    {
                        if (System.IO.Path.IsPathRooted(this.fileName))
                            this.fileInfo = new FileInfo(this.fileName);
                        else
                            this.fileInfo = new FileInfo(StringTable.av(59407546));
                    }
                    catch (Exception)
                    {
                        this.fileInfo = new FileInfo(StringTable.av(59407546));
                    }
                }
                return this.fileInfo;
            }
        }

        /// <summary>
        /// Looked up once from the current path and cached until UpdateFileName clears it.
        /// </summary>
        [XmlIgnore]
        public string ExtendedFileType
        {
            get
            {
                if (this.extendedFileType == null)
                    this.extendedFileType = LinkerUtil.FileManager.GetExtendedFileType(this.fileName);
                return this.extendedFileType;
            }
        }

        [XmlIgnore]
        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;                
            }
        }

        [XmlIgnore]
        public DataRow MyDataRow
        {
            get
            {
                return this.dataRow;
            }
            set
            {
                this.dataRow = value;
            }
        }
        #endregion


        #region Read/Write Properties Need Storing
        [XmlAttribute]
        public string Tags
        {
            get
            {
                return this.tags;
            }
            set
            {
                this.tags = value;
            }
        }

        [XmlAttribute]
        public string Note
        {
            get
            {
                return this.note;
            }
            set
            {
                this.note = value;
            }
        }

        /// <summary>
        /// Case-insensitive suffix test of the target path against a string-table value; fileName
        /// must not be null here.
        /// </summary>
        [XmlAttribute]
        public bool TargetIsWebShortcut
        {
            get
            {
                if (this.fileName.ToLower().EndsWith(StringTable.av(59407503)))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Compares the lowercased extended type with a string-table value, so it may trigger the
        /// ExtendedFileType lookup.
        /// </summary>
        [XmlAttribute]
        public bool TargetIsFileFolder
        {
            get
            {
                if (this.ExtendedFileType.ToLower() == StringTable.av(59407492))
                    return true;
                return false;
            }
        }

        [XmlIgnore]
        public string ParentFolderPath
        {
            get
            {
                return this.parentFolderPath;
            }
            set
            {
                this.parentFolderPath = value;
            }
        }
        #endregion
        #endregion
        #region Read/Write Properties
        /// <summary>
        /// Acts only on a real change; while the database reports Loading the value is stored
        /// without a notification.
        /// </summary>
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

                    if (!SmartQDatabase.GetInstance().Loading)
                        NotifyUpdate(UpdateActions.ScIsHighPriority);
                }
            }
        }

        /// <summary>
        /// Same rule as IsHighPriority: an unchanged value does nothing, and nothing is sent while
        /// loading.
        /// </summary>
        [XmlAttribute]
        public bool IsNetworkTarget
        {
            get
            {
                return this.isNetworkTarget;
            }
            set
            {
                if (this.isNetworkTarget != value)
                {
                    this.isNetworkTarget = value;

                    if (!SmartQDatabase.GetInstance().Loading)
                        NotifyUpdate(UpdateActions.ScIsNetworkTarget);
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the first whole match is removed. Padding both sides with spaces makes the match
        /// index equal the tag's start in the unpadded string. For example, removing "bc" from "a
        /// bc d" finds index 2, and because 2+2+1 &lt;= 6 it removes three characters (the tag and
        /// the following space), leaving "a d". A sole tag is removed without a space, and
        /// notification is sent even while loading.
        /// </summary>
        internal void RemoveTag(string tagToBeDeleted)
        {
            // Tags are separated by spaces: only a whole tag matches, not part of a longer one.
            int tagIndex = (" " + this.tags + " ").IndexOf(" " + tagToBeDeleted + " ");
            if (tagIndex > -1)
            {
                int tagLenToBeDeleted;

                if (tagToBeDeleted.Length == this.tags.Trim().Length)
                {
                    tagLenToBeDeleted = tagToBeDeleted.Length;
                }
                else if ((tagIndex + tagToBeDeleted.Length + 1) <= this.tags.Length)
                {
                    tagLenToBeDeleted = tagToBeDeleted.Length + 1;
                }
                else
                {
                    tagLenToBeDeleted = tagToBeDeleted.Length;
                }
                this.tags = this.tags.Remove(tagIndex, tagLenToBeDeleted);
                
                NotifyUpdate(UpdateActions.ScUpdateTags);
            }
        }

        /// <summary>
        /// Unlike RemoveTag, String.Replace changes every whole occurrence, e.g. "x old y" becomes
        /// " x new y " and is trimmed to "x new y". The trim also drops any outer spaces the list
        /// had before.
        /// </summary>
        internal void ReplaceTag(string oldTag, string newTag)
        {
            int tagIndex = (" " + this.tags + " ").IndexOf(" " + oldTag + " ");
            if (tagIndex > -1)
            {
                // Only the whole tag is replaced, not the same text inside longer tags.
                this.tags = (" " + this.tags + " ").Replace(" " + oldTag + " ", " " + newTag + " ").Trim();
                NotifyUpdate(UpdateActions.ScUpdateTags);
            }
        }

        /// <summary>
        /// Refreshes the bound row, if any, from the current values. It then passes the shortcut,
        /// its type and the action to the database. It does not check Loading itself; callers that
        /// must stay quiet during loading test it first.
        /// </summary>
        internal void NotifyUpdate(UpdateActions updateAction)
        {
            if (this.MyDataRow != null)
                Shortcut.PopulateDataRow(this.MyDataRow, this);

            SmartQDatabase.GetInstance().UpdateInDatabase(this, this.ShortcutType, updateAction);
        }

        /// <summary>
        /// Matches by file name, first in the QBox root folder tree and then among folderless
        /// items.
        /// </summary>
        public bool ExistsInQBox
        {
            get
            {
                Shortcut searchedShortcut = SmartQDatabase.GetInstance().QBoxItems.Root.FindShortcutByFileName(this.FileName, true);

                if (searchedShortcut != null)
                    return (searchedShortcut != null);
                else
                    return (SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.FindByFileName(this.FileName) != null);
            }
        }

        /// <summary>
        /// True when the inbox list holds a shortcut with the same file name.
        /// </summary>
        public bool ExistsInInbox
        {
            get
            {
                return (SmartQDatabase.GetInstance().InboxItems.Shortcuts.FindByFileName(this.FileName) != null)
                    ? true : false;
            }
        }

        /// <summary>
        /// Copies the shortcut into the row's columns by field index and does nothing when item is
        /// null. Null strings are stored as empty. Reading Name and ExtendedFileType here may fill
        /// their caches.
        /// </summary>
        public static void PopulateDataRow(DataRow myDataRow, Shortcut item)
        {
            if (item == null)
                return;

            if (item.Name != null)
                myDataRow[(int)eFields.SC_NAME] = item.Name;
            else
                myDataRow[(int)eFields.SC_NAME] = string.Empty;

            if (item.FileName != null)
                myDataRow[(int)eFields.SC_FILE_NAME] = item.FileName;
            else
                myDataRow[(int)eFields.SC_FILE_NAME] = string.Empty;

            myDataRow[(int)eFields.SC_IS_HIGH_PRIORITY] = item.IsHighPriority;

            // When the path has no usable parent segment, the path root is stored instead, e.g.
            // "C:\a.txt" gives "C:\".
            if (!string.IsNullOrEmpty(item.ParentDirectoryName))
                myDataRow[(int)eFields.SC_PARENT_DIRECTORY] = item.ParentDirectoryName;
            else
                myDataRow[(int)eFields.SC_PARENT_DIRECTORY] = System.IO.Path.GetPathRoot(item.FileName);

            // Without an extended type, the shortcut-type column is left with whatever value it
            // already had.
            if (item.ExtendedFileType != null)
            {
                myDataRow[(int)eFields.SC_FILE_TYPE] = item.ExtendedFileType;
                if (item.TargetIsFileFolder)
                    myDataRow[(int)eFields.SC_SHORTCUT_TYPE] = StringTable.av(59407594);
                else
                    myDataRow[(int)eFields.SC_SHORTCUT_TYPE] = StringTable.av(59407586);
            }
            else
                myDataRow[(int)eFields.SC_FILE_TYPE] = string.Empty;

            item.GetFormatedTargetFileLastWriteTime();
            myDataRow[(int)eFields.SC_LAST_MODIFIED] = item.GetFormatedTargetFileLastWriteTime();
            // The row holds the shortcut object itself, so code working from the table can get
            // back to it.
            myDataRow[(int)eFields.SC_ROW] = item;

            if (item.Note != null)
                myDataRow[(int)eFields.SC_NOTE] = item.Note;
            else
                myDataRow[(int)eFields.SC_NOTE] = string.Empty;            

            if (item.Tags != null)
                myDataRow[(int)eFields.SC_TAGS] = item.Tags;
            else
                myDataRow[(int)eFields.SC_TAGS] = string.Empty;

            if (item.ID != null)
                myDataRow[(int)eFields.SC_ID] = item.ID;
            else
                myDataRow[(int)eFields.SC_ID] = string.Empty;
        }

        /// <summary>
        /// Returns the target's last write time, or DateTime.MinValue when reading it throws. In
        /// that case the error is logged and not passed on.
        /// </summary>
        public DateTime GetFormatedTargetFileLastWriteTime()
        {
            DateTime modDate = DateTime.MinValue;

            try
            {
                modDate = this.FileInformation.LastWriteTime;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveTraceLog("=====[Last Modified] Info of Shortcut not found..." + this.fileInfo.FullName);

                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
            return modDate;
        }

        /// <summary>
        /// Returns the last path segment. When the path ends in a separator, e.g. "C:\Docs\", that
        /// segment is empty, so the path is returned without trailing backslashes ("C:\Docs"). A
        /// null or empty path gives a default name from the string table.
        /// </summary>
        public string GetFileName()
        {
            if (System.IO.Path.GetFileName(this.fileName) != string.Empty)
                return System.IO.Path.GetFileName(this.fileName);
            else if (!string.IsNullOrEmpty(this.fileName))
                return this.fileName.TrimEnd('\\');
            else
                return StringTable.av(59407571);
        }

        public void UpdateFileName(string newFileName)
        {
            UpdateFileName(newFileName, false);
        }

        /// <summary>
        /// Caches are cleared when the path changes, or when it stays the same and
        /// ignoreWhenSameName is false. The new path is always stored and, outside loading,
        /// reported as a target-path update.
        /// </summary>
        public void UpdateFileName(string newFileName, bool ignoreWhenSameName)
        {
            if (this.fileName != newFileName || (!ignoreWhenSameName && this.fileName == newFileName))
            {
                this.fileInfo = null;
                this.extendedFileType = null;
            }

            this.fileName = newFileName;

            if (!SmartQDatabase.GetInstance().Loading)
                NotifyUpdate(UpdateActions.ScUpdateTargetPath);
        }

        /// <summary>
        /// The old name is read through Name, so it may be the derived one. The name column is set
        /// directly, NotifyUpdate then rewrites the whole row, and the change is logged with both
        /// names.
        /// </summary>
        public void Rename(string newName)
        {
            string oldName = this.Name;
            this.Name = newName;

            if (this.MyDataRow != null)
                MyDataRow[(int)eFields.SC_NAME] = this.Name;

            NotifyUpdate(UpdateActions.RenameShortcut);

            LinkerUtil.LogManager.GetInstance().SaveUserLog(LinkerUtil.LogUser.ActionType.QUICKLINKS_RENAME, oldName, newName);
        }

        /// <summary>
        /// Detaches the shortcut from its folder, or failing that from its list. It then deletes
        /// its row only if the row is still in its table and takes it out of each database
        /// collection that holds it. A web shortcut's file is deleted from disk unless it is being
        /// moved. Any exception is logged and swallowed, so the steps after the failing one do not
        /// run.
        /// </summary>
        public void Remove(bool movingWebShortcut, bool removeAlsoFromDatabase)
        {
            try
            {
                if (this.ParentQFolder != null)
                    this.ParentQFolder.ChildShortcuts.Remove(this);
                else if (this.ParentList != null)
                    this.ParentList.Remove(this);

                if (this.MyDataRow != null && this.MyDataRow.Table.Rows.IndexOf(this.MyDataRow) > -1)
                    this.MyDataRow.Table.Rows.Remove(this.MyDataRow);

                if (SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Contains(this))
                    SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Remove(this);
                if (SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Contains(this))
                    SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Remove(this);

                if (SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Contains(this))
                    SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Remove(this);

                if (SmartQDatabase.GetInstance().XBoxItems.Shortcuts.Contains(this))
                    SmartQDatabase.GetInstance().XBoxItems.Shortcuts.Remove(this);

                if (removeAlsoFromDatabase)
                    SmartQDatabase.GetInstance().RemoveFromDatabase(this);

                // Deletes the target file itself, so this runs only for web shortcuts and only
                // when they are not being moved.
                if (this.TargetIsWebShortcut && !movingWebShortcut)
                    System.IO.File.Delete(this.FileName);
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }

        }
    }
}
