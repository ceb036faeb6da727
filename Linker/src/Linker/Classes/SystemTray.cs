/*
 * Wraps one NotifyIcon, shown at once with the main icon, the given context menu and the
 * application name, and keeps the most recently built instance in a static field returned by
 * Instance. Animate replaces the icon with a copy carrying the Inbox count in a red box in its
 * bottom-right corner, and puts the count into the tooltip.
 */
namespace Linker.Classes
{
    #region Using

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using LinkerUtil;

    #endregion Using

    /// <summary>
    /// The icon in the notification area. It shows the number of Inbox entries on the program
    /// icon. The tray bar creates the one instance before the database is loaded.
    /// </summary>
    public sealed class SystemTray
    {
        #region Private Members

        private static SystemTray m_Instance;

        private NotifyIcon m_NotifyIcon;

        #endregion Private Members

        #region Constructor

        public SystemTray(IContainer container, ContextMenuStrip contextMenu)
        {
            m_NotifyIcon = new NotifyIcon(container);
            m_NotifyIcon.ContextMenuStrip = contextMenu;
            m_NotifyIcon.Icon = AppResources.MainIcon;
            m_NotifyIcon.Text = General.ApplicationName;
            m_NotifyIcon.Visible = true;

            // Each construction replaces the static instance, so Instance returns the last one
            // built.
            m_Instance = this;
        }

        #endregion Constructor

        #region Public Properties

        public static SystemTray Instance
        {
            get { return m_Instance; }
        }

        public NotifyIcon NotifyIcon
        {
            get { return m_NotifyIcon; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Draws the count of Inbox entries onto the program icon; 0 shows the plain icon.
        /// </summary>
        public void Animate(int count)
        {
            if (count <= 0)
            {
                m_NotifyIcon.Icon = AppResources.MainIcon;
            }
            else
            {
                using (Bitmap bmp = new Bitmap(16, 16))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawIcon(AppResources.MainIcon, new Rectangle(0, 0, 16, 16));

                        // Capped at two digits so it fits 16 pixels: a count of 150 draws "99",
                        // while the tooltip below still shows 150.
                        string text = count > 99 ? "99" : count.ToString();

                        using (Font font = new Font("Arial", 7f, FontStyle.Bold, GraphicsUnit.Pixel))
                        {
                            SizeF size = g.MeasureString(text, font);
                            // Subtracting the measured text size from 16 anchors the red box to
                            // the bottom-right corner.
                            RectangleF rect = new RectangleF(16 - size.Width, 16 - size.Height, size.Width, size.Height);

                            g.FillRectangle(Brushes.Red, rect);
                            g.DrawString(text, font, Brushes.White, rect.Location);
                        }
                    }

                    // The icon is taken from the bitmap's handle before the using block disposes
                    // the bitmap.
                    m_NotifyIcon.Icon = Icon.FromHandle(bmp.GetHicon());
                }
            }

            // Set for every count, so 0 shows "Inbox: 0" alongside the plain icon.
            m_NotifyIcon.Text = General.ApplicationName + " - Inbox: " + count;
        }

        #endregion Public Methods
    }
}
