/*
 * Checks that a Watcher loading a history file saved by an earlier Watcher over the same folder
 * reports each kind of disk change exactly once on its first Tick. The two Watchers share only the
 * folder path, the history path and the ignore list. The second Watcher's handlers each append one
 * string per event to a list. The list is sorted before the assertion, so the order in which
 * events fire does not matter.
 */
using System.Collections.Generic;
using System.IO;
using FolderWatcher;
using Xunit;

public class WatcherTests
{
    // One Save pass (InitInstance + Tick + Stop, as FolderStatusProcessor runs it), then changes on
    // disk, then a new Watcher that loads the history and ticks once.
    [Fact]
    public void TickAfterSavePassReportsEachDifferenceOnce()
    {
        // The folder and the history file get random names under the temp path, so separate runs
        // do not see each other's files; both are removed at the end.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string history = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ignore");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "keep.txt"), "a");
        File.WriteAllText(Path.Combine(dir, "change.txt"), "bb");
        File.WriteAllText(Path.Combine(dir, "delete.txt"), "ccc");
        File.WriteAllText(Path.Combine(dir, "rename.txt"), "dddd");
        File.WriteAllText(Path.Combine(dir, "move.txt"), "eeeee");

        Watcher save = new Watcher();
        save.InitInstance(dir, history, "tmp, .bak");
        save.Tick();
        save.Stop();

        File.WriteAllText(Path.Combine(dir, "added.txt"), "ffffff");
        // change.txt keeps its name but gets content of another length ("bb" becomes "changed"),
        // so its size differs from the one in the saved history.
        File.WriteAllText(Path.Combine(dir, "change.txt"), "changed");
        File.Delete(Path.Combine(dir, "delete.txt"));
        File.Move(Path.Combine(dir, "rename.txt"), Path.Combine(dir, "renamed.txt"));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.Move(Path.Combine(dir, "move.txt"), Path.Combine(dir, "sub", "move.txt"));
        // The upper-case TMP matches the "tmp" entry of the ignore list only if case is ignored;
        // the expected log lists it under ignored rather than new.
        File.WriteAllText(Path.Combine(dir, "skip.TMP"), "x");

        List<string> log = new List<string>();
        Watcher compare = new Watcher();
        compare.OnNewFileFound += fi => log.Add("new " + fi.Name);
        compare.OnNewFolderFound += di => log.Add("folder " + di.Name);
        compare.OnFileChanged += fi => log.Add("changed " + fi.Name);
        compare.OnFileDeleted += path => log.Add("deleted " + Path.GetFileName(path));
        compare.OnFileRenamed += (oldName, fi) => log.Add("renamed " + oldName + " " + fi.Name);
        // Logs whether the reported folder equals the watched root, then the file's path below the
        // root, so move.txt moved into sub is expected as "True" plus its sub path.
        compare.OnFileMoved += (folder, fi) => log.Add("moved " + (folder == dir) + " " + fi.FullName.Substring(dir.Length));
        compare.OnIngnoreListMatch += fi => log.Add("ignored " + fi.Name);
        compare.InitInstance(dir, history, "tmp, .bak");
        compare.Tick();

        log.Sort();
        // keep.txt is unchanged and so is absent. rename.txt and move.txt each appear once, as a
        // rename and a move, never also as deleted or new.
        Assert.Equal(new[] { "changed change.txt", "deleted delete.txt", "folder sub", "ignored skip.TMP",
            "moved True /sub/move.txt".Replace('/', Path.DirectorySeparatorChar), "new added.txt", "renamed rename.txt renamed.txt" }, log);
        Directory.Delete(dir, true);
        File.Delete(history);
    }
}
