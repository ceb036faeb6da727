/*
 * Tests the ImportJPDatabase converter in both directions. Program.Main with three paths turns an
 * XML database and an XML config into an SQLite file, and Main with two paths writes the SQLite
 * file back out as XML. ConvertToSQLite writes the fixed samples into a fresh folder and converts
 * them; the tests then compare the round-tripped XML through Flat or read the watched-folder rows
 * straight from SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Import.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// The sample nests QFolders, has two siblings where one name is a prefix of the other
        /// ('Work' and 'Workshop'), puts apostrophes and double quotes in notes, and has one
        /// shortcut in each list section, so all of these must survive the round trip.
        /// </summary>
        const string Database = @"<SmartQDatabase><SmartQLinks><SmartQLinks Name='SmartQLinks' Expanded='true'><FolderList>
  <QFolder Name='Work' Expanded='true' Note='it&apos;s ""work""'><FolderList>
    <QFolder Name='Old' Expanded='false'><FolderList /><ShortcutList>
      <Shortcut Name='old.txt' FileName='/d/work/old.txt' Note='don&apos;t' IsHighPriority='true' IsNetworkTarget='false' /></ShortcutList></QFolder>
  </FolderList><ShortcutList /></QFolder>
  <QFolder Name='Workshop' Expanded='false'><FolderList /><ShortcutList /></QFolder>
</FolderList><ShortcutList /></SmartQLinks></SmartQLinks>
<Inbox><ShortcutList><Shortcut Name='new.txt' FileName='/d/in/new.txt' IsHighPriority='false' IsNetworkTarget='true' /></ShortcutList></Inbox>
<DoNotWatchItems><ShortcutList><Shortcut Name='skip.log' FileName='/d/in/skip.log' IsHighPriority='false' IsNetworkTarget='false' /></ShortcutList></DoNotWatchItems>
<ProgramLinkItems><ShortcutList><Shortcut Name='editor' FileName='/usr/bin/editor' IsHighPriority='false' IsNetworkTarget='false' /></ShortcutList></ProgramLinkItems>
<HighPriorityItems-History><HighPriorityItems /></HighPriorityItems-History></SmartQDatabase>";
        /// <summary>
        /// Two folders, given in this order: a checked local path with an empty network path, and
        /// an unchecked network folder whose path holds an apostrophe written as &amp;apos;.
        /// </summary>
        const string Config = @"<CONFIG><SOURCE_FOLDER PATH='/d/in' NETWORKPATH='' ISNETWORKPATH='False' CheckedState='Checked' />
<SOURCE_FOLDER PATH='/d/bob&apos;s' NETWORKPATH='\\srv\bob' ISNETWORKPATH='True' CheckedState='Unchecked' /></CONFIG>";

        // Writes the old XML database and config into a new folder and converts them to db.sqlite.
        static string ConvertToSQLite()
        {
            // A GUID-named folder per call gives each test its own files; the folder is left in
            // place afterwards.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "db.xml"), Database);
            File.WriteAllText(Path.Combine(dir, "config.xml"), Config);
            ImportJPDatabase.Program.Main(new[] { Path.Combine(dir, "db.xml"), Path.Combine(dir, "config.xml"), Path.Combine(dir, "db.sqlite") });
            return dir;
        }

        // Each element with its depth and non-empty attributes, in document order.
        static IEnumerable<string> Flat(string file)
        {
            // Example: the old.txt Shortcut has 8 ancestors, giving
            // "8Shortcut:FileName=/d/work/old.txt,IsHighPriority=true,IsNetworkTarget=false,Name=old.txt,Note=don't".
            // Empty attributes are dropped and the rest are sorted by name, so attribute order and
            // empty-versus-missing attributes do not count, while element order and nesting do.
            return XDocument.Load(file).Root.Descendants().Select(e => e.Ancestors().Count() + e.Name.LocalName + ":"
                + string.Join(",", e.Attributes().Where(a => a.Value != "").OrderBy(a => a.Name.LocalName).Select(a => a.Name.LocalName + "=" + a.Value)));
        }

        [Fact]
        public void XmlToSQLiteAndBackKeepsTheDatabase()
        {
            string dir = ConvertToSQLite();
            // Two arguments mean SQLite in and XML out; the output goes next to the original XML.
            ImportJPDatabase.Program.Main(new[] { Path.Combine(dir, "db.sqlite"), Path.Combine(dir, "back.xml") });
            // Sequence equality: both files must yield the same strings in the same order.
            Assert.Equal(Flat(Path.Combine(dir, "db.xml")), Flat(Path.Combine(dir, "back.xml")));
        }

        [Fact]
        public void SourceFoldersLandInWatchedFolders()
        {
            string dir = ConvertToSQLite();
            var rows = new List<string>();
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(dir, "db.sqlite")))
            {
                conn.Open();
                // The query has no ORDER BY, so the expected list relies on the rows coming back
                // in the order the config gives the folders.
                using (var reader = new SQLiteCommand("SELECT FolderPath, NetworkPath, IsNetworkPath, CheckedState FROM WatchedFolders", conn).ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", reader[0], reader[1], reader[2], reader[3]));
            }
            // The empty NETWORKPATH comes back as an empty column, which gives the "||" in the
            // first row, and &apos; is decoded to a plain apostrophe.
            Assert.Equal(new[] { "/d/in||False|Checked", @"/d/bob's|\\srv\bob|True|Unchecked" }, rows);
        }

        [Fact]
        public void IsFileIsFalseWithoutAPath()
        {
            // Both a null path and an empty path are expected to give false.
            Assert.False(ImportJPDatabase.FileManager.IsFile(null));
            Assert.False(ImportJPDatabase.FileManager.IsFile(""));
        }
    }
}
