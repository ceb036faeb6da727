/*
 * Supplies the fixed English texts and the images of the user interface, creating a new value on
 * each call. The two-letter methods each return their own name as text. Readable members return
 * constant messages, one of them holding a {0} format item; each image member returns a new empty
 * 16x16 Bitmap, and MainIcon builds a new transparent icon from an .ico image written into memory.
 */
using System.Drawing;
using System.IO;

namespace Linker
{
    /// <summary>
    /// Stand-in for the program's resources, which are not part of this code. Members with
    /// scrambled names (jw, ot, ...) hide their text and return their own name; readable members
    /// are short plain texts, and images and icons are blank placeholders.
    /// </summary>
    internal static class AppResources
    {
        #region Hidden texts

        public static string jw() { return "jw"; }
        public static string ot() { return "ot"; }
        public static string ni() { return "ni"; }
        public static string ld() { return "ld"; }
        public static string ph() { return "ph"; }
        public static string lb() { return "lb"; }
        public static string mr() { return "mr"; }
        public static string ok() { return "ok"; }
        public static string kd() { return "kd"; }
        public static string kq() { return "kq"; }
        public static string mf() { return "mf"; }
        public static string iu() { return "iu"; }
        public static string mc() { return "mc"; }

        #endregion

        #region Texts

        public static string GetNotLicensedForInboxMessage()
        {
            return "Your licence is not valid, so no new items are added to the Inbox.";
        }

        public static string MessageAddShortcut()
        {
            return "The shortcut has been added.";
        }

        public static string MoveItemsToQBox()
        {
            return "Items cannot be moved into the search results. Move them to a QBox folder.";
        }

        public static string PopupMenuAddShortcut()
        {
            return "Add shortcut";
        }

        public static string PopupMenuAddFile()
        {
            return "Add file";
        }

        public static string AppStarted
        {
            get { return "The settings have been saved and the folder monitor has been restarted."; }
        }

        public static string Attention
        {
            get { return "Attention"; }
        }

        public static string InformationCaption
        {
            get { return "Information"; }
        }

        /// <summary>
        /// Starts with a space because it follows a name: "Notepad" plus this text reads "Notepad
        /// will now be started."
        /// </summary>
        public static string LaunchMessage
        {
            get { return " will now be started."; }
        }

        public static string LaunchFileMissingMessage
        {
            get { return "The program to start was not found."; }
        }

        public static string NoAccessPermissionMessage
        {
            get { return "You have no permission to access this folder."; }
        }

        /// <summary>
        /// Ends in a colon, so a path is expected to follow it.
        /// </summary>
        public static string NppExe_Not_Found
        {
            get { return "Notepad++ was not found:"; }
        }

        public static string TargetPathForFileIsNull
        {
            get { return "The target of this shortcut does not exist anymore."; }
        }

        public static string TargetPathForFileIsNull_Drive
        {
            // {0} takes the drive through string.Format, such as "E:".
            get { return "The drive {0} of this shortcut's target is not available."; }
        }

        public static string TooManySubdirectoriesWarning
        {
            get { return "This folder has many subfolders. Do you want to watch all of them?"; }
        }

        public static string UsingFreeMessage
        {
            get { return "Please wait..."; }
        }

        public static string WatchedFoldersRemovedQuestion
        {
            get { return "Some watched folders have been removed. Do you want to save the settings?"; }
        }

        public static string __Files_that_do_not_exist_anymore
        {
            get { return "Files that do not exist anymore"; }
        }

        public static string dataGridView1_Page
        {
            get { return "Page"; }
        }

        #endregion

        #region Images and icons (blank placeholders)

        /// <summary>
        /// Each get builds a new Icon, so callers such as SystemTray.Animate each receive their own
        /// object.
        /// </summary>
        public static Icon MainIcon
        {
            get { return BlankIcon(); }
        }

        public static Bitmap BgWhite
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap _022_Open1
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap panel
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap search
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap search_clear
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap SQBox_Icon_16
        {
            get { return BlankBitmap(); }
        }

        public static Bitmap ToolStripBackground()
        {
            return BlankBitmap();
        }

        public static Bitmap arrow_12x121()
        {
            return BlankBitmap();
        }

        public static Bitmap UpDown()
        {
            return BlankBitmap();
        }

        private static Bitmap BlankBitmap()
        {
            // Bitmap(int, int) makes a 32-bit ARGB image whose pixels all start at zero, which is
            // fully transparent.
            return new Bitmap(16, 16);
        }

        /// <summary>
        /// A transparent 16x16 icon, written as an .ico file (one 32-bit image and its mask).
        /// </summary>
        private static Icon BlankIcon()
        {
            const int size = 16;
            // 40 bytes of BITMAPINFOHEADER, 16 * 16 * 4 = 1024 bytes of pixels and 16 * 4 = 64
            // bytes of mask, 1128 in all, as the directory entry records.
            int imageBytes = 40 + size * size * 4 + size * 4;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // ICONDIR and its one ICONDIRENTRY
            writer.Write((short)0);
            // Type 1 marks an icon rather than a cursor, and the count says one image follows.
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write((byte)size);
            writer.Write((byte)size);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(imageBytes);
            // Image data starts at 22, after the 6-byte ICONDIR and the one 16-byte entry.
            writer.Write(22);

            // BITMAPINFOHEADER; the height counts the image and the mask
            writer.Write(40);
            writer.Write(size);
            writer.Write(size * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            // The 40-byte header has 16 bytes written so far, and the 24 zero bytes fill its
            // remaining fields.
            writer.Write(new byte[24]);

            // transparent pixels, then a mask row of 4 bytes per line that hides every pixel
            writer.Write(new byte[size * size * 4]);
            // A 1-bit mask row of 16 pixels needs 2 bytes and is padded to 4, so the 16 rows take
            // 64 bytes.
            for (int i = 0; i < size * 4; i++)
                writer.Write((byte)0xFF);

            writer.Flush();
            // Rewound so Icon reads the stream from its first byte.
            stream.Position = 0;
            return new Icon(stream);
        }

        #endregion
    }
}
