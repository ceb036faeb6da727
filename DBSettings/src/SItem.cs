/*
 * Holds one item's settings as a mutable, serializable record: source and destination strings,
 * flags, an index and id, a mask, folder and database names, and two thread counts. Every property
 * only reads or writes its own field, with no validation, so null strings, negative counts and
 * duplicate ids are stored exactly as given.
 */
using System;

namespace DBSettings
{
    /// <summary>
    /// Runtime serialization driven by this attribute stores the private fields by name, so
    /// renaming or removing a field changes how previously saved data maps back onto an instance.
    /// </summary>
    [Serializable]
    public class SItem
    {
        private bool isBackupAll;
        private bool isFirstStart;
        private int assignedIndex;
        private int id;
        private string source;
        private string destination;
        private bool isActive;
        private string cacheFolderName;
        private string ignoreMask;
        /// <summary>
        /// Both thread counts start at 10 only when an instance is created with new; nothing here
        /// enforces a minimum, so zero or negative values pass through unchanged.
        /// </summary>
        private int threadsOut = 10;
        private int threadsIn = 10;
	    private string metaFolderInfoDataBaseName;
		

        /// <summary>
        /// The parameterless constructor lets serializers and callers create an empty instance and
        /// then fill it through the setters.
        /// </summary>
        public SItem()
        {
        }

        /// <summary>
        /// Virtual, like every property here, so a subclass can override the accessors.
        /// </summary>
        public virtual int ThreadsOut
        {
            get
            {
                return threadsOut;
            }
            set
            {
                threadsOut = value;
            }
        }

        public virtual int ThreadsIn
        {
            get
            {
                return threadsIn;
            }
            set
            {
                threadsIn = value;
            }
        }
        

        public virtual bool IsBackupAll
        {
             get
            {
                return isBackupAll;
            }
            set
            {
                isBackupAll = value;
            }
        }

        public virtual bool IsFirstStart
        {
            get
            {
                return isFirstStart;
            }
            set
            {
                isFirstStart = value;
            }
        }

        public virtual int AssignedIndex
        {
            get
            {
                return assignedIndex;
            }
            set
            {
                assignedIndex = value;
            }
        }

        public virtual int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public virtual string Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }

        public virtual string Destination
        {
            get
            {
                return destination;
            }
            set
            {
                destination = value;
            }
        }

        public virtual bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        public virtual string CacheFolderName
        {
            get
            {
                return cacheFolderName;
            }
            set
            {
                cacheFolderName = value;
            }
        }

        public virtual string IgnoreMask
        {
            get
            {
                return ignoreMask;
            }
            set
            {
                ignoreMask = value;
            }
        }
        
        /// <summary>
        /// Like the other string fields, this stays null until a caller assigns it.
        /// </summary>
        public virtual string MetaFolderInfoDataBaseName
        {
            get
            {
                return metaFolderInfoDataBaseName;
            }
            set
            {
                metaFolderInfoDataBaseName = value;
            }
        }
    }
}
