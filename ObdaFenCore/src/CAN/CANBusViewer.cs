using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Timers;

namespace ObdaFen.Core.CAN
{
    /// <summary>
    /// A live message viewer for CAN
    /// </summary>
    public class CANBusViewer
    {
        #region Fields
        /// <summary>
        /// The underlying CAN channel connection
        /// </summary>
        CANConnection mConnection = null;
        /// <summary>
        /// Indicates whether the CAN viewer is online or not
        /// </summary>
        bool mIsOnline;
        /// <summary>
        /// Indicates whether the CAN viewer output is suspended or not
        /// </summary>
        bool mSuspend;
        /// <summary>
        /// Indicates whether bus statistics are collected or not
        /// </summary>
        bool mEnableStatistics;
        /// <summary>
        /// The max queue depth
        /// </summary>
        int? mMaxQueueDepth;
        /// <summary>
        /// The command complete event 
        /// </summary>
        ManualResetEventSlim mResetEvent = null;
        /// <summary>
        /// The bus statistics sampling timer
        /// </summary>
        System.Timers.Timer mStatisticsTimer;
        /// <summary>
        /// Current set of bus statistics
        /// </summary>
        CANBusStatistics mBusStatistics = null;
        /// <summary>
        /// The associated CAN viewer model holding CAN messages
        /// </summary>
        ListView mViewModel;
        /// <summary>
        /// The last timestamps for all monitored message IDs
        /// </summary>
        Dictionary<int, long> mLastMessageTimestamps;
        #endregion
        #region Methods
        /// <summary>
        /// Initializes a new instance of <see cref="CANBusViewer"/>
        /// </summary>
        public CANBusViewer(ref ListView viewModel, int? maxQueueDepth = 256)
        {
            //the underlying CAN connection used for communication
            mConnection = new CANConnection();
            // The same ListView instance is used for all later updates, and every change to its
            // items goes through its dispatcher.
            this.mViewModel = viewModel;
            // Received frames are read with ReadWait in the polling loop instead of the
            // connection's own receive queue.
            mConnection.EnableReceiveQueue = false;
            mMaxQueueDepth = maxQueueDepth;
            mIsOnline = false;
            mEnableStatistics = true;
            mSuspend = false;
            // Starts signalled so the first GoOnBus does not wait; the receive loop sets it again
            // when it ends.
            mResetEvent = new ManualResetEventSlim(true);
            // Stays disabled until the bus goes online; the default sampling period is one second.
            mStatisticsTimer = new System.Timers.Timer(1000) { Enabled = false };
            mStatisticsTimer.Elapsed += OnStatisticsTimerElapsed;
            mBusStatistics = new CANBusStatistics();
            mLastMessageTimestamps = new Dictionary<int, long>();
        }

        /// <summary>
        /// Clears the active message queue
        /// </summary>
        public void Clear()
        {
            //clear associated model
            mViewModel.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // BeginInvoke queues the clear and returns at once, so entries the receive loop
                // adds before it runs are removed too.
                mViewModel.Items.Clear();
            }));
        }

        /// <summary>
        /// Clears the current CAN bus statistics
        /// </summary>
        public void ClearBusStatistics()
        {
            // Goes through the connection; the locally cached statistics object is not reset here.
            mConnection.ClearBusStatistics();
        }

        /// <summary>
        /// Suspends the update of the CAN message view
        /// </summary>
        public void Suspend()
        {
            // While suspended the loop does not read, so frames stay with the driver and per-ID
            // timing pauses.
            mSuspend = true;
        }

        /// <summary>
        /// Resumes the update of the CAN message view 
        /// </summary>
        public void Resume()
        {
            mSuspend = false;
        }

        /// <summary>
        /// Closes the CAN connection
        /// </summary>
        public void CloseConnection()
        {
            // Setting online to false lets the receive loop leave within about one 500 ms wait.
            mConnection.CloseConnection();
            mSuspend = false;
            mIsOnline = false;
            // Cached statistics are reset and the sampling timer stopped so nothing updates them
            // while offline.
            mBusStatistics.Reset();
            mStatisticsTimer.Enabled = false;
        }

        /// <summary>
        /// Opens the CAN connection
        /// </summary>
        /// <param name="channelName">The CAN hardware name to open</param>
        /// <param name="baudRate">The baudrate to use</param>
        /// <param name="noInitAccess">Disables API acccess as an administator</param>
        /// <returns>True, if open the connection was successfull, otherwise false</returns>
        public bool OpenChannel(string channelName, int baudRate, bool noInitAccess = false)
        {
            return mConnection.OpenChannel(channelName, baudRate, noInitAccess);
        }

        /// <summary>
        /// Brings the CAN transceiver online
        /// </summary>
        /// <returns>True, if the CAN transceiver was successfully started</returns>
        public bool GoOnBus()
        {
            // Wait blocks until any earlier receive loop has finished and set the event, at most
            // three seconds.
            if (mConnection.GoOnBus())
            {
                //give time for the CAN transceiver to go online
                if (mResetEvent.Wait(3000))
                {
                    // Must be set before the task starts, otherwise the loop condition fails and
                    // the task ends at once.
                    mIsOnline = true;
                    // Reset before start so the next GoOnBus waits until this loop has ended.
                    mResetEvent.Reset();
                    //start the CAN message monitor
                    Task.Factory.StartNew(this.ReceiveProcessing, TaskCreationOptions.LongRunning);
                    // Sampling follows the EnableStatistics setting chosen while offline.
                    mStatisticsTimer.Enabled = mEnableStatistics;
                    return true;
                }
                else
                {
                    // Leaves the bus again if the previous receive loop did not end in time, so
                    // only one loop reads the channel.
                    mConnection.GoOffBus();
                }
            }

            // Also returned when the connection failed to go on bus.
            return false;
        }

        /// <summary>
        /// Sets the read-only driver mode
        /// </summary>
        /// <param name="silent">True if to set silent driver mode or normal mode</param>
        /// <returns>True, if the driver mode setting succeeded, false otherwise</returns>
        public bool SetDriverMode(bool silent)
        {
            return mConnection.SetDriverMode(silent);
        }

        /// <summary>
        /// Sets the CAN bus message mask
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="code"></param>
        /// <param name="extended"></param>
        public void SetChannelMask(int mask, int code, bool extended)
        {
            mConnection.SetChannelMask(mask, code, extended);
        }

        /// <summary>
        /// Polls the receive queue for new CAN messages
        /// </summary>
        void ReceiveProcessing()
        {
            CANMessage msg;

            try
            {
                //clear the timestamps
                mLastMessageTimestamps.Clear();
                long lastTimestamp;

                //while the debug window is open, we are polling for CAN messages by using the CANConnection's API
                while (this.mIsOnline)
                {
                    //try to read for 500ms from the CAN API
                    if (!mSuspend && mConnection.ReadWait(out msg, 500))
                    {
                        //attempt to read the last timestamp for the specified CAN identifier
                        if(!mLastMessageTimestamps.TryGetValue(msg.Identifier, out lastTimestamp))
                        {
                            //start the timestamp calculation unit later
                            lastTimestamp = 0;
                            mLastMessageTimestamps.Add(msg.Identifier, msg.Time);
                            msg.DeltaTime = lastTimestamp;
                        }
                        else
                        {
                            //update timestamps
                            mLastMessageTimestamps[msg.Identifier] = msg.Time;
                            //in us instead of ms
                            msg.DeltaTime = (msg.Time - lastTimestamp)*1000;
                        }

                        //remove messages from queue as long as there is a place
                        while(mMaxQueueDepth.HasValue && !(mViewModel.Items.Count < mMaxQueueDepth))
                        {
                            // Removes the oldest entries until there is room for one more; a depth
                            // of 0 or less keeps removing while entries exist.
                            mViewModel.Dispatcher.Invoke(new System.Action(()=> {mViewModel.Items.RemoveAt(0);}));
                        }

                        //add new entry
                        mViewModel.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Runs on the UI thread so item access does not race with other
                            // dispatcher work.
                            var item = default(CANMessage);
                            bool isFound = false;

                            //query for the message ID
                            for (int i = 0; i < mViewModel.Items.Count; i++)
                            {
                                // The cast assumes every entry is a CANMessage; any other item
                                // gives null and the next line throws.
                                item = (mViewModel.Items[i] as CANMessage);
                                if (item.Identifier == msg.Identifier )
                                {
                                    isFound = true;
                                    //replace the existing entry
                                    mViewModel.Items[i] = msg;
                                    break;
                                }
                            }

                            //message not found, add it at the end
                            if(!isFound)
                                mViewModel.Items.Add(msg);                            
                        }));
                    }
                    else
                    {
                        //let's wait for 500ms until we got a new CAN message
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a dispatcher error, ends the loop; only the message text is
                // traced.
                Trace.TraceError(ex.Message);
            }
            finally
            {
                // Always runs so GoOnBus can start again after an error as well as after a normal
                // close.
                mIsOnline = false;
                mResetEvent.Set();
                //reset timestamp infos
                mLastMessageTimestamps.Clear();
            }
        }

        /// <summary>
        /// Called to sample current bus statistics
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnStatisticsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            //update coarse statistics
            mConnection.UpdateStatistics(ref mBusStatistics);
        }
        #endregion //Methods
        #region Properties
        /// <summary>
        /// Indicates whether output of the CAN viewer is suspended or not
        /// </summary>
        public bool IsSuspended
        {
            // Reflects only the flag; it says nothing about whether the bus is online.
            get { return mSuspend; }
        }

        /// <summary>
        /// Gets/Sets whether the bus statistics should be collected or not
        /// </summary>
        public bool EnableStatistics
        {
            // Changes made while offline take effect at the next GoOnBus.
            get { return this.mEnableStatistics; }
            set 
            { 
                mEnableStatistics = value;
                //if already online, we can cancel & restart the timer
                if (mIsOnline)
                    mStatisticsTimer.Enabled = value;
            }
        }

        /// <summary>
        /// Gets/Sets the maximum queue depth or null for uninfinite size (not recommended)
        /// </summary>
        public int? QueueDepth
        {
            // Null means no limit; a lowered value trims the list on the next received frame.
            get {return this.mMaxQueueDepth; }
            set { this.mMaxQueueDepth = value; }
        }

        /// <summary>
        /// Gets/Sets the statistics update rate in milliseconds
        /// </summary>
        public int StatisticsUpdateRate
        {
            get
            {
                // The timer keeps its interval as a double in milliseconds; the setter stores
                // whole values.
                return (int)mStatisticsTimer.Interval;
            }
            set
            {
                //update at most every 100 milliseconds
                mStatisticsTimer.Interval = System.Math.Max(value, 100);
            }
        }

        /// <summary>
        /// Gets the current set of bus statistics
        /// </summary>
        public CANBusStatistics BusStatistics
        {
            // The same object is updated by the timer thread, so readers can see values change
            // while they read.
            get { return this.mBusStatistics; }
        }
        #endregion //Properties
    }
}
