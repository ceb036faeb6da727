/*
 * Restores config.sql and Global.log from a chosen backup folder into a target folder, then
 * restarts a program. The constructor takes the backup root, target folder and log path from three
 * arguments. On load the form checks that the program's executable and the target folder exist,
 * then lists the root and whichever of its Backup_on_stop and Backup_Now subfolders exist.
 * Confirming a choice points the root at that folder and calls LaunchApplication. With no
 * arguments the form stays hidden, runs LaunchApplication once and ends the process.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;

using LinkerUtil;

public sealed class RestoreForm : System.Windows.Forms.Form
{
    #region Windows 窗体设计器生成的代码
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ListBox lbBackup;
    /// <summary>
    /// Set only when the process gets zero arguments. It skips the listing step and gates the trace
    /// log calls, because the log file path is only assigned from the third argument.
    /// </summary>
    private bool bStartedWithoutArguments;
    /// <summary>
    /// Backup root from the first argument. OkButton_Click may append a subfolder name, and
    /// LaunchApplication copies from whatever path the field holds at that point.
    /// </summary>
    private string strBackupWarehouse = string.Empty;
    private string strMainExecuteFilePath = string.Empty;
    private string strMainApplicationPath = string.Empty;

    public RestoreForm(string[] sCmdLine)
    {
        InitializeComponent();

        // One or two arguments end the process at once with exit code 0. Zero arguments leave the
        // paths empty and keep the form in its argument-less mode.
        if (sCmdLine == null || sCmdLine.Length < 3)
        {
            if (sCmdLine.Length == 0)
            {
                this.bStartedWithoutArguments = true;
            }
            else
            {
                Environment.Exit(0);
            }
            return;
        }

        //BackupWarehouse
        this.strBackupWarehouse = sCmdLine[0];
        //MainExecuteFilePath
        this.strMainExecuteFilePath = sCmdLine[1];
        //LogFilePath
        LogManager.GetInstance().LogFilePath = sCmdLine[2];
    }

    /// <summary> 
    /// 清理所有正在使用的资源。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary>
    /// 设计器支持所需的方法 - 不要
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreForm));
        btnOk = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        lbBackup = new System.Windows.Forms.ListBox();
        
        SuspendLayout();
        // 
        // btnOK
        // 
        btnOk.AccessibleDescription = null;
        btnOk.AccessibleName = null;
        resources.ApplyResources(btnOk, "btnOK");
        btnOk.BackgroundImage = null;
        btnOk.Font = null;
        btnOk.Name = "btnOK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += new System.EventHandler(this.OkButton_Click);
        // 
        // btnCancel
        // 
        btnCancel.AccessibleDescription = null;
        btnCancel.AccessibleName = null;
        resources.ApplyResources(btnCancel, "btnCancel");
        btnCancel.BackgroundImage = null;
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Font = null;
        btnCancel.Name = "btnCancel";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
        // 
        // lbBackup
        // 
        lbBackup.AccessibleDescription = null;
        lbBackup.AccessibleName = null;
        resources.ApplyResources(lbBackup, "lbBackup");
        lbBackup.BackgroundImage = null;
        lbBackup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        lbBackup.Font = null;
        lbBackup.FormattingEnabled = true;
        lbBackup.Name = "lbBackup";
        // 
        // RestoreForm
        // 
        AcceptButton = btnOk;
        AccessibleDescription = null;
        AccessibleName = null;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        BackgroundImage = null;
        CancelButton = btnCancel;
        Controls.Add(lbBackup);
        Controls.Add(btnCancel);
        Controls.Add(btnOk);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "Frm_Main";
        TopMost = true;
        Load += new EventHandler((sender, e) =>
        {
            this.RestoreForm_Load();
        });

        ResumeLayout(false);
    }
    #endregion

    private void CancelButton_Click(System.Object sender, System.EventArgs e)
    {

        Close();

    }


    private void OkButton_Click(System.Object sender, System.EventArgs e)
    {

        // Does nothing without a selection, and the form stays open.
        if (lbBackup.SelectedItems.Count == 0)
        {

            return;

        }


        DialogResult aResult = MessageBox.Show("Are you sure restore from this backup?", "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

        // Declining the confirmation closes the whole form instead of returning to the list.
        if (aResult != System.Windows.Forms.DialogResult.OK)
        {
            Close();
            return;
        }


        //Restore
        string strSelectedItem = lbBackup.SelectedItem.ToString();

        // Matches the lowercased item text, whose first word is the folder name added in
        // RestoreForm_Load. Any other item, such as the root entry, keeps the root path. For a
        // root "W" and the item "Backup_Now ...", the path becomes "W\Backup_Now".
        if (strSelectedItem.ToLower().StartsWith("backup_now"))
        {
            this.strBackupWarehouse += "\\Backup_Now";
           
        }

        else if (strSelectedItem.ToLower().StartsWith("backup_on_stop"))
        {
            this.strBackupWarehouse += "\\Backup_on_stop";
        }

        LogManager.GetInstance().SaveTraceLog("Select Backup path:" + this.strBackupWarehouse);
        
        // The field was changed in place, but the form closes straight after, so the name can't be
        // appended a second time.
        LaunchApplication();

        this.Close();

        return;

    }


    /// <summary>
    ///  Application Launcher
    /// </summary>
    private void LaunchApplication()
    {

        try
        {

            if (!bStartedWithoutArguments)
            {
                LogManager.GetInstance().SaveTraceLog("****Will launch Application Launcher****.");
            }
            

            // The first start passes "auto_start_restore" and happens before any copy. The copy
            // begins only after a fixed 3000 ms pause.
            Process.Start(this.strMainApplicationPath, "auto_start_restore");

            Thread.Sleep(3000);


                    if (!bStartedWithoutArguments)
                    {
                        LogManager.GetInstance().SaveTraceLog("****Will Copy From Backup Path****.");
                    }
                    

                    string config_sql = "config.sql";

                    // Each file is copied only if it exists in the backup folder, and it
                    // overwrites the file in the target folder. A missing file is skipped without
                    // a message.
                    if (File.Exists(this.strBackupWarehouse + "\\" + config_sql))
                    {
                        File.Copy(this.strBackupWarehouse + "\\" + config_sql, this.strMainExecuteFilePath + "\\" + config_sql, true);
                    }

                    string global_log = "Global.log";
                    if (File.Exists(this.strBackupWarehouse + "\\" + global_log))
                    {
                        File.Copy(this.strBackupWarehouse + "\\" + global_log, this.strMainExecuteFilePath + "\\" + global_log, true);
                    }

                    
                    if (!bStartedWithoutArguments)
                    {
                        LogManager.GetInstance().SaveTraceLog("****Copy From Backup Path OK . ****");
                    }
                    

        }
        catch (Exception ex)
        {
            // A failure in the start or copy steps shows the full exception text, and the finally
            // block still runs.
            MessageBox.Show("Copy Error. " + ex.ToString(), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        finally
        {


            if (!bStartedWithoutArguments)
            {
                LogManager.GetInstance().SaveTraceLog("****Will launch main application. ****");
            }


            // Runs whether or not the copy succeeded and starts the program a second time, this
            // time with no arguments.
            Process.Start(this.strMainApplicationPath);

        }

    }

    private void RestoreForm_Load()
    {

        this.strMainApplicationPath = Application.StartupPath + "\\" + LinkerUtil.General.ApplicationName + ".exe";

        if (!bStartedWithoutArguments)
        {
            LogManager.GetInstance().SaveTraceLog("strRestoreQuery= ");
        }
        
        
        // A missing executable stops both modes here, before the argument-less branch.
        if (!File.Exists(this.strMainApplicationPath))
        {
            MessageBox.Show("File not found, Restoring can't continue: " + this.strMainApplicationPath,  "Warning",  MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (!bStartedWithoutArguments)
            {
                LogManager.GetInstance().SaveTraceLog("strRestoreQuery file not exist, strRestoreQuery= " + this.strMainApplicationPath); 
            }
            
            this.Close();
            return;
        }
        
        
        else if (bStartedWithoutArguments)
        {
            // The argument-less mode never shows the list. The form is hidden, disabled and
            // minimized, runs LaunchApplication with the still-empty paths, and exits the process
            // with code 12 without going back to the message loop.
            this.Visible = false;
            this.Enabled = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.LaunchApplication();
            Environment.Exit(12);
        }



        // Reached only with arguments. The target folder must exist before any backup is offered.
        if (!Directory.Exists(this.strMainExecuteFilePath))
        {
            System.Windows.Forms.MessageBox.Show("The directory does not exist, unable to restore files: " + this.strMainExecuteFilePath, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            LogManager.GetInstance().SaveTraceLog("Main execute file path not existed, main execute folder:" + this.strMainExecuteFilePath); 
            Close();
            return;
        }
        

        // If none of the three folders exists, the count stays 0 and the form closes.
        int aBackupCount = 0;

        if (Directory.Exists(this.strBackupWarehouse))
        {
            // Each entry reads "name date time", using the last write time of that folder's
            // Global.log. For the root, Path.GetFileName gives its last path segment.
            DateTime dtLastWriteTime = File.GetLastWriteTime(this.strBackupWarehouse + "\\Global.log");

            string[] Item = {Path.GetFileName(this.strBackupWarehouse), " ", dtLastWriteTime.ToShortDateString(), " ", dtLastWriteTime.ToShortTimeString()};

            string sBackup = string.Concat(Item);

            this.lbBackup.Items.Add(sBackup);

            aBackupCount++;


        }

        // The list order follows these checks: root first, then Backup_on_stop, then Backup_Now.
        string strBackupOnStop =  this.strBackupWarehouse + "\\Backup_on_stop";

        if (Directory.Exists(strBackupOnStop))
        {
            DateTime dtLastWriteTime = Directory.GetLastWriteTime(strBackupOnStop + "\\Global.log");

            string[] sItem = { Path.GetFileName(strBackupOnStop),  " ", dtLastWriteTime.ToShortDateString(), " ", dtLastWriteTime.ToShortTimeString() };

            string sBackup = string.Concat(sItem);

            this.lbBackup.Items.Add(sBackup);

            aBackupCount++;
        }



        string strBackupNow = this.strBackupWarehouse + @"\Backup_Now";
        if (Directory.Exists(strBackupNow))
        {
            DateTime dtLastWriteTime = Directory.GetLastWriteTime(strBackupNow + @"\Global.log");

            string[] sItem = { Path.GetFileName(strBackupNow), " ", dtLastWriteTime.ToShortDateString(), " ", dtLastWriteTime.ToShortTimeString() };

            string sBackup = string.Concat(sItem);

            this.lbBackup.Items.Add(sBackup);

            aBackupCount++;
        }


        // The message reports that no backup files were found.
        if (aBackupCount == 0)
        {

            MessageBox.Show("没有找到备份文件", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);

            LogManager.GetInstance().SaveTraceLog("No backup found. ");

            Close();

        }

    }
    #endregion


}
