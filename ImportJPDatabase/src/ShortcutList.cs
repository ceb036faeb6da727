/*
 * A shortcut list that mirrors each added item into a DataTable row, sets back-references on the
 * item, and raises add/remove callbacks unless the SmartQDatabase singleton is loading. Add and
 * Remove hide the base methods with new, so the extra behavior runs only when the list is used
 * through the ShortcutList type. The lookup helpers search linearly by FileName or Name.
 * AddWhenNotInXBox consults the singleton's inbox and xbox lists before adding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace ImportJPDatabase
{
    public delegate void ShortcutListItemAddedEventHandler(Shortcut sc);
    public delegate void ShortcutListItemRemovedEventHandler(Shortcut sc);

    public class ShortcutList : List<Shortcut>        
    {
        private DataTable myDataTable;

        /// <summary>
        /// XmlIgnore keeps the callbacks, table and parent out of XML serialization; only the list
        /// items are serialized.
        /// </summary>
        [XmlIgnore]
        public ShortcutListItemAddedEventHandler OnShortcutItemAdded;
        [XmlIgnore]
        public ShortcutListItemRemovedEventHandler OnShortcutItemRemoved;



        /// <summary>
        /// Always the singleton, whichever list this is.
        /// </summary>
        private SmartQDatabase Database
        {
            get { return SmartQDatabase.GetInstance(); }
        }

        [XmlIgnore]
        public DataTable MyDataTable
        {
            get { return myDataTable; }
            set { myDataTable = value; }
        }

        private QFolder parentQFolder;

        [XmlIgnore]
        public QFolder ParentQFolder
        {
            get { return parentQFolder; }
            set { parentQFolder = value; }
        }

        public ShortcutList()
        {
            // Column names come from FieldNames via ToString, and Shortcut.PopulateDataRow fills
            // the row, so these columns must match what it writes. Untyped columns hold strings.
            myDataTable = new DataTable("Shortcuts");

            myDataTable.Columns.Add(FieldNames.Name.ToString());
            myDataTable.Columns.Add(FieldNames.FileName.ToString());
            myDataTable.Columns.Add(FieldNames.IsHighPriority.ToString(), typeof(Boolean));
            myDataTable.Columns.Add(FieldNames.ParentDirectoryName.ToString());
            myDataTable.Columns.Add(FieldNames.ExtendedFileType.ToString());
            myDataTable.Columns.Add(FieldNames.FormatedTargetFileLastWriteTime.ToString(), typeof(DateTime));
            myDataTable.Columns.Add(FieldNames.SmartQObject.ToString(), typeof(Object));
            myDataTable.Columns.Add(FieldNames.Note.ToString());
        }

        /// <summary>
        /// Held by Add and Remove so the list and table change together; the Find methods do not
        /// take it.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// Returns the base result. The row is removed only if it is still in the table, and the
        /// callback fires even when the item was not in the list.
        /// </summary>
        new public bool Remove(Shortcut item)
        {
            bool ret;
            lock (syncLock)
            {
                ret = base.Remove(item);
                if (item.MyDataRow != null)
                {
                    if (myDataTable.Rows.IndexOf(item.MyDataRow) > -1)
                        myDataTable.Rows.Remove(item.MyDataRow);
                }
                if (OnShortcutItemRemoved != null)
                    if (SmartQDatabase.GetInstance().Loading == false)
                        OnShortcutItemRemoved(item);
            }
            return ret;
        }

        public int RemoveAllByFileName(string fileName)
        {
            // Matches are collected first so Remove does not change the list being enumerated; the
            // count returned equals the number of matches.
            List<Shortcut> lstToRemove = FindAllByFileName(fileName);
            int removed = 0;
            foreach (Shortcut sc in lstToRemove)
            {
                Remove(sc);
                removed++;
            }
            return removed;
        }

        public bool AddWhenNotInXBox(Shortcut item, string oldFullPath)
        {
            //if item isn't set on temporary shortcut path
            //check if there is already a shortcut to this file in the xbox
            //if so, ignore!

            Shortcut scInbox = Database.InboxItems.Shortcuts.FindByFileName(string.IsNullOrEmpty(oldFullPath) ? item.FileName : oldFullPath);
            // Duplicates are detected by oldFullPath when it is given, otherwise by FileName.
            if (scInbox != null)
            {
                //shortcut to same file is already in the inbox
                return false;
            }
            Shortcut sc = Database.XBoxItems.Shortcuts.FindByFileName(string.IsNullOrEmpty(oldFullPath) ? item.FileName : oldFullPath);
            if (sc != null)
            {
                //shortcut to same file is already in the xbox
                return false;
            }
            else if (item.FileName.StartsWith(Inbox.TemporaryPath))
            {
                //shortcut is a temporary shortcut, that should not be redundant
                return false;
            }
            else
            {
                //add shortcut to xbox
                Add(item);
                return true;
            }
        }

        new public void Add(Shortcut item)
        {
            lock (syncLock)
            {
                // The order matters: back-references and the priority flag are set before the row
                // is populated, so the row reflects them, and the callback fires last.
                base.Add(item);
                item.ParentQFolder = parentQFolder;
                item.ParentList = this;

                //check this shortcut in high priority folder
                Shortcut scHighPriorityList = Database.HighPriorityItemsHistory.Shortcuts.FindByFileName(item.FileName);
                if (scHighPriorityList != null)
                {
                    // Only ever sets the flag to true; a shortcut that is not in the history keeps
                    // its current value.
                    item.IsHighPriority = true;
                }

                DataRow myDataRow = myDataTable.NewRow();
                Shortcut.PopulateDataRow(myDataRow, item);
                myDataTable.Rows.Add(myDataRow);
                item.MyDataRow = myDataRow;
    
                if (OnShortcutItemAdded != null)
                    if (SmartQDatabase.GetInstance().Loading == false)
                        OnShortcutItemAdded(item);
            }
        }

        public List<Shortcut> FindAllByFileName(string fileName)
        {
            return FindAll(delegate(Shortcut item)
            {
                // Exact, case-sensitive comparison.
                return item.FileName == fileName;
            });
        }

        public List<Shortcut> FindAllByFileNameStartingWith(string start)
        {
            return FindAll(delegate(Shortcut item)
            {
                // StartsWith(string) compares culture-sensitively, and throws if an item's
                // FileName is null.
                return item.FileName.StartsWith(start);
            });
        }

        public Shortcut FindByName(string name)
        {
            return Find(delegate(Shortcut item)
            {
                return item.Name == name;
            });
        }

        public Shortcut FindByFileName(string fileName)
        {
            return Find(delegate(Shortcut item)
            {
                return item.FileName == fileName;
            });
        }

        public Shortcut FindByFileNameStartingWith(string start)
        {
            return Find(delegate(Shortcut item)
            {
                return item.FileName.StartsWith(start);
            });
        }
    }
}
