/*
 * Static helpers for the file system, Windows shortcuts, the registry's file-type classes and
 * shell actions. Path checks and folder and file moves call System.IO directly. Shortcut work goes
 * through the Windows Script Host COM object, whose CreateShortcut both builds new .lnk files and
 * opens existing ones so their target can be read. GetExtendedFileType and IsPrintable each follow
 * a file extension through HKEY_CLASSES_ROOT to its class key, and CreateShortcut uses
 * GetExtendedFileType to decide whether its target is itself a shortcut to resolve. CreateShortcut
 * logs its failures through LogManager; other methods return false or empty, or let exceptions
 * reach the caller.
 */
using System.Runtime.InteropServices;

namespace LinkerUtil
{
    using System;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Provides a set of file I/O helper methods.
    /// </summary>
    public sealed class FileManager
    {
        /// <summary>
        /// Determines whether the specified path refers to a directory.
        /// </summary>
        /// <param name="fullPath">The fully qualified location of the file or directory, such as "C:\MyFile.txt".</param>
        /// <returns>true if the caller has the required permissions and isDir is an existing directory; otherwise, false.</returns>
        public static bool IsDirectory(string fullPath)
        {
            // The attributes of a path that does not exist come back as -1, which has every bit
            // set, so a missing path is ruled out by Exists first.
            DirectoryInfo info = new DirectoryInfo(fullPath);
            if (info.Exists && (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if an object refers to a file and if it exists.
        /// </summary>
        /// <param name="fullPath">The fully qualified location of the file, such as "C:\MyFile.txt".</param>
        public static bool IsFile(string fullPath)
        {
            if (String.IsNullOrEmpty(fullPath)) return true;
            try
            {
                FileInfo fileInfo = new FileInfo(fullPath);
                // Temporary or hidden files are rejected before the name is examined. A path that
                // does not exist reports attributes of -1, with every bit set, so it is rejected
                // here too.
                if ((fileInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary) return false;

                if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) return false;


                string name = string.Empty;
                string firstChar = string.Empty;
                // An accepted name must not start with '$' and must have a dot-extension other
                // than .tmp or .lnk, compared lower-cased. "Report.DOCX" gives ".docx" and passes.
                // "file." has a dot, so name is ".", but Extension is empty, so the last check
                // rejects it.
                if (!String.IsNullOrEmpty(fileInfo.Name))
                {
                    firstChar = fileInfo.Name.Substring(0, 1);
                    if (fileInfo.Name.LastIndexOf('.') > -1)
                        name = fileInfo.Name.Substring(fileInfo.Name.LastIndexOf('.')).ToLower();
                }
                return firstChar != "$" && name != string.Empty && name != ".tmp"
                    && fileInfo.Extension != string.Empty && name != ".lnk";
            }
            catch
            {
                // Invalid paths and access errors raised through FileInfo count as not a file.
                return false;
            }
        }

        #region Create Shortcut / Get Shortcut Target Path

        /// <summary>
        /// Create shortcut
        /// </summary>
        /// <param name="sourcePath">URL or win32 shortcut path</param>
        /// <param name="targetPath">URL or win32 path</param>
        /// <returns></returns>
        public static bool CreateShortcut(string sourcePath, string targetPath)
        {
            IWshRuntimeLibrary.IWshShortcut shortcut;

            try
            {
                // The shortcut file path gets ".lnk" appended unless it already contains it
                // somewhere, compared lower-case. "Report" becomes "Report.lnk", while
                // "Report.LNK" and "a.lnk.old" are kept as they are.
                if (sourcePath.ToLower().IndexOf(".lnk") == -1)
                {
                    sourcePath = sourcePath + ".lnk";
                }

                // An existing shortcut file is never overwritten; the user is told through a
                // message box and false is returned.
                if (File.Exists(sourcePath))
                {
                    System.Windows.Forms.MessageBox.Show(ResourceStrings.GetAbortText(),
                        General.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return false;
                }
                else
                {
                    // When the target's registry type description matches the decoded value, the
                    // target is opened as a shortcut and replaced by its own TargetPath, so the
                    // new shortcut points one level further.
                    if (FileManager.GetExtendedFileType(targetPath).ToLower().Equals(ResourceDecoder.DecodeString(940479121)))
                    {
                        shortcut = FileManager.GetShortcut(targetPath);
                        targetPath = shortcut.TargetPath;
                    }

                    // CreateShortcut only builds the shortcut object in memory; nothing reaches
                    // the disk until Save.
                    IWshRuntimeLibrary.WshShellClass WshShell = new IWshRuntimeLibrary.WshShellClass();
                    shortcut = (IWshRuntimeLibrary.IWshShortcut)WshShell.CreateShortcut(sourcePath);
                    shortcut.TargetPath = targetPath;
                    shortcut.Save();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including COM errors or a null sourcePath failing at ToLower, is
                // logged and reported as false.
                LogManager.GetInstance().SaveLogException(ex);
            }
            return false;
        }

        /// <summary>
        /// Get shortcut properties
        /// </summary>
        /// <param name="shortcutPath">URL shortcut path</param>
        /// <returns></returns>
        public static IWshRuntimeLibrary.IWshURLShortcut GetURLShorcut(string shortcutPath)
        {
            // The cast succeeds only when WSH hands back a URL shortcut object, which it does for
            // paths ending in .url; otherwise an InvalidCastException reaches the caller. The
            // object is only read and never saved, so an existing file is left unchanged.
            IWshRuntimeLibrary.WshShellClass WshShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshURLShortcut shortcut = (IWshRuntimeLibrary.IWshURLShortcut)WshShell.CreateShortcut(shortcutPath);
            return shortcut;
        }

        /// <summary>
        /// Get URL shortcut target path
        /// </summary>
        /// <param name="shortcutPath">URL shortcut path</param>
        /// <returns></returns>
        public static string GetURLShortcutTargetPath(string shortcutPath)
        {
            IWshRuntimeLibrary.IWshURLShortcut shortcut = FileManager.GetURLShorcut(shortcutPath);
            return shortcut.TargetPath;
        }

        /// <summary>
        /// Get shortcut properties
        /// </summary>
        /// <param name="shortcutPath">Windows Shortcut path</param>
        /// <returns></returns>
        public static IWshRuntimeLibrary.IWshShortcut GetShortcut(string shortcutPath)
        {
            // For an existing .lnk path the returned object carries that file's stored properties;
            // nothing is saved, so the file is not modified.
            IWshRuntimeLibrary.WshShellClass WshShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)WshShell.CreateShortcut(shortcutPath);
            return shortcut;
        }

        /// <summary>
        /// Get shortcut target path
        /// </summary>
        /// <param name="shortcutPath">Windows shortcut path</param>
        /// <returns></returns>
        public static string GetShortcutTargetPath(string shortcutPath)
        {
            // An empty TargetPath comes back when the path names no existing shortcut, since the
            // shortcut object is then new and blank.
            IWshRuntimeLibrary.IWshShortcut shortcut = FileManager.GetShortcut(shortcutPath);
            return shortcut.TargetPath;
        }

        #endregion

        #region Folders

        /// <summary>
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static void NewFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// The true flag deletes all contents as well; a missing folder is silently ignored.
        /// </summary>
        public static void DeleteFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
                Directory.Delete(folderPath,true);
        }

        /// <summary>
        /// Deletes a directory and all references inside, including subdirectories and files
        /// </summary>
        /// <param name="folderPath"></param>
        public static void DeleteDirectoryComplete(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                // Files in every subfolder go first because Directory.Delete without the recursive
                // flag fails on a non-empty directory.
                string[] files = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                string[] dirs = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
                // Walking the list backwards deletes later-listed folders first; with each parent
                // listed ahead of its subfolders, every folder is empty when its turn comes.
                for (int i = dirs.Length - 1; i >= 0; i--)
                {
                    Directory.Delete(dirs[i]);
                }
                Directory.Delete(folderPath);
            }
        }

        /// <summary>
        /// An existing destination makes this a silent no-op. Otherwise Directory.Move throws if
        /// the source is missing or lies on another volume.
        /// </summary>
        public static void MoveFolder(string sourceFolderPath, string destFolderPath)
        {
            if (!Directory.Exists(destFolderPath))
                Directory.Move(sourceFolderPath, destFolderPath);
        }

        public static bool RenameFolder(string oldFolderPath, string newFolderPath)
        {
            // String.Equals is ordinal and case-sensitive, so a rename from "Docs" to "docs" goes
            // ahead.
            if (oldFolderPath.Equals(newFolderPath))
                return false;

            // Moving through "<old>.temp" means neither Move call has equal source and
            // destination. For example, "C:\A\Docs" goes to "C:\A\Docs.temp" and then to
            // "C:\A\docs".
            string tempPath = oldFolderPath + ".temp";
            try
            {
                Directory.Move(oldFolderPath, tempPath);
                Directory.Move(tempPath, newFolderPath);
                return true;
            }
            catch
            {
                // If the second move failed, the folder still sits at the temporary name and is
                // moved back. An exception from this restore is not caught and reaches the caller.
                if (Directory.Exists(tempPath))
                    Directory.Move(tempPath, oldFolderPath);
                return false;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// An existing destination makes this a silent no-op rather than an overwrite.
        /// </summary>
        public static void MoveFile(string sourceFilePath, string destFilePath)
        {
            if (!File.Exists(destFilePath))
                File.Move(sourceFilePath, destFilePath);
        }

        /// <summary>
        /// Rename an existing file
        /// </summary>
        /// <param name="oldFilePath">Old file path</param>
        /// <param name="newFilePath">New file path</param>
        public static bool RenameFile(string oldFilePath, string newFilePath)
        {
            if (oldFilePath.Equals(newFilePath))
                return false;

            // Same two-step move and rollback as RenameFolder, with "<old>.temp" as the
            // intermediate file.
            string tempPath = oldFilePath + ".temp";
            try
            {
                File.Move(oldFilePath, tempPath);
                File.Move(tempPath, newFilePath);
                return true;
            }
            catch
            {
                // The file is moved back only if the first move succeeded and the second did not.
                if (File.Exists(tempPath))
                    File.Move(tempPath, oldFilePath);
                return false;
            }
        }

        public static void CopyFile(string sourceFilePath, string destFilePath)
        {
            // The third argument replaces an existing destination file.
            File.Copy(sourceFilePath, destFilePath, true);
        }

        #endregion

        /// <summary>
        /// Get the extenal file type (e.g. .DOC -> MS Word Document)
        /// </summary>
        /// <param name="filePath">Path from file</param>
        /// <returns>External file type description</returns>
        public static string GetExtendedFileType(string filePath)
        {
            string externalFileType;

            // This start value is returned when the extension has no key under HKEY_CLASSES_ROOT.
            string strFileType = ResourceDecoder.DecodeString(940479222);

            try
            {
                externalFileType = Path.GetExtension(filePath);

                // Path.GetExtension gives "" when there is no extension and "." for a trailing
                // dot, so only a real extension such as ".doc" (length 4) reaches the registry.
                if (externalFileType.Length > 1)
                {

                    RegistryKey baseKey;
                    RegistryKey openMethod;
                    RegistryKey shellOpenMethod;

                    baseKey = Registry.ClassesRoot;
                    // The extension key's default value names the file class, e.g. ".txt" gives
                    // "txtfile", and the class key's own default value is the description
                    // returned.
                    openMethod = baseKey.OpenSubKey(externalFileType);
                    if (openMethod != null)
                    {
                        if (openMethod.GetValue(string.Empty) != null)
                        {
                            string classValue = openMethod.GetValue(string.Empty).ToString();
                            shellOpenMethod = baseKey.OpenSubKey(classValue);
                            if (shellOpenMethod != null)
                            {
                                object registryValue = shellOpenMethod.GetValue(string.Empty);
                                strFileType = registryValue == null
                                    ? string.Empty : registryValue.ToString();
                                shellOpenMethod.Close();
                            }
                        }
                        else
                            strFileType = string.Empty;
                        // The class key is closed inside its own branch, and the extension key is
                        // closed after the description lookup.
                        openMethod.Close();
                    }

                    // Reached when the class or its description was missing or empty. The fallback
                    // is the upper-cased extension without its dot plus a decoded suffix, so
                    // ".doc" gives "DOC" followed by that suffix.
                    if (strFileType == string.Empty)
                        strFileType = externalFileType.Substring(1).
                            ToUpper() + ResourceDecoder.DecodeString(940479192);
                }
            }
            catch
            {
                // Any exception yields an empty string. This includes registry access errors, and
                // the NullReferenceException on Length when a null path makes GetExtension return
                // null.
                strFileType = string.Empty;
            }
            return strFileType;
        }

        public static bool IsNetworkFolder(string rootPath)
        {
            // DriveInfo takes a drive letter or a root such as "C:\"; the result is true both for
            // mapped network drives and for removable drives.
            DriveInfo info = new DriveInfo(rootPath);

            return info.DriveType == DriveType.Network || info.DriveType == DriveType.Removable;
        }

        #region Print

        /// <summary>
        /// Determines if the specified file type can be printed. 
        /// </summary>
        /// <param name="fileName">File name (extension included)</param>
        /// <returns>true if the file can be printed</returns>
        public static bool IsPrintable(string fileName)
        {
            bool result = false;

            // Without an extension the result stays false.
            string extension = Path.GetExtension(fileName);
            if (extension != string.Empty)
            {
                RegistryKey keyClass = Registry.ClassesRoot;
                RegistryKey key = keyClass.OpenSubKey(extension);
                // The extension key's default value is the ProgID, e.g. ".txt" gives "txtfile";
                // with no default value the file is treated as not printable.
                if (key != null && key.GetValue(string.Empty) != null)
                {
                    string keyName = key.GetValue(string.Empty).ToString();
                    // If the ProgID has a ShellNew subkey with a default value, that value replaces
                    // the class name whose verbs are searched.
                    RegistryKey keyShell = keyClass.OpenSubKey(keyName + @"\ShellNew");
                    if (keyShell != null && keyShell.GetValue(string.Empty) != null)
                    {
                        keyName = keyShell.GetValue(string.Empty).ToString();
                    }
                    if (keyShell != null)
                        keyShell.Close();
                    // Verbs are the subkey names under "<ProgID>\Shell". A "print" or "printto"
                    // verb in any letter case makes the file printable. For example,
                    // "txtfile\Shell" with a "print" subkey gives true.
                    RegistryKey keyVerbs = keyClass.OpenSubKey(keyName + @"\Shell");
                    if (keyVerbs != null)
                    {
                        string[] verbNames = keyVerbs.GetSubKeyNames();
                        keyVerbs.Close();
                        foreach (string verbName in verbNames)
                        {
                            if (verbName.ToLower() == "printto" || verbName.ToLower() == "print")
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                // The extension key is closed here whether or not a ProgID was found.
                if (key != null)
                    key.Close();
            }
            return result;
        }

        public static bool PrintDocument(string fileName)
        {
            bool result = false;

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            // With UseShellExecute the file is opened through its registered Print verb, so the
            // associated application does the printing.
            process.StartInfo.FileName = fileName;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            process.StartInfo.Verb = "Print";
            // Start returns false when the shell started no new process, such as when an already
            // running application takes the request.
            if (process.Start())
            {
                result = true;
            }
            // Dispose only releases this Process object; the printing application keeps running.
            process.Dispose();
            return result;
        }

        #endregion

        #region Show Windows Native properties

        /// <summary>
        /// CharSet.Auto picks the same character set as the struct's string fields, so the strings
        /// are marshalled in the form this entry point expects.
        /// </summary>
        [DllImport("shell32", EntryPoint = "ShellExecuteEx", CharSet = CharSet.Auto)]
        private static extern int ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);

        public static void ShowFilePropertiesDialog(string fileName)
        {
            ShellExecuteInfo sei = new ShellExecuteInfo();
            // The API reads Size to recognise the structure, so it must be set before the call.
            sei.Size = Marshal.SizeOf(sei);
            sei.Verb = "properties";
            sei.File = fileName;
            sei.Mask = 0x0000000C;
            // The return value is ignored, so a missing file or a dialog that fails to open goes
            // unreported.
            ShellExecuteEx(ref sei);
        }

        /// <summary>
        /// Fields follow the native structure's order; reordering or removing any of them shifts
        /// every later field and breaks the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct ShellExecuteInfo
        {
            public int Size;
            public uint Mask;
            public IntPtr Owner;
            public string Verb;
            public string File;
            public string Parameters;
            public string Directory;
            public int Show;
            public IntPtr InstApp;
            public int IdList;
            public string ClassName;
            public IntPtr ClassKey;
            public int HotKey;
            public IntPtr Icon;
            public IntPtr Process;
        }
        #endregion
    }
}
