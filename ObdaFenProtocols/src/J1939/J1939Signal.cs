using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using ObdaFen.Common.Events;
using ObdaFen.Common.Interfaces;
using ObdaFen.Common.Collections;
using ObdaFen.Core.Collections;

namespace ObdaFen.Protocols.J1939
{
    /// <summary>
    /// A class for managing a single SPN signal transmitted via J1939 CAN.
    /// </summary>
    public class J1939Signal : INotifyPropertyChanged,
        IVisualization<double, double>,
        IDisposable,
        IEventMonitorable<double, double>,
        IEventControllable<double, double>,
        IDataModifiableAndExportable<double, double>
    {
        #region Private Fields

        private J1939Message mOwner;                            // Reference to the message this signal belongs to
        private string mName;                                   // Name of the signal
        private string mComment;                                // Inline documentation
        private string mUnits;                                  // Engineering units
        private int mSpn;                                       // SPN number
        private J1939SpnPosition mSpnPosition;                  // SPN location within the PGN
        private J1939SignalStatus mStatus;                      // Parameter specific status
        private double mMinimum;                                // Minimum value
        private double mMaximum;                                // Maximum value
        private double mGain;                                   // Gain -- real_val = gain * int_val + offset
        private double mOffset;                                 // Offset
        private List<KeyValuePair<double, double>> mValues;     // Time and value
        /// <summary>
        /// Updated by every Add call, even while logging is off, so RecentValue and GetLatestData
        /// keep following the bus.
        /// </summary>
        private KeyValuePair<double, double> mLiveValue;        // Live (latest) value regardless of whether the signal is enabled or in view only mode
        private bool mIsEnabled;                                // Is logging enabled
        private bool mViewOnly;                                 // View only flag
        private int mInterval;                                  // Elapsed time since the last added sample (time stamp resolution of the vehicle ECU)
        private int mDecimate;                                  // Sub-sampling ratio
        /// <summary>
        /// Counts down from mDecimate; the payload that finds it at 1 or below is interpreted and
        /// the count restarts.
        /// </summary>
        private int mSampleCounter;                             // Sub-sampling counter
        /// <summary>
        /// Set on the calling thread before the worker is queued, and cleared by the worker once
        /// the queue is found empty.
        /// </summary>
        private bool mBusyUpdatingVisualization;                // Thread-Safe flag for tracking the completion of the visualizer update tasks
        /// <summary>
        /// Filled by Add and drained by the thread-pool worker started in UpdateVisualizationAsync.
        /// </summary>
        private DualSwitchAndHoldQueue<double, double> mVisualizationQueue;     // Thread-Safe queue for holding the data until a visualizer update can be issued
        private EventControllableQueue<double, double> mEventControlledQueue;   // Thread-Safe queue for managing an event-controlled data record
        /// <summary>
        /// While set, every interpreted value also goes to mEventControlledQueue, and
        /// ControlEventHandler acts on group actions.
        /// </summary>
        private bool mIsEventControllable;                      // Indicates this signal can be event-controlled
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets the parent J1939 Message class instance.
        /// </summary>
        public J1939Message Owner => mOwner;

        // NOTE: For computational efficiency, fields that change
        // live during a trip are not individually notified. Those properties can 
        // be updated in GUI by calling UpdateStatus() periodically. It is up to
        // the caller to decide what pace they want the UI to update, with higher
        // update rates increasing overhead.


        /// <summary>
        /// Gets the signal name.
        /// </summary>
        public string Name => mName;

        /// <summary>
        /// Gets or sets a bool that indicates if this signal should be sampled
        /// on the next new payload.
        /// </summary>
        public bool IsEnabled
        {
            get => mIsEnabled;
            set
            {
                // IsEnabled gates storage, Interval, the chart feed and NewDataAvailable in Add.
                // Interpret also clears the field directly on a payload mismatch, and that path
                // raises no change notification.
                mIsEnabled = value;
                UpdateProperty(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a bool that indicates if this signal should stop collecting
        /// data. Because defining the message and signal collection is expensive,
        /// we can avoid destroying/recreating the registry between consecutive vehicle
        /// trips. This approach trades off the memory impact.
        /// </summary>
        public bool ViewOnly
        {
            get => mViewOnly;
            set
            {
                // ViewOnly only stops storage in Add. While IsEnabled is set, charting, Interval,
                // the event queue and NewDataAvailable keep running.
                mViewOnly = value;
                UpdateProperty(nameof(ViewOnly));
            }
        }


        /// <summary>
        /// Gets or sets the decimate ratio. I.e., the number of samples to skip for each sample
        /// that is logged. When the ratio is 0 or 1 (negative values are invalid), the sampling
        /// rate is equal to the CAN interface reception rate.
        /// </summary>
        public int Decimate
        {
            get => mDecimate;
            set
            {
                // Values below 1 are clamped, so 0 and -5 both mean every payload is interpreted.
                mDecimate = Math.Max(1, value);
                // The countdown restarts, so with a ratio of 3 the 3rd, 6th and 9th payloads after
                // the change are interpreted.
                mSampleCounter = mDecimate;
                UpdateProperty(nameof(Decimate));
            }
        }

        /// <summary>
        /// Returns a descriptive text for this signal definition.
        /// </summary>
        public string Comment => mComment;


        /// <summary>
        /// Gets a string that describes the engineering units for the signal value.
        /// </summary>
        public string Units => mUnits;


        /// <summary>
        /// Gets the SPN number used to identify this signal.
        /// </summary>
        public int Spn => mSpn;


        /// <summary>
        /// Returns a flag that defines the current status of the signal.
        /// </summary>
        public J1939SignalStatus Status => mStatus;


        /// <summary>
        /// Returns a bool indicating whether the signal is valid. If this property returns
        /// false, then either the signal is not available or it encountered an error recently.
        /// To get the value of the Status property, check the RecentValue property.
        /// </summary>
        public bool IsValid => mStatus == J1939SignalStatus.Valid;


        /// <summary>
        /// Returns a bool indicating whether the signal has a not available status.
        /// </summary>
        public bool IsNotAvailable => mStatus == J1939SignalStatus.NotAvailable;


        /// <summary>
        /// Gets the zero-based start byte index for this signal within the parent
        /// CAN message protocol data unit (PDU).
        /// </summary>
        public int StartByte => mSpnPosition.StartByte;


        /// <summary>
        /// Gets the zero-based start position for this signal within the start
        /// byte of the parent CAN message protocol data unit (PDU).
        /// </summary>
        public int StartBit => mSpnPosition.StartBit;


        /// <summary>
        /// Gets the bit width (or length) of the signal within the payload. The
        /// length is defined based on the physical start byte and bit indices. The
        /// S notation that is sometimes used to represent a signal is inaccurate.
        /// </summary>
        public int BitWidth => mSpnPosition.BitWidth;


        /// <summary>
        /// Returns a descriptor of the location of the SPN signal within the payload.
        /// </summary>
        public J1939SpnPosition Position => mSpnPosition;


        /// <summary>
        /// Returns the design minimum value of the signal.
        /// </summary>
        public double Minimum => mMinimum;


        /// <summary>
        /// Returns the design maximum value of the signal.
        /// </summary>
        public double Maximum => mMaximum;


        /// <summary>
        /// Returns the conversion gain. The value is a coefficient such that:
        /// real_value = gain * (raw_data_value) + offset
        /// </summary>
        public double Gain => mGain;


        /// <summary>
        /// Returns the conversion offset. The value is a coefficient such that:
        /// real_value = gain * (raw_data_value) + offset
        /// </summary>
        public double Offset => mOffset;


        /// <summary>
        /// Returns the current element count.
        /// </summary>
        public int Count => mValues.Count;


        /// <summary>
        /// Gets an enumerator to the collection of collected values.
        /// </summary>
        public IEnumerable<KeyValuePair<double, double>> Values => mValues;


        /// <summary>
        /// Gets the latest logged value regardless of the ViewOnly or IsEnabled flags.
        /// </summary>
        public double RecentValue => mLiveValue.Value;


        /// <summary>
        /// Returns the most recently logged value.
        /// </summary>
        public double LastValue => mValues.Count > 0 ? mValues[mValues.Count - 1].Value : double.NaN;


        /// <summary>
        /// Returns the time interval in millseconds between the last possible added entry
        /// (whether it is written or not) and the previous one. This is not the time between
        /// the last sample and the previously written one.
        /// </summary>
        public int Interval => mInterval;
        #endregion
        #region Public Constructor
        /// <summary>
        /// Creates a J1939Signal instance.
        /// </summary>
        /// <param name="owner">Reference to the J1939Message class instance this signal belongs to.</param>
        /// <param name="name"></param>
        /// <param name="spn"></param>
        /// <param name="startByte"></param>
        /// <param name="startBit"></param>
        /// <param name="bitWidth"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="gain"></param>
        /// <param name="offset"></param>
        /// <param name="comment"></param>
        /// <param name="units"></param>
        public J1939Signal(J1939Message owner, string name, int spn, int startByte, int startBit, int bitWidth, double min, double max, double gain = 1.0, double offset = 0.0, string comment = null, string units = null)
        {
            mOwner = owner;
            mName = name;
            // New signals start disabled and Valid, so nothing is logged until IsEnabled is set.
            mIsEnabled = false;
            mSpn = spn;
            mStatus = J1939SignalStatus.Valid;
            // The position descriptor supplies the byte indices, masks and shift that Interpret
            // relies on.
            mSpnPosition = new J1939SpnPosition(startByte, startBit, bitWidth);
            mMinimum = min;
            mMaximum = max;
            mGain = gain;
            mOffset = offset;
            mValues = new List<KeyValuePair<double, double>>();

            // Starting the counter at 1 means the first payload after construction is interpreted.
            mDecimate = 1;
            mSampleCounter = 1;

            if (!string.IsNullOrEmpty(comment))
            {
                mComment = string.Intern(comment);
            }
            else
            {
                mComment = string.Empty;
            }

            if (!string.IsNullOrEmpty(units))
            {
                mUnits = string.Intern(units);
            }
            else
            {
                mUnits = string.Empty;
            }

            mBusyUpdatingVisualization = false;
            mVisualizationQueue = new DualSwitchAndHoldQueue<double, double>();
            // Both queues exist from construction, so the pass-through members below never see
            // null here.
            mEventControlledQueue = new EventControllableQueue<double, double>();
        }
        #endregion
        #region Public Methods (Basic)
        /// <summary>
        /// Adds a time-stamped value to the existing collection. The collection is not
        /// data-fusion aware (it can include multiple values from distinct signals).
        /// </summary>
        /// <param name="time"></param>
        /// <param name="value"></param>
        public void Add(double time, double value)
        {
            // Save new entries only when in IsEnabled mode.
            // When ViewOnly is on, we are simulating trip data so
            // skip the storage task.
            lock (this)
            {
                // Read under the same lock Clear takes, so a stored pair cannot land between the
                // list clear and the counter reset.
                if (mIsEnabled && !mViewOnly)
                {
                    mValues.Add(new KeyValuePair<double, double>(time, value));
                }
            }

            /// ISO 15765 allows several messages to be filtered into
            /// one queue. Since filters do not support data-fusion,
            /// this method allows us to hold off several of the downstream
            /// tasks (e.g. to defer updating charts until a comparable
            /// signal value has been received) to support "virtual data-fusion".

            // Visualize live data (out-of-line for faster execution)
            if (mIsEnabled)
            {
                // This operation is fast because the value is only logged when the
                // controller is not in IsViewOnly mode.
                mInterval = (int)(time - mLiveValue.Key);

                // Notify clients that the internal buffer has changed
                // (e.g. for loose coupling with general UI updates)
                if (this.PushEnumerableUpdate != null)
                {
                    // Interval is computed just above against the previous live time stamp, so
                    // that step must stay before mLiveValue is overwritten below. For example,
                    // 1000 ms then 1020 ms gives 20. The chart feed takes seconds, so 1020 ms is
                    // queued as 1.02. Nothing is queued while PushEnumerableUpdate has no
                    // subscribers.
                    mVisualizationQueue.Enqueue(time / 1000.0, value);
                    // Only one worker drains the queue. While it runs, new pairs are only queued
                    // and are picked up by its next pass.
                    if (!mBusyUpdatingVisualization)
                    {
                        UpdateVisualizationAsync();
                    }
                }
            }

            // Add to the event-controllable queue 
            if (mIsEventControllable)
            {
                // The event queue receives every interpreted value with its millisecond time,
                // whatever IsEnabled and ViewOnly say.
                mEventControlledQueue.Enqueue(time, value);
            }

            // Update internal variables
            mLiveValue = new KeyValuePair<double, double>(time, value);

            // Use whether the signal event is monitored to guard the event (this saves on the cost of asynchronously executing the event hander).
            if (mIsEnabled && IsMonitored)
            {
                // Raised synchronously on the thread calling Add and only while enabled, so
                // handler time adds to the cost of each sample.
                NewDataAvailable.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Interprets a raw payload and adds the resulting value, honoring the
        /// decimate ratio.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="payload"></param>
        public void Add(double time, byte[] payload)
        {
            // Skipped payloads are not interpreted at all, so Status, RecentValue and Interval
            // only change on kept samples.
            if (mSampleCounter <= 1)
            {
                mSampleCounter = mDecimate;

                double value;
                // False means the payload could not hold the SPN or the width exceeds 32 bits. The
                // signal has then been disabled and nothing is added.
                if (Interpret(payload, out value))
                {
                    Add(time, value);
                }
            }
            else
            {
                mSampleCounter--;
            }
        }


        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                mValues.Clear();
                // TrimExcess gives back the capacity grown during a long trip instead of keeping
                // the peak allocation.
                mValues.TrimExcess();

                // The capture buffers and the decimation countdown restart with the sample list,
                // so the next trip starts aligned.
                mEventControlledQueue.Reset();
                mSampleCounter = mDecimate;
            }

            // Raised after the lock is released. mLiveValue is not reset, so RecentValue still
            // shows the last value seen before clearing.
            if (Cleared != null)
            {
                Cleared(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Updates the mechanism that exposes data stored in a normal field
        /// to a public property. For performance reasons, fields that reflect
        /// live data are not property notified. Any client that wishes to track
        /// the value of these properties must call this notifier periodically
        /// to keep the UI up to date. This comes with the benefit of running
        /// fast during trips, and reporting later which is a good strategy
        /// because:
        ///     1. It improves latency during a trip,
        ///     2. It allows time for GUI update while the controller clears
        ///     the trip buffers.
        ///     
        /// The rate at which this method is invoked had better to be slower
        /// than the rate at which the event to add a signal to the collection
        /// is raised (otherwise it wastes GUI processing time).
        /// </summary>
        public void UpdateStatus()
        {
            // Only notifications are raised here. Bindings read the values at that moment, so the
            // UI lags the bus by up to one call period.
            UpdateProperty(nameof(RecentValue));
            UpdateProperty(nameof(LastValue));
            UpdateProperty(nameof(Status));
            UpdateProperty(nameof(IsValid));
            UpdateProperty(nameof(IsNotAvailable));
            UpdateProperty(nameof(Interval));
            UpdateProperty(nameof(Count));

            // Event-buffer properties are notified only for event-controllable signals.
            if (mIsEventControllable)
            {
                UpdateProperty(nameof(EventBufferProgress));
                UpdateProperty(nameof(PreBufferCount));
                UpdateProperty(nameof(PostBufferCount));
            }
        }


        /// <summary>
        /// Returns the signal name and its engineering units in formatted string output.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: name Speed with units km/h gives "Speed [km/h]". Empty units give the bare
            // name.
            if (!string.IsNullOrEmpty(mUnits))
            {
                return string.Format("{0} [{1}]", mName, mUnits);
            }
            else
            {
                return mName;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Starts the asynchronous execution of the event invocation mechanism.
        /// </summary>
        private void UpdateVisualizationAsync()
        {
            // Set before queuing rather than inside the work item, so an Add that arrives before
            // the worker starts does not queue a second one.
            mBusyUpdatingVisualization = true;
            ThreadPool.QueueUserWorkItem((state) =>
            {
                IEnumerable<double> values, times;
                while (true)
                {
                    // Moves pending pairs into the hold queue, so Add can keep enqueuing while
                    // this batch is pushed.
                    mVisualizationQueue.SwitchQueueAndHold();

                    if (mVisualizationQueue.EmptyHoldQueue(out times, out values))
                    {
                        // Runs on a thread-pool thread, so chart handlers that touch WPF elements
                        // have to dispatch to the UI thread themselves.
                        PushEnumerableUpdate(times, values);

                        /// Conflict resolution strategy: since the 
                        /// hold queue may be read by an one or more threads (across 
                        /// different clients), the update above will 
                        /// be performed while the data is locked. To avoid blocking
                        /// the ISO interface client that is responsible for requesting 
                        /// new updates, the hold queue is allowed to release without
                        /// waiting for the asynchronous tasks to complete. The 
                        /// synchronization design guarantees exclusive operation of 
                        /// the hold queue's EmptyHoldQueue method and whose that call
                        /// ProcessHoldQueue. Otherwise, the method would return true
                        /// but its enumerables' would be null or empty.
                        mVisualizationQueue.ClearHoldQueue();
                    }

                    // Another set of data is present in the process queue (sample 
                    // generation rate beats the visualization mechanism -- i.e. 
                    // the sampling rate is high for cooperative mode)
                    if (!mVisualizationQueue.IsEmpty)
                    {
                        // Do another iteration
                        continue;
                    }
                    else
                    {
                        // Visualization queue is empty,
                        // break out of the while loop with
                        // a mutually-exclusive designation.
                        break;
                    }
                }

                // Reached only when a pass finds the process queue empty.
                mBusyUpdatingVisualization = false;
            });
        }


        /// <summary>
        /// Returns an SPN value by interpreting a raw payload from a CAN
        /// communication channel. This operation sets the signal's status
        /// as a side-effect. If the payload length is shorter than the expected
        /// length to contain the SPN data, this disables this signal and returns a
        /// false bool for its operation status.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool Interpret(byte[] payload, out double value)
        {
            // LastByteIndex must be a valid index, so a signal ending at byte 7 needs a payload of
            // at least 8 bytes.
            if (payload.Length > mSpnPosition.LastByteIndex)
            {
                uint raw;
                switch (mSpnPosition.BitWidth)
                {
                    // General case where the signal width is shorter than 8 bits
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        // Widths 1 to 7 come from one byte: mask, then shift down. Only 2-bit
                        // values set a status here. Other widths in this range leave Status as the
                        // previous payload set it.
                        raw = (uint)((payload[mSpnPosition.FirstByteIndex] & mSpnPosition.LowerBitsMask) >> mSpnPosition.LowerBitShift);

                        // Check 2-bit signals for not-available and error conditions (these are defined independent of the signal width)
                        if (mSpnPosition.BitWidth == 2)
                        {
                            // Two-bit codes: 3 is not available, 2 is error, 0 and 1 are valid.
                            switch (raw)
                            {
                                case 3:
                                    mStatus = J1939SignalStatus.NotAvailable;
                                    break;

                                case 2:
                                    mStatus = J1939SignalStatus.Error;
                                    break;

                                default:
                                    mStatus = J1939SignalStatus.Valid;
                                    break;
                            }
                        }
                        break;


                    // Special case where the SPN occupies one byte only
                    case 8:
                        // A full byte reserves 251 to 255 as status codes, and 0 to 250 are valid.
                        // The value is still converted and returned true, so callers have to check
                        // Status.
                        raw = (uint)payload[mSpnPosition.FirstByteIndex];
                        switch (raw)
                        {
                            case 255:
                                mStatus = J1939SignalStatus.NotAvailable;
                                break;

                            case 254:
                                mStatus = J1939SignalStatus.Error;
                                break;

                            case 252:
                            case 253:
                                mStatus = J1939SignalStatus.ReservedRange;
                                break;

                            case 251:
                                mStatus = J1939SignalStatus.ParameterSpecific;
                                break;

                            default:
                                mStatus = J1939SignalStatus.Valid;
                                break;
                        }
                        break;


                    // Case where the signal occupies two bytes
                    case 16:
                        // Little-endian: the byte at LastByteIndex is the high byte, so 0x34 then
                        // 0x12 gives 0x1234. Status is judged on the high byte alone, so 0xFF12 is
                        // not available.
                        raw = ((uint)payload[mSpnPosition.LastByteIndex] << 8) + (uint)payload[mSpnPosition.FirstByteIndex];
                        switch (payload[mSpnPosition.LastByteIndex])
                        {
                            case 255:
                                mStatus = J1939SignalStatus.NotAvailable;
                                break;

                            case 254:
                                mStatus = J1939SignalStatus.Error;
                                break;

                            case 252:
                            case 253:
                                mStatus = J1939SignalStatus.ReservedRange;
                                break;

                            case 251:
                                mStatus = J1939SignalStatus.ParameterSpecific;
                                break;

                            default:
                                mStatus = J1939SignalStatus.Valid;
                                break;
                        }
                        break;


                    // Case where the signal occupies three bytes
                    case 24:
                        // Three little-endian bytes from FirstByteIndex. Status comes from the top
                        // byte at FirstByteIndex + 2.
                        raw = ((uint)payload[mSpnPosition.FirstByteIndex + 2] << 16) + ((uint)payload[mSpnPosition.FirstByteIndex + 1] << 8) + (uint)payload[mSpnPosition.FirstByteIndex];
                        switch (payload[mSpnPosition.FirstByteIndex + 2])
                        {
                            case 255:
                                mStatus = J1939SignalStatus.NotAvailable;
                                break;

                            case 254:
                                mStatus = J1939SignalStatus.Error;
                                break;

                            case 252:
                            case 253:
                                mStatus = J1939SignalStatus.ReservedRange;
                                break;

                            case 251:
                                mStatus = J1939SignalStatus.ParameterSpecific;
                                break;

                            default:
                                mStatus = J1939SignalStatus.Valid;
                                break;
                        }
                        break;


                    // Case where the signal occupies four bytes
                    case 32:
                        // Four little-endian bytes. The uint holds all 32 bits, and the top byte
                        // decides the status.
                        raw = ((uint)payload[mSpnPosition.FirstByteIndex + 3] << 24) + ((uint)payload[mSpnPosition.FirstByteIndex + 2] << 16) + ((uint)payload[mSpnPosition.FirstByteIndex + 1] << 8) + (uint)payload[mSpnPosition.FirstByteIndex];
                        switch (payload[mSpnPosition.FirstByteIndex + 3])
                        {
                            case 255:
                                mStatus = J1939SignalStatus.NotAvailable;
                                break;

                            case 254:
                                mStatus = J1939SignalStatus.Error;
                                break;

                            case 252:
                            case 253:
                                mStatus = J1939SignalStatus.ReservedRange;
                                break;

                            case 251:
                                mStatus = J1939SignalStatus.ParameterSpecific;
                                break;

                            default:
                                mStatus = J1939SignalStatus.Valid;
                                break;
                        }
                        break;


                    // General case where the data can occupy multiple bytes but needs to be right shifted
                    default:
                        // Widths from 9 to 31 bits other than 16 and 24: whole bytes are stacked
                        // low byte first, then the masked last byte supplies the high bits. For 12
                        // bits over two bytes, raw = b0 + ((b1 & UpperBitsMask) << 8). Status is
                        // left unchanged on this path.
                        if (mSpnPosition.BitWidth < 32)
                        {
                            raw = 0;
                            int offset = 0;

                            for (int i = mSpnPosition.FirstByteIndex; i < mSpnPosition.LastByteIndex; i++)
                            {
                                raw += (uint)payload[i] << offset;
                                offset += 8;
                            }

                            raw += (uint)((payload[mSpnPosition.LastByteIndex] & mSpnPosition.UpperBitsMask) << offset);
                        }
                        else
                        {
                            // This implementation considers signals to not occupy more
                            // than 4 bytes. Otherwise an overflow error can take place.
                            mIsEnabled = false;
                            value = 0.0;
                            return false;
                        }
                        break;
                }

                // Example: raw 200 with gain 0.5 and offset -40 gives 60.0. The uint keeps 32-bit
                // raw values from turning negative before scaling.
                value = ((double)raw) * mGain + mOffset;
                return true;
            }
            else
            {
                // Disable this signal because it does not occupy the SPN range
                // we are expecting. This definition of the message suggests
                // that the ECU is transmitting a different payload than is
                // expected by the database. Logging for this condition however
                // is silent to avoid breaking the user experience on fire and forget
                // logging of unknown messages.
                mIsEnabled = false;
                value = 0.0;
                return false;
            }
        }
        #endregion
        #region INotifyPropertyChanged Members
        // Declare the event 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defines an internal handler for dispatching the OnPropertyChanged event
        /// to selected clients.
        /// </summary>
        /// <param name="propertyName"></param>
        private void UpdateProperty(string propertyName)
        {
            // Raised on whichever thread calls the setter or UpdateStatus.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Collections.IIntervalEnumerable Members
        /// <summary>
        /// Defines an event that is issued every time the value
        /// collection is cleared.
        /// </summary>
        public event EventHandler<EventArgs> Cleared;
        #endregion
        #region IVisualization<double, double> members
        /// <summary>
        /// Defines an action (or a delegate) that when called,
        /// triggers the registered update mechanism for the object.
        /// </summary>
        public event Action<double, double> PushUpdate;


        /// <summary>
        /// Defines an action (or a delegate) that when called
        /// triggers the registered enumerable object based update.
        /// </summary>
        public event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;


        /// <summary>
        /// Defines an action (or a delegate) that when called
        /// triggers a vector based update.
        /// </summary>
        public event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;
        #endregion

        #region IDataModifiableAndExportable
        /// <summary>
        /// Returns the data pair at the requested zero-based index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public KeyValuePair<double, double> this[int index] => mValues[index];


        /// <summary>
        /// Gets a unique identifier for this signal.
        /// </summary>
        public string UniqueId => string.Format("J1939OnCAN.0x{0:X8}.{1}", mOwner.Identifier.Identifier, mName);


        /// <summary>
        /// Disposes the backing data buffer holding sample values.
        /// </summary>
        public void Dispose()
        {
            // mValues is left null, so Count, Values, the indexer and storing through Add cannot
            // be used after this.
            if (mValues != null)
            {
                mValues.Clear();
                mValues.TrimExcess();
                mValues = null;
            }
        }
        #endregion
        #region EventControllableQueue Members (Pass-Through)
        /// <summary>
        /// Gets or sets the pre-buffer window size. Set this 
        /// value to null to make the pre-buffer capacity infinite.
        /// </summary>
        public int? PreBufferSize
        {
            get => mEventControlledQueue.PreBufferSize;
            set { mEventControlledQueue.PreBufferSize = value; }
        }
        /// <summary>
        /// Gets or sets the post-buffer window size.
        /// </summary>
        public int? PostBufferSize
        {
            get => mEventControlledQueue.PostBufferSize;
            set { mEventControlledQueue.PostBufferSize = value; }
        }

        /// <summary>
        /// Gets the buffer progress for the pre-buffer data.
        /// </summary>
        public int PreBufferCount => mEventControlledQueue.PreBufferCount;
        /// <summary>
        /// Gets the buffer progress for the post-buffer data.
        /// </summary>
        public int PostBufferCount => mEventControlledQueue.PostBufferCount;


        /// <summary>
        /// Gets or sets a bool indicating whether this queue supports event controlled data collection.
        /// </summary>
        public bool IsEventControllable
        {
            get => mIsEventControllable;

            set
            {
                mIsEventControllable = value;
                this.UpdateProperty(nameof(IsEventControllable));

                // Cancelling event controlled collection
                // disconnects this signal from its event group
                if (!mIsEventControllable)
                {
                    // Assigning null through the property unsubscribes ControlEventHandler from
                    // the old group's three edge events.
                    this.EventGroup = null;
                }
            }
        }


        /// <summary>
        /// Gets the current buffer progress (from 0 % to 100 %).
        /// </summary>
        public double? EventBufferProgress => mEventControlledQueue.Progress;


        /// <summary>
        /// Returns a bool indicating whether the event-controllable queue
        /// is full.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetEventBasedLoggedData(out IEnumerable<KeyValuePair<double, double>> data)
        {
            return mEventControlledQueue.GetData(out data);
        }
        #endregion
        #region IEventControllable Members

        /// <summary>
        /// Describes the behavior if this object when its designated event
        /// becomes active. In general, when the signal is not defined or 
        /// it is not enabled for logging, this handler will have no effect.
        /// 
        /// However, when the signal is loggable event-controlled enable mode
        /// is attainable because the event source is defined and enabled).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ControlEventHandler(object sender, ControllableEventArgs e)
        {
            // Non-controllable signals ignore every action, including ViewOnly changes.
            if (mIsEventControllable)
            {
                switch (e.Action)
                {
                    case ControllableEventAction.Trigger:
                        mEventControlledQueue.Reset();
                        break;

                    case ControllableEventAction.LogPostBufferEnable:
                        mEventControlledQueue.SwitchToPostBuffer();
                        mEventControlledQueue.IsEnabled = true;
                        break;

                    case ControllableEventAction.LogPostBufferDisable:
                        mEventControlledQueue.IsEnabled = false;
                        break;

                    case ControllableEventAction.ViewDataEnable:
                        // This pauses storage while charts keep updating, so a group can hold off
                        // logging without losing the live view.
                        this.ViewOnly = true;
                        break;

                    case ControllableEventAction.ViewOnlyDisable:
                        this.ViewOnly = false;
                        break;

                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Gets or sets the collection of event groups available to fire events
        /// that control the execution of logic in this signal.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ControllableEventGroup> AvailableEventGroups
        {
            get => mEventControlledQueue.AvailableEventGroups;

            set
            {
                mEventControlledQueue.AvailableEventGroups = value;
                UpdateProperty(nameof(AvailableEventGroups));
            }
        }


        /// <summary>
        /// Gets or sets the current event group associated with this signal.
        /// This operation also manages the subscription to the original event
        /// group's notifications.
        /// </summary>
        public ControllableEventGroup EventGroup
        {
            get => mEventControlledQueue.EventGroup;

            set
            {
                // Cleanup the current event connection when we are navigating away
                if (mEventControlledQueue.EventGroup != null)
                {
                    // Unsubscribing before replacing keeps a signal from reacting to a group it
                    // has left. Assigning the same group again still ends with one subscription
                    // per edge.
                    mEventControlledQueue.EventGroup.RisingEdge -= ControlEventHandler;
                    mEventControlledQueue.EventGroup.FallingEdge -= ControlEventHandler;
                    mEventControlledQueue.EventGroup.EitherEdge -= ControlEventHandler;
                }

                // Request the update
                mEventControlledQueue.EventGroup = value;

                // Wire up the new connection
                if (mEventControlledQueue.EventGroup != null)
                {
                    // All three edge events go to one handler, which acts on e.Action alone, not
                    // on which edge fired.
                    mEventControlledQueue.EventGroup.RisingEdge += ControlEventHandler;
                    mEventControlledQueue.EventGroup.FallingEdge += ControlEventHandler;
                    mEventControlledQueue.EventGroup.EitherEdge += ControlEventHandler;
                }

                UpdateProperty(nameof(EventGroup));
            }
        }
        #endregion
        #region IEventMonitorable Implementation
        /// <summary>
        /// Defines the mechanism that notifies the client
        /// a single value has been added to the signal.
        /// </summary>
        public event EventHandler<EventArgs> NewDataAvailable;


        /// <summary>
        /// Returns a bool indicating whether the new data available event is
        /// monitored currently.
        /// </summary>
        /// <returns></returns>
        public bool IsMonitored => NewDataAvailable != null;


        /// <summary>
        /// Obtains the latest data of the underlying observable.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetLatestData(out double value)
        {
            // The live value is returned even when disabled. The bool only reports whether the
            // signal is enabled.
            value = mLiveValue.Value;
            return mIsEnabled;
        }


        /// <summary>
        /// Gets the name of the monitorable signal.
        /// </summary>
        string IEventMonitorable<double, double>.Name => string.Format("{0} (J1939 - 0x{1:X8})", mName, mOwner.Identifier.Identifier);
        #endregion
        #region IDataModifiableAndExportable<double, double> Members (Extensions)
        /// <summary>
        /// Gets the name for this modifiable and exportable source of data.
        /// </summary>
        string IDataModifiableAndExportable<double, double>.Name => mName;


        /// <summary>
        /// Gets an identifier that states the device is J1939 on CAN.
        /// </summary>
        string IDataModifiableAndExportable<double, double>.Interface => "J1939OnCAN";


        /// <summary>
        /// Gets the number of samples available for retrieval and modification.
        /// </summary>
        int IDataModifiableAndExportable<double, double>.Count => Count;


        /// <summary>
        /// Gets an enumeration of values explicitly typed as a KeyValuePair of
        /// type <typeparamref name="TIndex"/> and type <typeparamref name="TValue"/>.
        /// </summary>
        IEnumerable<KeyValuePair<double, double>> IDataModifiableAndExportable<double, double>.Values => mValues;


        /// <summary>
        /// Trims the values from the beginning (head) of the current enumeration.
        /// </summary>
        /// <param name="numberOfSamples"></param>
        void IDataModifiableAndExportable<double, double>.TrimStart(int numberOfSamples)
        {
            mValues.TrimStart(numberOfSamples);
        }


        /// <summary>
        /// Trims the values from the end (tail) of the current enumeration.
        /// </summary>
        /// <param name="numberOfSamples"></param>
        void IDataModifiableAndExportable<double, double>.TrimEnd(int numberOfSamples)
        {
            mValues.TrimEnd(numberOfSamples);
        }
        #endregion
    }
}
