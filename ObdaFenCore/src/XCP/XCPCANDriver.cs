/*
 * Drives an XCP master session over CAN against the first XCP-on-CAN device found in an ASAP
 * database. It connects and disconnects with CONNECT/DISCONNECT, sends measurement, calibration,
 * DAQ-configuration and seed/key commands, and pairs each response with the oldest outstanding
 * command in a FIFO. When nothing is outstanding, a command is sent at once. Otherwise it is
 * stored as a deferred action, and a commands worker runs that action when the next response
 * arrives. Blocking "WaitSuccess" calls reset a per-kind event and status, send, then wait until
 * OnCommandResponse writes the status and signals. A separate DAQ worker drains DAQ packets into
 * the active log messages by PID, and a timer polls the on-demand list with SHORT_UPLOADs.
 */
using ObdaFen.Protocols.Xcp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ObdaFen.Common.Enumerations;
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Messages;
using ObdaFen.Core.Performance;
using ObdaFen.Core.Timers;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Is the single owner of the CAN connection, the outstanding-command FIFO, the deferred-action
    /// queue and both worker threads. OpenConnection must succeed before ConnectWaitSuccess, and
    /// almost every command method refuses unless the driver state is CONNECTED and the CAN link is
    /// up.
    /// </summary>
    public class XCPCANDriver : IXCPDriver, IXCPDaqListDriver, IDisposable, INotifyPropertyChanged, IDataLogger
    {
        /// <summary>
        /// Serves as the starting on-demand poll period in milliseconds. It is also reused as a
        /// list capacity in the stim getters, as the timestamp-marker constructor argument, and,
        /// cast to byte, as a field of the on-demand event channel.
        /// </summary>
        public const int DEFAULT_ONDEMAND_LOGRATE_MS = 100;
        /// <summary>
        /// Is the lower bound that the OnDemandLogRate setter clamps to.
        /// </summary>
        public const int MINIMUM_ONDEMAND_LOGRATE_MS = 10;

        /// <summary>
        /// Is recomputed in Initialize from the device byte order and the host endianness. It is
        /// passed to every DAQ packet enqueue and to InterpretBytes, so it decides whether payload
        /// bytes are swapped before interpretation.
        /// </summary>
        private bool mReverseBytes = true;

        /// <summary>
        /// Starts as Standard; SetCommunicationModel refuses to switch it to Interleaved.
        /// </summary>
        private XCPCommunicationModel mCommunicationModel;
        private ASAPDatabase mASAPDatabase;
        /// <summary>
        /// Is the CAN identifier that every command frame is sent to. It is read from the device in
        /// Initialize and can be replaced by ChangeIdentifiers or the property setter.
        /// </summary>
        private int mMasterToSlaveID;
        /// <summary>
        /// Is handed to the XCPConcurrentCANConnection constructor in Initialize, so the connection
        /// filters responses on the value held at that moment.
        /// </summary>
        private int mSlaveToMasterID;
        /// <summary>
        /// Defaults in Initialize to a fixed fallback when the device defines no broadcast ID, and
        /// is passed to the connection together with the slave ID.
        /// </summary>
        private int mBroadcastID;
        private string mTransportLayerInstance;
        /// <summary>
        /// Created anew by each Initialize call, with OnCommandResponse, OnServiceEvent and OnEvent
        /// as its callbacks and mMessageAvailableEvent passed by ref.
        /// </summary>
        private XCPConcurrentCANConnection mCANConnection;
        /// <summary>
        /// Is assigned only when OpenConnection ends with the link connected; every SendCANMessage
        /// call targets it.
        /// </summary>
        private CANChannel mCANChannel;
        private ASAPDevice mActiveDevice;
        /// <summary>
        /// Runs DAQWorkerDoWork. Cancellation only takes effect once the worker wakes, which is why
        /// StopDAQWorker also sets mMessageAvailableEvent.
        /// </summary>
        private BackgroundWorker mDAQWorker;
        /// <summary>
        /// Runs CommandsWorkerDoWork, which sends one deferred command per response signal. It is
        /// started on a successful CONNECT response.
        /// </summary>
        private BackgroundWorker mCommandsWorker;

        /// <summary>
        /// Is set by OnCommandResponse when deferred actions exist, and by StopCommandsWorker so
        /// the worker sees cancellation without waiting out its one-second poll.
        /// </summary>
        private AutoResetEvent mPendingCommandAutoResetEvent;

        /// <summary>
        /// Holds the current and previous XCPDriverState; the State property writes through it.
        /// </summary>
        private DriverState mState;
        /// <summary>
        /// Lists commands already put on the bus, in send order. OnCommandResponse removes the head
        /// for each response, so its order must match the slave's reply order. Capacity starts at
        /// 50.
        /// </summary>
        private List<XCPCommand> mCommandQueue;
        /// <summary>
        /// Holds closures that enqueue and send a command. They are stored here when a response is
        /// still outstanding and executed one at a time by the commands worker.
        /// </summary>
        private Queue<Action> mPendingCommandActions;
        /// <summary>
        /// The connection gets this by ref and signals it when DAQ data arrives. The DAQ worker
        /// blocks on it without a timeout.
        /// </summary>
        private AutoResetEvent mMessageAvailableEvent;

        /// <summary>
        /// Caches scalar log messages keyed by measurement name and address offset; entries are
        /// created on first lookup and never removed in this class.
        /// </summary>
        private Dictionary<KeyValuePair<string, int>, XCPOnCANLogMessage> mCANLogMessages;
        /// <summary>
        /// Is the same kind of cache as mCANLogMessages, but holds only non-scalar (matrix)
        /// measurements.
        /// </summary>
        private Dictionary<KeyValuePair<string, int>, XCPOnCANVectorLogMessage> mCANVectorLogMessages;
        /// <summary>
        /// Lists the messages the DAQ worker feeds. It is locked for every change and iteration,
        /// kept sorted by ODT, and never contains on-demand messages.
        /// </summary>
        private List<XCPMessage> mActiveLogMessages;
        /// <summary>
        /// Holds one DynamicDAQList per device DAQ list, plus the on-demand list appended last by
        /// Initialize.
        /// </summary>
        private List<DynamicDAQList> mDynamicDAQLists;
        private List<EventChannel> mOnDemandLogEventChannels;
        /// <summary>
        /// Its messages are polled by the timer through SHORT_UPLOAD rather than streamed by the
        /// slave.
        /// </summary>
        private DynamicDAQList mOnDemandDynamicDAQList;
        /// <summary>
        /// Is created in the constructor but started only by StartOnDemandLogger;
        /// OnDemandLogTimerTick runs on each tick.
        /// </summary>
        private MultimediaTimer mOnDemandLogTimer;
        private int mOnDemandLogRate;
        
        /// <summary>
        /// Backs the TryGetXCPVariable lookups; it is built after Initialize because it receives
        /// this driver.
        /// </summary>
        private XCPCache mCache;

        /// <summary>
        /// Each wait pair follows one pattern. The caller sets the status to Timeout, resets the
        /// event and sends. The response handler writes Success or Fail and then sets the event, so
        /// a waiter that wakes always reads the new status. This pair serves GET_STATUS.
        /// </summary>
        private AutoResetEventSlim mCommandWaitSuccess = new AutoResetEventSlim(false, 100);
        private WaitStatus mCommandWaitStatus = WaitStatus.Fail;
        /// <summary>
        /// Is written directly by the GET_STATUS validation through its out parameter and returned
        /// by GetStatusWaitSuccess.
        /// </summary>
        private XCPStatusResponseData mStatusResponseData;

        /// <summary>
        /// Serves SHORT_UPLOAD responses, and UPLOAD responses whose command carries a variable
        /// reference.
        /// </summary>
        private AutoResetEventSlim mUploadWaitSuccess = new AutoResetEventSlim(false, 100);
        private WaitStatus mUploadWaitStatus = WaitStatus.Fail;

        /// <summary>
        /// Is signalled after every DOWNLOAD response, whatever its outcome.
        /// </summary>
        private AutoResetEventSlim mDownloadWaitSuccess = new AutoResetEventSlim(false, 100);
        private WaitStatus mDownloadWaitStatus = WaitStatus.Fail;
        /// <summary>
        /// Counts SET_MTA successes not yet consumed by a DOWNLOAD response. It goes up on each
        /// successful SET_MTA and down on every DOWNLOAD response, and both Download overloads
        /// refuse to send while it is 0.
        /// </summary>
        private uint mDownloadMTASet = 0;

        /// <summary>
        /// Is signalled after every SET_MTA response.
        /// </summary>
        private AutoResetEventSlim mSetMTAWaitSuccess = new AutoResetEventSlim(false, 100);
        private WaitStatus mSetMTAWaitStatus = WaitStatus.Fail;

        /// <summary>
        /// Holds the data of the most recent successful upload; the blocking upload variants
        /// interpret it after their wait succeeds.
        /// </summary>
        private XCPDataPacket mUploadWaitPacket;

        /// <summary>
        /// One status and event pair shared by CLEAR_DAQ_LIST, SET_DAQ_PTR, WRITE_DAQ,
        /// START_STOP_DAQ_LIST, START_STOP_SYNCH and SET_DAQ_LIST_MODE. Only one of these can be
        /// awaited at a time, which mSyncRoot ensures for the blocking callers.
        /// </summary>
        private WaitStatus mDAQListWaitStatus = WaitStatus.Fail;
        private AutoResetEventSlim mDAQListWaitSuccess = new AutoResetEventSlim(false, 100);

        /// <summary>
        /// Is shared by the GET_SEED and UNLOCK responses that GetSeed and GetKeyResponse wait on.
        /// </summary>
        private AutoResetEventSlim mSecurityWaitSuccess = new AutoResetEventSlim(false, 100);
        /// <summary>
        /// Is signalled for CONNECT and DISCONNECT responses, which are handled by driver state
        /// rather than through the command FIFO.
        /// </summary>
        private AutoResetEventSlim mConnectDisconnectWaitSuccess = new AutoResetEventSlim(false, 100);
        private WaitStatus mConnectDisconnectWaitStatus = WaitStatus.Fail;
        private WaitStatus mSecurityWaitStatus = WaitStatus.Fail;
        /// <summary>
        /// Holds the latest seed fragment. GetSeed copies its bytes and reads the length field,
        /// which means total length in the first response and remaining length in later ones.
        /// </summary>
        private XCPGetSeedResponseData mGetSeedResponseData;
        /// <summary>
        /// Is read by GetKeyResponse to check whether the requested privilege is now unlocked.
        /// </summary>
        private XCPKeyResponseData mKeyResponseData;

        private MotoSimUserMessage<long> mTimestampMarker;
        /// <summary>
        /// Is refreshed from the CONNECT response, every successful GET_STATUS response, and the
        /// status request at the end of Unlock.
        /// </summary>
        private XcpSecurityStatus mXcpSecurityStatus;

        /// <summary>
        /// Is taken from the device's common XCP settings, or from the XCP-on-CAN override; it
        /// provides endianness, byte addressing and MaxCTO for every message built here.
        /// </summary>
        private ProtocolLayer mProtocolLayer;

        /// <summary>
        /// Selects the timestamp the DAQ worker attaches to each packet: the slave's timestamp, or
        /// interval times sample count.
        /// </summary>
        private MotoSimTimeStampMode mTimeStampMode;

        /// <summary>
        /// Serialises the blocking calls and most command senders so two waits never share a status
        /// and event pair. OnCommandResponse never takes it, so responses can still be processed
        /// while a waiter holds it.
        /// </summary>
        private object mSyncRoot = new object();
        /// <summary>
        /// Is set to the local clock after a successful connect.
        /// </summary>
        private DateTime mConnectionTime;

        /// <summary>
        /// These events are raised synchronously from OnCommandResponse or the DAQ worker. Handlers
        /// therefore run on those threads and delay the processing of further responses or DAQ
        /// data.
        /// </summary>
        public event EventHandler<XCPConnectionEventArgs> Connected;
        public event EventHandler<XCPEventArgs> Disconnected;
        public event EventHandler<XCPFatalCommandErrorEventArgs> FatalCommandError;
        public event EventHandler<XCPCommandErrorEventArgs> CommandError;
        public event EventHandler<XCPStatusEventArgs> Status;
        public event EventHandler<XCPCommunicationModeEventArgs> CommunicationMode;
        public event EventHandler<XCPGetDAQListModeEventArgs> DAQListMode;
        public event EventHandler<XCPGetDAQProcessorInfoEventArgs> DAQProcessorInfo;
        public event EventHandler<XCPGetDAQResolutionInfoEventArgs> DAQResolutionInfo;
        public event EventHandler<XCPDAQFlushEventArgs> DAQQueueFlushStatus;


        public XCPCommunicationModel CommunicationModel { get { return mCommunicationModel; } }

        public int MasterToSlaveID { get { return mMasterToSlaveID; } set { mMasterToSlaveID = value; } }
        public int SlaveToMasterID { get { return mSlaveToMasterID; } set { mSlaveToMasterID = value; } }
        public int BroadcastID { get { return mBroadcastID; } set { mBroadcastID = value; } }
        public string TransportLayerInstance { get { return mTransportLayerInstance; } }
        public XCPConcurrentCANConnection CANConnection { get { return mCANConnection; } }
        public ASAPDatabase ASAPDatabase { get { return mASAPDatabase; } }

        public ASAPDevice ActiveASAPDevice { get { return mActiveDevice; } }
        /// <summary>
        /// Reflects the XCP session state only; the CAN link state is CANConnection.IsConnected,
        /// and command methods check both.
        /// </summary>
        public bool IsConnected { get { return mState == XCPDriverState.CONNECTED; } }

        /// <summary>
        /// Writing through DriverState keeps the prior value available as PreviousState.
        /// </summary>
        private XCPDriverState State { get { return mState.State; } set { mState.State = value; } }
        private XCPDriverState PreviousState { get { return mState.PreviousState; } }

        /// <summary>
        /// Is true when deferred send actions are waiting, which is different from
        /// IsResponsePending.
        /// </summary>
        private bool IsCommandPending { get { return mPendingCommandActions.Count > 0; } }
        /// <summary>
        /// Is true while at least one sent command still awaits its response; senders defer or poll
        /// while this holds so that only one command is outstanding.
        /// </summary>
        private bool IsResponsePending { get { return mCommandQueue.Count > 0; } }
        private bool ReverseBytes { get { return mReverseBytes; } }

        /// <summary>
        /// Exposes only the scalar cache; vector messages are not included.
        /// </summary>
        public ICollection<XCPOnCANLogMessage> BufferedLogMessages { get { return mCANLogMessages.Values; } }
        public List<XCPMessage> ActiveLogMessages { get { return mActiveLogMessages; } }
        public bool HasActiveLogMessages { get { return ActiveLogMessageCount > 0; } }
        public int ActiveLogMessageCount { get { return mActiveLogMessages.Count; } }

        public IEnumerable<DynamicDAQList> DaqLists { get { return mDynamicDAQLists; } }
        public DynamicDAQList OnDemandDaqList { get { return mOnDemandDynamicDAQList; } }

        public int DesiredMask { get { return mCANConnection.DesiredMask; } }

        /// <summary>
        /// Sets the poll period for on-demand messages. A requested value below the minimum is
        /// raised, so 5 becomes 10. Every on-demand message gets the new Interval and a LogUnits
        /// notification, while the timer keeps its period until StartOnDemandLogger runs again.
        /// </summary>
        public int OnDemandLogRate
        {
            get { return mOnDemandLogRate; }
            set
            {
                mOnDemandLogRate = Math.Max(value, MINIMUM_ONDEMAND_LOGRATE_MS);
                foreach (var msg in mOnDemandDynamicDAQList.DAQMessages)
                {
                    msg.Interval = mOnDemandLogRate;
                    msg.UpdateProperty("LogUnits");
                }
            }
        }

        public bool HasTimestampMarker { get { return mTimestampMarker.HasMarker; } }
        public Key TimestampMarker { get { return mTimestampMarker.Marker; } }
        public int TimestampMarkerCount { get { return mTimestampMarker.Count; } }
        public XcpSecurityStatus SecurityStatus { get { return mXcpSecurityStatus; } }
        public MotoSimTimeStampMode TimeStampMode { get { return mTimeStampMode; } set { mTimeStampMode = value; UpdateProperty("TimeStampMode"); } }

        /// <summary>
        /// Builds the queues, workers, caches and timer, then calls Initialize to pick the device
        /// and create the CAN connection. A null database throws ArgumentNullException, and a
        /// database without a usable device makes Initialize throw ArgumentException.
        /// </summary>
        public XCPCANDriver(ASAPDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("ASAP database must be not be null!");
            }

            // Must exist before Initialize, which passes it by ref into the new CAN connection.
            mMessageAvailableEvent = new AutoResetEvent(false);

            mCommunicationModel = XCPCommunicationModel.Standard;

            mState = new DriverState(XCPDriverState.DISCONNECTED);

            mASAPDatabase = database;

            mDAQWorker = new BackgroundWorker();
            mDAQWorker.WorkerSupportsCancellation = true;
            mDAQWorker.DoWork += DAQWorkerDoWork;

            mCommandQueue = new List<XCPCommand>(50);
            mPendingCommandActions = new Queue<Action>();

            mCommandsWorker = new BackgroundWorker();
            mCommandsWorker.WorkerSupportsCancellation = true;
            mCommandsWorker.DoWork += CommandsWorkerDoWork;
            mPendingCommandAutoResetEvent = new AutoResetEvent(false);

            mCANLogMessages = new Dictionary<KeyValuePair<string, int>, XCPOnCANLogMessage>();
            mCANVectorLogMessages = new Dictionary<KeyValuePair<string, int>, XCPOnCANVectorLogMessage>();

            mActiveLogMessages = new List<XCPMessage>();
            mDynamicDAQLists = new List<DynamicDAQList>(5);
            mOnDemandLogRate = DEFAULT_ONDEMAND_LOGRATE_MS;
            // The timer is constructed here but does not run until StartOnDemandLogger.
            mOnDemandLogTimer = new MultimediaTimer(OnDemandLogTimerTick, mOnDemandLogRate);

            mTimestampMarker = new MotoSimUserMessage<long>("XCPOnCANTimestampMarkers", DEFAULT_ONDEMAND_LOGRATE_MS);

            // Relies on mDynamicDAQLists and mMessageAvailableEvent having been created above, and
            // leaves mActiveDevice, the IDs, mProtocolLayer and mCANConnection set.
            Initialize();

            // Created after Initialize so that the cache sees a driver with its active device
            // chosen.
            mCache = new XCPCache(this, 50);
            mXcpSecurityStatus = new XcpSecurityStatus();

            // RelativeConnect makes the DAQ worker stamp packets with the slave-supplied
            // timestamp.
            mTimeStampMode = MotoSimTimeStampMode.RelativeConnect;
        }



        /// <summary>
        /// Loops until cancelled. It waits up to one second for a signal and, per signal, runs at
        /// most one deferred action, which itself enqueues and sends a command. The one-second
        /// timeout lets the loop re-check CancellationPending even when no signal comes.
        /// </summary>
        private void CommandsWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            while (!mCommandsWorker.CancellationPending)
            {
                if (mPendingCommandAutoResetEvent.WaitOne(1000))
                {
                    Action action;
                    if (TryDequeuePendingCommand(out action))
                    {
                        action.Invoke();
                    }
                }
            }

            // On exit, outstanding commands and unsent deferred actions are discarded, so a later
            // connection starts with empty queues and no stale response pairing.
            FlushCommandQueue();
            mPendingCommandActions.Clear();
        }

        /// <summary>
        /// Guards against RunWorkerAsync throwing on a worker that is already running, since each
        /// successful CONNECT response calls this.
        /// </summary>
        private void StartCommandsWorker()
        {
            if (!mCommandsWorker.IsBusy)
                mCommandsWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sets the event after CancelAsync so the worker wakes at once and leaves its loop instead
        /// of idling for up to a second.
        /// </summary>
        private void StopCommandsWorker()
        {
            if (!mCommandsWorker.CancellationPending && mCommandsWorker.IsBusy)
            {
                mCommandsWorker.CancelAsync();
                mPendingCommandAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Runs at highest thread priority and handles one DAQ packet per pass. It checks the
        /// connection queue first and blocks on mMessageAvailableEvent only when the queue is
        /// empty. Each packet goes to every active message whose DAQ payload PID matches. After
        /// cancellation the queue is paused and the remaining packets are flushed within a time
        /// limit, and DAQQueueFlushStatus reports Flushing and then FlushComplete or FlushError.
        /// </summary>
        private void DAQWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            XCPDAQMessageData daq;
            while (!mDAQWorker.CancellationPending)
            {
                // WaitOne has no timeout here, so only new data or the Set in StopDAQWorker can
                // unblock the worker.
                if (mCANConnection.IsDAQMessageAvailable || mMessageAvailableEvent.WaitOne())
                {
                    if (mCANConnection.TryDAQDequeue(out daq))
                    {
                        // The lock keeps AddActiveLogMessage, RemoveActiveLogMessage and the sort
                        // from changing the list while packets are dispatched.
                        lock (mActiveLogMessages)
                        foreach (XCPOnCANLogMessage msg in mActiveLogMessages)
                        {
                            // Several messages may share a PID, and each gets the same payload.
                            if (msg.DAQPayload.PID == daq.PID)
                            {
                                switch (mTimeStampMode)
                                {
                                    case MotoSimTimeStampMode.RelativeSample:
                                        // Synthetic timestamp: a message with Interval 10 that has
                                        // already buffered 7 samples gets timestamp 70 for this
                                        // packet.
                                        msg.EnqueueDAQPacket(msg.Interval * msg.Count, daq.Payload, mReverseBytes);
                                        break;
                                    case MotoSimTimeStampMode.RelativeConnect:
                                    default:
                                        msg.EnqueueDAQPacket(daq.Timestamp, daq.Payload, mReverseBytes);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Stops new packets entering the queue so the count used for the flush timeout below
            // stays meaningful.
            mCANConnection.PauseDAQQueue();

            // Clears the outstanding-command FIFO, so responses arriving after the stop match
            // nothing and are ignored.
            FlushCommandQueue();


            // Allows 2 ms per queued packet with a floor of 500 ms; 1200 queued packets give 2400
            // ms, and 100 give 500 ms.
            int timeout = Math.Max(500, 2*mCANConnection.DAQQueueCount); 

            if(DAQQueueFlushStatus != null)
                DAQQueueFlushStatus(this, new XCPDAQFlushEventArgs(DAQQueueFlushState.Flushing, timeout));
            
            var daqs = new List<XCPDAQMessageData>(Math.Max(1, mCANConnection.DAQQueueCount));

            // The packets collected during the flush are dispatched with the same PID match and
            // timestamp rule as in the main loop.
            if (mCANConnection.FlushDAQQueue(timeout, out daqs))
            {
                //Log all messages collected during queue flush
                foreach (var daqData in daqs)
                {
                    lock (mActiveLogMessages)
                    foreach (XCPOnCANLogMessage msg in mActiveLogMessages)
                    {
                        if (msg.DAQPayload.PID == daqData.PID)
                        {
                            switch (mTimeStampMode)
                            {
                                case MotoSimTimeStampMode.RelativeSample:
                                    msg.EnqueueDAQPacket(msg.Interval * msg.Count, daqData.Payload, mReverseBytes);
                                    break;
                                case MotoSimTimeStampMode.RelativeConnect:
                                default:
                                    msg.EnqueueDAQPacket(daqData.Timestamp, daqData.Payload, mReverseBytes);
                                    break;
                            }
                        }
                    }
                }

                if(DAQQueueFlushStatus != null)
                    DAQQueueFlushStatus(this, new XCPDAQFlushEventArgs(DAQQueueFlushState.FlushComplete, 0));
            }
            else
            {
                if(DAQQueueFlushStatus != null)
                    DAQQueueFlushStatus(this, new XCPDAQFlushEventArgs(DAQQueueFlushState.FlushError, timeout));
            }
        }
       
        /// <summary>
        /// Called by the connection for each command response frame. During CONNECTING,
        /// DISCONNECTING and the two timed-out states the frame is taken as the CONNECT or
        /// DISCONNECT reply. In any other state the oldest outstanding command is dequeued and the
        /// frame is parsed according to that command. Each branch writes its status field before
        /// setting the matching event, so a woken waiter reads the new result.
        /// </summary>
        private void OnCommandResponse(CANMessageData data)
        {
            // Wakes the commands worker so the next deferred command goes out now that a response
            // has arrived.
            if (IsCommandPending)
                mPendingCommandAutoResetEvent.Set();

            XCP_ERROR_CODES errorCode;

            switch (State)
            {
                case XCPDriverState.CONNECTING:
                    XCPConnectionResponseData connectionResponse;
                    
                    switch (XCPOnCANHelper.ValidateConnectionResponse(data.Payload, out connectionResponse, out errorCode))
                    {
                        case XCPResult.SUCCESS:
                            // The state is set before the wait event so that ConnectWaitSuccess,
                            // which checks State after waking, sees CONNECTED.
                            State = XCPDriverState.CONNECTED;
                            mXcpSecurityStatus.Update(connectionResponse);
                            InvokeConnected(connectionResponse);
                            StartCommandsWorker();
                            mConnectDisconnectWaitStatus = WaitStatus.Success;
                            mConnectDisconnectWaitSuccess.Set();
                            break;
                        case XCPResult.ERROR:
                            mConnectDisconnectWaitStatus = WaitStatus.Fail;
                            mConnectDisconnectWaitSuccess.Set();
                            InvokeCommandError(XCP_COMMANDS.CONNECT, errorCode);
                            break;
                        default:
                            mConnectDisconnectWaitStatus = WaitStatus.Fail;
                            mConnectDisconnectWaitSuccess.Set();
                            InvokeFatalCommandError(XCP_COMMANDS.CONNECT, data);
                            break;
                    }
                    break;
                // A reply in this state is passed to the waiter as Timeout without being parsed.
                case XCPDriverState.CONNECTION_TIMEDOUT:
                    mConnectDisconnectWaitStatus = WaitStatus.Timeout;
                    mConnectDisconnectWaitSuccess.Set();
                    break;
                case XCPDriverState.DISCONNECTING:
                    switch (XCPOnCANHelper.ValidateDisconnectionResponse(data.Payload, out errorCode))
                    {
                        case XCPResult.SUCCESS:
                            // After the state change, StopDAQWorker's call to StopAllDAQLists sees
                            // a non-connected driver and sends nothing; the workers stop and
                            // reception of frames is switched off.
                            State = XCPDriverState.DISCONNECTED;
                            if (Disconnected != null)
                                Disconnected(this, new XCPEventArgs());
                            mConnectDisconnectWaitStatus = WaitStatus.Success;
                            mConnectDisconnectWaitSuccess.Set();
                            StopCommandsWorker();
                            StopDAQWorker();
                            mCANConnection.ReceiveRXMessages(false);
                            break;
                        case XCPResult.ERROR:
                            mConnectDisconnectWaitStatus = WaitStatus.Fail;
                            mConnectDisconnectWaitSuccess.Set();
                            break;
                        default:
                            mConnectDisconnectWaitStatus = WaitStatus.Fail;
                            mConnectDisconnectWaitSuccess.Set();
                            InvokeFatalCommandError(XCP_COMMANDS.DISCONNECT, data);
                            break;
                    }
                    break;
                case XCPDriverState.DISCONNECTION_TIMEDOUT:
                    mConnectDisconnectWaitStatus = WaitStatus.Timeout;
                    mConnectDisconnectWaitSuccess.Set();
                    break;
                default:
                    XCPCommand command;
                    // If the FIFO is empty the response is dropped. Otherwise the head is removed
                    // even for commands that have no handling below, so later responses stay
                    // paired with later commands.
                    if (TryDequeueCommand(out command))
                    {
                        switch (command.Command)
                        {
                            case XCP_COMMANDS.SYNCH:
                                switch (XCPOnCANHelper.ValidateSynchResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.ERROR:
                                        // In the XCP standard the normal reply to SYNCH is the
                                        // ERR_CMD_SYNCH error packet, so only other error codes
                                        // are reported.
                                        if (errorCode != XCP_ERROR_CODES.ERR_CMD_SYNCH)
                                        {
                                            InvokeCommandError(XCP_COMMANDS.SYNCH, errorCode);
                                        }
                                        break;
                                    case XCPResult.UNKNOWN:
                                        InvokeFatalCommandError(command.Command, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.GET_STATUS:
                                // The out argument writes the parsed status straight into
                                // mStatusResponseData; the wait event is set after the switch for
                                // success, error and unparsable frames alike.
                                switch (XCPOnCANHelper.ValidateStatusResponse(data.Payload, out mStatusResponseData, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mCommandWaitStatus = WaitStatus.Success;
                                        mXcpSecurityStatus.Update(mStatusResponseData);
                                        InvokeStatus(mStatusResponseData);
                                        break;
                                    case XCPResult.ERROR:
                                        mCommandWaitStatus = WaitStatus.Fail;
                                        InvokeCommandError(command.Command, errorCode);
                                        break;
                                    default:
                                        mCommandWaitStatus = WaitStatus.Fail;
                                        InvokeFatalCommandError(command.Command, data);
                                        break;
                                }
                                mCommandWaitSuccess.Set();
                                break;
                            case XCP_COMMANDS.GET_COMM_MODE_INFO:
                                XCPCommModeResponseData response;
                                // Has no waiter; the result reaches callers only through the
                                // CommunicationMode event.
                                switch (XCPOnCANHelper.ValidateCommModeInfoResponse(data.Payload, out response, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        InvokeCommunicationMode(response);
                                        break;
                                    case XCPResult.ERROR:
                                        InvokeCommandError(XCP_COMMANDS.GET_COMM_MODE_INFO, errorCode);
                                        break;
                                    default:
                                        InvokeFatalCommandError(XCP_COMMANDS.GET_COMM_MODE_INFO, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.SHORT_UPLOAD:
                                XCPUploadResponseData upload;
                                switch (XCPOnCANHelper.ValidateUploadResponse(data.Payload, mProtocolLayer.IsByteAddressed, out upload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        // The packet is stored for blocking callers and also
                                        // pushed to the originating message, when the command
                                        // carries one.
                                        mUploadWaitPacket = new XCPDataPacket(data.Timestamp, upload.DataElements);
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.EnqueueUploadPacket(mUploadWaitPacket);
                                        }
                                        mUploadWaitStatus = WaitStatus.Success;
                                        mUploadWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.InvokeUploadFailed(new XCPCommandErrorEventArgs(XCP_COMMANDS.SHORT_UPLOAD, errorCode));
                                        }
                                        mUploadWaitStatus = WaitStatus.Fail;
                                        mUploadWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.SHORT_UPLOAD, errorCode);
                                        break;
                                    default:
                                        mUploadWaitStatus = WaitStatus.Fail;
                                        mUploadWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.SHORT_UPLOAD, data);
                                        break;
                                }
                                break;

                            case XCP_COMMANDS.UPLOAD:
                                // A message reference receives the packet directly. Only a
                                // variable reference signals the shared upload waiter, so a
                                // message-based UPLOAD never wakes a blocking call.
                                switch (XCPOnCANHelper.ValidateUploadResponse(data.Payload, mProtocolLayer.IsByteAddressed, out upload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.EnqueueUploadPacket(new XCPDataPacket(data.Timestamp, upload.DataElements));
                                        }
                                        else if (command.HasXCPVariableReference)
                                        {
                                            mUploadWaitStatus = WaitStatus.Success;
                                            mUploadWaitPacket = new XCPDataPacket(data.Timestamp, upload.DataElements);
                                            mUploadWaitSuccess.Set();
                                        }
                                        break;
                                    case XCPResult.ERROR:
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.InvokeUploadFailed(new XCPCommandErrorEventArgs(XCP_COMMANDS.UPLOAD, errorCode));
                                        }
                                        else if (command.HasXCPVariableReference)
                                        {
                                            mUploadWaitStatus = WaitStatus.Fail;
                                            mUploadWaitSuccess.Set();
                                        }
                                        InvokeCommandError(XCP_COMMANDS.UPLOAD, errorCode);
                                        break;
                                    default:
                                        if (command.HasXCPVariableReference)
                                        {
                                            mUploadWaitStatus = WaitStatus.Fail;
                                            mUploadWaitSuccess.Set();
                                        }
                                        InvokeFatalCommandError(XCP_COMMANDS.UPLOAD, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.CLEAR_DAQ_LIST:
                                // Its result is reported only through mDAQListWaitStatus; the
                                // non-blocking sender gets no other notification.
                                switch (XCPOnCANHelper.ValidateClearDAQListResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.CLEAR_DAQ_LIST, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.CLEAR_DAQ_LIST, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.SET_DAQ_PTR:
                                switch (XCPOnCANHelper.ValidateSetDAQPointerResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.SET_DAQ_PTR, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.SET_DAQ_PTR, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.WRITE_DAQ:
                                switch (XCPOnCANHelper.ValidateWriteDAQResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.WRITE_DAQ, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.WRITE_DAQ, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.START_STOP_DAQ_LIST:
                                XCPStartStopDAQResponseData ssresponse;
                                switch (XCPOnCANHelper.ValidateStartStopDAQResponse(data.Payload, out ssresponse, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.START_STOP_DAQ_LIST, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.START_STOP_DAQ_LIST, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.START_STOP_SYNCH:
                                switch (XCPOnCANHelper.ValidateStartStopDAQListSynchResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.START_STOP_SYNCH, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.START_STOP_SYNCH, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.GET_DAQ_LIST_MODE:
                                XCPGetDAQListModeResponseData lmresponse;
                                // command.IntegerReference carries the list number stored by
                                // GetDAQListMode, so DAQListMode handlers know which list the mode
                                // belongs to.
                                switch (XCPOnCANHelper.ValidateGetDAQListModeResponse(data.Payload, out lmresponse, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        if (DAQListMode != null)
                                        {
                                            DAQListMode(this, new XCPGetDAQListModeEventArgs(command.IntegerReference, lmresponse));
                                        }
                                        break;
                                    case XCPResult.ERROR:
                                        InvokeCommandError(XCP_COMMANDS.GET_DAQ_LIST_MODE, errorCode);
                                        break;
                                    default:
                                        InvokeFatalCommandError(XCP_COMMANDS.GET_DAQ_LIST_MODE, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO:
                                XCPGetDAQProcessorInfoData pResponse;
                                switch (XCPOnCANHelper.ValidateGetDAQProcessorInfoResponse(data.Payload, out pResponse, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        if (DAQProcessorInfo != null)
                                        {
                                            DAQProcessorInfo(this, new XCPGetDAQProcessorInfoEventArgs(pResponse));
                                        }
                                        break;
                                    case XCPResult.ERROR:
                                        InvokeCommandError(XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO, errorCode);
                                        break;
                                    default:
                                        InvokeFatalCommandError(XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO:
                                XCPGetDAQResolutionInfoData rResponse;
                                switch (XCPOnCANHelper.ValidateGetDAQResolutionInfoResponse(data.Payload, out rResponse, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        if (DAQResolutionInfo != null)
                                        {
                                            DAQResolutionInfo(this, new XCPGetDAQResolutionInfoEventArgs(rResponse));
                                        }
                                        break;
                                    case XCPResult.ERROR:
                                        InvokeCommandError(XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO, errorCode);
                                        break;
                                    default:
                                        InvokeFatalCommandError(XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.SET_DAQ_LIST_MODE:
                                switch (XCPOnCANHelper.ValidateSetDAQListModeResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDAQListWaitStatus = WaitStatus.Success;
                                        mDAQListWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.SET_DAQ_LIST_MODE, errorCode);
                                        break;
                                    default:
                                        mDAQListWaitStatus = WaitStatus.Fail;
                                        mDAQListWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.SET_DAQ_LIST_MODE, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.SET_MTA:
                                switch (XCPOnCANHelper.ValidateSetMTAResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        // Each successful SET_MTA lets one more DOWNLOAD through
                                        // the Download gate.
                                        mDownloadMTASet++;
                                        mSetMTAWaitStatus = WaitStatus.Success;
                                        break;
                                    case XCPResult.ERROR:
                                        mSetMTAWaitStatus = WaitStatus.Fail;
                                        InvokeCommandError(XCP_COMMANDS.SET_MTA, errorCode);
                                        break;
                                    default:
                                        mSetMTAWaitStatus = WaitStatus.Fail;
                                        InvokeFatalCommandError(XCP_COMMANDS.SET_MTA, data);
                                        break;
                                }
                                mSetMTAWaitSuccess.Set();
                                break;
                            case XCP_COMMANDS.DOWNLOAD:
                                // Decremented before validation, so an error or unparsable reply
                                // also uses up one SET_MTA. Two successful SET_MTAs followed by
                                // one download response leave the counter at 1.
                                mDownloadMTASet--;
                                switch (XCPOnCANHelper.ValidateDownloadResponse(data.Payload, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mDownloadWaitStatus = WaitStatus.Success;
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.InvokeDownloadSuccess();
                                        }
                                        break;
                                    case XCPResult.ERROR:
                                        mDownloadWaitStatus = WaitStatus.Fail;
                                        InvokeCommandError(XCP_COMMANDS.DOWNLOAD, errorCode);
                                        if (command.HasMessageReference)
                                        {
                                            command.XCPMessageReference.InvokeDownloadFailed(new XCPCommandErrorEventArgs(XCP_COMMANDS.DOWNLOAD, errorCode));
                                        }
                                        break;
                                    default:
                                        mDownloadWaitStatus = WaitStatus.Fail;
                                        InvokeFatalCommandError(XCP_COMMANDS.DOWNLOAD, data);
                                        break;
                                }
                                mDownloadWaitSuccess.Set();
                                break;
                            case XCP_COMMANDS.GET_SEED:
                                // The frame's DLC goes to the validator along with the payload, as
                                // the seed fragment length depends on how many bytes the frame
                                // carries.
                                switch (XCPOnCANHelper.ValidateGetSeedResponse(data.Payload, data.DLC, out mGetSeedResponseData, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mSecurityWaitStatus = WaitStatus.Success;
                                        mSecurityWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mSecurityWaitStatus = WaitStatus.Fail;
                                        mSecurityWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.GET_SEED, errorCode);
                                        break;
                                    default:
                                        mSecurityWaitStatus = WaitStatus.Fail;
                                        mSecurityWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.GET_SEED, data);
                                        break;
                                }
                                break;
                            case XCP_COMMANDS.UNLOCK:
                                switch (XCPOnCANHelper.ValidateUnlockResponse(data.Payload, data.DLC, out mKeyResponseData, out errorCode))
                                {
                                    case XCPResult.SUCCESS:
                                        mSecurityWaitStatus = WaitStatus.Success;
                                        mSecurityWaitSuccess.Set();
                                        break;
                                    case XCPResult.ERROR:
                                        mSecurityWaitStatus = WaitStatus.Fail;
                                        mSecurityWaitSuccess.Set();
                                        InvokeCommandError(XCP_COMMANDS.UNLOCK, errorCode);
                                        break;
                                    default:
                                        mSecurityWaitStatus = WaitStatus.Fail;
                                        mSecurityWaitSuccess.Set();
                                        InvokeFatalCommandError(XCP_COMMANDS.UNLOCK, data);
                                        break;
                                }
                                break;
                            // These commands are dequeued without further action, which keeps the
                            // FIFO aligned.
                            case XCP_COMMANDS.READ_DAQ:
                                break;
                            case XCP_COMMANDS.GET_DAQ_CLOCK:
                                break;
                            case XCP_COMMANDS.USER_CMD:
                                break;
                            case XCP_COMMANDS.TRANSPORT_LAYER_CMD:
                                break;
                            case XCP_COMMANDS.BUILD_CHECKSUM:
                                break;
                            case XCP_COMMANDS.SET_REQUEST:
                                break;
                            case XCP_COMMANDS.GET_ID:
                                break;
                        }
                    }
                    break;
            }            
        }

        private void OnServiceEvent(CANMessageData data)
        {
        }

        private void OnEvent(CANMessageData data)
        {
        }

        /// <summary>
        /// Suppresses further ticks while one pass runs, because each upload can block for up to a
        /// second. Each enabled message is uploaded, with a second attempt on failure. After two
        /// failures the message is disabled, its IsEnabled change is announced, and the rest of the
        /// pass is skipped.
        /// </summary>
        private void OnDemandLogTimerTick(MultimediaTimer timer)
        {
            timer.SuppressTickEvents = true;

            foreach (var logMessage in mOnDemandDynamicDAQList.DAQMessages)
            {
                if (logMessage.IsEnabled && !OnDemandShortUpload(logMessage, 1000))
                {
                    if (!OnDemandShortUpload(logMessage, 1000))
                    {
                        Trace.TraceError("Failed to upload {0} at address 0x{1:X8}!", logMessage.Name, logMessage.Address);
                        logMessage.IsEnabled = false;
                        logMessage.UpdateProperty("IsEnabled");
                        break;
                    }
                }
                Trace.TraceInformation("Successful upload of {0} at address 0x{1:X8}.", logMessage.Name, logMessage.Address);
            }
            // Ticks resume only after the whole pass finishes, so passes never overlap.
            timer.SuppressTickEvents = false;
        }

        /// <summary>
        /// The timer period is the rate times the list prescaler, so 100 ms with a prescaler of 2
        /// polls every 200 ms. With no on-demand messages nothing starts and the status is left as
        /// it was.
        /// </summary>
        public void StartOnDemandLogger()
        {
            if (mOnDemandDynamicDAQList.HasDAQMessages)
            {
                mOnDemandLogTimer.ChangeInterval(mOnDemandLogRate * mOnDemandDynamicDAQList.Prescalar);
                mOnDemandLogTimer.Start();
                mOnDemandDynamicDAQList.Status = DAQListStatus.Active;
            }
        }

        public void StopOnDemandLogger()
        {
            mOnDemandLogTimer.Stop();
            mOnDemandDynamicDAQList.Status = DAQListStatus.Inactive;
        }

        /// <summary>
        /// Chooses the first non-null device that supports XCP on CAN and reads its CAN IDs and
        /// protocol layer, including the XCP-on-CAN override. It works out byte swapping, builds a
        /// DynamicDAQList per device DAQ list, appends the on-demand list and creates a fresh CAN
        /// connection. Throws ArgumentException when the database has no devices or none support
        /// XCP on CAN. SelectCANInstance calls it again after clearing mDynamicDAQLists.
        /// </summary>
        private void Initialize()
        {
            if (!mASAPDatabase.HasASAPDevices)
            {
                throw new ArgumentException("Database has no ASAP devices!");
            }

            // Takes the first match in the dictionary's enumeration order and ignores the rest.
            foreach (var device in mASAPDatabase.ASAPDevices.Values)
            {
                if (device != null && device.SupportsXCPOnCAN)
                {
                    mActiveDevice = device;
                    break;
                }
            }

            if (mActiveDevice == null)
            {
                throw new ArgumentException("No devices in the ASAP database support XCP on CAN!");
            }
            
            // Missing master and slave IDs become 0.
            mMasterToSlaveID = (int) mActiveDevice.XCPOnCAN.MasterID.GetValueOrDefault(0);
            mSlaveToMasterID = (int) mActiveDevice.XCPOnCAN.SlaveID.GetValueOrDefault(0);
            mBroadcastID = (int) mActiveDevice.XCPOnCAN.CANIDBroadcast.GetValueOrDefault(0x3FFFFFFF);
            mTransportLayerInstance = mActiveDevice.XCPOnCAN.TransportLayerInstance;

            //Check if there is an override for the protocol layer
            mProtocolLayer = mActiveDevice.XCPCommon.ProtocolLayer;

            PROTOCOL_LAYER_BYTE_ORDER byteOrder = mProtocolLayer.ByteOrder;
            // When the CAN transport overrides the protocol layer, both the layer and the byte
            // order come from the override.
            if (mActiveDevice.XCPOnCAN.OverridesProtocolLayer)
            {
                mProtocolLayer = mActiveDevice.XCPOnCAN.ProtocolLayer;
                byteOrder = mActiveDevice.XCPOnCAN.ProtocolLayer.ByteOrder;
            }

            // Byte order needs swapping when it differs from the host: MSB_FIRST on a
            // little-endian host, or MSB_LAST on a big-endian host. On a little-endian PC, an
            // MSB_FIRST device gives true and an MSB_LAST device gives false.
            mReverseBytes = (BitConverter.IsLittleEndian && byteOrder == PROTOCOL_LAYER_BYTE_ORDER.BYTE_ORDER_MSB_FIRST)
                || (byteOrder == PROTOCOL_LAYER_BYTE_ORDER.BYTE_ORDER_MSB_LAST && !BitConverter.IsLittleEndian);

            // With a DAQ override, the override's lists use the override's events, or the common
            // events if the override defines none. If neither has events, a modal warning is shown
            // and no device DAQ lists are built, although the on-demand list is still added below.
            if (mActiveDevice.XCPOnCAN.OverridesDAQ)
            {
                if (ActiveASAPDevice.XCPOnCAN.Daq.DAQListsAvailable)
                {
                    if (ActiveASAPDevice.XCPOnCAN.Daq.Events != null && ActiveASAPDevice.XCPOnCAN.Daq.Events.Count > 0)
                    {
                        foreach (var daq in ActiveASAPDevice.XCPOnCAN.Daq.DAQLists)
                        {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daq, ActiveASAPDevice.XCPOnCAN.Daq.Events));
                        }
                    }
                    //if no specific events defined on CAN arbitration register for XCP driver, attempt to reuse the generic ones for this devices (base measurementgroup)
                    else if (ActiveASAPDevice.XCPCommon.DAQ.Events != null && ActiveASAPDevice.XCPCommon.DAQ.Events.Count > 0)
                    {
                        foreach (var daq in ActiveASAPDevice.XCPOnCAN.Daq.DAQLists)
                        {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daq, ActiveASAPDevice.XCPCommon.DAQ.Events));
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("The .a2l file parsed contained zero event channels with {0} DAQ lists defined.  DAQ list logging will not be available.", ActiveASAPDevice.XCPOnCAN.Daq.DAQListCount), 
                            "DAQ LIST LOG WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                // Without an override, the common DAQ lists and events are used, with the same
                // warning when no events exist.
                if (ActiveASAPDevice.XCPCommon.DAQ.DAQListsAvailable)
                {
                    if (ActiveASAPDevice.XCPCommon.DAQ.Events != null && ActiveASAPDevice.XCPCommon.DAQ.Events.Count > 0)
                    {
                        foreach (var daq in ActiveASAPDevice.XCPCommon.DAQ.DAQLists)
                        {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daq, ActiveASAPDevice.XCPCommon.DAQ.Events));
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("The .a2l file parsed contained zero event channels with {0} DAQ lists defined.  DAQ list logging will not be available.", ActiveASAPDevice.XCPCommon.DAQ.DAQListCount),
                            "DAQ LIST LOG WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            
            mOnDemandLogEventChannels = new List<EventChannel>();
            // The on-demand list gets its own event channel, numbered with the lowest number the
            // common events leave free, so it does not collide with a device channel.
            mOnDemandLogEventChannels.Add(new EventChannel("OnDemand", "OnDemand",
                                                           GetNextEventChannelNumber(), EVENT_CHANNEL_DIRECTION.DAQ,
                                                           0x00,
                                                           (byte) DEFAULT_ONDEMAND_LOGRATE_MS,
                                                           0x06, 0xF0));

            // The on-demand list takes the lowest unused DAQ list number of the active DAQ
            // definition, which AddToOnDemandDAQList later uses to find it.
            mOnDemandDynamicDAQList = new DynamicDAQList(this,
                                                         new DAQList(GetNextDAQListNumber(), DAQ_LIST_TYPE.DAQ, 0xFF, 0xFF, 0x00),
                                                         mOnDemandLogEventChannels);

            mDynamicDAQLists.Add(mOnDemandDynamicDAQList);

            // The connection is built with the slave and broadcast IDs current at this point, and
            // shares mMessageAvailableEvent by reference.
            mCANConnection = new XCPConcurrentCANConnection(mSlaveToMasterID, mBroadcastID, OnCommandResponse, OnServiceEvent, OnEvent, ref mMessageAvailableEvent, true);
        }

        /// <summary>
        /// Returns the smallest channel number not used by the common DAQ events, scanning upward
        /// from 0. Used numbers {0, 1, 3} give 2, and no events give 0. Event channels defined only
        /// in the XCP-on-CAN override are not scanned.
        /// </summary>
        private ushort GetNextEventChannelNumber()
        {
            ushort ret = 0;
            List<ushort> usedNumbers = new List<ushort>();
            if (ActiveASAPDevice.XCPCommon.DAQ.Events != null)
            {
                foreach (var eventChannel in ActiveASAPDevice.XCPCommon.DAQ.Events)
                {
                    usedNumbers.Add(eventChannel.ChannelNumber);
                }
            }
            if (usedNumbers.Count > 0)
            {
                while (usedNumbers.Contains(ret))
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the smallest list number not used by the DAQ lists of the active definition,
        /// which is the override when one exists. Lists 0, 1 and 2 in use give 3.
        /// </summary>
        private ushort GetNextDAQListNumber()
        {
            ushort ret = 0;
            List<ushort> usedNumbers = new List<ushort>();
            DAQ activeDaq = ActiveASAPDevice.XCPCommon.DAQ;
            if (ActiveASAPDevice.XCPOnCAN.OverridesDAQ)
            {
                activeDaq = ActiveASAPDevice.XCPOnCAN.Daq;
            }
            foreach (var daq in activeDaq.DAQLists)
            {
                usedNumbers.Add(daq.ListNumber);
            }
            if (usedNumbers.Count > 0)
            {
                while (usedNumbers.Contains(ret))
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sleeps at least 1 ms, even for zero or negative input.
        /// </summary>
        private void Pause(int milliseconds)
        {
            Thread.Sleep(Math.Max(1, milliseconds));
        }

        /// <summary>
        /// The queue is resumed before the worker starts so that packets flow as soon as it runs; a
        /// worker already running is left alone.
        /// </summary>
        public void StartDAQWorker()
        {
            if (!mDAQWorker.IsBusy)
            {
                mCANConnection.ResumeDAQQueue();
                mDAQWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Asks the slave to stop all DAQ lists while the driver may still be connected, pauses the
        /// queue, and cancels the worker. It then sets the event to release the worker's untimed
        /// wait, so the worker can run its flush.
        /// </summary>
        public void StopDAQWorker()
        {
            if (mDAQWorker.IsBusy && !mDAQWorker.CancellationPending)
            {
                StopAllDAQLists();
                mCANConnection.PauseDAQQueue();
                mDAQWorker.CancelAsync();
                mMessageAvailableEvent.Set();                
            }
        }

        /// <summary>
        /// These Invoke helpers raise their events synchronously on the caller's thread, which for
        /// responses is the connection's callback thread.
        /// </summary>
        private void InvokeFatalCommandError(XCP_COMMANDS command, CANMessageData data)
        {
            if (FatalCommandError != null)
                FatalCommandError(this, new XCPFatalCommandErrorEventArgs(command, data));
        }

        private void InvokeCommandError(XCP_COMMANDS command, XCP_ERROR_CODES error)
        {
            if (CommandError != null)
                CommandError(this, new XCPCommandErrorEventArgs(command, error));
        }

        private void InvokeConnected(XCPConnectionResponseData response)
        {
            if (Connected != null)
                Connected(this, new XCPConnectionEventArgs(response));
        }

        private void InvokeStatus(XCPStatusResponseData response)
        {
            if (Status != null)
                Status(this, new XCPStatusEventArgs(response));
        }

        private void InvokeCommunicationMode(XCPCommModeResponseData response)
        {
            if (CommunicationMode != null)
                CommunicationMode(this, new XCPCommunicationModeEventArgs(response));
        }

        /// <summary>
        /// Removes and returns the head of the FIFO under its lock; when the FIFO is empty it
        /// returns false with a default command.
        /// </summary>
        private bool TryDequeueCommand(out XCPCommand command)
        {
            lock (mCommandQueue)
            {
                if (IsResponsePending)
                {
                    command = mCommandQueue.First();
                    mCommandQueue.RemoveAt(0);
                    return true;
                }
            }

            command = new XCPCommand();
            return false;
        }
        
        /// <summary>
        /// Dequeues under the queue's lock and reports whether an action was obtained.
        /// </summary>
        private bool TryDequeuePendingCommand(out Action action)
        {
            action = null;
            lock (mPendingCommandActions)
            {
                if (IsCommandPending)
                {
                    action = mPendingCommandActions.Dequeue();
                }
            }
            return action != null;
        }

        /// <summary>
        /// Drops every outstanding command, so a reply arriving afterwards finds an empty FIFO and
        /// is ignored.
        /// </summary>
        private void FlushCommandQueue()
        {
            mCommandQueue.Clear();
        }

        /// <summary>
        /// Appends at the tail; responses are paired in this order.
        /// </summary>
        private void EnqueueCommand(XCPCommand command)
        {
            mCommandQueue.Add(command);
        }

        private void EnqueueCommand(XCP_COMMANDS command)
        {
            mCommandQueue.Add(new XCPCommand(command));
        }

        private void EnqueueCommand(XCP_COMMANDS command, XCPMessage message)
        {
            mCommandQueue.Add(new XCPCommand(command, message));
        }

        private void EnqueueCommand(XCP_COMMANDS command, IXCPVariable variable)
        {
            mCommandQueue.Add(new XCPCommand(command, variable));
        }

        /// <summary>
        /// Puts a command back at the head so that the next response is paired with it.
        /// </summary>
        private void RequeueCommand(XCPCommand command)
        {
            mCommandQueue.Insert(0, command);
        }

        private void EnqueuePendingCommand(Action action)
        {
            mPendingCommandActions.Enqueue(action);
        }

        /// <summary>
        /// Undoes the enqueue just made when the frame could not be sent, so the FIFO holds only
        /// commands actually on the bus; an empty FIFO is left as is.
        /// </summary>
        private void RemoveLastCommand()
        {
            if (IsResponsePending)
            {
                mCommandQueue.RemoveAt(mCommandQueue.Count-1);
            }
        }

        /// <summary>
        /// Scans only sent, unanswered commands; deferred actions are not inspected.
        /// </summary>
        private bool CheckCommandPending(XCP_COMMANDS command)
        {
            lock (mCommandQueue)
            {
                if (mCommandQueue.Count > 0)
                {
                    for (int i = 0; i < mCommandQueue.Count; i++)
                    {
                        if (mCommandQueue[i].Command == command)
                            return true;
                    }
                }
            }
            return false;
        }

        public void RegisterTimestampMarker(Key key)
        {
            mTimestampMarker.SetMarker(key);
        }

        /// <summary>
        /// Setting Key.None removes the registered marker key.
        /// </summary>
        public void UnregisterTimestampMarker()
        {
            mTimestampMarker.SetMarker(Key.None);
        }

        public void ClearTimestampMarker()
        {
            mTimestampMarker.Clear();
        }

        public void AddTimestampMarker(long time)
        {
            mTimestampMarker.Add(time);
        }

        /// <summary>
        /// Stamps a marker with the connection's current timestamp and returns false, adding
        /// nothing, when the connection cannot supply one.
        /// </summary>
        public bool AddTimestampMarker()
        {
            long time;
            if (mCANConnection.GetCurrentTimestamp(out time))
            {
                mTimestampMarker.Add(time);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Copies the marker timestamps into a new array; with no markers it returns an empty
        /// array.
        /// </summary>
        public double[] GetTimestampMarkerData()
        {
            double[] markerData = new double[TimestampMarkerCount];
            for (int i = 0; i < TimestampMarkerCount; i++)
            {
                markerData[i] = mTimestampMarker[i];
            }
            return markerData;
        }
        
        /// <summary>
        /// Changes the active XCP-on-CAN instance only while disconnected and for an index within
        /// the device's instance count. It then rebuilds the DAQ lists and the CAN connection
        /// through Initialize and announces AvailableDAQLists.
        /// </summary>
        public bool SelectCANInstance(int index)
        {
            if (!IsConnected && 
                mActiveDevice != null && 
                mActiveDevice.SupportsXCPOnCAN && 
                index >= 0 && 
                index < mActiveDevice.XCPOnCANInstanceCount)
            {
                mActiveDevice.XcpOnCANSelect(index);
                mDynamicDAQLists.Clear();
                Initialize();
                UpdateProperty("AvailableDAQLists");
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Updates only the stored IDs and raises change notifications; the connection keeps the
        /// slave ID it was built with.
        /// </summary>
        public void ChangeIdentifiers(int commandId, int responseId)
        {
            mMasterToSlaveID = commandId;
            mSlaveToMasterID = responseId;
            UpdateProperty("MasterToSlaveID");
            UpdateProperty("SlaveToMasterID");            
        }

        /// <summary>
        /// The name lookup replaces the passed channel with the connection's own instance. That
        /// channel is configured for the device's identifier width and the given mask, opened, put
        /// on bus and filtered. It is kept only if the link reports connected; otherwise it is
        /// closed again. A null channel or an unknown name returns false.
        /// </summary>
        public bool OpenConnection(CANChannel channel, int baudrate, int mask = 0, int code = 0, bool initAccess = false)
        {
            if (channel != null && CANConnection.GetCANChannel(channel.Name, out channel))
            {
                CANConnection.CloseCurrentConnection();
                channel.IsExtended = ActiveASAPDevice.XCPOnCAN.IsExtendedIdentifiers;
                channel.Mask = mask; 
                channel.MaskCode = code;
                CANConnection.OpenConnection(channel, baudrate, initAccess);
                CANConnection.GoOnBus(channel);
                CANConnection.SetChannelMask(channel, mask, code, channel.IsExtended);
                if (CANConnection.IsConnected)
                {
                    mCANChannel = channel;
                    return true;
                }
                CANConnection.CloseConnection(channel);
            }

            return false;
        }

        /// <summary>
        /// A request for Interleaved returns without change, so the model stays as it was.
        /// </summary>
        public void SetCommunicationModel(XCPCommunicationModel model)
        {
            if(model == XCPCommunicationModel.Interleaved)
                return;
            mCommunicationModel = model;
        }

        /// <summary>
        /// Needs an open CAN link. It returns true at once when already connected. Otherwise it
        /// turns on frame reception, enters CONNECTING and sends CONNECT up to three times, each
        /// attempt waiting a third of the timeout, which is 1000 ms each for the default 3000.
        /// Success needs the event, the CONNECTED state and a Success status together. A send
        /// failure or three unanswered attempts end in DISCONNECTED with workers stopped and
        /// reception off.
        /// </summary>
        public bool ConnectWaitSuccess(XCP_CONNECTION_MODE mode = XCP_CONNECTION_MODE.NORMAL, int timeout = 3000,
                                       EventHandler<XCPConnectionEventArgs> handler = null)
        {
            if (!CANConnection.IsConnected)
                return false;

            if (State == XCPDriverState.CONNECTED)
            {
                return true;
            }

            // The handler is attached only when not already subscribed, so repeated connects do
            // not raise it twice.
            if (handler != null && (Connected == null || !Connected.GetInvocationList().Contains(handler)))
            {
                Connected += handler;
            }

            // Reception is enabled and given 50 ms to settle before CONNECT is sent, so the reply
            // is not missed.
            mCANConnection.ReceiveRXMessages(true);

            Pause(50);

            State = XCPDriverState.CONNECTING;

            for (int i = 0; i < 3; i++)
            {
                // Reset per attempt so that a signal left by an earlier attempt cannot count as
                // this attempt's reply.
                mConnectDisconnectWaitSuccess.Reset();
                if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetConnectMessage(mode)))
                {
                    mCANConnection.ReceiveRXMessages(false);
                    State = XCPDriverState.DISCONNECTED;
                    return false;
                }

                if (mConnectDisconnectWaitSuccess.WaitOne(timeout/3) && State == XCPDriverState.CONNECTED &&
                    mConnectDisconnectWaitStatus == WaitStatus.Success)
                {
                    ResetConnectionTimeStamp();
                    return true;
                }
            }
            mCANConnection.ReceiveRXMessages(false);
            StopDAQWorker();
            StopCommandsWorker();
            State = XCPDriverState.DISCONNECTED;
            return false;
        }

        /// <summary>
        /// When already disconnected, this only stops reception and the workers. Otherwise it
        /// enters DISCONNECTING, sends DISCONNECT and waits up to the timeout. Whether or not the
        /// slave replies, it then forces DISCONNECTED and tears down in the same way.
        /// </summary>
        public void Disconnect(int timeout = 500, EventHandler<XCPEventArgs> handler = null)
        {
            if (State == XCPDriverState.DISCONNECTED)
            {
                mCANConnection.ReceiveRXMessages(false);
                StopDAQWorker();
                StopCommandsWorker();
            }
            else
            {
                if (handler != null && (Disconnected == null || !Disconnected.GetInvocationList().Contains(handler)))
                {
                    Disconnected += handler;
                }

                State = XCPDriverState.DISCONNECTING;
                mConnectDisconnectWaitSuccess.Reset();
                if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDisconnectMessage()))
                {
                    // A failed send sets the event itself so the wait below returns at once
                    // instead of running out the timeout.
                    mConnectDisconnectWaitSuccess.Set();
                }

                mConnectDisconnectWaitSuccess.WaitOne(timeout);
                State = XCPDriverState.DISCONNECTED;
                mCANConnection.ReceiveRXMessages(false);
                StopDAQWorker();
                StopCommandsWorker();
            }
        }
        
        public bool Synchronize()
        {
            if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
            {
                // The closure records the command before sending and takes it back if the send
                // fails, so the FIFO and the bus stay in step.
                Action action = () =>
                                    {
                                        EnqueueCommand(XCP_COMMANDS.SYNCH);
                                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSynchMessage()))
                                        {
                                            RemoveLastCommand();
                                        }
                                    };
                if (!IsResponsePending)
                {
                    action.Invoke();
                }
                else
                {
                    EnqueuePendingCommand(action);
                }

                // True means the request was sent or deferred, not that the slave answered.
                return true;
            }
            return false;
        }

        public bool GetCommunicationModeInfo()
        {
            // Refuses a second request while a GET_COMM_MODE_INFO is still outstanding.
            if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected
                && !CheckCommandPending(XCP_COMMANDS.GET_COMM_MODE_INFO))
            {
                Action action = () =>
                                    {
                                        EnqueueCommand(XCP_COMMANDS.GET_COMM_MODE_INFO);
                                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetCommModeInfoMessage()))
                                        {
                                            RemoveLastCommand();
                                        }
                                    };
                if (!IsResponsePending)
                {
                    action.Invoke();
                }
                else
                {
                    EnqueuePendingCommand(action);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subscribes the handler once, then issues the request; the reply arrives only through the
        /// CommunicationMode event.
        /// </summary>
        public bool GetCommunicationModeInfo(EventHandler<XCPCommunicationModeEventArgs> handler)
        {
            if (CommunicationMode == null ||
                !CommunicationMode.GetInvocationList().Contains(handler))
            {
                CommunicationMode += handler;
            }
            return GetCommunicationModeInfo();
        }

        /// <summary>
        /// Each pass of the loop either waits about 1 ms for the FIFO to empty, or sends GET_STATUS
        /// and waits for the time left. With timeout 1000 and a FIFO busy for 300 passes, the send
        /// happens at i = 300 and waits up to 700 ms. A failed or timed-out reply does not end the
        /// loop, so the request can be sent again while passes remain.
        /// </summary>
        public bool GetStatusWaitSuccess(out XCPStatusResponseData status, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                
                    mCommandWaitStatus = WaitStatus.Timeout;
                    mCommandWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.GET_STATUS);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetStatusMessage()))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mCommandWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mCommandWaitStatus == WaitStatus.Success)
                            {
                                status = mStatusResponseData;
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }

                    status = new XCPStatusResponseData();
                    return false;
                }

                status = new XCPStatusResponseData();
                return false;
            }
        }

        /// <summary>
        /// Non-blocking: the uploaded value reaches the message through EnqueueUploadPacket when
        /// the reply arrives, and failures through InvokeUploadFailed.
        /// </summary>
        public bool ShortUpload(XCPMessage source, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.AddressExtension, source.Address, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                                              {
                                                  EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                                                  if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.AddressExtension, source.Address, mProtocolLayer.IsLittleEndian)))
                                                  {
                                                      RemoveLastCommand();
                                                  }
                                              });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Polls until nothing is outstanding, then sends once and waits for the time left; the
        /// loop ends after that single wait whatever its outcome. The packet is also pushed to the
        /// message.
        /// </summary>
        public bool ShortUploadWaitSuccess(XCPMessage source, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null)
                {
                    mUploadWaitStatus = WaitStatus.Timeout;
                    mUploadWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.AddressExtension, source.Address, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mUploadWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mUploadWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                            break;
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The command carries no message reference, so the packet is only interpreted here.
        /// InterpretBytes then decodes the first bytes of mUploadWaitPacket with the driver's swap
        /// setting.
        /// </summary>
        public bool ShortUploadWaitSuccess(XCPMessage source, out double result, int timeout = 1000)
        {
            result = 0.0;
            
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null)
                {
                    mUploadWaitStatus = WaitStatus.Timeout;
                    mUploadWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.AddressExtension, source.Address, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mUploadWaitSuccess.WaitOne(Math.Max(timeout - i, 1)) && mUploadWaitStatus == WaitStatus.Success)
                            {
                                return source.InterpretBytes(mUploadWaitPacket.Data, 0, out result, mReverseBytes);
                            }
                            break;
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Accepts only variables of 1 to 7 data elements. Missing ECU address and extension become
        /// 0, and the packet is decoded with InterpretXCPVariable using the protocol layer's
        /// endianness. Any failure leaves result 0.0.
        /// </summary>
        public bool ShortUploadWaitSuccess(IXCPVariable source, out double result, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null && source.NumberOfDataElements > 0 && source.NumberOfDataElements < (byte) 8)
                {
                    mUploadWaitStatus = WaitStatus.Timeout;
                    mUploadWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID,
                                                               XCPOnCANHelper.GetShortUploadMessage(
                                                                   source.NumberOfDataElements,
                                                                   source.ECUAddressExtension.GetValueOrDefault(0x00),
                                                                   source.ECUAddress.GetValueOrDefault(0), mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mUploadWaitSuccess.WaitOne(Math.Max(timeout - i, 1)) &&
                                mUploadWaitStatus == WaitStatus.Success &&
                                XCPOnCANHelper.InterpretXCPVariable(source, mUploadWaitPacket.Data, 0,
                                                                    mProtocolLayer.IsLittleEndian, out result, false))
                            {
                                return true;
                            }
                            break;
                        }
                        Thread.Sleep(1);
                    }
                }

                result = 0.0;
                return false;
            }
        }

        /// <summary>
        /// Reads element index of an array variable. The address is the base plus index times the
        /// element count, so a base of 0x1000 with 4 elements and index 3 reads 0x100C.
        /// </summary>
        public bool ShortUploadWaitSuccess(IXCPVariable source, int index, out double result, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null && source.NumberOfDataElements > 0 && source.NumberOfDataElements < (byte)8)
                {
                    mUploadWaitStatus = WaitStatus.Timeout;
                    mUploadWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.ECUAddressExtension.GetValueOrDefault(0x00), source.ECUAddress.GetValueOrDefault(0) + index*source.NumberOfDataElements, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mUploadWaitSuccess.WaitOne(Math.Max(timeout - i, 1)) && mUploadWaitStatus == WaitStatus.Success && XCPOnCANHelper.InterpretXCPVariable(source, mUploadWaitPacket.Data, 0, mProtocolLayer.IsLittleEndian, out result, false))
                            {
                                return true;
                            }
                            break;
                        }
                        Thread.Sleep(1);
                    }
                }

                result = 0.0;
                return false;
            }
        }

        /// <summary>
        /// Differs from ShortUploadWaitSuccess(XCPMessage) only in checking neither driver nor link
        /// state. It is used by the on-demand timer, whose pass holds mSyncRoot once for each
        /// message.
        /// </summary>
        private bool OnDemandShortUpload(XCPMessage source, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                mUploadWaitStatus = WaitStatus.Timeout;
                mUploadWaitSuccess.Reset();

                for (int i = 0; i < timeout; i++)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.SHORT_UPLOAD, source);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetShortUploadMessage(source.NumberOfDataElements, source.AddressExtension,
                                                                                                            source.Address, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                            break;
                        }

                        if (mUploadWaitSuccess.WaitOne(Math.Max(timeout - i, 1)) && mUploadWaitStatus == WaitStatus.Success)
                        {
                            return true;
                        }
                        break;
                    }
                    Thread.Sleep(1);
                }
                return false;
            }
        }

        /// <summary>
        /// Non-blocking. Its success shows up only as a rise in mDownloadMTASet once the reply is
        /// processed.
        /// </summary>
        public bool SetMemoryTransferAddress(int addressExtension, int address)
        {
            if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
            {
                if (!IsResponsePending)
                {
                    EnqueueCommand(XCP_COMMANDS.SET_MTA);
                    if (
                        !mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID,
                                                       XCPOnCANHelper.GetSetMTAMessage(address,
                                                                                       addressExtension,
                                                                                       mProtocolLayer.IsLittleEndian)))
                    {
                        RemoveLastCommand();
                    }
                }
                else
                {
                    Action action = () =>
                    {
                        EnqueueCommand(XCP_COMMANDS.SET_MTA);
                        if (
                            !mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID,
                                                           XCPOnCANHelper.GetSetMTAMessage(address,
                                                                                           addressExtension,
                                                                                           mProtocolLayer.
                                                                                               IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    };
                    EnqueuePendingCommand(action);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls until the FIFO is empty, sends SET_MTA and waits for the time left. A failed reply
        /// does not stop the loop, so the command may be sent again.
        /// </summary>
        public bool SetMemoryTransferAddressWaitSuccess(int addressExtension, int address, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    mSetMTAWaitStatus = WaitStatus.Timeout;
                    mSetMTAWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SET_MTA);
                            if (
                                !mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID,
                                                               XCPOnCANHelper.GetSetMTAMessage(address,
                                                                                               addressExtension,
                                                                                               mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mSetMTAWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mSetMTAWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                    return false;
                }
                return false;
            }
        }

        public bool SetMemoryTransferAddress(XCPMessage source)
        {
            return SetMemoryTransferAddress(source.AddressExtension, source.Address);
        }

        public bool SetMemoryTransferAddressWaitSuccess(XCPMessage source, int timeout = 1000)
        {
            return SetMemoryTransferAddressWaitSuccess(source.AddressExtension, source.Address, timeout);
        }

        /// <summary>
        /// The blocking SET_MTA has already raised mDownloadMTASet on success, so the non-blocking
        /// Download that follows passes its gate.
        /// </summary>
        public bool SetMemoryTransferAddressWaitSuccessDownloadAsync(XCPMessage source, byte[] data, int timeout = 1000)
        {
            return (SetMemoryTransferAddressWaitSuccess(source.AddressExtension, source.Address, timeout) && Download(source, data));
        }

        /// <summary>
        /// Requires at least one unconsumed SET_MTA. The element count comes from the message,
        /// which receives InvokeDownloadSuccess or InvokeDownloadFailed when the reply arrives.
        /// </summary>
        public bool Download(XCPMessage source, byte[] data)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && source != null && data != null && mDownloadMTASet > 0)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.DOWNLOAD, source);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(source.NumberOfDataElements, data)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        Action action = () =>
                        {
                            EnqueueCommand(XCP_COMMANDS.DOWNLOAD, source);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(source.NumberOfDataElements, data)))
                            {
                                RemoveLastCommand();
                            }
                        };
                        EnqueuePendingCommand(action);
                    }
                    return true;                    
                }
                return false;
            }            
        }

        /// <summary>
        /// Accepts 1 to MaxCTO−1 bytes, sends them as one DOWNLOAD, and requires an unconsumed
        /// SET_MTA; unlike the message overload it does not take mSyncRoot.
        /// </summary>
        public bool Download(byte[] data)
        {
            if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && data != null && data.Length > 0 && data.Length < mProtocolLayer.MaxCTO && mDownloadMTASet > 0)
            {
                if (!IsResponsePending)
                {
                    EnqueueCommand(XCP_COMMANDS.DOWNLOAD);
                    if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(data.Length, data)))
                    {
                        RemoveLastCommand();
                    }
                }
                else
                {
                    Action action = () =>
                                    {
                                        EnqueueCommand(XCP_COMMANDS.DOWNLOAD);
                                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(data.Length, data)))
                                        {
                                            RemoveLastCommand();
                                        }
                                    };
                    EnqueuePendingCommand(action);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same length limits as Download(byte[]) but no mDownloadMTASet check, and
        /// waits for the reply with the same polling loop as the other blocking calls.
        /// </summary>
        public bool DownloadWaitSuccess(byte[] data, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && data != null && data.Length > 0 && data.Length < mProtocolLayer.MaxCTO)
                {
                    mDownloadWaitStatus = WaitStatus.Timeout;
                    mDownloadWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.DOWNLOAD);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(data.Length, data)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mDownloadWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mDownloadWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Performs a blocking SET_MTA and then a blocking DOWNLOAD, each with its own full timeout
        /// budget, so the call can take close to twice the timeout. A failed DOWNLOAD reply does
        /// not end the inner loop before its budget runs out.
        /// </summary>
        public bool SetMemoryTransferAddressAndDownloadWaitSuccess(int addressExtension, int address, byte[] data, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected && data != null && data.Length > 0 && data.Length < mProtocolLayer.MaxCTO)
                {
                    mSetMTAWaitStatus = WaitStatus.Timeout;
                    mSetMTAWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SET_MTA);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSetMTAMessage(address, addressExtension, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mSetMTAWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mSetMTAWaitStatus == WaitStatus.Success)
                            {
                                mDownloadWaitStatus = WaitStatus.Timeout;
                                mDownloadWaitSuccess.Reset();
                                for (int ii = 0; ii < timeout; ii++)
                                {
                                    if (!IsResponsePending)
                                    {
                                        EnqueueCommand(XCP_COMMANDS.DOWNLOAD);
                                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDownloadByteAddressingMessage(data.Length, data)))
                                        {
                                            RemoveLastCommand();
                                            break;
                                        }

                                        if (mDownloadWaitSuccess.WaitOne(Math.Max(timeout - ii,1)) && mDownloadWaitStatus == WaitStatus.Success)
                                        {
                                            return true;
                                        }
                                    }
                                    Thread.Sleep(1);
                                }
                                return false;
                            }
                        }
                        Thread.Sleep(1);
                    }
                    return false;
                }
                return false;
            }
        }

        public bool SetMemoryTransferAddressAndDownload(XCPMessage source, byte[] data)
        {
            // SetMemoryTransferAddress only sends or defers, so Download's mDownloadMTASet check
            // reflects SET_MTA replies that have already been processed.
            return SetMemoryTransferAddress(source) && Download(source, data);
        }

        public bool SetMemoryTransferAddressAndDownload(int addressExtension, int address, byte[] data)
        {
            return SetMemoryTransferAddress(addressExtension, address) && Download(data);
        }

        /// <summary>
        /// Unlocks a privilege in steps: check the connection, check that the security library file
        /// exists, fetch the seed, compute the key in the library from the seed or a password, and
        /// send the key. It then refreshes the security status from GET_STATUS. Any step that fails
        /// throws, and the catch turns the exception into the error text and a false result.
        /// </summary>
        public bool Unlock(XCPSecurityPrivilege privilege, string securityDll, out string error, string password = null, int securityLevel = 8, int timeout = 1000)
        {
            try
            {
                if (State != XCPDriverState.CONNECTED || !CANConnection.IsConnected)
                {
                    throw new Exception("Connection Not Available!");
                }

                if (string.IsNullOrWhiteSpace(securityDll) || !File.Exists(securityDll))
                {
                    throw new FileNotFoundException("Invalid security dll file path!", securityDll);
                }

                byte[] seed;
                if (!GetSeed(out seed, privilege, timeout))
                {
                    throw new Exception("Failed to acquire seed!");
                }

                byte[] key;
                var xcpSecurityDll = new XCPSecurityDll(securityDll);
                if (!string.IsNullOrEmpty(password))
                {
                    // With a password the key comes from the password and security level, which is
                    // cast to byte; without one, from the seed alone.
                    if (!xcpSecurityDll.CalculateKeyFromPassword(privilege, seed, (byte) securityLevel, password, out key, out error))
                    {
                        throw new Exception(string.Format("Failed to calculate key from security dll: {0}", error));
                    }
                }
                else
                {
                    if (!xcpSecurityDll.CalculateKeyFromSeed(privilege, seed, out key, out error))
                    {
                        throw new Exception(string.Format("Failed to calculate key from security dll: {0}", error));
                    }
                }

                if (!GetKeyResponse(privilege, key, timeout))
                {
                    throw new Exception("Key authentication failed!");
                }

                XCPStatusResponseData status;
                // A failed status refresh leaves mXcpSecurityStatus as it was but does not fail
                // the unlock.
                if (GetStatusWaitSuccess(out status))
                {
                    mXcpSecurityStatus.Update(status);
                }
                
                error = null;
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Requests the first seed part, sizes the buffer from the reported total and copies the
        /// first fragment. It then requests remaining parts until none are left. A reported length
        /// of 0 gives an empty seed and success. The three tries apply only while a reply is
        /// outstanding; once sent, a single failed wait ends the attempt. Every failure clears the
        /// FIFO.
        /// </summary>
        private bool GetSeed(out byte[] seed, XCPSecurityPrivilege privilege, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                seed = null;

                mSecurityWaitStatus = WaitStatus.Timeout;
                mSecurityWaitSuccess.Reset();

                int tryCount = 3;

                while (tryCount-- > 0)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.GET_SEED);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSeedMessage(SeedMode.FirstPartOfSeed, privilege)))
                        {
                            RemoveLastCommand();
                            return false;
                        }

                        if (mSecurityWaitSuccess.WaitOne(timeout) && mSecurityWaitStatus == WaitStatus.Success)
                        {
                            if (mGetSeedResponseData.TotalLengthOfSeedOrRemainingBytes == 0)
                            {
                                seed = new byte[0];
                                return true;
                            }

                            seed = new byte[mGetSeedResponseData.TotalLengthOfSeedOrRemainingBytes];
                            mGetSeedResponseData.CopyTo(seed, 0);

                            // In later replies the length field means bytes still to come. With a
                            // total of 10 and 6 bytes in the first frame, remaining is 4 and
                            // copying resumes at index 6. A reply reporting 4 remaining and
                            // carrying 4 bytes brings remaining to 0.
                            int remaining = mGetSeedResponseData.TotalLengthOfSeedOrRemainingBytes - mGetSeedResponseData.Count;
                            int seedStartIndex = seed.Length - remaining;
                            while (remaining > 0)
                            {
                                mSecurityWaitStatus = WaitStatus.Timeout;
                                mSecurityWaitSuccess.Reset();

                                EnqueueCommand(XCP_COMMANDS.GET_SEED);
                                if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSeedMessage(SeedMode.RemainingPartOfSeed, privilege)))
                                {
                                    RemoveLastCommand();
                                    return false;
                                }

                                if (mSecurityWaitSuccess.WaitOne(timeout) && mSecurityWaitStatus == WaitStatus.Success)
                                {
                                    mGetSeedResponseData.CopyTo(seed, seedStartIndex);

                                    remaining = mGetSeedResponseData.TotalLengthOfSeedOrRemainingBytes - mGetSeedResponseData.Count;
                                    seedStartIndex = seed.Length - remaining;
                                }
                                else
                                {
                                    FlushCommandQueue();
                                    return false;
                                }
                            }
                            return true;
                        }
                        break;
                    }
                    Thread.Sleep(1);
                }

                FlushCommandQueue();
                return false;
            }
        }

        /// <summary>
        /// Sends the key in consecutive UNLOCK frames; GetUnlockMessage lowers keyLength by ref for
        /// each chunk it packs. It succeeds only when the last chunk is acknowledged and the reply
        /// shows the privilege unlocked. A failed chunk, or a completed key that leaves the
        /// privilege locked, starts the whole key again, up to three tries, and final failure
        /// clears the FIFO.
        /// </summary>
        private bool GetKeyResponse(XCPSecurityPrivilege privilege, byte[] key, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                int tryCount = 3;

                while (tryCount-- > 0)
                {
                    // Reset on every try so a retry resends the key from its first byte.
                    int keyLength = key.Length;
                    if (!IsResponsePending)
                    {
                        while (keyLength > 0)
                        {
                            mSecurityWaitStatus = WaitStatus.Timeout;
                            mSecurityWaitSuccess.Reset();

                            EnqueueCommand(XCP_COMMANDS.UNLOCK);
                            if (
                                !mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID,
                                                               XCPOnCANHelper.GetUnlockMessage(ref keyLength, key, 8)))
                            {
                                RemoveLastCommand();
                                return false;
                            }

                            if (mSecurityWaitSuccess.WaitOne(timeout) && mSecurityWaitStatus == WaitStatus.Success)
                            {
                                if (keyLength <= 0 && mKeyResponseData.IsResourceUnlocked(privilege))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    Thread.Sleep(1);
                }

                FlushCommandQueue();
                return false;
            }
        }

        /// <summary>
        /// Non-blocking; the outcome is visible only through mDAQListWaitStatus and the error
        /// events.
        /// </summary>
        public bool ClearDAQList(int listNumber)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.CLEAR_DAQ_LIST);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetClearDAQListConfigurationMessage(listNumber, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.CLEAR_DAQ_LIST);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetClearDAQListConfigurationMessage(listNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The usual polling wait. A failed reply does not stop the loop, so CLEAR_DAQ_LIST may be
        /// sent again within the timeout.
        /// </summary>
        public bool ClearDAQListWaitSuccess(int listNumber, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    mDAQListWaitStatus = WaitStatus.Timeout;
                    mDAQListWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.CLEAR_DAQ_LIST);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetClearDAQListConfigurationMessage(listNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mDAQListWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mDAQListWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        public bool ClearDAQList(DynamicDAQList daqList)
        {
            if (daqList != null)
            {
                return ClearDAQList(daqList.ListNumber);
            }
            return false;
        }

        public bool ClearDAQListWaitSuccess(DynamicDAQList daqList, int timeout = 1000)
        {
            return ClearDAQListWaitSuccess(daqList.ListNumber, timeout);
        }

        /// <summary>
        /// Non-blocking; positions the slave's DAQ pointer that subsequent WRITE_DAQ commands fill.
        /// </summary>
        public bool SetDAQPointer(int listNumber, int odtNumber, int odtEntryNumber)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.SET_DAQ_PTR);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSetDAQPointerMessage(listNumber, odtNumber, odtEntryNumber, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.SET_DAQ_PTR);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSetDAQPointerMessage(listNumber, odtNumber, odtEntryNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Blocking form of SetDAQPointer using the shared DAQ-list wait pair.
        /// </summary>
        public bool SetDAQPointerWaitSuccess(int listNumber, int odtNumber, int odtEntryNumber, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    mDAQListWaitStatus = WaitStatus.Timeout;
                    mDAQListWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SET_DAQ_PTR);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSetDAQPointerMessage(listNumber, odtNumber, odtEntryNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mDAQListWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mDAQListWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Non-blocking. It writes one ODT entry at the position set by the last SET_DAQ_PTR, using
        /// the protocol layer's endianness for the address.
        /// </summary>
        public bool WriteDAQ(int bitOffset, int size, int addressExtension, int address)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.WRITE_DAQ);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetWriteDAQMessage(bitOffset, size, addressExtension, address, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.WRITE_DAQ);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetWriteDAQMessage(bitOffset, size, addressExtension, address, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Blocking form of WriteDAQ; the same polling and resend rules as the other DAQ-list waits
        /// apply.
        /// </summary>
        public bool WriteDAQWaitSuccess(int bitOffset, int size, int addressExtension, int address, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    mDAQListWaitStatus = WaitStatus.Timeout;
                    mDAQListWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.WRITE_DAQ);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetWriteDAQMessage(bitOffset, size, addressExtension, address, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mDAQListWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mDAQListWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Non-blocking only; the reply's parsed data is not handed to callers.
        /// </summary>
        public bool StartStopDAQList(StartStopDAQListMode mode, int listNumber)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.START_STOP_DAQ_LIST);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetStartStopDAQListMessage(mode, listNumber, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.START_STOP_DAQ_LIST);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetStartStopDAQListMessage(mode, listNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        public bool StartStopDAQListsSynch(StartStopDAQListSynchMode mode)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.START_STOP_SYNCH);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetStartStopDAQListSynchMessage(mode)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.START_STOP_SYNCH);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetStartStopDAQListSynchMessage(mode)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false without sending when the driver is not connected, as StopDAQWorker sees
        /// during disconnect.
        /// </summary>
        public bool StopAllDAQLists()
        {
            return StartStopDAQListsSynch(StartStopDAQListSynchMode.StopAll);
        }

        /// <summary>
        /// Subscribes the handler once and sends a command carrying the list number, which the
        /// reply handler passes to DAQListMode.
        /// </summary>
        public bool GetDAQListMode(int listNumber, EventHandler<XCPGetDAQListModeEventArgs> handler)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (handler != null && (DAQListMode == null || !DAQListMode.GetInvocationList().Contains(handler)))
                    {
                        DAQListMode += handler;
                    }

                    if (!IsResponsePending)
                    {
                        EnqueueCommand(new XCPCommand(XCP_COMMANDS.GET_DAQ_LIST_MODE, listNumber));
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetGetDAQListModeMessage(listNumber, mProtocolLayer.IsLittleEndian)))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(new XCPCommand(XCP_COMMANDS.GET_DAQ_LIST_MODE, listNumber));
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetGetDAQListModeMessage(listNumber, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Subscribes the handler once; the processor info arrives only through the
        /// DAQProcessorInfo event.
        /// </summary>
        public bool GetDAQProcessorInfo(EventHandler<XCPGetDAQProcessorInfoEventArgs> handler)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {

                    if (handler != null && (DAQProcessorInfo == null || !DAQProcessorInfo.GetInvocationList().Contains(handler)))
                    {
                        DAQProcessorInfo += handler;
                    }

                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDAQProcessorInfoMessage()))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDAQProcessorInfoMessage()))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Subscribes the handler once; the resolution info arrives only through the
        /// DAQResolutionInfo event.
        /// </summary>
        public bool GetDAQResolutionInfo(EventHandler<XCPGetDAQResolutionInfoEventArgs> handler)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    if (handler != null && (DAQResolutionInfo == null || !DAQResolutionInfo.GetInvocationList().Contains(handler)))
                    {
                        DAQResolutionInfo += handler;
                    }

                    if (!IsResponsePending)
                    {
                        EnqueueCommand(XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO);
                        if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDAQResolutionInfoMessage()))
                        {
                            RemoveLastCommand();
                        }
                    }
                    else
                    {
                        EnqueuePendingCommand(() =>
                        {
                            EnqueueCommand(XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetDAQResolutionInfoMessage()))
                            {
                                RemoveLastCommand();
                            }
                        });
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Blocks despite its name, using the shared DAQ-list wait pair. Priority defaults to 0 and
        /// the transmission prescaler to 1.
        /// </summary>
        public bool SetDaqListMode(int listNumber, DAQListMode mode, int eventChannel, int priority = 0, int txRatePrescalar = 1, int timeout = 1000)
        {
            lock (mSyncRoot)
            {
                if (State == XCPDriverState.CONNECTED && CANConnection.IsConnected)
                {
                    mDAQListWaitStatus = WaitStatus.Timeout;
                    mDAQListWaitSuccess.Reset();

                    for (int i = 0; i < timeout; i++)
                    {
                        if (!IsResponsePending)
                        {
                            EnqueueCommand(XCP_COMMANDS.SET_DAQ_LIST_MODE);
                            if (!mCANConnection.SendCANMessage(mCANChannel, mMasterToSlaveID, XCPOnCANHelper.GetSetDAQListModeMessage(mode, listNumber, eventChannel, txRatePrescalar, priority, mProtocolLayer.IsLittleEndian)))
                            {
                                RemoveLastCommand();
                                break;
                            }

                            if (mDAQListWaitSuccess.WaitOne(Math.Max(timeout - i,1)) && mDAQListWaitStatus == WaitStatus.Success)
                            {
                                return true;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
                return false;
            }
        }

        public void ResetConnectionTimeStamp()
        {
            mConnectionTime = DateTime.Now;
        }

        /// <summary>
        /// Returns the cached scalar message for this name and offset, or builds one from the
        /// device measurement and caches it. Blank or unknown names return false and a null
        /// message.
        /// </summary>
        public bool TryGetLogMessage(string name, out XCPOnCANLogMessage message, int addressOffset = 0)
        {
            lock (mSyncRoot)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    var key = new KeyValuePair<string, int>(name, addressOffset);
                    if (mCANLogMessages.TryGetValue(key, out message))
                    {
                        return true;
                    }

                    Measurement measurement;
                    if (ActiveASAPDevice.Measurements.TryGetValue(name, out measurement))
                    {
                        var logmsg = new XCPOnCANLogMessage(measurement, this, addressOffset);
                        mCANLogMessages.Add(new KeyValuePair<string, int>(measurement.Name, addressOffset), logmsg);
                        message = logmsg;
                        return true;
                    }
                }

                message = null;
                return false;
            }
        }

        /// <summary>
        /// Builds a vector message only for measurements whose matrix dimension exists and is not
        /// scalar; scalar measurements return false.
        /// </summary>
        public bool TryGetVectorLogMessage(string name, out XCPOnCANVectorLogMessage message, int addressOffset = 0)
        {
            lock (mSyncRoot)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    var key = new KeyValuePair<string, int>(name, addressOffset);
                    if (mCANVectorLogMessages.TryGetValue(key, out message))
                    {
                        return true;
                    }

                    Measurement measurement;
                    if (ActiveASAPDevice.Measurements.TryGetValue(name, out measurement) && measurement.MatrixDim.HasValue && !measurement.MatrixDim.Value.IsScalar)
                    {
                        var logmsg = new XCPOnCANVectorLogMessage(measurement, this, addressOffset);
                        mCANVectorLogMessages.Add(new KeyValuePair<string, int>(measurement.Name, addressOffset), logmsg);
                        message = logmsg;
                        return true;
                    }
                }

                message = null;
                return false;
            }
        }

        /// <summary>
        /// Removes any existing entry for the name and offset first, so adding moves it to the
        /// requested list. The message joins the DAQ list whose number matches, and it enters
        /// mActiveLogMessages only when that list is not the on-demand one, which the timer polls
        /// instead. With no matching list, or with a name that fails the lookup for the requested
        /// form, the message ends up in no list.
        /// </summary>
        public void AddActiveLogMessage(string name, int listNumber, int addressOffset = 0, bool logAsVector = false)
        {
            RemoveActiveLogMessage(name, addressOffset);

            XCPOnCANLogMessage scalarMessage;
            if (TryGetLogMessage(name, out scalarMessage, addressOffset) && !logAsVector)
            {
                foreach (var daq in mDynamicDAQLists)
                {
                    if (daq.ListNumber == listNumber)
                    {
                        if (!XCPExtensions.Contains(mActiveLogMessages, scalarMessage) && !IsOnDemandDAQList(daq))
                        {
                            lock (mActiveLogMessages) mActiveLogMessages.Add(scalarMessage);
                        }

                        daq.AddLogMessage(scalarMessage);
                        // The list is re-sorted after each addition so that dispatch follows ODT
                        // order.
                        SortActiveLogMessageList();
                        break;
                    }
                }
            }
            else
            {
                XCPOnCANVectorLogMessage vectorMessage;
                if (TryGetVectorLogMessage(name, out vectorMessage, addressOffset) && logAsVector)
                {
                    foreach (var daq in mDynamicDAQLists)
                    {
                        if (daq.ListNumber == listNumber)
                        {
                            if (!XCPExtensions.Contains(mActiveLogMessages, vectorMessage) && !IsOnDemandDAQList(daq))
                            {
                                lock (mActiveLogMessages) mActiveLogMessages.Add(vectorMessage);
                            }

                            daq.AddLogMessage(vectorMessage);
                            SortActiveLogMessageList();
                            break;
                        }
                    }
                }
            }
            // Refreshes every list's bindings, even when nothing was added.
            UpdateDAQLists();
        }

        /// <summary>
        /// Orders active messages by their DAQ payload ODT under the same lock the DAQ worker uses.
        /// </summary>
        private void SortActiveLogMessageList()
        {
            lock (mActiveLogMessages) mActiveLogMessages.Sort((msg1, msg2) => msg1.DAQPayload.ODT.CompareTo(msg2.DAQPayload.ODT));
        }

        public void AddToOnDemandDAQList(string name, int addressOffset = 0)
        {
            AddActiveLogMessage(name, mOnDemandDynamicDAQList.ListNumber, addressOffset);
        }

        /// <summary>
        /// Tries the scalar form first and returns after removing it, so a vector entry under the
        /// same key stays until another call. The lookups create cache entries as a side effect
        /// when the measurement exists.
        /// </summary>
        public bool RemoveActiveLogMessage(string name, int addressOffset = 0)
        {
            XCPOnCANLogMessage logMessage;
            if (TryGetLogMessage(name, out logMessage, addressOffset))
            {
                lock (mActiveLogMessages) mActiveLogMessages.Remove(logMessage);
                foreach (var dynamicDAQList in mDynamicDAQLists)
                {
                    dynamicDAQList.RemoveLogMessage(logMessage);
                }
                UpdateDAQLists();
                return true;
            }

            XCPOnCANVectorLogMessage logVectorMessage;
            if (TryGetVectorLogMessage(name, out logVectorMessage, addressOffset))
            {
                lock (mActiveLogMessages) mActiveLogMessages.Remove(logVectorMessage);
                foreach (var dynamicDAQList in mDynamicDAQLists)
                {
                    dynamicDAQList.RemoveLogMessage(logVectorMessage);
                }
                UpdateDAQLists();
                return true;
            }

            return false;
        }



        private void UpdateDAQLists()
        {
            foreach (DynamicDAQList daq in mDynamicDAQLists)
            {
                daq.UpdateAllProperties();
            }
        }


        /// <summary>
        /// Compares against the on-demand list with Equals; null returns false.
        /// </summary>
        public bool IsOnDemandDAQList(DynamicDAQList daqList)
        {
            if (daqList != null)
            {
                return mOnDemandDynamicDAQList.Equals(daqList);
            }
            return false;
        }

        /// <summary>
        /// Succeeds only for a named measurement that exists and is read-write.
        /// </summary>
        public bool TryGetStimMeasurement(string name, out Measurement measurement)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                return mActiveDevice.Measurements.TryGetValue(name, out measurement) && measurement.IsReadWrite;
            }

            measurement = null;
            return false;
        }

        public bool GetAllStimMeasurements(out List<Measurement> measurements)
        {
            // The list capacity reuses the default log-rate constant; true means at least one
            // writable measurement was found.
            measurements = new List<Measurement>(DEFAULT_ONDEMAND_LOGRATE_MS);
            foreach (Measurement measurement in mActiveDevice.Measurements.Values)
            {
                if (measurement.IsReadWrite)
                {
                    measurements.Add(measurement);
                }
            }
            return measurements.Count > 0;
        }

        public bool GetAllStimScalarValueCharacteristics(out List<Characteristic> characteristics)
        {
            // Keeps only writable VALUE characteristics that convert in both directions.
            characteristics = new List<Characteristic>(DEFAULT_ONDEMAND_LOGRATE_MS);
            foreach (Characteristic characteristic in mActiveDevice.Characteristics.Values)
            {
                if (characteristic.CanConvertBack && characteristic.CanConvert && !characteristic.IsReadOnly
                    && characteristic.CharacteristicType == CHARACTERISTIC_TYPE.VALUE)
                {
                    characteristics.Add(characteristic);
                }
            }
            return characteristics.Count > 0;
        }

        public bool GetBytes(Characteristic characteristic, double value, out byte[] data)
        {
            if (characteristic != null)
            {
                return characteristic.ConvertBack(value, out data);
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Encodes the value for the measurement's data type in the protocol layer's byte order.
        /// </summary>
        public bool GetBytes(Measurement measurement, double value, out byte[] data)
        {
            if (measurement != null)
            {
                return XCPOnCANHelper.GetBytes(measurement.Datatype, value, mProtocolLayer.IsLittleEndian, out data, false);
            }

            data = null;
            return false;
        }

        public bool TryGetXCPVariable(string name, out IXCPVariable variable)
        {
            return mCache.Hit(name, out variable);
        }

        public bool TryGetXCPVariable(string name, out Measurement measurement)
        {
            return mCache.Hit(name, out measurement);
        }

        public bool TryGetXCPVariable(string name, out Characteristic characteristic)
        {
            return mCache.Hit(name, out characteristic);
        }

        /// <summary>
        /// Stops the poll timer and the workers, then disconnects with a 500 ms wait before closing
        /// and disposing the connection. Because StopDAQWorker runs while the driver is still
        /// connected, the slave gets the stop-all DAQ request before DISCONNECT.
        /// </summary>
        public void Dispose()
        {
            mOnDemandLogTimer.Dispose();
            StopDAQWorker();
            StopCommandsWorker();
            Disconnect(500, null);
            if (mCANConnection != null)
            {
                mCANConnection.CloseCurrentConnection();
                mCANConnection.Dispose();
            }

            if (mASAPDatabase != null)
            {
                mASAPDatabase = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Records which command a future response belongs to, plus an optional message, variable
        /// or integer reference that the response handler uses for delivery.
        /// </summary>
        private struct XCPCommand
        {
            private XCP_COMMANDS mCommand;
            public XCP_COMMANDS Command { get { return mCommand; } }

            private XCPMessage mMessageReference;
            public bool HasMessageReference { get { return (mMessageReference != null); } }
            public XCPMessage XCPMessageReference { get { return mMessageReference; } set { mMessageReference = value; } }

            private int mIntegerReference;
            public int IntegerReference { get { return mIntegerReference; } }

            private IXCPVariable mXCPVariableReference;
            public IXCPVariable XCPVariableReference { get { return mXCPVariableReference; } }
            public bool HasXCPVariableReference { get { return (mXCPVariableReference != null); } }

            public XCPCommand(XCP_COMMANDS command)
            {
                mCommand = command;
                mMessageReference = null;
                mIntegerReference = 0;
                mXCPVariableReference = null;
            }

            public XCPCommand(XCP_COMMANDS command, XCPMessage message)
                : this(command)
            {
                mMessageReference = message;
            }

            public XCPCommand(XCP_COMMANDS command, int integerReference)
                : this(command)
            {
                mIntegerReference = integerReference;
            }

            public XCPCommand(XCP_COMMANDS command, IXCPVariable variable)
                : this(command)
            {
                mXCPVariableReference = variable;
            }

            /// <summary>
            /// Compares only the command kind, so two uploads with different references are equal;
            /// non-XCPCommand objects fall back to the base comparison.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is XCPCommand)
                {
                    return Command.Equals(((XCPCommand) obj).Command);
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                return Command.ToString();
            }
        }

        /// <summary>
        /// Fail is the initial value. Waiters set Timeout before sending, so a wait that runs out
        /// without a reply leaves Timeout in place.
        /// </summary>
        private enum WaitStatus
        {
            Fail,
            Success,
            Timeout
        }
    }
}
