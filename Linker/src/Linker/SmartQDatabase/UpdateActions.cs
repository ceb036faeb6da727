/*
 * Tells the storage update routines which change to save; the Move values also go along when
 * ShortcutList.Add moves a shortcut between boxes.
 */
namespace Linker.SmartQDatabase
{
    public enum UpdateActions : int
    {
        /// <summary>
        /// Zero, so an unset value means no action.
        /// </summary>
        None = 0,
        QFChangeExpanded = 1,
        QfChangeFolderPath = 2,
        QfChangeHighPriority = 3,
        RenameQFolder = 4,
        RenameShortcut = 5,
        ScIsHighPriority = 6,
        ScIsNetworkTarget = 7,
        ScAddNote = 8,
        ScUpdateTags = 9,
        ScAddUrl = 10,
        ScUpdateTargetPath = 11,
        AddNoteToQFolder = 12,
        MoveFromInboxToQbox = 13,
        MoveFromQBoxToQBox = 14,
        MoveFromInboxToXBox = 15,
        MoveFromQBoxToXBox = 16,
        CheckAllQBoxFoldersRecursive = 17,
        CheckInboxForInvalidLinks = 18,
    }
}
