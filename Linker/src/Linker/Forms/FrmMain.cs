/*
 * The main window connects the database singleton to its controls. The constructor links the Inbox
 * and QBox item lists to the grids and the tree, and the controls to each other; Load then fills
 * the tree, the Inbox and the tag list. The search box and the tag list both call
 * ShowItemsByFilterString, which refills the TaggedItems or SearchItems list and loads it into the
 * QBox grid, or shows the selected tree node again. Renaming a tag rewrites it in the shortcut
 * lists and in the database. A close by the user only hides the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using LinkerUtil;
using Linker.Classes;
using Linker.CustomControls;
using Linker.SmartQDatabase;

namespace Linker.Forms
{
    /// <summary>
    /// The main window: the Inbox grid, the QBox folder tree with its grid, the tag list and the
    /// search box.
    /// </summary>
    public class FrmMain : Form
    {
        #region Members

        # region Internal

        internal InboxGridView lstInbox;
        internal ListView lvTagList;
        /// <summary>
        /// Both switches toggle on click; no click handler is attached here, so only their Checked
        /// state matters.
        /// </summary>
        internal ToolStripMenuItem miSwitchRemoveFromInboxAfterDrop;
        internal ToolStripMenuItem miSwitchRemoveFromSourceAfterDrop;
        internal TextBox txtSearch;

        # endregion /Internal

        # region Private

        /// <summary>
        /// The tray form passed to the constructor; AppSettings returns it and OpenSettings hands
        /// it to FrmSettings.
        /// </summary>
        private FrmTrayBar _frmTray;
        /// <summary>
        /// Created when the search box's handle is created, and only on Windows; it stays null
        /// elsewhere.
        /// </summary>
        private TextBoxClass _searchBoxDecorator;

        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem miFile;
        private ToolStripMenuItem miFolderExplorer;
        private ToolStripMenuItem miSettings;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem miClose;
        private ToolStripMenuItem miTags;
        private ToolStripMenuItem miNewTag;
        private ToolStripMenuItem miRenameTag;
        private ToolStripMenuItem miDeleteTags;
        private ToolStripMenuItem miOptions;
        private ContextMenuStrip treeMenu;
        private ToolStripMenuItem cmiNewFolder;
        private ToolStripMenuItem cmiRenameFolder;
        private ToolStripMenuItem cmiDeleteFolder;
        private ToolStripMenuItem cmiHighPriority;
        private Panel panelSearch;
        private Label lblInbox;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private SplitContainer splitContainer3;
        private QBoxTreeView qBoxTreeView;
        private QBoxGridView qBoxGridView;

        # endregion /Private

        #endregion /Members

        #region Constructors

        public FrmMain(FrmTrayBar frmTray)
        {
            // Must run first, because every link below reads a control that it creates.
            this.InitializeComponent();

            this._frmTray = frmTray;

            // The database items reach their controls through these links.
            SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView = this.lstInbox;
            SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyTreeView = this.qBoxTreeView;
            SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView = this.qBoxGridView;
            this.lstInbox.MainForm = this;
            // Each grid gets its own BindingSource here, before Load calls LoadItems, which binds
            // through it.
            this.lstInbox.MyBindingSource = new BindingSource();
            this.lstInbox.TagsPanel.MyListView = this.lvTagList;
            this.qBoxGridView.MainForm = this;
            this.qBoxGridView.MyBindingSource = new BindingSource();
            // The tree and the QBox grid are given to each other, and the tree gets the folder
            // context menu.
            this.qBoxGridView.MyTreeView = this.qBoxTreeView;
            this.qBoxTreeView.MyListView = this.qBoxGridView;
            this.qBoxTreeView.MyContextMenu = this.treeMenu;

            this.Icon = AppResources.MainIcon;
        }

        #endregion /Constructors

        #region Properties

        /// <summary>
        /// The tray bar holds the paths of the program's files.
        /// </summary>
        public FrmTrayBar AppSettings
        {
            get { return this._frmTray; }
        }

        #endregion /Properties

        #region Methods

        # region Public

        public void LoadInbox()
        {
            this.lstInbox.LoadItems();
        }

        /// <summary>
        /// Puts the text into the search box and shows what it finds.
        /// </summary>
        public void RefreshShortcutControlBySearchString(string searchString)
        {
            // Changing the text shows the items through TextChanged.
            if (this.txtSearch.Text != searchString)
                this.txtSearch.Text = searchString;
            else
                this.ShowItemsByFilterString(searchString);
        }

        /// <summary>
        /// With tags selected, the QBox grid shows the tagged items carrying all of them; else,
        /// with a filter, the search items. The filter narrows both to the items whose fields
        /// contain it. With neither, the selected node is shown again.
        /// </summary>
        public void ShowItemsByFilterString(string filter)
        {
            try
            {
                SmartQDatabase.SmartQDatabase db = SmartQDatabase.SmartQDatabase.GetInstance();
                List<string> tags = this.GetSelectedTags();

                // Tags take priority over the text. TaggedItems is refreshed, then narrowed to the
                // shortcuts found for the selected tags, then to the filter matches. Clear and
                // AddRange replace the list's contents in place, so the second search runs on the
                // already narrowed list.
                if (tags.Count > 0)
                {
                    db.RefreshTaggedItems();

                    List<SmartQDatabase.Shortcut> found = db.TaggedItems.Shortcuts.FindAllByTags(tags);
                    db.TaggedItems.Shortcuts.Clear();
                    db.TaggedItems.Shortcuts.AddRange(found);

                    if (!string.IsNullOrEmpty(filter))
                    {
                        found = db.TaggedItems.Shortcuts.FindAllBySearchPattern(filter);
                        db.TaggedItems.Shortcuts.Clear();
                        db.TaggedItems.Shortcuts.AddRange(found);
                    }

                    this.qBoxGridView.LoadItems(db.TaggedItems);
                }
                else if (!string.IsNullOrEmpty(filter))
                {
                    // The folderless items are loaded before the search. Matches are then gathered
                    // from the Inbox, then from every QBox folder, then from the folderless items,
                    // in that order.
                    db.LoadFolderlessItems();

                    ShortcutList searchItems = db.SearchItems.Shortcuts;
                    searchItems.Clear();
                    searchItems.AddRange(db.InboxItems.Shortcuts.FindAllBySearchPattern(filter));
                    this.AddQFolderItemsBySearchPattern(db.QBoxItems.Root, filter, searchItems);
                    searchItems.AddRange(db.FolderlessItems.Shortcuts.FindAllBySearchPattern(filter));

                    // The search list owns none of its items, so its rows are made here.
                    searchItems.MyDataTable.Rows.Clear();
                    foreach (SmartQDatabase.Shortcut s in searchItems)
                    {
                        DataRow dr = searchItems.MyDataTable.NewRow();
                        SmartQDatabase.Shortcut.PopulateDataRow(dr, s);
                        searchItems.MyDataTable.Rows.Add(dr);
                    }

                    this.qBoxGridView.LoadItems(db.SearchItems);
                }
                else
                {
                    // With no tags and no text, the grid goes back to the selected node, which is
                    // passed on even when it is null.
                    this.qBoxTreeView.ShowNodeContent(this.qBoxTreeView.SelectedNode);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not shown to the user.
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        /// <summary>
        /// Selects the tags of the shortcut selected in the QBox grid in the tag list.
        /// </summary>
        public List<string> GetSelectedShortcutTags()
        {
            List<string> tags = new List<string>();

            // Only the first selected row counts; with no selection or no shortcut, an empty list
            // is returned and the tag list is left as it is.
            if (this.qBoxGridView.SelectedRows.Count == 0)
                return tags;

            DataRowView rowView = this.qBoxGridView.SelectedRows[0].DataBoundItem as DataRowView;
            SmartQDatabase.Shortcut shortcut = rowView == null ? null : rowView[FieldNames.SmartQObject.ToString()] as SmartQDatabase.Shortcut;

            if (shortcut == null)
                return tags;

            tags = SmartQDatabase.SmartQDatabase.GetInstance().GetTagListFromTagString(shortcut.Tags);

            // Each tag item is selected when its text is in the shortcut's list, with an exact,
            // case-sensitive match, and deselected otherwise, so earlier picks are cleared.
            // Changing the selection raises SelectedIndexChanged, which runs
            // ShowItemsByFilterString again.
            foreach (ListViewItem item in this.lvTagList.Items)
            {
                item.Selected = tags.Contains(item.Text);
            }

            this.lvTagList.Focus();

            return tags;
        }

        # endregion /Public

        # region Private

        private List<string> GetSelectedTags()
        {
            // The texts of the selected tag items; the list is empty when none is selected.
            List<string> tags = new List<string>();

            foreach (ListViewItem item in this.lvTagList.SelectedItems)
            {
                tags.Add(item.Text);
            }

            return tags;
        }

        /// <summary>
        /// Walks the QBox folder tree depth-first, adding each folder's own matches before those of
        /// its children.
        /// </summary>
        private void AddQFolderItemsBySearchPattern(QFolder folder, string filter, ShortcutList searchItems)
        {
            searchItems.AddRange(folder.ChildShortcuts.FindAllBySearchPattern(filter));

            foreach (QFolder child in folder.ChildFolders)
            {
                this.AddQFolderItemsBySearchPattern(child, filter, searchItems);
            }
        }

        private void LoadTags()
        {
            // BeginUpdate and EndUpdate keep the list from repainting for each item; Clear also
            // drops the current selection.
            this.lvTagList.BeginUpdate();
            this.lvTagList.Items.Clear();

            foreach (string tag in SmartQDatabase.SmartQDatabase.GetInstance().Tags)
            {
                this.lvTagList.Items.Add(tag);
            }

            this.lvTagList.EndUpdate();
        }

        /// <summary>
        /// The folder explorer adds its files to the tags selected here, else to the selected
        /// node's item (FrmExplorer reads it from its Tag).
        /// </summary>
        private void OpenFolderExplorer()
        {
            FrmExplorer frmExplorer = new FrmExplorer(this);

            // With neither tags nor a tree node selected, Tag stays null.
            if (this.lvTagList.SelectedItems.Count > 0)
                frmExplorer.Tag = this.lvTagList.SelectedItems;
            else if (this.qBoxTreeView.SelectedNode != null)
                frmExplorer.Tag = this.qBoxTreeView.SelectedNode.Tag;

            // The explorer is modal, so this method returns only once it is closed.
            frmExplorer.ShowDialog(this);
        }

        private void OpenSettings()
        {
            // Closing the settings opens this window again.
            this.Hide();
            new FrmSettings(this._frmTray, this).Show();
        }

        # endregion /Private

        #endregion /Methods

        #region Events

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // This runs after the constructor has linked the database lists to these controls.
            this.qBoxTreeView.LoadItems();
            this.LoadInbox();
            this.LoadTags();
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closed by the user, the window is only hidden; the tray bar opens it again.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Other close reasons, such as a Windows shutdown or Application.Exit, are not
                // cancelled, and the form closes.
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// RenameSelectedTag keeps the old name in the item's Tag; the new name replaces it in
        /// the tag list and in every shortcut carrying it.
        /// </summary>
        private void lvTagList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListViewItem item = this.lvTagList.Items[e.Item];
            // During AfterLabelEdit the item's Text still holds the old name, so it serves when
            // RenameSelectedTag stored no Tag.
            string oldTag = item.Tag as string ?? item.Text;
            SmartQDatabase.SmartQDatabase db = SmartQDatabase.SmartQDatabase.GetInstance();

            // Tags are kept as one space-separated string, so a name takes no spaces.
            if (string.IsNullOrEmpty(e.Label) || e.Label.Contains(" ")
                || db.Tags.Exists(delegate(string s) { return s.ToLower() == e.Label.ToLower(); }))
            {
                e.CancelEdit = true;
                return;
            }

            try
            {
                List<string> searchTags = new List<string>();
                searchTags.Add(oldTag);

                // Shortcuts with the old tag are gathered from the QBox tree, the Inbox, the XBox
                // and the folderless list, and each one has its tag replaced.
                List<SmartQDatabase.Shortcut> foundItems = db.QBoxItems.Root.FindAllShortcutsByTags(searchTags, true);
                foundItems.AddRange(db.InboxItems.Shortcuts.FindAllByTags(searchTags));
                foundItems.AddRange(db.XBoxItems.Shortcuts.FindAllByTags(searchTags));
                foundItems.AddRange(db.FolderlessItems.Shortcuts.FindAllByTags(searchTags));

                foreach (SmartQDatabase.Shortcut s in foundItems)
                {
                    s.ReplaceTag(oldTag, e.Label);
                }

                // The old name leaves the list and the database before the new one is added.
                // Clearing item.Tag makes a later edit read the item's text.
                db.Tags.Remove(oldTag);
                db.RemoveFromDatabase(oldTag);
                db.Tags.Add(e.Label);
                db.AddToDatabase(e.Label, ShortcutType.Tag);
                item.Tag = null;
            }
            catch (Exception ex)
            {
                // The edit is not cancelled here, so after an error the list still shows the new
                // label.
                LogManager.GetInstance().SaveLogException(ex);
            }
        }

        #endregion /Events

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: the menu and the search panel on top, then nested splitters with the
        /// Inbox above, and below it the tree over the tag list beside the QBox grid. All handlers
        /// are attached as lambdas here; Rename tag acts only when a tag is selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miFolderExplorer = new System.Windows.Forms.ToolStripMenuItem();
            this.miSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miClose = new System.Windows.Forms.ToolStripMenuItem();
            this.miTags = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewTag = new System.Windows.Forms.ToolStripMenuItem();
            this.miRenameTag = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteTags = new System.Windows.Forms.ToolStripMenuItem();
            this.miOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.miSwitchRemoveFromInboxAfterDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miSwitchRemoveFromSourceAfterDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.treeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmiNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiRenameFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiDeleteFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiHighPriority = new System.Windows.Forms.ToolStripMenuItem();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.lblInbox = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.qBoxTreeView = new Linker.CustomControls.QBoxTreeView();
            this.lvTagList = new System.Windows.Forms.ListView();
            this.lstInbox = new Linker.CustomControls.InboxGridView();
            this.qBoxGridView = new Linker.CustomControls.QBoxGridView();
            this.menuStrip1.SuspendLayout();
            this.treeMenu.SuspendLayout();
            this.panelSearch.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lstInbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.qBoxGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miTags,
            this.miOptions});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFolderExplorer,
            this.miSettings,
            this.toolStripSeparator1,
            this.miClose});
            this.miFile.Name = "miFile";
            this.miFile.Text = "File";
            // 
            // miFolderExplorer
            // 
            this.miFolderExplorer.Name = "miFolderExplorer";
            this.miFolderExplorer.Text = "Folder explorer...";
            this.miFolderExplorer.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.OpenFolderExplorer();
            });
            // 
            // miSettings
            // 
            this.miSettings.Name = "miSettings";
            this.miSettings.Text = "Settings...";
            this.miSettings.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.OpenSettings();
            });
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // miClose
            // 
            this.miClose.Name = "miClose";
            this.miClose.Text = "Close";
            this.miClose.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.Close();
            });
            // 
            // miTags
            // 
            this.miTags.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewTag,
            this.miRenameTag,
            this.miDeleteTags});
            this.miTags.Name = "miTags";
            this.miTags.Text = "Tags";
            // 
            // miNewTag
            // 
            this.miNewTag.Name = "miNewTag";
            this.miNewTag.Text = "New tag";
            this.miNewTag.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.CreateNewTag(string.Empty);
            });
            // 
            // miRenameTag
            // 
            this.miRenameTag.Name = "miRenameTag";
            this.miRenameTag.Text = "Rename tag";
            this.miRenameTag.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                if (this.lvTagList.SelectedItems.Count > 0)
                    this.qBoxTreeView.RenameSelectedTag();
            });
            // 
            // miDeleteTags
            // 
            this.miDeleteTags.Name = "miDeleteTags";
            this.miDeleteTags.Text = "Delete tags";
            this.miDeleteTags.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.DeleteSelectedTags();
            });
            // 
            // miOptions
            // 
            this.miOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSwitchRemoveFromInboxAfterDrop,
            this.miSwitchRemoveFromSourceAfterDrop});
            this.miOptions.Name = "miOptions";
            this.miOptions.Text = "Options";
            // 
            // miSwitchRemoveFromInboxAfterDrop
            // 
            this.miSwitchRemoveFromInboxAfterDrop.CheckOnClick = true;
            this.miSwitchRemoveFromInboxAfterDrop.Name = "miSwitchRemoveFromInboxAfterDrop";
            this.miSwitchRemoveFromInboxAfterDrop.Text = "Remove from Inbox after drop";
            // 
            // miSwitchRemoveFromSourceAfterDrop
            // 
            this.miSwitchRemoveFromSourceAfterDrop.CheckOnClick = true;
            this.miSwitchRemoveFromSourceAfterDrop.Name = "miSwitchRemoveFromSourceAfterDrop";
            this.miSwitchRemoveFromSourceAfterDrop.Text = "Remove from source after drop";
            // 
            // treeMenu
            // 
            this.treeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmiNewFolder,
            this.cmiRenameFolder,
            this.cmiDeleteFolder,
            this.cmiHighPriority});
            this.treeMenu.Name = "treeMenu";
            // 
            // cmiNewFolder
            // 
            this.cmiNewFolder.Name = "cmiNewFolder";
            this.cmiNewFolder.Text = "New folder";
            this.cmiNewFolder.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.CreateNewFolder(string.Empty, null);
            });
            // 
            // cmiRenameFolder
            // 
            this.cmiRenameFolder.Name = "cmiRenameFolder";
            this.cmiRenameFolder.Text = "Rename folder";
            this.cmiRenameFolder.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.BeginRenameFolder();
            });
            // 
            // cmiDeleteFolder
            // 
            this.cmiDeleteFolder.Name = "cmiDeleteFolder";
            this.cmiDeleteFolder.Text = "Delete folder";
            this.cmiDeleteFolder.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.DeleteFolder(null);
            });
            // 
            // cmiHighPriority
            // 
            this.cmiHighPriority.Name = "cmiHighPriority";
            this.cmiHighPriority.Text = "High priority";
            this.cmiHighPriority.Click += new System.EventHandler((object s, EventArgs a) =>
            {
                this.qBoxTreeView.SetHighPriority();
            });
            // 
            // panelSearch
            // 
            this.panelSearch.Controls.Add(this.lblInbox);
            this.panelSearch.Controls.Add(this.txtSearch);
            this.panelSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new System.Drawing.Size(948, 30);
            // 
            // lblInbox
            // 
            this.lblInbox.AutoSize = true;
            this.lblInbox.Location = new System.Drawing.Point(8, 8);
            this.lblInbox.Name = "lblInbox";
            this.lblInbox.Text = "Inbox";
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.Location = new System.Drawing.Point(806, 4);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(130, 22);
            this.txtSearch.HandleCreated += new System.EventHandler((object s, EventArgs a) =>
            {
                // TextBoxClass draws the hint, the search icon and the clear button over the box
                // through user32's GetWindowDC, which only Windows has.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    this._searchBoxDecorator = new TextBoxClass(this.txtSearch);
                    this._searchBoxDecorator.AssignHandle(this.txtSearch.Handle);
                }
            });
            this.txtSearch.TextChanged += new System.EventHandler((object s, EventArgs a) =>
            {
                this.ShowItemsByFilterString(this.txtSearch.Text);
            });
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Size = new System.Drawing.Size(948, 385);
            this.splitContainer1.SplitterDistance = 150;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lstInbox);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            // 
            // lstInbox
            // 
            this.lstInbox.AllowDrop = true;
            this.lstInbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstInbox.Name = "lstInbox";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Size = new System.Drawing.Size(948, 231);
            this.splitContainer2.SplitterDistance = 205;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer3);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.qBoxGridView);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Size = new System.Drawing.Size(205, 231);
            this.splitContainer3.SplitterDistance = 140;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.qBoxTreeView);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.lvTagList);
            // 
            // qBoxTreeView
            // 
            this.qBoxTreeView.AllowDrop = true;
            this.qBoxTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qBoxTreeView.HideSelection = false;
            this.qBoxTreeView.LabelEdit = true;
            this.qBoxTreeView.Name = "qBoxTreeView";
            // 
            // lvTagList
            // 
            this.lvTagList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvTagList.HideSelection = false;
            this.lvTagList.LabelEdit = true;
            this.lvTagList.Name = "lvTagList";
            this.lvTagList.View = System.Windows.Forms.View.List;
            this.lvTagList.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvTagList_AfterLabelEdit);
            this.lvTagList.SelectedIndexChanged += new System.EventHandler((object s, EventArgs a) =>
            {
                this.ShowItemsByFilterString(this.txtSearch.Text);
            });
            // 
            // qBoxGridView
            // 
            this.qBoxGridView.AllowDrop = true;
            this.qBoxGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qBoxGridView.Name = "qBoxGridView";
            // 
            // FrmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(948, 439);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelSearch);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = General.ApplicationName;
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.treeMenu.ResumeLayout(false);
            this.panelSearch.ResumeLayout(false);
            this.panelSearch.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstInbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.qBoxGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container, which owns the tree's context menu, is disposed here;
            // the base call disposes the form and its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
