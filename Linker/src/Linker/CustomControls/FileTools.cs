using System;
using System.IO;

namespace Linker.CustomControls
{
    public static class FileTools
    {
        /// <summary>
        /// Counts the files and folders under path, at every depth, and stops once maxCount is
        /// reached, so a large tree is not walked to its end: with 2 the result tells only whether
        /// the folder holds anything. An unreadable path throws; an unreadable subfolder below it
        /// counts as empty.
        /// </summary>
        public static int GetFileSystemEntriesCountRecursive(string path, int maxCount)
        {
            int count = 0;

            foreach (string entry in Directory.GetFileSystemEntries(path))
            {
                count++;
                if (count >= maxCount)
                    return count;

                if (Directory.Exists(entry))
                {
                    try
                    {
                        count += GetFileSystemEntriesCountRecursive(entry, maxCount - count);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                    if (count >= maxCount)
                        return count;
                }
            }

            return count;
        }
    }
}
