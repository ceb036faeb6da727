using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Linker.Forms
{
	/// <summary>
	/// Displays a modal dialog while operations are occuring.
	/// </summary>
	public class ProgressDialog : Form
	{
		/// <summary>
		/// Its importWorker is polled by the timer to decide whether the bar should advance.
		/// </summary>
		private FrmTrayBar frmTrayBar;
		private bool useFree;
		private IContainer components;
		internal ProgressBar progressBar;
		internal ProgressBar secondProgressBar;
		private Label label3;
		private Label label1;
		private Label label2;
		internal Timer animationTimer;

		/// <summary>
		/// Create a new instance of the ProgressDialog class.
		/// </summary>
		public ProgressDialog(FrmTrayBar frmTrayBar, bool useFree)
		{
			InitializeComponent();
			this.useFree = useFree;
			this.frmTrayBar = frmTrayBar;
			progressBar.Maximum = 100;
			// Starts the bar a little above empty so it is visibly active at once.
			progressBar.Value = 5;
			// The free mode shows only one message and the timer leaves the bar where it is.
			if (useFree) {
				label3.Text = AppResources.UsingFreeMessage;
				label1.Text = string.Empty;
				label2.Text = string.Empty;
			}
		}

		private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressDialog));
			this.progressBar = new ProgressBar();
			this.secondProgressBar = new ProgressBar();
			this.label3 = new Label();
			this.label1 = new Label();
			this.label2 = new Label();
			this.animationTimer = new Timer(this.components);
			this.SuspendLayout();
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, StringTable.progBarBusy__5);
			this.progressBar.Name = StringTable.progBarBusy__5;
			// 
			// secondProgressBar
			// 
			resources.ApplyResources(this.secondProgressBar, StringTable.progBarBusy2__5);
			this.secondProgressBar.Name = StringTable.progBarBusy2__5;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, StringTable.label3_57);
			this.label3.Name = StringTable.label3_57;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, StringTable.label1_58);
			this.label1.Name = StringTable.label1_58;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, StringTable.label2_59);
			this.label2.Name = StringTable.label2_59;
			// 
			// animationTimer
			// 
			this.animationTimer.Enabled = true;
			this.animationTimer.Interval = 20;
			this.animationTimer.Tick += (object sender, EventArgs e) => {
				if (useFree)
					return;
				if (frmTrayBar.importWorker != null && frmTrayBar.importWorker.IsBusy) {
					if (progressBar.Value < progressBar.Maximum) {
						progressBar.Value += 1;
					} else {
						progressBar.Value = 0;
					}
				}
			};
			// 
			// ProgressDialog
			// 
			resources.ApplyResources(this, StringTable.FormTitle_25);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.secondProgressBar);
			this.Controls.Add(this.progressBar);
			this.DoubleBuffered = true;
			this.MaximizeBox = false;
			this.Name = StringTable.ProgressDialog_19;
			this.TopMost = true;
			this.FormClosing += new FormClosingEventHandler(this.ProgressDialog_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
