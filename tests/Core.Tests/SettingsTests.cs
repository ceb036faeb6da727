/*
 * Tests the settings storage. UserAppSettings is saved and read back through the application data
 * folder named after General.ApplicationName. The tests also cover a Save that fails on a damaged
 * LinkerData.db, a Read from an UserAppSettings table that has no row, FileManager.IsDirectory,
 * and SourceFoldersSettings saving, loading, updating and removing watched folders. The three
 * UserAppSettings tests share LinkerData.db and UserAppSettings.xml in that folder, while each
 * source folder test works on its own temporary .sql file named by a new Guid.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using LinkerUserSettings;
using LinkerUtil;
using Xunit;

namespace Core.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void UserAppSettingsSaveThenReadGetsTheValuesBack()
        {
            // Save and Read use <ApplicationData>\Linker, which the main program creates.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), General.ApplicationName));
            UserAppSettings settings = UserAppSettings.GetInstance();
            // A fresh Guid makes the value unique, so a passing read cannot come from a value that
            // an earlier run saved.
            string backupPath = "backup-" + Guid.NewGuid();
            settings.BackupPath = backupPath;
            // The ';', '*' and '~' characters check that the text comes back exactly as it was
            // set.
            settings.ExcludedFiles = "*.tmp;~*";

            Assert.True(settings.Save());
            UserAppSettings read = UserAppSettings.Read();

            Assert.Equal(backupPath, read.BackupPath);
            Assert.Equal("*.tmp;~*", read.ExcludedFiles);
        }

        [Fact]
        public void UserAppSettingsSaveThatCannotWriteFailsAndKeepsTheXmlSettings()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), General.ApplicationName);
            Directory.CreateDirectory(folder);
            string db = Path.Combine(folder, "LinkerData.db"), xml = Path.Combine(folder, "UserAppSettings.xml");
            // The known BackupPath in this XML lets the test tell whether Read fell back on the
            // XML file.
            File.WriteAllText(xml, "<UserAppSettings><BackupPath>from-xml</BackupPath></UserAppSettings>");
            // A damaged database file: SQLite opens it, and every statement then fails.
            File.WriteAllText(db, new string('x', 4096));
            try
            {
                // Save must report the failure by returning false rather than by throwing.
                Assert.False(UserAppSettings.GetInstance().Save());
                // The assert expects Read to take the XML value when the database cannot be used.
                Assert.Equal("from-xml", UserAppSettings.Read().BackupPath);
            }
            finally
            {
                File.Delete(db);
                File.Delete(xml);
                // File.Delete does nothing for a missing file, so removing a .backup copy that was
                // never made is harmless.
                File.Delete(xml + ".backup");
            }
        }

        [Fact]
        public void UserAppSettingsTableWithoutARowReadsAnEmptyObjectAndSaves()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), General.ApplicationName);
            Directory.CreateDirectory(folder);
            string db = Path.Combine(folder, "LinkerData.db");
            // Deleting the database first means the table below is created in a new file, not one
            // left over from another test.
            File.Delete(db);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                // The table has its blob column but no row.
                new SQLiteCommand("CREATE TABLE UserAppSettings (UserAppSettings_Blob BLOB)", conn).ExecuteNonQuery();
            }

            // With no row to read, Read must still return an object, not null.
            Assert.NotNull(UserAppSettings.Read());
            UserAppSettings.GetInstance().BackupPath = "saved-after-empty";
            // Save must then succeed on the same table, and Read must return the saved value.
            Assert.True(UserAppSettings.GetInstance().Save());
            Assert.Equal("saved-after-empty", UserAppSettings.Read().BackupPath);
        }

        [Fact]
        public void IsDirectoryIsFalseForAMissingPath()
        {
            // The temp folder exists, while a path ending in a new Guid does not, so the second
            // call covers the missing-path case.
            Assert.True(FileManager.IsDirectory(Path.GetTempPath()));
            Assert.False(FileManager.IsDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
        }

        [Fact]
        public void SourceFoldersSaveThenLoadGetsTheWatchedFolders()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
            SourceFoldersSettings store = new SourceFoldersSettings(db, null);
            SourceFoldersSettings.SourceFolderItemList list = new SourceFoldersSettings.SourceFolderItemList();
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/watched one"));
            // The space and the apostrophe check that paths survive storage; an unescaped quote
            // spliced into SQL text would end the string literal.
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/o'brien"));

            store.SaveSourceFolders(db, list);
            // Contains is used, so the order of the loaded items does not matter.
            string[] loaded = store.LoadWatchedFolders(db).Select(i => i.Path).ToArray();

            Assert.Contains("/tmp/watched one", loaded);
            Assert.Contains("/tmp/o'brien", loaded);
            File.Delete(db);
        }

        [Fact]
        public void SourceFoldersKeepTheCheckedStateWhenLoadedAgain()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
            SourceFoldersSettings store = new SourceFoldersSettings(db, null);
            SourceFoldersSettings.SourceFolderItemList list = new SourceFoldersSettings.SourceFolderItemList();
            // Two different CheckedState values mean that a load that drops or swaps the state
            // fails the asserts.
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/all") { CheckedState = SourceFoldersSettings.CheckedState.RootAndAllChildren });
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/root") { CheckedState = SourceFoldersSettings.CheckedState.RootOnly });

            store.SaveSourceFolders(db, list);
            SourceFoldersSettings.SourceFolderItemList loaded = store.LoadWatchedFolders(db);

            Assert.Equal(SourceFoldersSettings.CheckedState.RootAndAllChildren, loaded.SearchSingleByPath("/tmp/all").CheckedState);
            Assert.Equal(SourceFoldersSettings.CheckedState.RootOnly, loaded.SearchSingleByPath("/tmp/root").CheckedState);
            File.Delete(db);
        }

        [Fact]
        public void NetworkSourceFolderIsUpdatedAndRemoved()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
            SourceFoldersSettings store = new SourceFoldersSettings(db, null);
            // Both items carry the same share path but different local paths, so the lookup below
            // tells the old item from the new one.
            SourceFoldersSettings.SourceFolderItem share = new SourceFoldersSettings.SourceFolderItem("/mnt/z/docs", @"\\server\share\docs");
            SourceFoldersSettings.SourceFolderItem moved = new SourceFoldersSettings.SourceFolderItem("/mnt/y/docs", @"\\server\share\docs");
            SourceFoldersSettings.SourceFolderItemList list = new SourceFoldersSettings.SourceFolderItemList();
            list.Add(share);
            store.SaveSourceFolders(db, list);

            // After the update, the item must be found under the new local path.
            store.UpdateSourceFolder(db, share, moved, SourceFoldersSettings.CheckedState.UpdateBoth);
            Assert.NotNull(store.LoadWatchedFolders(db).SearchSingleByPath("/mnt/y/docs"));

            store.RemoveSourceFolder(db, moved);
            // SearchSingleByPath returns null once the removed item is no longer stored.
            Assert.Null(store.LoadWatchedFolders(db).SearchSingleByPath("/mnt/y/docs"));
            File.Delete(db);
        }
    }
}
