/*
 * Copies shortcut data between an XML-serialized shortcut database and a SQLite file, in both
 * directions. For export, LoadXMLDatabase deserializes the XML into the static sourceDatabase.
 * ConvertShortcutsFromXMLToSQLite then writes each flat list as rows tagged with a type string,
 * and walks the folder tree, storing each folder under a slash-joined path that starts at "root".
 * For import, ImportShortcutsFromSQLiteDatabase reads the rows back by type into the
 * SmartQDatabase singleton and collects every folder path, and GetQFolderAndChildsRecursively
 * rebuilds the tree from those paths. The static connection, command, reader and path list are
 * shared state: the entry points set them up, and the helpers expect them to be open or filled.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Diagnostics;
using System.Timers;

namespace ImportJPDatabase
{
    class DataConverter
    {
        /// <summary>
        /// Set only by LoadXMLDatabase and read by ConvertShortcutsFromXMLToSQLite, so a successful
        /// load must come before the export loops.
        /// </summary>
        private static SmartQDatabase sourceDatabase = null;
        /// <summary>
        /// The singleton that import appends to; GetQFolderAndChildsRecursively also replaces its
        /// QBoxItems.Root.
        /// </summary>
        private static SmartQDatabase targetDatabase = null;
        /// <summary>
        /// Shared by every helper; the public entry points create it and close it in their finally
        /// blocks, while the helpers never open it themselves.
        /// </summary>
        private static SQLiteConnection conn = null;
        /// <summary>
        /// Every Folders.Path beginning with "root", collected once per import so the recursive
        /// reader can find children without another query.
        /// </summary>
        private static ArrayList folderPaths = null;
        /// <summary>
        /// One command is reused by the import and every recursive call, so each step clears its
        /// parameters and closes its reader before the next query runs.
        /// </summary>
        private static SQLiteCommand command = null;
        private static SQLiteDataReader dataReader = null;

        /// <summary>
        /// Does nothing if the config file is missing; otherwise appends one WatchedFolders row per
        /// SOURCE_FOLDER element, with FolderID NULL so SQLite assigns the key.
        /// </summary>
        internal static void ConvertFolderPathsFromXMLToSQLite(string configFilePath, string sqliteDatabasePath)
        {
            XmlDocument xmlConfig = new XmlDocument();

            if (File.Exists(configFilePath))
            {
                try
                {
                    //connect to database
                    conn = new SQLiteConnection();
                    // Read Only=False allows the CREATE TABLE and INSERT statements below.
                    conn.ConnectionString = "Data Source=" + sqliteDatabasePath + ";Version=3;Read Only=False;";
                    conn.Open();

                    //check and create database tables if the not yet exist
                    CreateDatabaseTables(false, false, true, false);

                    //load xml database
                    xmlConfig.Load(configFilePath);

                    SQLiteCommand sqliteCommand = new SQLiteCommand();
                    sqliteCommand.Connection = conn;

                    //save folderpath information in the sqlite database
                    foreach (XmlNode watchedNode in xmlConfig.GetElementsByTagName("SOURCE_FOLDER"))
                    {
                        // Quotes are doubled so each value stays a single SQL literal, e.g. it's
                        // becomes 'it''s'. All four attributes must be present, and CheckedState
                        // is matched with that exact casing; a missing one throws and ends the
                        // loop.
                        sqliteCommand.CommandText = "INSERT INTO WatchedFolders (FolderID, FolderPath, NetworkPath, IsNetworkPath, CheckedState) VALUES(NULL,'" + watchedNode.Attributes["PATH"].Value.Replace("'", "''") + "', '" + watchedNode.Attributes["NETWORKPATH"].Value.Replace("'", "''")
                            + "', '" + watchedNode.Attributes["ISNETWORKPATH"].Value.Replace("'", "''") + "','" + watchedNode.Attributes["CheckedState"].Value.Replace("'", "''") + "')";
                        // Each row is its own statement with no transaction, so rows inserted
                        // before a failure remain.
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only written to debug output; the caller is not told.
                    Debug.WriteLine(ex.ToString());
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Loads the user settings from the xml configuration file.
        /// </summary>
        /// <param name="configFilePath"></param>
        internal static void ConvertUserSettingsFromXMLToSQLite(string configFilePath)
        {
            XmlDocument xmlConfig = new XmlDocument();

            if (File.Exists(configFilePath))
            {
                try
                {
                    //load xml database
                    xmlConfig.Load(configFilePath);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Converts shortcuts from the xml database into a sqlite database. The sqlite database is filled with the same data.
        /// </summary>
        /// <param name="xmlDatabasePath">filepath to the xml database</param>
        /// <param name="sqliteDatabasePath">filepath to the sqlite database</param>
        internal static void ConvertShortcutsFromXMLToSQLite(string xmlDatabasePath, string sqliteDatabasePath)
        {
            // The document is only a load buffer; the deserialized data ends up in sourceDatabase.
            XmlDocument xmlDoc = new XmlDocument();

            // Export proceeds only after a successful load, because the loops below read
            // sourceDatabase.
            if (LoadXMLDatabase(xmlDatabasePath, xmlDoc) == true)
            {
                conn = new SQLiteConnection();
                conn.ConnectionString = "Data Source=" + sqliteDatabasePath + ";Version=3;Read Only=False;";

                try
                {
                    conn.Open();

                    //check and create database tables if the not yet exist
                    CreateDatabaseTables(true, true, false, false);

                    //save shortcuts in the sqlite database
                    foreach (Shortcut sc in sourceDatabase.InboxItems.Shortcuts)
                    {
                        SaveShortcutInDatabase(sc, "Inbox", ""); 
                    }
                    foreach (Shortcut sc in sourceDatabase.XBoxItems.Shortcuts)
                    {
                        SaveShortcutInDatabase(sc, "Xbox", "");
                    }
                    foreach (Shortcut sc in sourceDatabase.HighPriorityItemsHistory.Shortcuts)
                    {
                        SaveShortcutInDatabase(sc, "HighPriority", "");
                    }
                    foreach (Shortcut sc in sourceDatabase.ProgramLinks.Shortcuts)
                    {
                        SaveShortcutInDatabase(sc, "ProgramLinks", "");
                    }
                    // The root folder is stored with path "root", and its children are stored as
                    // "root/Name".
                    QFolder qf = sourceDatabase.QBoxItems.Root;
                    SaveQFolderInDatabaseRecursively(qf, "root");
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user, and rows already written stay in the file.
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    conn.Close();
                }
            }
            else MessageBox.Show("Could not load xml database!", "JumpPanel");
        }

        /// <summary>
        /// Checks and creates a table in the sqlite database if it not exists so far.
        /// </summary>
        internal static void CreateDatabaseTables(bool jpFolders, bool shortcuts, bool watchedFolders, bool userSettings)
        {
            // Requires conn to be open already. Each true flag among the first three runs one
            // CREATE TABLE IF NOT EXISTS, so repeated runs keep existing tables and rows.
            SQLiteCommand sqliteCommand = new SQLiteCommand();
            sqliteCommand.Connection = conn;

            try
            {
                if (jpFolders == true)
                {
                    // Path is UNIQUE. Two sibling folders with the same name produce the same
                    // path, so the second insert throws. Exporting twice into one file likewise
                    // fails at the "root" row, while shortcut rows are appended again.
                    sqliteCommand.CommandText = "CREATE TABLE IF NOT EXISTS [Folders] "
                    + "([FolderID] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,"
                    + "[Name] TEXT NOT NULL,"
                    + "[Path] TEXT UNIQUE NOT NULL,"
                    + "[IsHighPriority] TEXT NOT NULL,"
                    + "[IsExpanded] TEXT NOT NULL,"
                    + "[Note] TEXT NULL,"
                    + "[Tags] TEXT NULL, "
                    + "[Guid] TEXT NULL)";
                    sqliteCommand.ExecuteNonQuery();
                }

                if (shortcuts == true)
                {
                    // Flags are stored as TEXT ("True"/"False" from bool.ToString) and turned back
                    // into bools with bool.Parse on import.
                    sqliteCommand.CommandText = "CREATE TABLE IF NOT EXISTS [Shortcuts] "
                    + "([ShortcutID] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,"
                    + " [Type] TEXT NOT NULL,"
                    + " [Name] TEXT NOT NULL,"
                    + " [TargetPath] TEXT NOT NULL,"
                    + " [FolderPath] TEXT NOT NULL,"
                    + " [IsHighPriority] TEXT NOT NULL,"
                    + " [IsNetworkTarget] TEXT NOT NULL,"
                    + " [Note] TEXT NULL,"
                    + " [Tags] TEXT  NULL,"
                    + " [Guid] TEXT NULL)";
                    sqliteCommand.ExecuteNonQuery();
                }

                if (watchedFolders == true)
                {
                    sqliteCommand.CommandText = "CREATE TABLE IF NOT EXISTS [WatchedFolders] "
                    + "([FolderID] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE ,"
                    + " [FolderPath] TEXT,"
                    + " [NetworkPath] TEXT,"
                    + " [IsNetworkPath] TEXT NOT NULL ,"
                    + " [CheckedState] TEXT NOT NULL)";
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                sqliteCommand.Dispose();
            }
        }

        /// <summary>
        /// Returns false for a missing file or any load or deserialize error. On success it
        /// replaces sourceDatabase and leaves the loaded XML in doc.
        /// </summary>
        internal static bool LoadXMLDatabase(string path, XmlDocument doc)
        {
            bool retVal = false;

            if (!File.Exists(path))
                return retVal;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SmartQDatabase));

                doc.Load(path);
                // The serializer reads from the loaded document's text rather than from the file
                // directly.
                StringReader reader = new StringReader(doc.OuterXml);
                sourceDatabase = (SmartQDatabase)serializer.Deserialize(reader);
                retVal = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Cannot load or deserialize database. ; " + ex.ToString());
                retVal = false;
            }
            
            return retVal;
        }

        /// <summary>
        /// Writes one Shortcuts row using the shared open connection. Tags and Guid are written
        /// empty and a null note becomes empty. A null Name or FileName throws; the error is shown,
        /// and the caller's loop moves on to the next shortcut.
        /// </summary>
        internal static void SaveShortcutInDatabase(Shortcut sc, string type, string qfolderPath)
        {
            SQLiteCommand sqliteCommand = new SQLiteCommand();
            sqliteCommand.Connection = conn;
            
            try
            {
                string note = "";
                if (!string.IsNullOrEmpty(sc.Note))
                    note = sc.Note.Replace("'", "''");

                // The lower-case table name matches [Shortcuts] because SQLite table names are
                // case-insensitive. The bools are concatenated in as "True" or "False".
                sqliteCommand.CommandText = "INSERT INTO shortcuts (ShortcutID, Type, Name, TargetPath, FolderPath, IsHighPriority, IsNetworkTarget, Note, Tags, Guid) VALUES(NULL,'" + type + "', '" + sc.Name.Replace("'", "''") + "','" + sc.FileName.Replace("'", "''")
                    + "', '" + qfolderPath.Replace("'", "''") + "','" + sc.IsHighPriority + "', '" + sc.IsNetworkTarget + "', '" + note + "', '', '')";
                sqliteCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                sqliteCommand.Dispose();
            }
        }

        /// <summary>
        /// Works depth-first: the folder row first, then its shortcuts tagged "Qbox" with the
        /// folder's path, then each child. A failure is caught per call, so it drops only that
        /// folder's subtree and its siblings still save.
        /// </summary>
        internal static void SaveQFolderInDatabaseRecursively(QFolder qf, string path)
        {
            SQLiteCommand sqliteCommand = new SQLiteCommand();
            sqliteCommand.Connection = conn;

            try
            {
                // Unlike the shortcut insert, values go in as parameters, so no quote escaping is
                // needed; IsHighPriority is always 'False' for folders.
                sqliteCommand.CommandText = "INSERT INTO folders (FolderID, Name, Path, IsHighPriority, IsExpanded, Note, Tags, Guid) VALUES(NULL, @name, @path"
                   + ", 'False', @expanded, @note, '', '')";
                sqliteCommand.Parameters.AddWithValue("@name", qf.Name ?? "");
                sqliteCommand.Parameters.AddWithValue("@path", path ?? "");
                sqliteCommand.Parameters.AddWithValue("@expanded", qf.Expanded.ToString());
                sqliteCommand.Parameters.AddWithValue("@note", qf.Note ?? "");
                sqliteCommand.ExecuteNonQuery();

                //invoke real save function of shortcut object for each shortcut child
                foreach (Shortcut sc in qf.ChildShortcuts)
                {
                    SaveShortcutInDatabase(sc, "Qbox", path);
                }

                string subPath;

                //invoke save function recursively
                foreach (QFolder subQF in qf.ChildFolders)
                {
                    // Builds child paths by joining names with "/", e.g. root → "root/Work" →
                    // "root/Work/Docs". A name that itself contains "/" adds an extra level when
                    // the tree is read back.
                    subPath = path + "/" + subQF.Name;
                    SaveQFolderInDatabaseRecursively(subQF, subPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                sqliteCommand.Dispose();
            }
        }

        /// <summary>
        /// Imports the shortcuts from an sqlite database and
        /// adds them to the current XboxList and QBoxItems database
        /// </summary>
        /// <param name="sqliteDatabasePath">The sqlite database file</param>
        internal static void ImportShortcutsFromSQLiteDatabase(string sqliteDatabasePath)
        {
            //connect to database
            conn = new SQLiteConnection();
            // Opened read-only; import only runs SELECTs.
            conn.ConnectionString = "Data Source=" + sqliteDatabasePath + ";Version=3;Read Only=True;";
            
            try
            {
                conn.Open();

                //get the database object
                targetDatabase = SmartQDatabase.GetInstance();
                
                command = new SQLiteCommand();
                command.Connection = conn;

                Shortcut sc;

                #region Shortcuts
                //commit one sql statement for each type of shortcuts
                command.CommandText = "SELECT * FROM shortcuts WHERE type='Inbox'";
                dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    if (dataReader.FieldCount > 0)
                    {
                        //ShortcutID dataReader[0]; Type dataReader[1]; Name dataReader[2]; TargetPath dataReader[3]; FolderPath dataReader[4]; 
                        //IsHighPriority dataReader[5]; IsNetworkTarget dataReader[6]; Note dataReader[7]; Tags dataReader[8]; GUID dataReader[9];
                        sc = new Shortcut(dataReader[2].ToString(), dataReader[3].ToString(), bool.Parse(dataReader[5].ToString()), bool.Parse(dataReader[6].ToString()), dataReader[7].ToString(), dataReader[8].ToString(), dataReader[9].ToString());
                        targetDatabase.InboxItems.Shortcuts.Add(sc);
                    };
                }
                dataReader.Close();

                command.CommandText = "SELECT * FROM shortcuts WHERE type='Xbox'";
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    if (dataReader.FieldCount > 0)
                    {
                        sc = new Shortcut(dataReader[2].ToString(), dataReader[3].ToString(), bool.Parse(dataReader[5].ToString()), bool.Parse(dataReader[6].ToString()), dataReader[7].ToString(), dataReader[8].ToString(), dataReader[9].ToString());
                        targetDatabase.XBoxItems.Shortcuts.Add(sc);
                    };
                }
                dataReader.Close();

                command.CommandText = "SELECT * FROM shortcuts WHERE type='HighPriority'";
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    if (dataReader.FieldCount > 0)
                    {
                        sc = new Shortcut(dataReader[2].ToString(), dataReader[3].ToString(), bool.Parse(dataReader[5].ToString()), bool.Parse(dataReader[6].ToString()), dataReader[7].ToString(), dataReader[8].ToString(), dataReader[9].ToString());
                        targetDatabase.HighPriorityItemsHistory.Shortcuts.Add(sc);
                    };
                }
                dataReader.Close();

                command.CommandText = "SELECT * FROM shortcuts WHERE type='ProgramLinks'";
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    if (dataReader.FieldCount > 0)
                    {
                        sc = new Shortcut(dataReader[2].ToString(), dataReader[3].ToString(), bool.Parse(dataReader[5].ToString()), bool.Parse(dataReader[6].ToString()), dataReader[7].ToString(), dataReader[8].ToString(), dataReader[9].ToString());
                        targetDatabase.ProgramLinks.Shortcuts.Add(sc);
                    };
                }
                dataReader.Close();
                #endregion

                #region QFolders
                folderPaths = new ArrayList();

                // Collects candidate folder paths; column 2 is Path.
                command.CommandText = "SELECT * FROM folders WHERE Path LIKE 'root%'";
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                    folderPaths.Add(dataReader[2]);

                string rootPath = "";
                // If no row's path is exactly "root", rootPath stays empty. The first query in
                // GetQFolderAndChildsRecursively then finds no row, and reading its columns
                // throws, which is reported below.
                foreach (String fPath in folderPaths) if (fPath == "root" ) rootPath = fPath;

                dataReader.Close();
                // Rebuilds the folder tree; the root case replaces QBoxItems.Root rather than
                // adding to it.
                GetQFolderAndChildsRecursively(targetDatabase.QBoxItems.Root, rootPath);
                #endregion

                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // The command is null if Open failed before it was created.
                if (command != null)
                    command.Dispose();
                conn.Close();
            }
        }

        /// <summary>
        /// Reads QFolders and childElements and childFolders recursively
        /// </summary>
        /// <param name="currentQFolder">The parent QFolder of the folder to read</param>
        /// <param name="folderPath">The path of the folder to read</param>
        internal static void GetQFolderAndChildsRecursively(QFolder currentQFolder, string folderPath)
        {
            //Select folder information for the current folder item; Columns: Name dataReader[1]; IsHighPriority dataReader[3]; IsExpanded dataReader[4]; Note dataReader[5]; Tags dataReader[6]; Guid dataReader[7];
            command.Parameters.Clear();
            // Loads this folder's row. The Read result is not checked, so an unknown path throws
            // when the columns are read.
            command.CommandText = "SELECT * FROM folders WHERE Path = @folderPath";
            command.Parameters.AddWithValue("@folderPath", folderPath);
            dataReader = command.ExecuteReader();
            dataReader.Read();
            QFolder subQF = new QFolder(dataReader[1].ToString(), bool.Parse(dataReader[3].ToString()), bool.Parse(dataReader[4].ToString()), dataReader[5].ToString(), dataReader[6].ToString(), dataReader[7].ToString());
            dataReader.Close();

            //Select shortcuts for that folder; Columns: Name dataReader[2], TargetPath dataReader[3], FolderPath dataReader[4]; 
            //IsHighPriority dataReader[5]; IsNetworkTarget dataReader[6]; Note dataReader[7]; Tags dataReader[8]; GUID dataReader[9];
            command.Parameters.Clear();
            // Shortcuts are matched by exact FolderPath, which is the path written for each folder
            // during export.
            command.CommandText = "SELECT * FROM shortcuts WHERE folderPath = @folderPath";
            command.Parameters.AddWithValue("@folderPath", folderPath);
            dataReader = command.ExecuteReader();
            while (dataReader.Read())
            {
                if (dataReader.FieldCount > 0)
                {
                    Shortcut sc = new Shortcut(dataReader[2].ToString(), dataReader[3].ToString(),  bool.Parse(dataReader[5].ToString()), bool.Parse(dataReader[6].ToString()), dataReader[7].ToString(), dataReader[8].ToString(), dataReader[9].ToString());
                    subQF.ChildShortcuts.Add(sc);
                }
            }
            dataReader.Close();
            // The reader is closed and the parameters cleared before recursing, because the child
            // calls reuse the same static command and reader.
            command.Parameters.Clear();
            
            //check if there are existing subfolders and then recursively read every child-QFolder
            if (folderPaths.Count > 0)
            {
                string tempPath;
                string[] sepearatedPath;
                
                foreach (String fPath in folderPaths) 
                {
                    // A path is a direct child when it starts with this path plus "/" and has one
                    // segment left. For folderPath "root/Work": "root/Work/Docs" gives "Docs" and
                    // recurses; "root/Work/Docs/Old" has two segments and is left to the Docs
                    // call; "root/Workshop" fails the prefix test.
                    if (fPath.StartsWith(folderPath + "/") && fPath.Length > folderPath.Length)
                    {
                        tempPath = fPath.Substring(folderPath.Length + 1);
                        sepearatedPath = tempPath.Split('/');
                        if (sepearatedPath.Length == 1)
                        {
                            // Children are built before this folder is attached, each adding
                            // itself to subQF, in the order of folderPaths.
                            GetQFolderAndChildsRecursively(subQF, fPath);
                        }
                    }
                }
            }

            //create parent-child-relationship
            if (folderPath != "root")
                currentQFolder.ChildFolders.Add(subQF);
            else targetDatabase.QBoxItems.Root = subQF;
        }
    }
}
