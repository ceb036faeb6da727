/*
 * A list of the files directly inside one folder, filled once by the constructor; subfolders are
 * not searched, and a missing folder leaves the list empty.
 */
using System.Collections.Generic;
using System.IO;

namespace Linker.Classes
{
    public sealed class FileList : List<FileInfo>
    {
        public FileList(string dir)
        {
            PopulateFiles(dir);
        }

        void PopulateFiles(string dir)
        {
            DirectoryInfo directory = new DirectoryInfo(dir + @"\");

            if (directory.Exists)
            {
                foreach (FileInfo f in directory.GetFiles())
                    Add(f);
            }
        }
    }
}
