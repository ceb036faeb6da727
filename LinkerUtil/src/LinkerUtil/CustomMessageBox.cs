/*
 * Builds a message box with one or two buttons, an icon, and under the message either a checkbox,
 * a link label or neither. Each constructor stores its text and options, then InitializeComponent
 * creates the controls and SetUp fills them. A button click copies that button's DialogResult into
 * _defaultResult and sets closed. When the checkbox is visible, the first button writes its
 * checked state under HKCU, and a later ShowDialog returns the default result without showing the
 * form if that stored value is true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LinkerUtil
{
	public class CustomMessageBox : Form
	{
		private Button button1;

		private Button button2;

		private CheckBox checkBox1;

		private Label label1;

		private PictureBox pictureBox1;

		private Container components;

		private string _boxMessage;

		private string _checkMessage;

		private string _registryKey;

		private string _registryValue;

		private DialogResult _defaultResult;

		private MessageBoxButtons _buttons;

		private MessageBoxIcon _icon;

		private LinkLabel linkLabel1;

		/// <summary>
		/// Set by either button's click handler; Show polls it to decide when to return.
		/// </summary>
		private bool closed;

		private string _defaultRegistryKey = $"Software\\{General.ApplicationName}\\Ignore\\Dialog\\";

		public CustomMessageBox(string boxMessage, string checkMessage, string title, DialogResult defaultResult, MessageBoxButtons buttons, MessageBoxIcon icon, bool showLink)
		{
			_boxMessage = boxMessage;
			_checkMessage = checkMessage;
			Text = title;
			_registryKey = _defaultRegistryKey;
			_registryValue = "Dialog";
			_defaultResult = defaultResult;
			_buttons = buttons;
			_icon = icon;
			InitializeComponent();
			SetUp(showLink);
		}

		/// <summary>
		/// Leaves the check message and both registry fields null; with showCheckbox false, neither
		/// the checkbox nor the link appears.
		/// </summary>
		public CustomMessageBox(string boxMessage, string title, DialogResult defaultResult, MessageBoxButtons buttons, MessageBoxIcon icon, bool showLink, bool showCheckbox)
		{
			_boxMessage = boxMessage;
			Text = title;
			_defaultResult = defaultResult;
			_buttons = buttons;
			_icon = icon;
			InitializeComponent();
			SetUp(showLink, showCheckbox);
		}

		/// <summary>
		/// The caller chooses the HKCU subkey and value name, so each dialog can keep its own
		/// stored choice.
		/// </summary>
		public CustomMessageBox(string boxMessage, string checkMessage, string title, DialogResult defaultResult, MessageBoxButtons buttons, MessageBoxIcon icon, string registryKey, string registryValue, bool showLink)
		{
			_boxMessage = boxMessage;
			_checkMessage = checkMessage;
			Text = title;
			_registryKey = registryKey;
			_registryValue = registryValue;
			_defaultResult = defaultResult;
			_buttons = buttons;
			_icon = icon;
			InitializeComponent();
			SetUp(showLink);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any button style other than OK, YesNo and OKCancel falls back to Yes/No captions and
		/// results. With OK, button1 is moved and button2 is hidden.
		/// </summary>
		private void SetUp(bool showLink, bool showCheckbox = true)
		{
			switch (_buttons)
			{
				case MessageBoxButtons.OK:
					button1.Text = ResourceStrings.GetOkText();
					button1.DialogResult = DialogResult.OK;
					button1.Location = new Point(145, 57);
					button2.Visible = false;
					break;
				case MessageBoxButtons.YesNo:
					button1.Text = ResourceStrings.GetYesText();
					button1.DialogResult = DialogResult.Yes;
					button2.Text = ResourceStrings.GetNoText();
					button2.DialogResult = DialogResult.No;
					break;
				case MessageBoxButtons.OKCancel:
					button1.Text = ResourceStrings.GetOkText();
					button1.DialogResult = DialogResult.OK;
					button2.Text = ResourceStrings.GetCancelText();
					button2.DialogResult = DialogResult.Cancel;
					break;
				default:
					button1.Text = ResourceStrings.GetYesText();
					button1.DialogResult = DialogResult.Yes;
					button2.Text = ResourceStrings.GetNoText();
					button2.DialogResult = DialogResult.No;
					break;
			}
			// Icons without their own case, such as None, fall back to the question icon, so
			// pictureBox1 always has an image before the cast below.
			switch (_icon)
			{
				case MessageBoxIcon.Question:
					pictureBox1.Image = Bitmap.FromHicon(SystemIcons.Question.Handle);
					break;
				case MessageBoxIcon.Exclamation:
					pictureBox1.Image = Bitmap.FromHicon(SystemIcons.Warning.Handle);
					break;
				case MessageBoxIcon.Hand:
					pictureBox1.Image = Bitmap.FromHicon(SystemIcons.Error.Handle);
					break;
				case MessageBoxIcon.Asterisk:
					pictureBox1.Image = Bitmap.FromHicon(SystemIcons.Information.Handle);
					break;
				default:
					pictureBox1.Image = Bitmap.FromHicon(SystemIcons.Question.Handle);
					break;
			}
			((Bitmap)pictureBox1.Image).MakeTransparent();
			label1.Text = _boxMessage;
			// showLink takes priority over showCheckbox: the link shows the check message and the
			// checkbox is hidden, so button1 skips SaveReg.
			if (showLink)
			{
				checkBox1.Enabled = false;
				checkBox1.Visible = false;
				linkLabel1.Enabled = true;
				linkLabel1.Visible = true;
				linkLabel1.Text = _checkMessage;
			}
			else if (!showCheckbox)
			{
				checkBox1.Enabled = false;
				checkBox1.Visible = false;
				linkLabel1.Enabled = false;
				linkLabel1.Visible = false;
			}
			else
			{
				checkBox1.Enabled = true;
				checkBox1.Visible = true;
				linkLabel1.Enabled = false;
				linkLabel1.Visible = false;
				checkBox1.Text = _checkMessage;
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessageBox));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			base.SuspendLayout();
			this.button1.AccessibleDescription = null;
			this.button1.AccessibleName = null;
			componentResourceManager.ApplyResources(this.button1, "button1");
			this.button1.BackgroundImage = null;
			this.button1.Font = null;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += delegate
			{
				closed = true;
				if (checkBox1.Visible)
				{
					SaveReg();
				}
				_defaultResult = button1.DialogResult;
				Close();
			};
			this.button2.AccessibleDescription = null;
			this.button2.AccessibleName = null;
			componentResourceManager.ApplyResources(this.button2, "button2");
			this.button2.BackgroundImage = null;
			this.button2.Font = null;
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += delegate
			{
				closed = true;
				_defaultResult = button2.DialogResult;
				Close();
			};
			this.checkBox1.AccessibleDescription = null;
			this.checkBox1.AccessibleName = null;
			componentResourceManager.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.BackgroundImage = null;
			this.checkBox1.Font = null;
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			componentResourceManager.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			this.pictureBox1.AccessibleDescription = null;
			this.pictureBox1.AccessibleName = null;
			componentResourceManager.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = null;
			this.pictureBox1.Font = null;
			this.pictureBox1.ImageLocation = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			this.linkLabel1.AccessibleDescription = null;
			this.linkLabel1.AccessibleName = null;
			componentResourceManager.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Font = null;
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			componentResourceManager.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			base.ControlBox = false;
			base.Controls.Add(this.linkLabel1);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.checkBox1);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			this.Font = null;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			base.Name = "CustomMessageBox";
			base.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Shows the form without modality but blocks the caller, pumping messages every 50 ms
		/// until a button sets closed; it never reads the registry.
		/// </summary>
		public new DialogResult Show()
		{
			base.Show();
			while (!closed)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return _defaultResult;
		}

		/// <summary>
		/// A stored true value skips the dialog and returns the constructor's default. A read
		/// failure, or no registry key as with the showCheckbox overload, falls through to showing
		/// the dialog.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			try
			{
				using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(_registryKey))
				{
					if (Convert.ToBoolean(registryKey.GetValue(_registryValue, false)))
					{
						return _defaultResult;
					}
				}
			}
			catch
			{
			}
			// The result is whatever a clicked button stored, or the constructor's default
			// otherwise.
			base.ShowDialog();
			return _defaultResult;
		}

		/// <summary>
		/// Called only from button1's click while the checkbox is visible; any write failure,
		/// including one caused by a null key name, is swallowed.
		/// </summary>
		private void SaveReg()
		{
			try
			{
				using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(_registryKey))
				{
					registryKey.SetValue(_registryValue, checkBox1.Checked);
				}
			}
			catch
			{
			}
		}
	}
}
