/*
 * Shows the Inbox shortcuts in the shared shortcut grid. LoadItems binds a DataTable through
 * MyBindingSource, by default the Inbox shortcut table of the database singleton, and ticks again
 * the rows whose Id was ticked before the reload. Cell painting draws a QBox mark in the icon
 * column for shortcuts that also exist in the QBox, then hands over to the base grid.
 * MyBindingSource must be set before LoadItems runs, or the load throws and the error is only
 * logged.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Management;
using LinkerUtil;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Linker.SmartQDatabase;

namespace Linker.CustomControls
{
    public class InboxGridView : Linker.CustomControls.SmartQGridView
    {
        /// <summary>
        /// Given by the owning form; LoadItems binds each new table through it.
        /// </summary>
        private BindingSource myBindingSource;
        private TagsPanel tagsPanel = new TagsPanel();

        private SmartQDatabase.Inbox GetInboxItems()
        {
            return Linker.SmartQDatabase.SmartQDatabase.GetInstance().InboxItems;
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
        /// True while rows dragged out of the Inbox are being dropped, so the drop targets move
        /// those Inbox items instead of adding new shortcuts.
        /// </summary>
        public bool Dragging
        {
            get
            {
                return draggingStarted;
            }
            set
            {
                draggingStarted = value;
            }
        }

        /// <summary>
        /// Created with the grid; the form later gives it the ListView that holds the tags.
        /// </summary>
        public TagsPanel TagsPanel
        {
            get
            {
                return tagsPanel;
            }
        }

        public override void SmartQGridView_CellPainting(System.Object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                // Header cells come with row index -1 and go straight to the base call.
                if (e.RowIndex > -1 && e.RowIndex < Rows.Count)
                {
                    object item = (Rows[e.RowIndex].DataBoundItem as System.Data.DataRowView)[FieldNames.SmartQObject.ToString()];

                    // A row with no object in its SmartQObject field gets no icon and skips the
                    // base call as well.
                    if (item == null)
                        return;

                    // Handled is set for every cell of this column, so its default content is
                    // never drawn and it shows only the cleared background and any QBox icon.
                    if (e.ColumnIndex == 2)
                    {
                        // Limpio primero
                        this.ClearImageRectangle(e);

                        // Verificar si es un shortcut q se ubica en q-box
                        if (item is SmartQDatabase.Shortcut)
                        {
                            var sh = (item as SmartQDatabase.Shortcut);

                            if (sh.ExistsInQBox)
                            {
                                e.Graphics.DrawImage(AppResources.SQBox_Icon_16, this.GetIconRectangle(e.CellBounds));
                                this.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText = "Este recurso existe en " + LinkerUtil.General.ApplicationName;
                            }
                        }

                        e.Handled = true;
                    }
                }

                base.SmartQGridView_CellPainting(sender, e);
            }
            catch (Exception ex)
            {
                // An error in one cell is logged and painting goes on with the next cell.
                LogManager.GetInstance().SaveLogError(ex);
            }
        }

        public void LoadItems(System.Data.DataTable table)
        {
            try
            {
                // The type is set before binding, so DataSourceType reads Inbox even when the bind
                // fails.
                SetDataSourceType(DataSourceType.Inbox);

                // The tick column is not bound to the table, so rebinding loses the ticks. The Ids
                // of ticked rows are kept, each only once, and every new row with one of those Ids
                // is ticked again. For example, with Ids 7 and 12 ticked, each reloaded row whose
                // Id is 7 or 12 comes back ticked.
                var ids = new List<string>();
                foreach (DataGridViewRow row in this.CheckedItems)
                {
                    if (!ids.Contains((row.DataBoundItem as System.Data.DataRowView).Row[FieldNames.Id.ToString()].ToString()))
                        ids.Add((row.DataBoundItem as System.Data.DataRowView).Row[FieldNames.Id.ToString()].ToString());
                }

                this.MyBindingSource.DataSource = table;
                this.DataSource = this.MyBindingSource;

                foreach (DataGridViewRow row in this.Rows)
                {
                    if (ids.Contains((row.DataBoundItem as System.Data.DataRowView).Row[FieldNames.Id.ToString()].ToString()))
                    {
                        var checkBoxCell = (row.Cells[0] as DataGridViewCheckBoxCell);
                        checkBoxCell.Value = true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors during the reload are logged, not thrown.
                LogManager.GetInstance().SaveLogException(ex);
            }

        }

        public void LoadItems()
        {
            // Reloads from the Inbox shortcut table held by the database singleton.
            this.LoadItems(SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.Shortcuts.MyDataTable);
        }

        private void InitializeComponent()
        {
            var headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font(StringTable.av(59375911), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            ColumnHeadersDefaultCellStyle = headerStyle;
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }
    }
}
