/*
 * A list of DirectoryInfo entries; its private PopulateSubDirectories adds the folders one level
 * below the given path and adds nothing when that path does not exist.
 */
using System.Collections.Generic;
using System.IO;

namespace Linker.Classes
{
    public sealed class DirectoryList : List<DirectoryInfo>
    {
        void PopulateSubDirectories(string subDir)
        {
            DirectoryInfo dir = new DirectoryInfo(subDir + @"\");

            if (dir.Exists)
            {
                DirectoryInfo[] subDirs = dir.GetDirectories();

                foreach (DirectoryInfo d in subDirs)
                {
                    if (d.Exists)
                        Add(d);
                }
            }
        }

    }
}
