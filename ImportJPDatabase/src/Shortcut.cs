/*
 * Models one shortcut to a file or folder path, with a display name, note and priority and network
 * flags that serialize as XML attributes. Each instance can be bound to a DataRow and to a parent
 * folder or list. Changing the file name, priority or network flag copies every field into the
 * bound row through PopulateDataRow and then has the SmartQDatabase singleton write to disk,
 * unless the database is loading. The file info and extended type are cached lazily and cleared
 * when the file name changes. Remove detaches the shortcut from its parent, its row and, for .url
 * files, the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Xml.Serialization;

namespace ImportJPDatabase {
    public class Shortcut {

        /// <summary>
        /// Remove tries this parent first and uses parentList only when this is null.
        /// </summary>
        QFolder parentQFolder;
        ShortcutList parentList;
        string name;
        string fileName;
        FileInfo fileInformation;
        string extendedFileType;
        DataRow myDataRow;
        string note;
        bool isHighPriority;
        bool isNetworkTarget;

        bool isInvalid = false;

        [XmlIgnore]
        public QFolder ParentQFolder {
            get { return parentQFolder; }
            set { parentQFolder = value; }
        }

        [XmlIgnore]
        public ShortcutList ParentList {
            get { return parentList; }
            set { parentList = value; }
        }

        [XmlAttribute]
        public string Name {
            // The name comes from the file name on first read and is then cached, so a later file
            // name change does not update it. For example, "C:\docs\a.txt" gives "a.txt".
            get {
                if ( name == null ) {
                    if ( fileName != null ) name = GetFileName();
                }
                return name;
            }
            set { name = value; }
        }

        [XmlAttribute]
        public string FileName {
            get {
                return fileName;
            }
            // Goes through UpdateFileName with ignoreWhenSameName false, so the caches are always
            // cleared, even when the same value is assigned again.
            set {
                UpdateFileName( value );
            }
        }

        [XmlIgnore]
        public string ParentDirectoryName {
            // Returns the last segment of the directory part. For "C:\docs\a.txt" the directory
            // "C:\docs" splits into ["C:","docs"], giving "docs". For "C:\a.txt" the directory
            // "C:\" splits into ["C:",""], giving an empty string.
            get {
                string[] result = null;
                string parentDirectory = Path.GetDirectoryName( fileName );
                if ( parentDirectory != null ) result = parentDirectory.Split( new char[] { Path.DirectorySeparatorChar } );
                if ( result != null )
                    return result[ result.Length - 1 ];
                else
                    return string.Empty;
            }
        }

        [XmlIgnore]
        public bool IsInvalid {
            get { return isInvalid; }
            set { isInvalid = value; }
        }

        [XmlIgnore]
        public System.IO.FileInfo FileInformation {
            // Cached until UpdateFileName clears it, so the file system is read once per file
            // name.
            get {
                if ( fileInformation == null ) {
                    try {
                        fileInformation = new System.IO.FileInfo( fileName );
                    } catch {
                        // Create an empty FileInformation object. We should always have a valid FileInformation
                        // object even if we have problem accessing it through the file system.
                        fileInformation = new System.IO.FileInfo( "C:\\dummy.txt" );
                    }
                }
                return fileInformation;
            }
        }

        [XmlIgnore]
        public string ExtendedFileType {
            // Cached like FileInformation and cleared with it when the file name changes.
            get {
                if ( extendedFileType == null ) {
                    extendedFileType = FileManager.GetExtendedFileType( fileName );
                }
                return extendedFileType;
            }
        }

        [XmlIgnore]
        public DataRow MyDataRow {
            get { return myDataRow; }
            set { myDataRow = value; }
        }

        [XmlAttribute]
        public string Note {
            get { return note; }
            set { note = value; }
        }

        [XmlAttribute]
        public bool IsHighPriority {
            get { return isHighPriority; }
            // Only persists outside loading, so deserializing a saved database does not trigger a
            // write for each item.
            set {
                isHighPriority = value;
                if ( !SmartQDatabase.GetInstance().Loading ) Change();
            }
        }

        [XmlAttribute]
        public bool IsNetworkTarget {
            get { return isNetworkTarget; }
            set {
                isNetworkTarget = value;
                if ( !SmartQDatabase.GetInstance().Loading ) Change();
            }
        }

        /// <summary>
        /// Refreshes every column of the bound row, not only the one that changed, and then writes
        /// the whole database to disk on each call.
        /// </summary>
        internal void Change() {
            if ( MyDataRow != null ) {
                PopulateDataRow( MyDataRow, this );
            }
            SmartQDatabase.GetInstance().WriteToDisk();
        }

        public bool ExistsInQBox {
            get {
                // Matches by file name, not by instance, so a different Shortcut with the same
                // path also counts.
                Shortcut check = SmartQDatabase.GetInstance().QBoxItems.Root.FindShortcutByFileName( FileName, true );
                if ( check != null ) return true; else return false;
            }
        }

        public bool ExistsInInbox {
            get {
                Shortcut check = SmartQDatabase.GetInstance().InboxItems.Shortcuts.FindByFileName( FileName );
                if ( check != null ) return true; else return false;
            }
        }

        /// <summary>
        /// Columns are addressed by the FieldNames value cast to int, so the enum order has to
        /// match the table's column order. Null strings are stored as empty strings.
        /// </summary>
        public static void PopulateDataRow( DataRow myDataRow, Shortcut item ) {
            if ( item.Name != null )
                myDataRow[ (int)FieldNames.Name ] = item.Name;
            else
                myDataRow[ (int)FieldNames.Name ] = string.Empty;

            if ( item.FileName != null )
                myDataRow[ (int)FieldNames.FileName ] = item.FileName;
            else
                myDataRow[ (int)FieldNames.FileName ] = string.Empty;

            myDataRow[ (int)FieldNames.IsHighPriority ] = item.IsHighPriority;

            if ( !string.IsNullOrEmpty( item.ParentDirectoryName ) ) {
                myDataRow[ (int)FieldNames.ParentDirectoryName ] = item.ParentDirectoryName;
            } else {
                // Used when the parent name comes out empty. For "C:\a.txt" this stores the root
                // "C:\".
                myDataRow[ (int)FieldNames.ParentDirectoryName ] = Path.GetPathRoot( item.FileName );
            }

            if ( item.ExtendedFileType != null )
                myDataRow[ (int)FieldNames.ExtendedFileType ] = item.ExtendedFileType;
            else
                myDataRow[ (int)FieldNames.ExtendedFileType ] = string.Empty;

            item.GetFormatedTargetFileLastWriteTime();
            // Stores a DateTime read from FileInformation. For a path that does not exist,
            // FileInfo returns its fixed default time rather than throwing.
            myDataRow[ (int)FieldNames.FormatedTargetFileLastWriteTime ] = item.GetFormatedTargetFileLastWriteTime();

            // Stores the instance itself, so a row can be mapped back to its Shortcut.
            myDataRow[ (int)FieldNames.SmartQObject ] = item;

            // Note
            if ( item.Note != null )
                myDataRow[ (int)FieldNames.Note ] = item.Note;
            else
                myDataRow[ (int)FieldNames.Note ] = string.Empty;
        }

        public Shortcut() {

        }

        /// <summary>
        /// Fields are assigned directly, so no Change or disk write happens. Reading Name and
        /// ExtendedFileType through their getters fills in any values not yet computed on the
        /// source. The row, the parents and the FileInfo object are shared with the source, not
        /// duplicated.
        /// </summary>
        public Shortcut( Shortcut item ) {
            this.fileName = item.FileName;
            this.name = item.Name;
            this.fileInformation = item.FileInformation;
            this.extendedFileType = item.ExtendedFileType;
            this.isHighPriority = item.IsHighPriority;
            this.isInvalid = item.IsInvalid;
            this.isNetworkTarget = item.IsNetworkTarget;
            this.myDataRow = item.MyDataRow;
            this.parentList = item.ParentList;
            this.parentQFolder = item.ParentQFolder;
            this.note = item.Note;
        }

        /// <summary>
        /// Assigns fields directly, so no write happens.
        /// </summary>
        public Shortcut( string shortcutName, string targetPath, bool isHighPriority, bool isNetworkTarget, string note, string tags, string guid ) {
            this.name = shortcutName;
            this.fileName = targetPath;
            this.isHighPriority = isHighPriority;
            this.isNetworkTarget = isNetworkTarget;
            this.note = note;
        }

        /// <summary>
        /// The network flag is only checked when the target exists, using the target's containing
        /// directory.
        /// </summary>
        public Shortcut( string name, string target ) {
            this.name = name;
            this.fileName = target;
            isNetworkTarget = false;
            if ( System.IO.File.Exists( target ) || System.IO.Directory.Exists( target ) ) {
                if ( FileManager.IsNetworkFolder( System.IO.Path.GetDirectoryName( target ) ) ) isNetworkTarget = true;
            }
        }

        public Shortcut( string target ) {
            this.fileName = target;
            name = GetFileName();
            isNetworkTarget = false;
            if ( System.IO.File.Exists( target ) || System.IO.Directory.Exists( target ) ) {
                string directoryName;
                // For a root such as "C:\", GetDirectoryName returns null, so the target itself is
                // passed to the network check.
                if ( string.IsNullOrEmpty( System.IO.Path.GetDirectoryName( target ) ) )
                    directoryName = target;
                else
                    directoryName = System.IO.Path.GetDirectoryName( target );

                if ( FileManager.IsNetworkFolder( directoryName ) ) isNetworkTarget = true;
            }
        }

        public DateTime GetFormatedTargetFileLastWriteTime() {
            return FileInformation.LastWriteTime;
        }

        /// <summary>
        /// For "C:\docs\", Path.GetFileName returns "", so the trailing backslash is trimmed and
        /// "C:\docs" is returned. A null or empty path gives "unknown".
        /// </summary>
        public string GetFileName() {
            if ( Path.GetFileName( fileName ) != "" )
                return Path.GetFileName( fileName );
            else if ( !string.IsNullOrEmpty( fileName ) )
                return fileName.TrimEnd( new char[] { '\\' } );
            else
                return "unknown";
        }

        public void UpdateFileName( string newFileName ) {
            UpdateFileName( newFileName, false );
        }

        public void UpdateFileName( string newFileName, bool ignoreWhenSameName ) {
            // The caches survive only when ignoreWhenSameName is true and the name is unchanged.
            // The assignment and the Change call below run in every case.
            if ( fileName != newFileName || !ignoreWhenSameName && fileName == newFileName ) {
                fileInformation = null;
                extendedFileType = null;
            }
            fileName = newFileName;
            if ( !SmartQDatabase.GetInstance().Loading ) Change();
        }

        /// <summary>
        /// The Name setter does not persist by itself, so Rename writes the column and calls
        /// Change. That call writes to disk even while the database is loading.
        /// </summary>
        public void Rename( string newName ) {
            Name = newName;
            if ( MyDataRow != null ) {
                MyDataRow[ (int)FieldNames.Name ] = Name;
            }
            Change();            
        }

        /// <summary>
        /// The extension check is case-sensitive. Any exception stops the remaining steps and is
        /// swallowed, so a removal can end up partly done.
        /// </summary>
        public void Remove( bool movingWebShortcut ) {
            try {
                if ( ParentQFolder != null )
                    ParentQFolder.ChildShortcuts.Remove( this );
                else {
                    if ( ParentList != null )
                        ParentList.Remove( this );
                }
                if ( MyDataRow != null ) {
                    // The row is removed only if it is still in its table, so a second Remove does
                    // not fail here.
                    if ( MyDataRow.Table.Rows.IndexOf( MyDataRow ) > -1 )
                        MyDataRow.Table.Rows.Remove( MyDataRow );
                }

                if ( FileName.EndsWith( ".url" ) && !movingWebShortcut ) {
                    System.IO.File.Delete( FileName );
                }
            } catch {
            }
        }
    }
}
