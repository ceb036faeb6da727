/*
 * Holds a shortcut list, starting empty, that is written to XML as a "ShortcutList" array of
 * "Shortcut" elements, the same names that DoNotWatchItems and Inbox use.
 */
namespace Linker.SmartQDatabase
{
    using System.Data.SQLite;
    using System.Resources;
    using System.Windows.Forms;
    using Linker;
    using Linker.CustomControls;
    using LinkerUtil;
    using System.Xml.Serialization;
    public class ProgramLinkItems
    {
        ShortcutList _shortcuts;
        public ProgramLinkItems()
        {
            _shortcuts = new ShortcutList();
        }
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut"), XmlArray("ShortcutList")]
        public ShortcutList Shortcuts
        {
            get
            {
                return _shortcuts;
            }
            set
            {
                _shortcuts = value;
            }
        }
    }
}
