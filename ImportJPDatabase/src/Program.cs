using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Import.Tests")]

namespace ImportJPDatabase
{
    class Program
    {
        /// <summary>
        /// Three arguments convert the XML database and the config XML into the SQLite file, two
        /// arguments import the SQLite file into the XML database (created when missing) and save it.
        /// </summary>
        internal static void Main(string[] args)
        {
            if (args.Length == 3)
            {
                DataConverter.ConvertShortcutsFromXMLToSQLite(args[0], args[2]);
                DataConverter.ConvertFolderPathsFromXMLToSQLite(args[1], args[2]);
            }
            else if (args.Length == 2)
            {
                SmartQDatabase.GetInstance().DatabaseXmlPath = args[1];
                SmartQDatabase.LoadFromDisk();
                DataConverter.ImportShortcutsFromSQLiteDatabase(args[0]);
                SmartQDatabase.GetInstance().WriteToDisk();
            }
            else
            {
                Console.WriteLine("Usage:");
                Console.WriteLine("  ImportJPDatabase.exe <SmartQDatabase.xml> <config.xml> <new.sqlite>   XML -> SQLite");
                Console.WriteLine("  ImportJPDatabase.exe <database.sqlite> <SmartQDatabase.xml>           SQLite -> XML");
            }
        }
    }
}
