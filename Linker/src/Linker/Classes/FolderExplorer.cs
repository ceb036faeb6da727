/*
 * Builds a lazily loaded folder tree for a TreeView and supplies shell and file helpers. Drive
 * nodes, and special-folder nodes whose folder has subfolders, get one empty placeholder child and
 * IsLoaded false. CreateDirectoryNodes later swaps that placeholder for the visible subfolders,
 * each with its own placeholder, so a folder is read only when that method is called for it.
 * GetDrives can drop USB disks by walking WMI associations, and GetDriveNames feeds its lowercase
 * names to the missing-target check in OpenShortcutTargetFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Linker.CustomControls;

using LinkerUserSettings;

using LinkerUtil;

using Microsoft.Win32.SafeHandles;

namespace Linker.Classes
{
    public sealed class FolderExplorer
    {
        /// <summary>
        /// The returned path string is allocated natively and must be freed with CoTaskMemFree
        /// after it is copied.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            ref Guid rfid,
            int dwFlags,
            int hToken,
            out IntPtr pszPath);

        [DllImport("ole32.dll")]
        static extern void CoTaskMemFree(
            IntPtr pszPath);

        /// <summary>
        /// Writes into pszPath, whose capacity must be at least 260 characters.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetFolderPath(
            IntPtr hwndOwner,
            int nFolder,
            IntPtr hToken,
            uint dwFlags,
            [Out] StringBuilder pszPath);

        /// <summary>
        /// A major version above 5 uses the known-folder GUID, otherwise the CSIDL number, so
        /// callers pass both for the same folder. A guid string that isn't a valid GUID throws
        /// FormatException.
        /// </summary>
        public static string GetSpecialFolderPath(int csidl, string guid)
        {
            string pathName = string.Empty;

            if (Environment.OSVersion.Version.Major > 5)
            {
                Guid folderguid = new Guid(guid);
                IntPtr pPath;
                SHGetKnownFolderPath(ref folderguid, 0, 0, out pPath);
                // The string is copied into managed memory before the native buffer is freed on
                // the next line.
                pathName = Marshal.PtrToStringUni(pPath);
                CoTaskMemFree(pPath);
            }
            else
            {
                StringBuilder builder = new StringBuilder(260);
                SHGetFolderPath(IntPtr.Zero, csidl, IntPtr.Zero, 0, builder);
                pathName = builder.ToString();
            }

            return pathName;
        }

        //Accepts a directory and returns its subdirectories
        public static string[] GetDirs(string dir)
        {
            Stack<string> dirs = new Stack<string>(20);
            string[] subDirs = null;

            // A missing directory returns null, not an empty array.
            if (!Directory.Exists(dir))
                return null;

            dirs.Push(dir);

            // Nothing is pushed inside the loop, so it runs once and returns only the direct
            // children of dir. An exception from GetDirectories is swallowed and leaves null.
            while (dirs.Count > 0)
            {
                string dir2 = dirs.Pop();

                try
                {
                    subDirs = Directory.GetDirectories(dir2);
                }
                catch (Exception)
                {
                }
            }
            return subDirs;
        }
        
        /// <summary>
        /// Both branches log the open. A missing target shows the drive message when its root isn't
        /// among the non-USB drives, and the general message otherwise. Any exception, such as one
        /// from Process.Start, is logged and not thrown.
        /// </summary>
        public static void OpenShortcutTargetFile(string targetFileName)
        {
            try
            {
                if (File.Exists(targetFileName) || Directory.Exists(targetFileName))
                {
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.SHORTCUT_OPENED, targetFileName, targetFileName);
                    Process.Start(targetFileName);
                }
                else
                {
                    string driveName = Path.GetPathRoot(targetFileName);
                    LogManager.GetInstance().SaveUserLog(LogUser.ActionType.SHORTCUT_OPENED, targetFileName, targetFileName);
                    // Drive names compare in lowercase. For a missing E:\docs\a.txt on a USB
                    // drive, "e:\" isn't in the list, so the drive message is formatted with E:\.
                    if (!GetDriveNames(false).Contains(driveName.ToLower()))
                        MessageBox.Show(string.Format(AppResources.TargetPathForFileIsNull_Drive, driveName), LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(AppResources.TargetPathForFileIsNull, LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogError(ex);
            }
        }

        /// <summary>
        /// Copies the tree recursively, skipping files whose extension, dot included (e.g. ".tmp"),
        /// matches exactly with case counted. File.Copy does not overwrite, so an existing
        /// destination file stops the copy; that subtree then returns false, the caller's loop
        /// still goes on, and the caller returns false too.
        /// </summary>
        public static bool CopyFolder(string sourceFolder, string destFolder, string excludedExtension)
        {
            try
            {
                // CreateDirectory also creates any missing parents of destFolder.
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    // Path.GetExtension returns "" for a file without an extension. So "" excludes
                    // such files, and null excludes nothing.
                    if (Path.GetExtension(file) != excludedExtension)
                    {
                        string name = Path.GetFileName(file);
                        string dest = Path.Combine(destFolder, name);
                        File.Copy(file, dest);
                    }
                }
                string[] folders = Directory.GetDirectories(sourceFolder);
                bool copiedAll = true;
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    if (!CopyFolder(folder, dest, excludedExtension))
                        copiedAll = false;
                }

                return copiedAll;
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Exceptions from Start propagate. With shell execute, Start may return false when an
        /// existing process is reused, so false doesn't prove the folder failed to open.
        /// </summary>
        public static bool OpenFolder(string folderName)
        {
            bool retVal = false;
            Process proc = new Process();

            proc.StartInfo.FileName = folderName;
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            proc.StartInfo.Verb = "Open";

            if (!proc.Start())
                return retVal;
            else
                retVal = true;

            return retVal;
        }

        public static void OpenFolder(string folderPath, string fileName)
        {
            try
            {
                // explorer.exe /Select opens the folder with the file highlighted. Errors are
                // logged with SaveLogException, not thrown.
                string argument = "/Select, " + Path.Combine(folderPath, fileName);
                Process.Start("explorer.exe", argument);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// With includeUSBDrives false, WMI maps each USB disk to its partitions and then to their
        /// logical disks, and drives with those names are left out. With true, every drive
        /// DriveInfo reports is returned, ready or not.
        /// </summary>
        public static List<System.IO.DriveInfo> GetDrives(bool includeUSBDrives)
        {
            List<string> removableDriverNames = new List<string>();

            if (!includeUSBDrives)
            {
                ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive WHERE InterfaceType='USB'");
                foreach (ManagementObject drive in driveSearcher.Get())
                {
                    foreach (ManagementObject partition in new ManagementObjectSearcher(string.Concat(@"Associators of {Win32_DiskDrive.DeviceID='",
                                                                                                       drive["DeviceID"], 
                                                                                                       @"'} WHERE AssocClass=Win32_DiskDriveToDiskPartition")).Get())
                    {
                        foreach (ManagementObject logical in new ManagementObjectSearcher(string.Concat(@"Associators of {Win32_DiskPartition.DeviceID='", 
                                                                                                         partition["DeviceID"], 
                                                                                                         @"'} WHERE AssocClass = Win32_LogicalDiskToPartition")).Get())
                            removableDriverNames.Add(logical["DeviceID"].ToString() + @"\");
                    }
                }
            }

            List<System.IO.DriveInfo> usableDrivers = new List<System.IO.DriveInfo>();
            foreach (System.IO.DriveInfo d in System.IO.DriveInfo.GetDrives())
            {
                if (!includeUSBDrives)
                {
                    if (removableDriverNames.Contains(d.Name) == true)
                        continue;
                    else
                        usableDrivers.Add(d);
                }
                else
                {
                    usableDrivers.Add(d);
                }
            }

            return(usableDrivers);
        }

        /// <summary>
        /// Lowercased so callers can compare against lowercased paths, as OpenShortcutTargetFile
        /// does.
        /// </summary>
        public static List<string> GetDriveNames(bool includeUSBDrives)
        {
            List<string> driveNames = new List<string>();
            foreach (DriveInfo driver in GetDrives(includeUSBDrives))
                driveNames.Add(driver.Name.ToLower());

            return driveNames;
        }

        /// <summary>
        /// Every drive, USB included, is examined. Drives that aren't ready get no node, and
        /// neither do types other than fixed, network and removable, such as optical drives.
        /// </summary>
        public void CreateDriveNodes(DirectoryTreeView treeView, LinkerUtil.SourceFoldersSettings.SourceFolderItemList lstSelectedSourceFolders)
        {
            try
            {
                foreach (DriveInfo drive in GetDrives(true))
                {
                    DirectoryTreeNode driveNode = new DirectoryTreeNode();

                    LogManager.GetInstance().SaveTraceLog("Preparing driver node... " + drive.Name);

                    if (!drive.IsReady)
                    {
                        LogManager.GetInstance().SaveTraceLog("This driver is not ready..." + drive.Name);
                        continue;
                    }
                    if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.Removable)
                    {
                        driveNode.ImageIndex = 0;
                        driveNode.SelectedImageIndex = 0;

                        driveNode.Name = drive.RootDirectory.FullName;
                        driveNode.Text = drive.Name;
                        // Tag holds a DirectoryInfo here; the special-folder nodes store the path.
                        driveNode.Tag = drive.RootDirectory;

                        string driveName = drive.RootDirectory.FullName;
                        // Uses exact string equality, so a stored "c:\" doesn't check the "C:\"
                        // node.
                        if (lstSelectedSourceFolders.Find(item => item.Path == driveName) != null)
                            driveNode.Checked = true;

                        // The empty child gives the node an expand arrow until
                        // CreateDirectoryNodes replaces it.
                        driveNode.Nodes.Add(string.Empty);
                        driveNode.IsLoaded = false;

                       //Add drive node to treeview
                        treeView.Nodes.Add(driveNode);
                    }
                    LogManager.GetInstance().SaveTraceLog("Node preparing completed...  " + drive.Name);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CreateSpecialFolderNode(TreeView treeView, Environment.SpecialFolder specialFolder)
        {
            // A null nodeName sets the text to the last path segment, such as "Documents" for
            // C:\Users\Public\Documents.
            CreateSpecialFolderNode(treeView, specialFolder, null);
        }

        public void CreateSpecialFolderNode(TreeView treeView, Environment.SpecialFolder specialFolder, string nodeName)
        {
            try
            {
                // GetFolderPath returns "" for a folder that isn't present. GetDirs then returns
                // null and .Length throws; the catch logs it, and the node is still added with
                // IsLoaded false and no placeholder.
                string path = Environment.GetFolderPath(specialFolder);
                DirectoryTreeNode node = new DirectoryTreeNode();
                node.ImageIndex = 0;
                node.SelectedImageIndex = 0;

                node.Name = path;
                if (nodeName != null) 
                    node.Text = nodeName;
                else
                    node.Text = Path.GetFileName(path);

                node.Tag = path;

                try
                {
                    string[] diretories = FolderExplorer.GetDirs(node.Name);

                    // GetDirs counts hidden and system folders, but CreateDirectoryNodes skips
                    // them. A folder that holds only such folders therefore gets a placeholder
                    // that expands to nothing.
                    if (diretories.Length > 0)
                    {
                        node.Nodes.Add(string.Empty);
                        node.IsLoaded = false;
                    }
                    else
                        node.IsLoaded = true;
                }
                catch (Exception ex)
                {
                    node.IsLoaded = false;
                    LogManager.GetInstance().SaveLogError(ex);
                }
                finally
                {
                    // The finally adds the node even when the subfolder check failed.
                    treeView.Nodes.Add(node);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CreateSpecialFolderNode(TreeView treeView, string specialFolderPath, string nodeName)
        {
            try
            {
                string path = specialFolderPath;
                // Unlike the SpecialFolder overload, a missing path adds no node at all.
                if (!System.IO.Directory.Exists(path))
                    return;

                DirectoryTreeNode node = new DirectoryTreeNode();
                node.ImageIndex = 0;
                node.SelectedImageIndex = 0;

                node.Name = path;
                if (nodeName != null)
                    node.Text = nodeName;
                else
                    node.Text = Path.GetFileName(path);

                node.Tag = path;

                try
                {
                    string[] diretories = FolderExplorer.GetDirs(node.Name);

                    if (diretories.Length > 0)
                    {
                        node.Nodes.Add(string.Empty);
                        node.IsLoaded = false;
                    }
                    else
                        node.IsLoaded = true;
                }
                catch (Exception ex)
                {
                    node.IsLoaded = false;
                    LogManager.GetInstance().SaveLogError(ex);
                }
                finally
                {
                    treeView.Nodes.Add(node);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tag is a DirectoryInfo for drive and child nodes and a path string for special-folder
        /// nodes, and this line handles both. Nodes[0] is removed as the placeholder, and IsLoaded
        /// isn't changed here. A second call for the same node would therefore drop a real child
        /// and add the subfolders again.
        /// </summary>
        public DirectoryTreeNode CreateDirectoryNodes(DirectoryTreeNode parentNode)
        {
            try
            {
                DirectoryInfo directoryInfo = parentNode.Tag as DirectoryInfo ?? new DirectoryInfo(parentNode.Tag.ToString());
                if (parentNode.Nodes.Count > 0)
                    parentNode.Nodes[0].Remove();

                // If this throws, for example on a folder without access, the placeholder is
                // already gone and the exception reaches the caller.
                DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();

                for (int i = 0; i < subDirectories.Length; i++)
                {
                    DirectoryInfo dirinfo = subDirectories[i];

                    //  Check to see if this directory is part of the system or hidden
                    if ((dirinfo.Attributes & FileAttributes.System) == 0 && (dirinfo.Attributes & FileAttributes.Hidden) == 0)
                    {
                        DirectoryTreeNode childNode = new DirectoryTreeNode();
                        childNode.ImageIndex = 0;
                        // Child nodes use image 1 when selected, unlike drive and special-folder
                        // nodes. Name is left unset, so searches go by FullPath, which is built
                        // from Text.
                        childNode.SelectedImageIndex = 1;

                        childNode.Text = dirinfo.Name;
                        childNode.Tag = new DirectoryInfo(dirinfo.FullName);
                        childNode.Nodes.Add(string.Empty);

                        childNode.IsLoaded = false;
                        parentNode.Nodes.Add(childNode);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return parentNode;
        }

        /// <summary>
        /// Walks depth-first, parent before children, and never tests parent itself. Pass a list: a
        /// null argument is replaced by a local list that the caller never sees.
        /// </summary>
        public void GetSelectedTreeNodeRecursive(DirectoryTreeNode parent, List<DirectoryTreeNode> lstSelectedNodes)
        {
            if(lstSelectedNodes == null)
                lstSelectedNodes = new List<DirectoryTreeNode>();

            foreach (DirectoryTreeNode node in parent.Nodes)
            {
                if (node.Checked)
                    lstSelectedNodes.Add(node);

                if (node.Nodes.Count > 0)
                    GetSelectedTreeNodeRecursive(node, lstSelectedNodes);
            }
        }

        /// <summary>
        /// Call with false and null; null comes back when nothing matches. FullPath joins Text
        /// values with the view's PathSeparator, so by default "Users" under drive "C:\" is
        /// "C:\\Users", and fullPath must be built the same way. The flag is passed by value, so a
        /// deeper match doesn't stop the search at this level, and if two nodes match, the last one
        /// wins.
        /// </summary>
        public DirectoryTreeNode SearchInTreeView(TreeNodeCollection nodes, string fullPath, bool bNodeFound, DirectoryTreeNode foundNode)
        {
            foreach (DirectoryTreeNode node in nodes)
            {
                if (node.FullPath == fullPath)
                {
                    bNodeFound = true;
                    foundNode = node;
                }
                if (!bNodeFound)
                    foundNode = SearchInTreeView(node.Nodes, fullPath, bNodeFound, foundNode);
            }

            return foundNode;
        }
    }
}
