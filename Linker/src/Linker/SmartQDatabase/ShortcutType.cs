/*
 * The box a shortcut belongs to; Inbox shortcuts use their own undo list.
 */
namespace Linker.SmartQDatabase
{
    public enum ShortcutType : int
    {
        Unknown = 0,
        Inbox = 1,
        Qbox = 2,
        HighPriority = 3,
        ProgramLinks = 4,
        Xbox = 5,
        QFolder = 6,
        Tag = 7,
    }
}
