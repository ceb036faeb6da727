/*
 * Runs the Linker tray application end to end from tests. TrayBarFixture seeds an old XML
 * database, starts FrmTrayBar on its own STA thread and waits until the monitor is running. Each
 * test then sends its UI work to that thread with Ui and polls results with WaitFor. All tests
 * share that one window, the SmartQDatabase singleton and one watched temp folder, so the assembly
 * attribute turns off parallel runs. The folder tests call WatchTestFolder to store the temp
 * folder as a source folder and restart the monitor. Modal dialogs are answered by AnswerWindows,
 * and private fields and handlers are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Linker.Classes;
using Linker.CustomControls;
using Linker.Forms;
using Linker.SmartQDatabase;
using Shortcut = Linker.SmartQDatabase.Shortcut;
using LinkerUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Linker.Tests
{
    /// <summary>
    /// Starts the program's tray bar once, on a UI thread of its own, as SingleInstanceStarter does.
    /// </summary>
    public sealed class TrayBarFixture : IDisposable
    {
        /// <summary>
        /// Assigned on the UI thread, and read by the constructor's wait loop and by every Ui call.
        /// </summary>
        public FrmTrayBar Tray;
        /// <summary>
        /// A fresh folder per fixture, watched by the folder tests and deleted in Dispose.
        /// </summary>
        public string Watched = Path.Combine(Path.GetTempPath(), "linker-watched-" + Guid.NewGuid().ToString("N"));
        private readonly Thread ui;

        /// <summary>
        /// Only the path is used: it goes into the seeded XML, and
        /// OldXmlDatabaseIsImportedAtFirstStart looks for it in the Inbox. No file is created
        /// there.
        /// </summary>
        public string ImportedFile = Path.Combine(Path.GetTempPath(), "imported.txt");

        public TrayBarFixture()
        {
            Directory.CreateDirectory(Watched);
            // A first start with the old XML database and no SQLite file imports it.
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), General.ApplicationName);
            Directory.CreateDirectory(dataFolder);
            // config.sql is the file DatabasePath ends in (see
            // StartRunsTrialLicenceDatabaseAndMonitor), so deleting it discards a database left by
            // an earlier run.
            File.Delete(Path.Combine(dataFolder, "config.sql"));
            // Seeds one SmartQDb entry (id db1, name Linker) and one Inbox shortcut;
            // OldXmlDatabaseIsImportedAtFirstStart checks that both reached SQLite.
            File.WriteAllText(Path.Combine(dataFolder, "SmartQDatabase.xml"), "<SmartQDatabase><SmartQDb SQDbID='db1' Name='Linker' Version='1' /><Inbox><ShortcutList><Shortcut Name='imported.txt' FileName='"
                + ImportedFile + "' IsHighPriority='false' IsNetworkTarget='false' /></ShortcutList></Inbox></SmartQDatabase>");
            // The form is created inside the thread because a WinForms control belongs to the
            // thread that creates it and must be used from that thread's message loop; Ui and
            // WaitFor rely on this.
            ui = new Thread(() =>
            {
                // As SingleInstanceStarter.Main: an error on the UI thread does not end the window.
                Application.ThreadException += (s, e) => Console.WriteLine("UI: " + e.Exception.Message);
                Tray = new FrmTrayBar();
                Application.Run(Tray);
            });
            // WinForms needs a single-threaded apartment. As a background thread it does not keep
            // the test process alive if Close never ends the loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Load runs the start; the monitor is its last step.
            for (int i = 0; i < 600 && (Tray == null || !Tray.IsHandleCreated || Tray.Monitor == null); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Control.Invoke runs the action on the UI thread and blocks until it finishes; an
        /// exception thrown there is rethrown on the calling thread.
        /// </summary>
        public void Ui(Action action)
        {
            Tray.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            // Invoke returns object, so the delegate's result is cast back to T.
            return (T)Tray.Invoke(func);
        }

        /// <summary>
        /// Checks the condition on the UI thread, so it can read the shared database there, up to
        /// 200 times with 100 ms pauses (about 20 s plus the checks). It returns true at the first
        /// success and false on timeout, which the tests then assert.
        /// </summary>
        public bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200; i++)
            {
                if (Ui(condition))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            // The temp folder is removed from the stored settings before it is deleted below, so
            // the stored settings do not keep a path that no longer exists.
            SourceFoldersSettings settings = new SourceFoldersSettings(Tray.DatabasePath, string.Empty);
            settings.RemoveSourceFolder(Tray.DatabasePath, new SourceFoldersSettings.SourceFolderItem(Watched));
            // Closing the form ends Application.Run on the UI thread. Join waits up to 30 s for
            // that thread before the folder is deleted.
            Ui(() => Tray.Close());
            ui.Join(TimeSpan.FromSeconds(30));
            Directory.Delete(Watched, true);
        }
    }

    /// <summary>
    /// As a class fixture, one TrayBarFixture serves every test here, so settings, Inbox entries
    /// and monitor state carry over from one test to the next.
    /// </summary>
    public class LinkerJobsTests : IClassFixture<TrayBarFixture>
    {
        private readonly TrayBarFixture app;

        public LinkerJobsTests(TrayBarFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The singleton the application uses, read both from the test thread and, through WaitFor,
        /// from the UI thread.
        /// </summary>
        private static SmartQDatabase.SmartQDatabase Db
        {
            get { return SmartQDatabase.SmartQDatabase.GetInstance(); }
        }

        private void WatchTestFolder()
        {
            app.Ui(() =>
            {
                // A one-item list holding the temp folder is saved into the application's database
                // file.
                SourceFoldersSettings.SourceFolderItemList list = new SourceFoldersSettings.SourceFolderItemList();
                list.Add(new SourceFoldersSettings.SourceFolderItem(app.Watched));
                SourceFoldersSettings settings = new SourceFoldersSettings(app.Tray.DatabasePath, string.Empty);
                settings.SaveSourceFolders(app.Tray.DatabasePath, list);
                // The first save adds a row with an empty path, which the monitor would report in
                // the removed-paths window.
                settings.RemoveSourceFolder(app.Tray.DatabasePath, new SourceFoldersSettings.SourceFolderItem(string.Empty));
                // Stop then Start, so the monitor starts again from the settings just saved.
                app.Tray.StopMonitor();
                app.Tray.StartMonitor();
            });
        }

        private QBoxTreeView Tree()
        {
            // Opens the main form on the UI thread and returns the tree that the QBox items are
            // shown in; the cast expects a QBoxTreeView.
            return app.Ui(() =>
            {
                app.Tray.OpenMainForm();
                return (QBoxTreeView)Db.QBoxItems.MyTreeView;
            });
        }

        /// <summary>
        /// A UI-thread timer that hands each open window to answer (during a modal one too) until it returns true.
        /// </summary>
        private static void AnswerWindows(Func<Form, bool> answer)
        {
            // The timer ticks on the UI thread. Callers start it in the same Ui call that then
            // opens the dialog, so the first tick comes while the dialog is already waiting for an
            // answer.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied first because answer may close a form, which would change
                // the collection while it is being enumerated.
                foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>()))
                    if (answer(f)) { timer.Stop(); return; }
            };
            timer.Start();
        }

        private static bool ClickButton(Form form, string text)
        {
            // Only direct child controls of a modal form are searched, so other open windows, and
            // buttons nested in panels, are passed over. A false result keeps the timer ticking.
            foreach (Control c in form.Controls)
                if (form.Modal && c is Button && c.Text == text)
                {
                    ((Button)c).PerformClick();
                    return true;
                }
            return false;
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for an unknown name, so a wrong name fails here with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void StartRunsTrialLicenceDatabaseAndMonitor()
        {
            // After the fixture's start, the licence is expected to be valid, the SQLite file
            // config.sql to exist, and the monitor to be running.
            Assert.True(General.IsLicenseValid);
            Assert.True(File.Exists(app.Tray.DatabasePath));
            Assert.EndsWith("config.sql", app.Tray.DatabasePath);
            Assert.NotNull(app.Tray.Monitor);
        }

        [Fact]
        public void FileCreatedInWatchedFolderReachesInbox()
        {
            WatchTestFolder();
            string file = Path.Combine(app.Watched, "created.txt");
            File.WriteAllText(file, "x");

            // Matches on the exact full path, so the monitor must store the absolute file name.
            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == file)));
        }

        [Fact]
        public void DeletedFileDropsOnlyItsOwnInboxEntry()
        {
            WatchTestFolder();
            string file = Path.Combine(app.Watched, "report.txt");
            // The second name starts with the first one, so a delete that matched entries by
            // prefix would also remove the .bak entry.
            string longer = file + ".bak";
            File.WriteAllText(file, "x");
            File.WriteAllText(longer, "x");
            // Waits on the .bak file, the later of the two writes.
            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == longer)));

            File.Delete(file);

            Assert.True(app.WaitFor(() => !Db.InboxItems.Shortcuts.Exists(s => s.FileName == file)));
            // Checked straight after the wait: the .bak entry must still be there once
            // report.txt's entry has gone.
            Assert.True(Db.InboxItems.Shortcuts.Exists(s => s.FileName == longer));
        }

        [Fact]
        public void RenamedFolderLeavesTheSiblingThatStartsLikeIt()
        {
            WatchTestFolder();
            string notes = Path.Combine(app.Watched, "notes");
            // notes2 starts with "notes", so a rename of notes that matched paths by prefix would
            // also rewrite notes2 and its file.
            string sibling = Path.Combine(app.Watched, "notes2");
            Directory.CreateDirectory(notes);
            Directory.CreateDirectory(sibling);
            // notes2 must be in the monitor's folder list before the file is written into it.
            Assert.True(app.WaitFor(() => app.Tray.Monitor.ListSourceFolders.SearchSingleByPath(sibling) != null));
            string file = Path.Combine(sibling, "kept.txt");
            File.WriteAllText(file, "x");
            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == file)));

            string papers = Path.Combine(app.Watched, "papers");
            Directory.Move(notes, papers);

            // The renamed path must show up in the folder list, while notes2 and its Inbox entry
            // stay as they were.
            Assert.True(app.WaitFor(() => app.Tray.Monitor.ListSourceFolders.SearchSingleByPath(papers) != null));
            Assert.NotNull(app.Tray.Monitor.ListSourceFolders.SearchSingleByPath(sibling));
            Assert.True(Db.InboxItems.Shortcuts.Exists(s => s.FileName == file));
        }

        [Fact]
        public void FolderMovedIntoWatchedFolderIsWatchedWithItsSubfolders()
        {
            WatchTestFolder();
            // The folder is made outside the watched tree, with a subfolder and a file, and then
            // moved in as a whole.
            string outside = Path.Combine(Path.GetTempPath(), "linker-new-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(outside, "sub"));
            File.WriteAllText(Path.Combine(outside, "known.txt"), "x");
            string moved = Path.Combine(app.Watched, Path.GetFileName(outside));
            // A file of the new folder that is already in the Inbox cannot be added again.
            app.Ui(() => Db.InboxItems.Shortcuts.Add(new Shortcut(Path.Combine(moved, "known.txt"), ShortcutType.Inbox), false, ShortcutType.Inbox, false, UpdateActions.None));

            Directory.Move(outside, moved);
            // The subfolder appearing in the folder list shows that the moved folder's children
            // are watched too.
            Assert.True(app.WaitFor(() => app.Tray.Monitor.ListSourceFolders.SearchSingleByPath(Path.Combine(moved, "sub")) != null));
            Thread.Sleep(1500);
            string later = Path.Combine(moved, "later.txt");
            string deep = Path.Combine(moved, "sub", "deep.txt");
            File.WriteAllText(later, "x");
            File.WriteAllText(deep, "x");

            // later.txt lies directly in the moved folder and deep.txt in its subfolder; both must
            // reach the Inbox.
            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == later)));
            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == deep)));
        }

        [Fact]
        public void FileAddedWhileClosedReachesInboxThroughOfflineComparison()
        {
            WatchTestFolder();
            // Stopping stores each watched folder's history; the file comes after it.
            app.Ui(() => app.Tray.StopMonitor());
            string file = Path.Combine(app.Watched, "offline.txt");
            File.WriteAllText(file, "x");

            // A Compare pass over the watched folders, run on the UI thread while the monitor
            // stays stopped, is expected to add the file written after the history was stored. The
            // monitor is left stopped; WatchTestFolder's Stop and Start bring it back.
            app.Ui(() => new FolderStatusProcessor(app.Tray, FolderStatusAction.Compare).ProcessStatusOfWatchedFolders(false, null));

            Assert.True(app.WaitFor(() => Db.InboxItems.Shortcuts.Exists(s => s.FileName == file)));
        }

        [Fact]
        public void QBoxFolderIsCreatedRenamedAndDeletedThroughTheTree()
        {
            QBoxTreeView tree = Tree();
            QFolder root = Db.QBoxItems.Root;
            // The fixed top-level nodes keep their order, the QBox root first.
            Assert.Same(root.MyTreeNode, app.Ui(() => tree.Nodes[0]));

            // The new folder is then looked up by name in the model, and its tree node among the
            // root node's direct children.
            app.Ui(() => tree.CreateNewFolder("Projects", root));
            QFolder folder = root.ChildFolders.Find(f => f.Name == "Projects");
            Assert.NotNull(folder);
            Assert.Contains(folder.MyTreeNode, app.Ui(() => new List<TreeNode>(EnumerateNodes(root.MyTreeNode))));

            // A private handler is fetched by name so the in-place edit can be finished by calling
            // it directly with the new label, after BeginRenameFolder on the selected node.
            MethodInfo afterLabelEdit = typeof(QBoxTreeView).GetMethod("QBoxTreeView_AfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance);
            app.Ui(() =>
            {
                tree.SelectedNode = folder.MyTreeNode;
                tree.BeginRenameFolder();
                afterLabelEdit.Invoke(tree, new object[] { tree, new NodeLabelEditEventArgs(folder.MyTreeNode, "Archive") });
            });
            Assert.Equal("Archive", folder.Name);
            // TreeNodeCollection.Find matches the node's Name key, not its Text, and with false it
            // searches only the root's direct children, so the rename must also update the key.
            Assert.Contains("Archive", app.Ui(() => root.MyTreeNode.Nodes.Find("Archive", false).Length > 0 ? "Archive" : string.Empty));

            // DeleteFolder asks first; the timer answers Yes.
            app.Ui(() =>
            {
                AnswerWindows(f => ClickButton(f, "Yes"));
                tree.DeleteFolder(folder);
            });
            // Holds only if the timer's Yes reached the confirmation before DeleteFolder returned.
            Assert.DoesNotContain(folder, root.ChildFolders);
        }

        [Fact]
        public void QBoxSubfolderRenameKeepsTheSameNamedParentInItsPath()
        {
            QBoxTreeView tree = Tree();
            // Parent and child share the name "Same", so the child's path holds that name twice.
            app.Ui(() => tree.CreateNewFolder("Same", Db.QBoxItems.Root));
            QFolder parent = Db.QBoxItems.Root.ChildFolders.Find(f => f.Name == "Same");
            app.Ui(() => tree.CreateNewFolder("Same", parent));
            QFolder child = parent.ChildFolders.Find(f => f.Name == "Same");

            MethodInfo afterLabelEdit = typeof(QBoxTreeView).GetMethod("QBoxTreeView_AfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance);
            app.Ui(() =>
            {
                tree.SelectedNode = child.MyTreeNode;
                tree.BeginRenameFolder();
                afterLabelEdit.Invoke(tree, new object[] { tree, new NodeLabelEditEventArgs(child.MyTreeNode, "Other") });
            });

            // Only the last segment may change; a rename that replaced the first "Same" in the
            // path would also alter the parent's part.
            Assert.Equal(parent.FolderPath + "/Other", child.FolderPath);
        }

        [Fact]
        public void TagCreatedInTreeFindsTaggedShortcuts()
        {
            QBoxTreeView tree = Tree();
            // The path is only a name under the watched folder; no file is written for it.
            Shortcut tagged = new Shortcut(Path.Combine(app.Watched, "tagged.txt"), ShortcutType.Inbox);
            tagged.Tags = "work";

            app.Ui(() => tree.CreateNewTag("work"));
            app.Ui(() => Db.InboxItems.Shortcuts.Add(tagged, false, ShortcutType.Inbox, false, UpdateActions.None));

            Assert.Contains("work", Db.Tags);
            // FindAllByTags with the one tag must return this very shortcut instance.
            Assert.Contains(tagged, Db.InboxItems.Shortcuts.FindAllByTags(new List<string> { "work" }));
        }

        [Fact]
        public void TagRenamedOrDeletedLeavesLongerTagsAlone()
        {
            QBoxTreeView tree = Tree();
            Shortcut tagged = new Shortcut(Path.Combine(app.Watched, "net.txt"), ShortcutType.Inbox);
            // Tags are separated by spaces, and "networking" contains both "net" and "work", so
            // renaming "work" and deleting "net" must leave that longer tag as it is.
            tagged.Tags = "networking work net";
            app.Ui(() => { tree.CreateNewTag("work"); tree.CreateNewTag("net"); });
            app.Ui(() => Db.InboxItems.Shortcuts.Add(tagged, false, ShortcutType.Inbox, false, UpdateActions.None));
            FrmMain main = Db.InboxItems.MyGridView.MainForm;
            // The tag list is a private ListView of the main form reached through the grid view;
            // its private AfterLabelEdit handler is called with the item's index and the new text.
            ListView tags = Field<ListView>(main, "lvTagList");
            MethodInfo afterLabelEdit = typeof(FrmMain).GetMethod("lvTagList_AfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance);

            app.Ui(() =>
            {
                int work = tags.Items.Cast<ListViewItem>().First(i => i.Text == "work").Index;
                afterLabelEdit.Invoke(main, new object[] { tags, new LabelEditEventArgs(work, "job") });
            });
            Assert.Equal("networking job net", tagged.Tags);

            // DeleteSelectedTags asks first; the timer answers Yes.
            app.Ui(() =>
            {
                // The selection is cleared so that only "net" is selected when DeleteSelectedTags
                // runs.
                tags.SelectedItems.Clear();
                tags.Items.Cast<ListViewItem>().First(i => i.Text == "net").Selected = true;
                AnswerWindows(f => ClickButton(f, "Yes"));
                tree.DeleteSelectedTags();
            });
            // Trim allows a separator left at the end where "net" used to be.
            Assert.Equal("networking job", tagged.Tags.Trim());
        }

        [Fact]
        public void SettingsSaveStoresTheFolderCheckedInTheTree()
        {
            WatchTestFolder();
            // The folders a user's home has, as the tree lists them.
            string home = Environment.GetEnvironmentVariable("HOME");
            // The folders are created in the real home folder given by HOME, which must be set.
            foreach (string folder in new[] { "Desktop", "Music", "Pictures", "Downloads" })
                Directory.CreateDirectory(Path.Combine(home, folder));
            string downloads = Path.Combine(home, "Downloads");

            FrmSettings settings = app.Ui(() =>
            {
                // Settings are opened by clicking the tray's private menu item; Single throws
                // unless exactly one FrmSettings is open.
                Field<ToolStripMenuItem>(app.Tray, "miSettings").PerformClick();
                return Application.OpenForms.OfType<FrmSettings>().Single();
            });
            DirectoryTreeView tree = Field<DirectoryTreeView>(settings, "dirTreeFolders");
            app.Ui(() => Field<TabControl>(settings, "settingsTabs").SelectedTab = Field<TabPage>(settings, "folderTab"));
            // Looks for a top-level node whose Name is the full Downloads path.
            TreeNode node = app.Ui(() => tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Name == downloads));
            Assert.NotNull(node);

            // Save confirms with a message box; the timer answers OK.
            app.Ui(() =>
            {
                // Checking the node, starting the timer and clicking Save happen in one UI call,
                // so the timer is already running when the message box opens.
                node.Checked = true;
                AnswerWindows(f => ClickButton(f, "OK"));
                Field<Button>(settings, "btnSaveSettings").PerformClick();
            });

            // A fresh settings object reads what Save stored in the database file.
            SourceFoldersSettings stored = new SourceFoldersSettings(app.Tray.DatabasePath, string.Empty);
            Assert.NotNull(stored.LoadWatchedFolders(app.Tray.DatabasePath).SearchSingleByPath(downloads));
        }

        [Fact]
        public void WatchedFolderRemovedWhileClosedIsListedAndDropped()
        {
            // Made while no monitor runs, so no watcher thread adds the folder to the settings while
            // this thread uses them (SourceFoldersSettings shares one connection).
            app.Ui(() => app.Tray.StopMonitor());
            string gone = Path.Combine(app.Watched, "gone");
            Directory.CreateDirectory(gone);
            // WatchTestFolder starts the monitor again, so the extra folder is added to the saved
            // list and the monitor is stopped again before the folder is deleted.
            WatchTestFolder();
            SourceFoldersSettings settings = new SourceFoldersSettings(app.Tray.DatabasePath, string.Empty);
            SourceFoldersSettings.SourceFolderItemList list = settings.LoadWatchedFolders(app.Tray.DatabasePath);
            list.Add(new SourceFoldersSettings.SourceFolderItem(gone));
            settings.SaveSourceFolders(app.Tray.DatabasePath, list);
            app.Ui(() => app.Tray.StopMonitor());
            Directory.Delete(gone);

            List<string> listed = new List<string>();
            app.Ui(() =>
            {
                // Other windows are skipped until a RemovedPaths form appears; its listed paths
                // are copied and the form is closed, which also stops the timer.
                AnswerWindows(f =>
                {
                    if (!(f is RemovedPaths))
                        return false;
                    foreach (ListViewItem item in Field<ListView>(f, "pathListView").Items)
                        listed.Add(item.Text);
                    f.Close();
                    return true;
                });
                // The monitor starts only after the timer has been started in the same call, so
                // the timer can answer the window the start shows.
                app.Tray.StartMonitor();
            });

            // Only the deleted folder may be listed; the empty-path row removed in WatchTestFolder
            // must not appear.
            Assert.Equal(new[] { gone }, listed);
            // Once the window is closed, the missing folder must also be gone from the stored
            // settings.
            Assert.Null(settings.LoadWatchedFolders(app.Tray.DatabasePath).SearchSingleByPath(gone));
        }

        [Fact]
        public void OldXmlDatabaseIsImportedAtFirstStart()
        {
            // The Inbox shortcut and the SmartQDb entry both come from the XML the fixture wrote
            // before the first start.
            Assert.True(Db.InboxItems.Shortcuts.Exists(s => s.FileName == app.ImportedFile));
            using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + app.Tray.DatabasePath))
            {
                conn.Open();
                Assert.Equal("Linker", new System.Data.SQLite.SQLiteCommand("SELECT Name FROM SmartQDbTable WHERE SQDbID = 'db1'", conn).ExecuteScalar());
            }
        }

        /// <summary>
        /// Yields only direct children, so the check that uses it needs the new folder's node
        /// directly under the root's node.
        /// </summary>
        private static IEnumerable<TreeNode> EnumerateNodes(TreeNode node)
        {
            foreach (TreeNode child in node.Nodes)
                yield return child;
        }
    }
}
