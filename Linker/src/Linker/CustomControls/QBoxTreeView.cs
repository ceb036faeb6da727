using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using LinkerUtil;
using LinkerUtil.Classes;
using Linker.SmartQDatabase;
using Shortcut = Linker.SmartQDatabase.Shortcut;
using Linker.Classes;
using Linker.Forms;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace Linker.CustomControls
{
	/// <summary>
	/// A treeview that does not flicker when nodes are added and removed,
	/// with support for smart drag and drop and tool tips.
	/// </summary>
	public class QBoxTreeView : System.Windows.Forms.TreeView
	{
		#region Private fields

		// Holds the time a rename was last started by a click
		private DateTime lastRenameClick = DateTime.MinValue;

		// Used for double click events
		private DateTime lastClick = DateTime.MinValue;

		// Used for double click events
		private TreeNode lastClickedNode = null;

		// Holds the node last highlighted while dragging over the tree
		private TreeNode nullTn;

		// Holds the last node we selected to implement mouse hover highlighting
		protected TreeNode lastNode = null;

		// holds the a temporary color for use on the mouse hover highlighting
		protected Color tmpColor;

		// The default color used for highlighting a node (when hovering over it)
		protected Color lightColor = Color.AliceBlue;

		// Holds the Listview that is bound to this tv
		private QBoxGridView _myListView;

		// Holds the contextMenuStrip to use for right clicking a node
		private ContextMenuStrip _myContextMenu;


		#endregion

		/// <summary>
		/// Constructors for the QBoxTreeView - formalizes the style sets we desire
		/// </summary>
		public QBoxTreeView()
		{          
			// Double buffering reduces flicker. Before Windows Vista (major version below 6)
			// UserPaint is also set, so painting goes through OnPaint, which renders the native
			// tree into the buffer.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			if (System.Environment.OSVersion.Version.Major < 6)
			{
				SetStyle(ControlStyles.UserPaint, true);
			}                
			
			// Starts as a detached placeholder so colour resets on drag leave or drop work before
			// any node has been highlighted.
			nullTn = new TreeNode();

			ShowNodeToolTips = true;

			this.AfterSelect += new TreeViewEventHandler(QBoxTreeView_AfterSelect);
			this.Enter += new EventHandler(QBoxTreeView_Enter);
			this.DragEnter += new DragEventHandler(QBoxTreeView_DragEnter);
			this.DragDrop += new DragEventHandler(delegate(object sender, DragEventArgs e) {
				try
				{
					// Drag event coordinates are in screen space.
					Point clientPoint = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
					TreeNode nodeAt = ((TreeView)sender).GetNodeAt(clientPoint.X, clientPoint.Y);
					QFolder qf = null;
					if (nodeAt != null)
					{
						if (nodeAt.Tag is QFolder)
						{
							qf = nodeAt.Tag as QFolder;
							QBoxDrag(e, qf);
							// If the drop target is the folder on show, the list view is reloaded
							// to show the new content.
							if ((this.SelectedNode.Tag as QFolder) == qf)
								QBoxTreeView_AfterSelect(this, new TreeViewEventArgs(SelectedNode));
						}
						else if (nodeAt.Tag is DoNotWatchItems)
						{
							// The ignore box only accepts file lists.
							string[] SplittedPath = ((string[])e.Data.GetData(DataFormats.FileDrop, false));
							DropSourceItemsInXBox(SplittedPath);
						}

						this.nullTn.BackColor = Color.Empty;
						this.nullTn.ForeColor = Color.Empty;
					}
				}
				catch (Exception exc)
				{
					LogManager.GetInstance().SaveLogException(exc);
				}
			});
			this.DragOver += new DragEventHandler(this.treeView1_DragOver);
			this.MouseClick += new MouseEventHandler(QBoxTreeView_MouseClick);
			this.KeyUp += new KeyEventHandler(this.treeView1_KeyUp);
			this.DragLeave += new EventHandler(delegate(object sender, EventArgs e) {
				this.nullTn.BackColor = Color.Empty;
				this.nullTn.ForeColor = Color.Empty;
			});
			// The root (level 0) cannot be dragged. The folder travels under the List<QFolder>
			// type key that QBoxDrag and MultipleQBoxDrag read back.
			this.ItemDrag += new ItemDragEventHandler(delegate(object sender, ItemDragEventArgs e) {
				if (SelectedNode != null && SelectedNode.Level > 0)
				{
					List<QFolder> listOfSelectedItems = new List<QFolder>();
					listOfSelectedItems.Add((e.Item as TreeNode).Tag as QFolder);
					DataObject dragItems = new DataObject();
					dragItems.SetData(typeof(List<QFolder>), listOfSelectedItems);
					DoDragDrop(dragItems, DragDropEffects.Copy);
				}
			});
			this.MouseMove += new MouseEventHandler( this.QBoxTreeView_MouseMove );
			this.MouseLeave += new EventHandler(delegate(Object sender, EventArgs e) {
				if (lastNode != null)
					lastNode.BackColor = tmpColor;
			});
			this.AfterLabelEdit += new NodeLabelEditEventHandler(QBoxTreeView_AfterLabelEdit);
			// The expanded state is saved per folder, and AddQBoxFoldersToTreeView restores it on
			// the next load.
			this.AfterExpand += new TreeViewEventHandler(delegate(object sender, TreeViewEventArgs e) {
				QFolder qf = e.Node.Tag as QFolder;
				if (qf != null)
				{
					qf.Expanded = true;
					SmartQDatabase.SmartQDatabase.GetInstance().UpdateInDatabase( qf, ShortcutType.Qbox, 
						SmartQDatabase.UpdateActions.QFChangeExpanded);
				}
			});
			this.AfterCollapse += new TreeViewEventHandler(delegate(object sender, TreeViewEventArgs e) {
				QFolder qf = e.Node.Tag as QFolder;
				if (qf != null)
				{
					qf.Expanded = false;
					SmartQDatabase.SmartQDatabase.GetInstance().UpdateInDatabase( qf, ShortcutType.Qbox, 
						SmartQDatabase.UpdateActions.QFChangeExpanded);
				}
			});
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the listview that the treeview is bound to
		/// </summary>
		public QBoxGridView MyListView
		{
			get { return _myListView; }
			set { _myListView = value; }
		}

		/// <summary>
		/// Gets or sets the contexmenu we use for the rightclick function in the tv
		/// </summary>
		public ContextMenuStrip MyContextMenu
		{
			get { return _myContextMenu; }
			set { _myContextMenu = value; }
		}

		#endregion

		private SmartQDatabase.SmartQDatabase Database
		{
			get
			{
				return SmartQDatabase.SmartQDatabase.GetInstance();
			}
		}

		#region Methods

		/// <summary>
		/// Loads the given user settings
		/// </summary>
		public void LoadUserSettings(LinkerUtil.Classes.SmartQTreeViewSettings set)
		{
			if (set == null)
				return;

			// The selection is restored by full path only. If the path is not found, the selection
			// stays as it is.
			TreeNode selectedNode = FindNodeByFullPath (set.SelectedNodePath, Nodes);
			if (selectedNode != null)
			{
				this.SelectedNode = selectedNode;
			}
		}

		/// <summary>
		/// A depth-first, pre-order search; with duplicate names the first match wins.
		/// </summary>
		internal TreeNode FindNodeByName (string lookFor, TreeNodeCollection tn)
		{
			foreach (TreeNode node in tn)
			{
				if (node.Name == lookFor)
				{
					return node;
				}

				TreeNode found = FindNodeByName(lookFor, node.Nodes);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// FullPath joins node texts with the tree's PathSeparator.
		/// </summary>
		internal TreeNode FindNodeByFullPath (string lookFor, TreeNodeCollection tn)
		{
			foreach (TreeNode node in tn)
			{
				if (node.FullPath == lookFor)
				{
					return node;
				}

				TreeNode found = FindNodeByFullPath(lookFor, node.Nodes);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		internal TreeNode FindNodeByFolderPath(string lookFor, TreeNodeCollection tn)
		{
			foreach (TreeNode node in tn)
			{
				if (node.Tag != null && node.Tag is QFolder && ((node.Tag as QFolder).FolderPath == lookFor))
				{
					return node;
				}

				TreeNode found = FindNodeByFolderPath(lookFor, node.Nodes);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Get user settings as serialized class
		/// </summary>
		/// <returns></returns>
		public SmartQTreeViewSettings GetUserSettings()
		{
			SmartQTreeViewSettings set = new SmartQTreeViewSettings();
			// Needs a selected node.
			set.SelectedNodeLevel = this.SelectedNode.Level;
			set.SelectedNodeIndex = this.SelectedNode.Index;
			set.SelectedNodePath = this.SelectedNode.FullPath;
			return set;
		}

		/// <summary>
		/// Paints the TreeView
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// With UserPaint set the native control no longer draws itself, so WM_PRINTCLIENT asks
			// the default window procedure to render the client area into this Graphics' device
			// context. The HDC must be released before base.OnPaint uses the same Graphics.
			if (GetStyle(ControlStyles.UserPaint))
			{
				Message m = new Message();
				m.HWnd = this.Handle;
				m.Msg = 0x318; // WM_PRINTCLIENT
				m.WParam = e.Graphics.GetHdc();
				m.LParam = (IntPtr)4; // PRF_CLIENT
				DefWndProc(ref m);
				e.Graphics.ReleaseHdc(m.WParam);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Sets the extended treeview styles
		/// </summary>
		private void SetExtendedTreeViewStyle()
		{           
			// TVM_SETEXTENDEDSTYLE takes the mask in wParam, and it is 4 here, so only the
			// TVS_EX_DOUBLEBUFFER bit is changed. DoubleBuffered reflects the
			// OptimizedDoubleBuffer style set in the constructor.
			int dwStyle = 0;
        
			if (this.DoubleBuffered)
				dwStyle |= 4; // TVS_EX_DOUBLEBUFFER
        

			if (dwStyle != 0)
				OsVersionChecks.SendMessage(this.Handle, 0x112C /* TVM_SETEXTENDEDSTYLE */, (IntPtr)4, (IntPtr)dwStyle);
		}

		/// <summary>
		/// Gets the index of the supplied TreeNode amongst it's siblings
		/// </summary>
		/// <param name="tn"></param>
		/// <returns></returns>
		public int IndexOf(System.Windows.Forms.TreeNode tn)
		{            
			System.Windows.Forms.TreeNode parent = tn.Parent;
			if (parent != null)
				return parent.Nodes.IndexOf(tn);
			else
				return this.Nodes.IndexOf(tn);        
		}

		/// <summary>
		/// Fires when the treeview handle is created, for setting the styles
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e)
		{
			// The extended style and background colour are sent to the native handle, so they can
			// only be set once base.OnHandleCreated has run.
			base.OnHandleCreated(e);
			SetExtendedTreeViewStyle();

			// Set the background color
			if (!OsVersionChecks.IsWindowsXpOrLater())
				OsVersionChecks.SendMessage(Handle, 0x111D /* TVM_SETBKCOLOR */, IntPtr.Zero, new IntPtr(ColorTranslator.ToWin32(this.BackColor)));
		}

		/// <summary>
		/// Fires after a node's label has been edited
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void QBoxTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			try
			{
				DateTime thisClick = DateTime.Now;
				TimeSpan ts = thisClick.Subtract(lastRenameClick);

				// On Windows Vista and later there is a default rename when a mouse double-click occurs on label
				if (Environment.OSVersion.Version.Major < 6)
				{
					// TimeSpan.Seconds is the whole-second component, so this passes only while
					// under one full second has gone by (0.9 s gives 0). lastRenameClick is set by the
					// slow second click in QBoxTreeView_MouseClick.
					if (ts.Seconds < 0.6 && e.Node.IsEditing == false)
					{
						BeginRenameFolder();
					}
				}
				else
				{
					// On Vista and later LabelEdit is switched off after every edit, so the native
					// double-click rename cannot start by itself. BeginRenameFolder switches it
					// back on when a rename is wanted.
					this.LabelEdit = false;
				}

				// A null label means the edit was cancelled or left unchanged. Blank or
				// whitespace-only names are rejected by cancelling the edit.
				if (e.Label != null && e.Label.Trim().Length != 0)
				{
					string endResult = e.Label;
					if (endResult != String.Empty)
					{
						// The native label change is cancelled. Instead the model folder is
						// renamed and the parent's children are rebuilt from the model, so the
						// tree always mirrors the QFolder names.
						e.CancelEdit = true;

						QFolder selectedFolder = e.Node.Tag as QFolder;
						selectedFolder.Rename(endResult);

						// Rename & select node
						this.BeginUpdate();
						// Assumes the edited node has a parent; BeginRenameFolder only starts
						// editing below level 0.
						QFolder pqb = e.Node.Parent.Tag as QFolder;
						TreeNode tn = e.Node.Parent;
						string parentKey = selectedFolder.Name;
						tn.Nodes.Clear();
						AddQBoxFoldersToTreeView(tn, pqb);
						// Rebuilding replaced the child nodes, so the edited node is looked up
						// again by key among the new ones. If no child has that key, the selection
						// is left as it was.
						TreeNode[] tns = tn.Nodes.Find(parentKey, false);
						if (tns != null && tns.Length > 0)
							this.SelectedNode = tns[0];
						this.EndUpdate();
					}
				}
				else
				{
					e.CancelEdit = true;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
		}

		/// <summary>
		/// Fires when a node is hovered over by the mouse
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void QBoxTreeView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeViewHitTestInfo hitTest = HitTest(e.Location);
			if (hitTest.Node != null)
			{
				// The node highlighted last gets its own colour back before the hovered node's
				// colour is saved; a colour that is the highlight is not saved as an original.
				if (this.lastNode != null)
					this.lastNode.BackColor = this.tmpColor;
				if (hitTest.Node.BackColor != this.lightColor)
				{
					this.tmpColor = hitTest.Node.BackColor;
				}
				hitTest.Node.BackColor = lightColor;
				this.lastNode = hitTest.Node;
			}
		}

		/// <summary>
		/// Used to begin renaming a QBox folder
		/// </summary>
		public void BeginRenameFolder()
		{
			// The root cannot be renamed.
			if (SelectedNode.Level > 0)
			{
				LabelEdit = true;
				SelectedNode.BeginEdit();
			}
			else
			{
				LabelEdit = false;
			}
		}

		/// <summary>
		/// Fires when a key is released
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeView1_KeyUp(object sender, KeyEventArgs e)
		{
			// Shortcuts are handled on key release. Delete passes null, so the selected folder is
			// removed.
			if (e.KeyCode == Keys.F2)
			{
				BeginRenameFolder();
			}
			else if (e.KeyCode == Keys.F5)
			{
				MyListView.UpdateCurrentView();
			}
			else if (e.KeyCode == Keys.Delete)
			{
				DeleteFolder(null);
			}
			else if (e.Control && e.KeyCode == Keys.F)
			{
				MyListView.TransferFocusToFilter();
			}
			else if (e.Control && e.KeyCode == Keys.T)
			{
				SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm.GetSelectedShortcutTags();
			}
		}

		/// <summary>
		/// Fires when a node is right clicked or double-clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void QBoxTreeView_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeViewHitTestInfo hTest = HitTest(e.X, e.Y);

			// Clicks on empty space, or on a node not in a collection, do nothing.
			if (hTest.Node == null || hTest.Node.Index == -1)
				return;

			// Select the node under the mouse pointer
			SelectedNode = hTest.Node;

			if (e.Button == MouseButtons.Right)
			{
				// The ignore box node gets no context menu.
				if (hTest.Node != Database.XBoxItems.MyTreeNode)
				{
					MyContextMenu.Show(Control.MousePosition.X, Control.MousePosition.Y);
				}
			}
			else
			{
				MyContextMenu.Close();
				if (hTest.Location == TreeViewHitTestLocations.Label)
				{
					TimeSpan ts = TimeSpan.MinValue;
					if (this.lastClickedNode != null && hTest.Node == this.lastClickedNode)
					{
						ts = DateTime.Now.Subtract(this.lastClick);
						// Seconds is an integer component, so this passes for 1 or 2, meaning a
						// second click on the same label between one and just under three seconds
						// after the first. A faster second click is left to the native control.
						if (ts.Seconds > 0.6 && ts.Seconds < 3.0)
						{
							this.lastRenameClick = DateTime.Now;
							this.BeginRenameFolder();
						}
					}
					this.lastClickedNode = this.SelectedNode;
					this.lastClick = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Fires while dragged over a node
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeView1_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				Point clientPoint = this.PointToClient(new Point(e.X, e.Y));
				TreeNode currTarget = GetNodeAt(clientPoint);
				if (currTarget != null)
				{
					// The node already highlighted is skipped, and so is any node whose lowercase
					// name matches that table entry; such nodes are never highlighted as drop
					// targets.
					if (currTarget != this.nullTn && (currTarget.Name.ToLower() != StringTable.av(59383425)))
					{
						// The previously highlighted node takes the new target's current,
						// unhighlighted colours before the new target is highlighted and
						// remembered.
						nullTn.BackColor = currTarget.BackColor;
						nullTn.ForeColor = currTarget.ForeColor;
						currTarget.BackColor = SystemColors.Highlight;
						currTarget.ForeColor = SystemColors.HighlightText;
						this.nullTn = currTarget;
					}
				}
				else
				{
					this.nullTn.BackColor = Color.Empty;
					this.nullTn.ForeColor = Color.Empty;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
		}

		#region Drag Models

		/// <summary>
		/// Drops the files of the drop data from another application into the given QBox folder.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="qf"></param>
		private void DropDataFromExternalApplication(DragEventArgs e, QFolder qf)
		{
			string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);
			DropSourceItemsInQFolder(fileNames, qf);
		}

		/// <summary>
		/// Drags multiple QBox folders to a one QBox.
		/// This method is the core drag drop algorithm for multiple QBox folder.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="qf"></param>
		private void MultipleQBoxDrag(DragEventArgs e, QFolder qf)
		{
			List<QFolder> folders = e.Data.GetData(typeof(List<QFolder>)) as List<QFolder>;
			foreach (QFolder folder in folders)
			{
				// do not drop in itself
				if (folder != qf && folder.ParentQFolder != qf)
				{
					// drag
					DropQFolderInQFolder(folder, qf);
				}
			}

			// One dropped folder stays selected at its new place; with several, the target folder
			// is selected.
			if (folders.Count == 1)
				SelectedNode = folders[0].MyTreeNode;
			else
				SelectedNode = qf.MyTreeNode;
		}
		
		/// <summary>
		/// This is the core algorithm for drag and drop actions. If there is only one folder in the drop data,
		/// then this method drags the folder to target qbox. Otherwise, this method invokes multipleQBoxDrag(...).
		/// </summary>
		/// <param name="e"></param>
		/// <param name="qf"></param>
		private void QBoxDrag(DragEventArgs e, QFolder qf)
		{
			// this drop data is from another application. like an explorer.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
			{
				// drag
				DropDataFromExternalApplication(e, qf);
			}
			// this drop data is from another jump panel's folder
			// this happens when you drag and drop a qbox folder
			else if (e.Data.GetData(typeof(List<QFolder>)) != null)
			{
				// drag
				MultipleQBoxDrag(e, qf);
			}
			else if (e.Data.GetData(typeof(List<Object>)) != null)
			{
				// Mixed drop data: element 0 holds file paths and element 1 holds folders. Both
				// are written back into the data object under the formats the two handlers read,
				// and files are dropped before folders.
				List<Object> seperatedData = (List<Object>)e.Data.GetData(typeof(List<Object>));
				string[] fileNames = (seperatedData[0] as List<String>).ToArray();
				List<QFolder> folders = (List<QFolder>)seperatedData[1];
				// drag
				e.Data.SetData(DataFormats.FileDrop, fileNames);
				DropDataFromExternalApplication(e, qf);
				e.Data.SetData(typeof(List<QFolder>), folders);
				MultipleQBoxDrag(e, qf);
			}
		}

		#endregion

		/// <summary>
		/// Checks if parentCandidate is a parent of childCandidate node.
		/// </summary>
		/// <param name="parentCandidate"></param>
		/// <param name="childCandidate"></param>
		/// <returns></returns>
		public bool MatchParent(TreeNode parentCandidate, TreeNode childCandidate)
		{
			// True only when parentCandidate is a strict ancestor of childCandidate. A node is not
			// its own parent, so passing the same node twice returns false.
			bool match = false;
			for (TreeNode node = childCandidate; node != null; node = node.Parent)
			{
				if (node.Parent != null && node.Parent == parentCandidate)
				{
					match = true;
					break;
				}
			}
			return match;
		}

		public void DropQFolderInQFolder(QFolder sourceFolder, QFolder targetQFolder)
		{
			try
			{
				// Refuses to move a folder into one of its own descendants, which would detach
				// that subtree from the tree.
				if (!MatchParent(sourceFolder.MyTreeNode, targetQFolder.MyTreeNode))
				{
					// The old parent's name is read before Remove, which detaches the folder from
					// that parent.
					string sourceName = sourceFolder.ParentQFolder.Name;
					// The model is changed and saved before the tree node is moved, so the
					// database and the model agree with the tree.
					sourceFolder.Remove();
					targetQFolder.ChildFolders.Add(sourceFolder);
					SmartQDatabase.SmartQDatabase.GetInstance().UpdateInDatabase(sourceFolder,
						ShortcutType.Qbox, SmartQDatabase.UpdateActions.MoveFromQBoxToQBox);
					targetQFolder.MyTreeNode.Nodes.Add(sourceFolder.MyTreeNode);
					LogManager.GetInstance().SaveUserLog( LogUser.ActionType.QUICKLINKS_MOVE, 
						sourceName, targetQFolder.Name );
					this.nullTn.BackColor = Color.Empty;
					this.nullTn.ForeColor = Color.Empty;
					QBoxTreeView_AfterSelect(this, new TreeViewEventArgs(targetQFolder.MyTreeNode));
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
		}

		/// <summary>
		/// Creates an url shortcut with the given url parameter and adds this shortcut to the given target.
		/// </summary>
		/// <param name="url">url string</param>
		/// <param name="target"> can be QFolder, UntaggedItems, FolderlessItems, or TaggedItems</param>
		public void CreateUrlShortcut(string url, object target)
		{
			try
			{
				if (!Directory.Exists(LinkerUtil.General.UriShortcutsFolder))
				{
					Directory.CreateDirectory(LinkerUtil.General.UriShortcutsFolder);
				}

				Cursor.Current = Cursors.WaitCursor;

				string snippet = @"[InternetShortcut]
    URL={0}
    ";   
				// A GUID file name keeps every created .url file unique, even for repeated URLs or
				// identical titles.
				Guid g = Guid.NewGuid();
				string shortCutFileName = g.ToString("D") + ".url";
				// The .url file is written in the [InternetShortcut] format even when the shortcut
				// is not registered below (target null, an SBox data source, or no valid license).
				File.WriteAllText(Path.Combine(
					LinkerUtil.General.UriShortcutsFolder, shortCutFileName), string.Format(
					snippet, url));

				if (LinkerUtil.General.IsLicenseValid && target != null && MyListView.GetDataSourceType () != DataSourceType.SBox)
				{
					List<string> tags = new List<string>();
					foreach (ListViewItem tagItem in Database.InboxItems.MyGridView.MainForm.lvTagList.SelectedItems)
					{
						tags.Add(tagItem.Text);
					}
					Shortcut newSc = new Shortcut();
					newSc.FileName = Path.Combine(
					LinkerUtil.General.UriShortcutsFolder, shortCutFileName);
					// The title is fetched over the network synchronously, which is why the wait
					// cursor is shown. Any failure falls back to the URL itself.
					newSc.Name = GetWebPageTitle(url);
					newSc.Tags = string.Empty;
					newSc.Note = url;
					newSc.Url = url;

					// add shortcut according to target
					if (target is QFolder)
					{
						(target as QFolder).ChildShortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
						MyListView.LoadItems(target as QFolder);
					}
					else if (target is UntaggedItems)
					{
						// Untagged and folderless items share one tree node (see LoadItems), so a
						// new shortcut is added to both collections.
						SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
						SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(newSc, false, ShortcutType.Qbox, false, UpdateActions.None);
						LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, newSc.GetFileName(), newSc.FileName, newSc.Name);
					}
					else if (target is FolderlessItems)
					{
						SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
						SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(newSc, false, ShortcutType.Qbox, false, UpdateActions.None);
						LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, newSc.GetFileName(), newSc.FileName, newSc.Name);
					}
					else if (target is TaggedItems)
					{
						// Only tagged targets use the tags selected in the tag list. If none are
						// selected, SwitchTagIsEmpty is given the shortcut.
						newSc.Tags = Database.GetTagStringFromTagList(tags);
						if (String.IsNullOrEmpty(newSc.Tags))
						{
							MyListView.SwitchTagIsEmpty(newSc);
						}

						SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
						LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, newSc.GetFileName(), newSc.FileName, newSc.Name);

						// select the new shortcut
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.SelectShortcut(newSc);
						// this is only used to update the interface.
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.MainForm.ShowItemsByFilterString(string.Empty);
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.MainForm.lvTagList.Focus();
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.GetInstance().SaveLogException(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Gets web page title from the web page using the given url.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public string GetWebPageTitle(string url)
		{
			// Non-HTTP schemes produce another WebRequest type and return null here. A request
			// that fails with a WebException returns the URL.
			HttpWebRequest myReq = WebRequest.Create(url) as HttpWebRequest;
			if (myReq == null)
				return null;

			myReq.UseDefaultCredentials = true;
			HttpWebResponse webResponse = null;
			try
			{
				webResponse = myReq.GetResponse() as HttpWebResponse;
			}
			catch (WebException)
			{
				return url;
			}

			// The lookbehind allows attributes on the title tag. The greedy body runs to the last
			// closing title tag.
			string titleString = "(?<=<title.*>)([\\s\\S]*)(?=</title>)";

			// Only text/html responses are searched for a title; anything else yields the URL.
			using (webResponse)
			if (new List<string>(webResponse.Headers.AllKeys).Contains("Content-Type") &&
				webResponse.Headers["Content-Type"].StartsWith("text/html"))
			{
				WebClient x = new WebClient();
				x.UseDefaultCredentials = true;
				try
				{
					string source = x.DownloadString(url);                
					Regex ex = new Regex(titleString, RegexOptions.IgnoreCase);
					Match match = ex.Match(source);
					string titleTmp = match.Value.Trim();
					// Tag text left at either end is cut off: 7 is the length of "<title>" and 8
					// of "</title>". For example "<title>Home</title>" gives "Home".
					if (titleTmp.ToLower().StartsWith("<title>"))
						titleTmp = titleTmp.Substring(7);
					if (titleTmp.ToLower().EndsWith("</title>"))
						titleTmp = titleTmp.Substring(0, titleTmp.Length - 8);
					if (!String.IsNullOrEmpty(titleTmp.Trim()))
					{
						return this.UnescapeHtml(titleTmp.Trim());
					}
				}
				catch
				{
					return url;
				}
				finally
				{
					x.Dispose();
				}
			}
			return url;
		}


		/// <summary>
		/// UnescapeHtml method unescapes html text for Unicode characters.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private string UnescapeHtml(string text)
		{
			// The replacements run in sequence, and each one sees the result of the ones before
			// it, so their order matters.
			text = Regex.Replace(text, StringTable.av(59384102), StringTable.av(59384114));
			text = Regex.Replace(text, StringTable.av(59384074), StringTable.av(59402194));
			text = Regex.Replace(text, StringTable.av(59384069), StringTable.av(59383270));
			text = Regex.Replace(text, StringTable.av(59384080), StringTable.av(59384161));
			text = Regex.Replace(text, StringTable.av(59384185), StringTable.av(59384138));
			text = Regex.Replace(text, StringTable.av(59384130), StringTable.av(59384159));
			text = Regex.Replace(text, StringTable.av(59384150), StringTable.av(59383971));
			text = Regex.Replace(text, StringTable.av(59383994), StringTable.av(59383989));
			text = Regex.Replace(text, StringTable.av(59383949), StringTable.av(59383940));
			text = Regex.Replace(text, StringTable.av(59383964), StringTable.av(59383940));
			text = Regex.Replace(text, StringTable.av(59384047), StringTable.av(59384058));
			text = Regex.Replace(text, StringTable.av(59384050), StringTable.av(59384013));
			text = Regex.Replace(text, StringTable.av(59384005), StringTable.av(59384013));
			text = Regex.Replace(text, StringTable.av(59384028), StringTable.av(59383855));
			text = Regex.Replace(text, StringTable.av(59383847), StringTable.av(59383858));
			text = Regex.Replace(text, StringTable.av(59383818), StringTable.av(59383858));
			text = Regex.Replace(text, StringTable.av(59383809), StringTable.av(59383827));
			return text;
		}

		/// <summary>
		/// Drags the file paths contained in the given array to the untagged items folder
		/// </summary>
		/// <param name="sourceItems"></param>
		public void DropSourceItemsInUntaggedItems(string[] sourceItems)
		{
			try
			{
				foreach (string path in sourceItems)
				{
					// An item dragged from the inbox grid is moved out of the inbox. Any other
					// path becomes a new shortcut, but only with a valid license.
					Shortcut scInInbox = Database.InboxItems.Shortcuts.FindByFileName(path);
					if (SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging && scInInbox != null)
					{
						Database.InboxItems.Shortcuts.Remove(scInInbox);
						scInInbox.ShortcutType = ShortcutType.Qbox;
						// is there a shortcut with the same target path?
						Shortcut alreadyInUntaggedItems = Database.UntaggedItems.Shortcuts.FindByFileName(path);
						if (alreadyInUntaggedItems != null)
						{
							scInInbox.Remove(false, true);
							// Returns from the whole method, so paths after the first duplicate
							// are not processed. The finally block still clears the drag flags.
							return;
						}
						Database.UpdateInDatabase(scInInbox, ShortcutType.Tag, UpdateActions.ScUpdateTags);
						SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(scInInbox, false, scInInbox.ShortcutType, false, UpdateActions.None);
						SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(scInInbox, false, scInInbox.ShortcutType, false, UpdateActions.None);
					}
					else
					{
						// is there a shortcut with the same target path?
						Shortcut alreadyInUntaggedItems = Database.UntaggedItems.Shortcuts.FindByFileName(path);
						// A path already among untagged items ends the whole drop.
						if (alreadyInUntaggedItems != null)
							return;
						if (LinkerUtil.General.IsLicenseValid)
						{
							Shortcut sc = new Shortcut(path, ShortcutType.Qbox);
							SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(sc, true, ShortcutType.Qbox, false, UpdateActions.None);
							SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(sc, false, ShortcutType.Qbox, false, UpdateActions.None);
							LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, sc.GetFileName(), sc.FileName, sc.Name);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
			finally
			{
				ClearDragFlags();
			}
		}

		/// <summary>
		/// Drags the file paths contained in the given array to the folderless items
		/// </summary>
		/// <param name="sourceItems"></param>
		public void DropSourceItemsInFolderlessItems(string[] sourceItems)
		{
			try
			{
				foreach (string path in sourceItems)
				{
					Shortcut scInInbox = Database.InboxItems.Shortcuts.FindByFileName(path);
					if (SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging && scInInbox != null)
					{
						Database.InboxItems.Shortcuts.Remove(scInInbox);
						scInInbox.ShortcutType = ShortcutType.Qbox;
						// is there a shortcut with the same target path?
						Shortcut alreadyInFirsterItems = Database.FolderlessItems.Shortcuts.FindByFileName(path);
						// Same rule as for untagged items: the first duplicate ends the drop for
						// all later paths.
						if (alreadyInFirsterItems != null)
						{
							scInInbox.Remove(false, true);
							return;
						}
						Database.UpdateInDatabase(scInInbox, ShortcutType.Qbox, UpdateActions.MoveFromInboxToQbox);
						SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(scInInbox, false, scInInbox.ShortcutType, false, UpdateActions.None);
						SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(scInInbox, false, scInInbox.ShortcutType, false, UpdateActions.None);
					}
					else
					{
						// is there a shortcut with the same target path?
						Shortcut alreadyInFirsterItems = Database.FolderlessItems.Shortcuts.FindByFileName(path);
						if (alreadyInFirsterItems != null)
							return;
						if (LinkerUtil.General.IsLicenseValid)
						{
							Shortcut sc = new Shortcut(path, ShortcutType.Qbox);
							SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(sc, true, ShortcutType.Qbox, false, UpdateActions.None);
							SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(sc, false, ShortcutType.Qbox, false, UpdateActions.None);
							LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, sc.GetFileName(), sc.FileName, sc.Name);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
			finally
			{
				ClearDragFlags();
			}
		}

		/// <summary>
		/// Drags the file paths contained in the given array to the tagged items folder
		/// </summary>
		/// <param name="sourceItems"></param>
		/// <param name="selectedTags">Uses tags from this parameter</param>
		public void DropSourceItemsInTaggedItems(string[] sourceItems, List<string> selectedTags)
		{
			Shortcut sc = null;
			try
			{
				foreach (string path in sourceItems)
				{
					Shortcut scInInbox = Database.InboxItems.Shortcuts.FindByFileName(path);
					if (SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging && scInInbox != null)
					{
						Database.InboxItems.Shortcuts.Remove(scInInbox);
						// Works on a copy of the inbox shortcut with the chosen tags. The inbox
						// entry is removed from the database only when its tags are merged into an
						// existing copy.
						sc = new Shortcut(scInInbox);
						sc.ShortcutType = ShortcutType.Qbox;
						sc.Tags = Database.GetTagStringFromTagList(selectedTags);
						if (String.IsNullOrEmpty(sc.Tags))
						{
							MyListView.SwitchTagIsEmpty(sc);
						}
						if (!string.IsNullOrEmpty(sc.Tags))
						{
							bool newlyShortcutInsertedToQBoxDB = false;
							// Tagged and folderless collections are reloaded first, so the lookups
							// below see what is stored in the database.
							Database.RefreshTaggedItems();

							Shortcut taggedItem = Database.TaggedItems.Shortcuts.FindByFileName(path);
							List<Shortcut> qbscList = Database.QBoxItems.Root.FindAllShortcutByFileName(path, true);
							Database.LoadFolderlessItems();
							Shortcut folderlessItem = Database.FolderlessItems.Shortcuts.FindByFileName(path);
							if (taggedItem != null)
							{
								if (taggedItem.Tags != sc.Tags)
								{
									taggedItem = Database.MergeShortcutTags(sc, taggedItem);
									Database.UpdateInDatabase(taggedItem, taggedItem.ShortcutType, UpdateActions.ScUpdateTags);
									Database.RemoveFromDatabase(scInInbox);
								}
								newlyShortcutInsertedToQBoxDB = true;
							}
							if (folderlessItem != null)
							{
								if (folderlessItem.Tags != sc.Tags)
								{
									folderlessItem = Database.MergeShortcutTags(sc, folderlessItem);
									Database.UpdateInDatabase(folderlessItem, folderlessItem.ShortcutType, UpdateActions.ScUpdateTags);
									Database.RemoveFromDatabase(scInInbox);
								}
								newlyShortcutInsertedToQBoxDB = true;
							}
							if (qbscList != null)
							{
								if (qbscList.Count > 0)
								{
									foreach (Shortcut qbsc in qbscList)
									{
										sc = Database.MergeShortcutTags(sc, qbsc);
										qbsc.Tags = sc.Tags;
										Database.UpdateInDatabase(sc, sc.ShortcutType, UpdateActions.ScUpdateTags);
									}
									Database.RemoveFromDatabase(scInInbox);
									newlyShortcutInsertedToQBoxDB = true;
								}
							}

							// The shortcut is saved as a new tagged item only if no tagged,
							// folderless or folder copy of it exists yet.
							if (!newlyShortcutInsertedToQBoxDB)
							{
								Database.UpdateInDatabase(sc, ShortcutType.Tag, UpdateActions.ScUpdateTags);
								SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Add(sc, false, ShortcutType.Qbox, false, UpdateActions.None);
							}
						}
						else
						{
							Shortcut alreadyInUntaggedItems = Database.UntaggedItems.Shortcuts.FindByFileName(path);
							if (alreadyInUntaggedItems == null)
							{
								Database.UpdateInDatabase(sc, ShortcutType.Tag, UpdateActions.ScUpdateTags);
								SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(sc, false, ShortcutType.Qbox, false, UpdateActions.None);
							}
						}
						SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(sc, false, sc.ShortcutType, false, UpdateActions.None);
						LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_RENAME, sc.GetFileName(), sc.FileName, sc.Name);
					}
					else
					{
						if (LinkerUtil.General.IsLicenseValid)
						{
							Shortcut newSc = new Shortcut(path, ShortcutType.Qbox);
							newSc.Tags = Database.GetTagStringFromTagList(selectedTags);
							if (String.IsNullOrEmpty(newSc.Tags))
							{
								MyListView.SwitchTagIsEmpty(newSc);
							}

							sc = newSc;

							if (!String.IsNullOrEmpty(sc.Tags))
							{
								SmartQDatabase.SmartQDatabase.GetInstance().TaggedItems.Shortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
							}
							else
							{
								SmartQDatabase.SmartQDatabase.GetInstance().UntaggedItems.Shortcuts.Add(newSc, true, ShortcutType.Qbox, false, UpdateActions.None);
							}

							SmartQDatabase.SmartQDatabase.GetInstance().FolderlessItems.Shortcuts.Add(newSc, false, sc.ShortcutType, false, UpdateActions.None);
							LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, newSc.GetFileName(), newSc.FileName, newSc.Name);
						}
					}

					// After each path the UI follows the last processed shortcut: tagged ones are
					// selected in the grid; otherwise the current node is shown again.
					if (!String.IsNullOrEmpty(sc.Tags))
					{
						// select shortcut by scName
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.SelectShortcut(sc);
						// update
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.MainForm.ShowItemsByFilterString(string.Empty);
						SmartQDatabase.SmartQDatabase.GetInstance().QBoxItems.MyGridView.MainForm.lvTagList.Focus();
					}
					else
					{
						ShowNodeContent(this.SelectedNode);
					}
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
			finally
			{
				ClearDragFlags();
			}
		}

		// Source Items from Other Applications
		/// <summary>
		/// Drags the shortcut file paths contained in the given array to the given targetQFolder
		/// </summary>
		/// <param name="sourceItems"></param>
		/// <param name="targetQFolder"></param>
		public void DropSourceItemsInQFolder(string[] sourceItems, QFolder targetQFolder)
		{
			try
			{
				foreach (string path in sourceItems)
				{
					// Lookup order: an inbox drag is moved; then a copy in the loaded folder is
					// moved; then a folderless copy is moved (and the drop ends); then an ignore
					// box copy is moved; otherwise a new shortcut is created if the license is
					// valid.
					Shortcut scInInbox = Database.InboxItems.Shortcuts.FindByFileName(path);
					if (SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging && scInInbox != null)
					{
						// drag
						Database.MoveFromInboxToQBox(scInInbox, targetQFolder);
					}
					else
					{
						// is there a shortcut with the same targetQFolder?
						List<Shortcut> qbScList = Database.QBoxItems.Root.FindAllShortcutByFileName(path, true);
						Shortcut qbSc = null;
						foreach (Shortcut s in qbScList)
						{
							// sourceFolder of qbox is this qbox
							if (!String.IsNullOrEmpty(MyListView.CurrentLoadedQBox))
							{
								if (s.ParentFolderPath == MyListView.CurrentLoadedQBox)
								{
									qbSc = s;
									break;
								}

							}
						}
						if (qbSc != null)
						{
							// A copy already in the target stays where it is.
							if (qbSc.ParentQFolder != targetQFolder)
							{
								Database.MoveFromQBoxToQBox(qbSc, targetQFolder, true);
							}
							continue;
						}
						else
						{
							Shortcut firstersc = Database.FolderlessItems.Shortcuts.FindByFileName(path);
							if (firstersc != null)
							{
								Database.MoveFromQBoxToQBox(firstersc, targetQFolder, true);
								// Returns, so later paths in the same drop are not processed.
								return;
							}
							else
							{
								Shortcut xbsc = Database.XBoxItems.Shortcuts.FindByFileName(path);
								if (xbsc != null)
								{
									Database.MoveFromQBoxToQBox(xbsc, targetQFolder, true);
									continue;
								}
								else if (LinkerUtil.General.IsLicenseValid)
								{
									// add new shortcut
									#region GetNewShortcut
									Shortcut sc = null;
									// A dropped .url file is turned into a new web shortcut file
									// by CreateUrlShortcut. A .lnk is stored by the path it points
									// to.
									if (path.ToLower().EndsWith(".url"))
									{
										string url = LinkerUtil.FileManager.GetURLShortcutTargetPath(path);
										CreateUrlShortcut(url, targetQFolder);
									}
									else if (path.ToLower().EndsWith(".lnk"))
									{
										string target = LinkerUtil.FileManager.GetShortcutTargetPath(path);
										sc = new Shortcut(target, ShortcutType.Qbox);
									}
									else
									{
										sc = new Shortcut(path, ShortcutType.Qbox);
									}
									#endregion
									if (sc != null)
									{
										targetQFolder.ChildShortcuts.Add(sc, true, ShortcutType.Qbox, false, UpdateActions.None);
										LogManager.GetInstance().SaveUserLog(LogUser.ActionType.QUICKLINKS_CREATE, sc.GetFileName(), sc.FileName, sc.Name);
									}
								}
							}
						}
					}
				}
				this.nullTn.BackColor = Color.Empty;
				this.nullTn.ForeColor = Color.Empty;
				// Reloads the list when the target folder is the one on show.
				if ((SelectedNode.Tag as QFolder) == targetQFolder)
					QBoxTreeView_AfterSelect(this, new TreeViewEventArgs(SelectedNode));
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
			finally
			{
				ClearDragFlags();
			}
		}

		/// <summary>
		/// Clears drag flags
		/// </summary>
		private void ClearDragFlags()
		{
			// Each drop-remove option applies to one drop only: the inbox option is unchecked
			// after a drag from the inbox grid, and the source option otherwise. Dragging is
			// cleared in both cases.
			FrmMain x = SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm;
			if (SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging)
			{
				if (x.miSwitchRemoveFromInboxAfterDrop.Checked)
					x.miSwitchRemoveFromInboxAfterDrop.Checked = false;
			}
			else
			{
				if (x.miSwitchRemoveFromSourceAfterDrop.Checked)
					x.miSwitchRemoveFromSourceAfterDrop.Checked = false;
			}
			SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.Dragging = false;
		}

		/// <summary>
		/// Forces selection
		/// </summary>
		/// <param name="node"></param>
		public void ForceSelection( TreeNode node )
		{
			// Refreshes the list for a node without changing the tree selection.
			QBoxTreeView_AfterSelect( this, new TreeViewEventArgs( node ) );
		}

		/// <summary>
		/// Drag-drops the shortcut file paths in sourceItems to XBox.
		/// </summary>
		/// <param name="sourceItems"></param>
		public void DropSourceItemsInXBox(string[] sourceItems)
		{
			try
			{
				foreach (string path in sourceItems)
				{
					Shortcut scShortcut = new Shortcut(path, ShortcutType.Xbox);
					// Folders and web shortcuts are not accepted in the ignore box; the first such
					// path ends the whole drop.
					if (scShortcut.TargetIsFileFolder || scShortcut.TargetIsWebShortcut)
						return;
					Shortcut scInInbox = Database.InboxItems.Shortcuts.FindByFileName(path);
					// Unlike the other drop targets, an inbox shortcut is moved here even when the
					// drag did not come from the inbox grid.
					if (scInInbox != null)
					{
						Database.MoveFromInboxToXBox(scInInbox);
					}
					else
					{
						List<Shortcut> qbScList = Database.QBoxItems.Root.FindAllShortcutByFileName(path, true);
						Shortcut qbSc = null;
						// Only a copy in the folder currently loaded in the list view is moved;
						// copies in other folders are ignored.
						foreach (Shortcut s in qbScList)
						{
							// sourceFolder of qbox is this qbox
							if (!String.IsNullOrEmpty(MyListView.CurrentLoadedQBox))
							{
								if (s.ParentFolderPath == MyListView.CurrentLoadedQBox)
								{
									qbSc = s;
									break;
								}

							}
						}
						if (qbSc != null)
						{
							Database.MoveFromQBoxToXBox(qbSc);
							continue;
						}
						else
						{
							Shortcut xbsc = Database.XBoxItems.Shortcuts.FindByFileName(path);
							// A path already in the ignore box is skipped; only new paths are
							// added.
							if (xbsc == null)
							{
								Shortcut newXboxScut = new Shortcut(path, ShortcutType.Xbox);
								Database.XBoxItems.Shortcuts.Add(newXboxScut, true, ShortcutType.Xbox, false, UpdateActions.None);
								LogManager.GetInstance().SaveUserLog(LogUser.ActionType.XBOX_CREATE, newXboxScut.GetFileName(), newXboxScut.FileName, newXboxScut.Name);
							}
						}
					}
				}
				this.nullTn.BackColor = Color.Empty;
				this.nullTn.ForeColor = Color.Empty;
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
			finally
			{
				ClearDragFlags();
			}
		}

		/// <summary>
		/// Processes dragging from explorer or different application
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void QBoxTreeView_DragEnter(object sender, DragEventArgs e)
		{
			// Any drag is shown as a copy. The drop handlers decide what the data really is.
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Fires when QBoxTreeView is entered
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void QBoxTreeView_Enter(object sender, EventArgs e)
		{
			if (this.SelectedNode != null)
				ShowNodeContent(SelectedNode);
		}

		/// <summary>
		/// Fires after a node has been selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void QBoxTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ShowNodeContent(e.Node);
		}

		/// <summary>
		/// Updates the listview with the appropriate category
		/// </summary>
		/// <param name="tn"></param>
		internal void ShowNodeContent(TreeNode tn)
		{
			if (tn == null || tn.Tag == null)
			{
				return;
			}
			BeginUpdate();
			// Showing any node also resets the drag flags.
			ClearDragFlags();
			if (tn.Tag is QFolder)
			{
				QFolder qf = tn.Tag as QFolder;
				MyListView.LoadItems(qf);
				MyListView.AllowDrop = true;
			}
			else if (tn.Tag is DoNotWatchItems)
			{
				DoNotWatchItems dnwi = tn.Tag as DoNotWatchItems;
				MyListView.LoadItems(dnwi);
				MyListView.AllowDrop = true;
			}
			else if (tn.Tag is SearchItems)
			{
				SearchItems si = tn.Tag as SearchItems;
				MyListView.LoadItems(si);
				MyListView.AllowDrop = true;
			}
			else if (tn.Tag is FolderlessItems)
			{
				// Folderless and untagged items are reloaded from the database every time they are
				// shown.
				SmartQDatabase.SmartQDatabase.GetInstance().LoadFolderlessItems();
				FolderlessItems fsi = tn.Tag as FolderlessItems;
				MyListView.LoadItems(fsi);
				MyListView.AllowDrop = true;
			}
			else if (tn.Tag is UntaggedItems)
			{
				SmartQDatabase.SmartQDatabase.GetInstance().RefreshUntaggedItems();
				UntaggedItems fsi = tn.Tag as UntaggedItems;
				MyListView.LoadItems(fsi);
				MyListView.AllowDrop = true;
			}
			EndUpdate();
		}

		/// <summary>
		/// Rebuilds all nodes from the database objects, as LoadItems does, and selects again the
		/// node at the full path of the given one (the root when it is gone).
		/// </summary>
		public void ReloadTreeView(TreeNode selectedNode)
		{
			string selectedPath = selectedNode != null ? selectedNode.FullPath : null;
			LoadItems();
			TreeNode found = FindNodeByFullPath(selectedPath, Nodes);
			if (found != null)
				SelectedNode = found;
			ShowNodeContent(SelectedNode);
		}

		/// <summary>
		/// Loads items to TreeView control
		/// </summary>
		public void LoadItems()
		{
			try
			{
				// The sorter is set before nodes are added. Sort runs after the folders are added,
				// and the fixed nodes are added after it.
				this.TreeViewNodeSorter = new Sorter();
				this.BeginUpdate();
				this.Nodes.Clear();

				try
				{
					try
					{
						#region Add Root, Qbox and QFolders
						TreeNode tn = new TreeNode();
						tn.Text = LinkerUtil.General.ApplicationName;
						tn.Name = Database.QBoxItems.Root.Name;
						tn.Tag = Database.QBoxItems.Root;
						// Each model object keeps its tree node so other code can reach it, for
						// example for drops and selection.
						Database.QBoxItems.Root.MyTreeNode = tn;
						tn.ImageIndex = 5;
						tn.SelectedImageIndex = 5;
						Nodes.Add(tn);

						// add qboxes
						if (Database.QBoxItems.Root.ChildFolders.Count > 0)
							AddQBoxFoldersToTreeView(tn, Database.QBoxItems.Root);
						this.SelectedNode = tn;
						this.Nodes[0].Expand();
						this.Sort();
						#endregion

						#region Add XBox
						TreeNode tnXBox = new TreeNode();
						tnXBox.Text = AppResources.jw();
						tnXBox.Name = "XBox";
						tnXBox.Tag = Database.XBoxItems;
						tnXBox.ImageIndex = 1;
						tnXBox.SelectedImageIndex = 1;
						tnXBox.ToolTipText = AppResources.ot();
						Nodes.Add(tnXBox);
						Database.XBoxItems.MyTreeNode = tnXBox;
						#endregion

						#region Add Search Items

						TreeNode tnSearch = new TreeNode();
						tnSearch.Text = AppResources.ni();
						tnSearch.Name = "Search";
						tnSearch.Tag = Database.SearchItems;
						tnSearch.ImageIndex = 6;
						tnSearch.SelectedImageIndex = 6;
						tnSearch.ToolTipText = AppResources.ld();
						Nodes.Add(tnSearch);

						Database.SearchItems.MyTreeNode = tnSearch;
						Database.SearchItems.MyTreeView = this;

						#endregion

						#region Add Folderless Items

						TreeNode tnFolderless = new TreeNode();
						tnFolderless.Text = AppResources.ph();
						tnFolderless.Name = "Folderless";
						tnFolderless.Tag = Database.FolderlessItems;
						tnFolderless.ImageIndex = 5;
						tnFolderless.SelectedImageIndex = 5;
						tnFolderless.ToolTipText = AppResources.lb();
						Nodes.Add(tnFolderless);

						Database.FolderlessItems.MyTreeNode = tnFolderless;
						Database.FolderlessItems.MyTreeView = this;

						// Untagged items reuse the folderless node; there is no separate untagged
						// node.
						Database.UntaggedItems.MyTreeNode = tnFolderless;
						Database.UntaggedItems.MyTreeView = this;

						#endregion
					}
					catch (Exception e)
					{
						LogManager.GetInstance().SaveLogException(e);
					}
				}
				finally
				{
					// EndUpdate runs even if building failed, so the control is never left with
					// drawing suspended.
					this.EndUpdate();
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
		}

		/// <summary>
		/// Adds qbox folders to TreeView control
		/// </summary>
		/// <param name="tn"></param>
		/// <param name="qf"></param>
		private void AddQBoxFoldersToTreeView(TreeNode tn, QFolder qf)
		{
			try
			{
				// neat recursion function to populate sub quickboxes
				foreach (QFolder qBox in qf.ChildFolders)
				{
					TreeNode tmpTn = new TreeNode();
					tmpTn.Text = qBox.Name;
					// The node key is the folder name, which Nodes.Find relies on after a rename.
					tmpTn.Name = qBox.Name;
					tmpTn.Tag = qBox;
					qBox.MyTreeNode = tmpTn;
					tmpTn.ImageIndex = 5;
					tmpTn.SelectedImageIndex = 5;
					tn.Nodes.Add(tmpTn);
					if (qBox.ChildFolders.Count > 0)
						AddQBoxFoldersToTreeView(tmpTn, qBox);
					// Expanding is done after the children exist. It also fires AfterExpand, which
					// writes the unchanged flag back to the database.
					if (qBox.Expanded)
					{
						tmpTn.Expand();
					}
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
		}

		/// <summary>
		/// Creates a New Tag
		/// </summary>
		/// <param name="name"></param>
		public void CreateNewTag(string name)
		{
			string caption = AppResources.mr();
			string itemName = string.Empty;

			// Prompts until a name not already in the tag list is given; this check is
			// case-sensitive. Several space-separated words each become a tag through recursion
			// with a name, so no further prompt is shown.
			while (name.Length == 0)
			{
				InputBox x = new InputBox(caption, itemName);
				string[] splittedName = x.Show().Split(' ');
				if (splittedName.Length == 0)
					return;
				else if (splittedName.Length > 1)
				{
					foreach (string tmp in splittedName)
						CreateNewTag(tmp);
					return;
				}
				else if (splittedName.Length == 1)
					itemName = splittedName[0];
				bool alreadyExists = false;
				foreach (string s in SmartQDatabase.SmartQDatabase.GetInstance().Tags)
				{
					if (s == itemName)
					{
						alreadyExists = true;
						break;
					}
				}
				if (alreadyExists)
				{
					caption = AppResources.ok();
					continue;
				}
				else
				{
					break;
				}
			}
			if (name.Length != 0)
				itemName = name;

			if (itemName != string.Empty)
			{
				// The final check ignores case, so "Work" is not added when "work" exists. An
				// empty name adds nothing.
				if (!SmartQDatabase.SmartQDatabase.GetInstance().Tags.Exists(delegate(string s) { 
					return s.ToLower() == itemName.ToLower(); }))
				{
					SmartQDatabase.SmartQDatabase.GetInstance().Tags.Add(itemName);
					SmartQDatabase.SmartQDatabase.GetInstance().AddToDatabase(itemName, ShortcutType.Tag);
					int indx = SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm.lvTagList.Items.Add(itemName).Index;
					SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm.lvTagList.Items[indx].Selected = true;
				}
			}
		}

		/// <summary>
		/// Creates a new QFolder
		/// </summary>
		/// <param name="name">The name of the new QFolder</param>
		/// <param name="parentFolder">The parent QFolder. If it is null, the new folder will be placed to the
		/// selected folder.</param>
		public void CreateNewFolder(string name, QFolder parentFolder)
		{
			try
			{
				// Needs either a selected node or a name. Without parentFolder, the selected node
				// must hold a QFolder.
				if (SelectedNode != null || name.Length > 0)
				{
					string itemName = string.Empty;
					QFolder parent = null;
					if (parentFolder != null)
						parent = parentFolder;
					else
						parent = SelectedNode.Tag as QFolder;

					string caption = AppResources.kd();
					// Prompts until the name differs from every sibling's name; this check is
					// case-sensitive. A name passed in skips the prompt.
					while (name.Length == 0)
					{
						InputBox x = new InputBox(caption, itemName);
						itemName = x.Show();
						bool alreadyExists = false;
						foreach (QFolder sqf in parent.ChildFolders)
						{
							if (itemName == sqf.Name)
							{
								alreadyExists = true;
								break;
							}
						}
						if (alreadyExists)
						{
							caption = AppResources.kq();
							continue;
						}
						else
						{
							break;
						}
					}
					if (name.Length != 0)
						itemName = name;

					if (itemName != string.Empty)
					{
						TreeNode tmpTn = new TreeNode();
						tmpTn.Text = itemName;
						QFolder sqf = new QFolder(itemName, parent.FolderPath);
						sqf.Name = itemName;
						parent.ChildFolders.Add(sqf);
						tmpTn.Name = itemName;
						tmpTn.Tag = sqf;
						sqf.MyTreeNode = tmpTn;
						parent.MyTreeNode.Nodes.Add(tmpTn);
						// Without an explicit parent the new folder is selected; with one, the
						// parent is selected.
						if (parentFolder == null)
							SelectedNode = tmpTn;
						else
							SelectedNode = parent.MyTreeNode;
						SmartQDatabase.SmartQDatabase.GetInstance().AddToDatabase(sqf, ShortcutType.QFolder);
					}
				}
				else
				{
					MessageBox.Show(AppResources.mf(), LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
		}

		/// <summary>
		/// Renames the selected tag
		/// </summary>
		public void RenameSelectedTag()
		{
			ListView MyTagList = SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm.lvTagList;
			string TagName = MyTagList.SelectedItems[0].Text;
			ListView.SelectedListViewItemCollection sItems = MyTagList.SelectedItems;
			// The current text is kept in Tag before editing, so the original name is still there
			// once the label changes. Needs at least one selected tag.
			sItems[0].Tag = sItems[0].Text;
			sItems[0].BeginEdit();
		}

		/// <summary>
		/// Deletes the selected tags
		/// </summary>
		public void DeleteSelectedTags()
		{
			ListView MyTagList = SmartQDatabase.SmartQDatabase.GetInstance().InboxItems.MyGridView.MainForm.lvTagList;
			foreach (ListViewItem tmpDeleteTagItem in MyTagList.SelectedItems)
			{
				string deleteTag = tmpDeleteTagItem.Text;
				int index = tmpDeleteTagItem.Index;
				// The default button is No, so pressing Enter keeps the tag.
				DialogResult dr = MessageBox.Show(
				string.Format(AppResources.iu(), deleteTag),
				LinkerUtil.General.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if (DialogResult.Yes == dr)
				{
					// The tag is stripped from shortcuts in all folders (searched recursively),
					// the inbox, the ignore box and folderless items before the tag itself is
					// deleted.
					QFolder qf = Database.QBoxItems.Root;
					List<string> searchTags = new List<string>();
					searchTags.Add(deleteTag);
					List<Shortcut> foundItems = qf.FindAllShortcutsByTags(searchTags, true);
					foreach (Shortcut s in foundItems)
					{
						s.RemoveTag(deleteTag);
					}
					
					foundItems = Database.InboxItems.Shortcuts.FindAllByTags(searchTags);
					foreach (Shortcut s in foundItems)
					{
						s.RemoveTag(deleteTag);
					}
					foundItems = Database.XBoxItems.Shortcuts.FindAllByTags(searchTags);
					foreach (Shortcut s in foundItems)
					{
						s.RemoveTag(deleteTag);
					}
					foundItems = Database.FolderlessItems.Shortcuts.FindAllByTags(searchTags);
					foreach (Shortcut s in foundItems)
					{
						s.RemoveTag(deleteTag);
					}
					Database.Tags.Remove(deleteTag);
					Database.RemoveFromDatabase(deleteTag);
					MyTagList.Items[index].Remove();
				}
				MyTagList.Focus();
			}
		}

		/// <summary>
		/// Deletes the given QFolder, or the selected one if none is given
		/// </summary>
		/// <param name="qf"></param>
		public void DeleteFolder(QFolder qf)
		{
			try
			{
				// The root (level 0) cannot be deleted unless a folder is passed in.
				if ((SelectedNode != null && SelectedNode.Level > 0) || qf != null)
				{
					QFolder sqf = qf != null ? qf : SelectedNode.Tag as QFolder;
					DialogResult dr = MessageBox.Show(
						string.Format(AppResources.mc(), sqf.Name),
						LinkerUtil.General.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
					if (DialogResult.Yes == dr)
					{
						sqf.Remove();
						// delete from db
						SmartQDatabase.SmartQDatabase.GetInstance().RemoveFromDatabase(sqf);

						// action for undo / redo
						if (SmartQDatabase.SmartQDatabase.CurrentDeleteActionNumberQbox == 0)
							SmartQDatabase.SmartQDatabase.CurrentDeleteActionNumberQbox = 9;
						else
							SmartQDatabase.SmartQDatabase.CurrentDeleteActionNumberQbox--;
					}
				}
				else
				{
					MessageBox.Show(AppResources.mf(), LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception e)
			{
				LogManager.GetInstance().SaveLogException(e);
			}
		}

		/// <summary>
		/// Sets or unsets high priority for the selected qfolder
		/// </summary>
		public void SetHighPriority()
		{
			if (this.SelectedNode.Tag != null && this.SelectedNode.Tag is QFolder)
			{
				QFolder qbox = this.SelectedNode.Tag as QFolder;
				qbox.IsHighPriority = !qbox.IsHighPriority;
			}
		}

		#endregion

		private delegate void VoidDelegate();
	}
}
