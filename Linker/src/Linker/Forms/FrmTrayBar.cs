using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using LinkerUtil;
using Linker.Classes;

namespace Linker.Forms
{
    /// <summary>
    /// The program's own window. It stays out of sight, owns the tray icon and its menu, starts
    /// the licence check, the database and the folder monitor, and opens the other windows.
    /// </summary>
    public class FrmTrayBar : Form
    {
        #region Members

        # region Internal

        internal LicenseInfo license;
        /// <summary>
        /// Imports the old XML database into SQLite; the ProgressDialog advances while it is busy.
        /// </summary>
        internal BackgroundWorker importWorker;
        /// <summary>
        /// Runs the offline comparison of the watched folders after start.
        /// </summary>
        internal BackgroundWorker monitorWorker;
        /// <summary>
        /// Set while the settings window is open; no offline comparison starts then.
        /// </summary>
        internal bool comparisonSuppressed;

        # endregion /Internal

        # region Private

        private string _databasePath;
        private string _logFilePath;
        private Linker.Monitor.Monitor _monitor;
        private FrmMain _frmMain;
        private SplashScreen _splashScreen;
        private ProgressDialog _progressDialog;
        private SystemTray _systemTray;
        private bool _exiting;

        private IContainer components = null;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem miOpen;
        private ToolStripMenuItem miSettings;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem miExit;

        # endregion /Private

        #endregion /Members

        #region Constructors

        public FrmTrayBar()
        {
            this.InitializeComponent();

            // The tray icon exists before the database is loaded, as loading shows the Inbox
            // count on it.
            this._systemTray = new SystemTray(this.components, this.trayMenu);
            this._systemTray.NotifyIcon.DoubleClick += new EventHandler((object s, EventArgs a) =>
            {
                this.OpenMainForm();
            });
        }

        #endregion /Constructors

        #region Properties

        public LinkerUserSettings.UserAppSettings UserAppSettings
        {
            get { return LinkerUserSettings.UserAppSettings.GetInstance(); }
        }

        /// <summary>
        /// config.sql in the program's data folder
        /// </summary>
        public string DatabasePath
        {
            get { return this._databasePath; }
        }

        /// <summary>
        /// Global.log in the program's data folder
        /// </summary>
        public string LogFilePath
        {
            get { return this._logFilePath; }
        }

        public Linker.Monitor.Monitor Monitor
        {
            get { return this._monitor; }
        }

        /// <summary>
        /// Setting it to true closes the splash screen.
        /// </summary>
        internal bool CloseSplashScreen
        {
            get { return this._splashScreen == null; }
            set
            {
                if (value && this._splashScreen != null)
                {
                    this._splashScreen.Close();
                    this._splashScreen = null;
                }
            }
        }

        #endregion /Properties

        #region Methods

        # region Public

        /// <summary>
        /// Starts watching the stored source folders.
        /// </summary>
        public void StartMonitor()
        {
            this._monitor = new Linker.Monitor.Monitor(this, this.DatabasePath, this.LogFilePath, this.GetExcludedFiles());
        }

        /// <summary>
        /// Stops watching. A Save pass then stores each watched folder as it is now, so the next
        /// offline comparison finds what changes after this.
        /// </summary>
        public void StopMonitor()
        {
            if (this._monitor == null)
                return;

            this._monitor.DisableWatchers();

            try
            {
                new FolderStatusProcessor(this, FolderStatusAction.Save).ProcessStatusOfWatchedFolders(false, null);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// The settings' excluded files, one pattern per comma-separated entry.
        /// </summary>
        public string[] GetExcludedFiles()
        {
            string excludedFiles = this.UserAppSettings.ExcludedFiles;

            if (string.IsNullOrEmpty(excludedFiles))
                return new string[0];

            return excludedFiles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pattern => pattern.Trim())
                .Where(pattern => pattern.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Folders in the new list that were not watched before get a Save pass, which gives the
        /// offline comparison their history.
        /// </summary>
        public void CompareSourceFolders(SourceFoldersSettings.SourceFolderItemList newList, SourceFoldersSettings.SourceFolderItemList oldList)
        {
            foreach (SourceFoldersSettings.SourceFolderItem folder in newList)
            {
                if (oldList.Find(item => item.Path == folder.Path) == null)
                {
                    try
                    {
                        new FolderStatusProcessor(this, FolderStatusAction.Save).ProcessStatusOfWatchedFolders(false, folder.Path);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetInstance().SaveLogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the user settings, trying again a few times while the settings file is busy.
        /// </summary>
        public bool SaveSettingsWithRetry(bool showError)
        {
            for (int attempt = 0; attempt < 3; attempt++)
            {
                if (this.UserAppSettings.Save())
                    return true;

                Thread.Sleep(500);
            }

            LogManager.GetInstance().SaveTraceLog("FrmTrayBar / SaveSettingsWithRetry - settings not saved");

            if (showError)
                MessageBox.Show("The settings could not be saved.", General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return false;
        }

        /// <summary>
        /// Shows the main window, creating it on first use.
        /// </summary>
        public void OpenMainForm()
        {
            this.EnsureMainForm();

            this._frmMain.Show();

            if (this._frmMain.WindowState == FormWindowState.Minimized)
                this._frmMain.WindowState = FormWindowState.Normal;

            this._frmMain.Activate();
        }

        # endregion /Public

        # region Private

        private void EnsureMainForm()
        {
            if (this._frmMain == null || this._frmMain.IsDisposed)
                this._frmMain = new FrmMain(this);
        }

        /// <summary>
        /// Licence, settings, database and monitor, in this order.
        /// </summary>
        private void StartApplication()
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + General.ApplicationName;

            // SQLite does not create the folder of its files.
            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);

            this._databasePath = dataFolder + "\\config.sql";
            this._logFilePath = dataFolder + "\\Global.log";
            LogManager.GetInstance().LogFilePath = this._logFilePath;

            // Settings read from nothing keep zero sizes and empty paths; the first start gives
            // them the defaults of Reset.
            if (this.UserAppSettings.MainWindowSize.IsEmpty)
            {
                this.UserAppSettings.Reset();
                this.SaveSettingsWithRetry(false);
            }

            this.license = new LicenseInfo();
            this.license.CheckTrialStatus();
            General.IsLicenseValid = this.license.IsValid;

            // The old XML database is imported only into a new SQLite file.
            bool importXml = File.Exists(SmartQDatabase.SmartQDatabase.GetInstance().DatabaseXmlPath) && !File.Exists(this._databasePath);

            SmartQStorage.EnsureDatabase(this._databasePath);
            SmartQStorage.UpgradeSchema(this._databasePath);

            if (importXml)
            {
                this.CloseSplashScreen = true;

                this._progressDialog = new ProgressDialog(this, false);
                this.importWorker.RunWorkerAsync();
                this._progressDialog.ShowDialog();
            }

            SmartQDatabase.SmartQDatabase.LoadFromDatabase(this._databasePath);

            // Without a valid licence the monitor stays stopped.
            if (this.license.IsValid)
            {
                this.StartMonitor();

                if (!this.comparisonSuppressed)
                    this.monitorWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stops the monitor, saves the settings and ends the program.
        /// </summary>
        private void ExitApplication()
        {
            if (this._exiting)
                return;

            this._exiting = true;

            if (this.monitorWorker.IsBusy)
                this.monitorWorker.CancelAsync();

            this.StopMonitor();
            this.SaveSettingsWithRetry(false);

            this._systemTray.NotifyIcon.Visible = false;

            Application.Exit();
        }

        # endregion /Private

        #endregion /Methods

        #region Events

        private void FrmTrayBar_Load(object sender, EventArgs e)
        {
            this._splashScreen = new SplashScreen();
            this._splashScreen.opacity = 255;
            this._splashScreen.Show();
            Application.DoEvents();

            try
            {
                this.StartApplication();
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }

            this.CloseSplashScreen = true;
        }

        /// <summary>
        /// WM_USER + 1: a second launch asks for the main window. WM_CLOSE: the program ends.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == General.WM_USER + 1)
            {
                this.OpenMainForm();
                return;
            }

            // Once exiting, WM_CLOSE closes the window as usual.
            if (m.Msg == General.WM_CLOSE && !this._exiting)
            {
                this.ExitApplication();
                return;
            }

            base.WndProc(ref m);
        }

        #endregion /Events

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.importWorker = new System.ComponentModel.BackgroundWorker();
            this.monitorWorker = new System.ComponentModel.BackgroundWorker();
            this.trayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayMenu
            // 
            this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOpen,
            this.miSettings,
            this.toolStripSeparator1,
            this.miExit});
            this.trayMenu.Name = "trayMenu";
            // 
            // miOpen
            // 
            this.miOpen.Font = new System.Drawing.Font(this.miOpen.Font, System.Drawing.FontStyle.Bold);
            this.miOpen.Name = "miOpen";
            this.miOpen.Text = "Open " + General.ApplicationName;
            this.miOpen.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.OpenMainForm();
            });
            // 
            // miSettings
            // 
            this.miSettings.Name = "miSettings";
            this.miSettings.Text = "Settings";
            this.miSettings.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                // The settings need the main window; closing them opens it again.
                this.EnsureMainForm();
                new FrmSettings(this, this._frmMain).Show();
            });
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.ExitApplication();
            });
            // 
            // importWorker
            // 
            this.importWorker.DoWork += new System.ComponentModel.DoWorkEventHandler((object s, DoWorkEventArgs a) =>
            {
                string xmlPath = SmartQDatabase.SmartQDatabase.GetInstance().DatabaseXmlPath;

                SmartQStorage.ExportXml(xmlPath, this._databasePath, this._progressDialog);
                SmartQStorage.ImportXml(xmlPath, this._databasePath, this._progressDialog);
            });
            this.importWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs a) =>
            {
                if (a.Error != null)
                    LogManager.GetInstance().SaveLogException(a.Error);

                this._progressDialog.Close();
            });
            // 
            // monitorWorker
            // 
            this.monitorWorker.WorkerSupportsCancellation = true;
            this.monitorWorker.DoWork += new System.ComponentModel.DoWorkEventHandler((object s, DoWorkEventArgs a) =>
            {
                if (this.monitorWorker.CancellationPending)
                {
                    a.Cancel = true;
                    return;
                }

                new FolderStatusProcessor(this, FolderStatusAction.Compare).ProcessStatusOfWatchedFolders(false, null);
            });
            this.monitorWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs a) =>
            {
                if (a.Error != null)
                    LogManager.GetInstance().SaveLogException(a.Error);
            });
            // 
            // FrmTrayBar
            // 
            // The window stays out of sight; a second launch finds it by its title.
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = AppResources.MainIcon;
            this.Location = new System.Drawing.Point(-32000, -32000);
            this.Name = "FrmTrayBar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = ApplicationMessages.ApplicationShortName;
            this.Load += new System.EventHandler(this.FrmTrayBar_Load);
            this.trayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
