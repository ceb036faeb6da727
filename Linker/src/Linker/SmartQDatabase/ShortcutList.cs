using LinkerUtil;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Linker.SmartQDatabase
{
    // Data Types
    /// <summary>
    /// A collection of <see cref="Shortcut"/> objects. This collection only exist in our program. It is not the underlying database collection.
    /// To change anything in our database collection we always go through our own <see cref="SmartQDatabase"/>. 
    /// 
    /// <para>Example: <c>SmartQDatabase.GetInstance().UpdateInDatabase(changedShortcut)</c></para>
    /// 
    /// One or more <see cref="ShortcutList"/>s are the children of <see cref="QFolder"/>s.
    /// </summary>
    public class ShortcutList: List<Shortcut>
    {
        /// <summary>
        /// Guards changes to both the list and the table, which have to stay in step. The Find
        /// methods do not take this lock.
        /// </summary>
        private object lockObject = new object();

        private System.Data.DataTable myDataTable;
        private QFolder parentQFolder = null;

        #region Constructor
        public ShortcutList()
        {
            // Column names come from FieldNames, so PopulateDataRow and the grid bindings depend
            // on these exact names. Columns without a type store strings.
            myDataTable = new System.Data.DataTable("Shortcut");

            myDataTable.Columns.Add(FieldNames.Name.ToString());
            myDataTable.Columns.Add(FieldNames.FileName.ToString());
            myDataTable.Columns.Add(FieldNames.IsHighPriority.ToString(), typeof(bool));
            myDataTable.Columns.Add(FieldNames.ParentDirectoryName.ToString());
            myDataTable.Columns.Add(FieldNames.ExtendedFileType.ToString());
            myDataTable.Columns.Add(FieldNames.FormatedTargetFileLastWriteTime.ToString(), typeof(DateTime));
            myDataTable.Columns.Add(FieldNames.SmartQObject.ToString(), typeof(Object));
            myDataTable.Columns.Add(FieldNames.Notes.ToString());
            myDataTable.Columns.Add(FieldNames.CustomSortValue.ToString());
            myDataTable.Columns.Add(FieldNames.Tags.ToString());   
            myDataTable.Columns.Add(FieldNames.Id.ToString());
        }

        private SmartQDatabase GetSmartQDatabase()
        {
            return SmartQDatabase.GetInstance();
        } 
        #endregion

        #region PublicProperties
        /// <summary>
        /// The <see cref="System.Data.DataTable" /> is hidden for serialization.
        /// </summary>
        [XmlIgnoreAttribute]
        public System.Data.DataTable MyDataTable
        {
            get
            {
                return myDataTable;
            }
            set
            {
                myDataTable = value;
            }
        }       

        /// <summary>
        /// The owner <see cref="QFolder"/> of this instance of <see cref="ShortcutList"/>.
        /// </summary>
        [XmlIgnoreAttribute]
        public QFolder ParentQFolder
        {
            get
            {
                return parentQFolder;
            }
            set
            {
                parentQFolder = value;
            }
        }
        #endregion

        #region PublicMethodes
        /// <summary>
        /// Removes the specified element.
        /// </summary>
        /// <param name="item">Shortcut instance to remove.</param>
        /// <returns></returns>
        public new bool Remove(Shortcut item)
        {
            lock (lockObject)
            {
                bool retVal = base.Remove(item);

                // The row is removed only if it still belongs to this table, since the same row
                // may already have been dropped.
                if (item.MyDataRow != null)
                {
                    if (myDataTable.Rows.IndexOf(item.MyDataRow) > -1)
                    {
                        myDataTable.Rows.Remove(item.MyDataRow);
                    }
                }

                // The Inbox is notified even when the item was not in this list, so it must cope
                // with unknown items.
                GetSmartQDatabase().InboxItems.InboxShortcuts_OnShortcutItemRemoved(item);

                return retVal;
            }
        }

        /// <summary>
        /// Removes shortcuts identified by the specifed file name.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Returns the number of items that have been removed.</returns>
        public int RemoveAllByFileName(string fileName)
        {
            // The matches are collected first because removing inside a loop over this list would
            // change the list while it is being enumerated.
            List<Shortcut> shortcuts = FindAllByFileName(fileName);
            int RemovedShortcuts = 0;
            foreach(Shortcut s in shortcuts)
            {
                this.Remove(s);
                RemovedShortcuts++;
            }
            return RemovedShortcuts;
        }

        /// <summary>
        /// Adds an item coming from a watched folder to the Inbox unless its target is already
        /// filed in the Inbox or XBox. Returns true only when the item was added.
        /// </summary>
        public bool AddWhenNotInXBox(Shortcut item, string oldFullPath)
        {
            // When the file was renamed, oldFullPath is the key already stored, so the lookup uses
            // it; otherwise the item's current file name is used.
            Shortcut inboxShortcut = GetSmartQDatabase().InboxItems.Shortcuts.FindByFileName(string.IsNullOrEmpty(oldFullPath) ? item.FileName : oldFullPath);

            //1.#RULE: SmartQ will ignore a Shortcut that is already in the Inbox and update information of the existing one if it has a deviation.
            if (inboxShortcut != null)
            {
                if (inboxShortcut.MyDataRow != null)
                {
                    Shortcut.PopulateDataRow(inboxShortcut.MyDataRow, inboxShortcut);
                }
                LogManager.GetInstance().SaveTraceLog("Ignored this Inbox item because its already there.");
                return false;
            }

            // An item already in the XBox is also refused, and every QBox copy of the same target
            // gets its display row refreshed so the table matches the object.
            Shortcut xboxShortcut = GetSmartQDatabase().XBoxItems.Shortcuts.FindByFileName(string.IsNullOrEmpty(oldFullPath) ? item.FileName : oldFullPath);
            //2.#RULE: SmartQ will also ignore a Shortcut whichs parent directory is the "XBox"-pseudo directory and update information of the existing one if it has a deviation.
            if (xboxShortcut != null)
            {
                if (xboxShortcut.MyDataRow != null)
                {
                    Shortcut.PopulateDataRow(xboxShortcut.MyDataRow, xboxShortcut);
                }

                List<Shortcut> qBoxRecentShortcutsList = GetSmartQDatabase().QBoxItems.Root.FindAllShortcutByFileName(string.IsNullOrEmpty(oldFullPath) ? item.FileName : oldFullPath, true);
                foreach(Shortcut sc in qBoxRecentShortcutsList)
                {
                    if(sc.MyDataRow != null)
                    {
                        Shortcut.PopulateDataRow(sc.MyDataRow, sc);
                    }
                }

                LogManager.GetInstance().SaveTraceLog("Ignored this Inbox item because its already there in the XBox.");
                return false;
            }

            // Without a valid license nothing is added and a message box is shown, so this can
            // block the calling thread until the user closes it.
            if(General.IsLicenseValid)
            {
                LogManager.GetInstance().SaveTraceLog("Added to Inbox.");
                Add(item, true, ShortcutType.Inbox, false, UpdateActions.None);

                // An empty sound path is replaced with the bundled default and written back to the
                // user settings, so later calls see the stored value.
                if(String.IsNullOrEmpty(LinkerUserSettings.UserAppSettings.GetInstance().SoundPath))
                    LinkerUserSettings.UserAppSettings.GetInstance().SoundPath = Application.StartupPath + "\\source\\sound\\beep3.wav";

                if(LinkerUserSettings.UserAppSettings.GetInstance().CheckViewedInboxEntries && System.IO.File.Exists(LinkerUserSettings.UserAppSettings.GetInstance().SoundPath))
                    ConfigHelper.PlaySound(LinkerUserSettings.UserAppSettings.GetInstance().SoundPath);

                return true;
            }
            else
            {
                MessageBox.Show(AppResources.GetNotLicensedForInboxMessage(), General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }   

        public void AddRange(IEnumerable<Shortcut> collection, bool saveInDatabase, bool update)
        {
            foreach (Shortcut s in collection)
            {
                Add(s, saveInDatabase, s.ShortcutType, update, UpdateActions.None);
            }
        }

        /// <summary>
        /// Adds the item to the list and to the display table, then optionally saves it. Null items
        /// are ignored, and any exception is logged and swallowed, so a failure can leave the list
        /// and the table out of step.
        /// </summary>
        public void Add(Shortcut item, bool saveInDatabase, ShortcutType type, bool update, UpdateActions action)
        {
            try
            {
                if (item == null)
                {
                    return;                  
                }

                lock (lockObject)
                {
                    // Ownership is set before the item enters the list, so handlers raised below
                    // already see the right folder, list and type.
                    item.ParentQFolder = parentQFolder;
                    item.ParentList = this;
                    item.ShortcutType = type;

                    // Tags are merged only when the new item carries tags, is to be saved, the
                    // QBox grid exists and the grid is not showing the SBox source.
                    if (!string.IsNullOrEmpty(item.Tags) && saveInDatabase && GetSmartQDatabase().QBoxItems.MyGridView != null && GetSmartQDatabase().QBoxItems.MyGridView.ActiveDataSource != Linker.CustomControls.DataSourceType.SBox)
                    {
                        //If there are already Shortcuts with the identical filename (target path) then
                        //copy the tags from the Shortcuts matching by ignoring case.

                        //1.check if this is the new added shortcut. Important: the identical shortcut already exists in the list!
                        List<Shortcut> foundShortcuts = GetSmartQDatabase().UntaggedItems.Shortcuts.FindAllByFileName(item.FileName);

                        //2.check if this shortcut is contained in any QFolder.CompleteShortcutList then use it
                        if (foundShortcuts == null || foundShortcuts.Count == 0)
                        {
                            foundShortcuts = GetSmartQDatabase().QBoxItems.Root.FindAllShortcutByFileName(item.FileName, true);
                        }
                        
                        //3.check if this shortcut is contained in this Unqueued list
                        if (foundShortcuts == null || foundShortcuts.Count == 0)
                        {
                            foundShortcuts = GetSmartQDatabase().FolderlessItems.Shortcuts.FindAllByFileName(item.FileName);
                        }

                        //Merge the tags only with the first one not containing them.
                        if (foundShortcuts != null && foundShortcuts.Count > 0)
                        {
                            foreach (Shortcut s in foundShortcuts)
                            {
                                // Matching is a plain substring test on the tag text,
                                // case-sensitive, so tags in a different order or case count as
                                // missing and trigger a merge.
                                if (!s.Tags.Contains(item.Tags))
                                {
                                    item = GetSmartQDatabase().MergeShortcutTags(item, s);
                                    break;
                                }
                            }

                            //never save in database because it is already saved
                            update = true;
                            action = UpdateActions.ScUpdateTags;
                        }
                    }
                    
                    //if the changed shortcut is added to the collections which is its parent
                    base.Add(item);

                    //generate a data row and add it to the datatable
                    System.Data.DataRow thisRow = myDataTable.NewRow();
                    Shortcut.PopulateDataRow(thisRow, item);
                    myDataTable.Rows.Add(thisRow);

                    //for faster access
                    item.MyDataRow = thisRow;

                    //if you add a new item to a QFolder but don't have to update database and subscribe to all database events
                    if (saveInDatabase)
                    {
                        // The update flag chooses between inserting a new record and updating an
                        // existing one; with saveInDatabase false the database is never touched.
                        if (!update)
                            SmartQDatabase.GetInstance().AddToDatabase(item, type);
                        else
                            SmartQDatabase.GetInstance().UpdateInDatabase(item, type, action);
                    }

                    // Only Inbox and Qbox types raise an added notification; other types are added
                    // silently.
                    if (type == ShortcutType.Inbox)
                        GetSmartQDatabase().InboxItems.InboxShortcuts_OnShortcutItemAdded(item);
                    else if (type == ShortcutType.Qbox)
                        GetSmartQDatabase().QBoxItems.QBoxShortcuts_OnShortcutItemAdded(item);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Rechecks every local target against the file system and returns how many items changed
        /// state. Web shortcuts are skipped. Each call touches the disk once or twice per item,
        /// which can be slow on network paths.
        /// </summary>
        public int UpdateInvalidShortcuts()
        {
            lock (lockObject)
            {
                int updatedShortcuts = 0;
                foreach (Shortcut shortcut in this)
                {
                    if (!shortcut.TargetIsWebShortcut)
                    {
                        if (!System.IO.Directory.Exists(shortcut.FileName) && !System.IO.File.Exists(shortcut.FileName))
                        {
                            //if (directory or file does not exist) and not invalid then set invalid
                            if (!shortcut.IsInvalid)
                            {
                                shortcut.IsInvalid = true;
                                updatedShortcuts++;
                            }
                        }
                        else
                        {
                            //if (directory or file does exist) and set invalid then set valid
                            if (shortcut.IsInvalid)
                            {
                                shortcut.IsInvalid = false;
                                updatedShortcuts++;

                                // Network status is only detected when an invalid target becomes
                                // valid again, and then the change is written to every QBox
                                // folder.
                                if(FileManager.IsNetworkFolder(System.IO.Path.GetDirectoryName(shortcut.FileName)) && !shortcut.IsNetworkTarget)
                                {
                                    shortcut.IsNetworkTarget = true;
                                    //update all shortcuts within the database
                                    SmartQDatabase.GetInstance().UpdateInDatabase(shortcut, ShortcutType.Unknown, UpdateActions.CheckAllQBoxFoldersRecursive);
                                }
                            }
                        }
                    }
                }
                return updatedShortcuts;
            }
        }

        /// <summary>
        /// A LINQ query searching for the item.
        /// </summary>
        /// <param name="fileName">The filename of the item.</param>
        /// <returns>A list with file names or empty list.</returns>
        public List<Shortcut> FindAllByFileName(string fileName)
        {
            return FindAll(e => e.FileName == fileName);
        }

        /// <summary>
        /// Shortcuts of the given path and of the files under it, when it is a folder; "C:\a"
        /// takes "C:\a\b.txt" but not "C:\ab.txt".
        /// </summary>
        public List<Shortcut> FindAllByFileNameStartingWith(string start)
        {
            return FindAll(e => e.FileName == start || e.FileName.StartsWith(start + System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// A simple but fast search.
        /// </summary>
        /// <param name="name">The name of the Shortcut.</param>
        /// <returns>The Shortcut</returns>
        public Shortcut FindByName(string name)
        {
            return Find(e => e.Name == name);
        }

        /// <summary>
        /// A simple but fast search.
        /// </summary>
        /// <param name="id">The unique ID of the Shortcut.</param>
        /// <returns>The Shortcut</returns>
        public Shortcut FindById(string id)
        {
            return Find(e => e.ID == id);
        }

        /// <returns>Returns a filtered list of shortcuts that are web references stored in the URI shortcuts folder.</returns>
        public List<Shortcut> FindAllWebShortcuts()
        {
            return FindAll(
                e => e.FileName.Contains(LinkerUtil.General.UriShortcutsFolder) && e.TargetIsWebShortcut
            );
        }

        /// <summary>
        /// A LINQ query searching for the item.
        /// </summary>
        /// <param name="searchPattern">The search pattern.</param>
        /// <returns>A list with file names or empty list.</returns>
        public List<Shortcut> FindAllBySearchPattern(string searchPattern)
        {
            // Name, path, date, note, tags and type are joined without separators, so a pattern
            // can match across field boundaries. For example, name "ab" and path "cd" match "bc".
            // A null pattern throws.
            return FindAll(e => 
                (e.Name + e.FileName + e.GetFormatedTargetFileLastWriteTime().ToString("dd.MM.yyyy HH:mm:ss") + e.Note + e.Tags + e.ShortcutType).ToLower().Contains(searchPattern.ToLower())
            );
        }

        /// <summary>
        /// A LINQ query searching for the item.
        /// </summary>
        /// <param name="fileName">The filename of the item.</param>
        /// <returns>A list with file names or empty list.</returns>
        public Shortcut FindByFileName(string fileName)
        {
            // Any exception in the comparison counts as no match, so one bad entry cannot stop the
            // search.
            return Find(e =>
            {
                try
                {
                    return e.FileName == fileName;
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// A LINQ query searching for the item.
        /// </summary>
        /// <param name="start">The beginning of the filename of the item.</param>
        /// <returns>The Shortcut</returns>
        public Shortcut FindByFileNameStartingWith(string start)
        {
            return Find(e => e.FileName.StartsWith(start));
        }

        /// <summary>
        /// A LINQ query searching for the item.
        /// </summary>
        /// <returns>A list with file names or empty list.</returns>
        public List<Shortcut> FindAllByMissingTags()
        {
            return FindAll(e => string.IsNullOrEmpty(e.Tags));
        } 

        public List<Shortcut> FindAllByMissingPath()
        {
            return FindAll(e => string.IsNullOrEmpty(e.ParentFolderPath));
        }

        
        /// <summary>
        /// An item matches only when it contains every selected tag as a case-insensitive
        /// substring, so "art" also matches "party". An empty selection returns every tagged item,
        /// and null does the same.
        /// </summary>
        public List<Shortcut> FindAllByTags(List<string> selectedTags)
        {
            if(selectedTags != null)
            {
                return FindAll(delegate(Shortcut shortcut)
                {
                    if (string.IsNullOrEmpty(shortcut.Tags))
                        return false;

                    int tagListMatches = 0;
                    foreach (string s in selectedTags)
                    {
                        if (shortcut.Tags.ToLower().Contains(s.ToLower()))
                            tagListMatches++;
                    }

                    return tagListMatches == selectedTags.Count;
                });
            }
            else
                return FindAll(e => { if(string.IsNullOrEmpty(e.Tags)) return false; return true;} );
        }
        #endregion
    }
}
