/*
 * A grid that shows one list of shortcuts at a time: each LoadItems overload records the kind of
 * list with SetDataSourceType, then binds that list's DataTable through the shared BindingSource.
 * Drops of text or files are handed to the tree view, which stores them in the list or folder that
 * matches the data source type or the tree's selected node. Cell painting draws a per-row icon in
 * column 2. UpdateCurrentView saves the ticked rows by rowid, reloads through LoadItems or the
 * tree, then ticks them again. MyTreeView and MyBindingSource have to be set before any load, drop
 * or refresh, because these paths dereference them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Linker.SmartQDatabase;
using Shortcut = Linker.SmartQDatabase.Shortcut;

using LinkerUtil;


namespace Linker.CustomControls
{
    public class QBoxGridView : SmartQGridView
    {
        /// <summary>
        /// Tree whose selected node picks the drop target and whose ShowNodeContent reloads the
        /// grid; it is null until the MyTreeView setter runs.
        /// </summary>
        private QBoxTreeView myTreeView = null;
        /// <summary>
        /// One BindingSource reused by every LoadItems overload; it is null until assigned, and a
        /// load before then throws inside the try and is only logged.
        /// </summary>
        private BindingSource myBindingSource = null;

        /// <summary>
        /// Rowid strings of the ticked rows, filled by SaveSelectedRows and read by
        /// RestoreSelectedRows; it is kept until the next save clears it.
        /// </summary>
        private List<string> selectedRows = new List<string>();
        /// <summary>
        /// Only LoadItems(QFolder) writes this, so it keeps the last folder path after the grid
        /// switches to another list.
        /// </summary>
        private string currentLoadedQBox = string.Empty;

        public QBoxGridView()
        {
            InitializeEventHandlers();
        }

        public QBoxTreeView MyTreeView
        {
            get
            {
                return myTreeView;
            }
            set
            {
                myTreeView = value;
            }
        }

        public BindingSource MyBindingSource
        {
            get
            {
                return myBindingSource;
            }
            set
            {
                myBindingSource = value;
            }
        }

        /// <summary>
        /// FolderPath of the QFolder on show; empty while the grid shows another list.
        /// </summary>
        public string CurrentLoadedQBox
        {
            get
            {
                // The field is never reset by the other overloads, so the type check is what keeps
                // a stale folder path from being returned.
                if (GetDataSourceType() != DataSourceType.QBox)
                    return string.Empty;
                return currentLoadedQBox;
            }
        }

        private void InitializeEventHandlers()
        {
            this.DragDrop += QBoxGridView_DragDrop;
            // Every drag that enters is accepted as a copy; the DragDrop handler decides
            // afterwards whether to use the data.
            this.DragEnter += (object sender, DragEventArgs e) =>
            {
                e.Effect = DragDropEffects.Copy;
            };
        }

        void QBoxGridView_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        void QBoxGridView_DragDrop(object sender, DragEventArgs e)
        {
            // Search results cannot take new items, so the drop is refused with a message before
            // any data is read.
            if (GetDataSourceType() == DataSourceType.SBox)
            {
                MessageBox.Show(AppResources.MoveItemsToQBox(), General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }
            try
            {
                // A text drop becomes a URL shortcut. The virtual lists (tags, folderless,
                // untagged) are chosen by data source type, and otherwise the selected tree node's
                // Tag is the target; with no such node the text is ignored.
                if (e.Data.GetDataPresent(DataFormats.StringFormat, true))
                {
                    string droppedData = (string)e.Data.GetData(DataFormats.StringFormat, true);
                    if (!string.IsNullOrEmpty(droppedData))
                    {
                        if (GetDataSourceType() == DataSourceType.Tags)
                        {
                            MyTreeView.CreateUrlShortcut(droppedData, SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems);
                        }
                        else if (GetDataSourceType() == DataSourceType.Folderless)
                        {
                            MyTreeView.CreateUrlShortcut(droppedData, SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems);
                        }
                        else if (GetDataSourceType() == DataSourceType.Untagged)
                        {
                            MyTreeView.CreateUrlShortcut(droppedData, SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems);
                        }
                        else if (MyTreeView.SelectedNode != null && MyTreeView.SelectedNode.Tag != null)
                        {
                            MyTreeView.CreateUrlShortcut(droppedData, MyTreeView.SelectedNode.Tag);
                        }
                    }
                }

                // This is checked separately from the text format, so a drop that carries both
                // formats is handled twice.
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                {
                    string[] draggedItems = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                    if (GetDataSourceType() != DataSourceType.SBox && sender is QBoxGridView)
                    {
                        // A selected QFolder node is checked first and wins over the data source
                        // type. For example, a grid showing tags while a folder node is selected
                        // puts the files in that folder.
                        if (MyTreeView.SelectedNode != null && MyTreeView.SelectedNode.Tag is QFolder)
                        {
                            QFolder folder = MyTreeView.SelectedNode.Tag as QFolder;
                            MyTreeView.DropSourceItemsInQFolder(draggedItems, folder);
                        }
                        else if (GetDataSourceType() == DataSourceType.Tags)
                        {
                            List<String> tags = new List<string>();
                            // The tags come from the selection in the tag panel of the inbox grid;
                            // with nothing selected, an empty list is passed on.
                            foreach (ListViewItem tagItem in SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.TagsPanel.MyListView.SelectedItems)
                            {
                                tags.Add(tagItem.Text);
                            }
                            MyTreeView.DropSourceItemsInTaggedItems(draggedItems, tags);
                        }
                        else if (GetDataSourceType() == DataSourceType.Untagged)
                        {
                            MyTreeView.DropSourceItemsInUntaggedItems(draggedItems);
                        }
                        else if (GetDataSourceType() == DataSourceType.Folderless)
                        {
                            MyTreeView.DropSourceItemsInFolderlessItems(draggedItems);
                        }
                        else if (MyTreeView.SelectedNode != null && MyTreeView.SelectedNode.Tag is DoNotWatchItems)
                        {
                            MyTreeView.DropSourceItemsInXBox(draggedItems);
                        }
                    }
                }

                // Clears the drag state of the base grid once the drop is handled; an exception
                // earlier in the try skips this reset, since the catch only logs.
                dataToDrag = null;
                draggingStarted = false;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        public override void SmartQGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                if (e.RowIndex > -1)
                {
                    // Each row is bound to a DataRowView whose SmartQObject column holds the item.
                    // A null item returns at once, so the base painting is skipped for that cell
                    // as well.
                    object smartQObject = (Rows[e.RowIndex].DataBoundItem as DataRowView)[FieldNames.SmartQObject.ToString()];
                    if (smartQObject == null)
                    {
                        return;
                    }
                    // Column 2 is cleared and then drawn by hand: an arrow for a folder, an
                    // up-down icon for a shortcut whose target is a file folder, and nothing for
                    // other items.
                    if (e.ColumnIndex == 2)
                    {
                        ClearImageRectangle(e);
                        if (smartQObject is QFolder)
                        {
                            e.Graphics.DrawImage(AppResources.arrow_12x121(), GetIconRectangle(e.CellBounds));
                        }
                        else if (smartQObject is Shortcut)
                        {
                            Shortcut s = smartQObject as Shortcut;
                            if (s.TargetIsFileFolder)
                            {
                                e.Graphics.DrawImage(AppResources.UpDown(), GetIconRectangle(e.CellBounds));
                            }
                        }
                        // The cell is marked as handled, but the base handler still runs below and
                        // receives the args with Handled already set.
                        e.Handled = true;
                    }
                }
                base.SmartQGridView_CellPainting(sender, e);
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogError(ex);
            }
        }

        /// <summary>
        /// Column 0 is the tick box, and a null value counts as unticked. Rowids are compared as
        /// strings and duplicates are skipped, so two rows with rowid "7" store one entry.
        /// </summary>
        private void SaveSelectedRows()
        {
            selectedRows.Clear();

            foreach (DataGridViewRow row in this.Rows)
            {
                DataGridViewCheckBoxCell cell = row.Cells[0] as DataGridViewCheckBoxCell;
                if (cell.Value != null && (bool)cell.Value == true)
                {
                    if (!selectedRows.Contains((row.DataBoundItem as DataRowView).Row[FieldNames.rowid.ToString()].ToString()))
                    {
                        selectedRows.Add((row.DataBoundItem as DataRowView).Row[FieldNames.rowid.ToString()].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Only rows whose rowid is still in the grid are ticked again. Saved ids that are gone
        /// after the reload are skipped, and ticks on other rows are not cleared.
        /// </summary>
        private void RestoreSelectedRows()
        {
            foreach (string rowid in selectedRows)
            {
                DataGridViewRow row = FindRow(rowid);
                if (row != null)
                {
                    SelectCheckBox(row, true);
                }
            }
        }

        public void LoadItems(QFolder selectedFolder)
        {
            try
            {
                // The type is set before binding, so CurrentLoadedQBox already answers for this
                // folder while the table loads.
                SetDataSourceType(DataSourceType.QBox);
                currentLoadedQBox = selectedFolder.FolderPath;

                selectedFolder.PopulateMyDataTable();
                // The sort is saved and cleared, the old table is unbound, and then the sort is
                // put back. This keeps the old sort from being applied while the list is swapped,
                // and then applies the same sort expression to the new table.
                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = selectedFolder.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
                // Only folder loads restore the scroll position, and only when it is in range: a
                // saved index of 12 with 10 rows is ignored.
                if (firstDisplayedRowIndex >= 0 && firstDisplayedRowIndex < Rows.Count)
                    this.FirstDisplayedScrollingRowIndex = firstDisplayedRowIndex;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        public void LoadItems(DoNotWatchItems xfolder)
        {
            try
            {
                SetDataSourceType(DataSourceType.XBox);
                
                xfolder.PopulateMyDataTable();
                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = xfolder.Shortcuts.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one does not call PopulateMyDataTable; it shows
        /// whatever the search's table already holds.
        /// </summary>
        public void LoadItems(SearchItems sfolder)
        {
            try
            {
                SetDataSourceType(DataSourceType.SBox);
                
                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = sfolder.Shortcuts.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        public void LoadItems(FolderlessItems ufolder)
        {
            try
            {
                SetDataSourceType(DataSourceType.Folderless);

                ufolder.PopulateMyDataTable();
                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = ufolder.Shortcuts.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        public void LoadItems(UntaggedItems ufolder)
        {
            try
            {
                SetDataSourceType(DataSourceType.Untagged);

                ufolder.PopulateMyDataTable();
                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = ufolder.Shortcuts.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        public void LoadItems(TaggedItems taggedItems)
        {
            try
            {
                SetDataSourceType(DataSourceType.Tags);

                taggedItems.PopulateMyDataTable();

                string bindingsource_sort = MyBindingSource.Sort;
                
                MyBindingSource.Sort = string.Empty;
                MyBindingSource.DataSource = null;
                MyBindingSource.DataSource = taggedItems.Shortcuts.MyDataTable;
                myBindingSource.Sort = bindingsource_sort;

                this.DataSource = MyBindingSource;
            }
            catch (Exception ex)
            {
                LinkerUtil.LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Reloads what the grid shows (F5 in the tree), keeping the ticked rows.
        /// </summary>
        public void UpdateCurrentView()
        {
            // The ticks are saved before the reload because rebinding creates new rows without
            // their tick values. Tags reload straight from the database, and every other type
            // reloads through the tree's selected node.
            SaveSelectedRows();
            if (GetDataSourceType() == DataSourceType.Tags)
                LoadItems(SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems);
            else
                MyTreeView.ShowNodeContent(MyTreeView.SelectedNode);
            RestoreSelectedRows();
        }

        /// <summary>
        /// Selects and scrolls to the row showing the shortcut's target; the row may hold another
        /// copy of the same shortcut.
        /// </summary>
        public void SelectShortcut(Shortcut sc)
        {
            // Rows are matched by FileName rather than by object, so the first row with the same
            // target wins; with no match the selection stays as it was.
            foreach (DataGridViewRow row in Rows)
            {
                Shortcut rowShortcut = (row.DataBoundItem as DataRowView)[FieldNames.SmartQObject.ToString()] as Shortcut;
                if (rowShortcut != null && rowShortcut.FileName == sc.FileName)
                {
                    ClearSelection();
                    row.Selected = true;
                    FirstDisplayedScrollingRowIndex = row.Index;
                    return;
                }
            }
        }

        /// <summary>
        /// A shortcut given no tags is offered the NoteDialog, whose keywords become its tags.
        /// </summary>
        public void SwitchTagIsEmpty(Shortcut sc)
        {
            // Shows the note dialog for the given shortcut.
            ShowNoteDialog(sc);
        }

        /// <summary>
        /// Adds a row for the shortcut to the table on show, without reloading the grid.
        /// </summary>
        public void AddItemToListView(Shortcut sc)
        {
            // Rows are added only when the bound source is a DataTable; with any other source the
            // call does nothing, and the new row reaches the grid through the binding.
            DataTable table = MyBindingSource.DataSource as DataTable;
            if (table == null)
                return;

            DataRow row = table.NewRow();
            Shortcut.PopulateDataRow(row, sc);
            table.Rows.Add(row);
        }

        /// <summary>
        /// Ctrl+F in the tree: the main window's search box takes the focus.
        /// </summary>
        public void TransferFocusToFilter()
        {
            // The focus moves to the search box of the main window.
            MainForm.txtSearch.Focus();
        }

        /// <summary>
        /// Linear scan that compares rowids as strings; it returns the first match, or null when
        /// the row is no longer bound.
        /// </summary>
        private DataGridViewRow FindRow(string rowid)
        {
            foreach (DataGridViewRow row in Rows)
            {
                if ((row.DataBoundItem as DataRowView).Row[FieldNames.rowid.ToString()].ToString() == rowid)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the column header style: left-aligned text that wraps, with the window-text colour
        /// kept when a header is selected.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();

            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle.Font = new Font("Copperplate Gothic Light", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            dataGridViewCellStyle.SelectionForeColor = SystemColors.WindowText;
            dataGridViewCellStyle.WrapMode = DataGridViewTriState.True;
            this.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
