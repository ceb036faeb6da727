/*
 * Stores the program's shortcuts and QBox folder tree in a SQLite file and loads them back into
 * the SmartQDatabase singleton. Every method is static and shares one connection field. Most
 * methods open a new connection from the given path only when the shared one is not open, record
 * that they did so, and close it in finally. A caller that opens the connection first can
 * therefore run many calls over it, which ExportXml does. Schema setup (EnsureDatabase,
 * UpgradeSchema, RecreateTables) precedes LoadDatabase, which fills the in-memory lists and hands
 * off to LoadFolderTree through the shared command, reader and path list. SaveShortcut and
 * SaveFolder write copies of items into other tables and record their IDs in a
 * NameValueCollection, which RestoreShortcuts and RestoreFolders later read back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Linker.Forms;
using Linker.SmartQDatabase;
using Shortcut = Linker.SmartQDatabase.Shortcut;
using LinkerUtil;
using System.Data;
using System.Data.SQLite;

/// <summary>
/// Holds no instance state: the four static fields are shared by every method, and several methods
/// replace the connection field outright, so the order of calls decides which connection a later
/// call finds open.
/// </summary>
internal sealed class SmartQStorage
{
    /// <summary>
    /// Sqlite connection object
    /// </summary>
    private static SQLiteConnection conn;

    /// <summary>
    /// Filled by LoadDatabase with the FolderPath column of every QBoxFolderTable row, then pruned
    /// and walked by LoadFolderTree to find each folder's direct children; it stays null until
    /// LoadDatabase has run.
    /// </summary>
    private static List<string> parentPaths = null;

    /// <summary>
    /// Shared command used by UpgradeSchema, LoadDatabase and LoadFolderTree; most other methods
    /// declare a local command of the same name that hides this field. LoadFolderTree has no
    /// connection setup of its own and depends on LoadDatabase having bound this command to an open
    /// connection.
    /// </summary>
    private static SQLiteCommand cmd = null;

    /// <summary>
    /// Shared reader slot; the code closes each reader stored here before the next statement runs
    /// on the same command or connection, and LoadFolderTree relies on that so its recursive calls
    /// can reuse the slot.
    /// </summary>
    private static SQLiteDataReader sqlReader = null;

    /// <summary>
    /// Inserts one SmartQDbTable row per SmartQDb element of the XML file, built from its SQDbID,
    /// Name and Version attributes. Returns false without touching the database when the file is
    /// missing, false after logging when any step throws (for example an element lacking one of the
    /// three attributes), and true once every element has been inserted.
    /// </summary>
    internal static bool ImportXml(string xmlFilePath, string sqliteFilePath, ProgressDialog progDlg)
    {
        if (File.Exists(xmlFilePath))
        {
            try
            {
                // Replaces the shared connection unconditionally, so any connection the field held
                // before is no longer referenced by it after this call.
                conn = new SQLiteConnection();

                conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
                conn.Open();
                // Only the QBOX_CONFIG flag is set here, so the SmartQDbTable insert below relies
                // on that table already existing, as EnsureDatabase and UpgradeSchema create it.
                RecreateTables(false, false, true, false, false, false, false);

                // Progress jumps to 45 before parsing and then moves one step per inserted
                // element.
                progDlg.progressBar.Value = 45;

                XmlDocument xmlDbase = new XmlDocument();
                // XmlDocument.Load throws on a malformed file; the catch below turns that into a
                // false result.
                xmlDbase.Load(xmlFilePath);

                // This local command hides the static cmd field, so the shared command used by
                // LoadDatabase and LoadFolderTree is not changed by an import.
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;

                foreach (XmlNode xmlNode in xmlDbase.GetElementsByTagName("SmartQDb"))
                {
                    // Each attribute value has its single quotes doubled before it is placed
                    // between quotes in the SQL text, so a value such as Docs'n'Notes is written
                    // as Docs''n''Notes and stored with single quotes again.
                    cmd.CommandText = "INSERT INTO [SmartQDbTable]" +
                    "([SQDbID]," +
                    "[Name]," +
                    "[Version]" +
                    ")" +
                    "VALUES('" +
                    xmlNode.Attributes["SQDbID"].Value.Replace("'", "''") +
                    "','" +
                    xmlNode.Attributes["Name"].Value.Replace("'", "''") +
                    "','" +
                    xmlNode.Attributes["Version"].Value.Replace("'", "''") +
                    "')";
                    cmd.ExecuteNonQuery();

                    // Keeps the bar within range by wrapping: a value of 98 becomes 99 for one
                    // element, and the next element, seeing 99, resets it to 1.
                    if (progDlg.progressBar.Value >= 99)
                    {
                        progDlg.progressBar.Value = 1;
                    }
                    else
                    {
                        progDlg.progressBar.Value += 1;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure ends the import at the element that failed; rows inserted before it
                // stay in the table because no transaction wraps the loop.
                LogManager.GetInstance().SaveLogException(ex);
                return false;
            }
            finally
            {
                // Runs on both the true and the false return, so the connection opened above is
                // closed whatever the outcome.
                conn.Close();
            }
        }
        return false;
    }

    /// <summary>
    /// Puts back shortcuts whose copies SaveShortcut wrote: the IDs come from the collection entry
    /// for currentSearchIndex, each copy is read, turned into a Shortcut and added to the list or
    /// folder matching its type. Each ID is handled in its own transaction, and the collection
    /// entry is removed once the loop completes.
    /// </summary>
    internal static void RestoreShortcuts(string sqliteFilePath, NameValueCollection collection, int currentSearchIndex)
    {
        // Set to true only when this call opens the connection itself; the finally block then
        // closes it, while a connection the caller already had open is left open.
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand sqlInsertCmd = new SQLiteCommand();
        sqlInsertCmd.Connection = conn;
        try
        {
            // Same key format SaveShortcut writes, for example index 3 gives "3_SearchConfig".
            string collectionKey = currentSearchIndex + "_SearchConfig";
            string searchValue = collection[collectionKey];

            // Nothing was saved under this index; returning here still runs the finally block,
            // which disposes the command and closes a connection opened by this call.
            if (string.IsNullOrEmpty(searchValue))
            {
                return;
            }

            // The NameValueCollection indexer joins several values added under one key with
            // commas, so two SaveShortcut calls that stored "12" and "15" under the key yield
            // "12,15", split here into two IDs.
            char[] delimiters = new char[] { ',' };
            string[] parts = searchValue.Split(delimiters);
            foreach (string shortcutId in parts)
            {
                // Begins a transaction per ID, so the read, the re-add and the follow-up statement
                // for one shortcut are grouped before the next ID starts.
                sqlInsertCmd.CommandText = Constants.BEGIN_TRANSACTION;
                sqlInsertCmd.ExecuteNonQuery();

                //Get the saved copy of the deleted shortcut, by its ID
                sqlInsertCmd.CommandText = "SELECT * FROM [" + StringTable.av(59406094) + "] WHERE SID = @tag";
                // The ID travels as a named parameter; Parameters.Clear further down empties the
                // list so the next ID does not add a second @tag alongside the first.
                sqlInsertCmd.Parameters.AddWithValue("@tag", shortcutId);
                sqlReader = sqlInsertCmd.ExecuteReader();
                if (sqlReader.HasRows)
                {
                    while (sqlReader.Read())
                    {
                        // Columns 5 and 6 hold the text of a bool; values written through string
                        // concatenation of a bool read "True" or "False", which bool.Parse
                        // accepts, while any other text throws and the outer catch ends the whole
                        // restore.
                        bool isHighPriority = bool.Parse(sqlReader[5].ToString());
                        bool isNetworkTarget = bool.Parse(sqlReader[6].ToString());
                        // Columns are read by position in ShortcutTable's order: ID, type text
                        // (turned into a ShortcutType by ParseShortcutType), name, item path,
                        // parent folder path, the two flags, tags, note and URL.
                        var shortcut = new Shortcut(sqlReader[0].ToString(),
                                                        ParseShortcutType(sqlReader[1].ToString()),
                                                        sqlReader[2].ToString(),
                                                        sqlReader[3].ToString(),
                                                        sqlReader[4].ToString(),
                                                        isHighPriority,
                                                        isNetworkTarget,
                                                        sqlReader[7].ToString(),
                                                        sqlReader[8].ToString(),
                                                        sqlReader[9].ToString());

                        // Only Qbox, Xbox and Inbox shortcuts are re-added; a copy of any other
                        // type, such as ProgramLinks, matches no branch and is not added to any
                        // list.
                        if (shortcut.ShortcutType == ShortcutType.Qbox)
                        {
                            // A Qbox shortcut with no parent folder path goes to the folderless
                            // list instead of the tree.
                            if (string.IsNullOrEmpty(shortcut.ParentFolderPath))
                            {
                                SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(shortcut, true, shortcut.ShortcutType, false, UpdateActions.None);
                            }
                            else
                            {
                                string folderPath = shortcut.ParentFolderPath;
                                // Looks the parent folder up in the live tree by path; when no
                                // node matches, the shortcut is not re-added, yet the statement at
                                // the end of this iteration still runs for its ID.
                                TreeNode tmpParentFolderNode = SmartQDatabase.GetInstance().QBoxItems.MyTreeView.FindNodeByFolderPath(folderPath, SmartQDatabase.GetInstance().QBoxItems.MyTreeView.Nodes);
                                if (tmpParentFolderNode != null)
                                {
                                    QFolder qBoxFolder = tmpParentFolderNode.Tag as QFolder;
                                    qBoxFolder.ChildShortcuts.Add(shortcut, true, ShortcutType.Qbox, false, UpdateActions.None);
                                }
                            }
                        }
                        else if (shortcut.ShortcutType == ShortcutType.Xbox)
                        {
                            SmartQDatabase.GetInstance().XBoxItems.Shortcuts.Add(shortcut, true, ShortcutType.Xbox, false, UpdateActions.None);
                        }
                        else if (shortcut.ShortcutType == ShortcutType.Inbox)
                        {
                            SmartQDatabase.GetInstance().InboxItems.Shortcuts.Add(shortcut, true, ShortcutType.Inbox, false, UpdateActions.None);
                        }
                    }
                }
                // The reader must be closed before the same command runs its next statement.
                sqlReader.Close();
                sqlInsertCmd.Parameters.Clear();

                // Runs the StringTable statement for this ID, with quotes in the ID doubled,
                // before the transaction for this shortcut is ended.
                sqlInsertCmd.CommandText = StringTable.av(59401874) + shortcutId.Replace("'", "''") + "'";
                sqlInsertCmd.ExecuteNonQuery();

                sqlInsertCmd.CommandText = Constants.END_TRANSACTION;
                sqlInsertCmd.ExecuteNonQuery();
            }

            // Removed only after every ID has been processed, so when an exception ends the loop
            // early the key and its IDs stay in the collection.
            collection.Remove(collectionKey);
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            sqlInsertCmd.Dispose();
            // Closes the connection only if this call opened it, leaving a caller's open
            // connection usable.
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Recreates folders whose copies SaveFolder wrote, listed by ID under the
    /// "&lt;index&gt;_QFolder" key. For each stored row it derives the parent path, finds that
    /// parent in the live QBox tree and asks the tree view to create a folder with the saved name
    /// under it; the copy's other fields are not applied to the created folder here.
    /// </summary>
    internal static void RestoreFolders(string sqliteFilePath, NameValueCollection collection, int currentSearchIndex)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand sqlInsertCmd = new SQLiteCommand();
        sqlInsertCmd.Connection = conn;

        try
        {
            // Same key format SaveFolder writes, for example index 2 gives "2_QFolder".
            string collectionKey = currentSearchIndex + "_QFolder";
            string searchValue = collection[collectionKey];
            if (!string.IsNullOrEmpty(searchValue))
            {
                char[] delimiters = new char[] { ',' };
                string[] parts = searchValue.Split(delimiters);

                // The IDs are sorted as strings with the default comparer, so "10" comes before
                // "9", not after it.
                ArrayList folderIds = new ArrayList();
                folderIds.AddRange(parts);
                folderIds.Sort();

                foreach (string folderId in folderIds)
                {
                    QFolder restoredFolder = null;

                    // One transaction per folder ID, closed after the follow-up statement for that
                    // ID.
                    sqlInsertCmd.CommandText = Constants.BEGIN_TRANSACTION;
                    sqlInsertCmd.ExecuteNonQuery();

                    // Reads from the table named by the same StringTable entry that SaveFolder
                    // passes to FolderExists, where it stores the folder copies.
                    sqlInsertCmd.CommandText = "SELECT * FROM [" + StringTable.av(59405853) + "] WHERE FID=@folderPath";
                    sqlInsertCmd.Parameters.AddWithValue("@folderPath", folderId);
                    sqlReader = sqlInsertCmd.ExecuteReader();
                    if (sqlReader.HasRows)
                    {
                        while (sqlReader.Read())
                        {
                            restoredFolder = null;
                            // Read the Database Fields
                            bool isHighPriority = bool.Parse(sqlReader[3].ToString());
                            // Columns 0 to 7 are read by position into the QFolder constructor;
                            // columns 3 and 4 must hold bool text, otherwise bool.Parse throws and
                            // the outer catch ends the restore for all remaining IDs.
                            bool expanded = bool.Parse(sqlReader[4].ToString());
                            restoredFolder = new QFolder(sqlReader[0].ToString(),
                                                                sqlReader[1].ToString(),
                                                                sqlReader[2].ToString(),
                                                                isHighPriority,
                                                                expanded,
                                                                sqlReader[5].ToString(),
                                                                sqlReader[6].ToString(),
                                                                sqlReader[7].ToString());

                            if (restoredFolder != null)
                            {
                                // The parent path is everything before the last '/', so a saved
                                // path "Root/Docs/Work" looks for the parent "Root/Docs"; a path
                                // with no '/' makes Substring throw and ends the loop through the
                                // outer catch.
                                string folderPath = restoredFolder.FolderPath.Substring(0, restoredFolder.FolderPath.LastIndexOf('/'));
                                TreeNode tmpParentFolderNode = SmartQDatabase.GetInstance().QBoxItems.MyTreeView.FindNodeByFolderPath(folderPath, SmartQDatabase.GetInstance().QBoxItems.MyTreeView.Nodes);

                                // When no node matches the parent path, nothing is created for
                                // this row, though the follow-up statement for its ID still runs.
                                if (tmpParentFolderNode != null)
                                {
                                    QFolder qBoxFolder = tmpParentFolderNode.Tag as QFolder;
                                    // The tree view creates its own folder from the name and
                                    // parent; the restored object only has its ParentQFolder set
                                    // here and is not itself attached to the tree.
                                    restoredFolder.ParentQFolder = qBoxFolder;
                                    SmartQDatabase.GetInstance().QBoxItems.MyTreeView.CreateNewFolder(restoredFolder.Name, qBoxFolder);
                                }
                            }
                        }
                    }

                    // Closed before the command is reused, and the parameter list is cleared so
                    // the next ID binds a single @folderPath.
                    sqlReader.Close();
                    sqlInsertCmd.Parameters.Clear();

                    sqlInsertCmd.CommandText = StringTable.av(59401747) + folderId.Replace("'", "''") + "'";
                    sqlInsertCmd.ExecuteNonQuery();

                    sqlInsertCmd.CommandText = Constants.END_TRANSACTION;
                    sqlInsertCmd.ExecuteNonQuery();
                }

                // Reached only when the whole loop finishes, so a failure leaves the key in the
                // collection.
                collection.Remove(collectionKey);
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            sqlInsertCmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Brings an existing database file up to the current table set. It runs a fixed series of
    /// StringTable queries whose numeric results decide whether a following statement runs, and
    /// creates PrefsTable and SearchConfigTable unconditionally with IF NOT EXISTS. All steps share
    /// one try, so the first failure skips every later step.
    /// </summary>
    internal static void UpgradeSchema(string sqliteFilePath)
    {
        // Replaces the shared connection and stores the new command in the static cmd field rather
        // than a local.
        conn = new SQLiteConnection();
        conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
        try
        {
            conn.Open();
            cmd = new SQLiteCommand();
            cmd.Connection = conn;

            cmd.CommandText = StringTable.av(59401793);
            // ExecuteScalar's result is cast straight to long; a nonzero result runs the follow-up
            // statement on the next line, while a null or non-integer result throws and is logged,
            // ending the upgrade here.
            if ((long)cmd.ExecuteScalar() != 0L)
            {
                cmd.CommandText = StringTable.av(59402728);
                cmd.ExecuteNonQuery();
            }

            // CREATE TABLE IF NOT EXISTS leaves an existing PrefsTable and its rows as they are,
            // so this step can run on every upgrade.
            cmd.CommandText = "CREATE TABLE IF NOT EXISTS [PrefsTable]" +
                "([Key] NVARCHAR(100) NOT NULL," +
                "[Value] NVARCHAR(100)" +
                ");";
            cmd.ExecuteNonQuery();

            cmd.CommandText = StringTable.av(59402491);
            if ((long)cmd.ExecuteScalar() != 0L)
            {
                cmd.CommandText = StringTable.av(59402240);
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = "CREATE TABLE IF NOT EXISTS [SearchConfigTable]" +
                "([SearchTag] NVARCHAR(100) NOT NULL" +
                ");";
            cmd.ExecuteNonQuery();

            cmd.CommandText = StringTable.av(59403012);
            // From here on the test is inverted: the CREATE statement runs only when the
            // StringTable query returns zero.
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS [SmartQDbTable]" +
                    "([SQDbID] NVARCHAR(100) NOT NULL, " +
                    "[Name] NVARCHAR(100), " +
                    "[Version] NVARCHAR(100)" +
                    ");";
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = StringTable.av(59402996);
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS [DBVersionTable]" +
                    "([Version] NVARCHAR(32) NOT NULL " +
                    ");";
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = StringTable.av(59403697);
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                // Same column layout RecreateTables uses for ShortcutTable; the readers elsewhere
                // in this class depend on this column order when they read fields by position.
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS [ShortcutTable]" +
                    "([SID] NVARCHAR(100) NOT NULL," +
                    "[Type] NVARCHAR(100) NOT NULL," +
                    "[Name] NVARCHAR(100) NOT NULL," +
                    "[Qbox Item Path] NVARCHAR(100), " +
                    "[Parent_Folder_Path] NVARCHAR(100), " +
                    "[High Priority] NVARCHAR(32), " +
                    "[Network Target] NVARCHAR(32), " +
                    "[Tags] NVARCHAR(100), " +
                    "[Note] NVARCHAR(100), " +
                    "[Url] NVARCHAR(100)" +
                    ");";
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = StringTable.av(59403498);
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS [QBoxFolderTable]" +
                    "([FID] NVARCHAR(100) NOT NULL," +
                    "[Name] NVARCHAR(100) NOT NULL," +
                    "[FolderPath] NVARCHAR(100), " +
                    "[High Priority] NVARCHAR(32), " +
                    "[Expanded] NVARCHAR(32)," +
                    "[Note] NVARCHAR(100)" +
                    ");";
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = StringTable.av(59404247);
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS [QBOX_CONFIG] (ConfigID NVARCHAR(32) NOT NULL, " +
                    "ConfigKey NVARCHAR(64), " +
                    "ConfigValue NVARCHAR(128), " +
                    "[Version] NVARCHAR(32)" +
                    ")";
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            // Disposes the static command and closes the connection whether or not a step failed.
            if (cmd != null)
            {
                cmd.Dispose();
            }
            conn.Close();
        }
    }

    /// <summary>
    /// Creates the database file with all seven tables when the file does not exist yet; for an
    /// existing file it does nothing, and the shared connection field is left unchanged.
    /// </summary>
    internal static void EnsureDatabase(string sqliteFilePath)
    {
        if (!File.Exists(sqliteFilePath))
        {
            // create directory if not exist

            DirectoryInfo sqliteDirInfo = Directory.GetParent(sqliteFilePath);
            // Creates the missing parent directory first, because SQLite can create the database
            // file but not the folders above it.
            if (!Directory.Exists(sqliteDirInfo.FullName))
            {
                Directory.CreateDirectory(sqliteDirInfo.FullName);
            }

            //Create the Database file
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            try
            {
                // With the file absent, opening the connection makes SQLite create an empty
                // database file at that path.
                conn.Open();
                // Every flag is true, so all seven tables are created in the new file.
                RecreateTables(true, true, true, true, true, true, true);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Parses the XML file with SmartQDatabase.DeserializeDatabase and, when that returns true,
    /// writes the in-memory Inbox, Xbox and ProgramLinks shortcuts and the whole QBox folder tree
    /// into the SQLite file. Returns true when every step ran, false after logging an exception,
    /// and false after a message box when the XML could not be parsed.
    /// </summary>
    internal static bool ExportXml(string xmlFilePath, string sqliteFilePath, ProgressDialog progDlg)
    {
        XmlDocument xmlDocument = new XmlDocument();
        if (SmartQDatabase.DeserializeDatabase(xmlFilePath, xmlDocument))
        {
            // Opened here so every InsertShortcut and SaveFolderTree call below finds the
            // connection open, reuses it and leaves it open; the finally block of this method
            // closes it once.
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            try
            {
                conn.Open();
                // Only ShortcutTable and QBoxFolderTable are created, with IF NOT EXISTS, so rows
                // already in them are kept and the export adds to them.
                RecreateTables(true, true, false, false, false, false, false);

                // Import Values from Current Running XML config.
                progDlg.progressBar.Value = 5;
                // List shortcuts are inserted with an empty parent path, which makes
                // InsertShortcut skip its parent-folder lookup.
                foreach (Shortcut shortcut in SmartQDatabase.GetInstance().InboxItems.Shortcuts)
                {
                    InsertShortcut(sqliteFilePath, shortcut, ShortcutType.Inbox, string.Empty);
                }

                progDlg.progressBar.Value = 10;
                foreach (Shortcut shortcut in SmartQDatabase.GetInstance().XBoxItems.Shortcuts)
                {
                    InsertShortcut(sqliteFilePath, shortcut, ShortcutType.Xbox, string.Empty);
                }

                progDlg.progressBar.Value = 20;
                foreach (Shortcut shortcut in SmartQDatabase.GetInstance().ProgramLinks.Shortcuts)
                {
                    InsertShortcut(sqliteFilePath, shortcut, ShortcutType.ProgramLinks, string.Empty);
                }

                progDlg.progressBar.Value = 25;
                QFolder root = SmartQDatabase.GetInstance().QBoxItems.Root;
                // Starts the recursive save at the root with Constants.ROOT_FOLDER as its path;
                // isFirst is true, so that call wraps the whole tree in one transaction.
                SaveFolderTree(sqliteFilePath, root, Constants.ROOT_FOLDER, true);

                progDlg.progressBar.Value = 35;

                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }


        // Reached only when DeserializeDatabase returns false; the database is not opened in that
        // case.
        MessageBox.Show("Bad "+Constants.XML_CONFIG_FILE+"! Cannot import current smartq configuration.", Constants.APP_TITLE);
        return false;
    }

    /// <summary>
    /// Runs CREATE TABLE IF NOT EXISTS for each table whose flag is true, so existing tables and
    /// their rows are kept. It uses the shared connection as it stands and must be called while
    /// that connection is open. A failure stops the remaining tables and is only logged, so the
    /// caller is not told which tables exist.
    /// </summary>
    internal static void RecreateTables(bool shortcutTable, bool qboxFolderTable, bool qboxConfigTable, bool prefsTable, bool searchConfigTable, bool smartQDbTable, bool versionTable)
    {
        SQLiteCommand sqlInsertCmd = new SQLiteCommand();
        sqlInsertCmd.Connection = conn;
        try
        {
            if (shortcutTable)
            {
                // Flags are handled in the order shortcut, folder, QBOX_CONFIG, SmartQDb, prefs,
                // search config, version, which differs from the parameter order.
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [ShortcutTable]" +
                    "([SID] NVARCHAR(100) NOT NULL," +
                    "[Type] NVARCHAR(100) NOT NULL," +
                    "[Name] NVARCHAR(100) NOT NULL," +
                    "[Qbox Item Path] NVARCHAR(100), " +
                    "[Parent_Folder_Path] NVARCHAR(100), " +
                    "[High Priority] NVARCHAR(32), " +
                    "[Network Target] NVARCHAR(32), " +
                    "[Tags] NVARCHAR(100), " +
                    "[Note] NVARCHAR(100), " +
                    "[Url] NVARCHAR(100)" +
                    ");";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (qboxFolderTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [QBoxFolderTable]" +
                    "([FID] NVARCHAR(100) NOT NULL," +
                    "[Name] NVARCHAR(100) NOT NULL," +
                    "[FolderPath] NVARCHAR(100), " +
                    "[High Priority] NVARCHAR(32), " +
                    "[Expanded] NVARCHAR(32)," +
                    "[Note] NVARCHAR(100)" +
                    ");";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (qboxConfigTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [QBOX_CONFIG] (ConfigID NVARCHAR(32) NOT NULL, " +
                    "ConfigKey NVARCHAR(64), " +
                    "ConfigValue NVARCHAR(128), " +
                    "[Version] NVARCHAR(32)" +
                    ")";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (smartQDbTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [SmartQDbTable]" +
                "([SQDbID] NVARCHAR(100) NOT NULL, " +
                "[Name] NVARCHAR(100), " +
                "[Version] NVARCHAR(100)" +
                ");";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (prefsTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [PrefsTable]" +
                    "([Key] NVARCHAR(100) NOT NULL," +
                    "[Value] NVARCHAR(100)" +
                    ");";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (searchConfigTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [SearchConfigTable]" +
                "([SearchTag] NVARCHAR(100) NOT NULL" +
                ");";
                sqlInsertCmd.ExecuteNonQuery();
            }

            if (versionTable)
            {
                sqlInsertCmd.CommandText = "CREATE TABLE IF NOT EXISTS [DBVersionTable]" +
                "([Version] NVARCHAR(32) NOT NULL " +
                ");";
                sqlInsertCmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            // Logged and not rethrown: a caller inside a transaction continues as if the tables
            // had been created.
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            sqlInsertCmd.Dispose();
        }
    }

    /// <summary>
    /// Inserts the new Q folder.
    /// </summary>
    /// <param name="sqliteFilePath">The sqlite file path.</param>
    /// <param name="addQFolder">The add Q folder.</param>
    internal static void InsertFolder(string sqliteFilePath, QFolder addQFolder)
    {
        // Set to true only when this call opens the connection, so only then does the finally
        // block close it.
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        var cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // Writes an empty note back onto the folder object itself, so after this call its Note
            // is no longer null.
            if (addQFolder.Note == null)
            {
                addQFolder.Note = string.Empty;
            }

            // The folder path is trimmed of leading and trailing '/' before insertion, so
            // "/Root/Docs/" is stored as "Root/Docs". Constants.END_TRANSACTION, the constant
            // other methods use to close what BEGIN_TRANSACTION opened, sits between the insert
            // and the ID query in the same command text.
            cmd.CommandText = "INSERT INTO [QBoxFolderTable] (" +
                                    "[Name]," +
                                    "[FolderPath]," +
                                    "[High Priority]," +
                                    "[Expanded]," +
                                    "[Note] " +
                                    ")" +
                                    "VALUES('" +
                                    addQFolder.Name.Replace("'", "''") +
                                    "','" +
                                    addQFolder.FolderPath.Trim(new char[] { '/' }).Replace("'", "''") +
                                    StringTable.av(59404690) +
                                    addQFolder.Expanded +
                                    "','" +
                                    addQFolder.Note.Replace("'", "''") +
                                    "');" +
                                    Constants.END_TRANSACTION +
                                    "SELECT last_insert_rowid() as ID";

            // The new ID is taken from last_insert_rowid(), the rowid SQLite assigned to the most
            // recent insert on this connection, and stored on the folder; when the result is empty
            // the failure is traced and the folder removed from the in-memory tree.
            string newID = cmd.ExecuteScalar().ToString();
            if (!string.IsNullOrEmpty(newID))
            {
                addQFolder.ID = newID;
            }
            else
            {
                LogManager.GetInstance().SaveTraceLog("FAILED! to add new folder: " + addQFolder.FolderPath);
                addQFolder.Remove();
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Writes one change of a folder to the database, chosen by updateAction. High-priority and
    /// note changes each run a single statement and return. Rename, path change and move first
    /// compute the old and new paths, write the full row, then rewrite the parent paths of child
    /// shortcuts and recurse into child folders so the whole subtree follows. Any other action only
    /// writes the full row.
    /// </summary>
    internal static void UpdateFolder(string sqliteFilePath, QFolder qFolder, UpdateActions updateAction, bool useTransaction)
    {
        string oldPath = string.Empty;
        string newPath = string.Empty;
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // Only the outer call opens a transaction; the recursive calls for child folders pass
            // false, so the whole subtree is updated inside the caller's one transaction.
            if (useTransaction)
            {
                cmd.CommandText = Constants.BEGIN_TRANSACTION;
                cmd.ExecuteNonQuery();
            }

            // Early return after a single-column update; the finally block still disposes the
            // command and closes a connection opened here.
            if (updateAction == UpdateActions.QfChangeHighPriority)
            {
                cmd.CommandText = StringTable.av(59404544) + qFolder.IsHighPriority + StringTable.av(59404670) + qFolder.ID + "'";
                cmd.ExecuteNonQuery();
                if (useTransaction)
                {
                    cmd.CommandText = Constants.END_TRANSACTION;
                    cmd.ExecuteNonQuery();
                }
                return;
            }

            // A null note is written as an empty string; otherwise quotes are doubled before the
            // text goes into the SQL.
            if (updateAction == UpdateActions.AddNoteToQFolder)
            {
                string note;
                if (qFolder.Note == null)
                {
                    note = string.Empty;
                }
                else
                {
                    note = qFolder.Note.Replace("'", "''");
                }

                cmd.CommandText = StringTable.av(59404613) + note + StringTable.av(59404670) + qFolder.ID + "'";
                cmd.ExecuteNonQuery();
                if (useTransaction)
                {
                    cmd.CommandText = Constants.END_TRANSACTION;
                    cmd.ExecuteNonQuery();
                }
                return;
            }

            // Only the last path segment is replaced by the new name: with FolderPath "Root/Docs"
            // and Name "Papers" the path becomes "Root/Papers"; when the last segment already
            // equals the name, the path is left as it is.
            if (updateAction == UpdateActions.RenameQFolder)
            {
                oldPath = qFolder.FolderPath;
                string[] parts = qFolder.FolderPath.Split(new char[] { '/' });
                if (parts != null && parts.Length > 0 && parts[parts.Length - 1] != qFolder.Name)
                {
                    // Only the last segment is renamed, so an ancestor folder with the same name
                    // keeps its name in the path.
                    qFolder.FolderPath = qFolder.FolderPath.Substring(0, qFolder.FolderPath.Length - parts[parts.Length - 1].Length) + qFolder.Name;
                }
                newPath = qFolder.FolderPath;
            }

            // The caller has already set the new path on the object, so the old one is read from
            // column 2 (FolderPath) of the stored row; if no row matches the ID, oldPath stays
            // empty.
            if (updateAction == UpdateActions.QfChangeFolderPath)
            {
                newPath = qFolder.FolderPath;
                cmd.CommandText = StringTable.av(59404477) + qFolder.ID + "'";
                sqlReader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (sqlReader.Read())
                {
                    oldPath = sqlReader[2].ToString();
                }
                sqlReader.Close();
            }

            // Rebuilds the path from the new parent's path and the folder's own name, so moving
            // folder "A" under "Root/B" gives "Root/B/A".
            if (updateAction == UpdateActions.MoveFromQBoxToQBox)
            {
                oldPath = qFolder.FolderPath;
                qFolder.FolderPath = qFolder.ParentQFolder.FolderPath + Constants.FOLDER_SEPERATOR + qFolder.Name;
                newPath = qFolder.FolderPath;
            }

            // Writes name, path, priority, expanded state and note for the row with this folder's
            // ID; a null note is written as empty.
            cmd.CommandText = StringTable.av(59404520) +
                                qFolder.Name.Replace("'", "''") +
                                StringTable.av(59404488) +
                                qFolder.FolderPath.Replace("'", "''") +
                                StringTable.av(59404504) +
                                qFolder.IsHighPriority +
                                StringTable.av(59404326) +
                                qFolder.Expanded +
                                StringTable.av(59404296) +
                                (qFolder.Note ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59404312) +
                                qFolder.ID +
                                "'";
            cmd.ExecuteNonQuery();

            // Only the three path-changing actions propagate to children; the old path is replaced
            // by the new one inside each child path before that child is written.
            if (updateAction == UpdateActions.RenameQFolder || updateAction == UpdateActions.QfChangeFolderPath || updateAction == UpdateActions.MoveFromQBoxToQBox)
            {
                foreach (Shortcut shortcut in qFolder.ChildShortcuts)
                {
                    shortcut.ParentFolderPath = shortcut.ParentFolderPath.Replace(oldPath, newPath);
                    // MoveFromQBoxToQBox in UpdateShortcut writes only the trimmed parent path,
                    // which is the one field changed here.
                    UpdateShortcut(sqliteFilePath, shortcut, ShortcutType.Qbox, UpdateActions.MoveFromQBoxToQBox);
                }

                foreach (QFolder childFolder in qFolder.ChildFolders)
                {
                    // Child folders are updated only when both paths are known, so an empty
                    // oldPath from a missing row leaves the subtree as it is.
                    if (!string.IsNullOrEmpty(oldPath) && !string.IsNullOrEmpty(newPath))
                    {
                        childFolder.FolderPath = childFolder.FolderPath.Replace(oldPath, newPath);
                        // The child's new path is set before the recursive call, which reads the
                        // child's old path from its still-unchanged row; moving "Root/A" to
                        // "Root/B/A" thus turns "Root/A/C" into "Root/B/A/C" and passes that
                        // change on to C's own children.
                        UpdateFolder(sqliteFilePath, childFolder, UpdateActions.QfChangeFolderPath, false);
                    }
                }
            }

            if (useTransaction)
            {
                cmd.CommandText = Constants.END_TRANSACTION;
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            // An exception here is only logged: the transaction begun above is not ended in this
            // catch, and the in-memory paths already changed are not reset.
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Writes one change of a shortcut to its ShortcutTable row, picking the statement from
    /// updateAction. Every branch builds its text from StringTable pieces and ends with the
    /// shortcut's ID in quotes; an action matching no branch, such as UpdateActions.None, writes
    /// all editable fields at once.
    /// </summary>
    internal static void UpdateShortcut(string sqliteFilePath, Shortcut shortcut, ShortcutType shortcutType, UpdateActions updateAction)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // Note and tags default to empty, so a null or empty value is written as an empty
            // string rather than failing on Replace.
            string note = string.Empty;
            string tags = string.Empty;
            if (!string.IsNullOrEmpty(shortcut.Note))
            {
                note = shortcut.Note.Replace("'", "''");
            }
            if (!string.IsNullOrEmpty(shortcut.Tags))
            {
                tags = shortcut.Tags.Replace("'", "''");
            }

            // The type to write: an Unknown argument stays Unknown; otherwise the shortcut's own
            // known type wins, then a non-empty parent path forces Qbox, and only after that is
            // the argument used. Passing Inbox for a shortcut of Unknown type with parent path
            // "Root/Docs" writes Qbox.
            ShortcutType type = shortcutType;
            if (type != ShortcutType.Unknown)
            {
                if (shortcut.ShortcutType != ShortcutType.Unknown)
                {
                    type = shortcut.ShortcutType;
                }
                else if (!string.IsNullOrEmpty(shortcut.ParentFolderPath))
                {
                    type = ShortcutType.Qbox;
                }
            }

            if (updateAction == UpdateActions.ScUpdateTags)
            {
                // Writes the resolved type together with the escaped tags.
                cmd.CommandText = StringTable.av(59404405) + type + StringTable.av(59405227) + tags + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.ScAddNote)
            {
                cmd.CommandText = StringTable.av(59405184) + note + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.ScAddUrl)
            {
                cmd.CommandText = StringTable.av(59405286) + shortcut.Url.Replace("'", "''") + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.ScIsHighPriority)
            {
                cmd.CommandText = StringTable.av(59405252) + shortcut.IsHighPriority + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.ScIsNetworkTarget)
            {
                cmd.CommandText = StringTable.av(59405104) + shortcut.IsNetworkTarget + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.ScUpdateTargetPath)
            {
                // A null file name is written as an empty string.
                cmd.CommandText = StringTable.av(59405155) + (shortcut.FileName ?? string.Empty).Replace("'", "''") + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.RenameShortcut)
            {
                cmd.CommandText = StringTable.av(59405147) + shortcut.Name.Replace("'", "''") + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.MoveFromQBoxToQBox)
            {
                // Writes only the parent path, trimmed of leading and trailing '/' and with quotes
                // doubled; UpdateFolder uses this action for every child shortcut of a moved or
                // renamed folder.
                cmd.CommandText = StringTable.av(59404985) + shortcut.ParentFolderPath.Trim(new char[] { '/' }).Replace("'", "''") + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.MoveFromQBoxToXBox)
            {
                // The StringTable piece that precedes the parent path in other branches is
                // followed by an empty string here, so the type is written together with an empty
                // parent path.
                cmd.CommandText = StringTable.av(59404405) + type + StringTable.av(59404945) + string.Empty + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.MoveFromInboxToQbox)
            {
                // Writes the type together with the shortcut's trimmed parent path, which must be
                // non-null because Trim is called on it.
                cmd.CommandText = StringTable.av(59404405) + type + StringTable.av(59404945) + shortcut.ParentFolderPath.Trim(new char[] { '/' }).Replace("'", "''") + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.MoveFromInboxToXBox)
            {
                // Only the resolved type is written for this action.
                cmd.CommandText = StringTable.av(59404405) + type + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else if (updateAction == UpdateActions.CheckInboxForInvalidLinks)
            {
                // Uses the same pieces and value as ScIsNetworkTarget, so checking the inbox
                // writes the network-target flag.
                cmd.CommandText = StringTable.av(59405104) + shortcut.IsNetworkTarget + StringTable.av(59405243) + shortcut.ID + "'";
            }
            else
            {
                // Full write of type, name, file name, trimmed parent path, both flags and note;
                // tags and URL are not part of it, and ParentFolderPath must be non-null because
                // Trim is called on it.
                cmd.CommandText = StringTable.av(59404405) +
                                    type +
                                    StringTable.av(59405051) +
                                    shortcut.Name.Replace("'", "''") +
                                    StringTable.av(59405003) +
                                    (shortcut.FileName ?? string.Empty).Replace("'", "''") +
                                    StringTable.av(59404945) +
                                    shortcut.ParentFolderPath.Trim(new char[] { '/' }).Replace("'", "''") +
                                    StringTable.av(59404504) +
                                    shortcut.IsHighPriority +
                                    StringTable.av(59405021) +
                                    shortcut.IsNetworkTarget +
                                    StringTable.av(59404296) +
                                    note +
                                    StringTable.av(59404858) +
                                    shortcut.ID +
                                    "'";
            }
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            // A failure is logged and the row keeps its previous values; the caller is not told.
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Runs a single StringTable statement with the tag name, its quotes doubled, placed between a
    /// quote and a closing parenthesis.
    /// </summary>
    internal static void DeleteTagByName(string sqliteFilePath, string tagName)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // The closing parenthesis after the quote belongs to the statement text that the
            // StringTable piece begins.
            cmd.CommandText = StringTable.av(59404821) + tagName.Replace("'", "''") + "')";
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Runs a single StringTable statement keyed by the tag ID, with quotes in the ID doubled.
    /// </summary>
    internal static void DeleteTagById(string sqliteFilePath, string tagId)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            cmd.CommandText = StringTable.av(59404890) + tagId.Replace("'", "''") + "'";
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Inserts one shortcut under the given type and parent path and stores the database's new ID
    /// on it. A parent path that is non-empty after trimming must pass a lookup first; when the
    /// lookup returns nothing, or no ID comes back, the shortcut is removed from memory instead.
    /// </summary>
    internal static void InsertShortcut(string sqliteFilePath, Shortcut shortcut, ShortcutType shortcutType, string parentFolderPath)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // A null or empty note becomes an empty string; FileName, Tags and Url get no such
            // guard, so a null in any of them throws on Replace and the catch below logs it
            // without inserting.
            string note = string.Empty;
            if (!string.IsNullOrEmpty(shortcut.Note))
            {
                note = shortcut.Note.Replace("'", "''");
            }

            // Trimmed of leading and trailing '/' and escaped once, then reused for both the
            // lookup and the insert, so "/Root/O'Docs" becomes Root/O''Docs in the SQL text.
            parentFolderPath = parentFolderPath.Trim(new char[] { '/' }).Replace("'", "''");
            if (!string.IsNullOrEmpty(parentFolderPath))
            {
                cmd.CommandText = StringTable.av(59405758) + parentFolderPath + "'";
                // A null scalar means the lookup found no row; the shortcut is then removed from
                // memory and nothing is inserted.
                if (cmd.ExecuteScalar() == null)
                {
                    LogManager.GetInstance().SaveTraceLog(StringTable.av(59405717) + parentFolderPath);
                    shortcut.Remove(false, false);
                    return;
                }
            }

            // Values follow the order type, name, file name, parent path, high priority, network
            // target, note, tags, URL; the type written is the shortcutType argument, not the
            // shortcut's own type.
            cmd.CommandText = StringTable.av(59405607) +
                                shortcutType +
                                "','" +
                                shortcut.Name.Replace("'", "''") +
                                "','" +
                                shortcut.FileName.Replace("'", "''") +
                                "','" +
                                parentFolderPath +
                                "','" +
                                shortcut.IsHighPriority +
                                "','" +
                                shortcut.IsNetworkTarget +
                                "','" +
                                note +
                                "','" +
                                shortcut.Tags.Replace("'", "''") +
                                "','" +
                                shortcut.Url.Replace("'", "''") +
                                StringTable.av(59405489);
            // The scalar from the insert's text supplies the new ID; an empty result is traced and
            // the shortcut removed from memory.
            string newID = cmd.ExecuteScalar().ToString();
            if (!string.IsNullOrEmpty(newID))
            {
                shortcut.ID = newID;
            }
            else
            {
                LogManager.GetInstance().SaveTraceLog(StringTable.av(59405536) + shortcut.Name);
                shortcut.Remove(false, false);
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the StringTable query for the escaped value yields any scalar, false when
    /// it yields null, and false after logging if the query throws.
    /// </summary>
    internal static bool RowExists(string sqliteFilePath, string value)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            cmd.CommandText = StringTable.av(59405369) + value.Replace("'", "''") + "'";
            // ExecuteScalar returns null only when the query produced no row, so even a row
            // holding zero counts as present.
            if (cmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when a row matches the shortcut's name, file name, type, parent path and tags;
    /// null fields are compared as empty strings and quotes are doubled. An exception is logged and
    /// reported as false.
    /// </summary>
    internal static bool ShortcutExists(string sqliteFilePath, Shortcut shortcut)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // The parent path is used as it is, without the '/' trimming InsertShortcut applies
            // when storing it.
            cmd.CommandText = StringTable.av(59405331) +
                                (shortcut.Name ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59405384) +
                                (shortcut.FileName ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59405399) +
                                shortcut.ShortcutType +
                                StringTable.av(59406244) +
                                (shortcut.ParentFolderPath ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59406211) +
                                (shortcut.Tags ?? string.Empty).Replace("'", "''") +
                                "'";
            if (cmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same match as ShortcutExists with the tags condition left out, so shortcuts that differ only
    /// in tags count as the same.
    /// </summary>
    internal static bool ShortcutExistsWithoutTags(string sqliteFilePath, Shortcut shortcut)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            cmd.CommandText = StringTable.av(59405331) +
                                (shortcut.Name ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59405384) +
                                (shortcut.FileName ?? string.Empty).Replace("'", "''") +
                                StringTable.av(59405399) +
                                shortcut.ShortcutType +
                                StringTable.av(59406244) +
                                (shortcut.ParentFolderPath ?? string.Empty).Replace("'", "''") +
                                "'";
            if (cmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when the given table has a row for the folder's path, trimmed of '/' and with
    /// quotes doubled; tableName is concatenated into the SQL as given, so callers pass StringTable
    /// table names.
    /// </summary>
    internal static bool FolderExists(string sqliteFilePath, string tableName, QFolder qFolder)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            cmd.CommandText = StringTable.av(59406224) +
                                tableName +
                                StringTable.av(59406331) +
                                qFolder.FolderPath.Trim(new char[] { '/' }).Replace("'", "''") +
                                "'";
            if (cmd.ExecuteScalar() == null)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when the numeric result of the query for the shortcut's ID in the given table
    /// is nonzero; a zero result, or an exception, gives false.
    /// </summary>
    internal static bool ShortcutLinkExists(string sqliteFilePath, string tableName, Shortcut shortcut)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            cmd.CommandText = StringTable.av(59406287) + tableName + StringTable.av(59406114) + shortcut.ID + "'";
            // The scalar is cast to long, so a query returning no row gives a null that fails the
            // cast, which the catch logs and reports as false.
            if ((long)cmd.ExecuteScalar() == 0L)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Copies a shortcut into the table named by StringTable entry 59406094 (the same table
    /// RestoreShortcuts reads) unless a copy with its ID is already there, then deletes it from
    /// ShortcutTable. A new copy's ID is added under "&lt;index&gt;_SearchConfig"; index is read
    /// but not changed here.
    /// </summary>
    internal static void SaveShortcut(string sqliteFilePath, Shortcut shortcut, ref int index, ref NameValueCollection collection)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            try
            {
                // ShortcutLinkExists finds the connection already open and reuses it, so this
                // check and the inserts that follow share one connection.
                if (!ShortcutLinkExists(sqliteFilePath, StringTable.av(59406094), shortcut))
                {
                    // ParentFolderPath, Note, Tags and Url are escaped without a null guard; a
                    // null throws, and the inner catch returns before the delete.
                    cmd.CommandText = StringTable.av(59406103) +
                                        shortcut.ID +
                                        StringTable.av(59406048) +
                                        shortcut.ShortcutType +
                                        "','" +
                                        shortcut.Name.Replace("'", "''") +
                                        "','" +
                                        shortcut.FileName.Replace("'", "''") +
                                        "','" +
                                        shortcut.ParentFolderPath.Replace("'", "''") +
                                        "','" +
                                        shortcut.IsHighPriority +
                                        "','" +
                                        shortcut.IsNetworkTarget +
                                        "','" +
                                        shortcut.Note.Replace("'", "''") +
                                        "','" +
                                        shortcut.Tags.Replace("'", "''") +
                                        "','" +
                                        shortcut.Url.Replace("'", "''") +
                                        "')";
                    cmd.ExecuteNonQuery();
                    // NameValueCollection.Add appends to an existing key, so several shortcuts
                    // saved with the same index end up as one comma-joined value that
                    // RestoreShortcuts splits again.
                    collection.Add(index.ToString() + "_SearchConfig", shortcut.ID);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveTraceLog(StringTable.av(59406079));
                LogManager.GetInstance().SaveLogException(ex);
                // Without its saved copy the row is kept rather than deleted.
                return;
            }

            // Runs even when a copy already existed, so an item saved twice is deleted without
            // being listed a second time in the collection.
            cmd.CommandText = "DELETE FROM [ShortcutTable] WHERE SID = '" + shortcut.ID + "'";
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Copies a folder into the table named by StringTable entry 59405853 unless a copy with its
    /// path is already there, runs the StringTable statement for its path, then handles every child
    /// shortcut through SaveShortcut and every child folder recursively. The same index and
    /// collection are passed down, so the whole subtree is listed under one pair of keys.
    /// </summary>
    internal static void SaveFolder(string sqliteFilePath, QFolder qFolder, ref int index, ref NameValueCollection collection)
    {
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // Sets the note on the folder object itself so the Replace on it below cannot fail on
            // null.
            if (qFolder.Note == null)
            {
                qFolder.Note = string.Empty;
            }

            try
            {
                // The existence check compares the folder's trimmed path, unlike SaveShortcut,
                // which compares by ID.
                if (!FolderExists(sqliteFilePath, StringTable.av(59405853), qFolder))
                {
                    cmd.CommandText = StringTable.av(59405920) +
                                        qFolder.ID +
                                        StringTable.av(59406048) +
                                        qFolder.Name.Replace("'", "''") +
                                        "','" +
                                        qFolder.FolderPath.Replace("'", "''") +
                                        "','" +
                                        qFolder.IsHighPriority +
                                        "','" +
                                        qFolder.Expanded +
                                        "','" +
                                        qFolder.Note.Replace("'", "''") +
                                        StringTable.av(59406738);
                    cmd.ExecuteNonQuery();
                    // Stores the folder ID under the "_QFolder" key, by which RestoreFolders
                    // finds the saved row.
                    collection.Add(index.ToString() + "_QFolder", qFolder.ID);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveTraceLog(StringTable.av(59406817));
                LogManager.GetInstance().SaveLogException(ex);
                // Without its saved copy the row is kept rather than deleted.
                return;
            }

            // Uses the untrimmed path with quotes doubled; children are handled only after this
            // statement, and only when the copy step above did not fail.
            cmd.CommandText = StringTable.av(59406807) + qFolder.FolderPath.Replace("'", "''") + "'";
            cmd.ExecuteNonQuery();

            // Shortcuts first, then subfolders, depth first, so a folder's own items appear in the
            // collection before those of its descendants.
            foreach (Shortcut shortcut in qFolder.ChildShortcuts)
            {
                SaveShortcut(sqliteFilePath, shortcut, ref index, ref collection);
            }

            foreach (QFolder childFolder in qFolder.ChildFolders)
            {
                SaveFolder(sqliteFilePath, childFolder, ref index, ref collection);
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Saves the QFolder and its child objects.
    /// </summary>
    /// <param name="sqliteFilePath">The sqlite file path.</param>
    /// <param name="addQFolder">The Q folder.</param>
    /// <param name="parentPath">The parent path.</param>
    /// <param name="isFirst">if set to <c>true</c> [is first].</param>
    internal static void SaveFolderTree(string sqliteFilePath, QFolder addQFolder, string parentPath, bool isFirst)
    {
        // Uses the shared connection as it stands, with no open check, so the caller must have
        // opened it; ExportXml does so before the first call.
        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // Only the top call begins and ends the transaction; recursive calls pass false and
            // run inside it.
            if (isFirst)
            {
                cmd.CommandText = Constants.BEGIN_TRANSACTION;
                cmd.ExecuteNonQuery();
            }

            // The folder is stored with parentPath, trimmed of '/', as its FolderPath, not with
            // the folder's own FolderPath property.
            cmd.CommandText = "INSERT INTO [QBoxFolderTable] (" +
                                "[Name]," +
                                "[FolderPath]," +
                                "[High Priority]," +
                                "[Expanded]," +
                                "[Note] " +
                                ")" +
                                "VALUES('" +
                                addQFolder.Name.Replace("'", "''") +
                                "','" +
                                parentPath.Trim(new char[] { '/' }).Replace("'", "''") +
                                StringTable.av(59404690) +
                                addQFolder.Expanded +
                                "','" +
                                addQFolder.Note.Replace("'", "''") +
                                "');" +
                                "SELECT last_insert_rowid() as ID";
            // Stores last_insert_rowid() as the folder's ID; an empty result is traced and the
            // folder is removed from the in-memory tree.
            string newID = cmd.ExecuteScalar().ToString();
            if (!string.IsNullOrEmpty(newID))
            {
                addQFolder.ID = newID;
            }
            else
            {
                LogManager.GetInstance().SaveTraceLog("FAILED! to add new folder: " + addQFolder.FolderPath);
                addQFolder.Remove();
            }

            //ADD CHILD SHORTCUTS.
            foreach (Shortcut shortcut in addQFolder.ChildShortcuts)
            {
                // The folder row is written before its shortcuts, because InsertShortcut first
                // looks up the trimmed parent path and drops a shortcut when that lookup returns
                // nothing.
                InsertShortcut(sqliteFilePath, shortcut, ShortcutType.Qbox, parentPath);
            }

            //ADD CHILD FOLDERS.
            string tmpPath = string.Empty;
            foreach (QFolder childFolder in addQFolder.ChildFolders)
            {
                // A child's path is its parent's path, the separator and its name, so with '/' as
                // separator a child "Docs" of "Root" is saved as "Root/Docs".
                tmpPath = parentPath + Constants.FOLDER_SEPERATOR + childFolder.Name;
                SaveFolderTree(sqliteFilePath, childFolder, tmpPath, false);
            }

            // Not reached when an exception is thrown above, in which case the catch only logs it.
            if (isFirst)
            {
                cmd.CommandText = Constants.END_TRANSACTION;
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
        }
    }

    /// <summary>
    /// Gets the q box shortcuts.
    /// </summary>
    /// <param name="sqliteFilePath">The sqlite file path.</param>
    internal static List<Shortcut> LoadQBoxShortcuts(string sqliteFilePath)
    {
        // Collects the shortcuts whose type text is none of Inbox, Qbox, Xbox or ProgramLinks into
        // a new list, adding each as Qbox; the list is returned even after a logged failure,
        // holding whatever rows were read before it.
        ShortcutList tmpShortcutList = new ShortcutList();
        bool isClosed = false;
        if (conn.State != ConnectionState.Open)
        {
            conn = new SQLiteConnection();
            conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
            conn.Open();
            isClosed = true;
        }

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            // The type values are compared exactly, so a row whose type differs only in letter
            // case from one of the four is still returned.
            cmd.CommandText = "SELECT * FROM [ShortcutTable] WHERE Type!='Inbox' and Type!='Qbox' and Type!='Xbox' and Type!='ProgramLinks'";

            sqlReader = cmd.ExecuteReader();
            if (sqlReader.HasRows)
            {
                while (sqlReader.Read())
                {
                    var highPriority = bool.Parse(sqlReader[5].ToString());
                    var isNetworkTarget = bool.Parse(sqlReader[6].ToString());

                    Shortcut tmpShortcut = new Shortcut(sqlReader[0].ToString(),
                                                                ParseShortcutType(sqlReader[1].ToString()),
                                                                sqlReader[2].ToString(),
                                                                sqlReader[3].ToString(),
                                                                sqlReader[4].ToString(),
                                                                highPriority,
                                                                isNetworkTarget,
                                                                sqlReader[7].ToString(),
                                                                sqlReader[8].ToString(),
                                                                sqlReader[9].ToString());

                    // The second argument is false here, where the restore methods pass true when
                    // re-adding shortcuts.
                    tmpShortcutList.Add(tmpShortcut, false, ShortcutType.Qbox, false, UpdateActions.None);
                }
            }
            sqlReader.Close();
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            if (conn.State == ConnectionState.Open)
            {
                if (isClosed)
                {
                    conn.Close();
                }
            }
        }
        return tmpShortcutList;
    }

    /// <summary>
    /// Checks the database version of the table.
    /// </summary>
    /// <param name="sqliteFilePath">The sqlite file path.</param>
    /// <param name="tableName">Name of the table.</param>
    internal static void CheckDatabaseVersion(string sqliteFilePath, string tableName)
    {
        // Replaces the shared connection before the try block, so a failure to open is not caught
        // by this method.
        conn = new SQLiteConnection();
        conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
        conn.Open();

        SQLiteCommand cmd = new SQLiteCommand();
        cmd.Connection = conn;
        try
        {
            bool qboxRowFound = false;
            // LIKE with '%' on both sides matches any type containing tableName, and SQLite's LIKE
            // ignores ASCII case, so "qbox" also matches a type of "Qbox".
            cmd.CommandText = "SELECT * FROM [ShortcutTable] WHERE Type like '%" + tableName + "%'";
            SQLiteDataReader dataReader = cmd.ExecuteReader();
            if (dataReader.HasRows)
            {
                while (dataReader.Read())
                {
                    // The flag is set only by a matching row whose type equals Constants.QBOX,
                    // ignoring case; the scan stops at the first such row.
                    if (dataReader["Type"].ToString() != null && dataReader["Type"].ToString().ToLower() == Constants.QBOX.ToLower())
                    {
                        qboxRowFound = true;
                        break;
                    }
                }
            }
            dataReader.Close();

            // Everything below runs in one transaction: three StringTable statements built around
            // tableName, with RecreateTables between the first and second on the same shared
            // connection.
            if (qboxRowFound)
            {
                cmd.CommandText = Constants.BEGIN_TRANSACTION;
                cmd.ExecuteNonQuery();
                cmd.CommandText = StringTable.av(59406517) + tableName + StringTable.av(59406490) + tableName + StringTable.av(59406568);
                cmd.ExecuteNonQuery();
                // tableName is compared ignoring case: INBOX sets the shortcut-table flag, QBOX
                // the folder-table flag, XBOX the QBOX_CONFIG flag; any other name creates
                // nothing.
                if (tableName.ToLower() == Constants.INBOX.ToLower())
                {
                    RecreateTables(true, false, false, false, false, false, false);
                }
                else if (tableName.ToLower() == Constants.QBOX.ToLower())
                {
                    RecreateTables(false, true, false, false, false, false, false);
                }
                else if (tableName.ToLower() == Constants.XBOX.ToLower())
                {
                    RecreateTables(false, false, true, false, false, false, false);
                }

                cmd.CommandText = StringTable.av(59406378) + tableName + StringTable.av(59406399) + tableName + StringTable.av(59406568);
                cmd.ExecuteNonQuery();

                cmd.CommandText = StringTable.av(59406337) + tableName + StringTable.av(59406568);
                cmd.ExecuteNonQuery();
                cmd.CommandText = Constants.END_TRANSACTION;
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            cmd.Dispose();
            // Closes the connection opened at the top whether or not the transaction finished.
            if (conn != null)
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Converts the string to shortcut type.
    /// </summary>
    /// <param name="type">The type.</param>
    internal static ShortcutType ParseShortcutType(string type)
    {
        // Each comparison lowers both sides, so type text matches its constant whatever the letter
        // case; a null type throws on ToLower.
        if (type.ToLower() == Constants.INBOX.ToLower())
        {
            return ShortcutType.Inbox;
        }

        if (type.ToLower() == Constants.QBOX.ToLower())
        {
            return ShortcutType.Qbox;
        }

        if (type.ToLower() == Constants.XBOX.ToLower())
        {
            return ShortcutType.Xbox;
        }

        if (type.ToLower() == Constants.QFOLDER.ToLower())
        {
            return ShortcutType.QFolder;
        }

        if (type.ToLower() == Constants.PROGRAM_LINKS.ToLower())
        {
            return ShortcutType.ProgramLinks;
        }

        if (type.ToLower() == Constants.HIGH_PRIORITY.ToLower())
        {
            return ShortcutType.HighPriority;
        }

        // Text matching none of the six constants, including an empty string, gives Unknown.
        return ShortcutType.Unknown;
    }

    /// <summary>
    /// Loads the sqlite data.
    /// </summary>
    /// <param name="sqliteFilePath">The sqlite file path.</param>
    internal static void LoadDatabase(string sqliteFilePath)
    {
        // Fills SmartQDatabase from the file: search tags, Inbox, Xbox and ProgramLinks shortcuts,
        // then the QBox tree. It first deletes Qbox shortcuts whose parent path is not a stored
        // folder path, then builds the tree from the root folder row through LoadFolderTree. One
        // try covers every step, so a failure ends loading at that step and leaves what was
        // already added in memory.
        conn = new SQLiteConnection();
        conn.ConnectionString = "Data Source=" + sqliteFilePath + ";Version=3";
        try
        {
            conn.Open();
            // Stored in the static field because LoadFolderTree runs its queries on this same
            // command over this connection.
            cmd = new SQLiteCommand();
            cmd.Connection = conn;
            LogManager.GetInstance().SaveTraceLog("Loading....DB FROM SQLite: " + sqliteFilePath);
            cmd.CommandText = "SELECT * FROM SearchConfigTable";
            SQLiteDataReader sqlSearchConfigReader = cmd.ExecuteReader();
            if (sqlSearchConfigReader.HasRows)
            {
                while (sqlSearchConfigReader.Read())
                {
                    string tmpSearchTag = sqlSearchConfigReader[0].ToString();
                    // Column 0 of each SearchConfigTable row is its SearchTag.
                    SmartQDatabase.GetInstance().Tags.Add(tmpSearchTag);
                }
            }

            LogManager.GetInstance().SaveTraceLog("Imported... Search Tags: " + SmartQDatabase.GetInstance().Tags.Count);
            sqlSearchConfigReader.Close();
            // Application.DoEvents lets the window process pending messages between the loading
            // steps.
            Application.DoEvents();


            cmd.CommandText = "SELECT * FROM ShortcutTable WHERE Type='Inbox'";
            SQLiteDataReader sqlShortcutReader = cmd.ExecuteReader();
            if (sqlShortcutReader.HasRows)
            {
                while (sqlShortcutReader.Read())
                {
                    // Columns 5 and 6 are the High Priority and Network Target texts of
                    // ShortcutTable; a value that is not bool text throws and ends the whole load.
                    var highPriority = bool.Parse(sqlShortcutReader[5].ToString());
                    var isNetworkTarget = bool.Parse(sqlShortcutReader[6].ToString());
                    var inboxShortcut = new Shortcut(sqlShortcutReader[0].ToString(),
                                                                ParseShortcutType(sqlShortcutReader[1].ToString()),
                                                                sqlShortcutReader[2].ToString(),
                                                                sqlShortcutReader[3].ToString(),
                                                                sqlShortcutReader[4].ToString(),
                                                                highPriority,
                                                                isNetworkTarget,
                                                                sqlShortcutReader[7].ToString(),
                                                                sqlShortcutReader[8].ToString(),
                                                                sqlShortcutReader[9].ToString());

                    SmartQDatabase.GetInstance().InboxItems.Shortcuts.Add(inboxShortcut, false, ShortcutType.Inbox, false, UpdateActions.None);
                }
            }

            LogManager.GetInstance().SaveTraceLog("Imported... Inbox Items: " + SmartQDatabase.GetInstance().InboxItems.Shortcuts.Count);
            sqlShortcutReader.Close();
            Application.DoEvents();


            cmd.CommandText = "SELECT * FROM ShortcutTable WHERE Type='Xbox'";
            sqlShortcutReader = cmd.ExecuteReader();
            if (sqlShortcutReader.HasRows)
            {
                while (sqlShortcutReader.Read())
                {
                    var highPriority = bool.Parse(sqlShortcutReader[5].ToString());
                    var isNetworkTarget = bool.Parse(sqlShortcutReader[6].ToString());
                    Shortcut xBoxShortcut = new Shortcut(sqlShortcutReader[0].ToString(),
                                                                ParseShortcutType(sqlShortcutReader[1].ToString()),
                                                                sqlShortcutReader[2].ToString(),
                                                                sqlShortcutReader[3].ToString(),
                                                                sqlShortcutReader[4].ToString(),
                                                                highPriority,
                                                                isNetworkTarget,
                                                                sqlShortcutReader[7].ToString(),
                                                                sqlShortcutReader[8].ToString(),
                                                                sqlShortcutReader[9].ToString());

                    SmartQDatabase.GetInstance().XBoxItems.Shortcuts.Add(xBoxShortcut, false, ShortcutType.Xbox, false, UpdateActions.None);
                }
            }
            LogManager.GetInstance().SaveTraceLog("Imported... XBox Items: " + SmartQDatabase.GetInstance().XBoxItems.Shortcuts.Count);
            sqlShortcutReader.Close();
            Application.DoEvents();

            cmd.CommandText = "SELECT * FROM ShortcutTable WHERE Type='ProgramLinks'";
            sqlShortcutReader = cmd.ExecuteReader();
            if (sqlShortcutReader.HasRows)
            {
                while (sqlShortcutReader.Read())
                {
                    var highPriority = bool.Parse(sqlShortcutReader[5].ToString());
                    var isNetworkTarget = bool.Parse(sqlShortcutReader[6].ToString());
                    Shortcut programLinkShortcut = new Shortcut(sqlShortcutReader[0].ToString(),
                                                                ParseShortcutType(sqlShortcutReader[1].ToString()),
                                                                sqlShortcutReader[2].ToString(),
                                                                sqlShortcutReader[3].ToString(),
                                                                sqlShortcutReader[4].ToString(),
                                                                highPriority,
                                                                isNetworkTarget,
                                                                sqlShortcutReader[7].ToString(),
                                                                sqlShortcutReader[8].ToString(),
                                                                sqlShortcutReader[9].ToString());

                    SmartQDatabase.GetInstance().ProgramLinks.Shortcuts.Add(programLinkShortcut, false, ShortcutType.ProgramLinks, false, UpdateActions.None);
                }
            }
            sqlShortcutReader.Close();
            Application.DoEvents();

            // Built fresh on each load; LoadFolderTree prunes this same list while walking the
            // tree.
            parentPaths = new List<string>();

            ArrayList orphanShortcutIds = null;
            cmd.CommandText = "SELECT * FROM QBoxFolderTable";
            sqlReader = cmd.ExecuteReader();
            if (sqlReader.HasRows)
            {
                while (sqlReader.Read())
                {
                    // Column 2 of QBoxFolderTable is FolderPath.
                    parentPaths.Add(sqlReader[2].ToString());
                }
            }
            sqlReader.Close();
            Application.DoEvents();

            cmd.CommandText = "SELECT * FROM ShortcutTable WHERE Type='Qbox'";
            sqlReader = cmd.ExecuteReader();
            if (sqlReader.HasRows)
            {
                orphanShortcutIds = new ArrayList();

                while (sqlReader.Read())
                {
                    // Column 4 is Parent_Folder_Path; doubled quotes are turned back into single
                    // ones before the lookup. With folder paths "Root" and "Root/Docs", a shortcut
                    // whose parent is "Root/Old" is marked as an orphan.
                    if (!parentPaths.Contains(sqlReader[4].ToString().Replace("''", "'")))
                    {
                        orphanShortcutIds.Add(sqlReader[0]);
                    }
                }
            }
            sqlReader.Close();

            Application.DoEvents();

            // Each orphan is deleted from ShortcutTable by its ID, so it is not loaded into the
            // tree below.
            if (orphanShortcutIds != null && orphanShortcutIds.Count > 0)
            {
                foreach (long id in orphanShortcutIds)
                {
                    cmd.CommandText = "DELETE FROM [ShortcutTable] WHERE SID = '" + id + "'";
                    cmd.ExecuteNonQuery();
                }
            }


            // Stays empty when no stored path equals Constants.ROOT_FOLDER, in which case
            // LoadFolderTree looks up a folder with an empty path.
            string rootFolderPath = string.Empty;
            foreach (string strPath in parentPaths)
            {
                if (strPath == Constants.ROOT_FOLDER)
                {
                    rootFolderPath = strPath;
                    break;
                }
            }


            // The current root is passed in as parent, but loading the root path replaces
            // QBoxItems.Root with the folder read from the database.
            if (SmartQDatabase.GetInstance().QBoxItems.Root != null)
            {
                LoadFolderTree(SmartQDatabase.GetInstance().QBoxItems.Root, rootFolderPath);
            }
            // The shared reader was closed by LoadFolderTree's last query; it is closed again and
            // disposed here.
            if (sqlReader != null)
            {
                sqlReader.Close();
                sqlReader.Dispose();
            }

            // Counts come from the loaded tree and the folderless list.
            LogManager.GetInstance().SaveTraceLog("Imported... QBoxItem Count: " + SmartQDatabase.GetInstance().QBoxItems.Root.GetCountOfQBoxShortcutsRecursive());
            LogManager.GetInstance().SaveTraceLog("Imported... FolderlessQBoxItem Count: " + SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Count);
        }
        catch (Exception ex)
        {
            LogManager.GetInstance().SaveLogException(ex);
        }
        finally
        {
            if (cmd != null)
            {
                cmd.Dispose();
            }
            conn.Close();
        }
    }

    /// <summary>
    /// Loads the q folder tree.
    /// </summary>
    /// <param name="parentQFolder">The parent Q folder.</param>
    /// <param name="strParentPath">The STR parent path.</param>
    internal static void LoadFolderTree(QFolder parentQFolder, string strParentPath)
    {
        // Builds the folder stored under strParentPath, its shortcuts and, recursively, its direct
        // child folders, then attaches it to parentQFolder or makes it the QBox root. It has no
        // connection setup and depends on LoadDatabase's open static command and its parentPaths
        // list; when no row matches the path, nothing is built or attached.
        QFolder qFolder = null;
        // The lookup trims '/' from the path, while the shortcut query below uses it untrimmed.
        cmd.CommandText = "SELECT * FROM QBoxFolderTable WHERE FolderPath='" + strParentPath.Trim(new char[] { '/' }).Replace("'", "''") + "'";
        sqlReader = cmd.ExecuteReader();
        // Only the first matching row is used; further rows with the same path are ignored.
        if (sqlReader.Read())
        {
            // Read the Database Fields
            bool highPriority = bool.Parse(sqlReader[3].ToString());
            bool expanded = bool.Parse(sqlReader[4].ToString());
            qFolder = new QFolder(sqlReader[0].ToString(),
                                                sqlReader[1].ToString(),
                                                sqlReader[2].ToString(),
                                                highPriority,
                                                expanded,
                                                sqlReader[5].ToString(),
                                                sqlReader[6].ToString(),
                                                sqlReader[7].ToString());

            // Closed before the next query because the static command and reader are reused for
            // it.
            sqlReader.Close();

            // Shortcuts are matched on the exact Parent_Folder_Path text, with quotes doubled for
            // the SQL literal.
            cmd.CommandText = "SELECT * FROM ShortcutTable WHERE Parent_Folder_Path='" + strParentPath.Replace("'", "''") + "'";
            sqlReader = cmd.ExecuteReader();
            if (sqlReader.HasRows)
            {
                while (sqlReader.Read())
                {
                    bool isHighPriority = bool.Parse(sqlReader[5].ToString());
                    var isNetworkTarget = bool.Parse(sqlReader[6].ToString());
                    Shortcut shortcut = new Shortcut(sqlReader[0].ToString(),
                                                        ParseShortcutType(sqlReader[1].ToString()),
                                                        sqlReader[2].ToString(),
                                                        sqlReader[3].ToString(),
                                                        sqlReader[4].ToString().Replace("''", "'"),
                                                        isHighPriority,
                                                        isNetworkTarget,
                                                        sqlReader[7].ToString(),
                                                        sqlReader[8].ToString(),
                                                        sqlReader[9].ToString());
                    // Assumes qFolder is set, which it is in this branch because the folder row
                    // was read above.
                    qFolder.ChildShortcuts.Add(shortcut, false, ShortcutType.Qbox, false, UpdateActions.None);
                }
            }
            sqlReader.Close();

            // Processes pending window messages between folders.
            Application.DoEvents();

            //ADD CHILD FOLDERS.

            if (parentPaths.Count > 0)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited; index 0 is
                // not checked. With ["Root", "Root/A", "Root/B/C"], "Root/B/C" has no "Root/B" and
                // its row is deleted, while "Root/A" keeps its parent "Root".
                for (int index = parentPaths.Count - 1; index > 0; index--)
                {
                    // The parent of a path is the text before its last '/'; a path without '/'
                    // makes Substring throw out of this method.
                    string parentPath = parentPaths[index].Substring(0, parentPaths[index].LastIndexOf('/'));
                    if (!parentPaths.Contains(parentPath))
                    {
                        cmd.CommandText = "DELETE FROM [QBoxFolderTable] WHERE [FolderPath] LIKE '" + parentPaths[index].Replace("'", "''") + "'";
                        cmd.ExecuteNonQuery();
                        parentPaths.RemoveAt(index);
                    }
                }

                foreach (string childPath in parentPaths)
                {
                    // The separator keeps a sibling such as "Root/Docs2" from being taken as a
                    // child of "Root/Docs".
                    if (childPath.StartsWith(strParentPath + Constants.FOLDER_SEPERATOR) && childPath.Length > strParentPath.Length)
                    {

                        // Strips the parent path and one separator character, so for parent "Root"
                        // the path "Root/Docs/Work" leaves "Docs/Work".
                        string relativePath = childPath.Substring(strParentPath.Length + 1);
                        string[] parts = relativePath.Split(new char[] { '/' });
                        // Only direct children are loaded here: "Docs" has one part and is loaded,
                        // while "Docs/Work" has two and is left for the call that loads
                        // "Root/Docs".
                        if (parts.Length == 1)
                        {
                            LoadFolderTree(qFolder, childPath);
                        }
                    }

                }
            }

            // The folder is attached only after its own subtree is complete.
            if (strParentPath != Constants.ROOT_FOLDER)
            {
                parentQFolder.ChildFolders.Add(qFolder);
            }
            else
            {
                // Loading the root path replaces the QBox root rather than adding the folder to
                // parentQFolder.
                SmartQDatabase.GetInstance().QBoxItems.Root = qFolder;
            }
        }
    }
}
