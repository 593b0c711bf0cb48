/*
 * Keeps the set of known J1939 messages, keyed by full 29-bit identifier and filled by hand or
 * from DBC files. It also keeps an observable list of the messages currently online, sorted by
 * name. Raw frames reach messages through Update, which looks up the identifier and calls Enqueue.
 * Each added message is subscribed to StatusChanged, and the handler moves it into or out of the
 * online list on the dispatcher of the thread that built the collection. Add and Remove also raise
 * CollectionChanged through that dispatcher, and the caller blocks until the work has run.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ObdaFen.Common.Interfaces;
using ObdaFen.Protocols.Dbc;

namespace ObdaFen.Protocols.J1939
{
	public class J1939MessageCollection : INotifyCollectionChanged, INotifyPropertyChanged
	{
		#region Events
		/// <summary>
		/// Subscribers attach directly to the online list, so they receive its own change events
		/// with that list as sender.
		/// </summary>
		public event NotifyCollectionChangedEventHandler OnlineMessagesChanged
		{
			add { mOnlineMessages.CollectionChanged += value; }
			remove { mOnlineMessages.CollectionChanged -= value; }
		}
		#endregion

		#region Members
		/// <summary>
		/// Captured from the constructing thread; each Invoke here blocks until that thread has run
		/// the work.
		/// </summary>
		private Dispatcher mDispatcher;

		private DbcDatabase mDatabaseReference;

		private Dictionary<int, J1939Message> mAllMessages;
		private ObservableCollection<J1939Message> mOnlineMessages;
		private ObservableCollection<J1939RequestMessageItem> mRequestMessageItems;
		#endregion

		#region Properties
		public IEnumerable<J1939Message> AllMessages
		{ get { return mAllMessages.Values.ToList(); } }

		public IEnumerable<J1939Message> OnlineMessages
		{ get { return mOnlineMessages; } }

		public ObservableCollection<J1939RequestMessageItem> RequestMessageItems
		{ get { return mRequestMessageItems; } }

		/// <summary>
		/// An empty array until the first Load.
		/// </summary>
		public IEnumerable<DbcFile> LoadedDatabases => (mDatabaseReference != null) ? mDatabaseReference.LoadedFiles : new DbcFile[] { };
		#endregion

		#region Methods
		public J1939MessageCollection()
		{
			mDatabaseReference = null;
			mAllMessages = new Dictionary<int, J1939Message>();
			mOnlineMessages = new ObservableCollection<J1939Message>();
			mRequestMessageItems = new ObservableCollection<J1939RequestMessageItem>();
			mDispatcher = Dispatcher.CurrentDispatcher;
		}

		public J1939MessageCollection(IEnumerable<J1939Message> messages)
			: this()
		{
			foreach (J1939Message message in messages)
			{
				Add(message);
			}
			
		}

		/// <summary>
		/// The database is created on first use and then kept, so each call adds a file to it. An
		/// Add is then tried for every DBC message identifier, and ones already present are
		/// skipped.
		/// </summary>
		public void Load(string dbcFileName, ILogger logger = null)
		{
			if (mDatabaseReference == null)
			{
				mDatabaseReference = new DbcDatabase();
			}

			mDatabaseReference.LoadFile(dbcFileName, logger);

			foreach (DbcMessage message in mDatabaseReference.Values)
			{
				Add(message.Identifier);
			}

			UpdateProperty("LoadedDatabases");
			UpdateProperty("AllMessages");
		}

		public IAsyncResult LoadAsync(string dbcFileName, Action onComplete, ILogger logger = null)
		{
			// ContinueWith runs onComplete even when Load throws, and the returned task does not
			// carry that exception.
			return Task.Factory.StartNew(() => { Load(dbcFileName, logger); })
						.ContinueWith(task => { onComplete?.Invoke(); });
		}

		public bool Add(J1939Message message)
		{
			// Duplicate identifiers are rejected before subscribing, so this collection attaches
			// at most one StatusChanged handler to a message.
			if (!mAllMessages.ContainsKey(message.Identifier.Identifier))
			{
				mAllMessages.Add(message.Identifier.Identifier, message);
				message.StatusChanged += OnMessageStatusChanged;
				mDispatcher.Invoke(() => { CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, message)); });
				return true;
			}
			return false;
		}

		public bool Add(int identifier)
		{
			if (Contains(identifier))
			{
				return false;
			}

			// Needs Load to have run, because the database reference starts null. Picks the first
			// DBC message whose decoded PGN equals the PGN of identifier; since GetPgn keeps bits
			// 8–15, a PDU1 identifier only matches an entry with the same destination byte.
			Dbc.DbcMessage databaseMessage = mDatabaseReference.Values.FirstOrDefault(msg => J1939Identifier.IsPgnMatch(J1939Identifier.GetPgn(msg.Identifier), identifier));

			if(databaseMessage != null)
			{ 
				return Add(databaseMessage.ToJ1939Message(identifier));
			}

			return false;
		}

        public bool Remove(J1939Message message)
		{
			if (Contains(message.Identifier.Identifier))
			{
				if (mAllMessages.Remove(message.Identifier.Identifier))
				{
					message.StatusChanged -= OnMessageStatusChanged;
					mOnlineMessages.Remove(message);
					mDispatcher.Invoke(() => { CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, message)); });
					return true;
				}
			}

			return false;
		}

		public bool Contains(int identifier)
		{
			return mAllMessages.ContainsKey(identifier);
		}

		public bool GetMessage(int identifier, out J1939Message message)
		{
			return mAllMessages.TryGetValue(identifier, out message);
		}

		public bool GetMessage(string name, out J1939Message message)
		{
			// Linear scan by ordinal name. With no match, FirstOrDefault yields a default pair
			// whose Value is null, so false is returned.
			message = mAllMessages.FirstOrDefault(msg => msg.Value.Name.Equals(name)).Value;
			return message != null;
		}

		public void Update(long time, int identifier, byte[] payload)
		{
			J1939Message message;
			// Frames with unknown identifiers are dropped; the long time is widened to the double
			// that Enqueue takes.
			if(mAllMessages.TryGetValue(identifier, out message))
			{
				message.Enqueue(time, payload);
			}
		}

		public void ClearMessages(bool includeSignals = true)
		{
			foreach (var item in mAllMessages)
			{
				item.Value.Clear(includeSignals);
			}
		}

		public void ClearMessage(int identifier, bool includeSignals = true)
		{
			J1939Message message;
			if (GetMessage(identifier, out message))
			{
				message.Clear(includeSignals);
			}
		}

        private void OnMessageStatusChanged(object sender, EventArgs e)
        {
			// Marshals to the dispatcher thread before the online list is read or changed.
			mDispatcher.Invoke(() =>
			{
				J1939Message message = sender as J1939Message;
				if (message.Status == J1939MessageStatus.Online)
				{
					if (!mOnlineMessages.Contains(message))
					{
						// Appends when the list is empty or the new name sorts at or after the
						// last one; otherwise the loop inserts before the first name that is not
						// smaller. With A, C, E and a new D, E sorts after D, the loop stops at
						// index 2, and the list becomes A, C, D, E. The loop always finds a slot,
						// because the last name is larger.
						bool insertBefore = mOnlineMessages.Count > 0 && mOnlineMessages.Last().Name.CompareTo(message.Name) > 0;

						if (!insertBefore)
						{
							mOnlineMessages.Add(message);
						}
						else
						{
							for (int i = 0; i < mOnlineMessages.Count; i++)
							{
								if (message.Name.CompareTo(mOnlineMessages[i].Name) <= 0)
								{
									mOnlineMessages.Insert(i, message);
									break;
								}
							}
						}
					}
				}
				else
				{
					if (mOnlineMessages.Contains(message))
					{
						mOnlineMessages.Remove(message);
					}
				}
            });
        }
        #endregion

        #region INotifyCollectionChanged
        public event NotifyCollectionChangedEventHandler CollectionChanged;
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		public void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
