/*
 * A two-tab settings dialog: one tab edits general options (excluded file names, inbox marking,
 * update search, backup path, start with Windows), the other shows a checkbox tree of folders to
 * watch. Load suppresses the tray form's folder comparison and asks its monitor worker to cancel,
 * and FormClosed lifts the suppression and reopens the main form. The folder tree is filled on
 * first display or first visit to its tab, and is handed the same list object the save later
 * reads. Saving compares the stored folder list with the edited one, confirms removals, then stops
 * the monitor, persists settings, removes inbox shortcuts of dropped folders, restarts the monitor
 * and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Microsoft.Win32;

using LinkerUtil;
using Linker.Classes;
using Linker.CustomControls;
using Linker.SmartQDatabase;
using Shortcut = Linker.SmartQDatabase.Shortcut;

namespace Linker.Forms
{
    /// <summary>
    /// Dialog that works on two other forms: the tray form owns settings, database path, monitor
    /// and license, and the main form owns the inbox list.
    /// </summary>
    public class FrmSettings : Form
    {
        #region Members

        # region Private

        FrmTrayBar _frmTray;
        FrmMain _frmMain;
        /// <summary>
        /// Folders as loaded from the store by the last listing; kept unchanged so save can tell
        /// which folders were dropped.
        /// </summary>
        private SourceFoldersSettings.SourceFolderItemList _oldWatchedFolderList;
        /// <summary>
        /// Edited selection; the same object is handed to the tree and later read by save.
        /// </summary>
        private SourceFoldersSettings.SourceFolderItemList _newWatchedFolderList;
        /// <summary>
        /// Builds the special-folder and drive nodes of the tree.
        /// </summary>
        private FolderExplorer folderExplorer;

        /// <summary>
        /// Set only after a listing finishes, so a failed or cancelled listing is retried on the
        /// next visit to the folder tab.
        /// </summary>
        private bool _foldersListed;
        /// <summary>
        /// Set by the Close button and checked between listing steps; it is never reset, so once
        /// set every later listing stops early.
        /// </summary>
        private bool _cancelWork;
        /// <summary>
        /// Gates writing the folder list on save, so a partial or missing listing never overwrites
        /// the stored folders.
        /// </summary>
        private bool _watchedFoldersLoaded;

        private System.ComponentModel.IContainer components = null;
        private ToolStripSeparator toolStripSeparator1;
        private FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Panel panelInfoText;
        private System.Windows.Forms.Panel panelBtns;
        private TextBox textBoxBackupPath;
        private Button btnCloseSettings;
        private Button btnSaveSettings;
        private DirectoryTreeView dirTreeFolders;
        private Label label3;
        private TextBox tBExcludedFilenames;
        private Label label1;
        private Button btnOpenTrayLog;
        private CheckBox checkBoxStartAutomatically;
        private Button button1;
        internal CheckBox selectAllCheckBox;
        private CheckBox checkBoxMarkInboxItems;
        internal CustomTabControl settingsTabs;
        internal TabPage folderTab;
        internal TabPage generalTab;
        private Panel panel4;
        private Panel panel3;
        private Label lblMarkAll;
        private Panel panelUnmarkAll;
        private Panel panelMarkAll;
        private Panel panel5;
        private Label label2;
        private Label label6;
        private Panel panel2;
        private Label lblWatchedFolders;
        private Label lblWaitText;
        private CheckBox checkBox1;
        private Label label5;
        private Button btnBrowseSoundPath;
        private Button button2;

        # endregion /Private

        #endregion /Members

        #region Constructors
        public FrmSettings(FrmTrayBar frmTray, FrmMain frmMain)
        {
            this.InitializeComponent();

            this._frmTray = frmTray;
            this._frmMain = frmMain;

            this._oldWatchedFolderList = new SourceFoldersSettings.SourceFolderItemList();
            this._newWatchedFolderList = new SourceFoldersSettings.SourceFolderItemList();
            // The tree keeps this reference; ListFolders refills this object in place rather than
            // replacing it, so the link stays valid.
            this.dirTreeFolders.SelectedSourceFolders = this._newWatchedFolderList;

            this.folderExplorer = new FolderExplorer();

            this.Icon = AppResources.MainIcon;
        }

        #endregion /Constructors

        #region Methods

        # region Private

        /// <summary>
        /// Persists everything and closes; any exception is logged and skips all remaining steps,
        /// including Close, so the form stays open.
        /// </summary>
        private void SaveMySettings()
        {
            SourceFoldersSettings _folderSettings;
            RegistryKey key;

            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Built with the stored backup path, before CheckForBackupPath below may replace
                // it.
                _folderSettings = new SourceFoldersSettings(this._frmTray.DatabasePath, LinkerUserSettings.UserAppSettings.GetInstance().BackupPath);

                if (this._watchedFoldersLoaded)
                {
                    _folderSettings.SaveSourceFolders(this._frmTray.DatabasePath, this._newWatchedFolderList);
                }

                // The first save with at least one watched folder clears the inbox background
                // image and records a flag so later saves skip this; registry errors are swallowed
                // so saving continues.
                if (this._newWatchedFolderList.Count > 0)
                {
                    try
                    {
                        key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + General.ApplicationName + @"\Settings");

                        // SetValue writes a bool as the string "True", which Convert.ToBoolean
                        // reads back; a missing value falls back to false.
                        if (!Convert.ToBoolean(key.GetValue("DragFileToBackupFolderShown", false)))
                        {
                            key.SetValue("DragFileToBackupFolderShown", true);

                            this._frmMain.lstInbox.BackgroundImage = null;
                            this._frmMain.lstInbox.Invalidate();
                        }
                        key.Close();
                    }
                    catch { }
                }

                // The monitor stays stopped through the settings save and the shortcut removal
                // below, and is restarted only at the end.
                this._frmTray.StopMonitor();

                // Lets the window repaint between long steps on the UI thread.
                Application.DoEvents();

                // The inbox is reloaded only when the backup path text differs from the stored
                // one.
                if (this.CheckForBackupPath())
                    this._frmMain.LoadInbox();

                Application.DoEvents();

                // Excluded names are trimmed before storing; an empty box stores an empty string.
                this._frmTray.UserAppSettings.ExcludedFiles = this.tBExcludedFilenames.Text.Trim();
                this._frmTray.UserAppSettings.CheckViewedInboxEntries = this.checkBoxMarkInboxItems.Checked;
                this._frmTray.UserAppSettings.SearchForUpdateAutomatically = this.checkBox1.Checked;

                this._frmTray.SaveSettingsWithRetry(false);

                Application.DoEvents();

                // Runs after settings are saved and while the monitor is stopped.
                this.DeleteDatabaseItemsFromDeselectedWatchedFolders();

                Application.DoEvents();

                // Without a valid license the monitor stays stopped after this save.
                if (this._frmTray.license.IsValid)
                {
                    this._frmTray.StartMonitor();
                    LogManager.GetInstance().SaveTraceLog("FrmSettings / SaveMySettings - tab - Monitor started");
                }
                else
                {
                    LogManager.GetInstance().SaveTraceLog("FrmSettings / SaveMySettings - tab - Monitor not started");
                }

                // Adds or removes the autostart entry under the user's Run key; DeleteValue with
                // false does not throw when the value is absent.
                if (this.checkBoxStartAutomatically.Checked)
                {
                    using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                        runKey.SetValue("SmartQ", Application.ExecutablePath, RegistryValueKind.String);
                }
                else
                {
                    using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                        runKey.DeleteValue("SmartQ", false);
                }

                this.lblWaitText.Visible = false;

                MessageBox.Show(AppResources.AppStarted, General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // Receives the edited and the stored lists; the stored list still holds what the
                // last listing loaded.
                this._frmTray.CompareSourceFolders(this._newWatchedFolderList, this._oldWatchedFolderList);

                // Closing fires FormClosed, which reopens the main form and disposes this form.
                this.Close();
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets tab-specific visibility first, then enabled state; Enter then triggers Save because
        /// it becomes the accept button.
        /// </summary>
        internal void SetControlsEnabled(bool enable, TabPage tabPage)
        {
            this.tabPageChanged(tabPage);
            this.button1.Enabled = enable;
            this.btnSaveSettings.Enabled = enable;
            this.button2.Enabled = enable;
            this.checkBoxStartAutomatically.Enabled = enable;
            this.checkBox1.Enabled = enable;
            this.AcceptButton = this.btnSaveSettings;
        }

        /// <summary>
        /// Copies a changed path into the settings object as a side effect, so the later settings
        /// save persists it.
        /// </summary>
        private bool CheckForBackupPath()
        {
            if (this.textBoxBackupPath.Text != this._frmTray.UserAppSettings.BackupPath)
            {
                this._frmTray.UserAppSettings.BackupPath = this.textBoxBackupPath.Text;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Setting the mark-inbox checkbox fires its CheckedChanged handler when the value changes,
        /// which also writes the singleton setting and toggles the sound button.
        /// </summary>
        private void LoadMySettings()
        {
            try
            {
                LogManager.GetInstance().SaveTraceLog("FrmSettings / LoadMySettings() - Settings load");

                this.tBExcludedFilenames.Text = this._frmTray.UserAppSettings.ExcludedFiles;
                this.checkBoxMarkInboxItems.Checked = this._frmTray.UserAppSettings.CheckViewedInboxEntries;
                this.checkBox1.Checked = this._frmTray.UserAppSettings.SearchForUpdateAutomatically;
                this.textBoxBackupPath.Text = this._frmTray.UserAppSettings.BackupPath;

                LogManager.GetInstance().SaveTraceLog("FrmSettings / LoadMySettings() - Settings loaded");
            }
            catch (Exception ex) 
            { 
                LogManager.GetInstance().SaveLogException(ex); 
            }
        }


        /// <summary>
        /// Rebuilds the tree from the store and returns true only when every step finished; the
        /// finally block re-enables the tree and hides the wait label on every exit path.
        /// </summary>
        private bool ListFolders()
        {
            SourceFoldersSettings sourceFoldersSettings;

            this.lblWaitText.Visible = true;
            this.lblWaitText.BringToFront();

            // Suppresses check handling while nodes are created and their states set.
            this.dirTreeFolders.isCheckSuppressed = true;
            this.dirTreeFolders.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();

            try
            {
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders start");

                sourceFoldersSettings = new SourceFoldersSettings(this._frmTray.DatabasePath, LinkerUserSettings.UserAppSettings.GetInstance().BackupPath);

                // Each call replaces _oldWatchedFolderList with the stored folders, and the shared
                // new list and the tree start again from them below.
                this._oldWatchedFolderList = sourceFoldersSettings.LoadWatchedFolders(this._frmTray.DatabasePath);

                // Each cancel check returns false, so _foldersListed and _watchedFoldersLoaded
                // stay unset.
                if (this._cancelWork)
                    return false;

                this._newWatchedFolderList.Clear();
                this._newWatchedFolderList.AddRange(this._oldWatchedFolderList);
                // Clearing first keeps a repeated listing from duplicating nodes.
                this.dirTreeFolders.Nodes.Clear();

                if (this._cancelWork)
                    return false;

                this.folderExplorer.CreateSpecialFolderNode(this.dirTreeFolders, Environment.SpecialFolder.Desktop, "Desktop");
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Desktop loaded");

                if (this._cancelWork)
                    return false;

                this.folderExplorer.CreateSpecialFolderNode(this.dirTreeFolders, Environment.SpecialFolder.Personal, "Documents");
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Documents loaded");

                if (this._cancelWork)
                    return false;

                this.folderExplorer.CreateSpecialFolderNode(this.dirTreeFolders, Environment.SpecialFolder.MyMusic, "Music");
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Music loaded");

                if (this._cancelWork)
                    return false;

                // The Downloads path comes from FolderExplorer rather than
                // Environment.SpecialFolder.
                String DownloadsPath = FolderExplorer.GetSpecialFolderPath(13, "{374DE290-123F-4565-9164-39C4925E467B}");
                this.folderExplorer.CreateSpecialFolderNode(this.dirTreeFolders, DownloadsPath, "Downloads");
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Downloads loaded");

                if (this._cancelWork)
                    return false;

                this.folderExplorer.CreateSpecialFolderNode(this.dirTreeFolders, Environment.SpecialFolder.MyPictures, "Pictures");
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Pictures loaded");

                if (this._cancelWork)
                    return false;

                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - UsbDrives being loaded");
                // Drive nodes get the edited list.
                this.folderExplorer.CreateDriveNodes(this.dirTreeFolders, this._newWatchedFolderList);
                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - UsbDrives loaded");

                if (this._cancelWork)
                    return false;

                // If no node was added, Nodes[0] throws and the catch returns false.
                this.dirTreeFolders.SelectedNode = this.dirTreeFolders.Nodes[0];

                // Updates each top-level node, checking for cancel before every one.
                foreach (TreeNode node in this.dirTreeFolders.Nodes)
                {
                    if (this._cancelWork)
                        return false;

                    LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Node search start: " + node.FullPath);
                    this.dirTreeFolders.UpdateNodeState(node as DirectoryTreeNode);
                    LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - Node search finished: " + node.FullPath);
                }

                LogManager.GetInstance().SaveTraceLog("FrmSettings / ListFolders - SetMarkedFolders");
                this._foldersListed = true;
                this._watchedFoldersLoaded = true;

                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);

                return false;
            }
            finally
            {
                this.dirTreeFolders.isCheckSuppressed = false;
                this.dirTreeFolders.Enabled = true;

                this.Cursor = Cursors.Default;

                this.lblWaitText.Visible = false;
            }
        }


        /// <summary>
        /// Example: old {A, B}, new {A} gives only files under B; each file whose full name matches
        /// an inbox shortcut has that shortcut removed, others are skipped. An exception logs and
        /// stops the remaining folders.
        /// </summary>
        private void DeleteDatabaseItemsFromDeselectedWatchedFolders()
        {
            FileManager fManager;
            FileList fList;

            try
            {
                fManager = new FileManager();

                foreach (SourceFoldersSettings.SourceFolderItem watchedFolderItem in this._oldWatchedFolderList)
                {
                    if (this.ContainsFolder(watchedFolderItem, this._newWatchedFolderList))
                    {
                        continue;
                    }
                    else
                    {
                        fList = new FileList(watchedFolderItem.Path);

                        foreach (FileInfo file in fList)
                        {
                            Shortcut shortcut = SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.Shortcuts.FindByFileName(file.FullName);

                            if (shortcut != null)
                            {
                                shortcut.Remove(false, true);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Matches on Path equality only; other item fields are ignored.
        /// </summary>
        private bool ContainsFolder(SourceFoldersSettings.SourceFolderItem folder, SourceFoldersSettings.SourceFolderItemList folderList)
        {
            SourceFoldersSettings.SourceFolderItem found = folderList.Find(item => item.Path == folder.Path);

            return found != null;
        }

        /// <summary>
        /// Restores saved state and size; the location applies only when not maximized.
        /// </summary>
        private void SetFormLocation()
        {
            try
            {
                this.WindowState = this._frmTray.UserAppSettings.SettingsWindowState;
                this.Size = this._frmTray.UserAppSettings.SettingsWindowSize;

                if (this.WindowState != FormWindowState.Maximized)
                {
                    // A saved location of (0, 0) counts as never saved and centers the form, so a
                    // window truly at the top-left corner also reopens centered.
                    if (this._frmTray.UserAppSettings.SettingsWindowLocation.X == 0 && this._frmTray.UserAppSettings.SettingsWindowLocation.Y == 0)
                        this.CenterToScreen();
                    else
                        this.Location = this._frmTray.UserAppSettings.SettingsWindowLocation;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Save and Close always show; the folder tab shows the select-all checkbox, the general
        /// tab shows the log buttons and both option checkboxes.
        /// </summary>
        private void tabPageChanged(TabPage tabPage)
        {
            this.btnSaveSettings.Visible = true;
            this.btnCloseSettings.Visible = true;

            if (tabPage == this.folderTab)
            {
                this.button1.Visible = false;
                this.btnOpenTrayLog.Visible = false;
                this.selectAllCheckBox.Visible = true;
                this.checkBox1.Visible = false;
                this.checkBoxStartAutomatically.Visible = false;
            }
            else
            {
                this.button1.Visible = true;
                this.btnOpenTrayLog.Visible = true;
                this.selectAllCheckBox.Visible = false;
                this.checkBox1.Visible = true;
                this.checkBoxStartAutomatically.Visible = true;
            }
        }

        # endregion /Private

        #endregion /Methods

        #region Events

        // Form

        private void FrmSettings_Load(object sender, EventArgs e)
        {
            // Stays set until FormClosed resets it.
            this._frmTray.comparisonSuppressed = true;
            // CancelAsync only requests a stop; the worker must notice CancellationPending, so it
            // may still run briefly.
            if (this._frmTray.monitorWorker != null && this._frmTray.monitorWorker.IsBusy &&
                this._frmTray.monitorWorker.WorkerSupportsCancellation)
            {
                LogManager.GetInstance().SaveTraceLog("FrmSettings / FrmSettings_Load() - Close background worker");
                this._frmTray.monitorWorker.CancelAsync();
            }

            this.Icon = AppResources.MainIcon;
            this.SetFormLocation();

            // The checkbox mirrors whether the Run value exists, overriding the designer default
            // of checked.
            this.checkBoxStartAutomatically.Checked = !(Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("SmartQ") == null);

            // Each child is cast to TabPage; this works because only tab pages are added to the
            // control.
            foreach (TabPage tabPage in this.settingsTabs.Controls)
            {
                tabPage.BackColor = Color.FromArgb(235, 240, 255);
            }

            LogManager.GetInstance().SaveTraceLog("FrmSettings / FrmSettings_Load(e,a) - loaded");
        }

        private void FrmSettings_Shown(object sender, EventArgs e)
        {
            try
            {
                // On the general tab only settings load; the folder listing waits for
                // tabControlSettings_Selected.
                if (this.settingsTabs.SelectedTab == this.generalTab)
                {
                    this.LoadMySettings();
                    this.SetControlsEnabled(true, this.generalTab);
                }
                else
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Centers the wait label a little above the middle: form height 600, label 40
                    // gives (600 - 40) / 2 - 28 = 252.
                    this.lblWaitText.Top = (this.Height - lblWaitText.Height) / 2 - 28;
                    this.lblWaitText.Left = (this.Width - lblWaitText.Width) / 2;

                    this.lblWaitText.Visible = false;

                    this.LoadMySettings();
                    // The result overwrites the flag, so a failed or cancelled listing leaves
                    // folder saving off.
                    this._watchedFoldersLoaded = this.ListFolders();
                    this.SetControlsEnabled(true, this.folderTab);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void FrmSettings_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lists folders lazily the first time the folder tab is chosen; ListFolders sets
        /// _watchedFoldersLoaded itself on success.
        /// </summary>
        private void tabControlSettings_Selected(object sender, TabControlEventArgs e)
        {
            if (!this._foldersListed && e.TabPage == this.folderTab)
            {
                this.ListFolders();
            }

            this.tabPageChanged(e.TabPage);
        }

        /// <summary>
        /// Example: stored {A, B}, edited {A, C} lacks B, so the user is asked; answering No saves
        /// nothing and leaves the form open. An empty stored list never prompts.
        /// </summary>
        private void HandleBtnSaveSettings(object sender, EventArgs e)
        {
            bool saveSettings = true;
            bool allFoldersKept = true;

            try
            {
                this.Cursor = Cursors.WaitCursor;
                this.lblWaitText.Visible = true;
                this.lblWaitText.BringToFront();

                foreach (SourceFoldersSettings.SourceFolderItem watchedFolderItem in this._oldWatchedFolderList)
                {
                    if (!this.ContainsFolder(watchedFolderItem, this._newWatchedFolderList))
                    {
                        allFoldersKept = false;
                        break;
                    }
                }

                if (!allFoldersKept)
                {
                    saveSettings = MessageBox.Show(AppResources.WatchedFoldersRemovedQuestion, General.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes;
                }

                if (saveSettings)
                {
                    this.SaveMySettings();
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.lblWaitText.Visible = false;
            }
        }

        private void tabControlSettings_MouseLeave(object sender, EventArgs e)
        {
            // -1 means no tab is hovered; the MouseMove handler sets a real index.
            this.settingsTabs.mouseOverTabIndex = -1;
        }

        /// <summary>
        /// The path box is read-only, so this dialog is the only way to change it here; Cancel
        /// leaves it, and the new path is stored only when Save runs.
        /// </summary>
        private void btnBrowseBackupPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbDialog = new FolderBrowserDialog();

            if (fbDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBoxBackupPath.Text = fbDialog.SelectedPath;
            }
        }

        // Dispose

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components before the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // UI

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSettings));

            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.panelInfoText = new System.Windows.Forms.Panel();
            this.lblWaitText = new System.Windows.Forms.Label();
            this.panelBtns = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.btnOpenTrayLog = new System.Windows.Forms.Button();
            this.btnCloseSettings = new System.Windows.Forms.Button();
            this.btnSaveSettings = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.settingsTabs = new Linker.CustomControls.CustomTabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.button2 = new System.Windows.Forms.Button();
            this.btnBrowseSoundPath = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.lblMarkAll = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.textBoxBackupPath = new System.Windows.Forms.TextBox();
            this.checkBoxMarkInboxItems = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxStartAutomatically = new System.Windows.Forms.CheckBox();
            this.tBExcludedFilenames = new System.Windows.Forms.TextBox();
            this.folderTab = new System.Windows.Forms.TabPage();
            this.dirTreeFolders = new Linker.CustomControls.DirectoryTreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblWatchedFolders = new System.Windows.Forms.Label();
            this.panelUnmarkAll = new System.Windows.Forms.Panel();
            this.selectAllCheckBox = new System.Windows.Forms.CheckBox();
            this.panelMarkAll = new System.Windows.Forms.Panel();
            this.panelInfoText.SuspendLayout();
            this.panelBtns.SuspendLayout();
            this.settingsTabs.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.panel5.SuspendLayout();
            this.folderTab.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panelUnmarkAll.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // panelInfoText
            // 
            this.panelInfoText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this.panelInfoText.Controls.Add(this.lblWaitText);
            this.panelInfoText.Controls.Add(this.settingsTabs);
            resources.ApplyResources(this.panelInfoText, "panelInfoText");
            this.panelInfoText.Name = "panelInfoText";
            // 
            // lblWaitText
            // 
            this.lblWaitText.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblWaitText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblWaitText, "lblWaitText");
            this.lblWaitText.ForeColor = System.Drawing.Color.Black;
            this.lblWaitText.Name = "lblWaitText";
            this.lblWaitText.UseWaitCursor = true;
            // 
            // panelBtns
            // 
            resources.ApplyResources(this.panelBtns, "panelBtns");
            this.panelBtns.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.panelBtns.Controls.Add(this.button1);
            this.panelBtns.Controls.Add(this.btnOpenTrayLog);
            this.panelBtns.Controls.Add(this.btnCloseSettings);
            this.panelBtns.Controls.Add(this.btnSaveSettings);
            this.panelBtns.Name = "panelBtns";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                String[] ErrorLogPathcommandLineArgs = new String[7];
                String notepadPlusPlusPath = Application.StartupPath + @"\npp\notepad++.exe";

                if (File.Exists(notepadPlusPlusPath))
                {
                    String xmlPath = this._frmTray.UserAppSettings.BackupPath + @"\Einstellungen\" + General.ApplicationName + ".npp.xml";

                    ErrorLogPathcommandLineArgs[0] = "\"";
                    ErrorLogPathcommandLineArgs[1] = xmlPath;
                    ErrorLogPathcommandLineArgs[2] = "\" \"";
                    ErrorLogPathcommandLineArgs[3] = this._frmTray.UserAppSettings.LocalApplicationPath;
                    ErrorLogPathcommandLineArgs[4] = "\" \"";
                    ErrorLogPathcommandLineArgs[5] = LogManager.GetInstance().LogFilePath;
                    ErrorLogPathcommandLineArgs[6] = "\"";

                    Process.Start(notepadPlusPlusPath, String.Concat(ErrorLogPathcommandLineArgs));
                }
                else
                    MessageBox.Show(AppResources.NppExe_Not_Found + "\n" + notepadPlusPlusPath, AppResources.Attention, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
            // 
            // btnOpenTrayLog
            // 
            resources.ApplyResources(this.btnOpenTrayLog, "btnOpenTrayLog");
            this.btnOpenTrayLog.Name = "btnOpenTrayLog";
            this.btnOpenTrayLog.UseVisualStyleBackColor = true;
            this.btnOpenTrayLog.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                String dir = System.IO.Path.GetDirectoryName(this._frmTray.LogFilePath);
                DirectoryInfo dirInfo = new DirectoryInfo(dir);

                if (dirInfo.Exists)
                {
                    FolderExplorer.OpenFolder(dir);
                }
            });
            // 
            // btnCloseSettings
            // 
            resources.ApplyResources(this.btnCloseSettings, "btnCloseSettings");
            this.btnCloseSettings.Name = "btnCloseSettings";
            this.btnCloseSettings.UseVisualStyleBackColor = true;
            this.btnCloseSettings.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this._cancelWork = true;
                this.Close();
            });
            // 
            // btnSaveSettings
            // 
            resources.ApplyResources(this.btnSaveSettings, "btnSaveSettings");
            this.btnSaveSettings.Name = "btnSaveSettings";
            this.btnSaveSettings.UseVisualStyleBackColor = true;
            this.btnSaveSettings.Click += new System.EventHandler(this.HandleBtnSaveSettings);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(83)))), ((int)(((byte)(120)))));
            this.label6.Name = "label6";
            // 
            // settingsTabs
            // 
            this.settingsTabs.Controls.Add(this.generalTab);
            this.settingsTabs.Controls.Add(this.folderTab);
            resources.ApplyResources(this.settingsTabs, "tabControlSettings");
            this.settingsTabs.HotTrack = true;
            this.settingsTabs.Name = "tabControlSettings";
            this.settingsTabs.SelectedIndex = 0;
            this.settingsTabs.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControlSettings_Selected);
            this.settingsTabs.MouseMove += new System.Windows.Forms.MouseEventHandler((object s, MouseEventArgs a) =>
            {
                for (int i = 0; i < this.settingsTabs.TabPages.Count; i++)
                {
                    if (this.settingsTabs.GetTabRect(i).Contains(a.Location))
                    {
                        this.settingsTabs.mouseOverTabIndex = i;

                        break;
                    }
                }
            });
            this.settingsTabs.MouseLeave += new System.EventHandler(this.tabControlSettings_MouseLeave);
            // 
            // generalTab
            // 
            this.generalTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.generalTab.Controls.Add(this.button2);
            this.generalTab.Controls.Add(this.btnBrowseSoundPath);
            this.generalTab.Controls.Add(this.label5);
            this.generalTab.Controls.Add(this.checkBox1);
            this.generalTab.Controls.Add(this.panel5);
            this.generalTab.Controls.Add(this.lblMarkAll);
            this.generalTab.Controls.Add(this.panel4);
            this.generalTab.Controls.Add(this.panel3);
            this.generalTab.Controls.Add(this.textBoxBackupPath);
            this.generalTab.Controls.Add(this.checkBoxMarkInboxItems);
            this.generalTab.Controls.Add(this.label1);
            this.generalTab.Controls.Add(this.label3);
            this.generalTab.Controls.Add(this.checkBoxStartAutomatically);
            this.generalTab.Controls.Add(this.tBExcludedFilenames);
            resources.ApplyResources(this.generalTab, "tabPageSettings");
            this.generalTab.Name = "tabPageSettings";
            this.generalTab.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Image = AppResources._022_Open1;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.btnBrowseBackupPath_Click);
            // 
            // btnBrowseSoundPath
            // 
            resources.ApplyResources(this.btnBrowseSoundPath, "btnOpenBackupPath");
            this.btnBrowseSoundPath.Name = "btnOpenBackupPath";
            this.btnBrowseSoundPath.UseVisualStyleBackColor = true;
            this.btnBrowseSoundPath.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                OpenFileDialog soundDialog = new OpenFileDialog();
                soundDialog.DefaultExt = StringTable.av(59383284);
                soundDialog.Filter = StringTable.av(59383233);

                if (soundDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrEmpty(soundDialog.FileName))
                {
                    LinkerUserSettings.UserAppSettings.GetInstance().SoundPath = soundDialog.FileName;
                }
            });
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.Name = "label5";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // panel5
            // 
            this.panel5.BackgroundImage = AppResources.BgWhite;
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Controls.Add(this.label2);
            this.panel5.Name = "panel5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(83)))), ((int)(((byte)(120)))));
            this.label2.Name = "label2";
            // 
            // lblMarkAll
            // 
            resources.ApplyResources(this.lblMarkAll, "lblMarkAll");
            this.lblMarkAll.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblMarkAll.Name = "lblMarkAll";
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this.panel4.Name = "panel4";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this.panel3.Name = "panel3";
            // 
            // textBoxBackupPath
            // 
            resources.ApplyResources(this.textBoxBackupPath, "textBoxBackupPath");
            this.textBoxBackupPath.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxBackupPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxBackupPath.Name = "textBoxBackupPath";
            this.textBoxBackupPath.ReadOnly = true;
            // 
            // checkBoxMarkInboxItems
            // 
            resources.ApplyResources(this.checkBoxMarkInboxItems, "checkBoxMarkInboxItems");
            this.checkBoxMarkInboxItems.Checked = true;
            this.checkBoxMarkInboxItems.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMarkInboxItems.Name = "checkBoxMarkInboxItems";
            this.checkBoxMarkInboxItems.UseVisualStyleBackColor = true;
            this.checkBoxMarkInboxItems.CheckedChanged += new System.EventHandler((object s, EventArgs a) =>
            {
                LinkerUserSettings.UserAppSettings appSettings = LinkerUserSettings.UserAppSettings.GetInstance();

                appSettings.CheckViewedInboxEntries = this.checkBoxMarkInboxItems.Checked;

                if (this.checkBoxMarkInboxItems.Checked)
                {
                    this.btnBrowseSoundPath.Enabled = true;
                }
                else
                {
                    this.btnBrowseSoundPath.Enabled = false;
                }
            });
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Name = "label3";
            // 
            // checkBoxStartAutomatically
            // 
            resources.ApplyResources(this.checkBoxStartAutomatically, "checkBoxStartAutomatically");
            this.checkBoxStartAutomatically.Checked = true;
            this.checkBoxStartAutomatically.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxStartAutomatically.Name = "checkBoxStartAutomatically";
            this.checkBoxStartAutomatically.UseVisualStyleBackColor = true;
            // 
            // tBExcludedFilenames
            // 
            resources.ApplyResources(this.tBExcludedFilenames, "tBExcludedFilenames");
            this.tBExcludedFilenames.BackColor = System.Drawing.SystemColors.Window;
            this.tBExcludedFilenames.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tBExcludedFilenames.Name = "tBExcludedFilenames";
            // 
            // folderTab
            // 
            this.folderTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.folderTab.Controls.Add(this.dirTreeFolders);
            this.folderTab.Controls.Add(this.panel2);
            this.folderTab.Controls.Add(this.panelUnmarkAll);
            this.folderTab.Controls.Add(this.panelMarkAll);
            resources.ApplyResources(this.folderTab, "tabPageWatchedFolders");
            this.folderTab.Name = "tabPageWatchedFolders";
            this.folderTab.UseVisualStyleBackColor = true;
            // 
            // dirTreeFolders
            // 
            resources.ApplyResources(this.dirTreeFolders, "dirTreeFolders");
            this.dirTreeFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dirTreeFolders.CheckBoxes = true;
            this.dirTreeFolders.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.dirTreeFolders.MyListView = null;
            this.dirTreeFolders.Name = "dirTreeFolders";
            this.dirTreeFolders.SelectedSourceFolders = null;
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = AppResources.BgWhite;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.lblWatchedFolders);
            this.panel2.Name = "panel2";
            // 
            // lblWatchedFolders
            // 
            resources.ApplyResources(this.lblWatchedFolders, "lblWatchedFolders");
            this.lblWatchedFolders.BackColor = System.Drawing.Color.Transparent;
            this.lblWatchedFolders.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(83)))), ((int)(((byte)(120)))));
            this.lblWatchedFolders.Name = "lblWatchedFolders";
            // 
            // panelUnmarkAll
            // 
            this.panelUnmarkAll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
            this.panelUnmarkAll.Controls.Add(this.selectAllCheckBox);
            resources.ApplyResources(this.panelUnmarkAll, "panelUnmarkAll");
            this.panelUnmarkAll.Name = "panelUnmarkAll";
            // 
            // selectAllCheckBox
            // 
            resources.ApplyResources(this.selectAllCheckBox, "checkBoxShowTooltips");
            this.selectAllCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.selectAllCheckBox.Name = "checkBoxShowTooltips";
            this.selectAllCheckBox.UseVisualStyleBackColor = false;
            // 
            // panelMarkAll
            // 
            resources.ApplyResources(this.panelMarkAll, "panelMarkAll");
            this.panelMarkAll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this.panelMarkAll.Name = "panelMarkAll";
            // 
            // FrmSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panelBtns);
            this.Controls.Add(this.panelInfoText);
            this.MinimizeBox = false;
            this.Name = "FrmSettings";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FrmSettings_Load);
            this.ClientSizeChanged += new System.EventHandler((object s, EventArgs a) =>
            {
            });
            this.Shown += new System.EventHandler(this.FrmSettings_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler((object s, FormClosedEventArgs a) =>
            {
                this._frmTray.comparisonSuppressed = false;

                this._frmTray.OpenMainForm();

                base.Dispose();
            });
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler((object s, FormClosingEventArgs a) =>
            {
            });
            this.LocationChanged += new System.EventHandler(this.FrmSettings_LocationChanged);
            this.panelInfoText.ResumeLayout(false);
            this.panelBtns.ResumeLayout(false);
            this.settingsTabs.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.generalTab.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.folderTab.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panelUnmarkAll.ResumeLayout(false);
            this.panelUnmarkAll.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion /Events

    }
}
