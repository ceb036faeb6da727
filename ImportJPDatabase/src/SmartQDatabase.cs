using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ImportJPDatabase
{
	/// <summary>
	/// SmartQDatabase class to define all the structure of the SmartQ Database.
	/// </summary>
	[XmlRoot("SmartQDatabase")]
	public class SmartQDatabase
	{
		/// <summary>
		/// Filled lazily by GetInstance or replaced outright by LoadDatabase. Code that kept an
		/// earlier instance still holds the old object after a load.
		/// </summary>
		private static SmartQDatabase instance = null;
		private static object syncLock = new object();
		private QBox qBoxItems;
		private Inbox inboxItems;
		private DoNotWatchItems xBoxItems;
		private ProgramLinkItems programLinks;
		private HighPriorityItems highPriorityItemsHistory;
		/// <summary>
		/// Starts true, so list events raised while the object graph is being built don't trigger
		/// saves. Only LoadFromDisk clears it.
		/// </summary>
		private static bool loading = true;
		private static string xmlPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\JumpPanel\\Data\\SmartQDatabase.xml";

		/// <summary>
		/// Double-checked locking, so concurrent first calls build a single instance.
		/// </summary>
		public static SmartQDatabase GetInstance()
		{
			if(instance == null)
			{
				lock(syncLock)
				{
					if(instance == null)
					{
						instance = new SmartQDatabase();
					}
				}
			}
			return instance;
		}

		#region ========== Properties Section ==========

		/// <summary>
		/// Get loading status
		/// </summary>
		public bool Loading
		{
			get { return loading; }
		}
		
		/// <summary>
		/// Get database file full path; Program sets it from the command line
		/// </summary>
		[XmlIgnore]
		public string DatabaseXmlPath
		{
			get { return xmlPath; }
			internal set { xmlPath = value; }
		}

		/// <summary>
		/// Get/Set QBox item
		/// </summary>
		[XmlElement("SmartQLinks")]
		public QBox QBoxItems
		{
			get { return qBoxItems; }
			set { qBoxItems = value; }
		}

		/// <summary>
		/// Get/Set Inbox item
		/// </summary>
		[XmlElement("Inbox")]
		public Inbox InboxItems
		{
			get { return inboxItems; }
			set { inboxItems = value; }
		}

		/// <summary>
		/// Get/Set XBox item
		/// </summary>
		[XmlElement("DoNotWatchItems")]
		public DoNotWatchItems XBoxItems
		{
			get { return xBoxItems; }
			set { xBoxItems = value; }
		}

		/// <summary>
		/// Get/Set Program-Link item
		/// </summary>
		[XmlElement("ProgramLinkItems")]
		public ProgramLinkItems ProgramLinks
		{
			get { return programLinks; }
			set { programLinks = value; }
		}

		/// <summary>
		/// Get/Set HighPriorityItems-History item
		/// </summary>
		[XmlElement("HighPriorityItems-History")]
		public HighPriorityItems HighPriorityItemsHistory
		{
			get { return highPriorityItemsHistory; }
			set { highPriorityItemsHistory = value; }
		}

		#endregion


		/// <summary>
		/// Every section starts as an empty object. This is the state used when no file could be
		/// loaded.
		/// </summary>
		private SmartQDatabase()
		{
			inboxItems = new Inbox();
			qBoxItems = new QBox();
			xBoxItems = new DoNotWatchItems();
			highPriorityItemsHistory = new HighPriorityItems();
			programLinks = new ProgramLinkItems();
		}

		private object transactionInProgressSyncLock = new object();
		private bool transactionInProgress = false;
		/// <summary>
		/// While set, WriteToDisk does nothing. Clearing it through SetBunchOperationInProgress
		/// doesn't save, so a WriteToDisk call is needed afterwards to store the changes.
		/// </summary>
		private bool bunchOperationInProgress = false;

		/// <summary>
		/// Only one transaction at a time: a second Begin before Commit throws instead of nesting.
		/// While one is open, the saves fired by each list change are skipped.
		/// </summary>
		private void BeginTransaction()
		{
			lock(transactionInProgressSyncLock)
			{
				if(transactionInProgress)
					throw new Exception("There is already a transaction in progress. Only one transaction is supported");

				transactionInProgress = true;
			}
		}

		/// <summary>
		/// Closes the transaction and saves once, so a multi-step move writes a single file holding
		/// all its changes. Throws if no transaction is open.
		/// </summary>
		private void CommitTransaction()
		{
			lock(transactionInProgressSyncLock)
			{
				if(!transactionInProgress)
					throw new Exception("There is no transaction started.");

				transactionInProgress = false;
			}

			WriteToDisk();
		}

		public void SetBunchOperationInProgress(bool state)
		{
			bunchOperationInProgress = state;
		}
		
		/// <summary>
		/// Saves only when no transaction and no bunch operation is open. The lock is held during
		/// serialization, so a transaction can't begin or end mid-write. Get-only properties such
		/// as Loading and DatabaseXmlPath are not written.
		/// </summary>
		public void WriteToDisk()
		{
			lock(transactionInProgressSyncLock)
			{
				if(!transactionInProgress)
				{
					if(!bunchOperationInProgress)
					{
						XmlSerializer xs = new XmlSerializer(typeof(SmartQDatabase));		
						// Rewrites the whole file every time. The Data folder must already exist.
						TextWriter tw = new StreamWriter(xmlPath);
						xs.Serialize(tw, this);
						tw.Close();
					}
				}
			}
		}

		// Create an empty SmartQDatabase file with this form:
		//
		//<?xml version="1.0" encoding="UTF-8"?>
		//<SmartQDatabase>
		//  <SmartQLinks>
		//	<Root Name="SmartQLinks">
		//	  <FolderList/>
		//	  <ShortcutList/>
		//	</Root>
		//  </SmartQLinks>
		//  <Inbox>
		//	<ShortcutList/>
		//  </Inbox>
		//  <DoNotWatchItems>
		//	<FolderPathList/>
		//	<ShortcutList/>
		//  </DoNotWatchItems>
		//  <HighPriorityItems-History>
		//	<HighPriorityItems/>
		//  </HighPriorityItems-History>
		//</SmartQDatabase>
		private static void CreateDatabaseFile(string filePath)
		{
			try
			{
				XmlDocument outDoc = new XmlDocument();
				XmlNode dec = outDoc.CreateXmlDeclaration("1.0","UTF-8",null); 
				XmlElement root = outDoc.CreateElement("SmartQDatabase");

				// These are the same namespace prefixes XmlSerializer writes, so a created file
				// matches a saved one at the root.
				root.SetAttribute("xmlns:xsi","http://www.w3.org/2001/XMLSchema-instance");
				root.SetAttribute("xmlns:xsd","http://www.w3.org/2001/XMLSchema");

				outDoc.AppendChild(dec);
				outDoc.AppendChild(root);

				//QBox
				//--------------------------------------------------------------
				XmlNode quickLinks = outDoc.CreateElement("SmartQLinks");
				XmlElement qBoxRoot = outDoc.CreateElement("Root");
				qBoxRoot.SetAttribute("Name","SmartQLinks");

				qBoxRoot.AppendChild(outDoc.CreateElement("FolderList"));
				qBoxRoot.AppendChild(outDoc.CreateElement("ShortcutList"));
				
				quickLinks.AppendChild(qBoxRoot);

				//Inbox
				//--------------------------------------------------------------
				XmlNode inbox						= outDoc.CreateElement("Inbox");
				inbox.AppendChild(outDoc.CreateElement("ShortcutList"));

				//XBox
				//--------------------------------------------------------------
				XmlNode xBox = outDoc.CreateElement("DoNotWatchItems");
				xBox.AppendChild(outDoc.CreateElement("FolderPathList"));
				xBox.AppendChild(outDoc.CreateElement("ShortcutList"));

				//HighPriorityItems-History
				//--------------------------------------------------------------
				XmlNode highPriorityItemsHistory = outDoc.CreateElement("HighPriorityItems-History");
				highPriorityItemsHistory.AppendChild(outDoc.CreateElement("HighPriorityItems"));

				//Append all to root
				//--------------------------------------------------------------
				root.AppendChild(quickLinks);
				root.AppendChild(inbox);
				root.AppendChild(xBox);
				root.AppendChild(highPriorityItemsHistory);
				// Save doesn't create missing directories. The exception reaches LoadFromDisk,
				// which swallows it, and an empty database is used.
				outDoc.Save(filePath);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Load SmartQDatabse from xml file to memory.
		/// If the xml file is not existed in local folder, it will create.
		/// </summary>
		public static void LoadFromDisk()
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				// Errors are not reported. A missing, unreadable or unparsable file leaves the
				// current instance, or a fresh empty one, in use.
				loading = true;
				//If the xml file is not existed in local folder, it will create.
				//--------------------------------------------------------------
				if(!File.Exists(xmlPath))
				{
					CreateDatabaseFile(xmlPath);
				}


				//Load from disk
				//--------------------------------------------------------------
				if(!LoadDatabase(xmlPath, doc))
				{
				}
			}
			catch
			{
			}
			finally
			{
				loading = false;
			}
			
			// Folders read from the file come without handlers, because their event fields are
			// XmlIgnore. They are wired here once Loading is false.
			GetInstance().QBoxItems.SetEventHandlers();
		}

		private static bool LoadDatabase(string path, XmlDocument doc)
		{
			bool result = false;
			if(!File.Exists(path))
				return result;
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(SmartQDatabase));
				//Read xml file into string
				doc.XmlResolver = null;
				doc.Load(path);

				//Deserialize
				StringReader sr = new StringReader(doc.OuterXml);
				// Only a successful parse replaces the instance. On any failure the previous one
				// stays and false is returned.
				instance = (SmartQDatabase)xs.Deserialize(sr);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Keeps one entry per file name in the QBox. An entry already elsewhere in the tree is
		/// moved and the inbox object is dropped; if it is already in targetFolder, nothing is
		/// added. The item always leaves the inbox.
		/// </summary>
		public void MoveFromInboxToQBox(Shortcut item, QFolder targetFolder)
		{
			try
			{
				//There should be ONLY ONE instance of a shortcut item in SmartQDatabase
				BeginTransaction();
				
				//remove from inbox
				InboxItems.Shortcuts.Remove(item);
				//If item already existed in SmartQDatabase(maybe it coming from other folder), 
				//we need to find and move it to the new folder
				Shortcut found = QBoxItems.Root.FindShortcutByFileName(item.FileName, true);
				if(found != null)
				{
					if(found.ParentQFolder != targetFolder)
					{
						found.Remove(false);
						targetFolder.ChildShortcuts.Add(found);
					}
				}
				else //Otherwise, just add new item it into QBox
				{
					targetFolder.ChildShortcuts.Add(item);			
				}
			}
			finally
			{
				CommitTransaction();
			}
		}

		public void MoveFromQBoxToQBox(Shortcut item, QFolder targetFolder)
		{
			try
			{
				BeginTransaction();

				//Remove into item list of the previous parent folder
				if(!item.FileName.EndsWith(".url"))
				{
					item.Remove(false);
				
					//NO need remove from inbox, because inbox should be empty at this time.
					//Only linkfile has need to be removed from inbox, using MoveFromInboxToQBox()
					targetFolder.ChildShortcuts.Add(item);
				}
				else
				{
					// A .url item is replaced by a new Shortcut copied from it rather than
					// re-parented.
					item.Remove(true);

					//create a new .url file with new filename
					Shortcut newShortcut = new Shortcut(item);
					targetFolder.ChildShortcuts.Add(newShortcut);
				}
			}
			finally
			{
				CommitTransaction();
			}
		}

		public void MoveFromInboxToXBox(Shortcut item)
		{
			try
			{
				BeginTransaction();
				
				//remove from inbox
				InboxItems.Shortcuts.Remove(item);
				
				//Check if the filename is not existed in XBox then add
				//(must check because we don't want to append shortcuts item from different folder)
				Shortcut xBoxItem = XBoxItems.Shortcuts.FindByFileName(item.FileName);
				// Compared by file name, so a shortcut with the same file from another folder is
				// not added twice.
				if(xBoxItem == null)
					XBoxItems.Shortcuts.Add(item);
			}
			finally
			{
				CommitTransaction();
			}
		}

		/// <summary>
		/// The item's file name must be in the QBox, or found is null and Remove throws. The
		/// argument, not the QBox entry, is what goes into the XBox.
		/// </summary>
		public void MoveFromQBoxToXBox(Shortcut item)
		{
			try
			{
				BeginTransaction();

				//remove from QBox
				Shortcut found = QBoxItems.Root.FindShortcutByFileName(item.FileName, true);
				found.Remove(false);
				
				//Check if the filename is not existed in XBox then add
				//(must check because we don't want to append shortcuts item from different folder)
				Shortcut xBoxItem = XBoxItems.Shortcuts.FindByFileName(item.FileName);
				if(xBoxItem == null)
					XBoxItems.Shortcuts.Add(item);
			}
			finally
			{
				CommitTransaction();
			}
		}

		/// <summary>
		/// Scan the inbox to validate each link file.
		/// A link file added from a network share may become invalid if the user's network connection becomes
		/// unavailable, or if they somehow change their domain/computer/user credentials - rendering the
		/// link file as 'broken'.
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		public int CheckInboxForInvalidLinks( int count )
		{
			//check link files in the new items list
			foreach(Shortcut link in InboxItems.Shortcuts)
			{
				//first check if the targetPath exists as a directory/file or not
				//we can find out network shares are not present - even when the UNC displayname is valid
				if(!Directory.Exists(link.FileName) && !File.Exists(link.FileName))
				{
					//if not, mark this link as invalid, so that it is shown with invalid icon,
					//and is not handled when any folder is selected
					if(!link.IsInvalid)
					{
						// Marking a link invalid is not saved here.
						link.IsInvalid = true;
					    count++;
					}
				}
				else
				{
					//if this link was previous wrongly flagged as invalid
					//(in case network folders weren't connected at startup for eg.)
					//then reconnect this link
					if(link.IsInvalid)
					{
						link.IsInvalid = false;
						count++;
						if ( !link.IsNetworkTarget )
						{
							link.IsNetworkTarget = true;
							// A save happens only when a recovered link was not yet marked as a
							// network target.
							GetInstance().WriteToDisk();
						}
					}


				}
			}
			// Returns count plus the number of links whose IsInvalid flag changed either way. For
			// example, count 2 with one link lost and one recovered gives 4.
			return count;
		}
	}

	/// <summary>
	/// Ignored shortcuts. Every add or remove saves the database, unless a transaction or bunch
	/// operation is open.
	/// </summary>
	public class DoNotWatchItems
	{
		private TreeNode myTreeNode;
		private ShortcutList shortcuts;

		[XmlIgnore]
		public TreeNode MyTreeNode
		{
			get{ return myTreeNode;}
			set{ myTreeNode = value;}
		}

		[XmlArray("ShortcutList")]
		[XmlArrayItem(typeof(Shortcut), ElementName="Shortcut")]
		public ShortcutList Shortcuts
		{
			get{ return shortcuts;}
			set{ shortcuts = value;}
		}

		public DoNotWatchItems()
		{
			shortcuts = new ShortcutList();
			SetEventHandlers();
		}

		/// <summary>
		/// Removed is assigned with =, replacing any earlier handler. Added uses +=, so each
		/// further call adds one more save on add.
		/// </summary>
		public void SetEventHandlers()
		{
			shortcuts.OnShortcutItemAdded += new ShortcutListItemAddedEventHandler(XBoxShortcuts_OnShortcutItemAdded);
			shortcuts.OnShortcutItemRemoved = new ShortcutListItemRemovedEventHandler(XBoxShortcuts_OnShortcutItemRemoved);
		}
		
		public void XBoxShortcuts_OnShortcutItemAdded(Shortcut item)
		{
			SmartQDatabase.GetInstance().WriteToDisk();
		}

		public void XBoxShortcuts_OnShortcutItemRemoved(Shortcut item)
		{
			SmartQDatabase.GetInstance().WriteToDisk();
		}
	}

	public class QBox
	{
		private QFolder root;

		#region ========== Properties Section ==========
		[XmlElement("SmartQLinks")]
		public QFolder Root
		{
			get{ return root;}
			set{ root = value;}
		}
		#endregion

		public QBox()
		{
			root = new QFolder("SmartQLinks");
		}

		#region ========== Event handling Section ==========

		public void SetEventHandlers()
		{
			SetEventHandlers(root);
		}

		/// <summary>
		/// Handlers set with = are replaced on every call, while those joined with += are appended
		/// again.
		/// </summary>
		private void SetEventHandlers(QFolder aFolder)
		{
			aFolder.OnQFolderItemAdded = new QFolderListItemAddedEventHandler(QBoxFolders_OnQFolderItemAdded);
			aFolder.OnQFolderItemRemoved += new QFolderListItemRemovedEventHandler(QBoxFolders_OnQFolderItemRemoved);
			aFolder.OnShortcutItemAdded += new ShortcutListItemAddedEventHandler(QBoxShortcuts_OnShortcutItemAdded);
			aFolder.OnShortcutItemRemoved = new ShortcutListItemRemovedEventHandler(QBoxShortcuts_OnShortcutItemRemoved);

			//Do recursively for all child folders
			foreach(QFolder subFolder in aFolder.ChildFolders)
			{
				subFolder.OnQFolderItemAdded = new QFolderListItemAddedEventHandler(QBoxFolders_OnQFolderItemAdded);
				subFolder.OnQFolderItemRemoved += new QFolderListItemRemovedEventHandler(QBoxFolders_OnQFolderItemRemoved);
				subFolder.OnShortcutItemAdded += new ShortcutListItemAddedEventHandler(QBoxShortcuts_OnShortcutItemAdded);
				subFolder.OnShortcutItemRemoved = new ShortcutListItemRemovedEventHandler(QBoxShortcuts_OnShortcutItemRemoved);
				SetEventHandlers(subFolder);
			}
		}

		public void QBoxFolders_OnQFolderItemAdded(QFolder item)
		{
			// A newly added folder may bring its own subfolders, so the whole branch is wired
			// before saving.
			SetEventHandlers(item);
			SmartQDatabase.GetInstance().WriteToDisk();
		}

		public void QBoxFolders_OnQFolderItemRemoved(QFolder item)
		{
			SmartQDatabase.GetInstance().WriteToDisk();
		}

		public void QBoxShortcuts_OnShortcutItemAdded(Shortcut item)
		{
			SmartQDatabase.GetInstance().WriteToDisk();
		}

		public void QBoxShortcuts_OnShortcutItemRemoved(Shortcut item)
		{
			SmartQDatabase.GetInstance().WriteToDisk();
		}
		#endregion
	}
}
