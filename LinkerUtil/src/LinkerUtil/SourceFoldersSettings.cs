using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;
using System.Data.SQLite;

namespace LinkerUtil
{
	/// <summary>
	/// Helpers for turning mapped drive paths into network share paths.
	/// </summary>
	public static class Pathing
	{
		[DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetConnection(
			[MarshalAs(UnmanagedType.LPTStr)] string localName,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
			ref int length);


		/// <summary>
		/// Returns the path unchanged unless it starts with a drive letter and a colon and is
		/// longer than two characters. "C:" alone is also returned unchanged. Example: if Z: is
		/// mapped to \\server\share, "Z:\docs\a" becomes "\\server\share\docs\a".
		/// </summary>
		public static string GetUNCPath(string originalPath)
		{
			// The API writes the share name into this buffer. The length passed by ref starts at
			// the buffer capacity of 512 characters.
			StringBuilder localPath = new StringBuilder(512);
			int length = localPath.Capacity;

			// Guards the index and the Substring(0, 2) call below against short or non-drive
			// input.
			if (originalPath.Length <= 2 || originalPath[1] != ':')
			{
				return originalPath;
			}

			char letter = originalPath[0];
			if (
				(letter < 'a' || letter > 'z')
				&& (letter < 'A' || letter > 'Z')
				)
			{
				return originalPath;
			}


			// Attempt to get UNC path 
			int result = WNetGetConnection(originalPath.Substring(0, 2), localPath, ref length);
			// Zero means the drive letter is a network connection. Any other result, including for
			// a local drive, leaves the path as it was.
			if (result == 0)
			{
				DirectoryInfo uiPathInfo = new DirectoryInfo(originalPath);
				// GetFullPath resolves segments such as ".." before the root is cut off. The
				// remainder is then joined to the share name.
				string absoluteUIPath = Path.GetFullPath(originalPath);
				string partToCut = Path.GetPathRoot(originalPath);
				string combineToThis = absoluteUIPath.Substring(partToCut.Length);
				return Path.Combine(localPath.ToString().TrimEnd(), combineToThis);
			}

			return originalPath;
		}

		public static bool IsWualaDrive(string path)
		{
			// Only a bare drive root such as "W:\" (three characters) can match, since both folder
			// names are appended straight onto the path.
			if (path.Length == 3 && Directory.Exists(path + "Anschauen (Films)") && Directory.Exists(path + "Ansehen (Videos)"))
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// All methods share the static connection, command and reader fields, so calls on different
	/// instances must not overlap. Each method opens its own connection and closes it in finally.
	/// </summary>
	public sealed class SourceFoldersSettings
	{
		private string mDatabasePath;
		private string mBackupPath;
		private static SQLiteConnection sqlCon;
		private static SQLiteCommand sqlCmd = null;
		private static SQLiteDataReader sqlReader = null;

		public SourceFoldersSettings(string databasePath, string backupPath)
		{
			this.mDatabasePath = databasePath;
			this.mBackupPath = backupPath;
		}

		
		/// <summary>
		/// The different checkbox states from the config window for the check (none, All, Partial)
		/// </summary>
		public enum CheckedState
		{
			None = 0,
			RootOnly = 1,
			RootAndAllChildren = 2,
			RootAndPartialChildren = 3,
			// Passed by the monitor to UpdateSourceFolder, which writes the state of the new item.
			UpdateBoth = 4
		}

		/// <summary>
		/// Represents a source folder item.
		/// </summary>
		public sealed class SourceFolderItem
		{
			private string mPath;
			private string mNetworkPath;
			private bool mIsNetworkPath;
			private CheckedState mCheckedState;

			/// <summary>
			/// The class constructor.
			/// </summary>
			public SourceFolderItem(string path, string networkPath)
			{
				this.mPath = path;
				this.mNetworkPath = networkPath;
				this.mIsNetworkPath = true;
			}

			/// <summary>
			/// The class constructor.
			/// </summary>
			public SourceFolderItem(string path, string networkPath, bool isNetworkPath, string checkedState)
			{
				this.mPath = path;
				this.mNetworkPath = networkPath;
				this.mIsNetworkPath = isNetworkPath;

				// The inserts store the state's enum name, such as RootOnly.
				if (checkedState.ToLower() == "root" || checkedState == CheckedState.RootOnly.ToString())
					this.mCheckedState = CheckedState.RootOnly;
				else if (checkedState.ToLower() == "all" || checkedState == CheckedState.RootAndAllChildren.ToString())
					this.mCheckedState = CheckedState.RootAndAllChildren;
				else if (checkedState.ToLower() == "partial" || checkedState == CheckedState.RootAndPartialChildren.ToString())
					this.mCheckedState = CheckedState.RootAndPartialChildren;
				else
					this.mCheckedState = CheckedState.None;
			}

			/// <summary>
			/// The class constructor.
			/// </summary>
			public SourceFolderItem(string path)
			{
				this.mPath = path;
				this.mNetworkPath = string.Empty;
				this.mIsNetworkPath = false;
			}

			/// <summary>
			/// Gets or sets the Path.
			/// </summary>
			public string Path
			{
				get { return this.mPath; }
				set { this.mPath = value; }
			}

			/// <summary>
			/// Gets or sets the NetworkPath.
			/// </summary>
			public string NetworkPath
			{
				get { return this.mNetworkPath; }
				set { this.mNetworkPath = value; }
			}

			/// <summary>
			/// Gets or sets the IsNetworkPath.
			/// </summary>
			public bool IsNetworkPath
			{
				get { return this.mIsNetworkPath; }
				set { this.mIsNetworkPath = value; }
			}

			/// <summary>
			/// Gets or sets the CheckState.
			/// </summary>
			public CheckedState CheckedState
			{
				get { return this.mCheckedState; }
				set { this.mCheckedState = value; }
			}

		}

		/// <summary>
		/// Represents a list of source folder items.
		/// </summary>
		public sealed class SourceFolderItemList : List<SourceFolderItem>
		{
			/// <summary>
			/// Searches the entire list to find any Item that matches the conditions.
			/// </summary>
			/// <returns></returns>
			public SourceFolderItemList SearchByType(bool isNetworkType)
			{
				SourceFolderItemList lstValues = new SourceFolderItemList();
				// Returns an empty list when nothing matches, never null.
				lstValues.AddRange(this.FindAll(delegate(SourceFolderItem item) { return item.IsNetworkPath == isNetworkType; }));
				return lstValues;
			}

			/// <summary>
			/// Searches the entire list to find any Item that matches the conditions.and return the first fit.
			/// </summary>
			/// <returns></returns>
			public SourceFolderItem SearchSingleByType(bool isNetworkType)
			{
				// Returns null when no item matches.
				return this.Find(delegate(SourceFolderItem item) { return item.IsNetworkPath == isNetworkType; });
			}

			/// <summary>
			/// Searches the entire list to find any Item that matches the conditions.
			/// </summary>
			/// <returns></returns>
			public SourceFolderItemList SearchAllByPath(string path)
			{
				SourceFolderItemList lstValues = new SourceFolderItemList();
				// The comparison ignores case through ToLower. A null path, or an item with a null
				// Path, throws.
				lstValues.AddRange(this.FindAll(delegate(SourceFolderItem item) { return item.Path.ToLower() == path.ToLower(); }));
				return lstValues;
			}

			/// <summary>
			/// Searches the entire list to find any Item that matches the conditions.
			/// </summary>
			/// <returns></returns>
			public SourceFolderItem SearchSingleByPath(string path)
			{
				return this.Find(delegate(SourceFolderItem item) { return item.Path.ToLower() == path.ToLower(); });
			}

			/// <summary>
			/// Searches the entire list to find any Item whose path starts with the given path.
			/// </summary>
			/// <returns></returns>
			public SourceFolderItemList SearchAllByPathStartingWith(string path)
			{
				SourceFolderItemList lstValues = new SourceFolderItemList();
				// A prefix match, so "C:\a" also matches "C:\ab".
				lstValues.AddRange(this.FindAll(delegate(SourceFolderItem item) { return item.Path.ToLower().StartsWith(path.ToLower()); }));
				return lstValues;
			}
		}


		/// <summary>
		/// Save the source folder paths to the SQLite database.
		/// </summary>
		/// <param name="databasePath">The fully qualified path to the sqlite database file.</param>
		/// <param name="lstConfigItems">The list of source folder items.</param>
		public void SaveSourceFolders(string databasePath, SourceFoldersSettings.SourceFolderItemList lstConfigItems)
		{
			// Exceptions are logged and swallowed, so the caller cannot tell whether the save
			// succeeded.
			try
			{
				this.SaveAllSourceFolders(databasePath, lstConfigItems);
				LogManager.GetInstance().SaveTraceLog("[INFO] SourceFoldersSettings create config file with " + lstConfigItems.Count.ToString());
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
		}

		/// <summary>
		/// Load the source folders from the SQLite database.
		/// </summary>
		/// <param name="databasePath">The fully qualified path to the sqlite database file.</param>
		public SourceFoldersSettings.SourceFolderItemList LoadWatchedFolders(string databasePath)
		{
			// Created before the try so that the caller gets an empty list rather than null if
			// reading fails.
			SourceFoldersSettings.SourceFolderItemList lstVirwatchfolderItems = new SourceFolderItemList();
			try
			{
				lstVirwatchfolderItems = this.ReadSourceFolders(databasePath, lstVirwatchfolderItems);
				LogManager.GetInstance().SaveTraceLog("[INFO] ConfigWindowSettings LoadSettings load config file with " + lstVirwatchfolderItems.Count.ToString());
				LogManager.GetInstance().SaveTraceLog("[INFO] SourceFoldersSettings XML Config file loaded");
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogError(ex);
			}
			return lstVirwatchfolderItems;
		}

		/// <summary>
		/// Create a new Source Folder Item.
		/// </summary>

		public void NewSourceFolder(string databasePath, SourceFolderItem sourceFolderItem)
		{
			this.InsertSourceFolder(databasePath, sourceFolderItem);
		}


		/// <summary>
		/// Updates an existing Source Folder Item.
		/// </summary>
		/// <param name="databasePath">The path to the sqlite database file.</param>
		/// <param name="oldSourceFolder">The existing SourceFolderItem</param>
		/// <param name="newSourceFolder">The new SourceFolderItem</param>
		public void UpdateSourceFolder(string databasePath, SourceFolderItem oldSourceFolder, SourceFolderItem newSourceFolder, SourceFoldersSettings.CheckedState checkedState)
		{
			// The checkedState argument is not used. The state written comes from newSourceFolder.
			this.UpdateSourceFolderRecord(databasePath, oldSourceFolder, newSourceFolder);
		}


		/// <summary>
		/// Load an xml file.
		/// </summary>
		/// <param name="path">The fully qualified path and file name.</param>
		/// <param name="xmlSourceFiles">The xml document to load into.</param>
		private bool LoadProjectXml(string path, XmlDocument xmlSourceFiles)
		{
			bool ReadProjectXml = false;

			try
			{
				LogManager.GetInstance().SaveTraceLog("[INFO] SourceFoldersSettings LoadSettings Config file loaded from: " + path);
				xmlSourceFiles.Load(path);
				ReadProjectXml = true;
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
				ReadProjectXml = false;
			}

			return ReadProjectXml;
		}

		/// <summary>
		/// Remove a Source Folder.
		/// </summary>
		/// <param name="sqliteDatabasePath">The path to the sqlite database file.</param>
		/// <param name="sourceFolder">The SourceFolderItem</param>
		public void RemoveSourceFolder(string sqliteDatabasePath, SourceFolderItem sourceFolder)
		{
			sqlCon = new SQLiteConnection();
			// Single quotes are doubled before the paths are placed in SQL text, as SQLite
			// literals require.
			sqlCon.ConnectionString = "Data Source=" + sqliteDatabasePath + ";Version=3;";

			try
			{
				sqlCon.Open();
				sqlCmd = new SQLiteCommand();
				sqlCmd.Connection = sqlCon;

				// Network folders are looked up by their NetworkPath in the NetworkPath column.
				// Local folders are looked up by Path.
				if (sourceFolder.IsNetworkPath)
				{
					//the drive is a network drive.
					//check if the Network path is already included
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE NetworkPath='" + sourceFolder.NetworkPath.Replace("'", "''") + "'";

					// The delete only runs when a matching row exists, so removing an unknown
					// folder does nothing.
					if (sqlCmd.ExecuteScalar() != null)
					{
						//Key already exist
						sqlCmd.CommandText = "DELETE FROM tblSourceFolders Where NetworkPath = '" + sourceFolder.NetworkPath.Replace("'", "''") + "'";
						sqlCmd.ExecuteNonQuery();
					}
				}
				else
				{
					//The Folder is not a network folder
					//check if the Normal path is already included
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE Path='" + sourceFolder.Path.Replace("'", "''") + "'";

					if (sqlCmd.ExecuteScalar() != null)
					{
						//Key already exist
						sqlCmd.CommandText = "DELETE FROM tblSourceFolders Where Path = '" + sourceFolder.Path.Replace("'", "''") + "'";
						sqlCmd.ExecuteNonQuery();
					}
				}

			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				if (sqlCmd != null)
					sqlCmd.Dispose();
				sqlCon.Close();
			}
		}



		/// <summary>
		/// Write the source folders to a SQLite database.
		/// </summary>
		/// <param name="databasePath">The fully qualified path to the sqlite database file.</param>
		/// <param name="lstConfigItems">The list of source folder items.</param>
		internal void SaveAllSourceFolders(string databasePath, SourceFolderItemList lstConfigItems)
		{
			sqlCon = new SQLiteConnection();
			sqlCon.ConnectionString = "Data Source=" + databasePath + ";Version=3;";

			try
			{
				sqlCon.Open();
				sqlCmd = new SQLiteCommand();
				sqlCmd.Connection = sqlCon;

				//create table if it does not exist
				sqlCmd.CommandText = "CREATE TABLE IF NOT EXISTS tblSourceFolders (Id INTEGER PRIMARY KEY NOT NULL, Path NVARCHAR(512) UNIQUE, NetworkPath NVARCHAR(512), IsNetworkPath BOOL DEFAULT 0, CheckedState NVARCHAR(16))";
				sqlCmd.ExecuteNonQuery();

				//if there are no config items in database 
				//create a default Config item on it an save it.
				sqlCmd.CommandText = "SELECT COUNT(*) FROM tblSourceFolders";
				if (sqlCmd != null)
				{
					// COUNT(*) comes back as a long, hence the cast. An empty table gets one
					// placeholder row with an empty Path.
					if ((long)sqlCmd.ExecuteScalar() == 0)
					{
						sqlCmd.CommandText = "INSERT INTO tblSourceFolders (Path, NetworkPath, IsNetworkPath,CheckedState) VALUES ('', '', 0, '')";
						sqlCmd.ExecuteNonQuery();
					}
				}


				//Save the settings to the database table.
				//The path must be replaced (' in '' to avoid a SQLite error while saving the settings!
				foreach (var item in lstConfigItems)
				{
					//check if the path is already included
					if (item.IsNetworkPath)
					{
						//the folder is a network folder
						sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE NetworkPath='" + item.NetworkPath.Replace("'", "''") + "'";
					}
					else
					{
						sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE Path='" + item.Path.Replace("'", "''") + "'";
					}

					// The try is per item, so one failing row is logged with its SQL and the loop
					// moves on to the next item.
					try
					{
						// Existing rows are left as they are. This method only adds missing
						// folders and never updates them.
						if (sqlCmd.ExecuteScalar() != null)
						{
							//Key already exist
						}
						else
						{
							//Key does not exist
							sqlCmd.CommandText = "INSERT INTO tblSourceFolders (Path, NetworkPath, IsNetworkPath, CheckedState) VALUES ('" +
							 item.Path.Replace("'", "''") + "', '" + item.NetworkPath.Replace("'", "''") + "', '" + item.IsNetworkPath + "', '" + item.CheckedState.ToString() + "')";
							sqlCmd.ExecuteNonQuery();
						}
					}
					catch (Exception ex)
					{
						LogManager.GetInstance().SaveTraceLog("[ERROR] SQLite Command: " + sqlCmd.CommandText);
						LogManager.GetInstance().SaveLogException(ex);
					}

					// Lets the form process messages between rows, so a long list does not freeze
					// the window.
					System.Windows.Forms.Application.DoEvents();
				}

			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				if (sqlCmd != null)
					sqlCmd.Dispose();
				sqlCon.Close();
			}
		}

		/// <summary>
		/// Inserts a new Source Folder Item into the database.
		/// </summary>
		/// <param name="databasePath">The path to the sqlite database file.</param>
		/// <param name="sourceFolderItem">The SourceFolderItem to save</param>
		internal void InsertSourceFolder(string databasePath, SourceFolderItem sourceFolderItem)
		{
			sqlCon = new SQLiteConnection();
			sqlCon.ConnectionString = "Data Source=" + databasePath + ";Version=3;";

			try
			{
				sqlCon.Open();
				sqlCmd = new SQLiteCommand();
				sqlCmd.Connection = sqlCon;

				//if there are no config items in database 
				//create a default Config item on it an save it.
				sqlCmd.CommandText = "SELECT COUNT(*) FROM tblSourceFolders";
				if (sqlCmd != null)
				{
					// Adds the same placeholder row as SaveAllSourceFolders when the table is
					// empty.
					if ((long)sqlCmd.ExecuteScalar() == 0)
					{
						sqlCmd.CommandText = "INSERT INTO tblSourceFolders (Path, NetworkPath, IsNetworkPath, CheckedState) VALUES ('', '', 0, '')";
						sqlCmd.ExecuteNonQuery();
					}
				}

				//check if the path is already included
				if (sourceFolderItem.IsNetworkPath)
				{
					//the folder is a network folder
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE NetworkPath='" + sourceFolderItem.NetworkPath.Replace("'", "''") + "'";
				}
				else
				{
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE Path='" + sourceFolderItem.Path.Replace("'", "''") + "'";
				}

				// An insert only happens when no row with that key exists, so adding the same
				// folder twice keeps one row.
				if (sqlCmd.ExecuteScalar() == null)
				{
					//Key Path does not exist
					sqlCmd.CommandText = "INSERT INTO tblSourceFolders (Path, NetworkPath, IsNetworkPath, CheckedState) VALUES ('" +
					 sourceFolderItem.Path.Replace("'", "''") + "', '" + sourceFolderItem.NetworkPath.Replace("'", "''") + "', '" + sourceFolderItem.IsNetworkPath + "', '" + sourceFolderItem.CheckedState.ToString() + "')";
					sqlCmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				if (sqlCmd != null)
					sqlCmd.Dispose();
				sqlCon.Close();
			}
		}

		/// <summary>
		/// Updates an existing Source Folder Item in the database.
		/// </summary>
		/// <param name="databasePath">The path to the sqlite database file.</param>
		/// <param name="oldSourceFolder">The existing SourceFolderItem</param>
		/// <param name="newSourceFolder">The new SourceFolderItem</param>
		internal void UpdateSourceFolderRecord(string databasePath, SourceFolderItem oldSourceFolder, SourceFolderItem newSourceFolder)
		{
			sqlCon = new SQLiteConnection();
			sqlCon.ConnectionString = "Data Source=" + databasePath + ";Version=3;";

			try
			{
				sqlCon.Open();
				sqlCmd = new SQLiteCommand();
				sqlCmd.Connection = sqlCon;

				//if there are no config items in database 
				//create a default Config item on it an save it.
				sqlCmd.CommandText = "SELECT COUNT(*) FROM tblSourceFolders";
				if (sqlCmd != null)
				{
					if ((long)sqlCmd.ExecuteScalar() == 0)
					{
						sqlCmd.CommandText = "INSERT INTO tblSourceFolders (Path, NetworkPath, IsNetworkPath, CheckedState) VALUES ('', '', 0, '')";
						sqlCmd.ExecuteNonQuery();
					}
				}

				//check if the path is already included
				if (oldSourceFolder.IsNetworkPath)
				{
					//the old source folder uses UNC
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE NetworkPath='" + oldSourceFolder.NetworkPath.Replace("'", "''") + "'";
				}
				else
				{
					//the old source folder is normal path
					sqlCmd.CommandText = "SELECT Path FROM tblSourceFolders WHERE Path='" + oldSourceFolder.Path.Replace("'", "''") + "'";
				}

				// The lookup uses NetworkPath for network folders. The UPDATE always matches on
				// the old Path, and nothing changes when the lookup finds no row.
				if (sqlCmd.ExecuteScalar() != null)
				{
					//Key Path exists
					sqlCmd.CommandText = "UPDATE tblSourceFolders SET Path='" + newSourceFolder.Path.Replace("'", "''")
					+ "',NetworkPath='" + newSourceFolder.NetworkPath.Replace("'", "''")
					+ "',IsNetworkPath='" + newSourceFolder.IsNetworkPath
					+ "',CheckedState='" + newSourceFolder.CheckedState.ToString()
					+ "'"
					+ " WHERE Path='" + oldSourceFolder.Path.Replace("'", "''") + "';";
					sqlCmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				if (sqlCmd != null)
					sqlCmd.Dispose();
				sqlCon.Close();
			}
		}


		/// <summary>
		/// Read the source folders from a SQLite database.
		/// </summary>
		/// <param name="databasePath">The fully qualified path to the sqlite database file.</param>
		/// <param name="lstConfigItems">The list of source folder items.</param>
		internal SourceFolderItemList ReadSourceFolders(string databasePath, SourceFolderItemList lstConfigItems)
		{
			sqlCon = new SQLiteConnection();
			// New=False means an existing database file is expected.
			sqlCon.ConnectionString = "Data Source=" + databasePath + ";Version=3;New=False;Compress=True;";

			try
			{
				sqlCon.Open();
				sqlCmd = new SQLiteCommand();
				sqlCmd.Connection = sqlCon;

				sqlCmd.CommandText = "SELECT * FROM tblSourceFolders";
				sqlReader = sqlCmd.ExecuteReader();

				if (sqlReader.HasRows)
				{
					while (sqlReader.Read())
					{
						// Column 3 must hold text that Boolean.Parse accepts, such as the "True"
						// or "False" written by the inserts. A value that fails to parse throws,
						// which ends the loop, and the items read before it are returned.
						bool WatchedFolderIsNetworkPath = Boolean.Parse(sqlReader[3].ToString());
						// The placeholder row is read like any other row, so the list can contain
						// an item with an empty Path.
						SourceFolderItem ConfigItem = new SourceFolderItem(sqlReader[1].ToString(), sqlReader[2].ToString(), WatchedFolderIsNetworkPath, sqlReader[4].ToString());
						if (ConfigItem != null)
							lstConfigItems.Add(ConfigItem);
					}
				}
				sqlReader.Close();
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				if (sqlCmd != null)
					sqlCmd.Dispose();
				sqlCon.Close();
			}
			// Returns the same list that was passed in, with the rows appended to it.
			return lstConfigItems;
		}

	}
}
