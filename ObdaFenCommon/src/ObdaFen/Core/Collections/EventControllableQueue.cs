/*
 * Buffers keyed samples in two stages for event-triggered capture. While the pre stage is active,
 * Enqueue keeps a rolling window of the most recent PreBufferSize items and drops the oldest.
 * After SwitchToPostBuffer, items go to the post buffer until PostBufferSize is reached, and later
 * ones are discarded. GetData copies the pre items followed by the post items into one array, and
 * Reset empties both buffers and returns to the pre stage. Every buffer change runs under
 * mSyncRoot, and count and progress notifications are raised only when a caller invokes
 * UpdateStatusProperties.
 */
using ObdaFen.Common.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ObdaFen.Core.Collections
{

	public class EventControllableQueue<TKey, TValue> : INotifyPropertyChanged
	{

		#region Properties

		/// <summary>
		/// Null means no limit, so the pre stage keeps every item. Setting a size also flags both
		/// queues to release spare capacity at the next Reset.
		/// </summary>
		public int? PreBufferSize { 
			get
			{
				return mPreBufferSize;
			}
			set
			{
				mPreBufferSize = value;
				mTrimOnNextReset = true;

				UpdateProperty("PreBufferSize");
			}
		}
		/// <summary>
		/// Null means the post stage never fills. Like PreBufferSize, setting it flags both queues
		/// for TrimExcess at the next Reset.
		/// </summary>
		public int? PostBufferSize
		{
			get
			{
				return mPostBufferSize;
			}
			set
			{
				mPostBufferSize = value;
				mTrimOnNextReset = true;

				UpdateProperty("PostBufferSize");
			}
		}

		public int PreBufferCount
		{
			get { 
				return mPreBuffer.Count; 
			}
		}
		public int PostBufferCount {
			get { 
				return mPostBuffer.Count;
			}
		}
		public int Count
		{
			get
			{
				return mPreBuffer.Count + mPostBuffer.Count;
			}
		}

		public bool IsPreBufferActive
		{
			get { 
				return mIsPreBufferActive;
			}
			private set
			{
				mIsPreBufferActive = value;

				UpdateProperty("IsPreBufferActive");
				UpdateProperty("IsPostBufferActive");
			}
		}
		public bool IsPostBufferActive { 
			get
			{
				return !mIsPreBufferActive;
			}
		}
		/// <summary>
		/// False whenever PostBufferSize is null, so an unbounded post stage keeps accepting items.
		/// </summary>
		public bool IsFull { 
			get
			{
				return mPostBufferSize.HasValue && mPostBuffer.Count >= mPostBufferSize.Value;
			}
		}

		/// <summary>
		/// Maps the pre stage onto 0 to 0.5 and the post stage onto 0.5 to 1. With PreBufferSize
		/// 100 and 40 items it gives 0.2; with PostBufferSize 200 and 50 items it gives 0.625.
		/// Returns null when the active stage has no size.
		/// </summary>
		public double? Progress { 
			get
			{
				if (mIsPreBufferActive)
				{
					if (mPreBufferSize.HasValue)
						return 0.5 * ((double)mPreBuffer.Count / (double)mPreBufferSize.Value);
				}
				else
				{
					if (mPostBufferSize.HasValue)
						return 0.5 + 0.5 * ((double)mPostBuffer.Count / (double)mPostBufferSize.Value);
				}

				return null;
			}
		}

		public bool IsEnabled {
			get { 
				return mIsEnabled;
			}
			set
			{
				mIsEnabled = value;

				UpdateProperty("IsEnabled");
			}
		}

		public ObservableCollection<ControllableEventGroup> AvailableEventGroups
		{
			get
			{
				return mAvailableEventGroups;
			}
			set
			{
				mAvailableEventGroups = value;

				UpdateProperty("AvailableEventGroups");
			}
		}

		public ControllableEventGroup EventGroup
		{
			get
			{
				return mEventGroup;
			}
			set
			{
				mEventGroup = value;

				UpdateProperty("EventGroup");
			}
		}

		#endregion //Properties
		#region Fields

		private int? mPreBufferSize, mPostBufferSize;
		private bool mIsPreBufferActive, mTrimOnNextReset, mIsEnabled;

		private Queue<KeyValuePair<TKey, TValue>> mPreBuffer, mPostBuffer;

		private object mSyncRoot;

		ObservableCollection<ControllableEventGroup> mAvailableEventGroups;
		ControllableEventGroup mEventGroup;

		#endregion //Fields
		#region Constructors

		public EventControllableQueue()
		{
			mPreBufferSize = null;
			mPostBufferSize = null;
			mIsPreBufferActive = true;

			mPreBuffer = new Queue<KeyValuePair<TKey, TValue>>();
			mPostBuffer = new Queue<KeyValuePair<TKey, TValue>>();
	
			mSyncRoot = new object();
			mIsEnabled = true;
		}

		#endregion //Constructors
		#region Methods
		/// <summary>
		/// Raises no property notifications; bound views refresh only through
		/// UpdateStatusProperties.
		/// </summary>
		public void Reset()
		{
			lock (mSyncRoot)
			{
				mPreBuffer.Clear();
				mPostBuffer.Clear();

				// TrimExcess runs only after a size was set, so repeated captures with unchanged
				// sizes keep their allocated capacity.
				if (mTrimOnNextReset)
				{
					mPreBuffer.TrimExcess();
					mPostBuffer.TrimExcess();
				}

				mIsPreBufferActive = true;

				mTrimOnNextReset = false;
			}
		}
		public void Enqueue(TKey key, TValue value)
		{
			if (!mIsEnabled)
				return;

			lock(mSyncRoot)
			{
				if (mIsPreBufferActive)
				{
					// Rolling window: with PreBufferSize 3 and items a, b, c queued, enqueuing d
					// drops a. A size of 0 makes Dequeue run on an empty queue, which throws
					// InvalidOperationException.
					if (mPreBuffer.Count >= (mPreBufferSize ?? int.MaxValue))
						mPreBuffer.Dequeue();

					mPreBuffer.Enqueue(new KeyValuePair<TKey, TValue>(key, value));
				}
				else if (!IsFull)
				{
					if (mPostBuffer.Count >= (mPostBufferSize ?? int.MaxValue))
						mPostBuffer.Dequeue();

					mPostBuffer.Enqueue(new KeyValuePair<TKey, TValue>(key, value));
				}
			}
		}
		/// <summary>
		/// Returns a fresh array, so later Enqueue calls do not alter data already handed out. Pre
		/// items come first in arrival order, then post items. Returns false with null data when
		/// both buffers are empty.
		/// </summary>
		public bool GetData(out IEnumerable<KeyValuePair<TKey, TValue>> data)
		{
			lock (mSyncRoot)
			{
				if (PreBufferCount > 0 || PostBufferCount > 0)
				{
					var temp = new KeyValuePair<TKey, TValue>[PreBufferCount + PostBufferCount];
					var loopSize = PreBufferCount;
					var postBufferIndexOffset = loopSize;

					for (int i = 0; i < loopSize; ++i)
						temp[i] = mPreBuffer.ElementAt(i);

					loopSize = PostBufferCount;
					for (int i = 0; i < loopSize; ++i)
						temp[i + postBufferIndexOffset] = mPostBuffer.ElementAt(i);

					data = temp;
					return true;
				}
			}

			data = null;
			return false;
		}
		public void SwitchToPostBuffer()
		{
			lock (mSyncRoot)
			{
				// Writes the field rather than the property, so no IsPreBufferActive notification
				// is raised here.
				mIsPreBufferActive = false;
			}
		}

		public void UpdateStatusProperties()
		{
			UpdateProperty("Progress");
			UpdateProperty("IsFull");
			UpdateProperty("PreBufferCount");
			UpdateProperty("PostBufferCount");
			UpdateProperty("Count");
			UpdateProperty("IsPostBufferActive");
		}
		#endregion //Methods
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#region UpdateProperty

		private void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion //UpdateProperty
		#endregion //INotifyPropertyChanged Members

	}

}
