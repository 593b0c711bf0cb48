/*
 * Holds one J1939 message definition: its identifier, its list of signals, an online/offline
 * status and a queue of timestamped payloads for logging. Enqueue is the receive path. It feeds
 * every signal, then keeps every Decimate-th payload in the queue, but only while LogActive is set
 * and ViewOnly is cleared; a consumer drains the queue with Dequeue or Peek. The first payload
 * after construction or Clear switches the status to Online and raises StatusChanged, which an
 * owning collection can use to track online messages. Queue operations share a lock on the
 * instance, and UpdateStatus raises the property notices that Enqueue leaves out.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Protocols.J1939
{
	public class J1939Message : INotifyPropertyChanged, IEnumerable<J1939Signal>
    {
		#region Events
		/// <summary>
		/// Raised by every Status assignment made through the property; when that comes from
		/// Enqueue or Clear, it is raised inside the instance lock.
		/// </summary>
		public event EventHandler<EventArgs> StatusChanged;
		#endregion

		#region Members
		private string mName;

        private J1939Identifier mIdentifier;
		private J1939MessageStatus mStatus;

        /// <summary>
        /// Logged (time, payload) pairs; each tuple keeps the same array reference that Enqueue
        /// received.
        /// </summary>
        private Queue<Tuple<double, byte[]>> mPayloads;
        private List<J1939Signal> mSignals;
        private bool mLogActive;
        private bool mViewOnly;
        /// <summary>
        /// mDecimate is the keep-one-in-N setting, and mSampleCounter counts down to the next
        /// payload to keep.
        /// </summary>
        private int mDecimate;
        private int mSampleCounter;
		/// <summary>
		/// Latest payload seen while logging, or the shared empty array after a reset.
		/// </summary>
		private byte[] mRecentPayload;
		private bool mIsMultipacketMessage;
		private int mPacketSize;
		#endregion

		#region Properties
		public string Name
		{ get { return mName; } }

		public J1939MessageStatus Status
		{
			get { return mStatus; }
			// Raises change notices for Status and IsOnline, then StatusChanged, all on the
			// calling thread.
			private set
			{
				mStatus = value;
				UpdateProperty("Status");
				UpdateProperty("IsOnline");
				StatusChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool IsOnline => mStatus == J1939MessageStatus.Online;

		public J1939Identifier Identifier
		{ get { return mIdentifier; } }

		public int SignalCount
		{ get { return mSignals.Count; } }

        public int Count
        { get { return (mPayloads != null) ? mPayloads.Count : 0; } }

		public byte[] RecentPayload
		{ get { return mRecentPayload; } }

		public IEnumerable<J1939Signal> Signals
		{ get { return mSignals; } }

		public bool ViewOnly
		{
			get { return mViewOnly; }
			set
			{
				mViewOnly = value;
				UpdateProperty("ViewOnly");
			}
		}

		public int Decimate
		{
			get { return mDecimate; }
			set
			{
				// Values below 1 become 1, which keeps every payload; the countdown restarts so
				// the new rate applies from the next payload.
				mDecimate = Math.Max(1, value);
				mSampleCounter = mDecimate;
				UpdateProperty("Decimate");
			}
		}

		public bool LogActive
		{
			get { return mLogActive; }
			set
			{
				mLogActive = value;
				UpdateProperty("LogActive");
			}
		}

		public bool IsMultipacketMessage
		{
			get { return mIsMultipacketMessage; }
			private set
			{
				mIsMultipacketMessage = value;
				UpdateProperty("IsMultipacketMessage");
			}
		}

		public int PacketSize
		{
			get { return mPacketSize; }
			private set
			{
				mPacketSize = value;
				UpdateProperty("PacketSize");
			}
		}

        public IEnumerable<Tuple<double, byte[]>> Values
        { get { return mPayloads; } }
        #endregion

		#region Methods
		public J1939Message(string name, J1939Identifier identifier, IEnumerable<J1939Signal> signals = null)
        {
            mName = name;
			mIdentifier = identifier;

			mLogActive = false;

            mPayloads = null;

            //make sure our initial state is offline. 
            mStatus = J1939MessageStatus.Offline;
            // ViewOnly starts true, so nothing is queued until a caller clears it and sets
            // LogActive.
            mViewOnly = true;

            //Decimation control
            mDecimate = 1;
            mSampleCounter = mDecimate;

            // The list is always a new copy, so later changes to the passed sequence do not reach
            // it.
            if (signals != null && signals.Count() > 0)
            {
                mSignals = new List<J1939Signal>(signals);
            }
            else
            {
                mSignals = new List<J1939Signal>();
            }

            mPayloads = new Queue<Tuple<double, byte[]>>();

			// Sets PacketSize and IsMultipacketMessage from the initial signals.
			mRecentPayload = EmptyPayload;
			UpdateIsMultipacketMessage();
        }

        public void Enqueue(double time, byte[] payload)
        {
            lock (this)
            {
                //always add measurements to signals. 
                foreach (J1939Signal signal in mSignals)
                {
                    // Signals receive every payload, whatever the logging, view-only or decimation
                    // settings.
                    signal.Add(time, payload);
                }

                if (mLogActive)
                {
					mRecentPayload = payload;

					// The decrement runs before the view-only test, so while ViewOnly is set the
					// counter keeps falling, and the first payload after clearing it is queued at
					// once. With Decimate 3 the counter goes 2, 1, 0: the third payload is queued
					// and the counter resets to 3.
					if (--mSampleCounter <= 0 && !mViewOnly)
                    {
                        mPayloads.Enqueue(new Tuple<double, byte[]>(time, payload));
                        mSampleCounter = mDecimate;
                    }
                }

                //signal that the message is online. 
                if (mStatus == J1939MessageStatus.Offline)
                {
                    // Only the Offline to Online step raises StatusChanged; later payloads leave
                    // the status as it is.
                    Status = J1939MessageStatus.Online;
                }
            }
        }

        public bool Dequeue(out double time, out byte[] payload)
        {
            lock (this)
            {
                if (mPayloads != null && mPayloads.Count > 0)
                {
                    Tuple<double, byte[]> entry = mPayloads.Dequeue();
                    time = entry.Item1;
                    payload = entry.Item2;
                    // RecentPayload is reset and Count is announced only when this call empties
                    // the queue.
                    if (Count == 0)
                    {
						mRecentPayload = EmptyPayload;
						UpdateProperty("Count");
                    }
                    return true;
                }
            }
            //set this to known (invalid) state if we aren't successful
            time = 0;
            payload = null;
            return false;
        }

        /// <summary>
        /// Works like Dequeue but leaves the entry queued and raises no notice.
        /// </summary>
        public bool Peek(out double time, out byte[] payload)
        {
            lock (this)
            {
                if (mPayloads != null && mPayloads.Count > 0)
                {
                    Tuple<double, byte[]> entry = mPayloads.Peek();
                    time = entry.Item1;
                    payload = entry.Item2;
                    return true;
                }
            }
            //set this to known (invalid) state if we aren't successful
            time = 0;
            payload = null;
            return false;
        }

        public void Clear(bool includeSignals = true)
        {
            lock (this)
            {
                // Goes through the property so StatusChanged fires, and the next Enqueue can bring
                // the message Online again.
                Status = J1939MessageStatus.Offline;

                if (mPayloads != null)
                {
                    mPayloads.Clear();
                    // TrimExcess releases the spare capacity the queue built up during a long log.
                    mPayloads.TrimExcess();
                }

				mRecentPayload = EmptyPayload;
				// Restarts decimation so the Decimate-th payload after clearing is the first one
				// queued.
				mSampleCounter = mDecimate;
				UpdateProperty("Count");

                if (includeSignals)
                {
                    foreach (var item in mSignals)
                    {
                        item.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Enqueue raises no notices for Count, LogActive or RecentPayload, so a caller runs this
        /// to refresh bindings; enumerating this walks the signals.
        /// </summary>
        public void UpdateStatus(bool updateSignalStatus = true)
        {
            UpdateProperty("Count");
            UpdateProperty("LogActive");
			UpdateProperty("RecentPayload");

			if (updateSignalStatus)
			{
				foreach (var item in this)
				{
					item.UpdateStatus();
				}
			}
        }

        public J1939Signal GetSignalByNameOrDefault(string name)
        {
            if (mSignals != null && !string.IsNullOrEmpty(name))
            {
                foreach (var signal in mSignals)
                {
                    // string.Equals here is ordinal and case-sensitive, and the first match wins.
                    if (signal.Name.Equals(name))
                    {
                        return signal;
                    }
                }
            }

            return null;
        }

        public void AppendSignals(IEnumerable<J1939Signal> signals)
        {
            foreach (var item in signals)
            {
                // List.Contains uses the signal type's equality, so signals equal by that test are
                // not added twice; PacketSize is recomputed afterwards.
                if (!mSignals.Contains(item))
                {
                    mSignals.Add(item);
                }
            }

			UpdateIsMultipacketMessage();
		}

        public void AppendSignal(J1939Signal signal)
        {
            if (!mSignals.Contains(signal))
            {
                mSignals.Add(signal);
            }

			UpdateIsMultipacketMessage();
		}

        public override string ToString()
        {
            return string.Format("{0} (0x{1:X8}) - {2} Signals - [{3}]", mName, mIdentifier.Identifier, SignalCount, Count);
        }

		private void UpdateIsMultipacketMessage()
		{
			if (mSignals.Count > 0)
			{
				// Size is the highest last byte index over all signals plus one. A signal ending
				// at index 11 gives 12 bytes, more than the 8 of a single CAN frame, so the
				// message counts as multipacket.
				PacketSize = mSignals.Max(signal => signal.Position.LastByteIndex) + 1;
				IsMultipacketMessage = PacketSize > 8;
			}
			else
			{
				IsMultipacketMessage = false;
				PacketSize = 0;
			}
		}        
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		private void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region IEnumerable<J1939Signal>
		public IEnumerator<J1939Signal> GetEnumerator()
		{
			// Enumeration runs over the live signal list, not a copy.
			return Signals.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Static Members
		/// <summary>
		/// One zero-length array shared by all instances and used whenever no recent payload is
		/// held.
		/// </summary>
		private static byte[] EmptyPayload = new byte[] { };
		#endregion
	}
}
