/*
 * Holds one folder's record as plain fields behind virtual get/set properties, with no logic of
 * its own. It matches SharedFile member for member, except that it lacks OldName and
 * OldParentHashKey. The two classes share only the ISharedItem interface and no base class, so a
 * change to a common member in one must be repeated in the other.
 */
using System;

namespace DBSharedFolder
{
    /// <summary>
    /// Serializable, so each private field below is part of the serialized form, and renaming or
    /// retyping one affects stored data.
    /// </summary>
    [Serializable]
    public class SharedFolder:ISharedItem
    {
        private string id;
        private string name;
        private int time;
        private string creationReplica;
        private string updateReplica;
        private string relativeFullName;
        private string hashKey;
        private string parentHashKey;
        private int action;
        private bool isTombStone;
        private bool isInRoot;
        /// <summary>
        /// Unset, this reads as DateTime.MinValue.
        /// </summary>
        private DateTime modificated;

        public virtual string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Name, IsTombStone, IsInRoot and Modificated are outside ISharedItem, so callers need a
        /// SharedFolder reference to reach them.
        /// </summary>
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

        public virtual int Action
        {
            get { return action; }
            set { action = value; }
        }

        public virtual bool IsTombStone
        {
            get { return isTombStone; }
            set { isTombStone = value; }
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
