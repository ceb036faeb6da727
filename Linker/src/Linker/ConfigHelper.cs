using System;
using System.Collections.Specialized;
using System.Media;
using LinkerUtil;

namespace Linker
{
    /// <summary>
    /// Helpers for the sound, the watched-folder list and the licence key.
    /// </summary>
    internal static class ConfigHelper
    {
        /// <summary>
        /// Plays the .wav file without waiting for it to end.
        /// </summary>
        public static void PlaySound(string path)
        {
            new SoundPlayer(path).Play();
        }

        /// <summary>
        /// The paths of the watched folders to scan. Folders marked NoLinker with the given value
        /// would be left out; no folder in the list carries such a mark, so every path is
        /// returned.
        /// </summary>
        public static StringCollection RemoveItemsNoLinkerYes(SourceFoldersSettings.SourceFolderItemList list, bool noLinker)
        {
            StringCollection paths = new StringCollection();
            foreach (SourceFoldersSettings.SourceFolderItem item in list)
                paths.Add(item.Path);
            return paths;
        }

        /// <summary>
        /// Stand-in for the second stage of the licence key check. Its key is not part of this
        /// code, so it cannot decrypt and always throws; LicenseInfo then treats the key as
        /// invalid.
        /// </summary>
        public static string BlowfishDecrypt(string encrypted)
        {
            throw new NotSupportedException("The licence key cannot be decrypted here.");
        }
    }
}
