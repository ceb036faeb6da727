namespace Linker.SmartQDatabase
{
    /// <summary>
    /// Names shared by the SQLite storage code. The box names are those of ShortcutType, which is
    /// what the Type column holds.
    /// </summary>
    public static class Constants
    {
        // Spliced into SQL text, so each carries its own ';'.
        public const string BEGIN_TRANSACTION = "BEGIN TRANSACTION;";
        public const string END_TRANSACTION = "END TRANSACTION;";

        // Path of the QBox root folder; a folder path is its parent's path, the separator and
        // its name.
        public const string ROOT_FOLDER = Globals.RootFolderName;
        public const string FOLDER_SEPERATOR = "/";

        public const string INBOX = "Inbox";
        public const string QBOX = "Qbox";
        public const string XBOX = "Xbox";
        public const string QFOLDER = "QFolder";
        public const string PROGRAM_LINKS = "ProgramLinks";
        public const string HIGH_PRIORITY = "HighPriority";

        public static readonly string APP_TITLE = LinkerUtil.General.ApplicationName;
        // File name of the old XML database (SmartQDatabase.DatabaseXmlPath).
        public const string XML_CONFIG_FILE = "SmartQDatabase.xml";
    }
}
