/*
 * Wraps a canlib driver connection for an XCP master over CAN. It lists the host's CAN channels,
 * opens one, sets its bit rate and acceptance filter, and runs a BackgroundWorker that reads
 * frames from the first channel marked connected. Incoming frames are sorted by their first byte:
 * DAQ packets go into a concurrent queue that callers drain with TryDAQDequeue, while response,
 * event and service packets from the slave-to-master identifier go to the three callbacks on the
 * worker thread. A typical order is construct, OpenConnection, ReceiveRXMessages(true),
 * ResumeDAQQueue, then ShutDown or Dispose.
 */
using canlibCLSNET;
using ObdaFen.Core.CAN;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using static canlibCLSNET.Canlib;
using static ObdaFen.Core.CAN.CANBusStatistics;

namespace ObdaFen.Core.XCP.CAN
{
    public class XCPConcurrentCANConnection : IEnumerable<CANChannel>, IDisposable
    {
        /// <summary>
        /// First-byte packet identifier ranges used by the reader: 0 to 251 are DAQ packets, 252 is
        /// service, 253 is event, and 254 and above are command responses.
        /// </summary>
        private const int MAX_DAQ_PID = 251;
        private const int SERV_PACKET_PID = 252;
        private const int EVENT_PACKET_PID = 253;
        private const int MIN_RESPONSE_PID = 254;

        public const int MAX_EXTENDED_CAN_IDENTIFIER = 1073741823;

        /// <summary>
        /// These callbacks are invoked from the RX worker thread, not from the thread that created
        /// the connection.
        /// </summary>
        public Action<CANMessageData> CommandResponseChannelEvent;
        public Action<CANMessageData> ServiceChannelEvent;
        public Action<CANMessageData> EventChannelEvent;

        /// <summary>
        /// Holds the canStatus of the most recent driver call made through this class; it is
        /// overwritten by nearly every driver wrapper below.
        /// </summary>
        private canStatus mStatus = canStatus.canOK;
        private int mNumOfChan = 0;
        List<CANChannel> mChannels = null;
        /// <summary>
        /// Single reader thread; only one read loop can be active, and a restart must wait for
        /// RunWorkerCompleted.
        /// </summary>
        BackgroundWorker mRXWorker = null;
        /// <summary>
        /// Written by the RX worker and read by the consumer through TryDAQDequeue and the flush
        /// methods, hence the concurrent queue.
        /// </summary>
        ConcurrentQueue<XCPDAQMessageData> mDAQQueue;
        /// <summary>
        /// Starts false, so DAQ frames are dropped until ResumeDAQQueue is called; response, event
        /// and service frames are dispatched regardless.
        /// </summary>
        bool mResumeDAQQueue;
        /// <summary>
        /// Set by SetBaudRate when it had to stop the reader, so that RXWorkerCompleted starts it
        /// again after the cancelled run ends.
        /// </summary>
        bool mRestartRXOnCompleted;
        /// <summary>
        /// Driver timer value captured when the read loop starts, so DAQ timestamps can be related
        /// to the start of reception.
        /// </summary>
        private long mBaseTime;
        /// <summary>
        /// Holds the canBITRATE_ constant last applied, not a value in bits per second.
        /// </summary>
        private int mBaudrate;
        /// <summary>
        /// Shared with the caller through the constructor; it is set only when the DAQ queue goes
        /// from empty to one entry.
        /// </summary>
        AutoResetEvent mDAQMessageAvailableEvent;
        private int mSlaveToMasterID, mBroadcastID;
        
        /// <summary>
        /// Extra CAN identifiers on which DAQ frames may arrive; AddDAQListIdentifier keeps out
        /// duplicates and the slave-to-master identifier current at that time.
        /// </summary>
        List<int> mDAQListIdentifiers;
        bool mAutoMaskChannel;

        public List<CANChannel> Channels
        {
            get { return mChannels; }
        }

        public bool IsRXActive
        {
            get { return mRXWorker.IsBusy; }
        }

        /// <summary>
        /// Returns the first channel in list order whose ConnectionStatus is true, or null; the
        /// reader, filters and statistics all act on this one channel.
        /// </summary>
        private CANChannel ConnectedChannel
        {
            get
            {
                CANChannel channel = null;
                foreach (CANChannel c in mChannels)
                {
                    if (c.ConnectionStatus)
                    {
                        channel = c;
                        break;
                    }
                }
                return channel;
            }
        }

        public bool IsConnected
        {
            get
            {
                return ConnectedChannel != null && ConnectedChannel.ConnectionStatus;
            }
        }

        /// <summary>
        /// These queue properties read live state that the RX worker may change between two calls.
        /// </summary>
        public bool IsDAQMessageAvailable
        {
            get { return !mDAQQueue.IsEmpty; }
        }

        public bool IsDAQQueuePaused
        {
            get { return !mResumeDAQQueue; }
        }

        public int DAQQueueCount
        {
            get { return mDAQQueue.Count; }
        }

        public long BaseTime
        {
            get { return mBaseTime; }
        }

        public int BaudRate
        {
            get { return mBaudrate; }
        }
        public bool HasUniqueDAQIdentifiers
        {
            // Empty list gives false. A list entry can equal the slave identifier only if
            // SlaveToMasterID was changed after the entry was added, so the loop checks each entry
            // rather than just the count.
            get
            {
                if (mDAQListIdentifiers.Count > 0)
                {
                    foreach (int i in mDAQListIdentifiers)
                        if (i != mSlaveToMasterID)
                            return true;
                }
                return false;
            }
        }

        public int DesiredMask
        {
            // ANDs the slave and broadcast identifiers and, when DAQ identifiers are in use, each
            // of those too. Example: slave 0x101, broadcast 0x100, DAQ 0x300 gives 0x101 & 0x100 &
            // 0x300 = 0x100, the bits that every contributing identifier has set.
            get {
                int mask = mSlaveToMasterID & mBroadcastID;
                if (HasUniqueDAQIdentifiers)
                {
                    foreach (int i in mDAQListIdentifiers)
                        mask &= i;
                }
                return mask;
            }
        }

        public bool AutoMaskChannel
        {
            // Setting this, or either identifier below, reapplies the filter at once through
            // TryMaskChannel when a channel is connected.
            get { return mAutoMaskChannel; }
            set
            {
                mAutoMaskChannel = value;
                TryMaskChannel();
            }
        }

        public int SlaveToMasterID
        {
            get { return mSlaveToMasterID; }
            set
            {
                mSlaveToMasterID = value;
                TryMaskChannel();
            }
        }

        public int BroadcastID
        {
            get { return mBroadcastID; }
            set
            {
                mBroadcastID = value;
                TryMaskChannel();
            }
        }

        /// <summary>
        /// The event is passed by ref, but only the reference is stored, so the caller and this
        /// object signal and wait on the same AutoResetEvent instance.
        /// </summary>
        public XCPConcurrentCANConnection(int slaveToMasterID, int broadcastID
            , Action<CANMessageData> commandResponseChannel, Action<CANMessageData> serviceChannel, Action<CANMessageData> eventChannel
            , ref AutoResetEvent daqMessageAvailableInterrupt
            , bool autoMaskChannel = true)
        {
            this.mSlaveToMasterID = slaveToMasterID;
            this.mBroadcastID = broadcastID;
            this.mDAQMessageAvailableEvent = daqMessageAvailableInterrupt;
            CommandResponseChannelEvent = commandResponseChannel;
            ServiceChannelEvent = serviceChannel;
            EventChannelEvent = eventChannel;
            this.mAutoMaskChannel = autoMaskChannel;
            mDAQListIdentifiers = new List<int>();
            mDAQQueue = new ConcurrentQueue<XCPDAQMessageData>();
            // The library is initialised here before the channel list exists; InitializeLibrary
            // below initialises it again and fills mChannels.
            Canlib.canInitializeLibrary();
            this.mChannels = new List<CANChannel>();
            mRXWorker = new BackgroundWorker();
            this.mRXWorker.DoWork += new DoWorkEventHandler(this.RXWorkerDoWork);
            this.mRXWorker.WorkerSupportsCancellation = true;
            this.mRXWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RXWorkerCompleted);
            // No channel is opened and the reader is not started here; OpenConnection and
            // ReceiveRXMessages do that.
            mResumeDAQQueue = false;
            this.mBaseTime = 0;
            this.mBaudrate = Canlib.canBITRATE_250K;
            this.InitializeLibrary();
            // Right after enumeration every channel has ConnectionStatus false, so this call
            // changes no filter at construction time.
            TryMaskChannel();
        }

        private void RXWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Raised priority helps the loop keep up with the driver's receive queue at high DAQ
            // rates.
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            // Sized for classic CAN frames of at most eight data bytes.
            byte[] msg = new byte[8];
            long timestamp;
            int dlc, id, flags;
            // just worry about the connected channel.
            CANChannel channel = ConnectedChannel;
            // With no connected channel the worker ends immediately, and RunWorkerCompleted still
            // runs.
            if (channel == null)
                return;
            // Stale frames from before this run are discarded so they are not taken as new
            // responses or DAQ data.
            FlushDriverRXQueue(channel);
            mBaseTime = Canlib.canReadTimer(channel.Handle);
            if (this.HasUniqueDAQIdentifiers)
            {
                // Reads every identifier the filter lets through, then accepts DAQ frames from the
                // slave identifier or any listed DAQ identifier, and other packet types only from
                // the slave identifier.
                while (!mRXWorker.CancellationPending)
                {
                    // canReadSync waits up to 500 ms, so a cancellation request is noticed within
                    // about half a second even on a silent bus.
                    if (canReadSync(channel.Handle, 500) == canStatus.canOK)
                    {
                        if (canRead(channel.Handle, out id, msg, out dlc, out flags, out timestamp) == canStatus.canOK)
                        {
                            // Frames whose identifier is unknown are dropped without any callback.
                            if (msg[0] <= XCPConcurrentCANConnection.MAX_DAQ_PID)
                            {
                                if (mResumeDAQQueue)
                                {
                                    if(id == mSlaveToMasterID || this.mDAQListIdentifiers.Contains(id))
                                    {
                                        mDAQQueue.Enqueue(new XCPDAQMessageData(msg[0], timestamp, GetPayload(msg, dlc)));
                                        // The event is not set for further frames while the queue
                                        // is non-empty, so the consumer must drain until
                                        // TryDAQDequeue fails before it waits on the event again.
                                        if (mDAQQueue.Count == 1) // only need to signal once so that host is alive
                                        {
                                            mDAQMessageAvailableEvent.Set();
                                        }
                                    }
                                    
                                }
                            }
                            else if (msg[0] >= MIN_RESPONSE_PID && id == mSlaveToMasterID)
                                CommandResponseChannelEvent(new CANMessageData(id, timestamp, GetPayload(msg, dlc)));
                            else if (msg[0] == EVENT_PACKET_PID && id == mSlaveToMasterID)
                                EventChannelEvent(new CANMessageData(id, timestamp, GetPayload(msg, dlc)));
                            else if (msg[0] == SERV_PACKET_PID && id == mSlaveToMasterID)
                                ServiceChannelEvent(new CANMessageData(id, timestamp, GetPayload(msg, dlc)));
                        }
                    }
                }
            }
            else
            {
                // Without extra DAQ identifiers everything arrives on the slave identifier, so
                // canReadSpecificSkip reads only that identifier and discards other frames it
                // passes over.
                while (!mRXWorker.CancellationPending)
                {
                    if (canReadSync(channel.Handle, 500) == canStatus.canOK)
                    {
                        if (canReadSpecificSkip(channel.Handle, mSlaveToMasterID, msg, out dlc, out flags, out timestamp) == canStatus.canOK)
                        {
                            if (msg[0] <= XCPConcurrentCANConnection.MAX_DAQ_PID)
                            {
                                if (mResumeDAQQueue)
                                {
                                    mDAQQueue.Enqueue(new XCPDAQMessageData(msg[0], timestamp, GetPayload(msg, dlc)));
                                    if (mDAQQueue.Count == 1) // only need to signal once so that host is alive
                                    {
                                        mDAQMessageAvailableEvent.Set();
                                    }
                                }
                            }
                            else if (msg[0] >= MIN_RESPONSE_PID)
                                CommandResponseChannelEvent(new CANMessageData(mSlaveToMasterID, timestamp, GetPayload(msg, dlc)));
                            else if (msg[0] == EVENT_PACKET_PID)
                                EventChannelEvent(new CANMessageData(mSlaveToMasterID, timestamp, GetPayload(msg, dlc)));
                            else if (msg[0] == SERV_PACKET_PID)
                                ServiceChannelEvent(new CANMessageData(mSlaveToMasterID, timestamp, GetPayload(msg, dlc)));
                        }
                    }
                }
            }
        }

        // Starts the reader again once the previous run has ended, if a restart was requested.
        private void RXWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The flag is cleared before restarting so a restart happens once per request.
            if (mRestartRXOnCompleted)
            {
                mRestartRXOnCompleted = false;
                ReceiveRXMessages(true);
            }
        }

        // convert the buffer into only the payload
        private byte[] GetPayload(byte[] buffer, int dlc)
        {
            byte[] payload = new byte[dlc];
            for (int i = 0; i < dlc; i++)
                payload[i] = buffer[i];
            return payload;
        }

        private void TryMaskChannel()
        {
            // Code and mask are both DesiredMask, so a frame passes when its identifier has every
            // bit of the mask set, which holds for each identifier that went into the AND.
            if(AutoMaskChannel && ConnectedChannel != null)
                SetChannelMask(ConnectedChannel, DesiredMask, DesiredMask, ConnectedChannel.IsExtended);
        }

        public void AddDAQListIdentifier(int identifier)
        {
            // A duplicate or the slave identifier itself is ignored and leaves the filter
            // untouched.
            if (!this.mDAQListIdentifiers.Contains(identifier) && identifier != mSlaveToMasterID)
            {
                this.mDAQListIdentifiers.Add(identifier);
                TryMaskChannel();
            }
        }

        public void RemoveDAQListIdentifier(int identifier)
        {
            // Removing an identifier that is not in the list still reapplies the filter.
            this.mDAQListIdentifiers.Remove(identifier);
            TryMaskChannel();
        }

        public void ClearAllDAQListIdentifier()
        {
            this.mDAQListIdentifiers.Clear();
            TryMaskChannel();
        }

        public bool GetCANChannel(string name, out CANChannel channel)
        {
            // Matching is exact and case-sensitive on the name stored during enumeration; returns
            // false with a null channel on no match.
            if(Channels.Count > 0 && !string.IsNullOrWhiteSpace(name))
            {
                foreach(CANChannel c in Channels)
                {
                    if(c.Name.Equals(name))
                    {
                        channel = c;
                        return true;
                    }
                }
            }
            channel = null;
            return false;
        }

        // Starts or stops the RX thread
        public void ReceiveRXMessages(bool RX)
        {
            try
            {
                if (RX)
                {
                    // A worker that is still finishing a cancelled run cannot be restarted; the
                    // exception lands in the catch and is shown as a message box rather than
                    // reaching the caller.
                    if(mRXWorker.IsBusy && mRXWorker.CancellationPending)
                    {
                        throw new Exception("CAN RX worker is currently busy!");
                    }
                    else if(!mRXWorker.IsBusy)
                    {

                        mRXWorker.RunWorkerAsync(); // starts the thread going that reads on the connected channel
                    }
                }
                else
                {
                    // CancelAsync only sets CancellationPending; the loop exits at its next check,
                    // which can take up to the 500 ms read wait.
                    mRXWorker.CancelAsync(); // this is preferred since it doesn't stop the RX thread immediately
                    // Frames left in the driver are discarded so the next run starts clean.
                    FlushDriverRXQueue(ConnectedChannel);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("XCP CAN Connection RX Thread Error: " + e.Message, "XCP CAN CONNECTION ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void PauseDAQQueue()
        {
            mResumeDAQQueue = false;
        }

        public void ResumeDAQQueue()
        {
            mResumeDAQQueue = true;
        }

        public bool TryDAQDequeue(out XCPDAQMessageData data)
        {
            return mDAQQueue.TryDequeue(out data);
        }

        /// <summary>
        /// Pauses intake while draining so the queue can shrink, then restores the earlier pause
        /// state. Returns false only when the timeout ran out first, e.g. a timeout of 0 with a
        /// non-empty queue.
        /// </summary>
        public bool FlushDAQQueue(double milliTimeout)
        {
            DateTime startTime = DateTime.Now;
            XCPDAQMessageData data;
            bool wasPaused = IsDAQQueuePaused;
            PauseDAQQueue();
            while (!mDAQQueue.IsEmpty && DateTime.Now < startTime.AddMilliseconds(milliTimeout))
                mDAQQueue.TryDequeue(out data);
            if(!wasPaused)
                ResumeDAQQueue();
            return mDAQQueue.IsEmpty; // will have flushed empty unless the timeout expires
        }

        /// <summary>
        /// Same as the other overload, but keeps the drained messages in queue order.
        /// </summary>
        public bool FlushDAQQueue(double milliTimeout, out List<XCPDAQMessageData> msgs)
        {
            DateTime startTime = DateTime.Now;
            msgs = new List<XCPDAQMessageData>();
            XCPDAQMessageData data;
            bool wasPaused = IsDAQQueuePaused;
            PauseDAQQueue();
            while (!mDAQQueue.IsEmpty && DateTime.Now < startTime.AddMilliseconds(milliTimeout))
                if (mDAQQueue.TryDequeue(out data))
                    msgs.Add(data);
            if (!wasPaused)
                ResumeDAQQueue();
            return mDAQQueue.IsEmpty; // will have flushed empty unless the timeout expires
        }

        // Attempts to clear the drivers receive queue for the given channel
        public void FlushDriverRXQueue(CANChannel channel)
        {
            // A negative handle means the channel was never opened, so there is no driver queue to
            // flush.
            if (channel == null || channel.Handle < 0)
                return;
            canFlushReceiveQueue(channel.Handle);
        }

        // Attempts to clear the drivers transmit queue for the given channel
        public void FlushDriverTXQueue(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0)
                return;
            canFlushTransmitQueue(channel.Handle);
        }


        // Opens connection to the given channel.
        public void OpenConnection(CANChannel channel, int baudRate, bool noInitAccess)
        {
            try
            {
                // Errors here, including a null channel, are shown in a message box and not
                // rethrown, so callers must check ConnectionStatus to learn whether the open
                // worked.
                int openHandle = -1;
                if (channel.Channel < 0)
                    throw new Exception("Invalid CAN Channel: " + channel.Channel);
                if (noInitAccess)
                    openHandle = canOpenChannel(channel.Channel, 288);  // canOPEN_NO_INIT_ACCESS | canOPEN_ACCEPT_VIRTUAL
                else
                    openHandle = canOpenChannel(channel.Channel, 32);   // canOPEN_ACCEPT_VIRTUAL
                if (openHandle < 0)
                    throw new Exception("Failed to open CAN channel");

                // The handle must be stored before SetBaudRate, which uses it to set bus
                // parameters and to go on bus.
                channel.Handle = openHandle;
                SetBaudRate(channel, baudRate);
                // SetBaudRate normally leaves the channel on bus already, so this covers the case
                // where its own GoOnBus failed.
                if(!channel.ConnectionStatus) // attempt to get on bus if not already
                    GoOnBus(channel);
            }
            catch (Exception e)
            {
                MessageBox.Show("Open CANConnection: " + e.Message, "CAN CONNECTION ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Turns host channel driver mode into silent or normal.
        public void SetDriverMode(CANChannel channel, bool isSilent)
        {
            if (channel == null)
                return;
            // Silent mode makes the host listen only, without sending frames or acknowledgements.
            if (isSilent)
                canSetBusOutputControl(channel.Handle, Canlib.canDRIVER_SILENT);
            else
                canSetBusOutputControl(channel.Handle, Canlib.canDRIVER_NORMAL);
        }

        // Closes connection to given channel. First takes it off the bus, which stops the RX thread.
        public void CloseConnection(CANChannel channel)
        {
            if (channel != null)
            {
                // GoOffBus also cancels the RX worker when it succeeds.
                if (channel.ConnectionStatus)
                    GoOffBus(channel);
                mStatus = canClose(channel.Handle);
            }
            else
                mStatus = canStatus.canERR_INVHANDLE;
        }

        public void CloseCurrentConnection()
        {
            CloseConnection(ConnectedChannel);
        }

        /// <summary>
        /// Sends only on a channel marked connected and returns false otherwise; the caller
        /// supplies length and flags.
        /// </summary>
        public bool SendCANMessage(CANChannel channel, int identifier, byte[] msg, int dlc, int flags)
        {
            if (channel != null && channel.ConnectionStatus)
            {
                mStatus = canWrite(channel.Handle, identifier, msg, dlc, flags);
                return mStatus == canStatus.canOK;
            }
            return false;
        }

        /// <summary>
        /// Derives length from the array and the standard or extended flag from the channel; skips
        /// the connection check, and any exception, such as a null channel, yields false.
        /// </summary>
        public bool SendCANMessage(CANChannel channel, int identifier, byte[] msg)
        {
            try
            {
                mStatus = canWrite(channel.Handle, identifier, msg, msg.Length, (channel.IsExtended ? canMSG_EXT : canMSG_STD));
                return mStatus == canStatus.canOK;
            }
            catch
            {
                return false;
            }
        }

        public void ClearBusStatistics(CANChannel channel)
        {
            if (channel == null)
                return;
            canResetBus(channel.Handle);
        }

        public void ClearBusStatistics()
        {
            ClearBusStatistics(ConnectedChannel);
        }

        // Brings Connected Channel on bus.
        public bool GoOnBus(CANChannel channel)
        {
            if (channel == null)
                return false;
            // ConnectionStatus is set only after the driver reports success, so ConnectedChannel
            // never points at a channel that failed to go on bus.
            mStatus = canBusOn(channel.Handle);
            if (mStatus != canStatus.canOK)
                return false;
            channel.ConnectionStatus = true;
            return true;
        }

        // Brings Connected Channel off bus.
        public bool GoOffBus(CANChannel channel)
        {
            if (channel == null)
                return false;
            // On failure the channel stays marked connected and the reader keeps running.
            mStatus = canBusOff(channel.Handle);
            if (mStatus != canStatus.canOK)
                return false;
            // The reader is cancelled before the channel is marked disconnected, because the
            // worker reads through the connected channel.
            ReceiveRXMessages(false);
            channel.ConnectionStatus = false;
            return true;
        }

        // Set Baud Rate for connected channel
        // Assumes no tranceiver type.
            // http://www.kvaser.com/canlib-webhelp/group__Bus__param.html#ga54a7e482ea3844bfd131d5f1d8f3b493
        public void SetBaudRate(CANChannel channel, int baudRate)
        {
            
            if (channel == null)
                return;
            bool wasReceiving = false;
            if (channel.ConnectionStatus)
            {
                // Captured before GoOffBus, because GoOffBus cancels the worker and would make it
                // look as if it had not been receiving.
                wasReceiving = mRXWorker.IsBusy && !mRXWorker.CancellationPending;
                if (!GoOffBus(channel))
                    return;
            }
            // Maps bits-per-second values to canBITRATE_ constants; both 62000 and 62500 map to
            // 62K. Values not listed pass through unchanged, so a canBITRATE_ constant can be
            // passed directly.
            switch(baudRate)
            {
                case 50000: baudRate = canBITRATE_50K; break;
                case 62000:
                case 62500: baudRate = canBITRATE_62K; break;
                case 83333: baudRate = canBITRATE_83K; break;
                case 100000: baudRate = canBITRATE_100K; break;
                case 125000: baudRate = canBITRATE_125K; break;
                case 250000: baudRate = canBITRATE_250K; break;
                case 500000: baudRate = canBITRATE_500K; break;
                case 1000000: baudRate = canBITRATE_1M; break;
            }
            // If the mapped value matches no constant, mStatus stays canERR_NOTFOUND, no bus
            // parameter is changed and mBaudrate keeps its old value.
            mStatus = canStatus.canERR_NOTFOUND;
            if (baudRate == canBITRATE_50K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_50K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_62K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_62K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_83K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_83K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_100K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_100K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_125K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_125K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_250K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_250K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_500K)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_500K, 0, 0, 0, 0, 0);
            else if (baudRate == canBITRATE_1M)
                mStatus = canSetBusParams(channel.Handle, canBITRATE_1M, 0, 0, 0, 0, 0);
            
            if (mStatus == canStatus.canOK)
                mBaudrate = baudRate;
            // The channel is put back on bus even when setting the rate failed, so it continues at
            // its previous rate.
            if (!channel.ConnectionStatus) // attempt to get back on bus if not already
                GoOnBus(channel);
            if (wasReceiving && channel.ConnectionStatus)
            {
                // The cancelled worker may still be running, so the restart is handed to
                // RXWorkerCompleted; if it has already finished, the flag is cleared and the
                // reader starts here.
                mRestartRXOnCompleted = true;
                if (!mRXWorker.IsBusy)
                {
                    mRestartRXOnCompleted = false;
                    ReceiveRXMessages(true);
                }
            }
        }

        //  Replaces current filter bits with the new mask.
        public void SetChannelMask(CANChannel channel, int mask, int code, bool isExtended)
        {
            if (channel == null || channel.Handle < 0)
                return;
            // Only the chosen frame format receives the requested code and mask; the other format
            // gets a fixed filter with code 0 and a wide mask.
            if (isExtended)
            {
                // The mask parameters are also stored on the channel object so they can be read
                // back later.
                channel.SetChannelMaskParams(mask, code, isExtended);
                canSetAcceptanceFilter(channel.Handle, code, mask, 1);
                canSetAcceptanceFilter(channel.Handle, 0x000, 0x07FF, 0);
            }
            else
            {
                channel.SetChannelMaskParams(mask, code, isExtended);
                canSetAcceptanceFilter(channel.Handle, code, mask, 0);
                canSetAcceptanceFilter(channel.Handle, 0x000, MAX_EXTENDED_CAN_IDENTIFIER, 1);
            }
        }

        // Polls channel driver for statistics
        private bool GetBusStatistics(CANChannel channel, out canBusStatistics stat)
        {
            if (channel != null)
            {
                // Requests fresh counters, then reads them; the values returned may lag the
                // request since the driver updates them asynchronously.
                canRequestBusStatistics(channel.Handle);
                mStatus = canGetBusStatistics(channel.Handle, out stat); // might be updated in interrupt
                return mStatus == canStatus.canOK;
            }
            mStatus = canStatus.canERR_INVHANDLE;
            stat = new canBusStatistics();
            return false;
        }

        private bool GetBusStatistics(out canBusStatistics stat, out canStatus status)
        {
            // Acts on the connected channel only; status then carries the result of the chip
            // status request, or the failure status from the read when there is no connected
            // channel.
            if (GetBusStatistics(ConnectedChannel, out stat))
            {
                status = canRequestChipStatus(ConnectedChannel.Handle);
                return true;
            }
            status = mStatus;
            stat = new canBusStatistics();
            return false;
        }

        public void UpdateStatistics(ref CANBusStatistics statistics)
        {
            long status;
            canBusStatistics stats;
            canStatus canStatus;
            // Statistics are updated only when both the bus statistics and the status read
            // succeed; otherwise the object passed in is left unchanged.
            if (GetBusStatistics(out stats, out canStatus))
            {
                if (canReadStatus(ConnectedChannel.Handle, out status) == canStatus.canOK)
                    statistics.Update(stats, canStatus, status);
            }
        }

        /// <summary>
        /// With no connected channel the access throws, which is caught, giving time 0 and false.
        /// </summary>
        public bool GetCurrentTimestamp(out long time)
        {
            try
            {
                time = canReadTimer(ConnectedChannel.Handle);
                return true;
            }
            catch
            {
                time = 0;
                return false;
            }
        }

        public bool ResetBus()
        {
            return canResetBus(ConnectedChannel.Handle) == canStatus.canOK;
        }

        public void InitializeLibrary()
        {
            try
            {
                // Channel objects are rebuilt each time, so CANChannel references held from an
                // earlier enumeration no longer belong to this list.
                mChannels.Clear();
                Canlib.canInitializeLibrary();
                mStatus = canGetNumberOfChannels(out mNumOfChan);

                object channelData;
                string name = "";
                // A new CANChannel is made after each Add so each list entry is a distinct object.
                CANChannel channel = new CANChannel(-1);
                for (int i = 0; i < mNumOfChan; i++)
                {
                    channel.Channel = i;
                    mStatus = canGetChannelData(i, canCHANNELDATA_CHANNEL_NAME, out channelData);
                    name = channelData as string;
                    if (name != null)
                        channel.Name = name;
                    mStatus = canGetChannelData(i, canCHANNELDATA_CARD_TYPE, out channelData);
                    // The card type is passed on only when the driver returned data, which is cast
                    // to a UInt32.
                    if (channelData != null)
                        channel.SetTransceiverType((UInt32)channelData);
                    channel.ConnectionStatus = false;
                    mChannels.Add(channel);
                    channel = new CANChannel(-1);
                }
            }
            catch (Exception e) // most likely no kvaser drivers installed
            {
                MessageBox.Show("Error initializing library: " + e.Message, "CAN CONNECTION ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void UninitializeLibrary()
        {

            // Only channels marked connected are taken off bus and closed before the library is
            // unloaded.
            foreach(CANChannel c in this.Channels)
            {
                if(c.ConnectionStatus)
                {
                    GoOffBus(c);
                    canClose(c.Handle);
                }
            }

            canUnloadLibrary();
        }

        public void ReinitializeLibrary()
        {
            // Closes connected channels and unloads the driver before listing the channels again;
            // any open connection is lost.
            UninitializeLibrary();
            InitializeLibrary();
        }

        public void FlashLEDS(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Issues four LED commands separated by 50 ms sleeps, blocking the calling thread for
            // the whole sequence.
            kvFlashLeds(channel.Handle, 0, 300);
            Thread.Sleep(50); // ms
            kvFlashLeds(channel.Handle, 1, 100);
            Thread.Sleep(50);
            kvFlashLeds(channel.Handle, 0, 300);
            Thread.Sleep(50);
            kvFlashLeds(channel.Handle, 1, 100);
        }

        public void BeepTest(CANChannel channel)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Sounds a 1000 Hz tone for 500 ms on the device behind the handle.
            kvBeep(channel.Handle, 1000, 500);
        }

        /// <summary>
        /// An invalid channel yields an empty result after the message box; otherwise the driver's
        /// return code is formatted into the string.
        /// </summary>
        public void SelfTest(CANChannel channel, out string result)
        {
            if (channel == null || channel.Handle < 0)
            {
                MessageBox.Show("Need to establish a valid connection.", "CAN TEST ERROR", MessageBoxButton.OK, MessageBoxImage.Information);
                result = string.Empty;
            }
            else
            {
                int returnCode;
                kvSelfTest(channel.Handle, out returnCode);
                result = string.Format("Self Test Return Code: {0}", returnCode);
            }
        }

        public string GetHardwareRevisionNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";
            object result;
            canGetChannelData(channel.Channel, canCHANNELDATA_CARD_HARDWARE_REV, out result);
            if (result != null && result.GetType() == typeof(Int64))
            {
                // Reversing the little-endian bytes puts the most significant byte first, so
                // indices 4 to 7 are the low 32 bits. Example: 0x0000000000010002 gives bytes 00
                // 01 00 02 at indices 4 to 7, so Major 1, Minor 2.
                byte[] byteBuffer = BitConverter.GetBytes((Int64)result).Reverse().ToArray();
                if (byteBuffer.Length == 8)
                {
                    UInt16 major = (UInt16)((byteBuffer[4] * 256) + byteBuffer[5]);
                    UInt16 minor = (UInt16)((byteBuffer[6] * 256) + byteBuffer[7]);
                    return string.Format("Major: {0}, Minor: {1}", major, minor);
                }
                return "N/A";
            }
            return "N/A";
        }

        public string GetFirmwareRevisionNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";
            object result;
            canGetChannelData(channel.Channel, canCHANNELDATA_CARD_FIRMWARE_REV, out result);
            if (result != null && result.GetType() == typeof(Int64))
            {
                // After the reversal the 64-bit value splits into four 16-bit fields from most to
                // least significant. Example: 0x0003000100000123 gives Major 3, Minor 1, Release
                // 0, Build 291.
                byte[] byteBuffer = BitConverter.GetBytes((Int64)result).Reverse().ToArray();
                if (byteBuffer.Length == 8)
                {
                    UInt16 major = (UInt16)((byteBuffer[0] * 256) + byteBuffer[1]);
                    UInt16 minor = (UInt16)((byteBuffer[2] * 256) + byteBuffer[3]);
                    UInt16 release = (UInt16)((byteBuffer[4] * 256) + byteBuffer[5]);
                    UInt16 build = (UInt16)((byteBuffer[6] * 256) + byteBuffer[7]);
                    return string.Format("Major: {0}, Minor: {1}, Release: {2}, Build: {3}", major, minor, release, build);
                }
                return "N/A";
            }
            return "N/A";
        }

        public string GetChannelPhysicalPosition(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";
            object result;
            canGetChannelData(channel.Channel, canCHANNELDATA_DEVICE_PHYSICAL_POSITION, out result);
            if (result != null && result.GetType() == typeof(Int32))
            {
                Int32 pos = (Int32)result;
                // A negative position is shown as N/A; other positions are shown in hexadecimal.
                if (pos >= 0)
                    return string.Format("Physical Position: {0:X}", pos);
                return "N/A";
            }
            return "N/A";
        }

        public string GetChannelDriverFileVersion(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";
            object result;
            canGetChannelData(channel.Channel, canCHANNELDATA_DRIVER_FILE_VERSION, out result);
            if (result != null && result.GetType() == typeof(int[]))
            {
                int[] channelData = (int[])result;
                // The four ints are read with index 3 as major, 2 as minor and 0 as build; index 1
                // is not shown.
                if (channelData.Length == 4)
                {
                    Int32 major = channelData[3];
                    Int32 minor = channelData[2];
                    Int32 build = channelData[0];
                    return string.Format("Major: {0}, Minor: {1}, Build: {2}", major, minor, build);
                }
                return "N/A";
            }
            return "N/A";
        }

        public string GetCardSerialNumber(CANChannel channel)
        {
            if (channel == null || channel.Channel < 0)
                return "N/A";
            object result;
            canGetChannelData(channel.Channel, canCHANNELDATA_CARD_SERIAL_NO, out result);
            if (result != null && result.GetType() == typeof(Int64))
            {
                Int64 serialNumber = (Int64)result;
                // Zero is shown as N/A; otherwise decimal and hex are both shown, e.g. 12345 gives
                // "12345 (0x3039)".
                if (serialNumber != 0)
                    return serialNumber.ToString() + " (0x" + serialNumber.ToString("X") + ")";
                return "N/A";
            }
            return "N/A";
        }

        /// <summary>
        /// Safely stops RX thread (if still running), and puts all Connected channels off the bus.
        /// </summary>
        public void ShutDown()
        {
            if(IsRXActive) // stop Receiving Thread
                ReceiveRXMessages(false);
            // The loop sleeps at most twice, as count goes 2, 1 and then stops at 0, so shutdown
            // waits up to about two seconds for the worker to end.
            int count = 2; //X seconds
            while (IsRXActive && count-- > 0) // wait up to X seconds for RX thread to stop
                Thread.Sleep(1000);
            foreach (CANChannel c in Channels) // turn any connected channel off
            {
                if (c.ConnectionStatus)
                {
                    GoOffBus(c);
                    // GoOffBus has already cleared ConnectionStatus, so CloseConnection only
                    // releases the handle here.
                    CloseConnection(c);
                }
            }
        }

        public IEnumerator<CANChannel> GetEnumerator()
        {
            // Enumerates the live channel list, so InitializeLibrary running during enumeration
            // would change the sequence.
            return (IEnumerator<CANChannel>)this.Channels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)this.Channels.GetEnumerator();
        }

        public void Dispose()
        {
            // Pausing first stops the worker adding DAQ frames while the queue is drained.
            this.PauseDAQQueue();
            if (mRXWorker.IsBusy)
                mRXWorker.CancelAsync();

            if (this.mDAQQueue != null)
            {
                // Drains for up to one second; channels stay open and on bus, which is left to
                // ShutDown or CloseConnection.
                this.FlushDAQQueue(1000);
            }
        }
    }
}
