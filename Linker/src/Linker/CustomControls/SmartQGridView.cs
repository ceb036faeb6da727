using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Linker.Forms;
using Linker.SmartQDatabase;

using LinkerUtil;

using Shortcut = Linker.SmartQDatabase.Shortcut;

namespace Linker.CustomControls
{
    /// <summary>
    /// Grid of shortcuts shared by the Inbox and the QBox views. Column 0 is the tick box, column 2
    /// the icon the derived grids paint; the others show the fields of ShortcutList's table. Rows
    /// dragged out of the grid travel as a file drop of their target paths.
    /// </summary>
    public class SmartQGridView : DataGridView
    {
        private DataSourceType dataSourceType = DataSourceType.Inbox;
        private FrmMain mainForm = null;
        private Rectangle dragBox = Rectangle.Empty;

        /// <summary>
        /// The drag under way: set when the mouse leaves the drag box of a pressed row, cleared
        /// once the drop is over.
        /// </summary>
        protected DataObject dataToDrag = null;
        protected bool draggingStarted = false;

        /// <summary>
        /// Top row shown when the user last scrolled; a reload scrolls back to it.
        /// </summary>
        protected int firstDisplayedRowIndex = -1;

        /// <summary>
        /// Written by NoteDialog when OK is used.
        /// </summary>
        internal string customValueField;
        internal string customCommentField;
        internal string customKeywordsField;

        public SmartQGridView()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            DataGridViewCheckBoxColumn checkColumn = new DataGridViewCheckBoxColumn();
            checkColumn.Width = 24;
            Columns.Add(checkColumn);
            AddFieldColumn(FieldNames.Name, "Name", 200);
            DataGridViewTextBoxColumn iconColumn = new DataGridViewTextBoxColumn();
            iconColumn.Width = 24;
            iconColumn.ReadOnly = true;
            iconColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            Columns.Add(iconColumn);
            AddFieldColumn(FieldNames.Tags, "Tags", 120);
            AddFieldColumn(FieldNames.Notes, "Note", 150);
            AddFieldColumn(FieldNames.ExtendedFileType, "Type", 100);
            AddFieldColumn(FieldNames.FormatedTargetFileLastWriteTime, "Modified", 120);
            AddFieldColumn(FieldNames.ParentDirectoryName, "Folder", 120);
            AddFieldColumn(FieldNames.FileName, "Path", 300);

            this.CellPainting += SmartQGridView_CellPainting;
            // A tick is committed at once, so CheckedItems sees it without leaving the cell.
            this.CurrentCellDirtyStateChanged += (object sender, EventArgs e) =>
            {
                if (IsCurrentCellDirty)
                    CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            this.Scroll += (object sender, ScrollEventArgs e) =>
            {
                if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
                    firstDisplayedRowIndex = FirstDisplayedScrollingRowIndex;
            };
            this.MouseDown += SmartQGridView_MouseDown;
            this.MouseMove += SmartQGridView_MouseMove;
            this.MouseUp += (object sender, MouseEventArgs e) =>
            {
                dragBox = Rectangle.Empty;
            };
            this.CellDoubleClick += SmartQGridView_CellDoubleClick;
        }

        /// <summary>
        /// Which list the grid shows; each LoadItems sets it.
        /// </summary>
        public DataSourceType DataSourceType
        {
            get
            {
                return dataSourceType;
            }
        }

        public DataSourceType ActiveDataSource
        {
            get
            {
                return dataSourceType;
            }
        }

        public FrmMain MainForm
        {
            get
            {
                return mainForm;
            }
            set
            {
                mainForm = value;
            }
        }

        /// <summary>
        /// Rows whose tick box in column 0 is ticked, in display order.
        /// </summary>
        public List<DataGridViewRow> CheckedItems
        {
            get
            {
                List<DataGridViewRow> checkedRows = new List<DataGridViewRow>();
                foreach (DataGridViewRow row in Rows)
                {
                    DataGridViewCheckBoxCell cell = row.Cells[0] as DataGridViewCheckBoxCell;
                    if (cell != null && cell.Value != null && (bool)cell.Value)
                        checkedRows.Add(row);
                }
                return checkedRows;
            }
        }

        public DataSourceType GetDataSourceType()
        {
            return dataSourceType;
        }

        public void SetDataSourceType(DataSourceType type)
        {
            dataSourceType = type;
        }

        /// <summary>
        /// The derived grids paint their icon column here and call this base last; it draws
        /// nothing itself.
        /// </summary>
        public virtual void SmartQGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
        }

        /// <summary>
        /// Paints the cell's background and border, so no earlier icon stays in it.
        /// </summary>
        protected void ClearImageRectangle(DataGridViewCellPaintingEventArgs e)
        {
            e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground | DataGridViewPaintParts.Border);
        }

        /// <summary>
        /// A square of 16 pixels, or less in a smaller cell, centred in the cell.
        /// </summary>
        protected Rectangle GetIconRectangle(Rectangle cellBounds)
        {
            int size = Math.Min(16, Math.Min(cellBounds.Width, cellBounds.Height) - 2);
            return new Rectangle(cellBounds.X + (cellBounds.Width - size) / 2, cellBounds.Y + (cellBounds.Height - size) / 2, size, size);
        }

        protected void SelectCheckBox(DataGridViewRow row, bool check)
        {
            DataGridViewCheckBoxCell cell = row.Cells[0] as DataGridViewCheckBoxCell;
            cell.Value = check;
        }

        /// <summary>
        /// Opens the NoteDialog for the shortcut. On OK its comment becomes the shortcut's Note and
        /// its keywords the shortcut's Tags, both stored through UpdateInDatabase.
        /// </summary>
        protected void ShowNoteDialog(Shortcut sc)
        {
            SmartQDatabase.SmartQDatabase db = SmartQDatabase.SmartQDatabase.GetInstance();
            NoteDialog dialog = new NoteDialog(this);
            dialog.secondTextBox.Text = sc.Note;
            dialog.searchTextBox.Text = sc.Tags;
            // The known tags are offered only after the text is set, so the dialog opens without
            // its suggestion list.
            dialog.searchTextBox.AutoCompleteCustomSource.AddRange(db.Tags.ToArray());
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            sc.Note = customCommentField;
            sc.Tags = customKeywordsField.Trim();
            if (sc.MyDataRow != null)
            {
                sc.MyDataRow[FieldNames.Notes.ToString()] = sc.Note;
                sc.MyDataRow[FieldNames.Tags.ToString()] = sc.Tags;
            }
            db.UpdateInDatabase(sc, sc.ShortcutType, UpdateActions.ScAddNote);
            db.UpdateInDatabase(sc, sc.ShortcutType, UpdateActions.ScUpdateTags);
        }

        private void AddFieldColumn(FieldNames field, string headerText, int width)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = field.ToString();
            column.HeaderText = headerText;
            column.Width = width;
            column.ReadOnly = true;
            Columns.Add(column);
        }

        /// <summary>
        /// A double click on a row's note or tags opens the NoteDialog for its shortcut.
        /// </summary>
        private void SmartQGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0)
                    return;

                string field = Columns[e.ColumnIndex].DataPropertyName;
                Shortcut sc = (Rows[e.RowIndex].DataBoundItem as DataRowView)[FieldNames.SmartQObject.ToString()] as Shortcut;
                if (sc != null && (field == FieldNames.Notes.ToString() || field == FieldNames.Tags.ToString()))
                    ShowNoteDialog(sc);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        private void SmartQGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // A drag starts only from a row, once the mouse leaves this box around the press.
            if (e.Button == MouseButtons.Left && HitTest(e.X, e.Y).RowIndex >= 0)
            {
                Size dragSize = SystemInformation.DragSize;
                dragBox = new Rectangle(new Point(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2), dragSize);
            }
            else
            {
                dragBox = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Drags the ticked rows, or the selected rows when none is ticked, as a file drop of their
        /// target paths. The drop targets run while DoDragDrop waits, so draggingStarted tells them
        /// the files come from this grid.
        /// </summary>
        private void SmartQGridView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || dragBox == Rectangle.Empty || dragBox.Contains(e.Location) || draggingStarted)
                return;

            dragBox = Rectangle.Empty;
            try
            {
                List<DataGridViewRow> rows = CheckedItems;
                if (rows.Count == 0)
                {
                    foreach (DataGridViewRow row in SelectedRows)
                        rows.Add(row);
                }

                List<string> fileNames = new List<string>();
                foreach (DataGridViewRow row in rows)
                {
                    Shortcut sc = (row.DataBoundItem as DataRowView)[FieldNames.SmartQObject.ToString()] as Shortcut;
                    if (sc != null)
                        fileNames.Add(sc.FileName);
                }
                if (fileNames.Count == 0)
                    return;

                dataToDrag = new DataObject(DataFormats.FileDrop, fileNames.ToArray());
                draggingStarted = true;
                DoDragDrop(dataToDrag, DragDropEffects.Copy | DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                dataToDrag = null;
                draggingStarted = false;
            }
        }
    }
}
