namespace Linker.SmartQDatabase
{
    /// <summary>
    /// Numbers appear to be column positions for shortcut fields, so reordering them would shift
    /// columns.
    /// </summary>
    public enum FieldNames : int
    {
        Name = 0,
        FileName = 1,
        IsHighPriority = 2,
        ParentDirectoryName = 3,
        ExtendedFileType = 4,
        FormatedTargetFileLastWriteTime = 5,
        SmartQObject = 6,
        Notes = 7,
        CustomSortValue = 8,
        Tags = 9,
        // One column holding Shortcut.ID; rowid is the same column, so both names give the
        // same ToString() column name.
        Id = 10,
        rowid = Id,
    }
}
