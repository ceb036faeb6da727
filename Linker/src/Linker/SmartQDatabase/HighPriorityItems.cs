/*
 * Holds a shortcut list that serializes as a "HighPriorityItems" array of "High" elements, not the
 * "ShortcutList" and "Shortcut" names the other lists here use.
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
    public class HighPriorityItems
    {
        ShortcutList _shortcuts;
        /// <summary>
        /// Starts with an empty list, so Shortcuts is not null until a caller or the deserializer
        /// sets it.
        /// </summary>
        public HighPriorityItems()
        {
            _shortcuts = new ShortcutList();
        }
        [XmlArrayItem(typeof(Shortcut), ElementName = "High"), XmlArray("HighPriorityItems")]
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
