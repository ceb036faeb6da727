// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which has no Mono or
// NuGet build: only the members LinkerUtil.FileManager calls. A shortcut is kept as a small text
// file: a .url file is "[InternetShortcut]" then "URL=<target>", any other shortcut
// "[Shortcut]" then "TargetPath=<target>".
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public interface IWshURLShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new ShortcutFile(pathLink);
        }
    }

    internal class ShortcutFile : IWshShortcut, IWshURLShortcut
    {
        private readonly string path;
        private readonly bool isUrl;

        public ShortcutFile(string path)
        {
            this.path = path;
            this.isUrl = path.EndsWith(".url", StringComparison.OrdinalIgnoreCase);
            TargetPath = string.Empty;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith(Key + "=", StringComparison.OrdinalIgnoreCase))
                        TargetPath = line.Substring(Key.Length + 1);
                }
            }
        }

        private string Key
        {
            get { return isUrl ? "URL" : "TargetPath"; }
        }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllText(path, (isUrl ? "[InternetShortcut]" : "[Shortcut]") + "\r\n" + Key + "=" + TargetPath + "\r\n");
        }
    }
}
