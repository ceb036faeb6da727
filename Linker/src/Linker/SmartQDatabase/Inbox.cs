/*
 * Holds the inbox shortcuts, serialized as "ShortcutList", and the grid view that shows them,
 * which is left out of the XML. Both handlers pass the current shortcut count to the system tray
 * animation. When a shortcut is added, the handler also sets a per-user "Backup" registry flag
 * under the Inbox key the first time. At that same moment it clears the inbox grid's background
 * image.
 */
namespace Linker.SmartQDatabase
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Resources;
    using System.Windows.Forms;
    using Linker;
    using Linker.Classes;
    using Linker.CustomControls;
    using Microsoft.Win32;
    using LinkerUtil;
    using System.Xml.Serialization;
    public class Inbox
    {
        ShortcutList _shortcuts;
        InboxGridView _myGridView;
        public Inbox()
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
        [XmlIgnore]
        public InboxGridView MyGridView
        {
            get
            {
                return _myGridView;
            }
            set
            {
                _myGridView = value;
            }
        }
        /// <summary>
        /// Once the flag is true, later adds skip clearing the background, so it happens once per
        /// user. The image is cleared on the grid reached through
        /// SmartQDatabase.GetInstance().InboxItems. Any exception from the registry or that lookup
        /// is swallowed, and the tray animation that already ran is kept.
        /// </summary>
        public void InboxShortcuts_OnShortcutItemAdded(Shortcut item)
        {
            SystemTray.Instance.Animate(Shortcuts.Count);
            try
            {
                RegistryKey key =
                    Registry.CurrentUser.CreateSubKey(Globals.SoftwareRegistryPath + LinkerUtil.General.ApplicationName + "/Inbox");
                if (!Convert.ToBoolean(key.GetValue("Backup", false)))
                {
                    key.SetValue("Backup", true);
                    SmartQDatabase.GetInstance().InboxItems.MyGridView.BackgroundImage = null;
                }
                key.Close();
            }
            catch { }
        }
        /// <summary>
        /// Only updates the tray animation with the new count; the registry flag is not reset here.
        /// </summary>
        public void InboxShortcuts_OnShortcutItemRemoved(Shortcut item)
        {
            SystemTray.Instance.Animate(Shortcuts.Count);
        }
    }
}
