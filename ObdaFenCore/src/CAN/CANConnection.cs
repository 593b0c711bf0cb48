using canlibCLSNET;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace ObdaFen.Core.CAN
{
    /// <summary>
    /// Provides functionality to allow it's users to connect, send and received messages to and from a CAN bus
    /// </summary>
    public class CANConnection : IEnumerable<CANChannel>
    {
        #region Constants

        /// <summary>
        /// Constant to AND with CANMessage.Identifer to force extended addressing
        /// </summary>
        public const int EXTENDED_ID_BITMASK = 0x3FFFFFFF;

        /// <summary>
        /// Constant to AND with CANMessage.Identifer to force standard addressing
        /// </summary>
        public const int STANDARD_ID_BITMASK = 0x7FF;

        /// <summary>
        /// Default read receive message queue depth
        /// </summary>
        public const int DEFAULT_QUEUE_DEPTH = 1024;
        #endregion

        #region Types, classes and interfaces
        /// <summary>
        /// Disposable handle returned by Suspend. It runs the given callback once on an explicit
        /// Dispose, which clears the suspend flag.
        /// </summary>
        public class ReceiveSuspender : IDisposable
        {
            private EventHandler<EventArgs> mReceivedStarted = null;

            public ReceiveSuspender(EventHandler<EventArgs> receiveStarted)
            {
                if (receiveStarted != null)
                {
                    mReceivedStarted = receiveStarted;
                }
            }

            #region Destructors

            /// <summary>
            /// The finalizer passes false, so a suspender that is never disposed never invokes the
            /// callback and receiving stays suspended.
            /// </summary>
            ~ReceiveSuspender() => Dispose(false);

            #endregion

            #region Methods

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                // The callback only runs from Dispose(true). Disposing a second time invokes it
                // again, which only clears the flag a second time.
                if (disposing && mReceivedStarted != null)
                {
                    mReceivedStarted(this, EventArgs.Empty);
                }
            }

            #endregion
        }
        #endregion

        #region Private fields

        private object mSyncRoot;
        private bool mSuspend;

        private List<CANChannel> mCANChannels;
        private CANChannel mConnectedChannel;

        private ManualResetEventSlim mConnectionClosingEvent;

        private Queue<CANMessage> mMessageQueue;
        private int mMaxQueueDepth;
        private int mPeakQueueDepth;
        private bool mEnableRxQueue;

        private byte[] mBuffer;
        private long mLastReadTime;

        #endregion

        #region Public static methods
        /// <summary>
        /// Calculates the optimal mask to be put onto the value.
        /// </summary>
        /// <param name="code">The byte code to calculate the mask with.</param>
        /// <param name="extended">Extended addressing is true, standard addressing is false</param>
        /// <returns>The optimal mask for the code value</returns>
        public static int GetOptimalMask(int code, bool extended = true)
        {
            // Extended addressing limits the search to 29 identifier bits and standard addressing
            // to 11, because the loop bound is log2 of the chosen bitmask (about 29.99 or 10.99).
            int standardMask = extended ? EXTENDED_ID_BITMASK : STANDARD_ID_BITMASK;
            int outputMask = 0;

            // Finds the smallest power of two strictly greater than code and clears only that bit
            // from the full mask. For code 0x100 with standard addressing, 2^9 = 512 is the first
            // power above 256, so the result is ~0x200 & 0x7FF = 0x5FF.
            for (int i = 0; i < Math.Log(standardMask, 2); i++)
            {
                if (code < Math.Pow(2, i))
                {
                    outputMask = ~(int)Math.Pow(2, i) & standardMask;
                    break;
                }
            }
            // Stays 0 when code is at or above the largest power tested (2^29 extended, 2^10
            // standard). For code 0 the result clears bit 0, giving 0x7FE with standard
            // addressing.
            return outputMask;
        }
        #endregion

        #region Private static methods
        /// <summary>
        /// Builds a fresh channel list on every call, independent of any connection instance. Any
        /// library failure yields an empty array instead of an exception.
        /// </summary>
        private static IEnumerable<CANChannel> GetAvailableCANChannels()
        {
            try
            {
                Canlib.canInitializeLibrary();

                Canlib.canStatus status;
                status = Canlib.canGetNumberOfChannels(out int channelCount);

                object data;
                string name;

                // Guards against a negative channel count, which would otherwise throw when the
                // array is allocated.
                var result = new CANChannel[Math.Max(0, channelCount)];

                for (int channel = 0; channel < channelCount; channel++)
                {
                    CANChannel canChannel = new CANChannel(channel) as CANChannel;

                    status = Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CHANNEL_NAME, out data);

                    name = data as string;
                    if (name != null)
                    {
                        canChannel.Name = name;
                    }

                    status = Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CARD_TYPE, out data);

                    if (data != null)
                    {
                        // The card type is unboxed as uint, so it must come back from the library
                        // as that exact boxed type.
                        canChannel.SetTransceiverType((uint)data);
                    }
                    result[channel] = canChannel;
                }
                return result;
            }
            catch
            {
                return new CANChannel[0];
            }
        }

        /// <summary>
        /// Call this method to allow your application to see "new" CAN drivers once they're installed or activated.
        /// </summary>
        public static void RefreshCANDrivers()
        {
            // Unloading before initializing again is what lets drivers installed after startup
            // appear in the channel list.
            Canlib.canUnloadLibrary();
            Canlib.canInitializeLibrary();
        }
        #endregion

        #region Public static properties

        /// <summary>
        /// List of all available channels in the computer
        /// </summary>
        public static IEnumerable<CANChannel> AllAvailableCANChannels => GetAvailableCANChannels();

        #endregion

        #region Events
        /// <summary>
        /// Called when the receive process is started
        /// </summary>
        public event EventHandler<EventArgs> ReceiveStarted = null;

        /// <summary>
        /// Called when the receive process is stopped
        /// </summary>
        public event EventHandler<EventArgs> ReceiveStopped = null;
        #endregion

        #region Public properties

        /// <summary>
        /// Indicates of the connection is connected
        /// </summary>
        public bool IsConnected => mConnectedChannel != null && mConnectedChannel.ConnectionStatus;

        /// <summary>
        /// All available channels from this connection object
        /// </summary>
        public IEnumerable<CANChannel> Channels => mCANChannels;

        /// <summary>
        /// Gets the number of messages in the receive queue
        /// </summary>
        public int Count => mMessageQueue.Count;

        /// <summary>
        /// When true the connection has been temporarily suspended along with the public receive queue
        /// </summary>
        public bool IsSuspended => mSuspend;

        /// <summary>
        /// Gets or sets the maximum depth of the receive message queue
        /// </summary>
        public int MaxQueueDepth
        {
            get => mMaxQueueDepth;
            // Clamped to at least 1, so zero or a negative value cannot make the receive loop
            // dequeue forever.
            set => mMaxQueueDepth = Math.Max(1, value);
        }

        /// <summary>
        /// Gets the peak depth of the receive message queue (since when last connected)
        /// </summary>
        public int PeakQueueDepth => mPeakQueueDepth;

        /// <summary>
        /// Gets or sets whether the receive message queue is enabled or not
        /// </summary>
        public bool EnableReceiveQueue
        {
            get => mEnableRxQueue;
            set => mEnableRxQueue = value;
        }
        #endregion

        /// <summary>
        /// Default constructor initializes the CAN library and modules available
        /// </summary>
        public CANConnection()
        {
            mCANChannels = new List<CANChannel>();
            InitializeLibrary();

            // The first enumerated channel becomes the current channel, so SetChannelMask, the
            // flush methods and the info getters act on it before any OpenChannel call. This is
            // null when no channels exist.
            mConnectedChannel = mCANChannels.FirstOrDefault();

            // Starts signalled, so the first GoOnBus does not wait for a receive loop that never
            // ran.
            mConnectionClosingEvent = new ManualResetEventSlim(true);

            mMessageQueue = new Queue<CANMessage>();

            mSyncRoot = new object();
            mMaxQueueDepth = DEFAULT_QUEUE_DEPTH;
            mPeakQueueDepth = 0;

            mSuspend = false;

            // Scratch buffer for ReadWait. It is only used under mSyncRoot.
            mBuffer = new byte[8];
        }

        #region Private Methods

        /// <summary>
        /// Main Read receive message method when the connection is opened.  Should NOT be called explicitly by the users of this class
        /// </summary>
        private void ReceiveProcessing()
        {
            try
            {
                try
                {
                    int id;

                    int linkID, flags;
                    long linkTimestamp;

                    Canlib.canStatus status;

                    byte[] buffer = new byte[8];

                    GetCurrentTimestamp(out long timeStamp);

                    // While this is reset, GoOnBus waits for this loop to end before it starts
                    // another one. The finally block sets it again.
                    mConnectionClosingEvent.Reset();

                    ReceiveStarted?.Invoke(this, EventArgs.Empty);

                    // The peak depth is reset here, so it counts from the start of each receive
                    // session.
                    mPeakQueueDepth = 0;

                    while (IsConnected)
                    {
                        if (!mSuspend)
                        {
                            // The 500 ms timeout wakes the loop regularly, so it can see a
                            // disconnect or a suspend even when the bus is silent.
                            status = Canlib.canReadSync(mConnectedChannel.Handle, 500);
                            // An invalid handle means the channel was closed under the loop, so
                            // the loop stops instead of polling a dead handle.
                            if (status == Canlib.canStatus.canERR_HANDLE)
                                break;

                            // Drains every frame the driver has ready. Draining stops at the first
                            // error frame or at a failed read, and the outer loop then waits
                            // again.
                            while (status == 0 && Canlib.canRead(mConnectedChannel.Handle, out id, buffer, out linkID, out flags, out linkTimestamp) == 0 &&
                                (flags & Canlib.canMSG_ERROR_FRAME) == 0)
                            {
                                lock (mSyncRoot)
                                {
                                    // Drops the oldest frames so the queue never holds more than
                                    // MaxQueueDepth. The loop is needed because MaxQueueDepth may
                                    // be lowered while the queue is full.
                                    while (mMessageQueue.Count >= mMaxQueueDepth)
                                    {
                                        mMessageQueue.Dequeue();
                                    }
                                    // The same 8-byte buffer is passed for every frame. The sixth
                                    // argument is the time since the previous frame. The first
                                    // frame is measured from the timer value read when the session
                                    // started.
                                    mMessageQueue.Enqueue(new CANMessage(linkTimestamp, id, (flags & Canlib.canMSG_EXT) != 0, linkID, buffer, linkTimestamp - timeStamp, (flags & Canlib.canMSG_RTR) != 0));
                                }

                                timeStamp = linkTimestamp;
                                mPeakQueueDepth = Math.Max(mMessageQueue.Count, mPeakQueueDepth);
                                // Suspending takes effect between frames, so the rest of the
                                // driver queue is flushed by the suspended branch below.
                                if (mSuspend)
                                    break;
                            }
                        }
                        else
                        {
                            // While suspended, the driver receive queue is flushed every 500 ms,
                            // so frames that arrive during a suspension never reach the public
                            // queue.
                            System.Threading.Thread.Sleep(500);
                            Canlib.canFlushReceiveQueue(mConnectedChannel.Handle);
                        }
                    }
                }
                catch
                {
                    // Any exception in the loop takes the channel off bus. The finally block still
                    // signals closing and raises ReceiveStopped.
                    GoOffBus();
                }
            }
            finally
            {
                // Set before ReceiveStopped is raised, so a handler that calls GoOnBus does not
                // wait for this loop.
                mConnectionClosingEvent.Set();

                ReceiveStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reinitialize the library after we've turned off all connections to all modules.
        /// </summary>
        public void Reinitialize()
        {
            UninitializeLibrary();
            InitializeLibrary();
        }

        /// <summary>
        /// Indirectly sets the mask and code bits for the current channel but does not open the channel.  This
        /// effectively just saves the masks to be put into place when the user tries to open the channel.  In 
        /// order to give the channel masks immediate effect the CloseConnection then OpenChannel method must be 
        /// called AFTER this method
        /// </summary>
        /// <param name="mask">Acceptance mask value</param>
        /// <param name="code">Acceptance code value</param>
        /// <param name="isExtended">Extended vs Standard addressing</param>
        public void SetChannelMask(int mask, int code, bool isExtended)
        {
            // Does nothing when no channel is current. The mask is stored on the channel and also
            // sent to the driver through the current handle.
            if (mConnectedChannel != null)
            {
                if (isExtended)
                {
                    mConnectedChannel.SetChannelMaskParams(mask, code, isExtended);
                    // The last argument 1 selects the extended-identifier filter. The else branch
                    // passes 0 for the standard filter.
                    Canlib.canSetAcceptanceFilter(mConnectedChannel.Handle, code, mask, 1);
                }
                else
                {
                    mConnectedChannel.SetChannelMaskParams(mask, code, isExtended);
                    Canlib.canSetAcceptanceFilter(mConnectedChannel.Handle, code, mask, 0);
                }
            }
        }

        /// <summary>
        /// By default the driver supports communication in both normal and silent mode.  However if silent mode is used 
        /// the driver will forcefully suppress all drive output, including acknowledge and active error notifications.  While listening to the selected bus.
        /// </summary>
        /// <param name="silent">When TRUE the driver will be configured in listen-only mode.  When false the module will go into normal mode.</param>
        /// <returns>TRUE on success</returns>
        public bool SetDriverMode(bool silent = false)
        {
            int mode = silent ? Canlib.canDRIVER_SILENT : Canlib.canDRIVER_NORMAL;

            // Throws NullReferenceException when no channel is current, because mConnectedChannel
            // is not checked here.
            return Canlib.canSetBusOutputControl(mConnectedChannel.Handle, mode) == Canlib.canStatus.canOK;
        }

        /// <summary>
        /// Clears the CAN driver receive queue
        /// </summary>
        public void FlushDriverRxQueue()
        {
            if (mConnectedChannel != null)
            {
                mConnectedChannel.FlushDriverRXQueue();
                // The internal queue is cleared together with the driver queue, so frames received
                // earlier are not handed out after the flush.
                lock (mSyncRoot)
                {
                    mMessageQueue.Clear();
                    mMessageQueue.TrimExcess();
                }
            }
        }

        /// <summary>
        /// Clears the CAN driver transmit queue
        /// </summary>
        public void FlushDriverTxQueue()
        {
            if (mConnectedChannel != null)
            {
                mConnectedChannel.FlushDriverTXQueue();
            }
        }

        /// <summary>
        /// Opens a specified channel.  Use this method when you want to pass you
        /// open a specified CAN channel for transmitting and receiving CAN messages
        /// </summary>
        /// <param name="channel">CANChannel to open</param>
        /// <param name="baudRate">Current supported CAN Baudrates are the following: 1000000, 500000, 250000 or 125000</param>
        /// <param name="noInitAccess">No message transmit queue access</param>
        /// <returns>True if the channel was opened else false</returns>
        public bool OpenChannel(CANChannel channel, int baudRate, bool noInitAccess = false)
        {
            // The channel is looked up again by name, so the instance held in this connection's
            // list is the one that gets opened and stored.
            if (channel == null || !GetCANChannel(channel.Name, out channel) || channel.Channel < 0) return false;

            // Any channel opened before is taken off bus and closed before the new handle is
            // opened.
            CloseConnection();

            int flags = Canlib.canOPEN_ACCEPT_VIRTUAL;

            if (noInitAccess) flags |= Canlib.canOPEN_NO_INIT_ACCESS;

            channel.Handle = Canlib.canOpenChannel(channel.Channel, flags);
            // The channel becomes current even when opening or setting the baud rate fails, so
            // later calls act on it.
            mConnectedChannel = channel;
            if (channel.Handle >= 0 && channel.SetBaudRate(baudRate))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a channel without init access and reads its current baud rate.
        /// </summary>
        /// <param name="channel">The selected channel</param>
        /// <param name="baudRateHz">baudrate in hertz is set if the bus parameters could be read</param>
        /// <returns></returns>
        public bool OpenChannel(CANChannel channel, out int baudRateHz)
        {

            baudRateHz = 0;
            if (channel == null || !GetCANChannel(channel.Name, out channel) || channel.Channel < 0) return false;

            CloseConnection();
            long bitRate;
            int flags = Canlib.canOPEN_ACCEPT_VIRTUAL | Canlib.canOPEN_NO_INIT_ACCESS;

            channel.Handle = Canlib.canOpenChannel(channel.Channel, flags);
            mConnectedChannel = channel;
            if (channel.Handle >= 0)
            {
                // The channel is closed again only when the bus parameters were read. If the read
                // fails, the method still returns true and leaves the channel open.
                if (Canlib.canGetBusParams(channel.Handle, out bitRate, out int btr0Out, out int btr1Out, out int outputModeOut, out int sJW, out int samplingMode) == Canlib.canStatus.canOK)
                {
                    baudRateHz = (int)bitRate;
                    CloseConnection();
                }

                return true;
            }
            return false;

        }

        /// <summary>
        /// Opens a channel for transmitting and receiving CAN messages
        /// </summary>
        /// <param name="channelName">Name of the selected channel</param>
        /// <param name="baudRate">Current supported CAN Baudrates are the following: 1000000, 500000, 250000 or 125000</param>
        /// <returns>True if the channel was opened else false</returns>
        public bool OpenChannel(string channelName, int baudRate, bool noInitAccess = false)
        {
            if (!string.IsNullOrEmpty(channelName))
            {
                // FirstOrDefault yields null when no channel has that name, and the overload
                // called below then returns false.
                CANChannel channel = mCANChannels.FirstOrDefault(chan => chan.Name == channelName);
                return OpenChannel(channel, baudRate, noInitAccess);
            }
            return false;
        }

        /// <summary>
        /// Closes the established connection and releases the specified channel
        /// </summary>
        public void CloseConnection()
        {
            if (mConnectedChannel != null)
            {
                mConnectedChannel.GoOffBus();
                mConnectedChannel.CloseConnection();
            }
        }

        /// <summary>
        /// Go on bus so you can send and receive CAN messages
        /// </summary>
        /// <returns>True if the connection went on bus else false</returns>
        public bool GoOnBus()
        {
            // Refuses to go on bus if taking a live connection off bus fails. It also refuses if a
            // receive loop from an earlier session has not finished within 3 s.
            if (mConnectedChannel == null || (IsConnected && !mConnectedChannel.GoOffBus()) ||
                (mEnableRxQueue && !mConnectionClosingEvent.Wait(3000)))
            {
                return false;
            }

            if (mConnectedChannel.GoOnBus())
            {
                // The receive loop runs on its own long-running task only when the queue is
                // enabled. Otherwise callers read with ReadWait.
                if (mEnableRxQueue) Task.Factory.StartNew(ReceiveProcessing, TaskCreationOptions.LongRunning);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Go off bus so CAN message communication cannot be done
        /// </summary>
        /// <returns>True if the connection went off bus else false</returns>
        public bool GoOffBus()
        {
            if (mConnectedChannel == null || mConnectedChannel.Handle < 0) return false;

            return mConnectedChannel.GoOffBus();
        }

        private bool GetBusStatistics(out Canlib.canBusStatistics stat, out Canlib.canStatus status)
        {
            // The chip status request is made only when statistics were obtained. Otherwise the
            // status reports an invalid handle and stat is null.
            if (IsConnected && mConnectedChannel.GetBusStatistics(out stat))
            {
                status = Canlib.canRequestChipStatus(mConnectedChannel.Handle);

                return true;
            }
            status = Canlib.canStatus.canERR_HANDLE;

            stat = null;

            return false;
        }

        /// <summary>
        /// Clears the bus statistics
        /// </summary>
        public void ClearBusStatistics()
        {
            if (mConnectedChannel != null) mConnectedChannel.ClearBusStatistics();
        }


        /// <summary>
        /// Updates the current BUS and driver statistics of the passed reference
        /// </summary>
        /// <param name="statistics">Reference object you want your statistics to update</param>
        public void UpdateStatistics(ref CANBusStatistics statistics)
        {
            // The caller's statistics change only when both the bus statistics and the status
            // flags were read. On any failure they keep their previous values.
            if (GetBusStatistics(out Canlib.canBusStatistics cst, out Canlib.canStatus status) &&
                Canlib.canReadStatus(mConnectedChannel.Handle, out long flags) == Canlib.canStatus.canOK)
            {
                statistics.Update(cst, status, flags);
            }
        }

        /// <summary>
        /// Resets the CAN bus
        /// </summary>
        /// <returns></returns>
        public bool ResetBus() => IsConnected && Canlib.canResetBus(mConnectedChannel.Handle) == Canlib.canStatus.canOK;

        /// <summary>
        /// Gets the current time stamp of the CAN module
        /// </summary>
        /// <returns>True if a connection exists else false</returns>
        public bool GetCurrentTimestamp(out long time)
        {
            if (IsConnected)
            {
                time = Canlib.canReadTimer(mConnectedChannel.Handle);
                return true;
            }
            else
            {
                time = 0;
                return false;
            }
        }

        /// <summary>
        /// Method to send CAN Messages
        /// </summary>
        /// <param name="message"></param>
        /// <returns>True if the connection is established and was posted for transmission else false</returns>
        public bool Send(CANMessage message) => IsConnected &&
            Canlib.canWrite(mConnectedChannel.Handle, message.Identifier, message.Payload, message.Dlc, message.IsExtended ? Canlib.canMSG_EXT : Canlib.canMSG_STD) == Canlib.canStatus.canOK;

        /// <summary>
        /// Method to send CAN Messages
        /// </summary>
        /// <param name="message"></param>
        /// <returns>True if the connection is established and was posted for transmission else false</returns>
        public bool Send(int identifier, bool extended, byte[] payload, int dlc) => IsConnected &&
            Canlib.canWrite(mConnectedChannel.Handle, identifier, payload, dlc, extended ? Canlib.canMSG_EXT : Canlib.canMSG_STD) == Canlib.canStatus.canOK;

        /// <summary>
        /// Sends a message -- wait for transmission within a timeout
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeout">In millisecond unit.  Examples: 500 = .5 seconds, 1000 = 1 second, etc.  Optional with default = 1 second</param>
        /// <returns></returns>
        public bool SendWait(CANMessage message, int timeout = 1000) => IsConnected &&
            Canlib.canWriteWait(mConnectedChannel.Handle, message.Identifier, message.Payload, message.Dlc, message.IsExtended ? Canlib.canMSG_EXT : Canlib.canMSG_STD, timeout) == Canlib.canStatus.canOK;

        /// <summary>
        /// Sends a message -- wait for transmission within a timeout
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeout">In millisecond unit.  Examples: 500 = .5 seconds, 1000 = 1 second, etc.  Optional with default = 1 second</param>
        /// <returns></returns>
        public bool SendWait(int identifier, bool extended, byte[] payload, int dlc, int timeout = 1000) => IsConnected &&
            Canlib.canWriteWait(mConnectedChannel.Handle, identifier, payload, dlc, extended ? Canlib.canMSG_EXT : Canlib.canMSG_STD, timeout) == Canlib.canStatus.canOK;

        /// <summary>
        /// Performs a singular read task if the CAN module is connected and the receive queue is disabled
        /// </summary>
        /// <param name="message">Output for the out going CANMessage</param>
        /// <returns>True if a connection exists and no messaging queueing system is enabled</returns>
        public bool ReadWait(out CANMessage message, int timeout = 1000)
        {
            // Returns false whenever the receive queue is enabled, so the background loop and this
            // method never read from the driver at the same time.
            if (!mEnableRxQueue && IsConnected)
            {
                lock (mSyncRoot)
                {
                    if (Canlib.canReadSync(mConnectedChannel.Handle, timeout) == Canlib.canStatus.canOK &&
                        Canlib.canRead(mConnectedChannel.Handle, out int id, mBuffer, out int dlc, out int flags, out long timestamp) == Canlib.canStatus.canOK)
                    {
                        // The delta is measured from the previous ReadWait. On the first call it
                        // equals the raw timestamp, because mLastReadTime starts at 0.
                        message = new CANMessage(timestamp, id, dlc, mBuffer, (long)flags, timestamp - mLastReadTime);
                        mLastReadTime = timestamp;

                        return true;
                    }
                }
            }
            message = null;
            return false;
        }

        /// <summary>
        /// Dequeues a message from the internal CAN receiver queue if its enabled
        /// </summary>
        /// <param name="message">Output for the out going CANMessage</param>
        /// <returns>True if a CAN message was read from the receive queue else false</returns>
        public bool Dequeue(out CANMessage message)
        {
            // Shares the lock with the receive loop, so a dequeue cannot interleave with trimming
            // or enqueueing. An empty queue yields false and a null message.
            lock (mSyncRoot)
            {
                if (mMessageQueue.Count > 0)
                {
                    message = mMessageQueue.Dequeue();
                    return true;
                }
            }
            message = null;
            return false;
        }

        /// <summary>
        /// Gets the CAN modules hardware revision number e.g. A => 65, B => 66, C => 67, etc.
        /// </summary>
        /// <returns>The hardware revision number if the connection exists else N/A</returns>
        public string GetHardwareRevisionNumber()
        {
            if (mConnectedChannel != null)
            {
                return mConnectedChannel.GetHardwareRevisionNumber();
            }
            return "N/A";
        }

        /// <summary>
        /// Gets the CAN modules firmware revision number
        /// </summary>
        /// <returns>The firmware revision number if the connection exists else N/A</returns>
        public string GetFirmwareRevisionNumber()
        {
            if (mConnectedChannel != null)
            {
                return mConnectedChannel.GetFirmwareRevisionNumber();
            }
            return "N/A";
        }

        /// <summary>
        /// Gets the CAN channel physical position
        /// </summary>
        /// <returns>2000 => Channel A, else Channel B</returns>
        public string GetChannelPhysicalPosition()
        {
            if (mConnectedChannel != null)
            {
                return mConnectedChannel.GetChannelPhysicalPosition();
            }
            return "N/A";
        }

        /// <summary>
        /// Gets the CAN channel driver file version
        /// </summary>
        /// <returns>The channel driver file version else N/A</returns>
        public string GetChannelDriverFileVersion()
        {
            if (mConnectedChannel != null)
            {
                return mConnectedChannel.GetChannelDriverFileVersion();
            }
            return "N/A";
        }

        /// <summary>
        /// Gets the CAN modules serial number
        /// </summary>
        /// <returns>The serial number if the connection exists else N/A</returns>
        public string GetCardSerialNumber()
        {
            if (mConnectedChannel != null)
            {
                return mConnectedChannel.GetCardSerialNumber();
            }
            return "N/A";
        }

        /// <summary>
        /// Suspends the receive processing until the returned object is disposed
        /// </summary>
        /// <returns>Object that resumes the receive processing when disposed</returns>
        public IDisposable Suspend()
        {
            // The flag is set before the suspender exists, and only disposing the returned object
            // clears it. Nested suspensions are not counted: the first dispose resumes receiving.
            mSuspend = true;
            return new ReceiveSuspender((sender, e) => mSuspend = false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the library
        /// </summary>
        private void InitializeLibrary()
        {
            try
            {
                // The list is cleared first, so a failure partway through leaves only the channels
                // added before it. The catch swallows every exception.
                mCANChannels.Clear();

                Canlib.canInitializeLibrary();

                Canlib.canStatus status;
                status = Canlib.canGetNumberOfChannels(out int channelCount);

                object data;
                string name;

                for (int channel = 0; channel < channelCount; ++channel)
                {
                    CANChannel canChannel = new CANChannel(channel) as CANChannel;

                    status = Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CHANNEL_NAME, out data);

                    name = data as string;
                    if (name != null)
                    {
                        canChannel.Name = name;
                    }

                    status = Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CARD_TYPE, out data);

                    if (data != null)
                    {
                        canChannel.SetTransceiverType((uint)data);
                    }
                    // Every enumerated channel starts out not connected.
                    canChannel.ConnectionStatus = false;
                    mCANChannels.Add(canChannel);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when disposing of un-managed resources
        /// </summary>
        private void UninitializeLibrary()
        {
            // Only channels marked connected are taken off bus and closed before the library is
            // unloaded.
            foreach (CANChannel channel in this)
            {
                if (channel.ConnectionStatus)
                {
                    channel.GoOffBus();
                    Canlib.canClose(channel.Handle);
                }
            }
            Canlib.canUnloadLibrary();
        }

        /// <summary>
        /// Gets the enumerated CAN channel
        /// </summary>
        /// <param name="name"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        private bool GetCANChannel(string name, out CANChannel channel)
        {
            // Matching is by name. If two channels share a name, the first one wins.
            channel = mCANChannels.FirstOrDefault(chan => chan.Name == name);
            return channel != null;
        }
        #endregion

        #region IEnumerable<CANChannel> Members

        public IEnumerator<CANChannel> GetEnumerator()
        {
            return mCANChannels.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
