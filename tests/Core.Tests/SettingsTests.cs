using System;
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
            string backupPath = "backup-" + Guid.NewGuid();
            settings.BackupPath = backupPath;
            settings.ExcludedFiles = "*.tmp;~*";

            Assert.True(settings.Save());
            UserAppSettings read = UserAppSettings.Read();

            Assert.Equal(backupPath, read.BackupPath);
            Assert.Equal("*.tmp;~*", read.ExcludedFiles);
        }

        [Fact]
        public void SourceFoldersSaveThenLoadGetsTheWatchedFolders()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
            SourceFoldersSettings store = new SourceFoldersSettings(db, null);
            SourceFoldersSettings.SourceFolderItemList list = new SourceFoldersSettings.SourceFolderItemList();
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/watched one"));
            list.Add(new SourceFoldersSettings.SourceFolderItem("/tmp/o'brien"));

            store.SaveSourceFolders(db, list);
            string[] loaded = store.LoadWatchedFolders(db).Select(i => i.Path).ToArray();

            Assert.Contains("/tmp/watched one", loaded);
            Assert.Contains("/tmp/o'brien", loaded);
            File.Delete(db);
        }
    }
}
