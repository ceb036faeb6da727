/*
 * Application-wide constants and static settings. They cover Win32 window-message and
 * power-broadcast event codes, the application name, the per-user folder for URI shortcuts, and a
 * license flag shared by the whole process.
 */
namespace LinkerUtil
{
    using System;
    using System.Windows.Forms;

    public sealed class General
    {
        #region Constants

        public const Int32 WM_POWERBROADCAST = 0x0218;
        public const Int32 PBT_APMSUSPEND = 0x0004;
        public const Int32 PBT_APMSTANDBY = 0x0005;
        public const Int32 PBT_APMRESUMEAUTOMATIC = 0x0012;
        public const Int32 PBT_APMRESUMECRITICAL = 0x0006;
        public const Int32 PBT_APMRESUMESUSPEND = 0x0007;
        public const Int32 PBT_APMRESUMESTANDBY = 0x0008;
        public const Int32 WM_CLOSE = 0x0010;
        public const Int32 WM_QUERYENDSESSION = 0x0011;
        public const Int32 WM_ENDSESSION = 0x0016;
        public const Int32 WM_USER = 0x0400; //1024
        public const Int32 WM_CUSTOM_MSG = 0x0401;
        /// <summary>
        /// Built once from ApplicationName, giving "&lt;roaming
        /// ApplicationData&gt;\Linker\URIShortcuts".
        /// </summary>
        public static string UriShortcutsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ApplicationName + @"\URIShortcuts";
        private static bool isLicenseValid = false;

        #endregion

        #region Properties

        public static string ApplicationName
        {
            get { return "Linker"; }
        }

        /// <summary>
        /// Starts false and changes only through this setter.
        /// </summary>
        public static bool IsLicenseValid
        {
            get { return isLicenseValid; }
            set { isLicenseValid = value; }
        }

        #endregion
    }
}
