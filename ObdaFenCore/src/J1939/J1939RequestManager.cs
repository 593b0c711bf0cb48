/*
 * Sends J1939 request frames for a bindable list of request items on a timer, and receives
 * acknowledgment and transport-protocol traffic on the same CAN channel. GoOnBus opens the
 * channel, captures the caller's SynchronizationContext and starts ReceiveListener on a
 * long-running task. The listener maps negative acknowledgments onto item statuses, answers
 * request-to-send with clear-to-send, and rebuilds BAM and RTS/CTS multipacket messages.
 * OnProcessTransmit, driven by mTransmitTimer, sends the requests that are due. The UI-side
 * collection is copied into mItems under mSyncRoot for both background paths, and status changes
 * and finished messages are marshalled back to the captured context.
 */
using ObdaFen.Core.CAN;
using ObdaFen.Protocols.J1939;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
namespace ObdaFen.Core.J1939
{
    public class J1939RequestManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Address 254 means this node has no usable source address. PostRequest sends nothing
        /// while it is set, and the constructor starts with it.
        /// </summary>
        public const int NULL_ADDRESS = 254;
        /// <summary>
        /// Destination 255 addresses every node; it is used for global requests, for
        /// acknowledgments and for BAM transfers.
        /// </summary>
        public const int GLOBAL_ADDRESS = 255;
        private const byte ACK_CONTROL_BYTE = 0x00;
        private const byte NACK_CONTROL_BYTE = 0x01;
        private const byte ACCESS_DENIED_CONTROL_BYTE = 0x02;
        private const byte CANNOT_RESPOND_CONTROL_BYTE = 0x03;
        private const byte REQUEST_TO_SEND_CONTROL_BYTE = 0x10;
        private const byte CLEAR_TO_SEND_CONTROL_BYTE = 0x11;
        private const byte END_OF_MESSAGE_ACK_CONTROL_BYTE = 0x13;
        private const byte CONNECTION_ABORT_CONTROL_BYTE = 0xFF;
        private const byte BAM_CONTROL_BYTE = 0x20;
        private const byte RESERVED_FILL_BYTE = 0xFF;

        public event Action<CANMessage> MultipacketMessageAvailable;

        private CANConnection mCANConnection;
        private int mSourceAddress;
        private ObservableCollection<J1939RequestMessageItem> mRequestMessageItems;
        /// <summary>
        /// Snapshot of RequestMessageItems read by the timer and receive threads. It is only ever
        /// replaced as a whole under mSyncRoot, never edited in place, so those threads iterate a
        /// list the UI cannot change.
        /// </summary>
        private List<J1939RequestMessageItem> mItems;
        /// <summary>
        /// ReceiveListener sets this once it starts and GoOnBus waits on it. ReceiveListener sets
        /// mClosingConnectionEvent when it exits, and GoOffBus waits on that.
        /// </summary>
        private ManualResetEventSlim mOpeningConnectionEvent;
        private ManualResetEventSlim mClosingConnectionEvent;
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Captured in GoOnBus. SetItemStatus posts to it, and finished multipacket messages are
        /// sent through it.
        /// </summary>
        private SynchronizationContext mSyncContext;
        /// <summary>
        /// Reused frame buffers: 3 bytes for the request PGN and 8 for clear-to-send.
        /// </summary>
        private byte[] mRequestPayload;
        private byte[] mRTSCTSPayload;
        private System.Timers.Timer mTransmitTimer;
        /// <summary>
        /// Guards mItems between the UI, the timer callback and the receive loop.
        /// </summary>
        private object mSyncRoot;
        /// <summary>
        /// Open BAM transfers keyed by sender address, so each sender has at most one at a time.
        /// </summary>
        private Dictionary<int, BAMMessageItem> mBAMItems;
        /// <summary>
        /// Open RTS/CTS sessions keyed by the low 16 bits of the identifier, which are the
        /// destination and source address bytes.
        /// </summary>
        private Dictionary<int, RTSCTSMessageItem> mRTSCTSItems;

        #region Properties
        /// <summary>
        /// mItems is rebuilt from this collection when it is set and whenever it raises
        /// CollectionChanged.
        /// </summary>
        public ObservableCollection<J1939RequestMessageItem> RequestMessageItems
        {
            get { return mRequestMessageItems; }
            // Handlers are moved from the old collection and its items to the new ones, so removed
            // items stop driving the timer. A null value leaves mItems empty rather than null.
            set
            {
                if (mRequestMessageItems != null)
                {
                    mRequestMessageItems.CollectionChanged -= OnRequestMessageItemsCollectionChanged;
                    foreach (J1939RequestMessageItem item in mRequestMessageItems)
                        item.IsEnabledChanged -= OnJ1939RequestMessageItemIsEnabledChanged;
                }

                mRequestMessageItems = value;

                if (value != null)
                {
                    mRequestMessageItems.CollectionChanged += OnRequestMessageItemsCollectionChanged;
                    foreach (J1939RequestMessageItem item in mRequestMessageItems)
                        item.IsEnabledChanged += OnJ1939RequestMessageItemIsEnabledChanged;
                }

                lock (mSyncRoot)
                {
                    mItems = value != null ? value.ToList() : new List<J1939RequestMessageItem>();
                }

                UpdateTimerState();

                UpdateProperty("RequestMessageItems");
                UpdateProperty("Count");
            }
        }

        public int Count
        {
            // Reads the bound collection, not the mItems snapshot.
            get { return mRequestMessageItems.Count; }
        }

        public int SourceAddress
        {
            get { return mSourceAddress; }
            set
            {
                // Keeps only the low byte, so 0x1F9 becomes 0xF9. With 254 or 255 the node cannot
                // send requests.
                mSourceAddress = value & 0xFF;
                UpdateProperty("SourceAddress");
            }
        }

        public bool IsConnected
        {
            get
            {
                return mCANConnection.IsConnected;
            }
        }
        #endregion //Properties

        #region Constructor
        /// <summary>
        /// Starts at NULL_ADDRESS with a disabled one-second timer, so no request leaves until a
        /// source address below 254 is set and the bus is opened.
        /// </summary>
        public J1939RequestManager()
        {
            mCANConnection = new CANConnection();
            mRequestMessageItems = new ObservableCollection<J1939RequestMessageItem>();
            mItems = new List<J1939RequestMessageItem>();
            mOpeningConnectionEvent = new ManualResetEventSlim();
            mClosingConnectionEvent = new ManualResetEventSlim();
            mSourceAddress = NULL_ADDRESS;
            mRequestPayload = new byte[3];
            mRTSCTSPayload = new byte[8];
            mTransmitTimer = new System.Timers.Timer(1000) { Enabled = false };
            mTransmitTimer.Elapsed += OnProcessTransmit;
            mSyncRoot = new object();
            mBAMItems = new Dictionary<int, BAMMessageItem>();
            mRTSCTSItems = new Dictionary<int, RTSCTSMessageItem>();
        }
        #endregion //Constructor

        #region Methods
        #region Connection Methods
        /// <summary>
        /// Body of the receive task started by GoOnBus. It runs until the token is cancelled or an
        /// exception ends it, and its finally block always signals GoOffBus.
        /// </summary>
        private void ReceiveListener()
        {
            try
            {
                // Clearing the closing event before signalling open lets GoOffBus wait for this
                // run's exit rather than a previous one. Frames queued in the driver before now
                // are discarded.
                mClosingConnectionEvent.Reset();
                mOpeningConnectionEvent.Set();

                mCANConnection.FlushDriverRxQueue();

                while (!mCancellationTokenSource.IsCancellationRequested)
                {
                    // Turns the timer on whenever any item exists, without the enabled and address
                    // checks UpdateTimerState makes. OnProcessTransmit repeats the enabled check
                    // per item, and PostRequest repeats the address check.
                    if (mRequestMessageItems.Count > 0 && !mTransmitTimer.Enabled)
                        mTransmitTimer.Enabled = true;

                    CANMessage msg;
                    // The one-second read timeout bounds how long the loop takes to notice
                    // cancellation; error frames are skipped.
                    if (mCANConnection.ReadWait(out msg, 1000) && !msg.IsErrorFrame)
                    {
                        J1939Identifier j1939Id = new J1939Identifier(msg.Identifier);

                        // Takes bits 8 to 17 of the PGN, the PDU format byte plus the two page
                        // bits. PGN 0x0E800 gives 0xE8, while 0x1E800 gives 0x1E8 and matches no
                        // case.
                        switch ((j1939Id.Pgn & 0x3FF00) >> 8)
                        {
                            // Acknowledgment frames are used only when they are 8-byte broadcasts
                            // with control byte 0 to 3 and byte 4 equal to this node's address.
                            // Bytes 5 to 7 hold the acknowledged PGN little-endian, so 0x34, 0x12,
                            // 0x00 gives 0x1234.
                            case 0xE8:
                                {
                                    if (msg.Dlc == 8 && j1939Id.DestinationAddress == GLOBAL_ADDRESS && msg[0] <= 3 && msg[4] == mSourceAddress)
                                    {
                                        int responsePgn = (msg[7] << 16) + (msg[6] << 8) + msg[5];
                                        // A positive acknowledgment changes nothing. Each of the
                                        // other three codes sets its status on every item with
                                        // that PGN, whatever the item's destination.
                                        switch (msg[0])
                                        {
                                            case 0x00:
                                                break;
                                            case 0x01:
                                                lock (mSyncRoot)
                                                {
                                                    foreach (J1939RequestMessageItem item in mItems)
                                                    {
                                                        if (item.Pgn == responsePgn)
                                                            SetItemStatus(item, J1939RequestStatus.NoResponsePending);
                                                    }
                                                }
                                                break;
                                            case 0x02:
                                                lock (mSyncRoot)
                                                {
                                                    foreach (J1939RequestMessageItem item in mItems)
                                                    {
                                                        if (item.Pgn == responsePgn)
                                                            SetItemStatus(item, J1939RequestStatus.RequestDenied);
                                                    }
                                                }
                                                break;
                                            case 0x03:
                                                lock (mSyncRoot)
                                                {
                                                    foreach (J1939RequestMessageItem item in mItems)
                                                    {
                                                        if (item.Pgn == responsePgn)
                                                            SetItemStatus(item, J1939RequestStatus.CannotRespond);
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Transport connection management frames; bytes 5 to 7 carry the PGN
                            // being transferred, little-endian.
                            case 0xEC:
                                {
                                    if (msg.Dlc == 8)
                                    {
                                        int pgn = (msg[7] << 16) + (msg[6] << 8) + msg[5];

                                        switch (msg[0])
                                        {
                                            case REQUEST_TO_SEND_CONTROL_BYTE:
                                                {
                                                    // RTS is answered only when it is addressed to this
                                                    // node. The key holds the destination and source
                                                    // address bytes, so one session is kept per sender.
                                                    if (j1939Id.DestinationAddress != mSourceAddress)
                                                        break;
                                                    int key = j1939Id.Identifier & 0xFFFF;
                                                    RTSCTSMessageItem rtsctsItem;
                                                    if (!mRTSCTSItems.TryGetValue(key, out rtsctsItem))
                                                    {
                                                        rtsctsItem = new RTSCTSMessageItem(j1939Id.Priority, pgn, j1939Id.SourceAddress);
                                                        mRTSCTSItems.Add(key, rtsctsItem);
                                                    }

                                                    // Bytes 1 and 2 give the size little-endian, so
                                                    // 0x2C, 0x01 is 300 bytes. Byte 4 is the most
                                                    // packets the sender will send per clear-to-send.
                                                    int totalSize = (msg[2] << 8) + msg[1];
                                                    int totalPackets = msg[3];
                                                    int packetsThatCanBeReceived = msg[4];

                                                    // A repeated RTS for a session that is already
                                                    // initiated keeps that session's progress and only
                                                    // gets a fresh clear-to-send.
                                                    if (!rtsctsItem.IsInitiated)
                                                        rtsctsItem.Initiate(totalPackets, totalSize, msg.Time, J1939Identifier.CreateIdentifier(j1939Id.Priority, pgn, j1939Id.SourceAddress, false, false));

                                                    // Grants the smaller of the total and the per-CTS
                                                    // limit, starting at the session's next packet: 10
                                                    // packets with a limit of 4 grants 4. If the
                                                    // clear-to-send cannot be sent, repeating direct
                                                    // requests to that sender for this PGN are marked
                                                    // Timeout.
                                                    if (!PostClearToSend(pgn, Math.Min(totalPackets, packetsThatCanBeReceived), rtsctsItem.NextPacketNumber, j1939Id.SourceAddress))
                                                    {
                                                        lock (mSyncRoot)
                                                        {
                                                            foreach (J1939RequestMessageItem item in mItems)
                                                            {
                                                                if (item.Pgn == pgn && item.RequestState == J1939RequestState.DirectRepeating && item.DestinationAddress == j1939Id.SourceAddress)
                                                                    SetItemStatus(item, J1939RequestStatus.Timeout);
                                                            }
                                                        }
                                                    }

                                                    break;
                                                }
                                            // An abort is acted on only for a known, initiated
                                            // session, and its destination address is not checked.
                                            case CONNECTION_ABORT_CONTROL_BYTE:
                                                {
                                                    int key = j1939Id.Identifier & 0xFFFF;
                                                    RTSCTSMessageItem rtsctsItem;
                                                    if (mRTSCTSItems.TryGetValue(key, out rtsctsItem) && rtsctsItem.IsInitiated)
                                                    {
                                                        rtsctsItem.Abort();

                                                        lock (mSyncRoot)
                                                        {
                                                            foreach (J1939RequestMessageItem item in mItems)
                                                            {
                                                                if (item.Pgn == pgn && item.RequestState == J1939RequestState.DirectRepeating && item.DestinationAddress == j1939Id.SourceAddress)
                                                                    SetItemStatus(item, J1939RequestStatus.ConnectionAborted);
                                                            }
                                                        }
                                                    }

                                                    break;
                                                }
                                            case BAM_CONTROL_BYTE:
                                                {
                                                    // Byte 4 must be 255 for a BAM. The key is the
                                                    // sender address alone, and every BAM header
                                                    // re-initiates that sender's transfer, even
                                                    // mid-transfer.
                                                    if (msg[4] == GLOBAL_ADDRESS)
                                                    {
                                                        int key = j1939Id.SourceAddress;
                                                        BAMMessageItem bamItem;
                                                        if (!mBAMItems.TryGetValue(key, out bamItem))
                                                        {
                                                            bamItem = new BAMMessageItem(j1939Id.Priority, pgn, j1939Id.SourceAddress);
                                                            mBAMItems.Add(key, bamItem);
                                                        }

                                                        int totalSize = (msg[2] << 8) + msg[1];
                                                        int totalPackets = msg[3];

                                                        bamItem.Initiate(totalPackets, totalSize, msg.Time, J1939Identifier.CreateIdentifier(j1939Id.Priority, pgn, j1939Id.SourceAddress, false, false));
                                                    }
                                                    break;
                                                }
                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                }
                            // Data transfer frames carry the packet number in byte 0 and the
                            // payload in bytes 1 to 7. Broadcast packets go to the sender's BAM
                            // transfer. Packets addressed to this node go to the RTS/CTS session
                            // under the same 16-bit key as the RTS.
                            case 0xEB:
                                {
                                    if (msg.Dlc == 8)
                                    {
                                        int packetNumber = msg[0];
                                        long currentTimestamp;
                                        CANMessage canMsg;

                                        if (j1939Id.DestinationAddress == GLOBAL_ADDRESS)
                                        {
                                            BAMMessageItem bamItem;
                                            if (mBAMItems.TryGetValue(j1939Id.SourceAddress, out bamItem))
                                            {
                                                bamItem.AppendData(packetNumber, msg.Payload, 7, 1);
                                                // The item is given the connection's current
                                                // timestamp, and only a completed message it hands
                                                // back is raised.
                                                if (mCANConnection.GetCurrentTimestamp(out currentTimestamp) && bamItem.GetDataAndFlush(currentTimestamp, out canMsg))
                                                {
                                                    if (MultipacketMessageAvailable != null)
                                                    {
                                                        // Send blocks this thread until the handler has run
                                                        // on the captured context, so a slow handler delays
                                                        // reading further frames.
                                                        mSyncContext.Send((canMsgToSend) => { MultipacketMessageAvailable((CANMessage)canMsgToSend); }, canMsg);
                                                    }
                                                }
                                            }
                                        }
                                        else if (j1939Id.DestinationAddress == SourceAddress)
                                        {
                                            RTSCTSMessageItem rtsctsItem;
                                            if (mRTSCTSItems.TryGetValue(j1939Id.Identifier & 0xFFFF, out rtsctsItem))
                                            {
                                                rtsctsItem.AppendData(packetNumber, msg.Payload, 7, 1);
                                                if (mCANConnection.GetCurrentTimestamp(out currentTimestamp) && rtsctsItem.GetDataAndFlush(currentTimestamp, out canMsg))
                                                {
                                                    if (MultipacketMessageAvailable != null)
                                                    {
                                                        mSyncContext.Send((canMsgToSend) => { MultipacketMessageAvailable((CANMessage)canMsgToSend); }, canMsg);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop. The message is traced and the channel taken off
                // bus, so IsConnected no longer reports a connection that receives nothing.
                Trace.TraceError(ex.Message);
                if (mCANConnection.IsConnected)
                    mCANConnection.CloseConnection();
            }
            finally
            {
                // Runs on every exit: it wakes GoOffBus, makes the next GoOnBus wait for a fresh
                // open signal, and stops request transmission.
                mClosingConnectionEvent.Set();
                mOpeningConnectionEvent.Reset();
                mCancellationTokenSource = null;
                mTransmitTimer.Enabled = false;
            }
        }
        #endregion //Connection Methods

        #region ProcessMessageQueue Methods
        /// <summary>
        /// Timer callback on a thread-pool thread. If mSyncRoot is held by a collection swap or a
        /// status-update loop, TryEnter skips the tick instead of queueing behind it.
        /// </summary>
        private void OnProcessTransmit(object sender, ElapsedEventArgs e)
        {
            if (mItems.Count == 0)
            {
                mTransmitTimer.Enabled = false;
            }
            else if (Monitor.TryEnter(mSyncRoot))
            {
                try
                {
                foreach (J1939RequestMessageItem reqItem in mItems)
                {
                    // Every item's countdown drops by the interval on each tick. An enabled item
                    // that reports a pending request has its countdown reset and its request sent.
                    reqItem.DecrementTimer((int)mTransmitTimer.Interval);
                    if (reqItem.IsEnabled && reqItem.RequestPending)
                    {
                        reqItem.ResetTimer();
                        switch (reqItem.RequestState)
                        {
                            case J1939RequestState.GlobalOneTime:
                                // A failed send, including one refused because no source address
                                // is set, marks the item Timeout.
                                if (!PostRequest(reqItem, reqItem.Pgn, GLOBAL_ADDRESS))
                                    SetItemStatus(reqItem, J1939RequestStatus.Timeout);
                                break;
                            case J1939RequestState.DirectOneTime:
                            case J1939RequestState.DirectRepeating:
                                if (!PostRequest(reqItem, reqItem.Pgn, reqItem.DestinationAddress))
                                    SetItemStatus(reqItem, J1939RequestStatus.Timeout);
                                break;
                        }
                    }
                    // When an item asks for a faster rate than the current interval, the interval
                    // becomes the fastest rate among all items, but never less than 100 ms. Rates
                    // 250 and 1000 with a 1000 ms interval give 250, and a rate of 50 gives 100.
                    if (reqItem.RequestRate < mTransmitTimer.Interval)
                        mTransmitTimer.Interval = Math.Max(100, mItems.Min((requestItem) => { return requestItem.RequestRate; }));
                }
                }
                finally
                {
                    Monitor.Exit(mSyncRoot);
                }
            }
        }

        private void SetItemStatus(J1939RequestMessageItem item, J1939RequestStatus status)
        {
            // Post returns at once and the status is written later on the captured context, so
            // this is called inside the mSyncRoot loops without waiting on that context.
            mSyncContext.Post((msg) => { ((J1939RequestMessageItem)msg).RequestStatus = status; }, item);
        }
        #endregion //ProcessMessageQueue Methods

        #region Event Handling Methods
        /// <summary>
        /// Moves the enable handlers onto added items and off removed ones. It then rebuilds the
        /// snapshot from the whole collection rather than applying the single change.
        /// </summary>
        private void OnRequestMessageItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (J1939RequestMessageItem item in e.OldItems)
                    item.IsEnabledChanged -= OnJ1939RequestMessageItemIsEnabledChanged;
            }

            if (e.NewItems != null)
            {
                foreach (J1939RequestMessageItem item in e.NewItems)
                    item.IsEnabledChanged += OnJ1939RequestMessageItemIsEnabledChanged;
            }

            lock (mSyncRoot)
            {
                mItems = mRequestMessageItems.ToList();
            }

            UpdateTimerState();
        }

        private void OnJ1939RequestMessageItemIsEnabledChanged(object sender, EventArgs e)
        {
            UpdateTimerState();
        }

        private void UpdateTimerState()
        {
            // On only with at least one item, a source address from 0 to 253, an open connection
            // and at least one enabled item.
            mTransmitTimer.Enabled = ((mItems.Count > 0) && (mSourceAddress <= 253) && (mCANConnection.IsConnected) && mItems.Any((item) => { return item.IsEnabled; }));
        }
        #endregion //Event Handling Methods

        /// <summary>
        /// Writes into the shared 8-byte buffer and is called only from the receive loop. Byte 7
        /// keeps just bits 16 and 17 of the PGN.
        /// </summary>
        private bool PostClearToSend(int pgn, int numberOfPacketsThatCanBeSent, int nextPacketNumberToBeSent, int destinationAddress)
        {
            mRTSCTSPayload[0] = CLEAR_TO_SEND_CONTROL_BYTE;
            mRTSCTSPayload[1] = (byte)(numberOfPacketsThatCanBeSent & 0xFF);
            mRTSCTSPayload[2] = (byte)(nextPacketNumberToBeSent & 0xFF);
            mRTSCTSPayload[3] = RESERVED_FILL_BYTE;
            mRTSCTSPayload[4] = RESERVED_FILL_BYTE;
            mRTSCTSPayload[5] = (byte)(pgn & 0xFF);
            mRTSCTSPayload[6] = (byte)((pgn & 0xFF00) >> 8);
            mRTSCTSPayload[7] = (byte)((pgn & 0x30000) >> 16);

            // The destination address goes in bits 8 to 15 and this node's address in the low
            // byte, so destination 0x00 from source 0x80 gives 0x18EC0080.
            int cts = 0x18EC0000 + ((destinationAddress & 0xFF) << 8) + mSourceAddress;
            return mCANConnection.Send(cts, true, mRTSCTSPayload, 8);
        }
        #region Public Methods
        public bool GoOnBus(string channelName, int baudRate)
        {
            // Any earlier connection and listener are stopped first.
            GoOffBus();

            if (mCANConnection.OpenChannel(channelName, baudRate, false) && mCANConnection.GoOnBus())
            {
                mCANConnection.SetChannelMask(0x7FF, 0, false);
                mCANConnection.SetChannelMask(0x3f80000, 0xE80000, true);

                // Each connection gets a new token source, and the listener sets it back to null
                // on exit.
                mCancellationTokenSource = new CancellationTokenSource();
                // Status updates and multipacket events are delivered through the context of the
                // thread that called GoOnBus.
                mSyncContext = SynchronizationContext.Current;

                Task.Factory.StartNew(ReceiveListener, mCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                UpdateTimerState();

                // True only if the listener signalled within three seconds that it started; the
                // channel stays open either way.
                return mOpeningConnectionEvent.Wait(3000);
            }

            return false;
        }

        public void GoOffBus()
        {
            // The channel is closed before the token is cancelled. The wait gives the listener up
            // to three seconds to reach its finally block, and the listener notices cancellation
            // within one read timeout.
            if (mCANConnection.IsConnected)
                mCANConnection.CloseConnection();
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
                mClosingConnectionEvent.Wait(3000);
            }
            mTransmitTimer.Enabled = false;
        }

        public bool ResetBus()
        {
            return mCANConnection.ResetBus();
        }

        public bool PostRequest(J1939RequestMessageItem item, int pgn, int destinationAddress)
        {
            // Nothing is sent unless the source address is 0 to 253.
            if (mSourceAddress < NULL_ADDRESS)
            {
                // The PGN goes out little-endian in three bytes, and the top byte keeps only bits
                // 16 and 17: 0x1234 becomes 0x34, 0x12, 0x00.
                mRequestPayload[0] = (byte)(pgn & 0xFF);
                mRequestPayload[1] = (byte)((pgn & 0xFF00) >> 8);
                mRequestPayload[2] = (byte)((pgn & 0x30000) >> 16);
                // The destination goes in bits 8 to 15 and the source in the low byte, so
                // destination 0xFF from source 0x80 gives 0x18EAFF80. LastRequestTime is stamped
                // only on a successful send.
                if (mCANConnection.Send(0x18EA0000 | ((destinationAddress & 0xFF) << 8) | mSourceAddress, true, mRequestPayload, 3))
                {
                    item.LastRequestTime = DateTime.Now;
                    return true;
                }
            }
            return false;
        }
        #endregion //Public Methods
        #endregion //Methods

        #region UI Binding
        /// <summary>
        /// Raises PropertyChanged on whatever thread changed the property.
        /// </summary>
        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion //UI Binding
    }
}
