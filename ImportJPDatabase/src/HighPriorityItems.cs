using System.Xml.Serialization;

namespace ImportJPDatabase
{
    /// <summary>
    /// High priority history, copied from the Linker's HighPriorityItems. Saved elements are named
    /// "High" inside "HighPriorityItems", unlike the other lists.
    /// </summary>
    public class HighPriorityItems
    {
        private ShortcutList shortcuts;

        [XmlArray("HighPriorityItems")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "High")]
        public ShortcutList Shortcuts
        {
            get { return shortcuts; }
            set { shortcuts = value; }
        }

        public HighPriorityItems()
        {
            shortcuts = new ShortcutList();
        }
    }
}
