/*
 * Shows a folder hierarchy as a checkable tree and keeps the SelectedSourceFolders list in step
 * with the folders the user checks. Folders load lazily: the BeforeExpand handler calls LoadNodes
 * for one level, and LoadNodes adds an empty placeholder child so a folder with subfolders still
 * shows an expander. UpdateNodeState derives each node's image, font and check mark from the
 * selected list. OnBeforeCheck may cancel a check after a warning. OnAfterCheck edits the list,
 * may cascade to every subfolder, and then refreshes each ancestor. SelectedSourceFolders must be
 * assigned before any node is loaded or checked, since both paths search it.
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
    public class DirectoryTreeView : System.Windows.Forms.TreeView
    {
        // Variables
        private LinkerUtil.SourceFoldersSettings.SourceFolderItemList selectedSourceFolders;

        /// <summary>
        /// When true, both check handlers return at once, so Checked can change without touching
        /// the selected list; nothing in this class sets it.
        /// </summary>
        internal bool isCheckSuppressed;
        /// <summary>
        /// True while a node is loading, so checks set by code (Action Unknown) during loading
        /// don't edit the list; checks made by mouse or keyboard still pass.
        /// </summary>
        internal bool isExpanding;

        // Properties
        private System.Windows.Forms.ListView myListView;
        public System.Windows.Forms.ListView MyListView
        {
            get
            {
                return myListView;
            }
            set
            {
                myListView = value;
            }
        }

        /// <summary>
        /// The list is searched by path in LoadNodes and UpdateNodeState and edited only through
        /// UpdateSelectedSourceFolders.
        /// </summary>
        public LinkerUtil.SourceFoldersSettings.SourceFolderItemList SelectedSourceFolders
        {
            get
            {
                return selectedSourceFolders;
            }
            set
            {
                selectedSourceFolders = value;
            }
        }

        // Functions
        /// <summary>
        /// Registra los manejadores de eventos del árbol
        /// </summary>
        private void InitializeEvents()
        {
            // Responde al evento de antes de expandir el Nodo asignándole sus hijos
            this.BeforeExpand += (sender, e) =>
            {
                // The previous value is restored rather than cleared, so an expansion nested
                // inside another keeps the outer one's flag.
                var wasExpanding = this.isExpanding;
                try
                {
                    // Bloquear los metodos de chequeo de los nodos hijos
                    this.isExpanding = true;

                    // Only unloaded nodes are filled; once LoadNodes sets IsLoaded, collapsing and
                    // expanding again keeps the existing children.
                    if (e.Node != null && !(e.Node as DirectoryTreeNode).IsLoaded)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        this.BeginUpdate();
                        // false loads a single level; deeper folders get placeholders and load on
                        // their own expansion.
                        this.LoadNodes(e.Node as DirectoryTreeNode, false);
                        this.EndUpdate();
                        this.Cursor = Cursors.Default;
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so the expansion itself goes on.
                    LogManager.GetInstance().SaveLogException(ex);
                }
                finally
                {
                    this.isExpanding = wasExpanding;
                }
            };

            this.BeforeCheck += OnBeforeCheck; // Responde al evento de antes de chequear un nodo
            this.AfterCheck += OnAfterCheck; // Responde al evento de después de chequear un nodo
        }

        /// <summary>
        /// DrawDefault hands drawing back to the system; this only has an effect when DrawMode is
        /// an owner-draw mode.
        /// </summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Dibuja cada nodo
            e.DrawDefault = true;
            base.OnDrawNode(e);
        }

        /// <summary>
        /// Sets Checked depth-first on every descendant already in the tree, and makes each parent
        /// bold when checking or regular when unchecking. A child that isn't a DirectoryTreeNode,
        /// such as the empty placeholder from LoadNodes, is copied into a temporary
        /// DirectoryTreeNode only to test its name and path.
        /// </summary>
        public void CheckTreeNodeRecursive(System.Windows.Forms.TreeNode parent, bool bChecked)
        {
            // Checkea el árbol completo de un nodo padre

            TreeNode childNode;

            try
            {
                foreach (TreeNode tmp in parent.Nodes)
                {
                    // Para evitar los errores de cast interno los casteo de forma segura si puedo
                    childNode = tmp;

                    DirectoryTreeNode childDT;
                    try
                    {
                        childDT = (DirectoryTreeNode)childNode;
                    }
                    catch
                    {
                        childDT = new DirectoryTreeNode();
                        childDT.ImageIndex = childNode.ImageIndex;
                        childDT.SelectedImageIndex = childNode.SelectedImageIndex;
                        childDT.Name = childNode.FullPath;
                        childDT.Text = childNode.Text;
                        childDT.Tag = childNode.Tag;
                    }

                    // A child whose copy has neither a name nor a path is skipped and left
                    // unchecked.
                    if (childDT.Name == string.Empty && childDT.FullPath == string.Empty)
                        continue;

                    // This raises BeforeCheck and AfterCheck with Action Unknown; OnAfterCheck
                    // removes both handlers before calling here, so these changes don't edit the
                    // list again.
                    childNode.Checked = bChecked;
                    if (!childNode.Checked)
                        parent.NodeFont = new Font(Font, FontStyle.Regular);
                    else
                        parent.NodeFont = new Font(Font, FontStyle.Bold);
                    if (childNode.Nodes.Count > 0)
                        this.CheckTreeNodeRecursive(childNode, bChecked);
                }
            }
            catch (Exception ex)
            {
                // One failure ends the loop, so the remaining siblings of that level stay as they
                // were.
                LogManager.GetInstance().SaveTraceLog("Error en el CheckTreeNodeRecursive del nodo " + parent.Name);
                LogManager.GetInstance().SaveLogError(ex);
            }
        }

        /// <summary>
        /// Adds an item for path when check is true and no item has that exact path, and removes
        /// the match when check is false; in every other case it does nothing, so the list never
        /// gets duplicates. A network folder is stored with its UNC form as well.
        /// </summary>
        private void UpdateSelectedSourceFolders(string path, bool check)
        {

            // Agregarlo, si se chequeo
            string unc;
            bool isUNC;
            SourceFoldersSettings.SourceFolderItem sourceFolder;
            unc = string.Empty;
            isUNC = false;

            FileManager fileManager = new FileManager();

            // Verificar si es una ruta de red
            isUNC = FileManager.IsNetworkFolder(path);

            if (isUNC)
                unc = Pathing.GetUNCPath(path);

            // Si es una ruta de red se crea con la UNC
            if (isUNC)
                sourceFolder = new SourceFoldersSettings.SourceFolderItem(path, unc);
            else
                sourceFolder = new SourceFoldersSettings.SourceFolderItem(path);
            // The match is ordinal and case-sensitive: "C:\Data" and "c:\data" count as different
            // items.
            SourceFoldersSettings.SourceFolderItem found = SelectedSourceFolders.Find(delegate (SourceFoldersSettings.SourceFolderItem i) { return i.Path == path; });
            if (found == null)
            {
                if (check)
                    SelectedSourceFolders.Add(sourceFolder);
            }
            else
            {
                if (!check)
                    SelectedSourceFolders.Remove(found);
            }


        }

        /// <summary>
        /// Agrega nodos hijos los hijos del padre indicado.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="loadChilds">Si hay que cargar los hijos automaticamente</param>
        public void LoadNodes(DirectoryTreeNode parentNode, bool loadChilds)
        {
            // Clears old children, including any placeholder, before the real subfolders are
            // added.
            parentNode.Nodes.Clear();

            // Cargo la información de los directorios de cada uno
            var subDirectories = new string[0];

            try
            {
                // Name holds the full directory path, set when the node is created, so it is used
                // for file system calls and Text only for display.
                subDirectories = Directory.GetDirectories(parentNode.Name);

                UpdateNodeState(parentNode);
            }
            catch (Exception)
            {
                // An unreadable folder (for example one with access denied) is removed from the
                // tree, the loop runs over an empty array, and the node is still marked loaded.
                parentNode.Remove();
                LogManager.GetInstance().SaveLogError(new Exception("Ocurrió un error al cargar el directorio " + parentNode.Name));
            }

            DirectoryTreeNode directoryNode;
            string[] subDirectories2;
            foreach (var directoryPath in subDirectories)
            {
                // Keeps the UI responding during long listings; other queued events can run here
                // before the loop continues.
                Application.DoEvents();

                // Creo un directory node a partir del directorio
                var directoryInfo = new DirectoryInfo(directoryPath);

                // Excluir los directorios que comienzan con "." o "$" y los directorios de sistema u ocultos
                if (directoryInfo.Name.StartsWith(".") || directoryInfo.Name.StartsWith("$") || (directoryInfo.Attributes & FileAttributes.System) != 0 || (directoryInfo.Attributes & FileAttributes.Hidden) != 0)
                    continue;


                // Guardo el directory Node en el parent node
                directoryNode = new DirectoryTreeNode();
                directoryNode.Name = directoryInfo.FullName;
                directoryNode.Text = directoryInfo.Name;
                directoryNode.Tag = directoryInfo;
                // A folder already in the selected list starts checked; when this runs from
                // BeforeExpand, isExpanding makes the check handlers ignore it.
                if (SelectedSourceFolders.SearchSingleByPath(directoryInfo.FullName) != null)
                {
                    directoryNode.Checked = true;
                }
                parentNode.Nodes.Add(directoryNode);

                // Cargar los hijos del nodo actual
                if (loadChilds)
                {
                    // A full load recurses into every subfolder, so no placeholders are added.
                    this.LoadNodes(directoryNode, true);
                }
                else
                {
                    try
                    {
                        // Probes one level deeper only to decide whether this node needs an
                        // expander; folders without subfolders keep the default image.
                        subDirectories2 = Directory.GetDirectories(directoryNode.Name);
                        if (subDirectories2.Length > 0)
                        {
                            // Agregar un nodo vacío para que quede el signo de mas
                            directoryNode.Nodes.Add(string.Empty);

                            UpdateNodeState(directoryNode);
                        }
                    }
                    catch (Exception)
                    {
                        // A subfolder that can't be listed is dropped from the tree instead of
                        // showing an expander that would fail.
                        directoryNode.Remove();
                        LogManager.GetInstance().SaveLogError(new Exception("Ocurrió un error al cargar el directorio " + directoryNode.Name));
                    }


                }

            }

            // Guardo la marca de que ha sido cargado
            parentNode.IsLoaded = true;
        }

        /// <summary>
        /// Picks image 1 when the folder has entries and at least one selected item lies beneath
        /// it, with the check showing whether the folder itself is selected. It picks image 3 when
        /// the folder is selected with nothing selected beneath it, and image 0 otherwise. Example:
        /// C:\Data unselected with C:\Data\A selected gives image 1, unchecked, bold; C:\Data
        /// selected alone gives image 3, checked, regular.
        /// </summary>
        public void UpdateNodeState(DirectoryTreeNode parentNode)
        {
            var isChecked = parentNode.Checked;

            var path = parentNode.Name;
            var parentDirectory = new DirectoryInfo(path);
            LinkerUtil.SourceFoldersSettings.SourceFolderItem sourceFolder;

            sourceFolder = SelectedSourceFolders.SearchSingleByPath(parentDirectory.FullName);

            string commonPath = parentDirectory.FullName;
            // The trailing separator stops "C:\Data" from matching a selected "C:\Database".
            if (!commonPath.EndsWith(@"\"))
                commonPath += @"\";

            SourceFoldersSettings.SourceFolderItemList SourceFolders = SelectedSourceFolders.SearchAllByPathStartingWith(commonPath);

            int dirItems = 0;
            dirItems = FileTools.GetFileSystemEntriesCountRecursive(parentDirectory.FullName, 2);

            parentNode.ImageIndex = 0;
            parentNode.SelectedImageIndex = 0;

            // Image 1 also needs dirItems above zero, so a folder that counts no entries falls to
            // the next test or keeps image 0.
            if (dirItems > 0 && SourceFolders.Count > 0)
            {
                parentNode.ImageIndex = 1;
                parentNode.SelectedImageIndex = 1;
                if (sourceFolder == null)
                {
                    parentNode.Checked = false;
                }
                else
                {
                    parentNode.Checked = true;
                }
            }
            else if (sourceFolder != null && dirItems >= 0 && SourceFolders.Count == 0)
            {
                parentNode.ImageIndex = 3;
                parentNode.SelectedImageIndex = 3;
                parentNode.Checked = true;
            }

            // Only images 1 and 2 are bold; this method never sets 2, so here bold marks folders
            // with selections beneath them.
            if (parentNode.ImageIndex > 0 && parentNode.ImageIndex < 3)
                parentNode.NodeFont = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            else
                parentNode.NodeFont = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Regular);

            parentNode.Text = parentNode.Text;

            // A node checked on entry stays checked even if the rules above cleared it; an
            // unchecked node can still become checked.
            if (isChecked)
                parentNode.Checked = isChecked;
        }

        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Expandiendo el Nodo
            try
            {
                // Bloquear los metodos de chequeo de los nodos hijos
                this.isExpanding = true;

                if (e.Node != null && !(e.Node as DirectoryTreeNode).IsLoaded)
                {
                    this.Cursor = Cursors.WaitCursor;
                    this.BeginUpdate();
                    this.LoadNodes(e.Node as DirectoryTreeNode, false);
                    this.EndUpdate();
                    this.Cursor = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                this.isExpanding = false;
            }
        }

        /// <summary>
        /// Acts only when an unchecked node is about to be checked, is not a network folder, and
        /// the settings form's select-all box is ticked; then a count above 30 asks the user to
        /// confirm.
        /// </summary>
        private void OnBeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // Antes de Checkear! Verificar si hay muchos subdirectorios.

            if (this.isCheckSuppressed || (this.isExpanding && e.Action == TreeViewAction.Unknown))
                return;
            var isNetworkFolder = false;
            Forms.FrmSettings main = null;
            try
            {
                if (e.Node.Checked)
                    return;

                if (Directory.Exists(e.Node.FullPath))
                    isNetworkFolder = FileManager.IsNetworkFolder(e.Node.FullPath);
                else
                    isNetworkFolder = FileManager.IsNetworkFolder(e.Node.Name);


                // The settings form is looked for exactly four Parent levels up; if it is not
                // there, main stays null and the check goes ahead without a warning.
                if (this.Parent.Parent.Parent.Parent != null && this.Parent.Parent.Parent.Parent is Forms.FrmSettings)
                    main = this.Parent.Parent.Parent.Parent as Forms.FrmSettings;

                if (!isNetworkFolder && main != null && main.selectAllCheckBox.Checked)
                {
                    Cursor = Cursors.WaitCursor;
                    int subDirCount = FileTools.GetFileSystemEntriesCountRecursive(e.Node.Name, 101);

                    if (subDirCount > 30)
                    {
                        // No is the default button, so pressing Enter cancels the check.
                        if (MessageBox.Show(AppResources.TooManySubdirectoriesWarning, LinkerUtil.General.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                            e.Cancel = true;
                    }

                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(AppResources.NoAccessPermissionMessage, LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // An access error while counting also cancels the check.
                e.Cancel = true;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Records the change in the selected list, cascades it to subfolders when select-all
        /// applies, and refreshes the node and each ancestor up to the root.
        /// </summary>
        private void OnAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Despues de checkear! Aca voy a agregar o quitar los SourceFolders de la configuración
            if (this.isCheckSuppressed || (this.isExpanding && e.Action == TreeViewAction.Unknown))
                return;
            var isNetworkFolder = true;
            Forms.FrmSettings sqbox = null;
            // Redrawing is held until the finally block, where EndUpdate runs even after an error.
            BeginUpdate();

            try
            {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                // Both handlers are detached so that Checked changes made by
                // CheckTreeNodeRecursive and UpdateNodeState don't run these handlers again; the
                // finally block attaches them again.
                this.AfterCheck -= OnAfterCheck;
                this.BeforeCheck -= OnBeforeCheck;
                this.UpdateSelectedSourceFolders(e.Node.Name, e.Node.Checked);

                if (Directory.Exists(e.Node.FullPath))
                    isNetworkFolder = FileManager.IsNetworkFolder(e.Node.FullPath);
                else
                    isNetworkFolder = FileManager.IsNetworkFolder(e.Node.Name);

                if (this.Parent.Parent.Parent.Parent != null && this.Parent.Parent.Parent.Parent is Forms.FrmSettings)
                    sqbox = this.Parent.Parent.Parent.Parent as Forms.FrmSettings;

                // Si no es carpeta de red, entonces checkeo todos los hijos ....
                if (!isNetworkFolder && sqbox != null && sqbox.selectAllCheckBox.Checked)
                {
                    // Every subfolder at any depth goes into the list, including folders not yet
                    // loaded and hidden or system folders that LoadNodes doesn't show.
                    string[] subdirs = Directory.GetDirectories(e.Node.Name, "*", SearchOption.AllDirectories);

                    foreach (var s in subdirs)
                        this.UpdateSelectedSourceFolders(s, e.Node.Checked);

                    try
                    {
                        // Only nodes already in the tree can get a visible check; deeper folders
                        // show their state when LoadNodes reads the list.
                        this.CheckTreeNodeRecursive(e.Node as DirectoryTreeNode, e.Node.Checked);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetInstance().SaveTraceLog("Error en el afterCheckRecursive del nodo " + e.Node.Name);
                        LogManager.GetInstance().SaveLogError(ex);
                    }

                }

                DirectoryTreeNode parent = e.Node as DirectoryTreeNode;

                // Ancestors are refreshed because their images and fonts depend on what is
                // selected beneath them.
                while (parent != null)
                {
                    this.UpdateNodeState(parent);
                    parent = parent.Parent as DirectoryTreeNode;
                }
            }
            catch (System.UnauthorizedAccessException uae)
            {
                // The access error is shown and logged; list changes made before it are kept.
                MessageBox.Show(uae.Message, LinkerUtil.General.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LogManager.GetInstance().SaveLogException(uae);
            }
            catch (Exception ex)
            {
                LogManager.GetInstance().SaveLogException(ex);
            }
            finally
            {
                // Attaching here restores the handlers after an error too, so later user checks
                // are still tracked.
                this.AfterCheck += OnAfterCheck;
                this.BeforeCheck += OnBeforeCheck;
                this.EndUpdate();
                this.Cursor = Cursors.Default;
            }


        }


        /// <summary>
        /// Only the event wiring is done here; SelectedSourceFolders and MyListView are set by the
        /// caller afterwards.
        /// </summary>
        public DirectoryTreeView()
        {
            InitializeEvents();
        }

    }
}
