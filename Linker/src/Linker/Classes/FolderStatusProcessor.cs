/*
 * Compares each watched folder with its stored history file, or resets that history, by driving
 * one Watcher per folder. ProcessStatusOfWatchedFolders first gathers the folders: either the
 * given path alone, or the list from the sender's Monitor filtered through ConfigHelper. It then
 * joins the sender's excluded extensions into one string. For each folder it wires a new Watcher's
 * events, initialises it, and runs either one Tick followed by Stop or ResetMetadata. The action
 * fixed at construction decides which folders are skipped and whether created, changed and deleted
 * files are forwarded to the Monitor's OnCreated, OnChanged and OnDeleted handlers, while every
 * other event only produces status text for PutStatus.
 */
namespace Linker.Classes
{
    #region Using

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Collections.Specialized;

    using Linker;
    using Linker.Forms;
    using LinkerUtil;

    using FolderWatcher;

    #endregion Using

    public sealed class FolderStatusProcessor
    {
        #region Private Members

        /// <summary>
        /// Supplies the Monitor that receives forwarded file events and the excluded extension
        /// list, so it must be non-null before ProcessStatusOfWatchedFolders runs.
        /// </summary>
        private FrmTrayBar m_sender;

        /// <summary>
        /// Replaced by a new Watcher for every processed folder, so after a run it holds only the
        /// last folder's instance.
        /// </summary>
        private Watcher m_InstanceFolderWatcher;

        /// <summary>
        /// Compare enables forwarding to the Monitor, and both Compare and Reset skip folders that
        /// have no history file yet.
        /// </summary>
        private FolderStatusAction m_Action;

        #endregion Private Members

        #region Constructor

        public FolderStatusProcessor(FrmTrayBar sender, FolderStatusAction action)
        {
            m_sender = sender;
            m_Action = action;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// reset picks the Watcher operation (ResetMetadata instead of Tick and Stop) independently
        /// of m_Action; a non-empty folderPath processes just that folder and bypasses the
        /// configured list.
        /// </summary>
        public void ProcessStatusOfWatchedFolders(bool reset, string folderPath)
        {
            SourceFoldersSettings.SourceFolderItemList lst = null;
            StringCollection _AfterApplyNoLinker = null;

            if (!string.IsNullOrEmpty(folderPath))
            {
                _AfterApplyNoLinker = new StringCollection();
                _AfterApplyNoLinker.Add(folderPath);
            }
            else
            {
                // Any failure while reading the source folder list is logged. The list then
                // stays null and nothing is processed.
                try
                {
                    lst = m_sender.Monitor.ListSourceFolders;
                    _AfterApplyNoLinker = ConfigHelper.RemoveItemsNoLinkerYes(lst, true);
                }
                catch (Exception ex)
                {
                    LogManager.GetInstance().SaveLogException(ex);
                }
            }

            string[] ignoreFileExtensions = null;
            ignoreFileExtensions = m_sender.GetExcludedFiles();

            string ignoreExts = string.Empty;

            if (ignoreFileExtensions != null && ignoreFileExtensions.Length > 0)
            {
                foreach (string ext in ignoreFileExtensions)
                {
                    ignoreExts += ext + ", ";
                }

                // Example: {".tmp", ".bak"} builds ".tmp, .bak, " and the Trim strips the trailing
                // comma and space, giving ".tmp, .bak"; Trim works on both ends, so leading commas
                // or spaces of the first entry are removed too.
                ignoreExts = ignoreExts.Trim(new char[] { ',', ' ' });
            }

            // A null collection, left by a failed read of the folder list, or an empty one ends
            // the method without creating any Watcher.
            if (_AfterApplyNoLinker != null && _AfterApplyNoLinker.Count > 0)
            {
                for (int i = 0; i < _AfterApplyNoLinker.Count; ++i)
                {
                    // The same application data folder is used for every watched folder.
                    string progDataAbsPath = Environment.GetFolderPath(
                        Environment.SpecialFolder.ApplicationData) + @"\" + General.ApplicationName;

                    // The history file is named after the folder path's string hash code, so a
                    // path hashing to -12345 uses "-12345.ignore" in that folder; this path is
                    // handed to InitInstance below.
                    string hashHistoryFilePath = progDataAbsPath + @"\" + _AfterApplyNoLinker[i].GetHashCode().ToString() + ".ignore";

                    // Compare and Reset need an existing history file and skip the folder without
                    // one, while any other action carries on and passes the absent path to the
                    // Watcher.
                    if ((m_Action == FolderStatusAction.Compare || m_Action == FolderStatusAction.Reset)
                        && !File.Exists(hashHistoryFilePath))
                    {
                        continue;
                    }

                    // Handlers are attached before InitInstance and Tick because events raised
                    // during those calls reach only subscribers already present.
                    m_InstanceFolderWatcher = new Watcher();
                    m_InstanceFolderWatcher.OnInitDone += () => PutStatus ("...");
                    m_InstanceFolderWatcher.OnSharedFolderError += new Watcher.DelegateOnError(InstanceFolderWatcher_OnSharedFolderError);
                    m_InstanceFolderWatcher.OnLog += new Watcher.DelegateOnLog(PutStatus);
                    m_InstanceFolderWatcher.OnNewFileFound +=
                        new Watcher.DelegateOnNewFileFound(InstanceFolderWatcher_OnNewFileFound);

                    m_InstanceFolderWatcher.OnNewFolderFound +=
                        (DirectoryInfo fi) =>
                    {
                        if (m_Action == FolderStatusAction.Compare)
                        {
                            PutStatus(string.Format("New folder found... {0}", fi.FullName));
                        }
                    };

                    m_InstanceFolderWatcher.OnFileRenamed +=
                        new Watcher.DelegateOnFileRenamed(InstanceFolderWatcher_OnFileRenamed);

                    m_InstanceFolderWatcher.OnFileDeleted +=
                        (string filePath) =>
                    {
                        if (m_Action == FolderStatusAction.Compare)
                        {
                            PutStatus(string.Format("File deleted... {0}", filePath));

                            // The deletion is reshaped into the FileSystemEventArgs form the
                            // Monitor's handlers take, with directory and file name split from the
                            // full path, and passed with this object as sender.
                            FileSystemEventArgs e =
                                new FileSystemEventArgs(
                                WatcherChangeTypes.Deleted,
                                Path.GetDirectoryName(filePath),
                                Path.GetFileName(filePath)
                                );

                            m_sender.Monitor.OnDeleted(this, e);
                        }
                    };

                    m_InstanceFolderWatcher.OnFolderDeleted +=
                        (string deletedFolderPath) =>
                    {
                        if (m_Action == FolderStatusAction.Compare)
                        {
                            PutStatus("Folder deleted... " + deletedFolderPath);
                        }
                    };

                    m_InstanceFolderWatcher.OnFileMoved +=
                        new Watcher.DelegateOnFileMoved(InstanceFolderWatcher_OnFileMoved);

                    m_InstanceFolderWatcher.OnFileChanged +=
                        new Watcher.DelegateOnFileChanged(InstanceFolderWatcher_OnFileChanged);

                    m_InstanceFolderWatcher.OnLogicalTimeIncreased +=
                        new Watcher.DelegateOnLocalTimeIncreased(InstanceFolderWatcher_OnLocalTimeIncreased);

                    m_InstanceFolderWatcher.OnIngnoreListMatch +=
                        (FileInfo fi) =>
                    {
                        PutStatus(string.Format("Ignore list match..., {0}", fi.Name));
                    };

                    m_InstanceFolderWatcher.OnError +=
                        new Watcher.DelegateOnError(InstanceFolderWatcher_OnError);

                    m_InstanceFolderWatcher.InitInstance(_AfterApplyNoLinker[i], hashHistoryFilePath, ignoreExts);

                    // Without reset the watcher scans once via Tick and is then stopped; with
                    // reset only ResetMetadata runs and Stop is not called.
                    if (!reset)
                    {
                        m_InstanceFolderWatcher.Tick();
                        m_InstanceFolderWatcher.Stop();
                    }
                    else
                    {
                        m_InstanceFolderWatcher.ResetMetadata();
                    }
                }
            }
        }

        /// <summary>
        /// Calculate MD5 hash
        /// </summary>
        public string GetMD5Hash(string _textToHash)
        {
            // Null or empty input returns an empty string instead of a hash.
            if (string.IsNullOrEmpty(_textToHash))
            {
                return string.Empty;
            }

            // Compute MD5 Hash

            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();

            // Encoding.Default depends on the platform and system settings, so the same text can
            // produce different bytes, and a different hash, on differently configured machines.
            byte[] bs = System.Text.Encoding.Default.GetBytes(_textToHash);

            bs = x.ComputeHash(bs);

            // BitConverter.ToString renders the 16 digest bytes as uppercase hex pairs joined by
            // hyphens, 47 characters in all (32 digits plus 15 hyphens).
            string s = BitConverter.ToString(bs);

            // Return resulting hash string

            return s;
        }

        #endregion Public Methods

        #region Private Methods

        private void InstanceFolderWatcher_OnSharedFolderError(Exception e)
        {
            PutStatus(e.Message);
        }

        private void InstanceFolderWatcher_OnLocalTimeIncreased(int value, int total)
        {
            PutStatus("Time increased...");
        }

        private void InstanceFolderWatcher_OnError(Exception e)
        {
            PutStatus(e.Message);
        }

        private void InstanceFolderWatcher_OnFileChanged(FileInfo fi)
        {
            // Like the new-file and delete handlers, this acts only in Compare mode, where the
            // change becomes a Changed event for the Monitor.
            if (m_Action == FolderStatusAction.Compare)
            {
                PutStatus("File changed... " + fi.FullName);
                FileSystemEventArgs e =
                    new FileSystemEventArgs(
                    WatcherChangeTypes.Changed,
                    Path.GetDirectoryName(fi.FullName),
                    fi.Name
                    );

                m_sender.Monitor.OnChanged(this, e);
            }
        }

        private void InstanceFolderWatcher_OnFileMoved(string folderPath, FileInfo fi)
        {
            // Moves and renames only produce status text; the Monitor receives no event for them.
            if (m_Action == FolderStatusAction.Compare)
            {
                PutStatus(string.Format("File moved... From {0} to {1}", folderPath, fi.FullName));
            }
        }

        private void InstanceFolderWatcher_OnFileRenamed(string oldName, FileInfo fi)
        {
            if (m_Action == FolderStatusAction.Compare)
            {
                PutStatus(string.Format("File renamed... From {0} to {1}", oldName, fi.FullName));
            }
        }

        /// <summary>
        /// New file found...
        /// </summary>
        private void InstanceFolderWatcher_OnNewFileFound(FileInfo fi)
        {
            if (m_Action == FolderStatusAction.Compare)
            {
                PutStatus(string.Format("New file found... {0}", fi.FullName));
                FileSystemEventArgs e =
                    new FileSystemEventArgs(
                    WatcherChangeTypes.Created,
                    Path.GetDirectoryName(fi.FullName),
                    fi.Name
                    );

                m_sender.Monitor.OnCreated(this, e);
            }
        }

        private static void InstanceFolderWatcher_OnInitFailed(Exception e)
        {
        }

        private void PutStatus(string message)
        {
        }

        #endregion Private Methods
    }
}
