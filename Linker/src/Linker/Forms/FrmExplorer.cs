/*
 * Shows a two-pane file browser and adds the chosen folders or files as shortcuts into whatever
 * target the caller stored in the form's Tag. Selecting a folder in the directory tree fills the
 * details list with that folder's files; each list item's Tag keeps the full file path.
 * Double-clicks and the right-click menu all end in AddShortcut, which picks a branch by the
 * runtime type of Tag, skips paths already present in that target, and shows one confirmation per
 * successful add. On Load the stored watched source folders are loaded into a list that the tree
 * shares through SelectedSourceFolders. Then the special-folder and drive nodes are built, and the
 * first node is selected so the list starts filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LinkerUtil;
using Linker.CustomControls;
using Linker.Classes;
using Linker.SmartQDatabase;

namespace Linker.Forms {
    public class FrmExplorer : Form {
        private IContainer mComponents;
        private SplitContainer splitContainer1;
        private DirectoryTreeView directoryTreeView1;
        private ColumnHeader label1;
        private Panel panel3;
        private Label label2;
        private Panel panel4;
        private ToolStripSeparator toolStripSeparator1;
        private Panel panel1;
        private Label label10;
        private Label label3;
        private ListView listView1;
        private Button button2;
        private MenuStrip menuStrip1;
        private ContextMenuStrip mContextMenuStrip;
        private ToolStripMenuItem addToolStripMenuItem;
        private Label lblFolderExplorer;
        private PictureBox picIcon;
        private ColumnHeader clhFileName;
        private ColumnHeader clhLastModified;
        private Panel pnlListViewContainer;
        private Panel panel2;
        private FolderExplorer mFolderExplorer;
        private FrmMain mMainForm;
        /// <summary>
        /// Records where the context menu was last opened: true from a list item, false from a tree
        /// node. addToolStripMenuItem_Click reads it to decide whether to add the selected files or
        /// the selected folder.
        /// </summary>
        private bool mIsListViewItemSelected = false;

        /// <summary>
        /// The temp list is the same instance the constructor hands to the tree as
        /// SelectedSourceFolders, so the form and the tree see the same contents. The stored list
        /// is replaced by the one loaded in FrmMyComputer_Load; the instance created in the
        /// constructor is not kept.
        /// </summary>
        LinkerUtil.SourceFoldersSettings.SourceFolderItemList mStoredSourceFolderList,
                                      mTempSourceFolderList;

        /// <summary>
        /// Holds the current sort column index and direction. ColumnClick and Load change it, and
        /// listView1_DrawColumnHeader reads it to place the sort marker.
        /// </summary>
        private ListViewColumnSorter mClsListViewColumnSorter;

        #region FrmExplorer( )
        /// <summary>
        /// InitializeComponent sets SelectedSourceFolders to null, so the shared temp list must be
        /// assigned after that call or the tree is left without it.
        /// </summary>
        public FrmExplorer( FrmMain frmMain ) {
            InitializeComponent();
            this.mStoredSourceFolderList = new LinkerUtil.SourceFoldersSettings.SourceFolderItemList();
            this.mTempSourceFolderList = new LinkerUtil.SourceFoldersSettings.SourceFolderItemList();

            this.directoryTreeView1.SelectedSourceFolders = this.mTempSourceFolderList;
            this.mFolderExplorer = new FolderExplorer();
            this.mMainForm = frmMain;

            this.directoryTreeView1.MyListView = this.listView1;

            //sort files and folders alphabetically as default
            this.mClsListViewColumnSorter = new ListViewColumnSorter();
            // Assigning the sorter makes listView1.Sort() use its column and order instead of the
            // default text comparison.
            this.listView1.ListViewItemSorter = this.mClsListViewColumnSorter;
        }
        #endregion

        #region Dispose( )
        /// <summary>
        /// mComponents owns mContextMenuStrip, which InitializeComponent creates with it, so
        /// disposing the container releases the menu; base.Dispose then handles the form's
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (mComponents != null)) {
                mComponents.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region InitializeComponent( )
        /// <summary>
        /// Builds the layout mostly from resources and wires every event handler. Because listView1
        /// has OwnerDraw set, its DrawColumnHeader, DrawItem and DrawSubItem handlers must stay
        /// connected. button2 is both AcceptButton and CancelButton and returns
        /// DialogResult.Cancel, so Enter and Escape both dismiss the form.
        /// </summary>
        private void InitializeComponent() {
            this.mComponents = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( Linker.Forms.FrmExplorer ) );
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.directoryTreeView1 = new Linker.CustomControls.DirectoryTreeView();
            this.listView1 = new System.Windows.Forms.ListView();
            this.clhFileName = new System.Windows.Forms.ColumnHeader();
            this.clhLastModified = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.ColumnHeader();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblFolderExplorer = new System.Windows.Forms.Label();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.mContextMenuStrip = new System.Windows.Forms.ContextMenuStrip( this.mComponents );
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlListViewContainer = new System.Windows.Forms.Panel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.pnlListViewContainer.SuspendLayout();
            this.mContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 235 ) ) ) ), ( ( int )( ( ( byte )( 240 ) ) ) ), ( ( int )( ( ( byte )( 255 ) ) ) ) );
            resources.ApplyResources( this.splitContainer1, "splitContainer1" );
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add( this.directoryTreeView1 );
            this.splitContainer1.Panel1.Controls.Add( this.panel3 );
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add( this.listView1 );
            // 
            // directoryTreeView1
            // 
            this.directoryTreeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources( this.directoryTreeView1, "directoryTreeView1" );
            this.directoryTreeView1.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.directoryTreeView1.MyListView = this.listView1;
            this.directoryTreeView1.Name = "directoryTreeView1";
            this.directoryTreeView1.SelectedSourceFolders = null;
            this.directoryTreeView1.DoubleClick += new System.EventHandler( this.directoryTreeView1_DoubleClick );
            this.directoryTreeView1.MouseUp += new System.Windows.Forms.MouseEventHandler( this.directoryTreeView1_MouseUp );
            this.directoryTreeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.directoryTreeView1_AfterSelect );
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.clhFileName,
            this.clhLastModified,
            this.label1} );
            resources.ApplyResources( this.listView1, "listView1" );
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.OwnerDraw = true;
            this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler( this.listView1_DrawColumnHeader );
            this.listView1.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler( this.listView1_DrawItem );
            this.listView1.DoubleClick += new System.EventHandler( this.listView1_DoubleClick );
            this.listView1.MouseUp += new System.Windows.Forms.MouseEventHandler( this.listView1_MouseUp );
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler( this.listView1_ColumnClick );
            this.listView1.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler( this.listView1_DrawSubItem );
            // 
            // clhFileName
            // 
            resources.ApplyResources( this.clhFileName, "clhFileName" );
            // 
            // clhLastModified
            // 
            resources.ApplyResources( this.clhLastModified, "clhLastModified" );
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel3.Controls.Add( this.label2 );
            this.panel3.Controls.Add( this.panel4 );
            resources.ApplyResources( this.panel3, "panel3" );
            this.panel3.Name = "panel3";
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // panel4
            // 
            resources.ApplyResources( this.panel4, "panel4" );
            this.panel4.BackColor = System.Drawing.Color.LightGray;
            this.panel4.Name = "panel4";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources( this.toolStripSeparator1, "toolStripSeparator1" );
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 235 ) ) ) ), ( ( int )( ( ( byte )( 240 ) ) ) ), ( ( int )( ( ( byte )( 255 ) ) ) ) );
            this.panel1.Controls.Add( this.label10 );
            this.panel1.Controls.Add( this.button2 );
            resources.ApplyResources( this.panel1, "panel1" );
            this.panel1.Name = "panel1";
            // 
            // label10
            // 
            resources.ApplyResources( this.label10, "label10" );
            this.label10.Name = "label10";
            // 
            // button2
            // 
            resources.ApplyResources( this.button2, "button2" );
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler( this.button2_Click );
            // 
            // label3
            // 
            resources.ApplyResources( this.label3, "label3" );
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 31 ) ) ) ), ( ( int )( ( ( byte )( 83 ) ) ) ), ( ( int )( ( ( byte )( 120 ) ) ) ) );
            this.label3.Name = "label3";
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = AppResources.ToolStripBackground();
            resources.ApplyResources( this.panel2, "panel2" );
            this.panel2.Controls.Add( this.picIcon );
            this.panel2.Controls.Add( this.lblFolderExplorer );
            this.panel2.Name = "panel2";
            // 
            // lblFolderExplorer
            // 
            this.lblFolderExplorer.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources( this.lblFolderExplorer, "lblFolderExplorer" );
            this.lblFolderExplorer.ForeColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 31 ) ) ) ), ( ( int )( ( ( byte )( 83 ) ) ) ), ( ( int )( ( ( byte )( 120 ) ) ) ) );
            this.lblFolderExplorer.Name = "lblFolderExplorer";
            // 
            // picIcon
            // 
            resources.ApplyResources( this.picIcon, "picIcon" );
            this.picIcon.BackColor = System.Drawing.Color.Transparent;
            this.picIcon.Name = "picIcon";
            this.picIcon.TabStop = false;
            // 
            // menuStrip1
            // 
            resources.ApplyResources( this.menuStrip1, "menuStrip1" );
            this.menuStrip1.BackColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 191 ) ) ) ), ( ( int )( ( ( byte )( 219 ) ) ) ), ( ( int )( ( ( byte )( 255 ) ) ) ) );
            this.menuStrip1.Name = "menuStrip1";
            // 
            // mContextMenuStrip
            // 
            this.mContextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem} );
            this.mContextMenuStrip.Name = "mContextMenuStrip";
            resources.ApplyResources( this.mContextMenuStrip, "mContextMenuStrip" );
            this.mContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler( this.mShortcutContextMenuStrip_Opening );
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            resources.ApplyResources( this.addToolStripMenuItem, "addToolStripMenuItem" );
            this.addToolStripMenuItem.Click += new System.EventHandler( this.addToolStripMenuItem_Click );
            // 
            // pnlListViewContainer
            // 
            this.pnlListViewContainer.Controls.Add( this.splitContainer1 );
            resources.ApplyResources( this.pnlListViewContainer, "pnlListViewContainer" );
            this.pnlListViewContainer.Name = "pnlListViewContainer";
            // 
            // FrmExplorer
            // 
            this.AcceptButton = this.button2;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.button2;
            this.Controls.Add( this.pnlListViewContainer );
            this.Controls.Add( this.panel2 );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.menuStrip1 );
            this.DoubleBuffered = true;
            this.Name = "FrmExplorer";
            this.Load += new System.EventHandler( this.FrmMyComputer_Load );
            this.splitContainer1.Panel1.ResumeLayout( false );
            this.splitContainer1.Panel2.ResumeLayout( false );
            this.splitContainer1.ResumeLayout( false );
            this.panel3.ResumeLayout( false );
            this.panel3.PerformLayout();
            this.panel1.ResumeLayout( false );
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout( false );
            this.panel2.PerformLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.picIcon ) ).EndInit();
            this.pnlListViewContainer.ResumeLayout( false );
            this.mContextMenuStrip.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Lists only the files, not the subfolders, of the folder whose path is stored in the
        /// selected node's Tag. Each item holds the name, the last write time in the "G" format
        /// (for example 3/14/2024 9:05:00 AM under en-US) and FileManager's extended type, filling
        /// the three columns in order.
        /// </summary>
        private void directoryTreeView1_AfterSelect( object sender, TreeViewEventArgs e ) {
            this.directoryTreeView1.MyListView.Items.Clear();

            ListViewItem[] lvItemList = null;

            // An unreadable or missing folder makes GetFiles throw. The exception is logged,
            // lvItemList stays null, and the list is left empty after the Clear above.
            try {
                string[] sArrayFile = System.IO.Directory.GetFiles( this.directoryTreeView1.SelectedNode.Tag.ToString() );

                lvItemList = new ListViewItem[sArrayFile.Length];

                for( int i = 0 ; i < sArrayFile.Length ; ++i ) {
                    string sFilePath = sArrayFile[i];

                    ListViewItem lvItem = new ListViewItem( System.IO.Path.GetFileName( sFilePath ) );
                    lvItem.SubItems.Add( System.IO.File.GetLastWriteTime( sFilePath ).ToString( "G" ) );
                    lvItem.SubItems.Add( FileManager.GetExtendedFileType( sFilePath ) );

                    // AddShortcut later receives this full path through item.Tag, so every list
                    // item must carry it.
                    lvItem.Tag = sFilePath;

                    lvItemList[i] = lvItem;
                }
            } catch( Exception ex ) {
                LogManager.GetInstance().SaveLogException( ex );
            }

            if( lvItemList != null ) {
                // The array is built first and inserted with a single AddRange. For a folder with
                // 3 files this is one insertion call instead of three.
                this.directoryTreeView1.MyListView.Items.AddRange( lvItemList );
            }
        }

        private void lblCurrentFolder_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e ) {
            this.Cursor = Cursors.WaitCursor;
            if( this.directoryTreeView1.SelectedNode != null ) {
                // Adds the selected tree folder as a shortcut into the target held in the form's
                // Tag.
                this.AddShortcut( this.directoryTreeView1.SelectedNode.Tag.ToString(), Tag );
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Each selected file is passed to AddShortcut separately, so three new files produce three
        /// confirmation boxes.
        /// </summary>
        private void btnAdd_Click( object sender, LinkLabelLinkClickedEventArgs e ) {
            this.Cursor = Cursors.WaitCursor;

            try {
                if( this.listView1.SelectedItems.Count > 0 ) {
                    foreach( ListViewItem item in this.listView1.SelectedItems ) {
                        this.AddShortcut( item.Tag.ToString(), Tag );
                    }
                }
            } catch( Exception ex ) {
                LogManager.GetInstance().SaveLogException( ex );
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Dispatches on the runtime type of the target. A null target or an unlisted type adds
        /// nothing. In the other branches a path already present in that target ends the call
        /// without a message, and a failed license check adds nothing and says nothing. Exceptions
        /// are logged, and the confirmation box appears only when isShortcutAdded was set.
        /// </summary>
        private void AddShortcut( string shortcutFilePath, object selectedSmartQLogicalItem ) {
            bool isShortcutAdded = false;

            // This is the path taken when directoryTreeView1_DoubleClick's cast to QFolder yields
            // null.
            if( selectedSmartQLogicalItem == null ) {
                return;
            } else if( selectedSmartQLogicalItem is SmartQDatabase.QFolder ) {
                QFolder qFolder = selectedSmartQLogicalItem as QFolder;
                // The duplicate check is by file path within this folder only; the same file can
                // still exist in other folders.
                SmartQDatabase.Shortcut findShortcut = qFolder.FindShortcutByFileName( shortcutFilePath, false );
                if( findShortcut != null ) {
                    // do not add to user folder if already exists
                    return;
                } else {
                    try {
                        // Without a valid license the branch adds nothing and isShortcutAdded
                        // stays false, so no confirmation is shown.
                        if( General.IsLicenseValid ) {
                            findShortcut = new SmartQDatabase.Shortcut( shortcutFilePath, ShortcutType.Qbox );
                            qFolder.ChildShortcuts.Add( findShortcut, true, ShortcutType.Qbox, false, UpdateActions.None );
                            LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_CREATE, findShortcut.GetFileName(), findShortcut.FileName, findShortcut.Name );

                            // Redisplays the QBox tree's current node so the new shortcut shows up
                            // at once; this is skipped when that tree has no selection.
                            if( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode != null ) {
                                SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.ShowNodeContent( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode );
                            }

                            isShortcutAdded = true;
                        }
                    } catch( Exception ex ) {
                        LogManager.GetInstance().SaveLogException( ex );
                    }
                }
            } else if( selectedSmartQLogicalItem is ListView.SelectedListViewItemCollection ) {
                // The texts of the selected list items are used as tag names, both for the
                // duplicate search and for the new shortcut's Tags.
                List<string> list = new List<string>();
                foreach( ListViewItem item in ( selectedSmartQLogicalItem as ListView.SelectedListViewItemCollection ) ) {
                    list.Add( item.Text );
                }

                ShortcutList findAllByTags = new ShortcutList();
                // The matches are copied into a new ShortcutList so FindByFileName can search just
                // the shortcuts carrying these tags.
                findAllByTags.AddRange( SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems.Shortcuts.FindAllByTags( list ) );

                SmartQDatabase.Shortcut findShortcut = findAllByTags.FindByFileName( shortcutFilePath );

                if( findShortcut != null ) {
                    // do not add to user folder if already exists
                    return;
                } else {
                    try {
                        if( General.IsLicenseValid ) {
                            findShortcut = new SmartQDatabase.Shortcut( shortcutFilePath, ShortcutType.Qbox );
                            findShortcut.Tags = SmartQDatabase.SmartQDatabase.GetInstance().GetTagStringFromTagList( list );

                            // A shortcut with no tag text is placed straight into the QBox list
                            // view.
                            if( string.IsNullOrEmpty( findShortcut.Tags ) ) {
                                SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.MyListView.AddItemToListView( findShortcut );
                            }

                            // A shortcut with tag text is stored in TaggedItems only. One without
                            // it goes into both UntaggedItems and FolderlessItems, with true
                            // passed only for the first.
                            if( !string.IsNullOrEmpty( findShortcut.Tags ) ) {
                                SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Add( findShortcut, true, ShortcutType.Qbox, false, UpdateActions.None );
                                LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_CREATE, findShortcut.GetFileName(), findShortcut.FileName, findShortcut.Name );
                            } else {
                                SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add( findShortcut, true, ShortcutType.Qbox, false, UpdateActions.None );
                                SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add( findShortcut, false, ShortcutType.Qbox, false, UpdateActions.None );
                                LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_CREATE, findShortcut.GetFileName(), findShortcut.FileName, findShortcut.Name );
                            }

                            // Picks the refresh. With tags selected, for example ["work"], the
                            // shortcut control is refreshed with an empty search string. With no
                            // selection, the Tags search runs only if GetTagStringFromTagList
                            // still produced text; otherwise the untagged node is shown.
                            if( list.Count > 0 ) {
                                this.mMainForm.RefreshShortcutControlBySearchString( string.Empty );
                            } else if( !string.IsNullOrEmpty( findShortcut.Tags ) ) {
                                this.mMainForm.RefreshShortcutControlBySearchString( findShortcut.Tags );
                            } else {
                                SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.ShowNodeContent( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.Nodes[QBox.NODE_UNTAGGED_ITEMS] );
                            }

                            isShortcutAdded = true;
                        }
                    } catch( Exception ex ) {
                        LogManager.GetInstance().SaveLogException( ex );
                    }
                }
            } else if( selectedSmartQLogicalItem is SmartQDatabase.UntaggedItems ) {
                // Checks only UntaggedItems for an existing shortcut, then adds the new one to
                // both UntaggedItems and FolderlessItems. The true flag goes to the collection
                // that matches the target.
                SmartQDatabase.Shortcut findShortcut = SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.FindByFileName( shortcutFilePath );

                if( findShortcut != null ) {
                    return;
                } else {
                    try {
                        if( General.IsLicenseValid ) {
                            findShortcut = new SmartQDatabase.Shortcut( shortcutFilePath, ShortcutType.Qbox );
                            SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add( findShortcut, true, ShortcutType.Qbox, false, UpdateActions.None );
                            SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add( findShortcut, false, ShortcutType.Qbox, false, UpdateActions.None );
                            LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_CREATE, findShortcut.GetFileName(), findShortcut.FileName, findShortcut.Name );

                            if( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode != null ) {
                                SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.ShowNodeContent( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode );
                            }

                            isShortcutAdded = true;
                        }
                    } catch( Exception ex ) {
                        LogManager.GetInstance().SaveLogException( ex );
                    }
                }
            } else if( selectedSmartQLogicalItem is SmartQDatabase.FolderlessItems ) {
                // Mirrors the UntaggedItems branch with the roles swapped: FolderlessItems is
                // checked and gets the true flag, and UntaggedItems receives the copy with false.
                SmartQDatabase.Shortcut findShortcut = SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.FindByFileName( shortcutFilePath );

                if( findShortcut != null ) {
                    return;
                } else {
                    try {
                        if( General.IsLicenseValid ) {
                            findShortcut = new SmartQDatabase.Shortcut( shortcutFilePath, ShortcutType.Qbox );
                            SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add( findShortcut, true, ShortcutType.Qbox, false, UpdateActions.None );
                            SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add( findShortcut, false, ShortcutType.Qbox, false, UpdateActions.None );
                            LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_CREATE, findShortcut.GetFileName(), findShortcut.FileName, findShortcut.Name );

                            if( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode != null ) {
                                SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.ShowNodeContent( SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView.SelectedNode );
                            }

                            isShortcutAdded = true;
                        }
                    } catch( Exception ex ) {
                        LogManager.GetInstance().SaveLogException( ex );
                    }
                }
            } else {
                return;
            }

            // The message appears only after a successful add; duplicates, license failures and
            // exceptions all end silently.
            if( isShortcutAdded ) {
                MessageBox.Show( AppResources.MessageAddShortcut(), General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information );
            }

        }

        // LINKER FEATURE Listview Sorting
        private void listView1_ColumnClick( object sender, ColumnClickEventArgs e ) {
            // Clicking the sorted column again flips its direction. Clicking another column sorts
            // it ascending.
            // Determine if clicked column is already the column that is being sorted.
            if( e.Column == this.mClsListViewColumnSorter.SortColumn ) {
                // Reverse the current sort direction for this column.
                if( this.mClsListViewColumnSorter.SortOrder == SortOrder.Ascending ) {
                    this.mClsListViewColumnSorter.SortOrder = SortOrder.Descending;
                } else {
                    this.mClsListViewColumnSorter.SortOrder = SortOrder.Ascending;
                }
            } else {
                // Sorting column 0 ascending and then clicking column 0 gives column 0 descending;
                // clicking column 1 instead gives column 1 ascending.
                this.mClsListViewColumnSorter.SortColumn = e.Column; //new sort
                this.mClsListViewColumnSorter.SortOrder = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this.listView1.Sort();
            // Sort alone reorders the items. Refresh makes the owner-drawn header repaint, so the
            // sort marker moves to the new column or direction.
            this.listView1.Refresh();
        }

        private void FrmMyComputer_Load( object sender, EventArgs e ) {
            LinkerUtil.SourceFoldersSettings xmlFile;
            try {
                // The tree stays disabled with check handling suppressed while its nodes are
                // built; the finally block undoes both even if loading fails.
                this.directoryTreeView1.isCheckSuppressed = true;
                this.directoryTreeView1.Enabled = false;

                // The settings object is built from the main form's database path and the user's
                // backup path; the folders are then loaded from the database path.
                xmlFile = new LinkerUtil.SourceFoldersSettings( this.mMainForm.AppSettings.DatabasePath, LinkerUserSettings.UserAppSettings.GetInstance().BackupPath );
                this.mStoredSourceFolderList = xmlFile.LoadWatchedFolders( this.mMainForm.AppSettings.DatabasePath );
                // Items are added to the temp list rather than replacing it, so the instance
                // shared with the tree receives the stored folders.
                this.mTempSourceFolderList.AddRange( this.mStoredSourceFolderList ); // Save to temp list first

                this.mFolderExplorer.CreateSpecialFolderNode( this.directoryTreeView1, Environment.SpecialFolder.Desktop, "Desktop" );
                this.mFolderExplorer.CreateSpecialFolderNode( this.directoryTreeView1, Environment.SpecialFolder.Personal, "My Documents" );
                this.mFolderExplorer.CreateSpecialFolderNode( this.directoryTreeView1, Environment.SpecialFolder.MyMusic, "My Music" );
                // The Public Documents node is built from the path string this call returns rather
                // than from an Environment.SpecialFolder value.
                string sCommonDocPath = FolderExplorer.GetSpecialFolderPath( 13, "{ED4824AF-DCE4-45A8-81E2-FC7965083634}" );
                this.mFolderExplorer.CreateSpecialFolderNode( this.directoryTreeView1, sCommonDocPath, "Public Documents" );
                this.mFolderExplorer.CreateSpecialFolderNode( this.directoryTreeView1, Environment.SpecialFolder.MyPictures, "My Pictures" );

                // The drive nodes are given the temp list so they can reflect which folders are
                // already watched.
                this.mFolderExplorer.CreateDriveNodes( this.directoryTreeView1, this.mTempSourceFolderList );

                foreach( TreeNode node in this.directoryTreeView1.Nodes ) {
                    // Each top-level node has its state updated once all the roots exist.
                    this.directoryTreeView1.UpdateNodeState( node as DirectoryTreeNode );
                }

                // Selecting the first root raises AfterSelect, which fills the list with that
                // folder's files. If no nodes were created, indexing Nodes[0] throws and the
                // exception is logged.
                this.directoryTreeView1.SelectedNode = this.directoryTreeView1.Nodes[0];

                //Sort files and Folders alphabetically as default
                this.mClsListViewColumnSorter.SortColumn = 0;
                this.mClsListViewColumnSorter.SortOrder = SortOrder.Ascending;
                this.listView1.Sort();
            } catch( Exception ex ) {
                LogManager.GetInstance().SaveLogException( ex );
            } finally {
                this.directoryTreeView1.isCheckSuppressed = false;
                this.directoryTreeView1.Enabled = true;
            }
        }

        private void directoryTreeView1_DoubleClick(object sender, EventArgs e) {
            this.Cursor = Cursors.Default;
            if( this.directoryTreeView1.SelectedNode != null ) {
                // Only a QFolder target is passed through; any other Tag becomes null, and
                // AddShortcut then does nothing.
                this.AddShortcut( this.directoryTreeView1.SelectedNode.Tag.ToString(), this.Tag as SmartQDatabase.QFolder );
            }

            this.Cursor = Cursors.Default;
        }

        private void listView1_DoubleClick( object sender, EventArgs e ) {
            this.Cursor = Cursors.Default;

            ListViewItem listViewItem = null;
            if( this.listView1.SelectedItems.Count > 0 ) {
                // Only the first selected item is added on double-click, whereas the context menu
                // adds every selected item.
                listViewItem = this.listView1.SelectedItems[0];
            }

            if( listViewItem != null ) {
                this.AddShortcut( listViewItem.Tag.ToString(), this.Tag );
            }

            this.Cursor = Cursors.Default;
        }

        private void directoryTreeView1_MouseUp( object sender, MouseEventArgs e ) {
            if( e.Button == MouseButtons.Right ) {
                Point point = new Point( e.X, e.Y );
                TreeNode node = this.directoryTreeView1.GetNodeAt( point );
                if( node != null ) {
                    // The node under the pointer is selected before the menu opens so that Add
                    // acts on it; a right-click on empty space shows no menu.
                    this.directoryTreeView1.SelectedNode = node;
                    this.mContextMenuStrip.Show( this.directoryTreeView1, point);
                    this.mIsListViewItemSelected = false;
                }
            }
        }

        // LINKER FEATURE ListView manually added in Explorer
        private void listView1_MouseUp( object sender, MouseEventArgs e ) {

            if( e.Button == MouseButtons.Right ) {
                Point point = new Point( e.X, e.Y );

                ListViewItem item = this.listView1.GetItemAt( point.X, point.Y ); //returns the item in the listView the coordinates of where I right-clicked 

                if( item != null ) {
                    // Setting Selected adds this item without clearing other selected items, so
                    // the menu's Add covers all of them.
                    this.listView1.Items[item.Index].Selected = true;

                    // Gives the list focus so the selection is shown as active while the menu is
                    // open.
                    this.listView1.Select();
                    this.mContextMenuStrip.Show( this.listView1, point);
                    this.mIsListViewItemSelected = true;
                }
            }
        }

        private void mShortcutContextMenuStrip_Opening( object sender, System.ComponentModel.CancelEventArgs e ) {
            // The menu text depends on which control opened it: the shortcut wording for the tree
            // and the file wording for the list.
            if( this.mContextMenuStrip.SourceControl is DirectoryTreeView ) {
                this.addToolStripMenuItem.Text = AppResources.PopupMenuAddShortcut();
            } else {
                this.addToolStripMenuItem.Text = AppResources.PopupMenuAddFile();
            }
        }

        private void addToolStripMenuItem_Click( object sender, EventArgs e ) {

            this.Cursor = Cursors.WaitCursor;

            try {
                // Relies on the flag set by the most recent right-click to pick the list selection
                // or the tree selection.
                if( this.mIsListViewItemSelected ) {
                    if( this.listView1.SelectedItems.Count > 0 ) {
                        foreach( ListViewItem item in this.listView1.SelectedItems ) {
                            this.AddShortcut( item.Tag.ToString(), Tag );
                        }
                    }
                } else {
                    if( this.directoryTreeView1.SelectedNode != null ) {  //user goes with the selected folder
                        this.AddShortcut( this.directoryTreeView1.SelectedNode.Tag.ToString(), Tag );
                    }
                }
            } catch( Exception ex ) {
                LogManager.GetInstance().SaveLogException( ex );
            }

            this.Cursor = Cursors.Default;
        }


        /// <summary>
        /// Draws the header text left-aligned 5 pixels below the top. On the current sort column it
        /// also draws a blue marker, chosen by the sort order, placed right after the measured text
        /// width.
        /// </summary>
        private void listView1_DrawColumnHeader( object sender, DrawListViewColumnHeaderEventArgs e ) {
            Rectangle rec = e.Bounds;
            e.DrawBackground();
            StringFormat formatLeft = new StringFormat();
            formatLeft.Alignment = StringAlignment.Near;
            string text = e.Header.Text;
            SizeF size = e.Graphics.MeasureString( text, e.Font );
            using( SolidBrush foreBrush = new SolidBrush( e.ForeColor ) )
                e.Graphics.DrawString( text, e.Font, foreBrush, rec.X, e.Bounds.Y + 5, formatLeft );

            Font arrowBoldFont;
            if( e.ColumnIndex == this.mClsListViewColumnSorter.SortColumn ) {
                // Draw the sort arrow.
                arrowBoldFont = new Font( FontFamily.GenericSansSerif, 8, FontStyle.Regular );
                // The arrow font is disposed in finally even if drawing throws; formatLeft is
                // disposed after the block.
                try {
                    // Set the appropriate sort arrow depending on the sort order.
                    if( this.mClsListViewColumnSorter.SortOrder == SortOrder.Ascending ) {
                        e.Graphics.DrawString( "◳◤", arrowBoldFont, Brushes.Blue, e.Bounds.X + size.Width, e.Bounds.Y + 5, formatLeft );
                    } else if( this.mClsListViewColumnSorter.SortOrder == SortOrder.Descending ) {
                        e.Graphics.DrawString( "◰◤", arrowBoldFont, Brushes.Blue, e.Bounds.X + size.Width, e.Bounds.Y + 5, formatLeft );
                    }
                } finally {
                    arrowBoldFont.Dispose();
                }
            }
            formatLeft.Dispose();
        }

        private void listView1_DrawItem( object sender, DrawListViewItemEventArgs e ) {
            // With OwnerDraw set, items would not be painted unless DrawDefault is true, so only
            // the headers are custom-drawn.
            e.DrawDefault = true;
        }

        private void listView1_DrawSubItem( object sender, DrawListViewSubItemEventArgs e ) {
            // Subitems likewise fall back to system drawing.
            e.DrawDefault = true;
        }

        private void button2_Click( object sender, EventArgs e ) {
            // Closes the form; Enter and Escape reach here too, because this button is both
            // AcceptButton and CancelButton.
            this.Close();

        }
    }
}
