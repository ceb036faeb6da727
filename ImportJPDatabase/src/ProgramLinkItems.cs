/*
 * Holds a ShortcutList that XmlSerializer writes as a ShortcutList element with one Shortcut
 * element per entry; the constructor starts it empty, so a new object serializes an empty list.
 */
using System.Xml.Serialization;

namespace ImportJPDatabase
{
    /// <summary>
    /// Program link shortcuts, copied from the Linker's ProgramLinkItems.
    /// </summary>
    public class ProgramLinkItems
    {
        private ShortcutList shortcuts;

        [XmlArray("ShortcutList")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        public ShortcutList Shortcuts
        {
            get { return shortcuts; }
            set { shortcuts = value; }
        }

        public ProgramLinkItems()
        {
            shortcuts = new ShortcutList();
        }
    }
}
