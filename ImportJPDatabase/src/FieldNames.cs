namespace ImportJPDatabase
{
    /// <summary>
    /// Column positions of the shortcut table, copied from the Linker's FieldNames (there: Notes).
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
        Note = 7,
    }
}
