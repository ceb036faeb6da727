namespace Linker.SmartQDatabase
{
    /// <summary>
    /// Column positions in ShortcutList's table that Shortcut.PopulateDataRow writes; each number
    /// is that of the FieldNames column it fills.
    /// </summary>
    public enum eFields : int
    {
        SC_NAME = 0,
        SC_FILE_NAME = 1,
        SC_IS_HIGH_PRIORITY = 2,
        SC_PARENT_DIRECTORY = 3,
        SC_FILE_TYPE = 4,
        SC_LAST_MODIFIED = 5,
        SC_ROW = 6,
        SC_NOTE = 7,
        // CustomSortValue: folder or file, so folders can be sorted apart from files.
        SC_SHORTCUT_TYPE = 8,
        SC_TAGS = 9,
        SC_ID = 10,
    }
}
