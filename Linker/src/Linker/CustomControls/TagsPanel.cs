using System.Windows.Forms;

namespace Linker.CustomControls
{
    /// <summary>
    /// The tag list beside the Inbox: the selected items of MyListView are the tags the user
    /// picked, which files dropped on the tagged list receive.
    /// </summary>
    public class TagsPanel
    {
        private ListView myListView;

        public ListView MyListView
        {
            get
            {
                return myListView;
            }
            set
            {
                myListView = value;
            }
        }
    }
}
