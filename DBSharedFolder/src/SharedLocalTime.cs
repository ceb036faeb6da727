/*
 * Holds a replica name with an integer counter and an integer key. Unlike the item classes, it is
 * not serializable and does not implement ISharedItem.
 */
namespace DBSharedFolder
{
    public class SharedLocalTime
    {
        private int id;
        private int currentValue;
        private string replica;

        public virtual int Id
        {
            get { return id; }
            set { id = value; }
        }

        public virtual int CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }

        public virtual string Replica
        {
            get { return replica; }
            set { replica = value; }
        }

    }
}
