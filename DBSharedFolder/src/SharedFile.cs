/*
 * Holds one file's record as plain fields behind virtual get/set properties, with no logic or
 * validation of its own. It implements ISharedItem and adds Name, OldName, OldParentHashKey,
 * IsTombStone, IsInRoot and Modificated. Code that holds the object only as an ISharedItem cannot
 * reach these extra members without casting to SharedFile. Every accessor is virtual, so a
 * subclass can override any of them.
 */
using System;

namespace DBSharedFolder
{
    /// <summary>
    /// Serializable means binary formatters write every private field below, so renaming or
    /// retyping a field changes the stored form.
    /// </summary>
    [Serializable]
    public class SharedFile:ISharedItem
    {
        private string id;
        private string name;
        private int time;
        private string creationReplica;
        private string updateReplica;
        private string relativeFullName;
        /// <summary>
        /// OldName and OldParentHashKey exist only on this class; SharedFolder has no counterparts
        /// to them.
        /// </summary>
        private string oldName;
        private bool isTombStone;
        private string hashKey;
        private string parentHashKey;
        private string oldParentHashKey;
        private int action;
        private bool isInRoot;
        /// <summary>
        /// Left unset, Modificated reads as DateTime.MinValue, just as the ints read 0, the strings
        /// null and the bools false.
        /// </summary>
        private DateTime modificated;

        public virtual string Id
        {
            get { return id; }
            set { id = value; }
        }
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual int Time
        {
            get { return time; }
            set { time = value; }
        }

        public virtual string CreationReplica
        {
            get { return creationReplica; }
            set { creationReplica = value; }
        }

        public virtual string UpdateReplica
        {
            get { return updateReplica; }
            set { updateReplica = value; }
        }

        public virtual string RelativeFullName
        {
            get { return relativeFullName; }
            set { relativeFullName = value; }
        }

        public virtual string OldName
        {
            get { return oldName; }
            set { oldName = value; }
        }

        public virtual bool IsTombStone
        {
            get { return isTombStone; }
            set { isTombStone = value; }
        }

        public virtual string HashKey
        {
            get { return hashKey; }
            set { hashKey = value; }
        }

        public virtual string ParentHashKey
        {
            get { return parentHashKey; }
            set { parentHashKey = value; }
        }

        public virtual string OldParentHashKey
        {
            get { return oldParentHashKey; }
            set { oldParentHashKey = value; }
        }

        public virtual int Action
        {
            get { return action; }
            set { action = value; }
        }

        public virtual bool IsInRoot
        {
            get { return isInRoot; }
            set { isInRoot = value; }
        }

        public virtual DateTime Modificated
        {
            get { return modificated; }
            set { modificated = value; }
        }

    }
}
