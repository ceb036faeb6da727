namespace Linker.SmartQDatabase
{
    /// <summary>
    /// Values used by the boxes of the database.
    /// </summary>
    public static class Globals
    {
        // Registry key under HKEY_CURRENT_USER that takes the application name, as in
        // CustomMessageBox.
        public const string SoftwareRegistryPath = @"Software\";

        // Name of the QBox root folder, the element name of the tree in the XML database.
        public const string RootFolderName = "SmartQLinks";
    }
}
