/*
 * Keeps a history of the watched folder's subfolders and files in two case-insensitive
 * dictionaries keyed by relative path, plus a logical clock, and compares the live folder against
 * it on each Tick. InitInstance must run first: it fixes the root, the ignore mask and the history
 * path, and it fills the dictionaries and the clock from the history file, which holds the clock
 * value, the folder list and the file list in that order. Tick matches folders by path, and files
 * by path and then by their size-and-write-time key, updating the dictionaries and raising one
 * event per difference. Stop writes the three objects back in the same order, and ResetMetadata
 * rebuilds the history from disk and then calls Stop.
 */
namespace FolderWatcher
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    using DBSettings;
    using DBSharedFolder;

    #endregion Using

    /// <summary>
    /// Compares a folder (with its subfolders) against the history of files and folders stored
    /// in a history file and raises one event per difference. The history is kept as
    /// DBSharedFolder records; every scan that finds a difference advances the logical clock.
    /// </summary>
    public sealed class Watcher
    {
        #region Delegates

        public delegate void DelegateOnInitDone();
        public delegate void DelegateOnError(Exception e);
        public delegate void DelegateOnLog(string message);
        public delegate void DelegateOnNewFileFound(FileInfo fi);
        public delegate void DelegateOnNewFolderFound(DirectoryInfo fi);
        public delegate void DelegateOnFileChanged(FileInfo fi);
        public delegate void DelegateOnItemDeleted(string path);
        public delegate void DelegateOnFileRenamed(string oldName, FileInfo fi);
        public delegate void DelegateOnFileMoved(string folderPath, FileInfo fi);
        public delegate void DelegateOnIgnoreListMatch(FileInfo fi);
        /// <summary>
        /// value is the clock after its increase; total is the number of file and folder records in
        /// the history after the scan.
        /// </summary>
        public delegate void DelegateOnLocalTimeIncreased(int value, int total);

        #endregion Delegates

        #region Events

        /// <summary>
        /// Raised at the end of InitInstance whether or not the history file loaded.
        /// </summary>
        public event DelegateOnInitDone OnInitDone;
        public event DelegateOnError OnError;
        /// <summary>
        /// Carries failures to read or write the history file; OnError carries failures of Tick and
        /// ResetMetadata.
        /// </summary>
        public event DelegateOnError OnSharedFolderError;
        public event DelegateOnLog OnLog;
        public event DelegateOnNewFileFound OnNewFileFound;
        public event DelegateOnNewFolderFound OnNewFolderFound;
        public event DelegateOnFileChanged OnFileChanged;
        public event DelegateOnItemDeleted OnFileDeleted;
        public event DelegateOnItemDeleted OnFolderDeleted;
        public event DelegateOnFileRenamed OnFileRenamed;
        public event DelegateOnFileMoved OnFileMoved;
        /// <summary>
        /// Raised for each ignored file on every Tick, because ignored files never enter the
        /// history and so are met again each time.
        /// </summary>
        public event DelegateOnIgnoreListMatch OnIngnoreListMatch;
        public event DelegateOnLocalTimeIncreased OnLogicalTimeIncreased;

        #endregion Events

        #region Private Members

        /// <summary>
        /// Set only by InitInstance and read by every other public method, so those must run after
        /// it; before that the null reference ends up in OnError or OnSharedFolderError.
        /// </summary>
        private SItem m_Settings;

        /// <summary>
        /// CurrentValue is the logical clock; new and changed records are stamped CurrentValue + 1,
        /// the value the clock reaches when the scan that made them ends.
        /// </summary>
        private SharedLocalTime m_LocalTime = new SharedLocalTime();

        // Keyed by the path relative to the watched folder.
        private Dictionary<string, SharedFile> m_Files = new Dictionary<string, SharedFile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Same keying as m_Files, so "Sub\A" and "sub\a" are one entry.
        /// </summary>
        private Dictionary<string, SharedFolder> m_Folders = new Dictionary<string, SharedFolder>(StringComparer.OrdinalIgnoreCase);

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Takes the folder, its history file and the ignored extensions (comma-separated, such
        /// as "tmp, .bak") and loads the history when the file exists.
        /// </summary>
        public void InitInstance(string folderPath, string historyFilePath, string ignoreExts)
        {
            m_Settings = new SItem();
            // FullName makes the root absolute, matching the FullName values of scanned items, so
            // GetRelativePath can cut the root off by its length: root "C:\Data" and
            // "C:\Data\Sub\x.txt" give "Sub\x.txt".
            m_Settings.Source = new DirectoryInfo(folderPath).FullName;
            m_Settings.IgnoreMask = ignoreExts;
            m_Settings.MetaFolderInfoDataBaseName = historyFilePath;

            // Without a history file the dictionaries stay empty, so the first Tick reports every
            // folder and file as new.
            if (File.Exists(historyFilePath))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(historyFilePath))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The three reads must match the order Stop writes: clock, folder list,
                        // file list; a file in another layout fails a cast and lands in the catch.
                        m_LocalTime.CurrentValue = (int)formatter.Deserialize(stream);
                        foreach (SharedFolder folder in (List<SharedFolder>)formatter.Deserialize(stream))
                        {
                            // A later record with the same relative path replaces an earlier one.
                            m_Folders[folder.RelativeFullName] = folder;
                        }
                        foreach (SharedFile file in (List<SharedFile>)formatter.Deserialize(stream))
                        {
                            m_Files[file.RelativeFullName] = file;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Drops whatever was read before the failure, so a partly read history is not
                    // used as the baseline.
                    m_Files.Clear();
                    m_Folders.Clear();
                    OnSharedFolderError?.Invoke(e);
                }
            }

            OnInitDone?.Invoke();
        }

        /// <summary>
        /// One scan of the folder against the history. A missing file whose size and write time
        /// reappear under a new name is a rename (same folder) or a move (other folder).
        /// </summary>
        public void Tick()
        {
            try
            {
                DirectoryInfo root = new DirectoryInfo(m_Settings.Source);
                OnLog?.Invoke("Scanning " + root.FullName);
                // Each difference adds one; only whether the total is above zero matters, at the
                // end.
                int changes = 0;

                // Folders
                Dictionary<string, DirectoryInfo> folders = new Dictionary<string, DirectoryInfo>(StringComparer.OrdinalIgnoreCase);
                // AllDirectories returns every nested folder but not the root itself, so the root
                // never gets a record.
                foreach (DirectoryInfo di in root.GetDirectories("*", SearchOption.AllDirectories))
                {
                    folders[GetRelativePath(di.FullName)] = di;
                }

                // Folders are matched only by path, so a renamed folder shows up as one deletion
                // and one new folder.
                foreach (KeyValuePair<string, DirectoryInfo> pair in folders)
                {
                    if (!m_Folders.ContainsKey(pair.Key))
                    {
                        m_Folders[pair.Key] = CreateFolder(pair.Value);
                        changes++;
                        OnNewFolderFound?.Invoke(pair.Value);
                    }
                }

                // Iterates over a copy of the keys, because removing from m_Folders while
                // enumerating it would throw.
                foreach (string key in new List<string>(m_Folders.Keys))
                {
                    if (!folders.ContainsKey(key))
                    {
                        m_Folders.Remove(key);
                        changes++;
                        // The folder no longer exists to give a DirectoryInfo, so the absolute
                        // path is rebuilt from the root; files that were inside it are reported by
                        // the file pass.
                        OnFolderDeleted?.Invoke(Path.Combine(root.FullName, key));
                    }
                }

                // Files
                List<FileInfo> added = new List<FileInfo>();
                // Starts as a copy of the whole file history; each file found at its recorded path
                // is taken out, so what remains is the set of sources for renames and moves, and
                // otherwise deletions.
                Dictionary<string, SharedFile> missing = new Dictionary<string, SharedFile>(m_Files, StringComparer.OrdinalIgnoreCase);
                foreach (FileInfo fi in root.GetFiles("*", SearchOption.AllDirectories))
                {
                    // Ignored files skip all matching, so a file already in the history that now
                    // matches the mask stays in missing and is reported as deleted.
                    if (IsIgnored(fi))
                    {
                        OnIngnoreListMatch?.Invoke(fi);
                        continue;
                    }

                    string key = GetRelativePath(fi.FullName);
                    SharedFile file;
                    // An unknown path is held back until the whole folder is scanned, so it can be
                    // matched against every missing file.
                    if (!m_Files.TryGetValue(key, out file))
                    {
                        added.Add(fi);
                        continue;
                    }

                    missing.Remove(key);
                    // A change is seen only through size and last write time: a 2048-byte file
                    // written at ticks T has the key "2048_T", and either value changing alters
                    // it.
                    if (file.HashKey != GetHashKey(fi))
                    {
                        file.HashKey = GetHashKey(fi);
                        file.Modificated = fi.LastWriteTimeUtc;
                        // Stamped with the next clock value, which the increment at the end
                        // reaches because changes is now above zero.
                        file.Time = m_LocalTime.CurrentValue + 1;
                        changes++;
                        OnFileChanged?.Invoke(fi);
                    }
                }

                // Each new path takes the first missing record with the same key, in dictionary
                // order; taking it out of missing stops a second new file from claiming it.
                foreach (FileInfo fi in added)
                {
                    SharedFile file = CreateFile(fi);
                    SharedFile old = null;
                    foreach (SharedFile candidate in missing.Values)
                    {
                        if (candidate.HashKey == file.HashKey)
                        {
                            old = candidate;
                            break;
                        }
                    }

                    // Counts as a change whether it ends up new, renamed or moved.
                    changes++;
                    m_Files[file.RelativeFullName] = file;
                    if (old == null)
                    {
                        OnNewFileFound?.Invoke(fi);
                        continue;
                    }

                    // Removing the old path from both places keeps it from being reported as
                    // deleted below.
                    missing.Remove(old.RelativeFullName);
                    m_Files.Remove(old.RelativeFullName);
                    // The record keeps its Id across the rename or move, and OldName and
                    // OldParentHashKey keep where it came from.
                    file.Id = old.Id;
                    file.OldName = old.Name;
                    file.OldParentHashKey = old.ParentHashKey;
                    // ParentHashKey is the relative folder path, so "Docs\a.txt" to "Docs\b.txt"
                    // is a rename and "Docs\a.txt" to "Archive\b.txt" is a move, even though the
                    // name changed too.
                    if (old.ParentHashKey == file.ParentHashKey)
                    {
                        OnFileRenamed?.Invoke(old.Name, fi);
                    }
                    else
                    {
                        // The move event gets the absolute folder the file left, rebuilt from its
                        // old relative path.
                        OnFileMoved?.Invoke(Path.GetDirectoryName(Path.Combine(root.FullName, old.RelativeFullName)), fi);
                    }
                }

                // Neither found at its path nor matched by key: deleted.
                foreach (SharedFile file in missing.Values)
                {
                    m_Files.Remove(file.RelativeFullName);
                    changes++;
                    OnFileDeleted?.Invoke(Path.Combine(root.FullName, file.RelativeFullName));
                }

                // The clock advances once per scan, however many differences: at clock 5, three
                // new files and a deletion all carry 6 and the clock becomes 6.
                if (changes > 0)
                {
                    m_LocalTime.CurrentValue++;
                    OnLogicalTimeIncreased?.Invoke(m_LocalTime.CurrentValue, m_Files.Count + m_Folders.Count);
                }
            }
            catch (Exception e)
            {
                // An exception ends the scan where it occurred; dictionary updates made so far
                // stay, but the clock does not advance.
                OnError?.Invoke(e);
            }
        }

        /// <summary>
        /// Stores the history in the history file.
        /// </summary>
        public void Stop()
        {
            try
            {
                // GetFullPath lets a bare file name resolve against the working directory, so
                // GetDirectoryName has a folder to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_Settings.MetaFolderInfoDataBaseName)));
                // File.Create replaces any earlier history file.
                using (FileStream stream = File.Create(m_Settings.MetaFolderInfoDataBaseName))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Written in the order InitInstance reads: clock, folder list, file list.
                    formatter.Serialize(stream, m_LocalTime.CurrentValue);
                    formatter.Serialize(stream, new List<SharedFolder>(m_Folders.Values));
                    formatter.Serialize(stream, new List<SharedFile>(m_Files.Values));
                }
            }
            catch (Exception e)
            {
                OnSharedFolderError?.Invoke(e);
            }
        }

        /// <summary>
        /// Rebuilds the history from the folder as it is now and stores it, raising no events
        /// for the differences.
        /// </summary>
        public void ResetMetadata()
        {
            try
            {
                // Records are rebuilt with new Ids, so Ids from the earlier history are not
                // carried over.
                m_Files.Clear();
                m_Folders.Clear();
                DirectoryInfo root = new DirectoryInfo(m_Settings.Source);
                foreach (DirectoryInfo di in root.GetDirectories("*", SearchOption.AllDirectories))
                {
                    m_Folders[GetRelativePath(di.FullName)] = CreateFolder(di);
                }
                foreach (FileInfo fi in root.GetFiles("*", SearchOption.AllDirectories))
                {
                    if (!IsIgnored(fi))
                    {
                        m_Files[GetRelativePath(fi.FullName)] = CreateFile(fi);
                    }
                }
                // One increase matches the CurrentValue + 1 stamps that CreateFolder and
                // CreateFile gave every rebuilt record.
                m_LocalTime.CurrentValue++;
                OnLog?.Invoke("Metadata reset " + root.FullName);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e);
            }

            // Runs after the try, so even after an error the history as rebuilt so far is written.
            Stop();
        }

        #endregion Public Methods

        #region Private Methods

        private string GetRelativePath(string fullPath)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Only the root's length is cut, not its text: root "C:\Data\" trims to 7 characters,
            // "C:\Data\Sub\a.txt" leaves "\Sub\a.txt", and the trim gives "Sub\a.txt"; the root
            // itself gives "".
            return fullPath.Substring(m_Settings.Source.TrimEnd(separators).Length).TrimStart(separators);
        }

        /// <summary>
        /// A file's hash key stands for its content state: size and last write time.
        /// </summary>
        private static string GetHashKey(FileInfo fi)
        {
            // Ticks are taken from the UTC write time, so the key does not shift with the local
            // time zone.
            return fi.Length + "_" + fi.LastWriteTimeUtc.Ticks;
        }

        /// <summary>
        /// Ignored when the extension is in the ignore mask ("exe", ".exe" and "*.exe" all match).
        /// </summary>
        private bool IsIgnored(FileInfo fi)
        {
            if (string.IsNullOrEmpty(m_Settings.IgnoreMask))
            {
                return false;
            }

            // Extension carries a leading dot and is empty for files without one; masks that trim
            // to nothing are skipped, so "", "*" or "." never match such files. "tmp, .bak" yields
            // "tmp" and "bak".
            string ext = fi.Extension.TrimStart('.');
            foreach (string mask in m_Settings.IgnoreMask.Split(','))
            {
                string maskExt = mask.Trim().TrimStart('*', '.');
                if (maskExt.Length > 0 && string.Equals(maskExt, ext, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private SharedFolder CreateFolder(DirectoryInfo di)
        {
            SharedFolder folder = new SharedFolder();
            folder.Id = Guid.NewGuid().ToString();
            folder.Name = di.Name;
            folder.RelativeFullName = GetRelativePath(di.FullName);
            // A folder's HashKey is its relative path, so a child's ParentHashKey equals its
            // parent folder's HashKey.
            folder.HashKey = folder.RelativeFullName;
            // For a top-level folder the parent is the root, which maps to "", so IsInRoot becomes
            // true.
            folder.ParentHashKey = GetRelativePath(di.Parent.FullName);
            folder.IsInRoot = folder.ParentHashKey.Length == 0;
            folder.Modificated = di.LastWriteTimeUtc;
            folder.Time = m_LocalTime.CurrentValue + 1;
            return folder;
        }

        private SharedFile CreateFile(FileInfo fi)
        {
            SharedFile file = new SharedFile();
            file.Id = Guid.NewGuid().ToString();
            file.Name = fi.Name;
            file.RelativeFullName = GetRelativePath(fi.FullName);
            file.HashKey = GetHashKey(fi);
            // A file directly in the root has the DirectoryName of the root, giving "" and
            // IsInRoot true.
            file.ParentHashKey = GetRelativePath(fi.DirectoryName);
            file.IsInRoot = file.ParentHashKey.Length == 0;
            file.Modificated = fi.LastWriteTimeUtc;
            file.Time = m_LocalTime.CurrentValue + 1;
            return file;
        }

        #endregion Private Methods
    }
}
