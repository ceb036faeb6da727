using System.Windows.Forms;

namespace Linker.CustomControls
{
    /// <summary>
    /// Node of a folder in DirectoryTreeView. Name holds the folder path; IsLoaded is set once its
    /// subfolders have been read from disk, so later expands reuse the nodes already built.
    /// </summary>
    public class DirectoryTreeNode : TreeNode
    {
        private bool isLoaded;

        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
            set
            {
                isLoaded = value;
            }
        }
    }
}
