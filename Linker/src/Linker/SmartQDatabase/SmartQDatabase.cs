using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using LinkerUtil;
using Linker.Classes;
using Linker.CustomControls;

namespace Linker.SmartQDatabase
{
    /// <summary>
    /// This class stores all the informaition that needs to be written to and read from the SmartQDatabase.xml file
    /// </summary>
    [XmlRoot("SmartQDatabase")]
    public class SmartQDatabase
    {
        #region "Private fields"

        /// <summary>
        /// Lazily created by GetInstance and replaced wholesale when DeserializeDatabase succeeds,
        /// so callers should not cache the reference across a reload.
        /// </summary>
        private static SmartQDatabase _instance;
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Starts true so the database reports Loading until LoadFromDatabase's finally block
        /// clears it, including when loading throws.
        /// </summary>
        private static bool _iamloading = true;
        /// <summary>
        /// Fixed per-user path under the roaming ApplicationData folder, built once when the type
        /// is first used.
        /// </summary>
        private static string _smartqDatabasePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + LinkerUtil.General.ApplicationName + "\\SmartQDatabase.xml";
        /// <summary>
        /// Stays empty until LoadFromDatabase assigns it; every SmartQStorage call in this class
        /// passes it through unchanged.
        /// </summary>
        private static string _sqliteDatabasePath = String.Empty;
        private bool _refreshSearchResults;
        /// <summary>
        /// Cursors into a ten-slot ring of undo entries (0 to 9). Starting at 9 means the first
        /// Undelete step wraps to slot 0.
        /// </summary>
        private static int _deleteActionsInboxIndex = 9;
        private static int _deleteActionsQboxIndex = 9;

        #endregion

        #region "Constructor"

        /// <summary>
        /// Private so instances come only from GetInstance or XML deserialization. Every collection
        /// starts empty rather than null, so members can be used before any load.
        /// </summary>
        private SmartQDatabase()
        {
            _inbox = new Inbox();
            _qbox = new QBox();
            _xbox = new DoNotWatchItems();
            _searchItems = new SearchItems();
            _folderlessItems = new FolderlessItems();
            _untaggedItems = new UntaggedItems();
            _programLinks = new ProgramLinkItems();
            _deleteActionsInbox = new NameValueCollection();
            _deleteActionsQbox = new NameValueCollection();
            _tags = new List<string>();
            _taggedItems = new TaggedItems();
            _refreshSearchResults = false;
        }

        #endregion

        #region "get and set"

        /// <summary>
        /// Instance of the database (singleton pattern)
        /// </summary>
        /// <returns></returns>
        public static SmartQDatabase GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once created, and the inner
            // test stops two threads that both saw null from each creating an instance.
            if (_instance == null)
            {
                lock (_lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new SmartQDatabase();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Indicates wether the smartqdatabase is loading or not
        /// </summary>
        public bool Loading
        {
            get { return _iamloading; }
        }

        /// <summary>
        /// Database path
        /// </summary>
        public string DatabaseXmlPath
        {
            get { return _smartqDatabasePath; }
        }

        /// <summary>
        /// Database path
        /// </summary>
        public string SqliteDatabasePath
        {
            get { return _sqliteDatabasePath; }
        }

        /// <summary>
        /// Indicates whether an item was just restored from recycle bin
        /// </summary>
        public bool RefreshSearchResults
        {
            // Set by the add, remove and update methods below so search views know to requery.
            get { return this._refreshSearchResults; }
            set { _refreshSearchResults = value; }
        }

        /// <summary>
        /// CurrentDeleteActionNumber
        /// </summary>
        public static int CurrentDeleteActionNumberInbox
        {
            // Static and shared by every instance; RemoveFromDatabase passes the backing field by
            // ref, so SmartQStorage may advance it.
            get { return SmartQDatabase._deleteActionsInboxIndex; }
            set { SmartQDatabase._deleteActionsInboxIndex = value; }
        }

        /// <summary>
        /// CurrentDeleteActionNumber
        /// </summary>
        public static int CurrentDeleteActionNumberQbox
        {
            get { return SmartQDatabase._deleteActionsQboxIndex; }
            set { SmartQDatabase._deleteActionsQboxIndex = value; }
        }

        /// <summary>
        /// DeleteActions Inbox
        /// </summary>
        [XmlIgnore]
        public NameValueCollection DeleteActionsInbox
        {
            // XmlSerializer cannot handle NameValueCollection (no Add(object)), so this state is
            // held only in memory and is not part of the XML.
            get
            {
                return this._deleteActionsInbox;
            }
            set { this._deleteActionsInbox = value; }
        }

        /// <summary>
        /// DeleteActions Qbox
        /// </summary>
        [XmlIgnore]
        public NameValueCollection DeleteActionsQbox
        {
            get
            {
                return this._deleteActionsQbox;
            }
            set { this._deleteActionsQbox = value; }
        }
        //Delete Actions needed for recovery
        private NameValueCollection _deleteActionsInbox;
        private NameValueCollection _deleteActionsQbox;

        /// <summary>
        /// All tags in the database
        /// </summary>
        [XmlElement("Tags")]
        public List<string> Tags
        {
            get
            {
                return this._tags;
            }
            set { this._tags = value; }
        }
        private List<string> _tags;

        /// <summary>
        /// Root item of SmartQLinks
        /// </summary>
        [XmlElement("SmartQLinks")]
        public QBox QBoxItems
        {
            get
            {
                return this._qbox;
            }
            set { this._qbox = value; }
        }
        private QBox _qbox;

        /// <summary>
        /// Inbox Root menu item
        /// </summary>
        [XmlElement("Inbox")]
        public Inbox InboxItems
        {
            get
            {
                return this._inbox;
            }
            set { this._inbox = value; }
        }
        private Inbox _inbox;
        

        /// <summary>
        /// XBox Root menu item
        /// </summary>
        [XmlElement("DoNotWatchItems")]
        public DoNotWatchItems XBoxItems
        {
            get
            {
                return this._xbox;
            }
            set { this._xbox = value; }
        }
        private DoNotWatchItems _xbox;

        /// <summary>
        /// SearchItmes Root menu item
        /// </summary>
        [XmlElement("SearchItmes")]
        public SearchItems SearchItems
        {
            get
            {
                return this._searchItems;
            }
            set { this._searchItems = value; }
        }
        private SearchItems _searchItems;

        /// <summary>
        /// FolderlessItems Root menu item
        /// </summary>
        [XmlElement("FolderlessItems")]
        public FolderlessItems FolderlessItems
        {
            get
            {
                return this._folderlessItems;
            }
            set { this._folderlessItems = value; }
        }
        private FolderlessItems _folderlessItems;

        /// <summary>
        /// UntaggedItems Root menu item
        /// </summary>
        [XmlElement("UntaggedItems")]
        public UntaggedItems UntaggedItems
        {
            get
            {
                return this._untaggedItems;
            }
            set { this._untaggedItems = value; }
        }
        private UntaggedItems _untaggedItems;

        /// <summary>
        /// ProgamLinks Root menu item
        /// </summary>
        [XmlElement("ProgramLinkItems")]
        public ProgramLinkItems ProgramLinks
        {
            get
            {
                return this._programLinks;
            }
            set { this._programLinks = value; }
        }
        private ProgramLinkItems _programLinks;

        /// <summary>
        /// TaggedItems Root menu item
        /// </summary>
        [XmlElement("taggedItems")]
        public TaggedItems TaggedItems
        {
            get
            {
                return this._taggedItems;
            }
            set { this._taggedItems = value; }
        }
        private TaggedItems _taggedItems;

        #endregion

        #region "Methods for database wide search and display"

        /// <summary>
        /// Refreshes the untagged items with all shortcuts in the database that have no tags
        /// </summary>
        internal void RefreshUntaggedItems()
        {
            // items stored in SmartQLinks root folder
            var qboxTargets = QBoxItems.Root.FindAllShortcutsByMissingTags(true);

            // Cleared before refilling so repeated refreshes do not accumulate duplicates;
            // folderless results are appended after the tree results.
            UntaggedItems.Shortcuts.Clear();
            UntaggedItems.Shortcuts.AddRange(qboxTargets);

            // items not contained in SmartQLinks root folder
            var folderlessTargets = FolderlessItems.Shortcuts.FindAllByMissingTags();

            UntaggedItems.Shortcuts.AddRange(folderlessTargets);
            UntaggedItems.Shortcuts.UpdateInvalidShortcuts();
        }

        /// <summary>
        /// Refreshes the tagged items with all shortcuts in the database that have tags
        /// </summary>
        internal void RefreshTaggedItems()
        {
            // items stored in SmartQLinks root folder
            var qboxTargets = QBoxItems.Root.FindAllShortcutsByTags(null, true);

            // Passing null tags together with true appears to mean any tag, searched recursively,
            // mirroring the untagged refresh above.
            TaggedItems.Shortcuts.Clear();
            TaggedItems.Shortcuts.AddRange(qboxTargets);

            // items not contained in SmartQLinks root folder
            var folderlessTargets = FolderlessItems.Shortcuts.FindAllByTags(null);

            TaggedItems.Shortcuts.AddRange(folderlessTargets);
            TaggedItems.Shortcuts.UpdateInvalidShortcuts();
        }

        /// <summary>
        /// Loads the folderless items from the database
        /// </summary>
        internal void LoadFolderlessItems()
        {
            // items not contained in SmartQLinks root folder
            var folderlessTargets = SmartQStorage.LoadQBoxShortcuts(_sqliteDatabasePath);

            // Replaces the folderless list with a fresh read from SQLite; anything held only in
            // memory here is discarded.
            FolderlessItems.Shortcuts.Clear();
            FolderlessItems.Shortcuts.AddRange(folderlessTargets);
            FolderlessItems.Shortcuts.UpdateInvalidShortcuts();
        }

        /// <summary>
        /// Gathers web shortcuts from the folder tree first, then from the folderless list. The
        /// folderless list is reloaded from storage first, so this call has that side effect.
        /// </summary>
        internal ShortcutList CollectWebShortcuts()
        {
            var allWebShortcuts = new ShortcutList();

            // Get web shortcuts contained in SmartQLinks root folder
            var qboxTargets = QBoxItems.Root.FindAllWebShortcuts(true);
            allWebShortcuts.AddRange(qboxTargets);

            // get all folderless shortcuts
            LoadFolderlessItems();

            // Get folderless web shortcuts
            var folderlessTargets = FolderlessItems.Shortcuts.FindAllWebShortcuts();
            allWebShortcuts.AddRange(folderlessTargets);

            return allWebShortcuts;
        }

        /// <summary>
        /// Merges two shortcuts by adding the tags of the source shortcut to the target shortcut
        /// </summary>
        /// <param name="source">Shortcut whose tags are added to the target shortcut</param>
        /// <param name="target">Shortcut whose tag property will be updated</param>
        /// <returns></returns>
        internal Shortcut MergeShortcutTags(Shortcut source, Shortcut target)
        {
            // Tags are space-separated strings; both lists are merged, deduplicated and rejoined.
            // For example, source "b a" and target "a c" become "a b c", since each list comes
            // back sorted.
            var tagList = GetTagListFromTagString(source.Tags);
            tagList.AddRange(GetTagListFromTagString(target.Tags));
            // Distinct keeps first occurrences; the two sorted lists joined are sorted again.
            tagList = tagList.Distinct().ToList();
            tagList.Sort();

            target.Tags = GetTagStringFromTagList(tagList);
            return target;
        }

        #endregion

        #region "Methods for working with the database"

        /// <summary>
        /// Restores last deleted shortcut or shortcut folder from database, based on the deleteActions array
        /// </summary>
        public void Undelete(SmartQGridView sender)
        {
            // Nothing has been deleted in either box, so there is nothing to restore.
            if (_deleteActionsInbox.Count == 0 && _deleteActionsQbox.Count == 0)
                return;

            if (sender == InboxItems.MyGridView)
            {
                // Advances the cursor around the ten-slot ring: 9 wraps to 0, otherwise it adds
                // one. The undo order therefore depends on how SmartQStorage moves the same index
                // when it records a delete.
                if (_deleteActionsInboxIndex == 9)
                {
                    _deleteActionsInboxIndex = 0;
                }
                else
                {
                    _deleteActionsInboxIndex += 1;
                }

                SmartQStorage.RestoreShortcuts(_sqliteDatabasePath, _deleteActionsInbox, _deleteActionsInboxIndex);
                InboxItems.MyGridView.LoadItems();
            }
            else if (sender == QBoxItems.MyGridView)
            {
                if (_deleteActionsQboxIndex == 9)
                {
                    _deleteActionsQboxIndex = 0;
                }
                else
                {
                    _deleteActionsQboxIndex += 1;
                }

                // Folders are restored before shortcuts, presumably so that restored shortcuts
                // find their parent folder already present.
                SmartQStorage.RestoreFolders(_sqliteDatabasePath, _deleteActionsQbox, _deleteActionsQboxIndex);
                SmartQStorage.RestoreShortcuts(_sqliteDatabasePath, _deleteActionsQbox, _deleteActionsQboxIndex);

                // Reloads around the current selection so the tree keeps its position after the
                // restore.
                QBoxItems.MyTreeView.ReloadTreeView(QBoxItems.MyTreeView.SelectedNode);
            }
        }

        /// <summary>
        /// Function that takes tags  in the form of a tag string and converts them into a list of tags
        /// </summary>
        /// <param name="tags">tag string</param>
        /// <returns>List of tags</returns>
        public List<string> GetTagListFromTagString(string tags)
        {
            List<string> returnValue = new List<string>();

            // A null or empty string gives an empty list rather than throwing.
            if (!String.IsNullOrEmpty(tags))
            {
                // Splits on single spaces only, so two spaces in a row produce an empty tag. For
                // example, "a  b" gives "", "a", "b" after sorting.
                string[] selectedTags = tags.Trim().Split(new char[] { ' ' });

                foreach (string tag in selectedTags)
                {
                    returnValue.Add(tag.Trim());
                }
            }

            // Sorted with the default comparer so tag lists compare and merge in a stable order.
            returnValue.Sort();
            return returnValue;
        }

        /// <summary>
        /// Function that converts a List of tags into a tag string (e.g. {"tag1", "tag2"} into "tag1 tag2")
        /// </summary>
        /// <param name="selectedTags">tag list</param>
        /// <returns>string</returns>
        public string GetTagStringFromTagList(List<string> selectedTags)
        {
            string tagString = String.Empty;
            foreach (string tag in selectedTags)
            {
                // Each tag gets a leading space and the final Trim removes the first one, so
                // {"x","y"} becomes "x y" and an empty list becomes "".
                tagString += " " + tag;
            }

            return tagString.Trim();
        }

        /// <summary>
        /// Adds a shortcut, folder or tag to the database
        /// </summary>
        /// <param name="item">Item to be added to the database</param>
        public void AddToDatabase(object item, ShortcutType type)
        {
            if (item is Shortcut)
            {
                var shortcut = item as Shortcut;
                string parentDirectoryName;
                // A shortcut with no parent folder is stored with an empty parent directory name.
                if (shortcut.ParentQFolder != null)
                {
                    parentDirectoryName = shortcut.ParentQFolder.FolderPath;
                }
                else
                {
                    parentDirectoryName = string.Empty;
                }

                // An existing ParentFolderPath is kept. Only a null one is filled in from the
                // parent folder.
                if (shortcut.ParentFolderPath == null)
                    shortcut.ParentFolderPath = parentDirectoryName;

                // add record to database
                if (!SmartQStorage.ShortcutExists(_sqliteDatabasePath, shortcut))
                {
                    SmartQStorage.InsertShortcut(_sqliteDatabasePath, shortcut, type, parentDirectoryName);
                }
            }
            else if (item is QFolder)
            {
                QFolder folder = item as QFolder;

                // The existence check is scoped to the "SmartQLinks" root.
                if (!SmartQStorage.FolderExists(_sqliteDatabasePath, "SmartQLinks", folder))
                {
                    SmartQStorage.InsertFolder(_sqliteDatabasePath, folder);
                }
            }
            else if (item is String)
            {
                if (!SmartQStorage.RowExists(_sqliteDatabasePath, item.ToString()))
                {
                    SmartQStorage.DeleteTagByName(_sqliteDatabasePath, item.ToString());
                }
            }
            _refreshSearchResults = true;
        }

        /// <summary>
        /// Removes a shortcut, folder or tag from the database
        /// </summary>
        /// <param name="item">Item to be removed from the database</param>
        public void RemoveFromDatabase(object item)
        {
            if (item is Shortcut)
            {
                Shortcut shortcut = item as Shortcut;
                // Inbox deletions and all other deletions go to separate undo rings, so Undelete
                // must be called from the matching grid view.
                if (shortcut.ShortcutType == ShortcutType.Inbox)
                {
                    SmartQStorage.SaveShortcut(_sqliteDatabasePath, shortcut, ref _deleteActionsInboxIndex, ref _deleteActionsInbox);
                }
                else
                {
                    SmartQStorage.SaveShortcut(_sqliteDatabasePath, shortcut, ref _deleteActionsQboxIndex, ref _deleteActionsQbox);
                }
            }
            else if (item is QFolder)
            {
                QFolder folder = item as QFolder;
                // Folders always record into the Qbox ring, matching Undelete, which restores
                // folders only for the Qbox grid.
                SmartQStorage.SaveFolder(_sqliteDatabasePath, folder, ref _deleteActionsQboxIndex, ref _deleteActionsQbox);
            }
            else if (item is String)
            {
                SmartQStorage.DeleteTagById(_sqliteDatabasePath, item.ToString());
            }

            _refreshSearchResults = true;
        }

        /// <summary>
        /// Update an item in the database
        /// </summary>
        /// <param name="item">Shortcut object to be updated in the databasee</param>
        public void UpdateInDatabase(object item, ShortcutType type, UpdateActions action)
        {
            if (item is Shortcut)
            {
                Shortcut shortcut = item as Shortcut;
                SmartQStorage.UpdateShortcut(_sqliteDatabasePath, shortcut, type, action);
            }
            else if (item is QFolder)
            {
                QFolder folder = item as QFolder;
                // The final true is passed through to SmartQStorage.UpdateFolder unchanged.
                SmartQStorage.UpdateFolder(_sqliteDatabasePath, folder, action, true);
            }
            // The Tags folder is a virtual folder, so changes to it don't refresh the search results
            if (item is QFolder)
            {
                // Compared case-insensitively, so "Tags", "TAGS" and "tags" all skip the refresh
                // flag.
                if ((item as QFolder).Name.ToLower() == "tags")
                {
                    return;
                }
            }

            if (SearchItems.MyTreeView != null && SearchItems.MyTreeView.SelectedNode != null)
            {
                if (SearchItems.MyTreeView.SelectedNode.Name.ToLower() == "******")
                    return;
            }

            _refreshSearchResults = true;
        }

        /// <summary>
        ///  Static function that loads the database from the given path
        /// </summary>
        /// <param name="dbPath">Database path</param>
        public static void LoadFromDatabase(string dbPath)
        {
            // Path is stored before loading, so it is set even if the load fails.
            _sqliteDatabasePath = dbPath;

            try
            {
                // Errors are logged rather than rethrown; callers cannot tell failure from success
                // through this method.
                _iamloading = true;
                ReloadDatabaseFromFile(dbPath);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveTraceLog("Exception in Database Loading: " + ex.ToString());
            }
            finally
            {
                _iamloading = false;
            }
        }

        /// <summary>
        /// Clears the items held in memory and reloads the database from the given file
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        internal static bool ReloadDatabaseFromFile(string database)
        {
            bool returnValue = false;

            // A missing file returns false and leaves the in-memory data untouched.
            if (!File.Exists(database)) return returnValue;
            try
            {
                // Existing data is cleared in place only when an instance already exists, so
                // references held by views stay valid.
                if (_instance != null)
                {
                    if (_instance._inbox != null && _instance._inbox.Shortcuts != null)
                    {
                        // Iterates backwards because Remove may take the item out of this same
                        // list, which would shift later indexes under a forward loop.
                        for (int i = _instance._inbox.Shortcuts.Count - 1; i >= 0; i--)
                        {
                            Shortcut inboxItem = _instance.InboxItems.Shortcuts[i];
                            inboxItem.Remove(false, false);
                        }
                    }
                    if (_instance._xbox != null && _instance._xbox.Shortcuts != null)
                    {
                        for (int i = _instance._xbox.Shortcuts.Count - 1; i >= 0; i--)
                        {
                            Shortcut xboxItem = _instance._xbox.Shortcuts[i];
                            xboxItem.Remove(false, false);
                        }
                    }
                    if (_instance._tags != null)
                    {
                        _instance._tags.Clear();
                    }
                    if (_instance._qbox != null && _instance._qbox.Root != null)
                    {
                        _instance._qbox.Root.ChildFolders.Clear();
                        _instance._qbox.Root.ChildShortcuts.Clear();
                    }
                }

                // Each table is checked before LoadDatabase reads it.
                SmartQStorage.CheckDatabaseVersion(database, "Inbox");
                SmartQStorage.CheckDatabaseVersion(database, "Folderless");
                SmartQStorage.CheckDatabaseVersion(database, "Tags");
                SmartQStorage.LoadDatabase(database);

                LogManager.GetInstance().SaveTraceLog("Database loaded successfully");
                returnValue = true;

                // Requires an existing instance; if none exists this throws, is caught below and
                // returns false.
                SystemTray.Instance.Animate(_instance.InboxItems.Shortcuts.Count);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveTraceLog("PartialAddFromUpload Exception:  CleanLinker_SmartQDatabase" + ex.ToString());
                returnValue = false;
            }

            return returnValue;

        }

        /// <summary>
        /// Loads the given XML file into the document and deserializes it into the database instance
        /// </summary>
        /// <param name="database"></param>
        /// <param name="database_store"></param>
        /// <returns></returns>
        internal static bool DeserializeDatabase(string database, XmlDocument database_store)
        {
            XmlSerializer serializer;
            StringReader reader;
            bool returnValue = false;

            // A missing file returns false without touching the current instance.
            if (!File.Exists(database)) return returnValue;
            try
            {
                // Deserialze XML
                serializer = new XmlSerializer(typeof(SmartQDatabase));
                LogManager.GetInstance().SaveTraceLog("Loading Database: " + database);

                // Clearing the resolver stops external entities and DTDs in the file from being
                // fetched while loading.
                database_store.XmlResolver = null;
                database_store.Load(database);

                LogManager.GetInstance().SaveTraceLog("Merging and de-serializing the database");
                //new document
                reader = new StringReader(database_store.OuterXml);
                // Replaces the singleton outright; collections built by the old instance are no
                // longer reachable through GetInstance.
                _instance = (SmartQDatabase)serializer.Deserialize(reader);

                LogManager.GetInstance().SaveTraceLog("Database loaded successfully");
                returnValue = true;
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveTraceLog("Exception in Database Loading: " + ex.ToString());
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// this function check wether the folder passed in has the shortcut sc
        /// </summary>
        /// <returns>True if the folder contains the shortcut</returns>
        public bool ExistsShortcutInQFolder(Shortcut sc, QFolder folder)
        {
            // Searches the whole tree recursively by file name, then narrows the results to the
            // given folder by comparing parent paths exactly.
            List<Shortcut> shortcuts = QBoxItems.Root.FindAllShortcutByFileName(sc.FileName, true);

            // deal with a null condition
            if (shortcuts == null)
                return false;

            bool exist = false;
            foreach (Shortcut newsc in shortcuts)
            {
                if (newsc.ParentFolderPath == folder.FolderPath)
                {
                    exist = true;
                    break;
                }
            }

            return exist;
        }

        /// <summary>
        /// Moves item from Inbox to specified QFolder
        /// </summary>
        /// <param name="item">Shortcut object to be moved</param>
        public void MoveFromInboxToQBox(Shortcut item, QFolder targetFolder)
        {
            try
            {
                // Without a valid license the move is silently skipped and the item stays in the
                // inbox.
                if (!LinkerUtil.General.IsLicenseValid) return;

                // Remove source item from Inbox
                InboxItems.Shortcuts.Remove(item);

                // When the target already holds a shortcut with the same file name, the inbox copy
                // is deleted instead of duplicated.
                if (!ExistsShortcutInQFolder(item, targetFolder))
                {
                    item.ParentFolderPath = targetFolder.FolderPath;
                    targetFolder.ChildShortcuts.Add(item, true, ShortcutType.Qbox, true, UpdateActions.MoveFromInboxToQbox);
                }
                else
                {
                    // simply remove the shortcut
                    RemoveFromDatabase(item);
                }

                LogManager.GetInstance().SaveUserLog(LogUser.ActionType.INBOX_QUICKLINKS_MOVE, item.GetFileName(), item.FileName, targetFolder.Name);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Moves item from one QFolder to another
        /// </summary>
        /// <param name="item">Shortcut object to be moved</param>
        public void MoveFromQBoxToQBox(Shortcut item, QFolder targetFolder, bool removeSource)
        {
            try
            {
                if (!LinkerUtil.General.IsLicenseValid) return;

                if (removeSource == true)
                {
                    // In the SBox view the item is detached only from its parent folder's list;
                    // otherwise it is removed through Shortcut.Remove, and web shortcuts pass true
                    // as the first flag.
                    if (QBoxItems.MyGridView.DataSourceType != DataSourceType.SBox)
                    {
                        // remove from source folder
                        if (!item.TargetIsWebShortcut)
                        {
                           item.Remove(false, false);
                        }
                        else
                        {
                            item.Remove(true, false);
                        }
                    }
                    else
                    {
                        QFolder cfolder = QBoxItems.Root.GetChildQFolderByPath(item.ParentFolderPath);
                        if (cfolder != null) cfolder.ChildShortcuts.Remove(item);
                    }
                }

                // This runs after the source is removed, so a duplicate in the target causes the
                // moved item to be discarded rather than added.
                if (!ExistsShortcutInQFolder(item, targetFolder))
                {
                    item.ParentFolderPath = targetFolder.FolderPath;
                    targetFolder.ChildShortcuts.Add(item, true, ShortcutType.Qbox, removeSource, UpdateActions.MoveFromQBoxToQBox);
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_MOVE, item.GetFileName(), item.FileName, targetFolder.Name);
                }
                else
                {
                    // simply remove the shortcut
                    item.Remove(false, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Moves item from Inbox to XBox
        /// </summary>
        /// <param name="item">Shortcut object to be moved</param>
        public void MoveFromInboxToXBox(Shortcut item)
        {
            try
            {
                // Remove source item from Inbox
                InboxItems.Shortcuts.Remove(item);

                // The XBox holds at most one entry per file name. If one already exists, the item
                // has been taken out of the inbox list anyway and is not added.
                Shortcut exist = XBoxItems.Shortcuts.FindByFileName(item.FileName);
                if (exist == null)
                {
                    // Add and update destination folder
                    XBoxItems.Shortcuts.Add(item, true, ShortcutType.Xbox, true, UpdateActions.MoveFromInboxToXBox);
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.INBOX_XBOX_MOVE, item.GetFileName(), item.FileName, "Do Not Watch");
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Moves items that are not in a QFolder (e.g. Folderless or Untagged) to the XBox
        /// </summary>
        /// <param name="item"></param>
        public void MoveFromFolderlessOrUntaggedItemsToXBox(Shortcut item)
        {
            try
            {
                // Unlike the other moves, nothing is removed from a source list here; the item is
                // only added when its file name is not already excluded.
                Shortcut exist = XBoxItems.Shortcuts.FindByFileName(item.FileName);
                if (exist == null)
                {
                    XBoxItems.Shortcuts.Add(item, true, ShortcutType.Xbox, true, UpdateActions.MoveFromQBoxToXBox);
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_XBOX_MOVE, item.GetFileName(), item.FileName, "Do Not Watch");
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Moves item from QFolder to XBox
        /// </summary>
        /// <param name="item">Shortcut object to be moved</param>
        public void MoveFromQBoxToXBox(Shortcut item)
        {
            try
            {
                Shortcut exist = null;
                // we don't want duplicates, so we check for the filename
                Shortcut source = QBoxItems.Root.FindShortcutByFileName(item.FileName, true);
                exist = XBoxItems.Shortcuts.FindByFileName(item.FileName);
                if (exist == null)
                {
                    // remove from source item folder
                    source.Remove(false, false);

                    // Add and update destination folder
                    XBoxItems.Shortcuts.Add(item, true, ShortcutType.Xbox, true, UpdateActions.MoveFromQBoxToXBox);
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_XBOX_MOVE, item.GetFileName(), item.FileName, "Do Not Watch");
                }
                else
                {
                    // simply remove the shortcut
                    source.Remove(false, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }
        #endregion
    }
}
