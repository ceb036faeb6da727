/*
 * Shows a modal dialog with one text box and returns the typed text as a string. Layout comes from
 * the form's resources. The Show overloads run the base ShowDialog and read the text box
 * afterwards, while Cancel clears it first, so a cancelled dialog and an empty entry both yield an
 * empty string.
 */
namespace Linker.Classes 
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    
	/// <summary>
	/// Summary description for InputBox.
	/// </summary>
	public class InputBox : Form
	{
        internal TextBox inputTextBox;

        internal Button okButton;
        internal Button cancelButton;
        private Container components;

        /// <summary>
        /// caption is the window title, text the preset input.
        /// </summary>
        public InputBox(string caption, string text)
        {
            InitializeComponent();
            this.Text = caption;
            inputTextBox.Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InputBox));
            this.inputTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            this.inputTextBox.AccessibleDescription = null;
            this.inputTextBox.AccessibleName = null;
            resources.ApplyResources(this.inputTextBox, "tbInput");
            this.inputTextBox.BackgroundImage = null;
            this.inputTextBox.Font = null;
            this.inputTextBox.Name = "tbInput";
            this.inputTextBox.KeyDown += new KeyEventHandler(this.tbInput_KeyDown);
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "btnOk");
            this.okButton.BackgroundImage = null;
            this.okButton.Font = null;
            this.okButton.Name = "btnOk";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.btnOk_Click);
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "btnCancel");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Font = null;
            this.cancelButton.Name = "btnCancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.btnCancel_Click);
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.inputTextBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.Name = "InputBox";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void tbInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Escape in the text box are mapped to clicks on OK and Cancel, so both keys
            // end in the same Close handlers as the buttons.
            if (e.KeyCode == Keys.Return)
            {
                okButton.PerformClick();
            }
            if (e.KeyCode == Keys.Escape)
            {
                cancelButton.PerformClick();
            }
        }

		public string Show (String previewInput)
		{
			inputTextBox.Text = previewInput;
			base.ShowDialog ();
			return inputTextBox.Text;
		}

		public string Show ()
		{
			base.ShowDialog ();
			return inputTextBox.Text;
		}

		/// <summary>
		/// These hide Form.ShowDialog with new, so a call through a Form reference still reaches
		/// the base version and returns a DialogResult, not the text.
		/// </summary>
		public new string ShowDialog ()
		{
			return Show ();
		}

		public string Show(IWin32Window owner)
		{
			base.ShowDialog (owner);
			return inputTextBox.Text;
		}

		public new string ShowDialog(IWin32Window owner)
		{
			return Show (owner);
		}

        private void btnOk_Click(object sender, EventArgs e)
		{
			Close ();
		}

        private void btnCancel_Click(object sender, EventArgs e)
		{
			// Clearing before Close is what makes a cancelled dialog return an empty string from
			// Show.
			inputTextBox.Text = string.Empty;
			Close ();
		}
	}
}
