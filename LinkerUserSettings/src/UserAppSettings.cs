using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using LinkerUtil;
using LinkerUtil.Classes;

namespace LinkerUserSettings
{
    /// <summary>
    /// The whole settings-avaible-class from the user class,
    /// and also included the sub-class-types TagListViewSettings, 
    /// GridViewSettings and TreeViewSettings.
    /// The class responsible for the serialize and de-serialize of the content,
    /// and for that is responsible the tags serializable and xmlattribute.
    /// So don't forget the tags in case of any change.
    /// </summary>
    [Serializable]
    public class UserAppSettings
    {
        // SQLite database E-Mails only - Grids/TreeViews
        private static SQLiteConnection conn                       = null;

        /// <summary>
        /// Both paths are built once, at type initialization, under the roaming ApplicationData
        /// folder, as in ApplicationData\ApplicationName\LinkerData.db. SQLite does not create that
        /// folder, so it must exist before the database is opened.
        /// </summary>
        private static string userAppSettingsFilePath              = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + 
                                                                     General.ApplicationName + "\\UserAppSettings.xml";
        private static string sqliteDatabasePath                   = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + 
                                                                     General.ApplicationName + "\\LinkerData.db";

        private static UserAppSettings instance                    = null;
        private static object syncLock                             = new Object();

        private string language                                    = string.Empty;
        private string backupPath                                  = string.Empty;
        private string soundPath                                   = string.Empty;
        private bool checkViewedInboxEntries                       = false;
        private bool alertPanelCollapsed                           = false;
        private bool updateProgramLinks                            = false;
        private bool searchForUpdateAutomatically                  = false;
        private Point mainWindowLocation                           = new Point();
        private Size mainWindowSize                                = new Size();
        private Size fullMainWindowSize                            = new Size();
        /// <summary>
        /// new FormWindowState() equals FormWindowState.Normal, the enum's zero value.
        /// </summary>
        private FormWindowState mainWindowState                    = new FormWindowState();
        private Point settingsWindowLocation                       = new Point();
        private Size settingsWindowSize                            = new Size();
        private FormWindowState settingsWindowState                = new FormWindowState();
        private SmartQTagListViewSettings tagListView              = new SmartQTagListViewSettings();
        private SmartQGridViewSettings inboxGridView               = new SmartQGridViewSettings();
        private SmartQTreeViewSettings qBoxTreeView                = new SmartQTreeViewSettings();
        private SmartQGridViewSettings qBoxGridView                = new SmartQGridViewSettings();
        /// <summary>
        /// new DateTime() is DateTime.MinValue, which stays until TrialStartedOn is set.
        /// </summary>
        private DateTime trialStartedOn                            = new DateTime();
        private string licenseKey                                  = string.Empty;
        private int splitter1Distance                              = 0;
        private int splitter2Distance                              = 0;
        private string localApplicationPath                        = string.Empty;
        private string excludedFiles                               = string.Empty;
        private bool tagViewActive                                 = false;

        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }
        public string BackupPath
        {
            get { return this.backupPath; }
            set { this.backupPath = value; }
        }
        public string SoundPath
        {
            get { return this.soundPath; }
            set { this.soundPath = value; }
        }
        public bool CheckViewedInboxEntries
        {
            get { return this.checkViewedInboxEntries; }
            set { this.checkViewedInboxEntries = value; }
        }
        public bool AlertPanelCollapsed
        {
            get { return this.alertPanelCollapsed; }
            set { this.alertPanelCollapsed = value; }
        }
        public bool UpdateProgramLinks
        {
            get { return this.updateProgramLinks; }
            set { this.updateProgramLinks = value; }
        }
        public bool SearchForUpdateAutomatically
        {
            get { return this.searchForUpdateAutomatically; }
            set { this.searchForUpdateAutomatically = value; }
        }
        public Point MainWindowLocation
        {
            get { return this.mainWindowLocation; }
            set { this.mainWindowLocation = value; }
        }
        public Size MainWindowSize
        {
            get { return this.mainWindowSize; }
            set { this.mainWindowSize = value; }
        }
        public Size FullMainWindowSize
        {
            get { return this.fullMainWindowSize; }
            set { this.fullMainWindowSize = value; }
        }
        public FormWindowState MainWindowState
        {
            get { return this.mainWindowState; }
            set { this.mainWindowState = value; }
        }
        public Point SettingsWindowLocation
        {
            get { return this.settingsWindowLocation; }
            set { this.settingsWindowLocation = value; }
        }
        public Size SettingsWindowSize
        {
            get { return this.settingsWindowSize; }
            set { this.settingsWindowSize = value; }
        }
        public FormWindowState SettingsWindowState
        {
            get { return this.settingsWindowState; }
            set { this.settingsWindowState = value; }
        }
        public SmartQTagListViewSettings TagListView
        {
            get { return this.tagListView; }
            set { this.tagListView = value; }
        }
        public SmartQGridViewSettings InboxGridView
        {
            get { return this.inboxGridView; }
            set { this.inboxGridView = value; }
        }
        public SmartQTreeViewSettings QBoxTreeView
        {
            get { return this.qBoxTreeView; }
            set { this.qBoxTreeView = value; }
        }
        public SmartQGridViewSettings QBoxGridView
        {
            get { return this.qBoxGridView; }
            set { this.qBoxGridView = value; }
        }
        public DateTime TrialStartedOn
        {
            get { return this.trialStartedOn; }
            set { this.trialStartedOn = value; }
        }
        public string LicenseKey
        {
            get { return this.licenseKey; }
            set { this.licenseKey = value; }
        }
        /// <summary>
        /// Stored as an attribute of the root element rather than a child element. Renaming the
        /// attribute stops older XML files from filling this value.
        /// </summary>
        [XmlAttribute("splitter1Distance")]
        public int Splitter1Distance
        {
            get { return this.splitter1Distance; }
            set { this.splitter1Distance = value; }
        }
        [XmlAttribute("splitter2Distance")]
        public int Splitter2Distance
        {
            get { return this.splitter2Distance; }
            set { this.splitter2Distance = value; }
        }
        [XmlAttribute("localApplicationPath")]
        public string LocalApplicationPath
        {
            get { return this.localApplicationPath; }
            set { this.localApplicationPath = value; }
        }
        [XmlAttribute("excludedFiles")]
        public string ExcludedFiles
        {
            get { return this.excludedFiles; }
            set { this.excludedFiles = value; }
        }
        [XmlAttribute("tagViewActive")]
        public bool TagViewActive
        {
            get { return this.tagViewActive; }
            set { this.tagViewActive = value; }
        }

        /// <summary>
        /// Simple method for resetting the user app settings
        /// file, factory reset for Linker
        /// </summary>
        public void Reset()
        {
            // Unlike a fresh object, a reset turns link updates, automatic update search and the
            // tag view on, and fills in paths, sizes and splitter distances.
            this.Language               = string.Empty;
            this.AlertPanelCollapsed    = false;
            this.UpdateProgramLinks     = true;
            this.CheckViewedInboxEntries = false;
            this.SearchForUpdateAutomatically = true;
            this.BackupPath             = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // This depends on the folder of the running program, so the default sound path changes
            // if the executable moves.
            this.SoundPath              = Application.StartupPath + "\\Sounds\\mail_notification.wav";
            this.MainWindowLocation     = Point.Empty;
            // Both main window sizes start equal at 948 by 439.
            this.MainWindowSize         = new Size(948, 439);
            this.FullMainWindowSize     = new Size(948, 439);
            this.MainWindowState        = FormWindowState.Normal;
            this.SettingsWindowLocation = Point.Empty;
            this.SettingsWindowSize     = new Size(669, 586);
            this.SettingsWindowState    = FormWindowState.Normal;
            this.Splitter1Distance      = 347;
            this.Splitter2Distance      = 205;
            this.LocalApplicationPath   = string.Empty;
            this.TagViewActive          = true;
            // Extensions are separated by a comma and a space and carry no leading dot.
            this.ExcludedFiles          = "exe, com, bat, pif, cmd, vb, vbs, js, jse, msi, vbe, sct, wsh, wsc, wsf, wsx, " +
                                          "wsfx, ht, hta, htc, wmf, jar, hlp, scf, lnk, inf, reg, doc, xls, ppt, chm, html, " + 
                                          "htm, pdf, rtf, dot, one, npx, odm, odt, pps, pptx, xla, xlm, xlt, xlw, docm, docx, " +
                                          "dotm, dotx, pot, potm, potx, pub, xlam, xlsb, xlsm, xlsx, xltm, xltx, ps1, ps2, psc1, psc2";
            // New nested objects replace the old ones, so references taken earlier from these
            // properties no longer point at the live settings.
            this.InboxGridView          = new SmartQGridViewSettings();
            this.QBoxGridView           = new SmartQGridViewSettings();
            this.QBoxTreeView           = new SmartQTreeViewSettings();
            this.TagListView            = new SmartQTagListViewSettings();
        }

        /// <summary>
        /// Uses synclock for single instance for every possible thread
        /// and returns the serialized user app settings object.
        /// </summary>
        /// <returns>The serialized user app settings object</returns>
        public static UserAppSettings GetInstance()
        {
            // Double-checked lock: threads that find instance already set skip the lock, and the
            // inner check stops a second Read when two threads arrive together. Read never
            // yields null, so instance is set by the first call.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                        instance = UserAppSettings.Read();
                }
            }

            return instance;
        }

        /// <summary>
        /// Saves the content of the UserAppSettings object 
        /// into the sqlite database file on the client computer,
        /// an existing xml file is renamed to a backup
        /// </summary>
        /// <returns>True when the file saving was successful, 
        ///          otherwise false</returns>
        public bool Save()
        {
            byte[] writingBuffer;
            bool saved;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // This writes the shared instance from GetInstance, not necessarily this
                    // object, so changes made on another UserAppSettings object are not saved
                    // here. BinaryFormatter needs every field type, including the nested view
                    // settings, to be serializable, or Save returns false.
                    binaryFormatter.Serialize(memoryStream, UserAppSettings.instance);
                    writingBuffer = memoryStream.ToArray();
                    memoryStream.Close();
                }

                if (!UserAppSettings.UserAppSettingsTableExists())
                {
                    // Insert the settings into the UserAppSettings table
                    saved = UserAppSettings.WriteToSqliteDatabaseFile(writingBuffer);
                }
                else
                {
                    // Update the values; a table without a row gets the row inserted
                    saved = UserAppSettings.UpdateSqliteDatabaseFile(writingBuffer) ||
                            UserAppSettings.WriteToSqliteDatabaseFile(writingBuffer);
                }

                // Once the settings are in the database, the XML file is moved aside, because Read
                // prefers the XML file whenever it exists and would otherwise keep loading that
                // older copy. When the database write failed, the XML file stays.
                if (saved && File.Exists(UserAppSettings.userAppSettingsFilePath))
                {
                    // File.Move throws when the target already exists, so an earlier backup is
                    // deleted first; only the latest XML copy is kept.
                    if (File.Exists(UserAppSettings.userAppSettingsFilePath + ".backup"))
                    {
                        File.Delete(UserAppSettings.userAppSettingsFilePath + ".backup");
                    }

                    File.Move(UserAppSettings.userAppSettingsFilePath, 
                        UserAppSettings.userAppSettingsFilePath + ".backup");
                }
                return saved;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the content of the xml file into the 
        /// UserAppSettings object and returns the object.
        /// If exception raised then creates a new default
        /// UserAppSettings object
        /// </summary>
        /// <returns>The UserAppSettings object from the xml file</returns>
        public static UserAppSettings Read()
        {
            XmlSerializer xmlSerializer;

            try
            {
                // The XML file takes precedence over the database. It stays in place until the
                // first Save moves it to ".backup".
                if (File.Exists(UserAppSettings.userAppSettingsFilePath))
                {
                    // XmlSerializer needs this type to be public with a parameterless constructor,
                    // and it handles only public read/write properties. Properties missing from
                    // the file keep their field initial values.
                    xmlSerializer = new XmlSerializer(typeof(UserAppSettings));
                    // The stream is disposed before returning, so the file is not held open when
                    // Save later moves it.
                    using (FileStream fileStream = new FileStream(UserAppSettings.userAppSettingsFilePath, FileMode.Open))
                    {
                        return (UserAppSettings)xmlSerializer.Deserialize(fileStream);
                    }
                }
                else
                {
                    if (UserAppSettings.UserAppSettingsTableExists())
                    {
                        // Read from the existing table; a table without a row, or with a blob
                        // that cannot be read, gives a new, empty settings object
                        return UserAppSettings.ReadFromSqliteDatabaseFile() ?? new UserAppSettings();
                    }
                    else
                    {
                        // New, empty settings object; it keeps the field initial values (empty
                        // strings, zero sizes, DateTime.MinValue), not the Reset values; callers
                        // who want those must call Reset.
                        return new UserAppSettings();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a malformed XML file or database, falls back to a fresh
                // object, and the next Save then writes that object over the stored settings.
                LogManager.GetInstance().SaveLogException(e);
                // New, empty settings object
                return new UserAppSettings();
            }
        }

        /// <summary>
        /// Read the user app settings object 
        /// from the sqlite database file
        /// </summary>
        /// <returns>The deserialized object</returns>
        internal static UserAppSettings ReadFromSqliteDatabaseFile()
        {
            UserAppSettings userAppSettingsObject = null;
            bool createdConnection = false;

            if (UserAppSettings.conn == null)
            {
                UserAppSettings.conn = new SQLiteConnection();
            }

            // Open if needed
            if (UserAppSettings.conn.State != ConnectionState.Open)
            {
                // A connection that is not open is replaced by a new one to the database file.
                // Only the call that opened it closes it in finally, so a connection that is
                // already open is reused and left open. Opening creates an empty database file if
                // none exists.
                UserAppSettings.conn = new SQLiteConnection();
                UserAppSettings.conn.ConnectionString = "Data Source=" + UserAppSettings.sqliteDatabasePath + ";" +
                                                        "Version=3;";
                UserAppSettings.conn.Open();
                createdConnection = true;
            }

            SQLiteCommand command = new SQLiteCommand();
            command.Connection = conn;

            try
            {
                command.CommandText = "SELECT * FROM [UserAppSettings]";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Every row is deserialized and each one overwrites the result, so with
                    // several rows the last one wins. With no rows, or after a caught error, the
                    // method returns null.
                    while (reader.Read())
                    {
                        byte[] buffer = UserAppSettings.ReadBytesFromReader(reader);

                        using (MemoryStream stream = new MemoryStream())
                        {
                            stream.Write(buffer, 0, buffer.Length);
                            // Writing leaves the position at the end of the stream; without
                            // rewinding, Deserialize would start reading past the data and throw.
                            stream.Seek(0, SeekOrigin.Begin);
                            BinaryFormatter binaryFormatter = new BinaryFormatter();
                            userAppSettingsObject = (UserAppSettings)binaryFormatter.Deserialize(stream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetInstance().SaveLogException(e);
            }
            finally
            {
                command.Dispose();
                if (UserAppSettings.conn.State == ConnectionState.Open)
                {
                    if (createdConnection)
                    {
                        UserAppSettings.conn.Close();
                    }
                }
            }

            return userAppSettingsObject;
        }

        /// <summary>
        /// Read the bytes of the first column from the sqlite data reader.
        /// Possible large objects, so read chunk-by-chunk
        /// </summary>
        /// <param name="dataReader">The SQLite data reader pointer</param>
        /// <returns>The read bytes</returns>
        private static byte[] ReadBytesFromReader(SQLiteDataReader dataReader)
        {
            // The blob must be column 0 of the reader. ReadFromSqliteDatabaseFile selects *, so
            // the blob has to stay the table's first column.
            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead;
            long fieldOffset = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                // GetBytes copies at most 2048 bytes from the given offset and returns 0 past the
                // end. A 5000-byte blob is read as 2048, 2048 and 904 bytes, and then the loop
                // stops at 0.
                while ((bytesRead = dataReader.GetBytes(0, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    byte[] actual = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, actual, 0, (int)bytesRead);
                    stream.Write(actual, 0, actual.Length);
                    fieldOffset += bytesRead;
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Check if the sqlite database file contains the proper table
        /// </summary>
        /// <returns>True when it contains, otherwise false</returns>
        internal static bool UserAppSettingsTableExists()
        {
            bool createdConnection = false;

            if (UserAppSettings.conn == null)
            {
                UserAppSettings.conn = new SQLiteConnection();
            }

            // Open if needed
            if (UserAppSettings.conn.State != ConnectionState.Open)
            {
                UserAppSettings.conn = new SQLiteConnection();
                UserAppSettings.conn.ConnectionString = "Data Source=" + UserAppSettings.sqliteDatabasePath + ";" +
                                                        "Version=3;";
                UserAppSettings.conn.Open();
                createdConnection = true;
            }

            SQLiteCommand command = new SQLiteCommand();
            command.Connection = UserAppSettings.conn;

            try
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' " + 
                                      "AND name='UserAppSettings'";

                // ExecuteScalar returns null when sqlite_master has no row for this table.
                if (command.ExecuteScalar() == null)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                LogManager.GetInstance().SaveLogException(e);
            }
            finally
            {
                command.Dispose();
                if (conn.State == ConnectionState.Open)
                {
                    if (createdConnection)
                    {
                        conn.Close();
                    }
                }
            }

            // This is reached only after an exception. The table then counts as missing, and Save
            // takes the insert branch.
            return false;
        }

        /// <summary>
        /// Write the given bytes to the sqlite database file 
        /// </summary>
        /// <param name="bytes">The bytes to write</param>
        /// <returns>True when OK, otherwise false</returns>
        internal static bool WriteToSqliteDatabaseFile(byte[] bytes)
        {
            bool createdConnection = false;

            if (UserAppSettings.conn == null)
            {
                UserAppSettings.conn = new SQLiteConnection();
            }

            // Open if needed
            if (UserAppSettings.conn.State != ConnectionState.Open)
            {
                UserAppSettings.conn = new SQLiteConnection();
                UserAppSettings.conn.ConnectionString = "Data Source=" + UserAppSettings.sqliteDatabasePath + ";" +
                                                        "Version=3;";
                UserAppSettings.conn.Open();
                createdConnection = true;
            }

            SQLiteCommand command = new SQLiteCommand();
            command.Connection = UserAppSettings.conn;

            try
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS [UserAppSettings] (UserAppSettings_Blob BLOB)";
                command.ExecuteNonQuery();
                command.Parameters.Add("@param1", DbType.Binary).Value = bytes;
                command.CommandText = "INSERT INTO [UserAppSettings] (UserAppSettings_Blob) VALUES (@param1)";
                
                int result = command.ExecuteNonQuery();
                if (result > 0)
                {
                    LogManager.GetInstance().SaveTraceLog("UserAppSettings SQLite insert successful");
                    return true;
                }

                LogManager.GetInstance().SaveTraceLog("UserAppSettings SQLite insert failed");
            }
            catch (Exception e)
            {
                LogManager.GetInstance().SaveLogException(e);
            }
            finally
            {
                command.Dispose();
                if (UserAppSettings.conn.State == ConnectionState.Open)
                {
                    if (createdConnection)
                    {
                        UserAppSettings.conn.Close();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Update the user app settings sqlite table 
        /// with new object
        /// </summary>
        /// <param name="bytes">The byte buffer of the new UserAppSettings object to be saved</param>
        /// <returns>True when a row was updated, otherwise false</returns>
        internal static bool UpdateSqliteDatabaseFile(byte[] bytes)
        {
            bool createdConnection = false;

            if (UserAppSettings.conn == null)
            {
                UserAppSettings.conn = new SQLiteConnection();
            }

            // Open if needed
            if (UserAppSettings.conn.State != ConnectionState.Open)
            {
                UserAppSettings.conn = new SQLiteConnection();
                UserAppSettings.conn.ConnectionString = "Data Source=" + UserAppSettings.sqliteDatabasePath + ";" +
                                                        "Version=3;";
                UserAppSettings.conn.Open();
                createdConnection = true;
            }

            SQLiteCommand command = new SQLiteCommand();
            command.Connection = UserAppSettings.conn;

            try
            {
                command.Parameters.Add("@param1", DbType.Binary).Value = bytes;
                // There is no WHERE clause, so the blob of every row is replaced. This keeps all
                // rows equal for the last-row-wins read.
                command.CommandText = "UPDATE UserAppSettings SET UserAppSettings_Blob = @param1";
                return command.ExecuteNonQuery() > 0;
            }
            catch (Exception e)
            {
                LogManager.GetInstance().SaveLogException(e);
            }
            finally
            {
                command.Dispose();
                if (UserAppSettings.conn.State == ConnectionState.Open)
                {
                    if (createdConnection)
                    {
                        UserAppSettings.conn.Close();
                    }
                }
            }

            // This is reached only after an error, which is logged.
            return false;
        }
    }
}
