using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Collections.Concurrent;

using canlibCLSNET;
using ObdaFen.Core.CAN;

namespace ObdaFen
{
    public class ConcurrentCANConnection : IEnumerable<CANChannel>, IDisposable
    {
        #region Constants

        private const int MAX_CAN_TRIGGERS = 10;

        private const int DEFAULT_QUEUE_SIZE = 10000;

        public const int EXTENDED_ID_BITMASK = 0x3FFFFFFF;

        #endregion

        #region Static Methods

        /// <summary>
        /// Calculates an optimal mask value for bit masking algorithm used
        /// in filtering of incoming CAN messages
        /// </summary>
        /// <param name="code">id identifier in bit-masking algorithm</param>
        /// <returns>optimal mask for incoming CAN messages</returns>
        public static int GetOptimalExtendedMask(int code)
        {
            // id extended is a 29bit number
            int mask = 0;
            // Math.Log of 0x3FFFFFFF to base 2 is just under 30, so i runs from 0 to 29 and the
            // highest power tried is 2^29. If code is 2^29 or more, no power is found and the mask
            // stays 0.
            for (int i = 0; i < Math.Log(EXTENDED_ID_BITMASK, 2); ++i)
            {
                // The loop stops at the smallest power of two above code. For example, code 256
                // fails at i = 8 (256 is not below 256) and matches at i = 9 (512).
                if (code < Math.Pow(2, i))
                {
                    // This clears only bit i, within the 30-bit field. For code 256 the result is
                    // 0x3FFFFFFF & ~0x200 = 0x3FFFFDFF. Code 0, or any negative code, matches at i
                    // = 0 and gives 0x3FFFFFFE.
                    mask = ~((int)Math.Pow(2, i)) & EXTENDED_ID_BITMASK;
                    break;
                }
            }

            return mask;
        }

        #endregion

        #region Variables
        /// <summary>
        /// canlibCLSNET status used in dll calls
        /// </summary>
        private Canlib.canStatus mStatus;
        /// <summary>
        /// canlibCLSNET variable storing information on the number of valid CAN channels
        /// </summary>
        private Int32 mNumOfChan;
        /// <summary>
        /// List of CAN channels
        /// </summary>
        private List<CANChannel> mChannels;
        /// <summary>
        /// Boolean which indicates whether to apply RX range filtering
        /// </summary>
        private bool mApplyFiltering;
        /// <summary>
        /// List of CAN trigger identifiers;
        /// </summary>
        private List<Int32> mCANTriggerIdentifiers;
        /// <summary>
        /// Flag indicating whether to notify (event) callbacks of available CAN triggers.
        /// False, then propagate CAN trigger events.
        /// </summary>
        private bool mIgnoreCANTriggers;
        /// <summary>
        /// Background thread worker responsible for polling CAN messages
        /// </summary>
        private BackgroundWorker mRXWorker;
        /// <summary>
        /// Set when SetBaudRate stopped a running RX worker; reception starts again once that run
        /// has ended.
        /// </summary>
        private bool mRestartRXOnCompleted;
        /// <summary>
        /// Concurrent FIFO queue data structure unlimited size
        /// containing CAN messages
        /// </summary>
        private ConcurrentQueue<CANMessageData> mRXQueue;
        /// <summary>
        /// List of CAN immediate notification identifiers
        /// </summary>
        private List<int> mCANNotifyIdentifiers;
        /// <summary>
        /// Flag indicating default behaviour when CAN connection is spawned
        /// False indicates not to dequeue queued messages into CAN queue
        /// True signals CAN manager to resume queueing automatically upon CAN creation
        /// </summary>
        private bool mResumeQueue;
        /// <summary>
        /// Event indicating a notification of CAN message
        /// </summary>
        public event CANNotificationEventHandler CANNotification;
        /// <summary>
        /// Event indicating a notification CAN trigger
        /// </summary>
        protected event CANTriggerEventHandler CANTrigger;
        /// <summary>
        /// indicates the number of milliseconds at current timestamp of hardware clock on this channel.
        /// </summary>
        private Int64 mBaseTime;
        /// <summary>
        /// indicates the baud rate at which to apply for filtering on message queue
        /// </summary>
        private int mBaudrate;
        /// <summary>
        /// Method which queries CAN messages at each fixed interval speed
        /// </summary>
        private CANMessageQueryMode mQueryMode = CANMessageQueryMode.Polling;
        /// <summary>
        /// Event which is triggered once CAN message has been received and queued
        /// When configured to interrupt mode
        /// </summary>
        private AutoResetEvent mInterruptMessageAvailableEvent;
        /// <summary>
        /// Channel most recently opened through this connection
        /// </summary>
        private CANChannel mConnectedChannel;
        #endregion
        #region Properties

        /// <summary>
        /// Gets message query polling mechanism
        /// </summary>
        public CANMessageQueryMode QueryMode
        {
            get { return mQueryMode; }
        }
        /// <summary>
        /// Gets media core CAN trigger availability status flags
        /// </summary>
        public bool IgnoreCANTriggers
        {
            get { return mIgnoreCANTriggers; }
            set { mIgnoreCANTriggers = value; }
        }
        /// <summary>
        /// List of installed Valid CAN channels
        /// </summary>
        public List<CANChannel> Channels
        {
            get { return mChannels; }
        }
        /// <summary>
        /// Indicates whether to apply FIFO receive message filtering
        /// </summary>
        public bool ApplyRangeFilter
        {
            get { return mApplyFiltering; }
            set { mApplyFiltering = value; }
        }
        /// <summary>
        /// Boolean flag indicating whether or not RX Worker is currently polling CAN channel
        /// </summary>
        public bool IsRXActive
        {
            get { return mRXWorker.IsBusy; }
        }
        /// <summary>
        /// indicates the number of CAN triggers registered
        /// </summary>
        public int CANTriggerCount
        {
            get { return mCANTriggerIdentifiers.Count; }
        }
        /// <summary>
        /// indicates if a CAN trigger is available
        /// </summary>
        public bool IsCANTriggerAvailable
        {
            get { return CANTriggerCount > 0 && CANTrigger != null; }
        }
        /// <summary>
        /// Gets the connected CAN channel
        /// </summary>
        public CANChannel ConnectedChannel
        {
            get
            {
                // return current connected channel
                if (mConnectedChannel != null && mConnectedChannel.ConnectionStatus)
                    return mConnectedChannel;
                // current connected channel is null
                else
                {
                    // find which one is currently valid and return it
                    CANChannel channel = null;
                    foreach (CANChannel chan in Channels)
                    {
                        if (chan.ConnectionStatus)
                        {
                            channel = chan;
                            break;
                        }
                    }

                    return channel;
                }
            }
        }
        /// <summary>
        /// Read only property which represents status of chain of command
        /// </summary>
        public bool IsConnected
        {
            get { return ConnectedChannel != null && ConnectedChannel.ConnectionStatus; }
        }
        /// <summary>
        /// Read only boolean property is true if RX queue is not empty
        /// </summary>
        public bool IsMessageAvailable
        {
            get { return !mRXQueue.IsEmpty; }
        }
        /// <summary>
        /// Flag indicating whether or not the queue operation is halted
        /// </summary>
        public bool IsQueuePaused
        {
            get { return !mResumeQueue; }
        }
        /// <summary>
        /// Gets the count of the concurrent RX CAN queue
        /// </summary>
        public int QueueCount
        {
            get { return mRXQueue.Count; }
        }
        /// <summary>
        /// Indicates the number of milliseconds at base time when hardware clock
        /// on monitored CAN channel begins to count
        /// </summary>
        public Int64 BaseTime
        {
            get { return mBaseTime; }
        }
        /// <summary>
        /// Indicates the baud rate at which to apply for filtering on message queue
        /// </summary>
        public int Baudrate
        {
            get { return mBaudrate; }
        }

        #endregion

        /// <summary>
        /// Default constructor only initializes CANLIB library call
        /// </summary>
        public ConcurrentCANConnection()
        {
            // This makes the library callable before InitializeLibrary runs below, which also
            // performs the channel enumeration.
            Canlib.canInitializeLibrary();
            mQueryMode = CANMessageQueryMode.Polling;
            mChannels = new List<CANChannel>();
            mNumOfChan = 0;
            mRXWorker = new BackgroundWorker();
            mRXWorker.DoWork += RXWorkerQueryPollingDoWork;
            mRXWorker.WorkerSupportsCancellation = true;
            mRXWorker.RunWorkerCompleted += RXWorkerCompleted;
            mApplyFiltering = false;
            // MAX_CAN_TRIGGERS sets only the initial capacity. It does not limit how many triggers
            // can be registered.
            mCANTriggerIdentifiers = new List<int>(MAX_CAN_TRIGGERS);
            mIgnoreCANTriggers = true;
            mRXQueue = new ConcurrentQueue<CANMessageData>();
            mResumeQueue = false;
            mCANNotifyIdentifiers = new List<int>();
            mBaseTime = 0;
            // This default is reported by Baudrate until SetBaudRate succeeds.
            mBaudrate = Canlib.canBITRATE_250K;
            InitializeLibrary();
        }

        /// <summary>
        /// Overloaded constructor which initializes background worker
        /// with worker DoWork event callback method of an Interrupt Query mode
        /// </summary>
        /// <param name="interruptEvent"></param>
        public ConcurrentCANConnection(ref AutoResetEvent interruptEvent) : this()
        {
            // The interrupt handler replaces the polling handler before any worker run.
            SetInterruptQueryMode(ref interruptEvent);
        }

        #region CAN Polling Methods

        /// <summary>
        /// Main background worker task in charge of polling CAN messages
        /// </summary>
        /// <param name="sender">Background worker object reference.</param>
        /// <param name="e">Event parameters.</param>
        private void RXWorkerQueryPollingDoWork(object sender, DoWorkEventArgs e)
        {
            // Temporarily boost priority
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            // create a data buffer up to 8-bytes in size
            byte[] buffer = new byte[8];

            // container to hold retrieved timestamp
            Int64 timestamp;

            // container to hold dlc length from ReadWait(), retrieved flags and ID from Read()
            Int32 dlc, id, flags;

            // retrieve the connected channel
            CANChannel connectedChannel = ConnectedChannel;
            // If no channel is connected, the worker exits at once and IsRXActive drops back to
            // false.
            if (connectedChannel == null)
                return;

            // flush connected channel driver's RX queue
            FlushDriverRXQueue(connectedChannel);

            // record time
            mBaseTime = Canlib.canReadTimer(connectedChannel.Handle);

            // CAN Trigger processing
            if (IsCANTriggerAvailable)
            {
                // Which loop runs is decided once, when the worker starts. RegisterCANTrigger
                // refuses while RX is active, so triggers added later take effect only after RX is
                // restarted.
                while (!mRXWorker.CancellationPending)
                {
                    // The 500 ms wait in canReadSync bounds how long the loop can block.
                    // Cancellation is therefore seen within about half a second, even on a silent
                    // bus.
                    if (Canlib.canReadSync(connectedChannel.Handle, 500) == Canlib.canStatus.canOK
                     && Canlib.canRead(connectedChannel.Handle, out id, buffer, out dlc, out flags, out timestamp) == Canlib.canStatus.canOK)
                    {
                        // is filtering to be applied within upper/lower bounds?
                        if (mApplyFiltering && (id < connectedChannel.RXAcceptanceRange[0] || id > connectedChannel.RXAcceptanceRange[1]))
                            continue;

                        // check notification registry
                        if (CANNotification != null && mCANNotifyIdentifiers.Contains(id))
                        {
                            // invoke notification callback apply to RX message
                            CANNotification(this, new CANNotificationEventArgs(new CANMessageData(id, timestamp, GetPayload(buffer, dlc))));
                        }
                        // queue messages
                        else if (mResumeQueue)
                        {
                            // queue received messages into concurrent FIFO queue
                            mRXQueue.Enqueue(new CANMessageData(id, timestamp, GetPayload(buffer, dlc)));
                        }

                        // check CAN trigger notification register
                        if (mCANTriggerIdentifiers.Contains(id) && !IgnoreCANTriggers)
                        {
                            // invoke CAN trigger callback
                            CANTrigger(this, id);
                        }
                    }
                }
            }
            // do not perform CAN trigger processing
            else
            {
                while (!mRXWorker.CancellationPending)
                {
                    if (Canlib.canReadSync(connectedChannel.Handle, 500) == Canlib.canStatus.canOK
                     && Canlib.canRead(connectedChannel.Handle, out id, buffer, out dlc, out flags, out timestamp) == Canlib.canStatus.canOK)
                    {
                        // is filtering to be applied within upper/lower bounds?
                        if (mApplyFiltering && (id < connectedChannel.RXAcceptanceRange[0] || id > connectedChannel.RXAcceptanceRange[1]))
                            continue;

                        // check notification registry
                        if (CANNotification != null && mCANNotifyIdentifiers.Contains(id))
                        {
                            // invoke notification callback apply to RX message
                            CANNotification(this, new CANNotificationEventArgs(new CANMessageData(id, timestamp, GetPayload(buffer, dlc))));
                        }
                        // queue messages
                        else if (mResumeQueue)
                        {
                            // queue received messages into concurrent FIFO queue
                            mRXQueue.Enqueue(new CANMessageData(id, timestamp, GetPayload(buffer, dlc)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to process CAN messages based on a blocking interrupt query. Messages will block 
        /// until availability of next CAN messages occurs. It will then trigger a dequeue data available
        /// event which can be awaited on
        /// </summary>
        /// <param name="sender">Background worker object reference.</param>
        /// <param name="e">Event parameters.</param>
        private void RXWorkerQueryInterruptDoWork(object sender, DoWorkEventArgs e)
        {
            // Temporarily boost priority
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            // create a data buffer up to 8-bytes in size
            byte[] buffer = new byte[8];

            // container to hold retrieved timestamp
            Int64 timestamp;

            // container to hold dlc length from ReadWait(), retrieved flags and ID from Read()
            Int32 dlc, id, flags;

            // retrieve the connected channel
            CANChannel connectedChannel = ConnectedChannel;
            // Interrupt mode also needs the event stored by SetInterruptQueryMode. Without it the
            // worker exits immediately.
            if (connectedChannel == null || mInterruptMessageAvailableEvent == null)
                return;

            // flush connected channel driver's RX queue
            FlushDriverRXQueue(connectedChannel);

            // record time
            mBaseTime = Canlib.canReadTimer(connectedChannel.Handle);

            if (IsCANTriggerAvailable)
            {
                while (!mRXWorker.CancellationPending)
                {
                    if (Canlib.canReadSync(connectedChannel.Handle, 500) == Canlib.canStatus.canOK
                     && Canlib.canRead(connectedChannel.Handle, out id, buffer, out dlc, out flags, out timestamp) == Canlib.canStatus.canOK)
                    {
                        // is filtering to be applied within upper/lower bounds?
                        if (mApplyFiltering && (id < connectedChannel.RXAcceptanceRange[0] || id > connectedChannel.RXAcceptanceRange[1]))
                            continue;

                        // check notification registry
                        if (CANNotification != null && mCANNotifyIdentifiers.Contains(id))
                        {
                            // invoke notification callback apply to RX message
                            CANNotification(this, new CANNotificationEventArgs(new CANMessageData(id, timestamp, GetPayload(buffer, dlc))));
                        }
                        // queue messages
                        else if (mResumeQueue)
                        {
                            // queue received messages into concurrent FIFO queue
                            mRXQueue.Enqueue(new CANMessageData(id, timestamp, GetPayload(buffer, dlc)));

                            // set event to trigger dequeue
                            if (mRXQueue.Count == 1)
                                mInterruptMessageAvailableEvent.Set();
                        }

                        // check CAN trigger notification register
                        if (mCANTriggerIdentifiers.Contains(id) && !IgnoreCANTriggers)
                        {
                            // invoke CAN trigger callback
                            CANTrigger(this, id);
                        }
                    }
                }
            }
            // do not perform CAN trigger processing
            else
            {
                while (!mRXWorker.CancellationPending)
                {
                    if (Canlib.canReadSync(connectedChannel.Handle, 500) == Canlib.canStatus.canOK
                     && Canlib.canRead(connectedChannel.Handle, out id, buffer, out dlc, out flags, out timestamp) == Canlib.canStatus.canOK)
                    {
                        // is filtering to be applied within upper/lower bounds?
                        if (mApplyFiltering && (id < connectedChannel.RXAcceptanceRange[0] || id > connectedChannel.RXAcceptanceRange[1]))
                            continue;

                        // check notification registry
                        if (CANNotification != null && mCANNotifyIdentifiers.Contains(id))
                        {
                            // invoke notification callback apply to RX message
                            CANNotification(this, new CANNotificationEventArgs(new CANMessageData(id, timestamp, GetPayload(buffer, dlc))));
                        }
                        // queue messages
                        else if (mResumeQueue)
                        {
                            // queue received messages into concurrent FIFO queue
                            mRXQueue.Enqueue(new CANMessageData(id, timestamp, GetPayload(buffer, dlc)));

                            // set event to trigger dequeue
                            if (mRXQueue.Count == 1)
                                mInterruptMessageAvailableEvent.Set();
                        }
                    }
                }
            }

            // dump the remaining 
            if (mRXQueue.Count > 0)
                mInterruptMessageAvailableEvent.Set();
        }

        /// <summary>
        /// Isolates payload message using data length code as count
        /// </summary>
        /// <param name="buffer">all 8 byte CAN full payload byte array</param>
        /// <param name="dlc">data length code as count</param>
        /// <returns></returns>
        private byte[] GetPayload(byte[] buffer, int dlc)
        {
            // build data storage
            byte[] payload = new byte[dlc];
            // dlc must not exceed the buffer length of 8. A dlc of 0 gives an empty payload.
            for (int i = 0; i < dlc; ++i)
            {
                payload[i] = buffer[i];
            }

            return payload;
        }
        #endregion

        /// <summary>
        /// Gets a channel by name. If no channel can be found, it returns null.
        /// </summary>
        /// <param name="name">CAN channel name in char string form</param>
        /// <param name="channel">CAN channel object to be returned if found, otherwise, it returns null.</param>
        /// <returns>TRUE: if CAN channel has been found.</returns>
        public bool GetCANChannel(string name, out CANChannel channel)
        {
            if (Channels.Count > 0 && !String.IsNullOrWhiteSpace(name))
            {
                foreach (CANChannel c in Channels)
                {
                    if (c.Name.Equals(name))
                    {
                        channel = c;
                        return true;
                    }
                }
            }

            channel = null;
            return false;
        }

        /// <summary>
        /// Adds a CAN notification identifier. Only one identifier can be notified
        /// at most.
        /// </summary>
        /// <param name="identifier">CAN message identifier to register with the CAN notification subsystem</param>
        public void AddCANNotificationIdentifier(int identifier)
        {
            if (!mCANNotifyIdentifiers.Contains(identifier))
                mCANNotifyIdentifiers.Add(identifier);
        }

        /// <summary>
        /// Removes a CAN message identifier from the CAN notification subsystem
        /// </summary>
        /// <param name="identifier">CAN message identifier to unregister with the CAN notification subsystem</param>
        public void RemoveCANNotificationIdentifier(int identifier)
        {
            if (mCANNotifyIdentifiers.Contains(identifier))
                mCANNotifyIdentifiers.Remove(identifier);
        }

        /// <summary>
        /// Clears the entire registry of CAN identifiers registered with the CAN notification subsystem
        /// </summary>
        public void ClearAllCANNotificationIdentifiers()
        {
            mCANNotifyIdentifiers.Clear();
        }

        /// <summary>
        /// Registers a CAN trigger with an identifier and pointer to an outside predicate callback
        /// </summary>
        /// <param name="triggerID">CAN identifier</param>
        /// <param name="callback">callback method predicate</param>
        /// <param name="error">error message of registration fails</param>
        /// <returns>boolean Flag indicating whether or not registration was successful</returns>
        public bool RegisterCANTrigger(int triggerID, CANTriggerEventHandler callback, out string error)
        {
            error = null;
            if (!IsRXActive)
            {
                // A duplicate id returns false with error still null. Only a running worker
                // produces an error message.
                if (!mCANTriggerIdentifiers.Contains(triggerID))
                {
                    mCANTriggerIdentifiers.Add(triggerID);
                    // The same callback is attached only once, however many ids it is registered
                    // for.
                    if (CANTrigger == null || !CANTrigger.GetInvocationList().Contains(callback))
                        CANTrigger += callback;

                    return true;
                }
            }
            else
            {
                error = "Need to go off CAN bus before adding CAN triggers!";
            }

            return false;
        }

        /// <summary>
        /// Unregisters a CAN trigger with an identifier and pointer to an outside predicate callback
        /// </summary>
        /// <param name="triggerID">CAN identifier</param>
        /// <param name="callback">callback method predicate</param>
        /// <param name="error">error message of registration fails</param>
        /// <returns>boolean Flag indicating whether or not registration was successful</returns>
        public bool UnregisterCANTrigger(int triggerID, CANTriggerEventHandler callback, out string error)
        {
            error = null;
            if (mCANTriggerIdentifiers.Contains(triggerID))
            {
                // remove trigger id from list
                mCANTriggerIdentifiers.Remove(triggerID);

                // remove callback from invokation list
                if (mCANTriggerIdentifiers.Count == 0)
                    ClearAllCANTriggers();
                else if (CANTrigger != null && CANTrigger.GetInvocationList().Length > 1 && CANTrigger.GetInvocationList().Contains(callback))
                    CANTrigger -= callback;

                return true;
            }
            else
            {
                error = string.Format("Failed to find trigger id: {0}", triggerID);
                return false;
            }
        }

        /// <summary>
        /// Clears all CAN trigger identifiers which will effectively remove all CAN triggers
        /// to notify callback events from occurring.
        /// </summary>
        public void ClearAllCANTriggers()
        {
            // While receiving, the worker reads the trigger list and invokes CANTrigger without a
            // null check, so clearing is refused until RX has stopped.
            if (!IsRXActive)
            {
                mCANTriggerIdentifiers.Clear();
                if (CANTrigger != null)
                    CANTrigger = null;
            }
        }

        /// <summary>
        /// Starts the RX worker again once its previous run has ended, if a restart was requested.
        /// </summary>
        private void RXWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (mRestartRXOnCompleted)
            {
                mRestartRXOnCompleted = false;
                ReceiveRXMessages(true);
            }
        }

        /// <summary>
        /// Button press toggle event to activate RX worker thread to
        /// poll for CAN messages from CAN driver. It also flushes RX queue.
        /// </summary>
        /// <param name="RX">Flag indicating whether to activate or disable receive mode (RX)</param>
        public void ReceiveRXMessages(bool RX)
        {
            try
            {
                // ACTIVATE RX
                if (RX == true)
                {
                    // if cancelation is pending, throw an exception
                    if (mRXWorker.IsBusy && mRXWorker.CancellationPending)
                        throw new Exception("CAN RX worker is currently busy!");

                    // otherwise, activate RX if there is no outstanding CAN RX requests
                    if (!mRXWorker.IsBusy)
                    {
                        // execute CAN message polling
                        mRXWorker.RunWorkerAsync();
                    }
                }
                // DEACTIVATE RX
                else
                {
                    // CancelAsync only requests the stop. The worker ends after its current
                    // canReadSync wait, which is at most 500 ms.
                    mRXWorker.CancelAsync();
                    FlushDriverRXQueue(ConnectedChannel);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("CAN Connection RX Thread Error: " + e.Message, "CAN CONNECTION ERROR",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reconfigures the RX worker thread method into an interrupt method
        /// </summary>
        /// <param name="interruptEvent">Thread event which is triggered by new message available</param>
        /// <returns>flag to indicate whether correct to configure</returns>
        public bool SetInterruptQueryMode(ref AutoResetEvent interruptEvent)
        {
            // DoWork handlers must not be swapped while the worker runs. The call is refused if
            // the worker is busy or the event is null.
            if (mRXWorker.IsBusy || interruptEvent == null)
                return false;

            // change handlers
            if (QueryMode == CANMessageQueryMode.Polling)
            {
                // store reference
                mInterruptMessageAvailableEvent = interruptEvent;

                // change handler
                mRXWorker.DoWork -= RXWorkerQueryPollingDoWork;
                mRXWorker.DoWork += RXWorkerQueryInterruptDoWork;

                // change the flag
                mQueryMode = CANMessageQueryMode.Interrupt;
            }

            return true;
        }

        /// <summary>
        /// Reconfigures to polling method
        /// </summary>
        /// <returns>flag to indicate whether correct to configure</returns>
        public bool SetPollingQueryMode()
        {
            // Switching is refused while the worker runs, for the same reason as in
            // SetInterruptQueryMode.
            if (mRXWorker.IsBusy)
                return false;

            // change handlers
            if (QueryMode == CANMessageQueryMode.Interrupt)
            {
                // change handler
                mRXWorker.DoWork -= RXWorkerQueryInterruptDoWork;
                mRXWorker.DoWork += RXWorkerQueryPollingDoWork;

                // change the flag
                mQueryMode = CANMessageQueryMode.Polling;
            }

            return true;
        }

        /// <summary>
        /// Adding RX messages to the queue
        /// </summary>
        public void PauseQueue()
        {
            mResumeQueue = false;
        }

        /// <summary>
        /// Resume queuing of RX messages
        /// </summary>
        public void ResumeQueue()
        {
            mResumeQueue = true;
        }

        /// <summary>
        /// Dequeue operation on FIFO queue of CAN messages.
        /// </summary>
        /// <param name="data">CAN message to be dequeued if successful</param>
        /// <returns></returns>
        public bool TryDequeue(out CANMessageData data)
        {
            return mRXQueue.TryDequeue(out data);
        }

        /// <summary>
        /// Flush all messages in FIFO queue of CAN messages. This method is called by and
        /// is using a concurrent FIFO queue.
        /// </summary>
        /// <param name="msDelay">Time in milliseconds to flush</param>
        /// <returns></returns>
        public bool FlushCANQueue(double milliTimeout = 10)
        {
            var timeOffset = DateTime.Now;
            CANMessageData data;

            // ensure queue is not paused
            bool isQueuePaused = IsQueuePaused;
            // Queueing is paused during the drain so the worker cannot refill the queue while it
            // is being emptied. The earlier pause state is restored afterwards.
            PauseQueue();
            // The drain is bounded by wall-clock time. With the default 10 ms, a large queue may
            // not empty fully, and the return value then reports false.
            while (!mRXQueue.IsEmpty && DateTime.Now < timeOffset.AddMilliseconds(milliTimeout))
                mRXQueue.TryDequeue(out data);

            // restore queue pause option
            if (!isQueuePaused)
                ResumeQueue();

            return mRXQueue.IsEmpty;
        }

        /// <summary>
        /// Flush all messages in FIFO queue of CAN messages. This method is called by and
        /// is using a concurrent FIFO queue. List of messages popped off this retrieved
        /// </summary>
        /// <param name="msDelay">Time in milliseconds to flush</param>
        /// <returns></returns>
        public bool FlushCANQueue(double milliTimeout, out List<CANMessageData> msgs)
        {
            var timeOffset = DateTime.Now;
            msgs = new List<CANMessageData>();
            CANMessageData data;

            // ensure queue is not paused
            bool isQueuePaused = IsQueuePaused;
            // Same pause-and-restore rule as the other overload. Drained messages are returned in
            // FIFO order.
            PauseQueue();
            while (!mRXQueue.IsEmpty && DateTime.Now < timeOffset.AddMilliseconds(milliTimeout))
            {
                if (mRXQueue.TryDequeue(out data))
                    msgs.Add(data);
            }

            // restore queue pause option
            if (!isQueuePaused)
                ResumeQueue();

            return mRXQueue.IsEmpty;
        }

        /// <summary>
        /// Flush the queue buffer within the CAN driver
        /// </summary>
        public void FlushDriverRXQueue(CANChannel channel)
        {
            // A negative handle means the channel was never opened, so the driver call is skipped.
            if (channel == null || channel.Handle < 0) return;
            Canlib.canFlushReceiveQueue(channel.Handle);
        }

        /// <summary>
        /// Flush the queue buffer within the CAN driver
        /// </summary>
        public void FlushDriverRXQueue()
        {
            FlushDriverRXQueue(ConnectedChannel);
        }
        /// <summary>
        /// Flushes the TX driver queue which tracks the messages transmitted by the CAN device yet to be transfered to the BUS
        /// </summary>
        public void FlushDriverTXQueue(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0) return;
            Canlib.canFlushTransmitQueue(channel.Handle);
        }

        /// <summary>
        /// Flushes the TX driver queue which tracks the messages transmitted by the CAN device yet to be transfered to the BUS
        /// </summary>
        public void FlushDriverTXQueue()
        {
            FlushDriverTXQueue(ConnectedChannel);
        }
        #region OpenCloseMethods

        /// <summary>
        /// Opens one of the Kvaser CAN channels at the specified baudrate.
        /// 
        /// Channel
        /// An integer containing the number of the circuit to be opened.
        /// 
        /// baudRate
        /// An integer number containing the intended bit rate to be used on the CAN bus
        /// connected to this circuit.
        /// 
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public void OpenConnection(CANChannel channel, int baudRate, bool noInitAccess)
        {
            /*
             * Return Values
             * 
             * Returns a handle (obtained with canOpenChannel()) to the CAN channel or an error 
             * is returned.
             * 
             * Value       Description
             * canERR_PARAM         Invalid channel.  
             * canERR_NOTINITIALIZED
             *                      Library not initialized (E.g. when the .dll executable is compiled into a 16-bit application.)
             * canERR_NOCHANNELS    No channel avaliable. (Because of hardware error or because all available channels are in use.)
             * canERR_INVHANDLE     Handle is not valid
             * 
             */
            try
            {
                int handle = -1;

                // check here
                if (channel.Channel < 0)
                    throw new Exception("Invalid CAN Channel: " + channel.Channel.ToString());

                // perform open on channel
                if (noInitAccess)
                {
                    // canOPEN_NO_INIT_ACCESS opens the channel without taking initialization
                    // access to the bus parameters.
                    handle = Canlib.canOpenChannel(channel.Channel, Canlib.canOPEN_ACCEPT_VIRTUAL | Canlib.canOPEN_NO_INIT_ACCESS);
                }
                else
                    // default open
                    handle = Canlib.canOpenChannel(channel.Channel, Canlib.canOPEN_ACCEPT_VIRTUAL);

                // check handle initialization on channel
                if (handle < 0)
                    throw new Exception("Failed to open CAN channel");

                channel.Handle = handle;

                // set baud rate and apply settings
                SetBaudRate(channel, baudRate);

                // put CAN device on bus
                if (!channel.ConnectionStatus)
                    GoOnBus(channel);

                // The channel is recorded as connected even if going on bus failed.
                // ConnectedChannel checks ConnectionStatus before returning it.
                mConnectedChannel = channel;
            }
            catch (Exception e)
            {
                MessageBox.Show("Open CANConnection: " + e.Message, "CAN CONNECTION ERROR",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set driver to silent CAN bus
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        /// <param name="isSilent">set to true to run on silent mode, otherwise, false to run on normal mode</param>
        public void SetDriverMode(CANChannel channel, bool isSilent)
        {
            if (isSilent)
            {
                // silent mode will only collect statistical data
                // and will not send or ack messages
                Canlib.canSetBusOutputControl(channel.Handle, Canlib.canDRIVER_SILENT);
            }
            else
            {
                // normal mode
                Canlib.canSetBusOutputControl(channel.Handle, Canlib.canDRIVER_NORMAL);
            }
        }

        /// <summary>
        /// Method deactivates CAN shield which garbage collects
        /// </summary>
        public void CloseConnection(CANChannel channel)
        {
            /* 
             * Return Values
             * Returns canOK if success ( != canOK if failure).
             * 
             * Value       Description
             * 
             * canERR_HARDWARE      A hardware error was detected.
             * canERR_INVHANDLE     Invalid handle
             * canERR_INTERNAL      An internal error in the driver was detected. 
             * canERR_NOTINITIALIZED
             *                      Library not initialized (E.g. when the .dll executable is compiled into a 16-bit application.)
             * 
             */
            if (channel != null)
            {
                // disable callbacks and bus so hardware can be closed
                if (channel.ConnectionStatus)
                    GoOffBus(channel);

                // The status of canClose is overwritten by the next assignment, so mStatus always
                // ends as canERR_INVHANDLE.
                mStatus = Canlib.canClose(channel.Handle);
            }

            mStatus = Canlib.canStatus.canERR_INVHANDLE;
        }

        public void CloseCurrentConnection()
        {
            CloseConnection(ConnectedChannel);
        }
        #endregion

        #region MessageMethods

        /// <summary>
        /// Overloaded send message 
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        /// <param name="msg">array of CAN payload</param>
        /// <param name="dlc">CAN message length</param>
        /// <param name="flags">Bit mask a flag which controls the type of CAN message that is sent</param>
        /// <returns>true: if CAN message was succesfully queued to the CAN driver</returns>
        public bool SendCANMessage(CANChannel channel, int identifier, byte[] msg, int dlc, int flags)
        {
            /*
             * Return Values
             * 
             * Returns canOK (zero) if success ( != zero if an error occurred).
             * When used in non-queued mode (i.e. when the flag canMSG_DELAY_SEND was not specified
             * in canOpenChannel() ), this method returns canOK only if the driver successfully queued
             * the message for transmission. Use the status callback functions to trace the progress.
             * 
             * 
             * Value        Description
             * canERR_PARAM Bad parameter, e.g.
             *                  Invalid hnd
             *                  Empty msg buffer
             *                  Illegal flag combination
             *                  
             * canERR_NOTINITIALIZED
             *              Library not initialized (E.g. when the .dll executable is compiled for a 16-bit application.)
             * canERR_NOHANDLE
             *              Handle is invalid
             * canERR_TXBUFOFL
             *              Transmit buffer overflow (Use canIoCtl() to flush the transmit queue.)
             * canERR_NOCHANNELS
             *              No channels avaliable
             * canERR_TIMEOUT
             *              The CAN message could not be transmitted because of a timeout.
             * canERR_INTERNAL
             *              An internal error in the driver was detected.
             * 
             */

            if (channel == null || !channel.ConnectionStatus)
                return false;

            // A dlc longer than the array is refused before reaching the driver.
            if (msg.Length < dlc)
                return false;

            mStatus = Canlib.canWrite(channel.Handle, identifier, msg, dlc, flags);

            return mStatus == Canlib.canStatus.canOK;
        }

        /// <summary>
        /// Overloaded send message which uses default flags CAN message
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        /// <param name="msg">array of CAN payload</param>
        /// <returns>true: if CAN message was succesfully queued to the CAN driver</returns>
        public bool SendCANMessage(CANChannel channel, int identifier, byte[] msg)
        {
            try
            {
                // The length comes from msg.Length, and the frame type follows the channel's
                // IsExtended flag. Any exception, such as a null channel, returns false.
                mStatus = Canlib.canWrite(channel.Handle, identifier, msg, msg.Length, (channel.IsExtended) ? Canlib.canMSG_EXT : Canlib.canMSG_STD);
                return mStatus == Canlib.canStatus.canOK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overloaded send message using current connected channel to send default flags CAN message
        /// </summary>
        /// <param name="identifier">CAN message identification number</param>
        /// <param name="msg">array of CAN payload</param>
        /// <returns>true: if CAN message was succesfully queued to the CAN driver</returns>
        public bool SendCANMessage(int identifier, byte[] msg)
        {
            try
            {
                // This overload uses the channel last opened, not the ConnectedChannel fallback.
                // It returns false if none has been opened.
                mStatus = Canlib.canWrite(mConnectedChannel.Handle, identifier, msg, msg.Length, (mConnectedChannel.IsExtended) ? Canlib.canMSG_EXT : Canlib.canMSG_STD);
                return mStatus == Canlib.canStatus.canOK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overloaded send message which uses customized flags. This method uses the current
        /// connected CAN channel
        /// </summary>
        /// <param name="msg">array of CAN payload</param>
        /// <param name="flags">Bit mask a flag which controls the type of CAN message that is sent</param>
        /// <returns>true: if CAN message was succesfully queued to the CAN driver</returns>
        public bool SendCANMessage(int identifier, byte[] msg, int flags)
        {
            try
            {
                mStatus = Canlib.canWrite(mConnectedChannel.Handle, identifier, msg, msg.Length, flags);
                return mStatus == Canlib.canStatus.canOK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method retrieves the number of milliseconds since time of last CAN reset
        /// </summary>
        /// <param name="timestamp">retrieved current timestamp</param>
        /// <returns></returns>
        public bool GetCurrentTimestamp(out Int64 time)
        {
            try
            {
                // current time of hardware clock in milliseconds
                time = Canlib.canReadTimer(mConnectedChannel.Handle);
                return true;
            }
            catch
            {
                time = 0;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Method which clears or resets CAN bus statistics on driver.
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        public void ClearBusStatistics(CANChannel channel)
        {
            /*
             * Return Values
             * 
             * Returns canOK if success ( canERR_PARAM if the channel is invalid).
             * 
             * Value                Description.
             * 
             * canERR_NOTINITIALIZED
             *                      Library not initialized (E.g. when the .dll executable is compiled for a 16-bit application.)
             * canERR_NOCHANNELS    No channels avaliable
             * canERR_INTERNAL      An internal error in the driver was detected.
             * 
             */

            if (channel != null)
                Canlib.canResetBus(channel.Handle);
        }
        /// <summary>
        /// Method which clears or resets CAN bus statistics on driver.
        /// </summary>
        public void ClearBusStatistics()
        {
            ClearBusStatistics(ConnectedChannel);
        }

        /// <summary>
        /// Method which puts CAN shield into a free floating state on the CAN bus for communication
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        /// <returns>true: if CAN device successfully went on bus</returns>
        public bool GoOnBus(CANChannel channel)
        {
            /*
             * Return values.
             * 
             * Returns canOK (zero) if success ( != zero if failure).
             * 
             * Value    Description
             * canERR_HARDWARE  A hardware error has been detected.
             * canERR_INVHANDLE Invalid handle
             * canERR_NOTINITIALIZED
             *                  Library not initialized (E.g. when the .dll executable is compiled for a 16-bit application.)
             * 
             */

            if (channel == null)
                return false;

            mStatus = Canlib.canBusOn(channel.Handle);

            // ConnectionStatus is set only after canBusOn succeeds. Every ConnectedChannel lookup
            // relies on this flag.
            if (mStatus != Canlib.canStatus.canOK)
                return false;

            // mark this channel as valid for communications
            channel.ConnectionStatus = true;

            return true;
        }
        
        /// <summary>
        /// Method which puts channel into offline state on the CAN bus and stops all communications
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        /// <returns>true: if CAN device successfully went off bus</returns>
        public bool GoOffBus(CANChannel channel)
        {
            /*
             * Return values.
             * 
             * Returns canOK (zero) if success ( != zero if failure).
             * 
             * Value    Description
             * canERR_HARDWARE  A hardware error has been detected.
             * canERR_INVHANDLE Invalid handle
             * canERR_NOTINITIALIZED
             *                  Library not initialized (E.g. when the .dll executable is compiled for a 16-bit application.)
             * 
             */

            if (channel == null)
                return false;

            // stop the attached receive worker
            mStatus = Canlib.canBusOff(channel.Handle);

            // If canBusOff fails, RX is left running and the channel stays marked as connected.
            if (mStatus != Canlib.canStatus.canOK)
                return false;
            
            // stop RX thread
            ReceiveRXMessages(false);
            
            // mark this channel as NOT valid for communications
            channel.ConnectionStatus = false;
            
            return true;
        }
        
        /// <summary>
        /// Method which sets the CAN channels baudrate 
        /// </summary>
        /// <param name="channel">CAN channel instance</param>
        public void SetBaudRate(CANChannel channel, int baudRate)
        {
            /*
             * Return Values
             * 
             * Returns canOK (zero) if success.
             * Invokes error console printf on error codes:
             * canERR_NOCHANNELS  No channels avaliable.
             * canERR_NOTINITIALIZED  The CANLib is not initialized.
             * canERR_INTERNAL  An internal error has been detected. This may be an indication of a bug in CANLib. Please contact support@kvaser.com if this happens. 
             *                  An internal timeout may also occur if the operation takes too long time. See the reference manual for the actual hardware for more info.  
             * 
             */ 

            if (channel == null)
                return;

            // If you pass channel 0 and open using canOPEN_AS_ANY_TYPE, you can set the baudrate to  
            // -1..-8 (see Bit Rates) but when querying with canIOCTL_GET_BUS_PARAMS, it will always 
            // return -1.
            bool wasReceiving = false;
            if (channel.ConnectionStatus)
            {
                wasReceiving = mRXWorker.IsBusy && !mRXWorker.CancellationPending;

                // turn off bus to fetch parameters
                if (!GoOffBus(channel))
                    return;
            }

            // fix incomming baudrate
            switch (baudRate)
            {
                // Plain bit rates in hertz are mapped to Canlib bit-rate constants. Values that
                // are already such constants fall through unchanged.
                case 50000:
                    baudRate = Canlib.canBITRATE_50K;
                    break;

                case 62500:
                    baudRate = Canlib.canBITRATE_62K;
                    break;

                case 83333:
                    baudRate = Canlib.canBITRATE_83K;
                    break;

                case 100000:
                    baudRate = Canlib.canBITRATE_100K;
                    break;

                case 125000:
                    baudRate = Canlib.canBITRATE_125K;
                    break;

                case 250000:
                    baudRate = Canlib.canBITRATE_250K;
                    break;

                case 500000:
                    baudRate = Canlib.canBITRATE_500K;
                    break;

                case 1000000:
                    baudRate = Canlib.canBITRATE_1M;
                    break;
            }

            // An unmatched rate leaves this status in place, so mBaudrate is not updated and no
            // bus parameters are written.
            mStatus = Canlib.canStatus.canERR_NOTFOUND;

            if (baudRate == Canlib.canBITRATE_50K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_50K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_62K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_62K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_83K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_83K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_100K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_100K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_125K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_125K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_250K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_250K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_500K)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_500K, 0, 0, 0, 0, 0);
            }
            else if (baudRate == Canlib.canBITRATE_1M)
            {
                mStatus = Canlib.canSetBusParams(channel.Handle, Canlib.canBITRATE_1M, 0, 0, 0, 0, 0);
            }

            if (mStatus == Canlib.canStatus.canOK)
            {
                mBaudrate = baudRate;
            }

            // The channel is always put back on the bus afterwards, even when setting the rate
            // failed.
            if (!channel.ConnectionStatus)
            {
                GoOnBus(channel);
            }

            // Reception that GoOffBus stopped starts again once the channel is back on the bus.
            if (wasReceiving && channel.ConnectionStatus)
            {
                mRestartRXOnCompleted = true;
                if (!mRXWorker.IsBusy)
                {
                    mRestartRXOnCompleted = false;
                    ReceiveRXMessages(true);
                }
            }
        }
        /// <summary>
        /// An 11-bit identifier is sufficient.  ~0, hence, can only be applied on extended
        /// message acceptance filters
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mask"></param>
        public void SetChannelMask(CANChannel channel, int mask, int code, bool isExtended)
        {
            if (channel == null) return;
            if (isExtended)
            {
                // set mask(s) applied during driver filtering of RX messages
                channel.SetChannelMaskParams(mask, code, isExtended);
                // In canSetAcceptanceFilter the last argument selects the id format: 1 is extended
                // and 0 is standard. The requested code and mask apply to the chosen format.
                Canlib.canSetAcceptanceFilter(channel.Handle, code, mask, 1);
                // The other id format gets code 0 with mask 0xFFFF. In the extended branch this
                // covers standard frames.
                Canlib.canSetAcceptanceFilter(channel.Handle, 0, Convert.ToInt32(0xFFFF), 0);
            }
            else
            {
                // set mask(s) applied during driver filtering of RX messages
                channel.SetChannelMaskParams(mask, code, isExtended);
                Canlib.canSetAcceptanceFilter(channel.Handle, code, mask, 0);
                // The other id format gets code 0 with mask 0xFFF. In the standard branch this
                // covers extended frames.
                Canlib.canSetAcceptanceFilter(channel.Handle, 0, Convert.ToInt32(0xFFF), 1);
            }
        }

        /// <summary>
        /// Method to allow message filtering of RX messages which will block or discard 
        /// messages not within defined range
        /// </summary>
        /// <param name="channel">CAN Channel device</param>
        /// <param name="lowerID">CAN ID Lower bound on range</param>
        /// <param name="higherID">CAN ID Higher bound on range</param>
        public void SetChannelRXRangeFilter(CANChannel channel, int lowerID, int higherID)
        {
            if (channel == null) return;

            // save range
            channel.RXAcceptanceRange[0] = lowerID;
            channel.RXAcceptanceRange[1] = higherID;
        }

        /// <summary>
        /// This methods retrieves CAN bus statistic information.  The information gathered captures
        /// throughput and error rate on CAN channel between last reset.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="stat"></param>
        /// <returns></returns>
        public bool GetBusStatistics(CANChannel channel, out Canlib.canBusStatistics stat)
        {
            if (channel != null)
            {
                // request that VCI firmware produces 
                Canlib.canRequestBusStatistics(channel.Handle);

                // initialize space for return object
                mStatus = Canlib.canGetBusStatistics(channel.Handle, out stat);

                // check that operation was successful
                return (mStatus == Canlib.canStatus.canOK);
            }
            // invalid handle
            else
            {
                mStatus = Canlib.canStatus.canERR_INVHANDLE;
                stat = new Canlib.canBusStatistics();
                return false;
            }
        }

        /// <summary>
        /// This methods retrieves CAN bus statistic information for current connected channel
        /// </summary>
        /// <param name="stat"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool GetBusStatistics(out Canlib.canBusStatistics stat, out Canlib.canStatus status)
        {
            if (GetBusStatistics(ConnectedChannel, out stat))
            {
                // On success, status holds the chip status instead of the statistics call's
                // status.
                status = Canlib.canRequestChipStatus(ConnectedChannel.Handle);
                return true;
            }
            else
            {
                // On failure, the status from the failed statistics call is passed back.
                status = mStatus;
                stat = new Canlib.canBusStatistics();
                return false;
            }
        }
        #region InitHandlers

        /// <summary>
        /// Method to prepare the canLib instance to refresh channel numbers
        /// </summary>
        public void InitializeLibrary()
        {
            try
            {
                // Clearing first keeps repeated calls from duplicating entries. Any open channel
                // objects are dropped from the list.
                mChannels.Clear();
                // Initialize the CANLIB library. Before any (other) functions in CANLIB are called,
                // the library need to initialize itself. It also finds all available hardware
                // and prepares a list of CAN channels.
                // If canInitializeLibrary is called more than once, subsequent calls are ignored.

                // Initialize the CANLIB library.
                Canlib.canInitializeLibrary();

                // Get number of channels available in the system
                mStatus = Canlib.canGetNumberOfChannels(out mNumOfChan);

                // container used for driver calls
                object data;

                // temporary string read
                string tName = "";

                // temporarily store channel data
                CANChannel tempChannel = new CANChannel(-1);

                // Obtain specific information about the located channels
                // build available channel list
                for (int i = 0; i < mNumOfChan; ++i)
                {
                    tempChannel.Channel = i;

                    // Get the channel name
                    mStatus = Canlib.canGetChannelData(i, Canlib.canCHANNELDATA_CHANNEL_NAME, out data);

                    // If the name data is not a string, the name stays at the constructor default.
                    tName = data as string;
                    if (tName != null)
                        tempChannel.Name = tName;

                    // extract card type
                    mStatus = Canlib.canGetChannelData(i, Canlib.canCHANNELDATA_CARD_TYPE, out data);
                    if (data != null)
                        tempChannel.SetTransceiverType((UInt32)data);

                    tempChannel.ConnectionStatus = false;

                    // add to existing list
                    mChannels.Add(tempChannel);

                    // A fresh object is created for each index so that list entries do not share
                    // state. Each one starts with Channel -1 until the next loop assigns it.
                    tempChannel = new CANChannel(-1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error initializing library: " + ex.Message, "CAN CONNECTION ERROR",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Perform clean exit of all physical CAN channels used to prevent long startup times expected
        /// when channels have not been properly closed.
        /// </summary>
        public void UninitializeLibrary()
        {
            foreach (var channel in Channels)
            {
                // turn bus off and close channel
                if (channel.ConnectionStatus)
                {
                    GoOffBus(channel);
                    Canlib.canClose(channel.Handle);
                }
            }

            // uninitialize CANLib
            Canlib.canUnloadLibrary();
        }

        # endregion

        /// <summary>
        /// Flashes CAN device LEDS
        /// </summary>
        public void FlashLEDS(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The LEDs flash in alternating patterns with 50 ms pauses between calls. This blocks
            // the calling thread for at least 150 ms.
            Canlib.kvFlashLeds(channel.Handle, 0, 300);
            Thread.Sleep(50);
            Canlib.kvFlashLeds(channel.Handle, 1, 100);
            Thread.Sleep(50);
            Canlib.kvFlashLeds(channel.Handle, 0, 300);
            Thread.Sleep(50);
            Canlib.kvFlashLeds(channel.Handle, 1, 100);
        }

        /// <summary>
        /// Method performs beep test
        /// </summary>
        /// <param name="channel"></param>
        public void BeepTest(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // This requests a 1000 Hz beep lasting 500 ms.
            Canlib.kvBeep(channel.Handle, 1000, 500);
        }

        /// <summary>
        /// Perform self test on current connected channel
        /// </summary>
        /// <param name="connectedChannel"></param>
        /// <param name="result"></param>
        public void SelfTest(CANChannel channel, out String result)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                result = string.Empty;
                return;
            }

            Int32 selfTestResult;
            // The raw return code is reported without interpretation.
            Canlib.kvSelfTest(channel.Handle, out selfTestResult);

            // build string
            result = string.Format("Self Test Return Code: {0}", selfTestResult);
        }

        public string GetHardwareRevisionNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";

            object data;
            Canlib.canGetChannelData(channel.Channel, Canlib.canCHANNELDATA_CARD_HARDWARE_REV, out data);

            // extract driver information
            if (data != null && data.GetType() == typeof(long))
            {
                // BitConverter gives little-endian bytes on x86. Reversing puts the most
                // significant byte first. For example, 0x0000000000020003 gives major 2 and minor
                // 3.
                var capabilityBytes = BitConverter.GetBytes((long)data).Reverse().ToArray();

                // process in chunks of 8 per major and minor revision numbers
                if (capabilityBytes.Length == 8)
                {
                    // Only the lower four bytes are read. The upper four are ignored.
                    UInt16 major = (UInt16)((capabilityBytes[4] * 256) + capabilityBytes[5]);
                    UInt16 minor = (UInt16)((capabilityBytes[6] * 256) + capabilityBytes[7]);
                    return string.Format("Major: {0}, Minor: {1}", major, minor);
                }
                else
                    return "N/A";
            }
            else
                return "N/A";
        }
        public string GetFirmwareRevisionNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";

            object data;
            Canlib.canGetChannelData(channel.Channel, Canlib.canCHANNELDATA_CARD_FIRMWARE_REV, out data);

            // extract driver information
            if (data != null && data.GetType() == typeof(long))
            {
                // The same most-significant-first order is used here. For example,
                // 0x0001000200030004 gives 1.2.3.4.
                var firmwareBytes = BitConverter.GetBytes((long)data).Reverse().ToArray();

                // process in chunks of 8 for major.minor.release.build
                if (firmwareBytes.Length == 8)
                {
                    UInt16 major = (UInt16)((firmwareBytes[0] * 256) + firmwareBytes[1]);
                    UInt16 minor = (UInt16)((firmwareBytes[2] * 256) + firmwareBytes[3]);
                    UInt16 release = (UInt16)((firmwareBytes[4] * 256) + firmwareBytes[5]);
                    UInt16 build = (UInt16)((firmwareBytes[6] * 256) + firmwareBytes[7]);
                    return string.Format("Major: {0}, Minor: {1}, Release: {2}, Build: {3}", major, minor, release, build);
                }
                else
                    return "N/A";
            }
            else
                return "N/A";
        }
        public string GetChannelPhysicalPosition(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";

            object data;
            Canlib.canGetChannelData(channel.Channel, Canlib.canCHANNELDATA_DEVICE_PHYSICAL_POSITION, out data);

            if (data != null && data.GetType() == typeof(int))
            {
                int physicalPosition = (int)data;
                // The position is printed in hexadecimal. Negative values are reported as N/A.
                return (physicalPosition >= 0) ? string.Format("Physical Position: {0:X}", physicalPosition) : "N/A";
            }
            else
                return "N/A";
        }
        /// <summary>
        /// Extracts the driver file version used to drive the virtual connection to the CAN device
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public string GetChannelDriverFileVersion(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";

            object data;
            Canlib.canGetChannelData(channel.Channel, Canlib.canCHANNELDATA_DRIVER_FILE_VERSION, out data);

            // extract file version in driver
            if (data != null && data.GetType() == typeof(int[]))
            {
                var fileVersion = (int[])data;

                // The version is read in reverse index order: element 3 is major, element 2 is
                // minor and element 0 is build. Element 1 is not shown.
                if (fileVersion.Length == 4)
                {
                    var major = fileVersion[3];
                    var minor = fileVersion[2];
                    var build = fileVersion[0];
                    return string.Format("Major: {0}, Minor: {1}, Build: {2}", major, minor, build);
                }
                else
                    return "N/A";
            }
            else
                return "N/A";
        }

        /// <summary>
        /// Returns serial number of CAN device and appends result code
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public string GetCardSerialNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";

            object data;
            Canlib.canGetChannelData(channel.Channel, Canlib.canCHANNELDATA_CARD_SERIAL_NO, out data);

            // extract driver information
            if (data != null && data.GetType() == typeof(long))
            {
                var serialNumber = (long)data;

                // A serial number of zero is reported as N/A. Otherwise it is shown in both
                // decimal and hexadecimal.
                if (serialNumber != 0)
                    return serialNumber.ToString() + " (0x" + serialNumber.ToString("X") + ")";
                else
                    return "N/A";
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Safely garbage collects all possible stateful information
        /// Should be used only for exiting the application!
        /// </summary>
        public void ShutDown()
        {
            // stop RX thread if running
            if (IsRXActive)
            {
                ReceiveRXMessages(false);
                FlushDriverRXQueue(ConnectedChannel);
            }

            // wait for attached CAN worker thread to finish
            int attempts = 2;
            // Two waits of one second give the worker time to notice cancellation, since its read
            // wait is 500 ms.
            while (IsRXActive && attempts-- > 0)
                Thread.Sleep(1000);

            // go off bus and close all virtual CAN connections
            foreach (var channel in Channels)
            {
                // Channels still on bus are taken off and closed. CloseConnection skips GoOffBus
                // because the flag has already been cleared.
                if (channel.ConnectionStatus)
                {
                    GoOffBus(channel);
                    CloseConnection(channel);
                }
            }
        }

        #region Enumeration Interface Members
        /// <summary>
        /// enumerable method
        /// </summary>
        /// <returns></returns>
        public IEnumerator<CANChannel> GetEnumerator()
        {
            return Channels.GetEnumerator();
        }

        /// <summary>
        /// enumerable interface member
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Channels.GetEnumerator();
        }
        #endregion

        #region Resource Management Methods
        /// <summary>
        /// Garbage collects all remaining communications processes and allocated memory
        /// </summary>
        public void Dispose()
        {
            ShutDown();

            // flush RX messages
            PauseQueue();
            // ShutDown may already have stopped the worker, so this applies only if it is still
            // busy. The final queue flush is given up to one second.
            if (mRXWorker.IsBusy)
                mRXWorker.CancelAsync();
            if (mRXQueue != null)
                FlushCANQueue(1000);
        }
        #endregion
    }
}
