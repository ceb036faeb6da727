using System.Xml.Serialization;
using System.Windows.Forms;

namespace ImportJPDatabase
{
	public delegate void QFolderListItemAddedEventHandler(QFolder item);
	public delegate void QFolderListItemRemovedEventHandler(QFolder item);

	/// <summary>
	///  Represents a collection of zero or more QFolder items
	/// </summary>
	public class QFolderList : System.Collections.Generic.List<QFolder>
	{
		[XmlIgnore]
		public QFolderListItemAddedEventHandler OnQFolderItemAdded;
		[XmlIgnore]
		public QFolderListItemRemovedEventHandler OnQFolderItemRemoved;
		
		// The field holds a reference to the parent folder of this collection. all Add and Remove operations  will affect changes on this folder as well.
		private QFolder parentQFolder;
		private object syncLock = new object();
		
		/// <summary>
		/// Initial parentQFolder is null (for de-serializing). A non-null value will be set later to indicate the parent of this collection.
		/// </summary>
		[XmlIgnore]
		public QFolder ParentQFolder
		{
			get {return parentQFolder;}
			set {parentQFolder = value;}
		}
		
		public QFolderList()
		{
		}
		
		/// <summary>
		/// Add a QFolder item at the end of this collection.
		/// </summary>
		/// <param name="item">QFolder item to be added.</param>
		new public void Add(QFolder item)
		{
			// Hides List.Add, so calls through a List<QFolder> reference skip parenting and the
			// event. The handler runs inside the lock.
			lock(syncLock)
			{
				base.Add(item);

				// Items get this list's parent, which is still null during deserialization.
				item.ParentQFolder = parentQFolder;

				
				//Compare with null (in case there is no handler).
				if(OnQFolderItemAdded != null && !SmartQDatabase.GetInstance().Loading)
					OnQFolderItemAdded(item);
			}
		}

		new public void Remove(QFolder item)
		{
			lock(syncLock)
			{
				// The removed item keeps its ParentQFolder. The event fires even if the item was
				// not in the list.
				base.Remove(item);
				//Compare with null (in case there is no handler).
				if(OnQFolderItemRemoved != null && !SmartQDatabase.GetInstance().Loading)
					OnQFolderItemRemoved(item);			
			}
		}
	}
}
