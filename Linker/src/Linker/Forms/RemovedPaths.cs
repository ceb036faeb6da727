/*
 * Shows a printable list of paths and prints or previews it; before each run, the print and
 * preview handlers reset the list's title and page text and copy the checkbox into FitToPage.
 * Another button starts a file from the application's startup folder or, if that file is absent,
 * shows a message and ends the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using LinkerUtil;
using PrintableListView;

namespace Linker.Forms
{
	public class RemovedPaths : Form
	{
		private IContainer components;
		private PrintDialog printDialog1;
		private PrintDocument printDocument1;
		internal PrintableListView.PrintableListView pathListView;
		private Panel panel1;
		private Panel panel2;
		private PageSetupDialog pageSetupDialog1;
		private Label label1;
		private Button button1;
		private Button button2;
		private CheckBox checkBox1;
		private Button button3;
		private Button button4;

		public RemovedPaths()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RemovedPaths));
			this.printDialog1 = new PrintDialog();
			this.printDocument1 = new PrintDocument();
			this.pathListView = new PrintableListView.PrintableListView();
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.checkBox1 = new CheckBox();
			this.button3 = new Button();
			this.button4 = new Button();
			this.label1 = new Label();
			this.button1 = new Button();
			this.button2 = new Button();
			this.pageSetupDialog1 = new PageSetupDialog();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// printDialog1
			// 
			this.printDialog1.Document = this.printDocument1;
			this.printDialog1.UseEXDialog = true;
			// 
			// pathListView
			// 
			this.pathListView.AccessibleDescription = null;
			this.pathListView.AccessibleName = null;
			resources.ApplyResources(this.pathListView, StringTable.dataGridView1_49);
			this.pathListView.BackgroundImage = null;
			this.pathListView.BorderStyle = BorderStyle.None;
			this.pathListView.FitToPage = false;
			this.pathListView.Font = null;
			this.pathListView.FullRowSelect = true;
			this.pathListView.HeaderStyle = ColumnHeaderStyle.None;
			this.pathListView.MultiSelect = false;
			this.pathListView.Name = StringTable.dataGridView1_49;
			this.pathListView.Page = AppResources.dataGridView1_Page;
			this.pathListView.ShowGroups = false;
			this.pathListView.Sorting = SortOrder.Ascending;
			this.pathListView.Title = AppResources.__Files_that_do_not_exist_anymore;
			this.pathListView.UseCompatibleStateImageBehavior = false;
			this.pathListView.View = View.Details;
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = null;
			this.panel1.AccessibleName = null;
			resources.ApplyResources(this.panel1, StringTable.panel1_44);
			this.panel1.BackgroundImage = null;
			this.panel1.Controls.Add(this.pathListView);
			this.panel1.Font = null;
			this.panel1.Name = StringTable.panel1_44;
			// 
			// panel2
			// 
			this.panel2.AccessibleDescription = null;
			this.panel2.AccessibleName = null;
			resources.ApplyResources(this.panel2, StringTable.panel2_47);
			this.panel2.BackgroundImage = null;
			this.panel2.Controls.Add(this.checkBox1);
			this.panel2.Controls.Add(this.button3);
			this.panel2.Controls.Add(this.button4);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Controls.Add(this.button1);
			this.panel2.Controls.Add(this.button2);
			this.panel2.Font = null;
			this.panel2.Name = StringTable.panel2_47;
			// 
			// checkBox1
			// 
			this.checkBox1.AccessibleDescription = null;
			this.checkBox1.AccessibleName = null;
			resources.ApplyResources(this.checkBox1, StringTable.checkBox1_41);
			this.checkBox1.BackgroundImage = null;
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = CheckState.Checked;
			this.checkBox1.Font = null;
			this.checkBox1.Name = StringTable.checkBox1_41;
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// button3
			// 
			this.button3.AccessibleDescription = null;
			this.button3.AccessibleName = null;
			resources.ApplyResources(this.button3, StringTable.button3_46);
			this.button3.BackgroundImage = null;
			this.button3.Font = null;
			this.button3.Name = StringTable.button3_46;
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new EventHandler(this.PrintPreviewButton_Click);
			// 
			// button4
			// 
			this.button4.AccessibleDescription = null;
			this.button4.AccessibleName = null;
			resources.ApplyResources(this.button4, StringTable.button4_54);
			this.button4.BackgroundImage = null;
			this.button4.Font = null;
			this.button4.Name = StringTable.button4_54;
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new EventHandler(this.ConfigPageButton_Click);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, StringTable.label3_57);
			this.label1.Font = null;
			this.label1.Name = StringTable.label3_57;
			// 
			// button1
			// 
			this.button1.AccessibleDescription = null;
			this.button1.AccessibleName = null;
			resources.ApplyResources(this.button1, StringTable.printButton);
			this.button1.BackgroundImage = null;
			this.button1.Font = null;
			this.button1.Name = StringTable.printButton;
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.OKbutton_Click);
			// 
			// button2
			// 
			this.button2.AccessibleDescription = null;
			this.button2.AccessibleName = null;
			resources.ApplyResources(this.button2, StringTable.configurePageButton);
			this.button2.BackgroundImage = null;
			this.button2.Font = null;
			this.button2.Name = StringTable.configurePageButton;
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler(this.LaunchButton_Click);
			// 
			// pageSetupDialog1
			// 
			this.pageSetupDialog1.Document = this.printDocument1;
			// 
			// RemovedPaths
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, StringTable.FormTitle_25);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Font = null;
			this.Name = StringTable.RemovedPaths_30;
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
		}

		void LaunchButton_Click(object sender, EventArgs e)
		{
			// Plain concatenation: no separator is added between the startup folder and the file
			// name.
			string filePath = Application.StartupPath + StringTable.LaunchFileName;
			if (File.Exists(filePath)) {
				MessageBox.Show(General.ApplicationName + AppResources.LaunchMessage, AppResources.InformationCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				Process.Start(filePath);
			} else {
				// When this message returns OK, the process ends with code 38 and the Close below
				// is never reached.
				DialogResult result = MessageBox.Show(AppResources.LaunchFileMissingMessage, AppResources.InformationCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				if (result == DialogResult.OK) {
					Environment.Exit(38);
				}
			}
			Close();
		}

		void OKbutton_Click(object sender, EventArgs e)
		{
			pathListView.Title = AppResources.__Files_that_do_not_exist_anymore;
			pathListView.Page = AppResources.dataGridView1_Page;
			// Read on every print, so toggling the checkbox takes effect without reopening the
			// form.
			pathListView.FitToPage = checkBox1.Checked;
			pathListView.Print();
		}

		void ConfigPageButton_Click(object sender, EventArgs e)
		{
			pathListView.PageSetup();
		}

		void PrintPreviewButton_Click(object sender, EventArgs e)
		{
			pathListView.Title = AppResources.__Files_that_do_not_exist_anymore;
			pathListView.Page = AppResources.dataGridView1_Page;
			pathListView.FitToPage = checkBox1.Checked;
			pathListView.PrintPreview();
		}
	}
}
