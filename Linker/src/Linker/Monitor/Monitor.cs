using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

using LinkerUserSettings;
using Linker.SmartQDatabase;
using LinkerUtil;
using Linker.Forms;

namespace Linker.Monitor
{
	/// <summary>
	/// Monitor
	/// </summary>
	public class Monitor
	{
		private List <FileSystemWatcher> _lstFolderWatchers = null;
		private SourceFoldersSettings _sourceFolderSettings = null;
		private String _databasePath;
		private LinkerUtil.FileManager _shortcutFileManager;
		private string[] _excludedFilesPattern;
		private FrmTrayBar _frmTrayBar = null;
		internal RemovedPaths removedPaths =null;

		private object _sync = new object();
		private string _lastReportedNetworkPath = string.Empty;

		SourceFoldersSettings.SourceFolderItemList _lstSourceFolders;

		public Monitor(FrmTrayBar frmTrayBar, string databasePath, string logFilePath, string[] excludedFilesPattern)
		{
			_frmTrayBar = frmTrayBar;
			try
			{
				_lstFolderWatchers = new List<FileSystemWatcher>();
				_sourceFolderSettings = new SourceFoldersSettings(databasePath, UserAppSettings.GetInstance().BackupPath);
				LogManager.GetInstance().LogFilePath = logFilePath;
				_shortcutFileManager = new FileManager();
				_excludedFilesPattern = excludedFilesPattern;

				StartWatch(databasePath);
			}
			catch (Exception ex)
			{
				LogError error = new LogError(DateTime.Now, ex);
				LogManager.GetInstance().SaveLogEntry(error);
			}
		}

        public SourceFoldersSettings.SourceFolderItemList LstSourceFolders
        {
            get { return _lstSourceFolders; }
            set { _lstSourceFolders = value; }
        }

        private SmartQDatabase.SmartQDatabase smartQDatabase
        {
            get { return SmartQDatabase.SmartQDatabase.GetInstance(); }
        }

		#region Options
		
		/// <summary>
		/// Get File exclusion pattern array
		/// </summary>
		public string[] ExcludeFilesPattern
		{
			get { return _excludedFilesPattern; }
		}

		/// <summary>
		/// List of Source folders.
		/// </summary>
		public SourceFoldersSettings.SourceFolderItemList ListSourceFolders
		{
			get	{ 	return _lstSourceFolders; }
		}
		
		#endregion



		/// <summary>
		/// Disable processing of file change by the Shortcuts monitor.
		/// </summary>
		public void DisableWatchers()
		{
			foreach (FileSystemWatcher watcher in this._lstFolderWatchers)
			{
				watcher.EnableRaisingEvents = false;
				watcher.Dispose();
			}
			this._lstFolderWatchers.Clear();
		}

		#region Initialization

		/// <summary>
		/// Loads the stored source folders and creates one non-recursive watcher per folder,
		/// reattaching network folders whose drive letter or share mapping has changed. Missing
		/// local folders are deleted from storage and then shown to the user in one dialog.
		/// </summary>
		private void StartWatch(String databasePath)
		{
			_databasePath = databasePath;
			List<string> missingPaths = new List<string>();
			bool hasRemovedPaths = false;
			try
			{
				// extract the source folder paths
				_lstSourceFolders = _sourceFolderSettings.LoadWatchedFolders(databasePath);

				// create FileSystemWatcher , 1 folder = 1 watcher
				_lstFolderWatchers.Clear();

				foreach (SourceFoldersSettings.SourceFolderItem oSourceFolder in _lstSourceFolders)
				{
					bool isRemovedPath = false;
					if (Directory.Exists(oSourceFolder.Path))
					{
						if (oSourceFolder.IsNetworkPath)
						{
							string currentNetworkFolderUNC = Pathing.GetUNCPath(oSourceFolder.Path);
							string driveUNC = Pathing.GetUNCPath(Path.GetPathRoot(oSourceFolder.Path));
							// The folder still exists under the same letter, but the letter now
							// resolves to a different UNC share than the one recorded. So the
							// folder is looked up on any network drive whose root resolves to the
							// same share as this drive's root.
							if (currentNetworkFolderUNC != oSourceFolder.NetworkPath)
							{
								//the network drive is mapped to be the same letter but connected to another server:
								bool remapped = false;
								foreach (DriveInfo drive in DriveInfo.GetDrives())
								{
									if (drive.DriveType == DriveType.Network)
									{
										string curDriveRoot = Path.GetPathRoot(drive.RootDirectory.FullName);
										string curdriveUNC = Pathing.GetUNCPath(curDriveRoot);
										if (curdriveUNC == driveUNC)
										{
											//map the network path to this drive of the same letter
											remapped = true;
											// Substring(3) drops a drive root such as "X:\" and
											// keeps the rest, so "Z:\docs\a" becomes curDriveRoot
											// + "docs\a". It assumes the stored path starts with a
											// three-character drive root.
											string newFullPath = curDriveRoot + oSourceFolder.Path.Substring(3);
											SourceFoldersSettings.SourceFolderItem updatedSourceFolder = new SourceFoldersSettings.SourceFolderItem(newFullPath, oSourceFolder.NetworkPath);
											_sourceFolderSettings.UpdateSourceFolder(databasePath, oSourceFolder, updatedSourceFolder, SourceFoldersSettings.CheckedState.UpdateBoth);
											oSourceFolder.Path = newFullPath;
										}
									}
								}
								// If no drive matched, the loop moves on before AddWatcher is
								// reached, so this folder gets no watcher for the rest of the
								// session.
								if (!remapped)
									continue;//no network drive could be remapped, so this folder is not watched.
							}
						}						
					}
					else
					{
						// Missing non-network folders are deleted from the stored settings right
						// away, not just skipped, so they are not watched again on the next start
						// even if the drive comes back.
						if (!oSourceFolder.IsNetworkPath)
						{
							//the drive is likely a removable drive that may be reconnected later.
							hasRemovedPaths = true;
							isRemovedPath = true;
							_sourceFolderSettings.RemoveSourceFolder(databasePath, oSourceFolder);
							LogManager.GetInstance().SaveTraceLog(oSourceFolder.Path + StringTable.av(59399004));
							missingPaths.Add(oSourceFolder.Path);
						}
						else
						{
							//is a network drive which has a renamed drive letter:
							bool remapped = false;
							foreach (DriveInfo drive in DriveInfo.GetDrives())
							{
								if (drive.DriveType == DriveType.Network)
								{
									string curDriveRoot = Path.GetPathRoot(drive.RootDirectory.FullName);
									string curdriveUNC = Pathing.GetUNCPath(curDriveRoot);
									// This is a substring test, not an equality test, so the
									// recorded share only has to contain the drive's UNC root. If
									// several network drives match, each one overwrites Path in
									// turn and the last match wins.
									if (oSourceFolder.NetworkPath.Contains(curdriveUNC))
									{
										//it's an old link to a UNC path, however, we can modify the drive
										//letter to remap it on the updated drive:

										//map the network path to this drive
										remapped = true;
										// This uses the same three-character drive-root assumption
										// as the remap above: only the drive letter changes and
										// the relative part is kept.
										string newFullPath = curDriveRoot + oSourceFolder.Path.Substring(3);
										SourceFoldersSettings.SourceFolderItem updatedSourceFolder = new SourceFoldersSettings.SourceFolderItem(newFullPath, oSourceFolder.NetworkPath);
										_sourceFolderSettings.UpdateSourceFolder(databasePath, oSourceFolder, updatedSourceFolder, SourceFoldersSettings.CheckedState.UpdateBoth);
										oSourceFolder.Path = newFullPath;
									}
								}
							}
						}
					}

					// Missing network folders are not flagged as removed, so they still reach
					// AddWatcher even if no drive was remapped. When the path does not exist,
					// AddWatcher falls into its retry thread.
					if (!isRemovedPath)
					{
						//create watcher :
						AddWatcher(oSourceFolder.Path);
					}
				}
			}
			catch (Exception ex)
			{
                LogManager.GetInstance().SaveLogError(ex);
            }
			finally
			{ 
				if (hasRemovedPaths)
				{
					if (missingPaths.Count > 0)
					{
						List<int> idxRemovedPaths = new List<int>();
						// This marks every missing path that lies under a shorter missing path, so
						// the dialog lists only the top-most missing folders. For example, with
						// "E:\a" and "E:\a\b", only "E:\a" is kept. idxRemovedPaths.Contains stops
						// the same index from being queued twice.
						for (int i = 0; i < missingPaths.Count; i++)
						{
							for (int j = 0; j < missingPaths.Count; j++)
							{
								if (missingPaths[j].Length > missingPaths[i].Length && missingPaths[j].StartsWith(missingPaths[i]) && !idxRemovedPaths.Contains(j))
								{
									idxRemovedPaths.Add(j);
								}
							}
						}

						try
						{
							// Indices are removed from last to first so earlier RemoveAt calls do
							// not shift the positions still waiting to be removed. This only works
							// if idxRemovedPaths is in ascending order, so it is sorted first.
							idxRemovedPaths.Sort();
							for (int i = idxRemovedPaths.Count - 1; i > -1; i--)
							{
								missingPaths.RemoveAt(idxRemovedPaths[i]);
							}

							this.removedPaths = new RemovedPaths();
							removedPaths.pathListView.Columns.Add(StringTable.av(59398847));
							foreach (string rp in missingPaths)
							{
								System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(rp);
								removedPaths.pathListView.Items.Add(item);
							}
							foreach (System.Windows.Forms.ColumnHeader col in removedPaths.pathListView.Columns)
							{
								col.AutoResize(System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent);
							}

							// The splash screen is flagged to close before the modal dialog opens.
							_frmTrayBar.CloseSplashScreen = true;
							// ShowDialog blocks until the user closes the dialog, so the TopMost
							// and BringToFront lines after it only run once it has been closed.
							removedPaths.ShowDialog();
							removedPaths.TopLevel = true;
							removedPaths.TopMost = true;
							removedPaths.BringToFront();
						}
						catch
						{
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds a watcher to a path that is now active and may have previously been removed
		/// </summary>
		/// <param name="fullToWatchPath"></param>
		private void AddWatcher(string fullToWatchPath)
		{
			FileSystemWatcher watcher = null;
			try
			{
				watcher = new FileSystemWatcher(fullToWatchPath);

				// Add event handlers.
				watcher.Created += new FileSystemEventHandler( OnCreated );
				watcher.Changed += new FileSystemEventHandler( OnChanged );
				watcher.Renamed += new RenamedEventHandler( OnFileRenamed );
				watcher.Deleted += new FileSystemEventHandler( OnDeleted );
				watcher.Error += new ErrorEventHandler(OnError);

				// Set the filter options and set EnableRaisingEvents property to true.
				watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
				// Subfolders are not covered by this watcher. Each subfolder is stored as its own
				// source folder and gets its own watcher, which is why renames and deletes walk
				// the subfolder list.
				watcher.IncludeSubdirectories = false;
				// This is 32 KB, up from the 8 KB default, to make InternalBufferOverflowException
				// less likely when many files change at once. That exception is handled in
				// OnError.
				watcher.InternalBufferSize = 32768;
				watcher.EnableRaisingEvents = true;
                // A watcher for the path last reported by OnError's non-64 branch is enabled but
                // never added to the list. It then cannot be found by RemoveWatcher or
                // RenameWatcherAndData, or disposed by DisableWatchers.
                if (_lastReportedNetworkPath != fullToWatchPath)
                {
					_lstFolderWatchers.Add(watcher);//add to list FileSystemWatcher
                    LogManager.GetInstance().SaveTraceLog(StringTable.av(59398797) + fullToWatchPath);
                }
			}
			catch
			{
				LogManager.GetInstance().SaveTraceLog(StringTable.av(59398885) + fullToWatchPath);
                // When the watcher cannot be created, usually because the folder is unreachable, a
                // background thread polls every 10 seconds until the folder exists and then
                // retries. If that retry fails again, it starts another thread of its own.
                Thread newWatcherInit = new Thread(new ParameterizedThreadStart(delegate(object startWatcher) {
                    while(!Directory.Exists((startWatcher.ToString())))
                    {
                        Thread.Sleep(10000);
                    }
                    try
                    {
                        this.AddWatcher((startWatcher.ToString()));
						LogManager.GetInstance().SaveTraceLog(StringTable.av(59399601) + startWatcher.ToString());
                    }
                    catch { }                    
                }));
                // As a background thread, it does not keep the process alive at exit if the folder
                // never returns.
                newWatcherInit.IsBackground = true;
                newWatcherInit.Start(fullToWatchPath);
			}
		}
       

		/// <summary>
		/// Remove a watcher from monitoring the given path. Typically used if the folder is removed from WatchedFolders.
		/// i.e. as in when the folder is deleted or renamed.
		/// </summary>
		/// <param name="fullToWatchPath"></param>
		private void RemoveWatcher(string fullToWatchPath)
		{
			try
			{
				// find a matching watcher
				FileSystemWatcher watcher = _lstFolderWatchers.Find(delegate(System.IO.FileSystemWatcher fw) { return fw.Path == fullToWatchPath; });

				if (watcher != null)
				{
					watcher.EnableRaisingEvents = false;
					watcher.Dispose();
					_lstFolderWatchers.Remove(watcher);
				}
			}
			catch(Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
		}

		/// <summary>
		/// When a watched folder gets renamed, this method is called, with the new computed values to rename the data sent to this method.
		/// </summary>
		/// <param name="oldWatchedFolderPath"></param>
		/// <param name="newWatchedFolderPath"></param>
		private void RenameWatcherAndData(String oldWatchedFolderPath, String newWatchedFolderPath)
		{
			// find a watcher associated with the old watched folder path
			FileSystemWatcher watcher = _lstFolderWatchers.Find(delegate(System.IO.FileSystemWatcher fw) { return fw.Path == oldWatchedFolderPath; });

			if (watcher != null)
			{
				// Events are paused while stored shortcuts are rewritten and the watcher's Path is
				// changed, then re-enabled on the new path.
				watcher.EnableRaisingEvents = false;
				DirectoryInfo newFolderInfo = new DirectoryInfo(newWatchedFolderPath);

                List<Shortcut> existingEntries = null;

				// update all Shortcuts in Tables : //replace old path name with new one for all table rows matching old path :
				//1. Inbox:
                existingEntries = smartQDatabase.InboxItems.Shortcuts.FindAllByFileNameStartingWith(oldWatchedFolderPath);
				foreach (Shortcut item in existingEntries)
				{
					// String.Replace swaps every occurrence of the old folder text, not only the
					// leading prefix.
					item.FileName = item.FileName.Replace(oldWatchedFolderPath, newWatchedFolderPath);
				}
                
				//2. QBox
                existingEntries = smartQDatabase.QBoxItems.Root.ChildShortcuts.FindAllByFileNameStartingWith(oldWatchedFolderPath);
				foreach (Shortcut item in existingEntries)
				{
					item.FileName = item.FileName.Replace(oldWatchedFolderPath, newWatchedFolderPath);
				}

				//3. XBox
                existingEntries = smartQDatabase.XBoxItems.Shortcuts.FindAllByFileNameStartingWith(oldWatchedFolderPath);
				foreach (Shortcut item in existingEntries)
				{
					item.FileName = item.FileName.Replace(oldWatchedFolderPath, newWatchedFolderPath);
				}

				watcher.Path = newWatchedFolderPath;
				watcher.EnableRaisingEvents = true;
			}
		}

		#endregion Initialization

		#region Pattern Exclusion
		/// <summary>
		/// Check exclusion pattern
		/// </summary>
		/// <param name="fullPath"></param>
		public bool IsExcludedFile(string fullPath)
		{
			Regex reg;
			string userPattern;
			if (_excludedFilesPattern != null)
			{
				foreach (string pattern in _excludedFilesPattern)
				{
					if (pattern.Trim() != string.Empty)
					{
						//1.Escape non-wildcard characters so they match literally in the final regex
						userPattern = Regex.Escape(pattern.Trim());

						//2. Replace escaped values in the pattern
						userPattern = userPattern.Replace(StringTable.av(59398879), StringTable.av(59398870)).Replace(StringTable.av(59398701), StringTable.av(59398692));

						reg = new Regex(userPattern);
						if (reg.IsMatch(fullPath))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		#endregion

		#region Source Folders

		private SourceFoldersSettings.SourceFolderItem GetSourceFolderByFulLPath(string fullPath)
		{
			return _lstSourceFolders.Find(delegate(SourceFoldersSettings.SourceFolderItem p) { return p.Path == fullPath; });
		}

		/// <summary>
		/// Add a SourceFolder to the list and create a monitor for that folder
		/// </summary>
		/// <param name="fullPath"></param>
		public void AddSourceFolderMonitor(string fullPath)
		{
			// Does nothing if the path is not an existing directory or is already a source folder.
			// This lets ProcessOnFileCreated call it for every created entry, files included.
			if (Directory.Exists(fullPath))
			{
				SourceFoldersSettings.SourceFolderItem selSourceFolder = GetSourceFolderByFulLPath(fullPath);
				if (selSourceFolder == null)
				{
					DirectoryInfo dirNewSource = new DirectoryInfo(fullPath);
					if (FileManager.IsNetworkFolder(fullPath))
					{
						selSourceFolder = new SourceFoldersSettings.SourceFolderItem(fullPath, Pathing.GetUNCPath(fullPath));
					}
					else
					{
						selSourceFolder = new SourceFoldersSettings.SourceFolderItem(fullPath);
					}

					// add to Source Folders
					_sourceFolderSettings.NewSourceFolder(_databasePath, selSourceFolder);
					_lstSourceFolders.Add(selSourceFolder);

					//add subfolders:
					foreach (DirectoryInfo folderInfo in dirNewSource.GetDirectories("*.*", System.IO.SearchOption.AllDirectories))
					{
						if (FileManager.IsNetworkFolder(folderInfo.FullName))
						{
							selSourceFolder = new SourceFoldersSettings.SourceFolderItem(folderInfo.FullName, Pathing.GetUNCPath(folderInfo.FullName));
						}
						else
						{
							selSourceFolder = new SourceFoldersSettings.SourceFolderItem(folderInfo.FullName);
						}

						_sourceFolderSettings.NewSourceFolder(_databasePath, selSourceFolder);
						_lstSourceFolders.Add(selSourceFolder);
						AddWatcher(folderInfo.FullName);
					}

					// This one-second pause is presumably there to let a folder that was just
					// created or copied fill up before its files are listed.
					Thread.Sleep(1000);

					FileInfo[] newFilesInNewWatchedDir = new DirectoryInfo(fullPath).GetFiles("*.*", System.IO.SearchOption.AllDirectories);

					LogManager.GetInstance().SaveTraceLog(StringTable.av(59398658) + newFilesInNewWatchedDir.Length.ToString());

					foreach (FileInfo fileInfo in newFilesInNewWatchedDir)
					{
						if (!IsExcludedFile(fileInfo.FullName) && FileManager.IsFile(fileInfo.FullName))
						{
							if (!smartQDatabase.InboxItems.Shortcuts.AddWhenNotInXBox(new Shortcut(fileInfo.FullName, ShortcutType.Inbox), null))
							{
								// A file that cannot be added is skipped; the others are still
								// added and the folder still gets its watcher.
								continue;
							}

							//Add Log Event
							LogManager.GetInstance().SaveLogEvent(LogEvent.EventLogType.NEW, fileInfo.Name, DateTime.Now, DateTime.Now);
						}
					}
					AddWatcher(fullPath);
				}
			}
		}

		/// <summary>
		/// Remove a SourceFolder from the list and remove monitor for that folder
		/// </summary>
		/// <param name="fullPath"></param>
		private void DeleteSourceFolderMonitor(string fullPath)
		{
			// An entry with no extension is treated as a possible folder. Folders whose names
			// contain a dot are never unregistered here.
			if (Path.GetExtension(fullPath)==string.Empty)
			{
				SourceFoldersSettings.SourceFolderItem selSourceFolder = GetSourceFolderByFulLPath(fullPath);
				if (selSourceFolder != null)
				{
					//delete from Source Folders :
					_sourceFolderSettings.RemoveSourceFolder(_databasePath, selSourceFolder);
					_lstSourceFolders.Remove(selSourceFolder);
                    RemoveWatcher(fullPath);
 				}
 			}
 		}

		/// <summary>
		/// Renames an existing SourceFolder to a new path and updates the items already in the database to show the new path.
		/// </summary>
		/// <param name="fullPath"></param>
		/// <param name="newFullPath"></param>
		private void RenameSourceFolder(string fullPath, string newFullPath)
		{
			if (Directory.Exists(newFullPath))
			{
				SourceFoldersSettings.SourceFolderItem selSourceFolder = GetSourceFolderByFulLPath(fullPath);
				if (selSourceFolder != null)
				{					
					//update in Source Folders :
					SourceFoldersSettings.SourceFolderItem updatedSourceFolder;
					if(selSourceFolder.IsNetworkPath)
					{
						updatedSourceFolder=new SourceFoldersSettings.SourceFolderItem(newFullPath, Pathing.GetUNCPath(newFullPath));
					}
					else
					{
						updatedSourceFolder=new SourceFoldersSettings.SourceFolderItem(newFullPath);
					}
					_sourceFolderSettings.UpdateSourceFolder(_databasePath, selSourceFolder, updatedSourceFolder, SourceFoldersSettings.CheckedState.UpdateBoth);
					selSourceFolder.Path= newFullPath;
					if (selSourceFolder.IsNetworkPath)
					{
						selSourceFolder.NetworkPath = Pathing.GetUNCPath(newFullPath);
					}					

					RenameWatcherAndData(fullPath, newFullPath);
					RenameWatchedSubFolders(fullPath, newFullPath);					
				}
			}
		}

		/// <summary>
		/// Finds all subfolders of a historic watched folder path and updates the path to reflect that of a new path.
		/// </summary>
		/// <param name="fullPath"></param>
		/// <param name="newFullPath"></param>
		private void RenameWatchedSubFolders(string fullPath, string newFullPath)
		{
			// Only folders under the old path are taken, so "C:\x2" stays when "C:\x" is renamed,
			// and the renamed folder itself, already updated by the caller, is not taken again.
			List<SourceFoldersSettings.SourceFolderItem> folders = _lstSourceFolders.FindAll(delegate(SourceFoldersSettings.SourceFolderItem p) { return p.Path.StartsWith(fullPath + Path.DirectorySeparatorChar); });
			if (folders != null)
			{
				foreach (SourceFoldersSettings.SourceFolderItem subFolder in folders)
				{
					string oldSubPath = subFolder.Path;
					string newSubPath = subFolder.Path.Replace(fullPath, newFullPath);

					SourceFoldersSettings.SourceFolderItem updatedSubFolder;
					if (subFolder.IsNetworkPath)
					{
						updatedSubFolder = new SourceFoldersSettings.SourceFolderItem(newSubPath, Pathing.GetUNCPath(newSubPath));
					}
					else
					{
						updatedSubFolder = new SourceFoldersSettings.SourceFolderItem(newSubPath);
					}

					_sourceFolderSettings.UpdateSourceFolder(_databasePath, subFolder, updatedSubFolder, SourceFoldersSettings.CheckedState.UpdateBoth);
					subFolder.Path = newSubPath;
					if (subFolder.IsNetworkPath)
					{
						subFolder.NetworkPath = Pathing.GetUNCPath(newSubPath);
					}

					RenameWatcherAndData(oldSubPath, newSubPath);
				} // foreach
			}
		}

		#endregion

		#region Monitor Thread

		/// <summary>
		/// Handles when the <see cref="FileSystemWatcher"/> generates a file system error. Typically, this event is raised when
		/// access is denied, the folder is removed, renamed, or if the buffer is overflowed.
		/// </summary>
		protected void OnError(object sender, ErrorEventArgs e)
		{
			try
			{
				// Extract the Exception
				Exception monitorException = e.GetException();

				// Throw it
				throw monitorException;
			}
			catch (Win32Exception ex)
			{
                // Win32 error 64 means the network name is no longer available.
                if (ex.NativeErrorCode == 64)
                {
                	// The network name is no longer available: wait for the folder to return and create a new watcher.
                    if (sender is FileSystemWatcher)
                    {
                        FileSystemWatcher watcher = sender as FileSystemWatcher;
                        // This polls every 10 seconds on the thread that raised the event and does
                        // not return until the folder is reachable again.
                        while (!Directory.Exists(watcher.Path))
                        {
                            Thread.Sleep(10000);
                        }
                        try
                        {
                            this.AddWatcher(watcher.Path);
							LogManager.GetInstance().SaveTraceLog(StringTable.av(59398777) + watcher.Path);
                            // The old watcher is taken out of _lstFolderWatchers and disposed,
                            // while the new one is added in its place.
                            _lstFolderWatchers.Remove(watcher);
                            watcher.Dispose();
                        }
                        catch { }
                    }                    
                }
                else
                {
                    // We log it because the last time this error was raised seems to be the culprit for a problem.                 
					LogManager.GetInstance().SaveTraceLog(StringTable.av(59398747) + ((FileSystemWatcher)sender).Path);
                    LogManager.GetInstance().SaveLogError(ex);
                    // Remembering this path makes a later AddWatcher for the same path skip adding
                    // its watcher to the list.
                    this._lastReportedNetworkPath= ((FileSystemWatcher)sender).Path;               
                }
            }
			catch (InternalBufferOverflowException ex1)
			{
				LogManager.GetInstance().SaveLogError(ex1);

				// Same as above: wait for the folder and create a new watcher.
				if (sender is FileSystemWatcher)
				{
					FileSystemWatcher watcher = sender as FileSystemWatcher;
					while (!Directory.Exists(watcher.Path))
					{
						Thread.Sleep(10000);
					}
					try
					{
						this.AddWatcher(watcher.Path);
						LogManager.GetInstance().SaveTraceLog(StringTable.av(59398777) + watcher.Path);
						_lstFolderWatchers.Remove(watcher);
						watcher.Dispose();
					}
					catch { }
				}
			}
			catch (Exception ex2)
			{
				LogManager.GetInstance().SaveLogError(ex2);
			}
		}

		#endregion

		#region FileSystemWatcher

		/// <summary>
		/// Event triggered when a file is created
		/// </summary>
		internal void OnCreated(object sender, System.IO.FileSystemEventArgs e)
		{
			if (e.FullPath.EndsWith(StringTable.av(59399580)))
				return;

			// Create, change, rename and delete handling is serialized on _sync, because watcher
			// events arrive on thread-pool threads and share _lastProcessedFiles and the database.
			lock (this._sync)
			{
				this.ProcessOnFileCreated(sender, e);
			}
		}

		public void ProcessOnFileCreated(object sender, System.IO.FileSystemEventArgs e)
		{
			try
			{
				AddSourceFolderMonitor(e.FullPath);
				if (FileManager.IsDirectory(e.FullPath))
				{
					return;
				}

				if (!IsExcludedFile(e.FullPath) && FileManager.IsFile(e.FullPath))
				{
					//Identify start date:
					DateTime dtStart = DateTime.Now;

					if (!smartQDatabase.InboxItems.Shortcuts.AddWhenNotInXBox(new Shortcut(e.FullPath, ShortcutType.Inbox), null))
					{
						return;
					}

					//Save a record of when the file was created in the folder so we know for a specified period of time it will not count as a duplicate
					if (!_lastProcessedFiles.ContainsKey(e.FullPath))
                    {
						_lastProcessedFiles.Add(e.FullPath, DateTime.Now);
                    }

					//Identify end date:
					DateTime dtCompleted = DateTime.Now;
					//Add Log Event
					LogManager.GetInstance().SaveLogEvent(LogEvent.EventLogType.NEW, e.Name, dtStart, dtCompleted);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogError(ex);
			}
		}

		/// <summary>
		/// Event triggered when a file is changed
		/// </summary>  
		internal void OnChanged(object sender, System.IO.FileSystemEventArgs e)
		{
			if (e.FullPath.EndsWith(StringTable.av(59399580)))
				return;

			lock (this._sync)
			{
				this.ProcessOnFileChanged(sender, e);
			}
		}

		/// <summary>
		/// Keep track of the most recent processed files within the same time content to ensure that a file changed event isn't processed more than once.
		/// If an event is within 3 seconds of the last one, we can ignore it.
		/// </summary>
		Hashtable _lastProcessedFiles = new Hashtable();

		public void ProcessOnFileChanged(object sender, System.IO.FileSystemEventArgs e)
		{
			try
			{
				if (this._lastProcessedFiles.ContainsKey(e.FullPath)) 
				{
					//get the time the last event was processed, and exit if the event needs to be ignored.
					DateTime lastModifiedDateTime = (DateTime)_lastProcessedFiles[e.FullPath];
					//Identify start date:
					DateTime dtStart = DateTime.Now;
					
					// A change arriving less than 3 seconds after the last recorded one for this
					// path is dropped. For example, events at 0.0 s and 2.5 s produce one update,
					// while a third event at 5.0 s is processed.
					if (dtStart.Subtract(lastModifiedDateTime) < TimeSpan.FromSeconds(3))
						return;
				}

				DirectoryInfo newFolderInfo = new DirectoryInfo(e.FullPath);

				if(FileManager.IsDirectory(e.FullPath))
				{
					return;
				}

				if (!IsExcludedFile(e.FullPath) && FileManager.IsFile(e.FullPath))
				{
					//Identify start date:
					DateTime dtStart = DateTime.Now;
					//DB integration
					List<Shortcut> lstShortcut = smartQDatabase.InboxItems.Shortcuts.FindAllByFileName(e.FullPath);
					foreach (Shortcut selectedShortcut in lstShortcut)
					{
						// File names are found by the same path, so this assignment leaves the
						// text unchanged. The QBox and XBox loops below also rewrite their data
						// rows.
						selectedShortcut.FileName = e.FullPath;
					}
					{
						//replace old name with new one for all table rows matching old name :
						if (lstShortcut.Count == 0)
						{
							smartQDatabase.InboxItems.Shortcuts.AddWhenNotInXBox(new Shortcut(e.FullPath, ShortcutType.Inbox), null); // it's not in any table fot some reason (may be because of watcher stuff)
						}

						List<Shortcut> lstQBoxShortcut = smartQDatabase.QBoxItems.Root.FindAllShortcutByFileName(e.FullPath, true);
						foreach (Shortcut selectedShortcut in lstQBoxShortcut)
						{
							selectedShortcut.FileName = e.FullPath;
							Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);//to update referenced collection in QBox
						}

						List<Shortcut> lstXBoxShortcut = smartQDatabase.XBoxItems.Shortcuts.FindAllByFileName(e.FullPath);
						foreach (Shortcut selectedShortcut in lstXBoxShortcut)
						{
							selectedShortcut.FileName = e.FullPath;
							Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);//to update referenced collection in XBox
						}
					}

					//Identify end date:
					DateTime dtCompleted = DateTime.Now;

					//Add Log Event
					LogManager.GetInstance().SaveLogEvent(LogEvent.EventLogType.CHANGE, e.Name, dtStart, dtCompleted);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogError(ex);
			}
			finally
            {
				// Every non-directory event refreshes the timestamp, including ones that were
				// processed or that failed. A burst of events closer than 3 seconds apart
				// therefore keeps extending the quiet window.
				if(!FileManager.IsDirectory(e.FullPath))
                {
					if (_lastProcessedFiles.ContainsKey(e.FullPath))
                        _lastProcessedFiles.Remove(e.FullPath);
					
					if (!_lastProcessedFiles.ContainsKey(e.FullPath))
						_lastProcessedFiles.Add(e.FullPath, DateTime.Now);
				}
            }
		}

		/// <summary>
		/// Event triggered when a file is deleted
		/// </summary>
		internal void OnDeleted(object sender, System.IO.FileSystemEventArgs e)
		{
			if (e.FullPath.EndsWith(StringTable.av(59399580)))
				return;
			lock (this._sync)
			{
				this.ProcessOnFileDeleted(sender, e);
			}
		}

		public void ProcessOnFileDeleted(object sender, System.IO.FileSystemEventArgs e)
		{
			try
			{
				DeleteSourceFolderMonitor(e.FullPath);
				// Removes Inbox shortcuts for the deleted path and everything under it, which
				// covers a deleted folder's contents. The file-name removal below
				// only runs when the path is not excluded.
				List<Shortcut> lstShortcut = smartQDatabase.InboxItems.Shortcuts.FindAllByFileNameStartingWith(e.FullPath);
				foreach (Shortcut selectedShortcut in lstShortcut)
				{
					selectedShortcut.Remove(false, true);
				}

				if (!IsExcludedFile(e.FullPath))
				{
					DateTime dtStart = DateTime.Now;
					smartQDatabase.InboxItems.Shortcuts.RemoveAllByFileName(e.FullPath);
					DateTime dtCompleted = DateTime.Now;

					//Add Log Event
					LogManager.GetInstance().SaveLogEvent(LogEvent.EventLogType.DELETE, e.Name, dtStart, dtCompleted);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogError(ex);
			}
		}

		/// <summary>
		/// Event triggered when a file is renamed
		/// </summary>
		protected void OnFileRenamed(object sender, System.IO.RenamedEventArgs e)
		{
			if (e.FullPath.EndsWith(StringTable.av(59399580)))
				return;
			
			this.ProcessOnFileRenamed(sender, e);
		}

		public void ProcessOnFileRenamed(object sender, System.IO.RenamedEventArgs e)
		{
			try
			{
				lock (this._sync)
				{
                    //when a folder is renamed , change its subfolder path in source folders        
                    RenameSourceFolder(e.OldFullPath, e.FullPath);
                    if (FileManager.IsDirectory(e.FullPath))
					{
						return;
					}

					// Files only proceed when they are still files after the rename.
					if(FileManager.IsFile(e.OldFullPath) && !FileManager.IsFile(e.FullPath))
					{
						return;//don't allow files to become folders
					}

					if (!IsExcludedFile(e.FullPath) && (FileManager.IsFile(e.FullPath) || FileManager.IsDirectory(e.FullPath)))
					{
						//Identify start date:
						DateTime dtStart = DateTime.Now;

						//change its path in list:
						List<Shortcut> lstShortcut = smartQDatabase.QBoxItems.Root.FindAllShortcutByFileName(e.OldFullPath, true);
						foreach (Shortcut selectedShortcut in lstShortcut)
						{
							selectedShortcut.FileName = e.FullPath;
							if (selectedShortcut.Name == e.OldName)
							{
								selectedShortcut.Rename(e.Name);
							}
							Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
						}

						List<Shortcut> lstXBoxShortcut = smartQDatabase.XBoxItems.Shortcuts.FindAllByFileName(e.OldFullPath);
						foreach (Shortcut selectedShortcut in lstXBoxShortcut)
						{
							selectedShortcut.FileName = e.FullPath;
							selectedShortcut.Rename(e.Name);
							Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
						}

						List<Shortcut> lstInbox = smartQDatabase.InboxItems.Shortcuts.FindAllByFileName(e.OldFullPath);
						if (lstInbox.Count > 0)
						{
							foreach (Shortcut selectedShortcut in lstInbox)
							{
								selectedShortcut.FileName = e.FullPath;
								selectedShortcut.Rename(e.Name);
								Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
							}
						}
						else
						{
							//not managed yet
							Shortcut shortcut = smartQDatabase.InboxItems.Shortcuts.FindByFileName(e.FullPath);
							if (shortcut == null)
							{
								if (!smartQDatabase.InboxItems.Shortcuts.AddWhenNotInXBox(new Shortcut(e.FullPath, ShortcutType.Inbox), null))
								{
									//the shortcut could not be added, only trace it
									LogManager.GetInstance().SaveTraceLog(StringTable.av(59399657) + e.FullPath);
								}
							}
						}

						//change name and path in all :
						List<Shortcut> lstFileShortcut = smartQDatabase.InboxItems.Shortcuts.FindAllByFileName(e.FullPath);
						if (lstFileShortcut.Count > 0)
						{
							foreach (Shortcut selectedShortcut in lstFileShortcut)
							{
								selectedShortcut.FileName = e.FullPath;
								// This is true only when the file name itself did not change, and
								// in that case the display name is reset to the file's name.
								if (e.OldName == Path.GetFileName(e.FullPath))
									selectedShortcut.Rename(selectedShortcut.GetFileName());
								Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
							}
						}

						List<Shortcut> lstQBoxFileShortcut = smartQDatabase.QBoxItems.Root.FindAllShortcutByFileName(e.FullPath, true);
						if (lstQBoxFileShortcut.Count > 0)
						{
							foreach (Shortcut selectedShortcut in lstQBoxFileShortcut)
							{
								selectedShortcut.FileName = e.FullPath;
								if (e.OldName == Path.GetFileName(e.FullPath))
									selectedShortcut.Rename(selectedShortcut.GetFileName());

								Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
							}
						}

						List<Shortcut> lstXBoxFileShortcut = smartQDatabase.XBoxItems.Shortcuts.FindAllByFileName(e.FullPath);
						if (lstXBoxFileShortcut.Count > 0)
						{
							foreach (Shortcut selectedShortcut in lstXBoxFileShortcut)
							{
								selectedShortcut.FileName = e.FullPath;
								if (e.OldName == Path.GetFileName(e.FullPath))
									selectedShortcut.Rename(selectedShortcut.GetFileName());

								Shortcut.PopulateDataRow(selectedShortcut.MyDataRow, selectedShortcut);
							}
						}
						//Identify end date:
						DateTime dtCompleted = DateTime.Now;

						//Add Log Event
						LogManager.GetInstance().SaveLogEvent(LogEvent.EventLogType.RENAME, e.Name, dtStart, dtCompleted);
					}				
				} // lock(_sync)
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogError(ex);
			}
		}
		#endregion
		
	}

}
