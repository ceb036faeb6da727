/*
 * Folder status operations numbered one to three; zero has no name.
 */
namespace Linker.Classes
{
    public enum FolderStatusAction : int
    {
        Save = 1,
        Compare = 2,
        Reset = 3,
    }
}
