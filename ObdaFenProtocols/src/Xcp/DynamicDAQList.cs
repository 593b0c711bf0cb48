using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

using ObdaFen.Protocols.Xcp.Interfaces;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Provides a list of xcp measurements to be logged to a single daq list.  Keeps track of
    /// the data bytes in the daq list and checks that each new measurement added will not
    /// exceed the max number of bytes allowed for the daq list.  Keeps track of the event
    /// channel that the daq list is assigned to and the currently selected options for the
    /// daq list.
    /// </summary>
    public class DynamicDAQList : ObservableCollection<IXCPDaqItem>, INotifyPropertyChanged
    {
        private DAQList mDAQList;
        private EventChannel mEventChannel;
        private DAQListStatus mStatus;
        private List<EventChannel> mEventChannels;

        private int mIdentificationFieldSize;
        private int mPriority;
        private bool mIsPidOffSupported;
        private int mPrescalar;
        /// <summary>
        /// One flag per byte slot, indexed [ODT, ODT entry]; true means the slot was taken during
        /// the last repack. It is cleared and refilled on every collection change, so it only
        /// reflects the current items.
        /// </summary>
        private bool[,] mBuffer;

        /// <summary>
        /// Event that is raised when a measurement is added or removed from
        /// the daq list.  Will notify that the list needs to be reprogrammed.
        /// </summary>
        public event EventHandler<XCPEventArgs> ListChanged;

        /// <summary>
        /// Event that is raised when a measurement fails to be added or removed
        /// from the daq list.
        /// </summary>
        public event EventHandler<XCPDAQListChangeFailureEventArgs> ListChangeFailure;

        /// <summary>
        /// Gets the event channels that the list is available on.
        /// </summary>
        public List<EventChannel> EventChannels
        {
            get { return mEventChannels; }
        }

        /// <summary>
        /// Gets or sets the event channel that the list is assigned to.
        /// </summary>
        public EventChannel EventChannel
        {
            get { return mEventChannel; }

            set
            {
                mEventChannel = value;

                // Fires even when the same channel is assigned again, because there is no equality
                // check; any assignment asks listeners to reprogram the list.
                if (ListChanged != null)
                {
                    ListChanged(this, new XCPEventArgs());
                }

                UpdateAllProperties();
            }
        }

        /// <summary>
        /// Gets the daq list number that this list represents.
        /// </summary>
        public int ListNumber
        {
            get { return mDAQList.ListNumber; }
        }

        /// <summary>
        /// Gets the formatted name of the daq list for display purposes.
        /// </summary>
        public string Name
        {
            get { return string.Format("DAQ List {0}", ListNumber); }
        }

        /// <summary>
        /// Gets whether the list has no measurements assigned.
        /// </summary>
        public bool IsEmpty
        {
            get { return !HasItems; }
        }

        /// <summary>
        /// Gets whether the list has been assigned any measurements.
        /// </summary>
        public bool HasItems
        {
            get { return this.Count > 0; }
        }

        /// <summary>
        /// Gets the number of currently allocated data (payload) bytes in the list.
        /// </summary>
        public int AllocatedDAQBytes
        {
            get
            {
                int total = 0;

                if (HasItems)
                {
                    foreach (var item in this)
                    {
                        // Each data element counts as one byte slot. For example, items of 4, 2
                        // and 1 give 7 allocated bytes.
                        total += item.NumberOfDataElements;
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Gets the number of free data (payload) bytes in the list.
        /// </summary>
        public int FreeDAQBytes
        {
            // This is a total, not a contiguous run. Two free bytes in each of two ODTs give 4
            // here, yet a 4-byte item is still refused because a run never spans ODTs.
            get { return MaxDAQBytes - AllocatedDAQBytes; }
        }

        /// <summary>
        /// Gets or sets the current status of the list.
        /// </summary>
        public DAQListStatus Status
        {
            get
            {
                // With no items this reports Empty whatever was stored. The stored status
                // reappears once items are added again.
                if (HasItems)
                {
                    return mStatus;
                }

                return DAQListStatus.Empty;
            }

            set
            {
                mStatus = value;
                UpdateProperty("Status");
            }
        }

        /// <summary>
        /// Gets the max number of ODTs allowed for this list.
        /// </summary>
        public int MaxODT
        {
            get { return mDAQList.MaxODT; }
        }

        /// <summary>
        /// Gets the max number of ODT entries allowed for each ODT in
        /// this list.  i.e. (Max payload bytes - PID byte)
        /// </summary>
        public int MaxODTEntries
        {
            get { return mDAQList.MaxODTEntries; }
        }

        /// <summary>
        /// Gets how full the list is as a percentage.
        /// </summary>
        public double PercentFull
        {
            get
            {
                // Guards against division by zero when the list description allows no ODTs or
                // entries.
                if (MaxDAQBytes > 0)
                {
                    // For example, 7 allocated of 21 gives 33.33.
                    return ((AllocatedDAQBytes * 100d) / MaxDAQBytes);
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the total number of data (payload) bytes allowed in this list.
        /// </summary>
        public int MaxDAQBytes
        {
            // For example, 3 ODTs of 7 entries give 21 payload bytes.
            get { return (mDAQList.MaxODT * mDAQList.MaxODTEntries); }
        }

        /// <summary>
        /// Gets or sets the size of the identification field in this daq list.
        /// </summary>
        public int IdentificationFieldSize
        {
            get { return mIdentificationFieldSize; }
            set { mIdentificationFieldSize = value; }
        }

        /// <summary>
        /// Gets whether PID off for this daq list is supported.
        /// </summary>
        public bool IsPIDOffSupported
        {
            get { return mIsPidOffSupported; }
        }

        /// <summary>
        /// Gets or sets the priority of this list.
        /// </summary>
        public int Priority
        {
            get { return mPriority; }
            set { mPriority = value; }
        }

        /// <summary>
        /// Gets or sets the prescalar value for this list i.e. how often it will DAQ on the
        /// assigned event channel.
        /// </summary>
        public int Prescalar
        {
            get { return mPrescalar; }
            // Clamped to 1..255, so 0 becomes 1 and 300 becomes 255.
            set { mPrescalar = Math.Max(1, Math.Min(value, 255)); }
        }

        /// <summary>
        /// Dynamic daq list constructor.
        /// </summary>
        /// <param name="daqList">The static daq list description from the A2L.</param>
        public DynamicDAQList(DAQList daqList, List<EventChannel> eventChannels)
        {
            // Must be assigned before the buffer is sized below, because MaxODT and MaxODTEntries
            // read through it.
            mDAQList = daqList;
            mStatus = DAQListStatus.Inactive;

            if (eventChannels == null || eventChannels.Count <= 0)
            {
                throw new ArgumentException("No available event channels for daq list: " + daqList.ListNumber);
            }

            mEventChannels = eventChannels;
            // Defaults to the first available channel until a configuration selects another.
            mEventChannel = eventChannels[0];

            mPrescalar = 1;
            mIdentificationFieldSize = 1;

            mIsPidOffSupported = false;
            mPriority = 0;

            // The buffer size is fixed here. Later changes to the list description do not resize
            // it.
            mBuffer = new bool[MaxODT, MaxODTEntries];

            // Every add or remove goes through this handler, which repacks all items.
            CollectionChanged += new NotifyCollectionChangedEventHandler(OnCollectionChanged);
        }

        /// <summary>
        /// Adds an Xcp measurement to the list.
        /// </summary>
        /// <param name="daqItem">Measurement to add.</param>
        public void Add(IXCPDaqItem daqItem)
        {
            // When no slot fits, the item is not added and ListChangeFailure tells why.
            if (CanAllocate(daqItem))
            {
                base.Add(daqItem);
            }
            else if (ListChangeFailure != null)
            {
                ListChangeFailure(this, new XCPDAQListChangeFailureEventArgs(daqItem.NumberOfDataElements < mBuffer.GetUpperBound(1) + 1
                    ? DAQListChangeFailure.NoAvailableODTEntry : DAQListChangeFailure.ElementTooLarge, daqItem as IXCPVariable));
            }
        }

        /// <summary>
        /// Finds all ODTs in the list that have allocations.
        /// </summary>
        /// <param name="active">All active ODTs in the list.</param>
        /// <returns>True if any active ODTs were found.</returns>
        public bool GetAllActiveODT(out List<int> active)
        {
            active = new List<int>();

            if (this.Count > 0)
            {
                foreach (var daqItem in this)
                {
                    // Keeps each ODT once, in the order first met in the collection, not sorted.
                    if (!active.Contains(daqItem.ODT))
                    {
                        active.Add(daqItem.ODT);
                    }
                }
            }

            return active.Count > 0;
        }

        /// <summary>
        /// Gets all entries in the list that are in the specified ODT.
        /// </summary>
        /// <param name="odt">The target ODT to search for allocations.</param>
        /// <param name="entries">All the allocations found in the target ODT.</param>
        /// <returns>True if entires were found in the specified ODT.</returns>
        public bool GetODTEntries(int odt, out IEnumerable<IXCPDaqItem> entries)
        {
            var temp = new List<IXCPDaqItem>();

            if (this.Count > 0)
            {
                foreach (var daqItem in this)
                {
                    if (daqItem.ODT == odt)
                    {
                        temp.Add(daqItem);
                    }
                }

                // Sort entries so that the byte with the lowest entry is first
                temp.Sort(delegate(IXCPDaqItem x1, IXCPDaqItem x2)
                {
                    // Orders by entry index so callers get the ODT's bytes in transmit order.
                    return x1.ODTEntry.CompareTo(x2.ODTEntry);
                });
            }

            entries = temp;
            return temp.Count > 0;
        }

        /// <summary>
        /// Only checks against the current buffer and reserves nothing. Packing happens later in
        /// SetDAQMessagePointers.
        /// </summary>
        public bool CanAllocate(IXCPDaqItem daqItem)
        {
            // An item must be strictly smaller than one ODT's entry count. One that would fill a
            // whole ODT is refused. A zero-size item passes as soon as any slot is free.
            var dataBytes = daqItem.NumberOfDataElements;
            var maxODT = mBuffer.GetUpperBound(0) + 1;
            var maxODTEntry = mBuffer.GetUpperBound(1) + 1;
            var finalODTEntryLimit = 0;

            // No need to check out if payload is > ODT max
            if (dataBytes < maxODTEntry)
            {
                for (int odt = 0; odt < maxODT; odt++)
                {
                    for (int odtEntry = 0; odtEntry < maxODTEntry; odtEntry++)
                    {
                        if (!mBuffer[odt, odtEntry])
                        {
                            finalODTEntryLimit = 0;

                            for (int reserveDataspace = odtEntry; reserveDataspace < maxODTEntry; reserveDataspace++)
                            {
                                // The run stops at the first taken slot or at the end of this ODT.
                                // It never continues into the next ODT.
                                if (mBuffer[odt, reserveDataspace] || finalODTEntryLimit == dataBytes)
                                {
                                    break;
                                }

                                finalODTEntryLimit++;
                            }

                            // For example, with 7 entries per ODT and entries 0-3 taken, a 4-byte
                            // item finds only 3 free slots from entry 4, so it fits at entry 0 of
                            // the next ODT.
                            if (finalODTEntryLimit == dataBytes)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a list of what index's are used.
        /// </summary>
        public List<int> GetAllocatedEntries()
        {
            var allocated = new List<int>();

            foreach (var daqItem in this)
            {
                for (int i = 0; i < daqItem.NumberOfDataElements; i++)
                {
                    // The flat index is ODT * MaxODTEntries + entry. For example, with 7 entries
                    // per ODT, a 2-byte item at ODT 2, entry 3 yields 17 and 18.
                    allocated.Add(daqItem.ODT * MaxODTEntries + daqItem.ODTEntry + i);
                }
            }

            return allocated;
        }

        /// <summary>
        /// Gets the configuration of this list.
        /// </summary>
        /// <returns>The current configuration of this list.</returns>
        public DynamicDAQListConfiguration GetCurrentConfiguration()
        {
            return new DynamicDAQListConfiguration(Name, EventChannel.Name, Priority, Prescalar);
        }

        /// <summary>
        /// Updates this list with the values from the configuration given.
        /// </summary>
        /// <param name="config">The configuration to apply to this list.</param>
        public void SetConfiguration(DynamicDAQListConfiguration config)
        {
            // Update event channel
            foreach (EventChannel channel in EventChannels)
            {
                // The name match is case-sensitive. If several channels match, the last one wins,
                // and each match raises ListChanged. If none matches, the channel is left
                // unchanged.
                if (channel.Name.Equals(config.EventChannel))
                {
                    EventChannel = channel;
                }
            }

            // The Priority setter raises no notification, and Prescalar is clamped to 1..255,
            // hence the explicit updates below.
            this.Priority = config.Priority;
            this.Prescalar = config.Prescalar;
            
            UpdateProperty("EventChannel");
            UpdateProperty("Prescalar");
            UpdateProperty("Priority");
        }

        /// <summary>
        /// Event called anytime a daq item is added or removed from the list.
        /// Also, this notifies the ui so the PropertyGrid will be updated.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are cleared before new ones are linked, so an item that is both removed
            // and re-added ends up pointing at this list.
            if (e.OldItems != null)
            {
                foreach (IXCPDaqItem item in e.OldItems)
                {
                    item.DaqList = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (IXCPDaqItem item in e.NewItems)
                {
                    item.DaqList = this;
                }
            }

            // Any change repacks every item, so existing items may move to a different ODT, entry
            // or PID.
            SetDAQMessagePointers();
        }

        /// <summary>
        /// Clears the buffer that is used to make sure data has an originating
        /// entry below the max payload bytes for the daq list.
        /// </summary>
        private void ClearBuffer()
        {
            var maxODT = mBuffer.GetLength(0);
            var maxODTEntry = mBuffer.GetLength(1);

            for (int row = 0; row < maxODT; row++)
            {
                for (int col = 0; col < maxODTEntry; col++)
                {
                    mBuffer[row, col] = false;
                }
            }
        }

        /// <summary>
        /// Sets the PID, odt, and odt entry for all of the daq items
        /// in this daq list.
        /// </summary>
        private void SetDAQMessagePointers()
        {
            // Packing restarts from an empty buffer each time. Items whose size is not 4, 2 or 1
            // are never placed. An item for which no slot is found keeps its previous PID, ODT and
            // entry.
            ClearBuffer();

            // Find where to put these values
            int odt;
            int entry;

            // First put in 4 byte words
            foreach (IXCPDaqItem daqItem in this)
            {
                // Larger items are placed first so they claim contiguous runs before 1- and 2-byte
                // items fill the gaps.
                if (daqItem.NumberOfDataElements == 4)
                {
                    if (NextAvailableSlot(out odt, out entry, 4, ref mBuffer, daqItem))
                    {
                        // The PID follows the ODT. For example, FirstPID 5 and ODT 2 give PID 7.
                        daqItem.PID = mDAQList.FirstPID + odt;
                        daqItem.ODT = odt;
                        daqItem.ODTEntry = entry;
                        // Every item gets the same start byte, the identification field size,
                        // whatever its entry.
                        daqItem.StartByte = IdentificationFieldSize;
                    }
                }
            }

            // Second put in 2 byte words
            foreach (IXCPDaqItem daqItem in this)
            {
                if (daqItem.NumberOfDataElements == 2)
                {
                    if (NextAvailableSlot(out odt, out entry, 2, ref mBuffer, daqItem))
                    {
                        daqItem.PID = mDAQList.FirstPID + odt;
                        daqItem.ODT = odt;
                        daqItem.ODTEntry = entry;
                        daqItem.StartByte = IdentificationFieldSize;
                    }
                }
            }

            // Last put in 1 byte words
            foreach (IXCPDaqItem daqItem in this)
            {
                if (daqItem.NumberOfDataElements == 1)
                {
                    if (NextAvailableSlot(out odt, out entry, 1, ref mBuffer, daqItem))
                    {
                        daqItem.PID = mDAQList.FirstPID + odt;
                        daqItem.ODT = odt;
                        daqItem.ODTEntry = entry;
                        daqItem.StartByte = IdentificationFieldSize;
                    }
                }
            }

            // Raised once per repack, after all items have been placed.
            if (ListChanged != null)
            {
                ListChanged(this, new XCPEventArgs());
            }
        }

        /// <summary>
        /// Given the number of bytes, find the next available space in the
        /// buffer to transmit them.
        /// </summary>
        /// <param name="odt">The column back to the initial odt in the list.</param>
        /// <param name="odtEntry">The row back to the intial odt entry in the odt.</param>
        /// <param name="numberOfDataElements">The size of the payload.</param>
        /// <param name="buffer">An array used to track space taken by payloads.</param>
        /// <param name="daqItem">The measurement that is requesting space.</param>
        /// <returns>True if there are enough space in the list for the payload.</returns>
        private bool NextAvailableSlot(out int odt, 
            out int odtEntry, int numberOfDataElements, 
            ref bool[,] buffer, IXCPDaqItem daqItem)
        {
            odt = 0;
            odtEntry = 0;

            var maxOdt = buffer.GetUpperBound(0) + 1;
            var maxOdtEntry = buffer.GetUpperBound(1) + 1;
            var finalEntry = 0;

            // Uses the same strict size limit and first-fit scan as CanAllocate, but this one also
            // marks the run as taken.
            if (numberOfDataElements < maxOdtEntry)
            {
                for (int currOdt = 0; currOdt < maxOdt; currOdt++)
                {
                    for (int currOdtEntry = 0; currOdtEntry < maxOdtEntry; currOdtEntry++)
                    {
                        if (!buffer[currOdt, currOdtEntry])
                        {
                            // Find where the final entry will be according to the size of the allocation request
                            finalEntry = 0;

                            for (int reserveDataspace = currOdtEntry; reserveDataspace < maxOdtEntry; reserveDataspace++)
                            {
                                if (buffer[currOdt, reserveDataspace] || finalEntry == numberOfDataElements)
                                {
                                    break;
                                }

                                finalEntry++;
                            }

                            // if final entry is available, then update the buffer
                            if (finalEntry == numberOfDataElements)
                            {
                                // Marking here stops later, smaller items in the same repack from
                                // overlapping this run.
                                for (int mark = currOdtEntry; mark < currOdtEntry + numberOfDataElements; mark++)
                                {
                                    buffer[currOdt, mark] = true;
                                }

                                odt = currOdt;
                                odtEntry = currOdtEntry;

                                return true;
                            }
                        }
                    }
                }
            }

            // On failure both outputs are 0, which is also a valid slot, so callers must check the
            // return value.
            return false;
        }

        #region PropertyGrid Specific

        /// <summary>
        /// Called anytime a property is updated.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Updates the named property for the property grid.
        /// </summary>
        /// <param name="property">The property to update.</param>
        public void UpdateProperty(string property)
        {
            // Property names are passed as strings and must match the public property names
            // exactly, or the grid will not refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Update all properties for the property grid.
        /// </summary>
        public void UpdateAllProperties()
        {
            UpdateProperty("ListNumber");
            UpdateProperty("EventChannel");
            UpdateProperty("Count");
            UpdateProperty("Status");
            UpdateProperty("MaxODT");
            UpdateProperty("PercentFull");
            UpdateProperty("Priority");
        }

        #endregion
    }
}
