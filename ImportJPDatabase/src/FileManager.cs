using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ImportJPDatabase
{
	#region ========== FileManager Class ==========
	public sealed class FileManager
	{
		#region ========== ShellExecuteEx using PInvoke for File Properties dialog ==========

		/// <summary>
		/// Makes ShellExecuteEx invoke the verb through the item's shell context menu handlers,
		/// which is how "properties" opens the dialog.
		/// </summary>
		private const int SEE_MASK_INVOKELIST = 12;

		// Hides details of the structure used to house Windows
		// ShellExecuteEx's parameters.
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct SHELLEXECUTEINFO
		{
			/// <summary>
			/// Field order and types define the native layout. cbSize is set from this struct's
			/// marshaled size.
			/// </summary>
			public int    cbSize;
			public uint   fMask;
			public IntPtr hwnd;
			public string lpVerb;
			public string lpFile;
			public string lpParameters;
			public string lpDirectory;
			public int    nShow;
			public IntPtr hInstApp;
			public int    lpIDList;
			public string lpClass;
			public IntPtr hkeyClass;
			public int    dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}

		// Overloads Windows ShellExecuteEx function to take a
		// SHELLEXECUTEINFO data structure.
		[
			System.Runtime.InteropServices.DllImport("shell32" ,
			CharSet=System.Runtime.InteropServices.CharSet.Auto)
		]
		private static extern int ShellExecuteEx( ref
			SHELLEXECUTEINFO lpExecInfo );
		
		#endregion

		public FileManager()
		{
		}


		/// <summary>
		/// Check whether the fullpath represent a Directory or not
		/// </summary>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		public static bool IsDirectory(string fullPath)
		{
			DirectoryInfo info = new DirectoryInfo(fullPath);
			// Only the Directory bit is tested, so an existing file gives false.
			if((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Check whether the fullpath represent a valid file or not
		/// </summary>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		public static bool IsFile(string fullPath)
		{
			if(string.IsNullOrEmpty(fullPath))
				return false;
			try
			{
				FileInfo info=new FileInfo(fullPath);
				string fileExt="";
				string firstCharOfFilename="";
				if(!string.IsNullOrEmpty(info.Name))
				{
					firstCharOfFilename=info.Name.Substring(0,1);
					if (info.Name.LastIndexOf(".") > -1)
						fileExt=info.Name.Substring(info.Name.LastIndexOf(".")).ToLower();
				}

				// False for temporary or hidden files, names starting with "~", names with no
				// extension, and .tmp or .lnk files. "Report.TMP" is rejected because the
				// extension is lowercased. Any exception also gives false.
				return (((info.Attributes & FileAttributes.Temporary) ==0) && 
						((info.Attributes & FileAttributes.Hidden) == 0) &&
						(firstCharOfFilename != "~") && (fileExt != "") && (fileExt != ".tmp") && (info.Extension != "") &&(fileExt != ".lnk"));
			}
			catch 
			{
				return false;
			}
		}
		
		public static void NewFolder(string folderPath)
		{
			if(!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);
		}

		public static void DeleteFolder(string folderPath)
		{
			if(Directory.Exists(folderPath))
				Directory.Delete(folderPath, true);
		}

		public static void MoveFolder(string sourceFolderPath, string destFolderPath)
		{
			// Does nothing, and raises no error, when the destination exists.
			if(!Directory.Exists(destFolderPath))
				Directory.Move(sourceFolderPath, destFolderPath);
		}

		/// <summary>
		/// Rename a folder with the Directory.Move method. Return false if source and dest are
		/// same.
		/// </summary>
		/// <param name="oldFolderPath"></param>
		/// <param name="newFolderPath"></param>
		/// <returns></returns>
		public static bool RenameFolder(string oldFolderPath, string newFolderPath)
		{
			if(oldFolderPath.Equals(newFolderPath)) return false;

			// Renaming goes through a temporary sibling name, e.g. "C:\Data\Docs" to
			// "C:\Data\Docs-smTemp", then to the new path. Equals is case-sensitive, so a change
			// of letter case alone still runs both moves.
			string tempPath = oldFolderPath + "-smTemp"; //hope newPath doesn't already exist
			try
			{
				Directory.Move(oldFolderPath, tempPath);
				Directory.Move(tempPath, newFolderPath);
				return true;
			}
			catch
			{
				// Moves back only when the first move succeeded and the second failed.
				if(Directory.Exists(tempPath)) Directory.Move(tempPath, oldFolderPath);
				return false;
			}
		}

		public static void MoveFile(string sourceFilePath, string destFilePath)
		{
			// Does nothing, and raises no error, when the destination exists.
			if(!File.Exists(destFilePath))
				File.Move(sourceFilePath, destFilePath);
		}

		/// <summary>
		/// Rename a file with the File.Move method. Return false if source and dest are
		/// same.
		/// </summary>
		/// <param name="oldFilePath"></param>
		/// <param name="newFilePath"></param>
		/// <returns></returns>
		public static bool RenameFile(string oldFilePath, string newFilePath)
		{
			if(oldFilePath.Equals(newFilePath)) return false;

			string tempPath = oldFilePath + "-smTemp"; //hope newPath doesn't already exist
			try
			{
				File.Move(oldFilePath, tempPath);
				File.Move(tempPath, newFilePath);
				return true;
			}
			catch
			{
				if(File.Exists(tempPath)) File.Move(tempPath, oldFilePath);
				return false;
			}
		}

		public static void CopyFile(string sourceFilePath, string destFilePath)
		{
			// Overwrites an existing destination.
			File.Copy(sourceFilePath, destFilePath, true);
		}

		/// <summary>
		/// Powerful enough to get type of ANY file.
		/// </summary>
		/// <param name="filePath">file path</param>
		/// <returns></returns>
		public static string GetExtendedFileType(string filePath)
		{
			// Returned unchanged for paths with no extension and for extensions not registered.
			string fileTypeDescription = "File Folder"; //Windows Explorer's choice
			try
			{
				string extStr = System.IO.Path.GetExtension(filePath);
				if(extStr.Length > 1) // Then its maybe a file...
				{
					RegistryKey root = Registry.ClassesRoot;
					RegistryKey typeKey = root.OpenSubKey(extStr);
					if(typeKey != null)
					{
						// The extension key's default value names the ProgID, and the ProgID's own
						// default value holds the description. A missing default value throws
						// here, and the result is an empty string.
						string progidStr = typeKey.GetValue("").ToString();
						typeKey.Close();
						RegistryKey descKey = root.OpenSubKey(progidStr);
						if(descKey != null)
						{
							object descObj = descKey.GetValue("");
							descKey.Close();
							fileTypeDescription = (descObj == null)? "" : descObj.ToString();
						}
					} 
					if(fileTypeDescription == "") // could happen for softwares(e.g. Acrobat reader)
					{
						//So that its format would at least be ".txt File"
						fileTypeDescription = extStr.Substring(1).ToUpper() + " File";
					}
				}
			}
			catch
			{
				fileTypeDescription = "";
			}
			return fileTypeDescription;
		}

		public static bool IsNetworkFolder(string rootPath)
		{
			DriveInfo driveInfo = new DriveInfo(rootPath);
			return driveInfo.DriveType == DriveType.Network;
		}

		public static bool IsPrintable(string fileName)
		{
			bool isPrintable = false;
			string ext = Path.GetExtension(fileName);
			if(ext != "")
			{
				RegistryKey root = Registry.ClassesRoot;
				RegistryKey extKey = root.OpenSubKey(ext);
				if(extKey != null && extKey.GetValue("") != null)
				{
					string progidStr = extKey.GetValue("").ToString();
					// CurVer points a version-independent ProgID at the current versioned one,
					// which holds the shell verbs.
					RegistryKey curverKey = root.OpenSubKey(progidStr + @"\CurVer");
					if(curverKey != null && curverKey.GetValue("") != null) progidStr = curverKey.GetValue("").ToString();
					if(curverKey != null) curverKey.Close();
					RegistryKey shellKey = root.OpenSubKey(progidStr + @"\shell");
					if(shellKey != null)
					{
						string[] verbs = shellKey.GetSubKeyNames();
						shellKey.Close();
						foreach(string verb in verbs)
						{
							// Verb key names are matched without regard to case.
							if(verb.ToLower() == "print" || verb.ToLower() == "printto")
							{
								isPrintable = true;
								break;
							}
						}
					}
				}
				if(extKey != null) extKey.Close();
			}
			return isPrintable;
		}

		public static bool PrintDocument(string fileName)
		{
			bool result = false;
			Process process = new Process();

			process.StartInfo.FileName = fileName;
			// Verb only takes effect with shell execute.
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			process.StartInfo.Verb = "Print";
			// Start also returns false when no new process was started, such as when an existing
			// process handled the request.
			if(process.Start()) result = true;
			process.Dispose();
			return result;
		}

		public static void ShowFilePropertiesDialog(string fileName)
		{
			SHELLEXECUTEINFO sh = new SHELLEXECUTEINFO();

			sh.cbSize = Marshal.SizeOf(sh);
			sh.fMask = SEE_MASK_INVOKELIST;
			sh.lpVerb = "properties";
			sh.lpFile = fileName;
			ShellExecuteEx(ref sh);
		}
	}

	#endregion
}
