using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Linker.Forms
{
	/// <summary>
	/// Dialog that collects a value, a comment and space-separated keywords, and writes them into
	/// the grid view passed to the constructor only when OK is used.
	/// </summary>
	public class NoteDialog : Form
	{
		private IContainer components;
		internal Button cancelButton;
		internal Button okButton;
		internal TextBox firstTextBox;
		internal Label firstLabel;
		internal Label thirdLabel;
		internal TextBox searchTextBox;
		internal TextBox secondTextBox;
		internal Label secondLabel;
		private ListBox suggestionsListBox;
		private CustomControls.SmartQGridView sgdv_;
		string[] suggestions;
		int wordNr;
		int suggestionsX;

		public NoteDialog(CustomControls.SmartQGridView sgdv)
		{
			InitializeComponent();
			sgdv_ = sgdv;
			// Remembers the keyword box's left edge so the suggestion list can be shifted right
			// from it as the user types.
			suggestionsX = searchTextBox.Location.X;
			this.BackColor = Color.FromArgb(235, 240, 255);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(NoteDialog));
			this.firstTextBox = new TextBox();
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.searchTextBox = new TextBox();
			this.secondTextBox = new TextBox();
			this.firstLabel = new Label();
			this.secondLabel = new Label();
			this.thirdLabel = new Label();
			this.suggestionsListBox = new ListBox();
			this.SuspendLayout();
			// 
			// firstTextBox
			// 
			resources.ApplyResources(this.firstTextBox, StringTable.Q00_55);
			this.firstTextBox.BackColor = Color.White;
			this.firstTextBox.BorderStyle = BorderStyle.FixedSingle;
			this.firstTextBox.Name = StringTable.Q00_55;
			this.firstTextBox.KeyUp += new KeyEventHandler(this.FirstTextBox_KeyUp);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, StringTable.Q00_4);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = StringTable.Q00_4;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, StringTable.Q00_43);
			this.okButton.Name = StringTable.Q00_43;
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OKbutton_Click);
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, StringTable.Q00_76);
			this.searchTextBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			this.searchTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
			this.searchTextBox.BorderStyle = BorderStyle.FixedSingle;
			this.searchTextBox.Name = StringTable.Q00_76;
			this.searchTextBox.TextChanged += new EventHandler(this.SearchTextBox_TextChanged);
			this.searchTextBox.KeyUp += (object sender, KeyEventArgs e) => {
				if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right) {
					if (suggestionsListBox.Visible) {
						suggestionsListBox.Focus();
						if (suggestionsListBox.Items.Count > 0)
							suggestionsListBox.SelectedIndex = 0;
					}
				}
				if (e.KeyCode == Keys.Return) {
					if (!suggestionsListBox.Visible)
						OKbutton_Click(null, null);
				}
				if (e.KeyCode == Keys.Escape) {
					if (!suggestionsListBox.Visible)
						Close();
				}
			};
			// 
			// secondTextBox
			// 
			resources.ApplyResources(this.secondTextBox, StringTable.Q00_111);
			this.secondTextBox.BorderStyle = BorderStyle.FixedSingle;
			this.secondTextBox.Name = StringTable.Q00_111;
			this.secondTextBox.KeyUp += (object sender, KeyEventArgs e) => {
				if (e.KeyCode == Keys.Return) {
					if (!suggestionsListBox.Visible)
						OKbutton_Click(null, null);
				}
				if (e.KeyCode == Keys.Escape) {
					if (!suggestionsListBox.Visible)
						Close();
				}
			};
			// 
			// firstLabel
			// 
			resources.ApplyResources(this.firstLabel, StringTable.label3_57);
			this.firstLabel.BackColor = SystemColors.Control;
			this.firstLabel.Name = StringTable.label3_57;
			// 
			// secondLabel
			// 
			resources.ApplyResources(this.secondLabel, StringTable.label1_58);
			this.secondLabel.Name = StringTable.label1_58;
			// 
			// thirdLabel
			// 
			resources.ApplyResources(this.thirdLabel, StringTable.label2_59);
			this.thirdLabel.Name = StringTable.label2_59;
			// 
			// suggestionsListBox
			// 
			this.suggestionsListBox.BorderStyle = BorderStyle.FixedSingle;
			this.suggestionsListBox.FormattingEnabled = true;
			resources.ApplyResources(this.suggestionsListBox, StringTable.Q00_182);
			this.suggestionsListBox.Name = StringTable.Q00_182;
			this.suggestionsListBox.Sorted = true;
			this.suggestionsListBox.TabStop = false;
			this.suggestionsListBox.LostFocus += (object sender, EventArgs e) => {
				this.suggestionsListBox.Visible = false;
			};
			this.suggestionsListBox.DoubleClick += new EventHandler(this.suggestionsListBox_DoubleClick);
			this.suggestionsListBox.KeyUp += new KeyEventHandler(this.WordChoice_KeyUp);
			this.suggestionsListBox.Click += new EventHandler(this.suggestionsListBox_DoubleClick);
			// 
			// NoteDialog
			// 
			resources.ApplyResources(this, StringTable.FormTitle_25);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.suggestionsListBox);
			this.Controls.Add(this.thirdLabel);
			this.Controls.Add(this.secondLabel);
			this.Controls.Add(this.firstLabel);
			this.Controls.Add(this.secondTextBox);
			this.Controls.Add(this.searchTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.firstTextBox);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.Name = StringTable.Q00_15;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.Load += new EventHandler(this.NoteDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		void NoteDialog_Load(object sender, EventArgs e)
		{
			// Puts the suggestion list directly under the keyword box; only its X changes
			// afterwards.
			suggestionsListBox.Location = new Point(searchTextBox.Location.X, searchTextBox.Location.Y + searchTextBox.Height);
		}

		void CancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void OKbutton_Click(object sender, EventArgs e)
		{
			// DialogResult is set before the grid fields are written; Close follows, so the caller
			// sees OK together with the new values.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			sgdv_.customValueField = firstTextBox.Text;
			sgdv_.customCommentField = secondTextBox.Text;
			sgdv_.customKeywordsField = searchTextBox.Text;
			this.Close();
		}

		void SearchTextBox_TextChanged(object sender, EventArgs e)
		{
			// An empty box clears the word state so no stale suggestions stay visible.
			if (searchTextBox.Text.Length == 0) {
				suggestions = null;
				wordNr = 0;
				suggestionsListBox.Visible = false;
				return;
			}
			suggestions = searchTextBox.Text.Split(new char[] { ' ' });
			// wordNr is the 1-based index of the last word; "red gr" splits into two parts, so
			// wordNr is 2 and "gr" is matched.
			wordNr = suggestions.Length;
			//if there is no word (length == 2 with first empty), assume we are at word 1
			if (suggestions.Length == 2 && suggestions[0] == string.Empty) {
				wordNr = 1;
			}
			// A trailing space leaves an empty last part, which lists every keyword not yet in the
			// text.
			OcurrencesTextBox(suggestions[wordNr - 1]);
			//if no ocurrences, hide the autocomplete suggestion list
			if (suggestionsListBox.Items.Count == 0) {
				suggestionsListBox.Visible = false;
			}
			//get the size of the text written (string size) so we move along the suggestions list for each new word
			SizeF size = GetStringSizeWithoutWordsAfterCarret(searchTextBox);
			//we use a little factor that will make the list location move to the right every time we write a letter in the textbox
			// the factor is bigger for each new word we write
			// 2 is an heuristic value at this moment but should be the average width of a letter: (float)(measureString template)
			int posX = suggestionsX + (int)size.Width - (wordNr * 2);
			//limit the max posX, to avoid (in a too naive way) the overlap of words
			if (posX >= this.Width - suggestionsListBox.Width) {
				posX = this.Width - suggestionsListBox.Width;
			}
			//set it to the calculated coordinates
			suggestionsListBox.Location = new Point(posX, suggestionsListBox.Location.Y);
		}


		/// <summary>
		/// Returns the displayed size of the text before the carret,
		/// so we can put the suggestions list box right there
		/// </summary>
		/// <param name="tb"></param>
		/// <returns></returns>
		private SizeF GetStringSizeWithoutWordsAfterCarret(TextBox tb)
		{
			using (Graphics g = Graphics.FromHwnd(tb.Handle)) {
				// Only text before the caret is measured, so the list follows the caret rather
				// than the end of the text.
				return g.MeasureString(tb.Text.Substring(0, tb.SelectionStart), tb.Font);
			}
		}


		/// <summary>
		/// Fills the list with the words from the AutoCompleteCustomSource that match the starting word written (case insensitive)
		/// </summary>
		/// <param name="word"></param>
		private void OcurrencesTextBox(string word)
		{
			suggestionsListBox.Items.Clear();
			// An empty word lists every keyword not already in the text; matching is
			// case-insensitive.
			if (word == string.Empty) {
				foreach (var item in searchTextBox.AutoCompleteCustomSource) {
					string str = (string)item;
					if (!searchTextBox.Text.ToLower().Contains(str.ToLower()))
						suggestionsListBox.Items.Add(str);
					// The list is shown as soon as any candidate exists, even one skipped as
					// already present; the caller hides it again when nothing was added.
					suggestionsListBox.Visible = true;
				}
			} else {
				foreach (string item in this.searchTextBox.AutoCompleteCustomSource) {
					if (item.ToLower().StartsWith(word.ToLower())) {
						if (!searchTextBox.Text.ToLower().Contains(item.ToLower()))
							suggestionsListBox.Items.Add(item);
						suggestionsListBox.Visible = true;
					}
				}
			}
		}

		void WordChoice_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && suggestionsListBox.Visible) {
				InsertValueOnTextBox();
			}
			if (e.KeyCode == Keys.Escape) {
				searchTextBox.Focus();
				suggestionsListBox.Visible = false;
			}
		}

		void suggestionsListBox_DoubleClick(object sender, EventArgs e)
		{
			// Click and DoubleClick both use this handler, so one click inserts the word.
			if (suggestionsListBox.SelectedItems.Count == 1 && suggestionsListBox.SelectedItem != null) {
				InsertValueOnTextBox();
			}
		}

		private void InsertValueOnTextBox()
		{
			if (suggestionsListBox.SelectedItems.Count == 1 && suggestionsListBox.SelectedItem != null) {
				string selectedWord = suggestionsListBox.SelectedItem.ToString().Trim();
				//check if they are writing the first word
				if (wordNr == 1) {
					searchTextBox.Text = selectedWord;
				} else {
					//we add if we are in the middle of the line, concatenating
					//first we get the size of the text before this current word
					int resp = searchTextBox.Text.LastIndexOf(' ');
					// Unless the text ends with a space, the partly typed last word is cut off at
					// the last space and replaced.
					if (resp != searchTextBox.Text.Length - 1) {
						searchTextBox.Text = searchTextBox.Text.Substring(0, resp);
					}
					if (!searchTextBox.Text.EndsWith(" ")) {
						searchTextBox.Text = searchTextBox.Text + " ";
					}
					searchTextBox.Text = searchTextBox.Text + selectedWord;
				}
				//focus back on the textbox
				searchTextBox.Focus();
				suggestionsListBox.Visible = false;
				//set the cursor at the end of this text
				searchTextBox.Select(searchTextBox.Text.Length, 0);
			}
		}

		void FirstTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter and Escape act only while no suggestion list is open, so those keys do not
			// close the dialog while a suggestion is being picked.
			if (e.KeyCode == Keys.Return) {
				if (!suggestionsListBox.Visible)
					OKbutton_Click(null, null);
			}
			if (e.KeyCode == Keys.Escape) {
				if (!suggestionsListBox.Visible)
					Close();
			}
		}
	}
}
