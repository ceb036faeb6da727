using System.IO;
using System.Xml.Serialization;

namespace ImportJPDatabase
{
    /// <summary>
    /// Inbox shortcut list, copied from the Linker's Inbox without its grid view and tray handlers.
    /// </summary>
    public class Inbox
    {
        private ShortcutList shortcuts;

        /// <summary>
        /// Folder of temporary shortcuts; AddWhenNotInXBox refuses files below it.
        /// </summary>
        public static string TemporaryPath
        {
            get { return Path.GetTempPath(); }
        }

        [XmlArray("ShortcutList")]
        [XmlArrayItem(typeof(Shortcut), ElementName = "Shortcut")]
        public ShortcutList Shortcuts
        {
            get { return shortcuts; }
            set { shortcuts = value; }
        }

        public Inbox()
        {
            shortcuts = new ShortcutList();
        }
    }
}
