/*
 * Which collection a grid shows; SBox changes how QBox moves detach shortcuts.
 */
namespace Linker.CustomControls
{
    public enum DataSourceType : int
    {
        Inbox = 0,
        QBox = 1,
        XBox = 2,
        SBox = 3,
        Untagged = 4,
        Folderless = 5,
        Tags = 6,
    }
}
