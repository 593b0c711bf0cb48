/*
 * Implements an XCP master over TCP/IP for one device taken from a parsed ASAP2 database:
 * connecting, security unlock, DAQ list configuration and logging, and on-demand polling by
 * SHORT_UPLOAD. Each command method takes mSyncRoot, records the expected reply in
 * mPendingCommand, presets mCommandStatus to Timeout, sends, then blocks on mCommandWaitHandle.
 * The receive task that Connect starts (ProcessCommands) matches command responses to that pending
 * command, validates them, stores the data in mResponseData and signals the handle. DAQ packets
 * arrive on a separate queue and are drained by DaqProcessing, which matches each packet's PID
 * against a snapshot of the active log messages and timestamps it. Connect must succeed before any
 * command, and mConnectionTime anchors both DAQ and upload timestamps.
 */
using ObdaFen.Protocols.Xcp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ObdaFen.Common.Enumerations;
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Network;
using ObdaFen.Core.Timers;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.Interfaces;
using ObdaFen.Core.XCP.TcpIp;

namespace ObdaFen.Core.XCP {
    /// <summary>
    /// Holds one TCP connection, the DAQ lists built from the device description plus an extra
    /// on-demand list, and a cache of log messages keyed by measurement name and address offset.
    /// Commands are serialized through mSyncRoot, so only one request is ever outstanding and a
    /// single shared response slot per command type is enough.
    /// </summary>
    public class XCPTcpIpDriver : IXCPDriver, IXCPDaqListDriver, IDataLogger, INotifyPropertyChanged {
        /// <summary>
        /// MIN_PORT and MAX_PORT are the inclusive bounds TryParsePort accepts, which is the full
        /// non-zero range of a TCP port.
        /// </summary>
        public const Int32 MIN_PORT = 1;
        public const Int32 MAX_PORT = 65535;
        /// <summary>
        /// Starting interval in milliseconds for the on-demand timer; it is also passed to the
        /// on-demand event channel built in Initialize.
        /// </summary>
        public const Int32 DEFAULT_ONDEMAND_LOGRATE_MS = 100;
        /// <summary>
        /// Lower clamp applied by the OnDemandLogRate setter, so a request for 5 ms becomes 10 ms.
        /// </summary>
        public const Int32 MINIMUM_ONDEMAND_LOGRATE_MS = 10;

        /// <summary>
        /// Outcome of the latest command as set by the receive task. Timeout is the value each
        /// command starts with, and it stays that way when no matching response arrives in time.
        /// </summary>
        private enum WaitStatus {
            Success = 0,
            Failed,
            Timeout
        }

        /// <summary>
        /// One slot per response type, written by the receive task and read by the command thread
        /// after the wait handle is signalled. It is a struct stored in a field, so assignments
        /// such as mResponseData.StatusResponse = status change the field itself rather than a
        /// copy.
        /// </summary>
        private struct XcpResponseDataContainer {
            public XCPConnectionResponseData ConnectionResponse;
            public XCPStatusResponseData StatusResponse;
            public XCPGetSeedResponseData GetSeedResponse;
            public XCPKeyResponseData KeyResponse;
            public XCPUploadResponseData UploadResponse;
            public XCPStartStopDAQResponseData DaqStartStopResponse;
            public XCPCommModeResponseData CommuncationModeResponse;
            public XCPGetDAQProcessorInfoData DaqProcessorInfoResponse;
            public XCPGetDAQResolutionInfoData DaqResolutionInfoResponse;
            public XCPGetDAQListModeResponseData DaqListModeResponse;
            public DateTime LastResponseTimeStamp;  //Timestamp coming from the message responses based on DateTime.Now.Ticks
        }

        /// <summary>
        /// Attempts to parse a string as a valid IPv4 address
        /// </summary>
        /// <param name="ipV4Address">IP Address</param>
        /// <param name="address">a valid <see cref="IPAddress"/>.</param>
        public static Boolean TryParseIPv4(String ipV4Address, out IPAddress address) {
            return IPAddress.TryParse(ipV4Address, out address);
        }

        /// <summary>
        /// Parsing and the range check both have to pass: "80" gives true with value 80, while "0",
        /// "70000" and "abc" give false. On a parse failure value is 0.
        /// </summary>
        public static Boolean TryParsePort(String port, out Int32 value) {
            return Int32.TryParse(port, out value) ? value >= MIN_PORT && value <= MAX_PORT : false;
        }

        /// <summary>
        /// Returns the first IPv4 address the DNS lookup yields and skips IPv6 entries, so a host
        /// that resolves only to IPv6 gives false. Lookup exceptions are traced and also turned
        /// into false.
        /// </summary>
        public static Boolean TryResolveIPv4FromHostName(String hostName, out IPAddress address) {
            try {
                IPAddress[] ips = Dns.GetHostAddresses(hostName);

                if (ips != null && ips.Length > 0) {
                    foreach (IPAddress ip in ips) {
                        if (ip.AddressFamily == AddressFamily.InterNetwork) {
                            address = ip;
                            return true;
                        }
                    }
                }

                address = null;
                return false;
            }
            catch (Exception e) {
                address = null;
                // Lookup failures are reported through tracing and the return value rather than
                // thrown, so callers only need to check the Boolean.
                Trace.TraceError("Fatal Error - Failed to resolve IPv4 for host name \"{0}.\" {1}", hostName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Read-only views of the database and the selected device that were given to the
        /// constructor.
        /// </summary>
        public ASAPDatabase ASAPDatabase {
            get { return mDatabase; }
        }

        /// <summary>
        /// Connection state is read from the network connection each time and not cached.
        /// ProcessCommands polls this property to decide when its loop ends.
        /// </summary>
        public Boolean IsConnected {
            get { return mNetConnection.IsConnected; }
        }

        public IPEndPoint LocalAddress {
            get { return mNetConnection.LocalAddress; }
        }

        public IPEndPoint RemoteAddress {
            get { return mNetConnection.RemoteAddress; }
        }

        public ASAPDevice ASAPDevice {
            get { return mDevice; }
        }

        public XcpSecurityStatus SecurityStatus {
            get { return mSecurityStatus; }
        }

        /// <summary>
        /// DaqLists includes the on-demand list, which Initialize always appends last.
        /// </summary>
        public IEnumerable<DynamicDAQList> DaqLists { get { return mDynamicDAQLists; } }
        public DynamicDAQList OnDemandDaqList { get { return mOnDemandDynamicDAQList; } }

        /// <summary>
        /// Setting the rate copies the clamped value into each on-demand message's Interval and
        /// raises "LogUnits" on it. The running timer is not changed here; StartOnDemandLogger
        /// applies the rate the next time it starts.
        /// </summary>
        public Int32 OnDemandLogRate {
            get { return mOnDemandLogRate; }
            set {
                mOnDemandLogRate = Math.Max(value, MINIMUM_ONDEMAND_LOGRATE_MS);

                foreach (XCPMessage msg in mOnDemandDynamicDAQList.DAQMessages) {
                    msg.Interval = mOnDemandLogRate;
                    msg.UpdateProperty("LogUnits");
                }
            }
        }

        /// <summary>
        /// Always 0 for this transport.
        /// </summary>
        public Int32 MasterToSlaveID {
            get { return 0; }
        }

        public Boolean IsDaqLoggingActive {
            get { return mDaqLoggingActive; }
        }

        public String LastConnectionError {
            get { return mNetConnection.LastError; }
        }

        /// <summary>
        /// The mode decides how DaqProcessing timestamps each packet, so a change takes effect with
        /// the next packet handled.
        /// </summary>
        public MotoSimTimeStampMode TimeStampMode {
            get { return mTimeStampMode; }
            set {
                mTimeStampMode = value;
                UpdateProperty("TimeStampMode");
            }
        }

        public Int32 OutOfSequenceCounts {
            get { return mNetConnection.OutOfSequenceCounter; }
        }

        /// <summary>
        /// True once the connection has counted at least one out-of-sequence message. The counter
        /// belongs to the connection, and ResetStatistics may clear it.
        /// </summary>
        public Boolean OutOfSequenceHasOccurred {
            get { return mNetConnection.OutOfSequenceCounter > 0; }
        }

        public UInt16 ErrorSequenceCounter {
            get { return mNetConnection.ErrorSequenceCounter; }
        }

        public UInt16 ExpectedSequenceCounter {
            get { return mNetConnection.ExpectedSequenceCounter; }
        }

        /// <summary>
        /// The underlying TCP connection. It queues command responses and DAQ packets separately
        /// and counts out-of-sequence messages.
        /// </summary>
        private ConcurrentNetConnection mNetConnection;
        private ASAPDatabase mDatabase;
        private ASAPDevice mDevice;
        private Task mRxTask;
        private Task mDaqTask;
        /// <summary>
        /// XCP/TCP counter placed in each outgoing message. It is incremented after every send and,
        /// as a UInt16, wraps from 65535 to 0.
        /// </summary>
        private UInt16 mMasterToSlaveCounter;
        /// <summary>
        /// The command whose response the receive task should accept. A value of null makes the
        /// receive task ignore incoming command-response packets.
        /// </summary>
        private XCP_COMMANDS? mPendingCommand;
        /// <summary>
        /// Manual-reset event that the receive task sets once it has processed a response. Each
        /// command resets it before sending, so a signal left from an earlier command cannot
        /// complete the new wait.
        /// </summary>
        private ManualResetEventSlim mCommandWaitHandle;
        private WaitStatus mCommandStatus;
        private XcpResponseDataContainer mResponseData;
        /// <summary>
        /// Serializes commands and guards the log-message cache. Connect holds it through Monitor,
        /// and the other methods take it with lock; both are reentrant on the same thread.
        /// </summary>
        private Object mSyncRoot;
        private XcpSecurityStatus mSecurityStatus;
        private List<DynamicDAQList> mDynamicDAQLists;
        private ProtocolLayer mProtocolLayer;
        private DAQ mDaq;
        /// <summary>
        /// True when the device byte order differs from the host byte order. It is passed to
        /// SHORT_UPLOAD and to every DAQ packet enqueue so that values can be swapped.
        /// </summary>
        private Boolean mReverseBytes;
        private List<EventChannel> mOnDemandLogEventChannels;
        private DynamicDAQList mOnDemandDynamicDAQList;
        private MultimediaTimer mOnDemandLogTimer;
        private Int32 mOnDemandLogRate;
        /// <summary>
        /// Cache of log messages keyed by (measurement name, address offset), so the same
        /// measurement at two offsets gives two separate messages.
        /// </summary>
        private Dictionary<KeyValuePair<String, Int32>, XCPOnTcpIpLogMessage> mTcpIpLogMessages;
        /// <summary>
        /// Log messages whose DAQ packets DaqProcessing matches by PID. Messages on the on-demand
        /// list are kept out of it because the timer uploads them instead.
        /// </summary>
        private List<XCPMessage> mActiveLogMessages;
        /// <summary>
        /// Set each time the on-demand logger starts.
        /// </summary>
        private DateTime mOnDemandStartTime;
        /// <summary>
        /// Time origin for SYSTEM-mode DAQ timestamps and upload timestamps. It is set when the
        /// receive task starts, and ResetConnectionTimeStamp can set it again.
        /// </summary>
        private DateTime mConnectionTime;
        private Queue<XCPDAQMessageData> mDaqPacketsQueue;
        /// <summary>
        /// Cancels the current DaqProcessing loop. A new source is created for each start.
        /// </summary>
        private CancellationTokenSource mDaqCancellationTokenSource;
        /// <summary>
        /// True while DaqProcessing is running, including while it drains the queue after
        /// cancellation.
        /// </summary>
        private Boolean mDaqLoggingActive;
        private MotoSimTimeStampMode mTimeStampMode;

        /// <summary>
        /// deviceIndex selects a device by its position in ASAPDevices through ElementAt, so an
        /// index past the end throws ArgumentOutOfRangeException. The on-demand timer is created
        /// here but not started.
        /// </summary>
        public XCPTcpIpDriver(ASAPDatabase database, Int32 deviceIndex = 0) {
            mDatabase = database;
            mDevice = database.ASAPDevices.ElementAt(deviceIndex).Value;
            mNetConnection = new ConcurrentNetConnection(SocketType.Stream, ProtocolType.Tcp);
            mNetConnection.MessageOutOfSequenceChanged += OnMessageOutOfSequenceChanged;
            mPendingCommand = null;
            mCommandWaitHandle = new ManualResetEventSlim(false);
            mResponseData = new XcpResponseDataContainer();
            mSyncRoot = new Object();
            mDynamicDAQLists = new List<DynamicDAQList>();
            mOnDemandLogRate = DEFAULT_ONDEMAND_LOGRATE_MS;
            // The timer is built with the default rate; StartOnDemandLogger later sets the real
            // interval before starting it.
            mOnDemandLogTimer = new MultimediaTimer(OnDemandLogTimerTick, mOnDemandLogRate);
            mTcpIpLogMessages = new Dictionary<KeyValuePair<String, Int32>, XCPOnTcpIpLogMessage>();
            mActiveLogMessages = new List<XCPMessage>();
            mDaqPacketsQueue = new Queue<XCPDAQMessageData>();

            //Default to relative timestamps if available
            mTimeStampMode = MotoSimTimeStampMode.RELATIVE;

            // Initialize runs last because it reads mDevice and fills mDynamicDAQLists, and both
            // must already exist.
            Initialize();
        }

        /// <summary>
        /// Picks the protocol layer and DAQ section, with the TCP/IP section winning when it
        /// overrides the common one. It derives the byte-swap flag, wraps every DAQ list of the
        /// chosen section in a DynamicDAQList, and appends the on-demand list. mDaq has to be set
        /// before the on-demand channel and list numbers are computed from it.
        /// </summary>
        private void Initialize() {
            mDaq = mDevice.XCPCommon.DAQ;
            mProtocolLayer = mDevice.XCPCommon.ProtocolLayer;
            var byteOrder = mProtocolLayer.ByteOrder;
            // When the TCP/IP section overrides the protocol layer, its byte order replaces the
            // common one. For example, a MSB_FIRST device on a little-endian PC leads to
            // mReverseBytes being true.
            if (mDevice.XCPOnTcpIp.OverridesProtocolLayer) {
                mProtocolLayer = mDevice.XCPOnTcpIp.ProtocolLayer;
                byteOrder = mDevice.XCPOnTcpIp.ProtocolLayer.ByteOrder;
            }

            //Reverse the bytes if this machine and the device don't match in byte order
            //IMPORTANT NOTE:  This doesn't necessarily mean the entire device is MSB or LSB.  The original implementation of
            //                 XCP V1.1 isLittleEndian boolean in the ASAP2 file was set to <isLittleEndian> {1|0} where 1 == LSB or Intel and 0 = MSB or Motorola. Internally
            //                 a value of 1 is actually referred to as Intel format and correspondingly Moto Format exists.  It can be implied that if the device
            //                 is Intel format that all the bytes in the packets are Intel - I have not encountered any Moto format Intel items.
            //                 In XCP V1.2 the file format changed to <protocolLayer>
            //                                                             <byteOrder> {BYTE_ORDER_INTEL | BYTE_ORDER_MOTOROLA}
            //                 The parser acts accordingly to maintain backwards compatibility with both these formats.
            mReverseBytes = (byteOrder == PROTOCOL_LAYER_BYTE_ORDER.BYTE_ORDER_MSB_FIRST && BitConverter.IsLittleEndian) ||
                            (byteOrder == PROTOCOL_LAYER_BYTE_ORDER.BYTE_ORDER_MSB_LAST && !BitConverter.IsLittleEndian);

            //Parse the DAQ list available on the device (if applicable)
            if (mDevice.XCPOnTcpIp.OverridesDAQ) {
                // Any DAQ override replaces mDaq, even when it declares no DAQ lists. In that case
                // no device lists are added and only the on-demand list follows.
                mDaq = mDevice.XCPOnTcpIp.Daq;
                if (mDevice.XCPOnTcpIp.Daq.DAQListsAvailable) {
                    //Check for event channels - note that if the TCPIP section overrides the DAQ value, then the event channels must also be overridden
                    if (mDevice.XCPOnTcpIp.Daq.Events != null && mDevice.XCPOnTcpIp.Daq.Events.Count > 0) {
                        // The TCP/IP event channels are used when the override defines at least
                        // one.
                        foreach (DAQList daqList in mDevice.XCPOnTcpIp.Daq.DAQLists) {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daqList, mDevice.XCPOnTcpIp.Daq.Events));
                        }
                    }
                    //If (1) the DAQ section or the TCPIP section does not override event channels, (2) there is no events in the TCPIP section, but events in the DAQ Section
                    // resolve the DAQ list with the non-TCPIP section values
                    else if (mDevice.XCPCommon.DAQ.Events != null && mDevice.XCPCommon.DAQ.Events.Count > 0) {
                        // The TCP/IP section's lists are still used here, but they are paired with
                        // the common section's event channels.
                        foreach (DAQList daqList in mDevice.XCPOnTcpIp.Daq.DAQLists) {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daqList, mDevice.XCPCommon.DAQ.Events));
                        }
                    }
                    else {
                        // With DAQ lists but no event channels anywhere, the user is warned and
                        // none of the device lists are wrapped, so only the on-demand list exists.
                        MessageBox.Show(String.Format("The .a2l file parsed contained zero event channels with {0} DAQ lists defined.  DAQ list logging will not be available.", mDevice.XCPOnTcpIp.Daq.DAQListCount), "DAQ LIST LOG WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else {
                //Check for Event Channels 
                if (mDevice.XCPCommon.DAQ.DAQListsAvailable) {
                    // Without a TCP/IP DAQ override, both the lists and the events come from the
                    // common section.
                    if (mDevice.XCPCommon.DAQ.Events != null && mDevice.XCPCommon.DAQ.Events.Count > 0) {
                        //If the tcpip section doesn't override events, use the .a2l common section
                        foreach (DAQList daqList in mDevice.XCPCommon.DAQ.DAQLists) {
                            mDynamicDAQLists.Add(new DynamicDAQList(this, daqList, mDevice.XCPCommon.DAQ.Events));
                        }
                    }
                    else {
                        // Same warning as the override path. The DAQ list count shown comes from
                        // the common section.
                        MessageBox.Show(String.Format("The .a2l file parsed contained zero event channels with {0} DAQ lists defined.  DAQ list logging will not be available.", mDevice.XCPCommon.DAQ.DAQListCount), "DAQ LIST LOG WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }

            //Create an on demand daq list
            mOnDemandLogEventChannels = new List<EventChannel>();
            // The on-demand channel gets the next free channel number and the default rate.
            // GetNextEventChannelNumber reads mDaq, which was chosen above.
            mOnDemandLogEventChannels.Add(new EventChannel("OnDemand", "OnDemand", GetNextEventChannelNumber(), EVENT_CHANNEL_DIRECTION.DAQ, 0, DEFAULT_ONDEMAND_LOGRATE_MS, 6, 0xF0));
            // The on-demand list number is the current list count. With three device lists it
            // becomes list 3.
            mOnDemandDynamicDAQList = new DynamicDAQList(this, new DAQList(GetNextDAQListNumber(), DAQ_LIST_TYPE.DAQ, 0xFF, 0xFF, 0), mOnDemandLogEventChannels);
            // Appended last, so device DAQ lists keep their positions in mDynamicDAQLists.
            mDynamicDAQLists.Add(mOnDemandDynamicDAQList);
        }

        /// <summary>
        /// Body of the receive task started by Connect. It runs until IsConnected turns false. Each
        /// response that fits the pending command is validated, its data is stored, mCommandStatus
        /// is set, and the waiting command thread is released.
        /// </summary>
        private void ProcessCommands() {
            XCPTcpIpMessage rxMessage;
            XCP_ERROR_CODES responseError;
            var rxDeltaTime = TimeSpan.Zero;
            var prevRxTimeStamp = DateTime.Now;

            //Record the connection establishment time
            mConnectionTime = prevRxTimeStamp;

            // Any exception in the loop ends with Disconnect, so a broken receive path also closes
            // the connection and ends the loop.
            try {
                // The loop has no cancellation token; disconnecting is the only thing that stops
                // it.
                while (IsConnected) {
                    /* Process Receive Message Queue */
                    if (mNetConnection.TryDequeue(out rxMessage)) {
                        /* Check to see if we are waiting for a message */
                        if (mPendingCommand.HasValue && rxMessage.IsCommandResponsePacket()) {
                            // Only command-response packets count, and only while a command is
                            // pending; anything else dequeued here is dropped. The response
                            // timestamp is saved so ShortUpload can date its data.
                            mResponseData.LastResponseTimeStamp = rxMessage.TimeStamp;
                            rxDeltaTime = DateTime.Now.Subtract(prevRxTimeStamp);
                            prevRxTimeStamp = DateTime.Now;
                            Trace.TraceInformation("<-- [{0} ms] - {1}", rxDeltaTime.TotalMilliseconds, rxMessage.ToString());

                            // Every case sets mCommandStatus before the handle is set below, so
                            // the waiting thread always reads the status for this response.
                            switch (mPendingCommand.Value) {
                                case XCP_COMMANDS.CONNECT:
                                    XCPConnectionResponseData connectionData;
                                    XCPResult result = XCPOnCANHelper.ValidateConnectionResponse(rxMessage.Data, out connectionData, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.ConnectionResponse = connectionData;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.DISCONNECT:
                                    result = XCPOnCANHelper.ValidateDisconnectionResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.SYNCH:
                                    result = XCPOnCANHelper.ValidateSynchResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        // A synch command is answered with the CMD_SYNCH error packet, which
                                        // indicates that the synch was successful.
                                        if (responseError != XCP_ERROR_CODES.ERR_CMD_SYNCH) {
                                            mCommandStatus = WaitStatus.Failed;
                                        }
                                        else {
                                            mCommandStatus = WaitStatus.Success;
                                        }
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.GET_STATUS:
                                    XCPStatusResponseData status;
                                    result = XCPOnCANHelper.ValidateStatusResponse(rxMessage.Data, out status, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.StatusResponse = status;
                                        mCommandStatus = WaitStatus.Success;
                                        if (mSecurityStatus != null) {
                                            mSecurityStatus.Update(status);
                                        }
                                    }

                                    break;
                                case XCP_COMMANDS.GET_COMM_MODE_INFO:
                                    XCPCommModeResponseData commModeData;
                                    result = XCPOnCANHelper.ValidateCommModeInfoResponse(rxMessage.Data, out commModeData, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.CommuncationModeResponse = commModeData;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO:
                                    XCPGetDAQProcessorInfoData processorInfo;
                                    result = XCPOnCANHelper.ValidateGetDAQProcessorInfoResponse(rxMessage.Data, out processorInfo, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.DaqProcessorInfoResponse = processorInfo;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO:
                                    XCPGetDAQResolutionInfoData resolutionInfo;
                                    result = XCPOnCANHelper.ValidateGetDAQResolutionInfoResponse(rxMessage.Data, out resolutionInfo, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.DaqResolutionInfoResponse = resolutionInfo;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.GET_SEED:
                                    XCPGetSeedResponseData seedData;
                                    result = XCPOnCANHelper.ValidateGetSeedResponse(rxMessage.Data, rxMessage.Length, out seedData, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.GetSeedResponse = seedData;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.UNLOCK:
                                    XCPKeyResponseData keyData;
                                    result = XCPOnCANHelper.ValidateUnlockResponse(rxMessage.Data, rxMessage.Length, out keyData, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.KeyResponse = keyData;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.SHORT_UPLOAD:
                                    XCPUploadResponseData uploadData;
                                    result = XCPOnCANHelper.ValidateUploadResponse(rxMessage.Data, mProtocolLayer.IsByteAddressed, out uploadData, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.UploadResponse = uploadData;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.CLEAR_DAQ_LIST:
                                    result = XCPOnCANHelper.ValidateClearDAQListResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.SET_DAQ_LIST_MODE:
                                    result = XCPOnCANHelper.ValidateSetDAQListModeResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.GET_DAQ_LIST_MODE:
                                    XCPGetDAQListModeResponseData daqListMode;
                                    result = XCPOnCANHelper.ValidateGetDAQListModeResponse(rxMessage.Data, out daqListMode, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                        mResponseData.DaqListModeResponse = daqListMode;
                                    }

                                    break;
                                case XCP_COMMANDS.SET_DAQ_PTR:
                                    result = XCPOnCANHelper.ValidateSetDAQPointerResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.WRITE_DAQ:
                                    result = XCPOnCANHelper.ValidateWriteDAQResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.START_STOP_DAQ_LIST:
                                    XCPStartStopDAQResponseData startStopDAQResponse;
                                    result = XCPOnCANHelper.ValidateStartStopDAQResponse(rxMessage.Data, out startStopDAQResponse, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mResponseData.DaqStartStopResponse = startStopDAQResponse;
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                case XCP_COMMANDS.SET_MTA:
                                    result = XCPOnCANHelper.ValidateSetMTAResponse(rxMessage.Data, out responseError);
                                    mCommandStatus = result == XCPResult.SUCCESS ? WaitStatus.Success : WaitStatus.Failed;
                                    break;
                                case XCP_COMMANDS.DOWNLOAD:
                                    result = XCPOnCANHelper.ValidateDownloadResponse(rxMessage.Data, out responseError);
                                    mCommandStatus = result == XCPResult.SUCCESS ? WaitStatus.Success : WaitStatus.Failed;
                                    break;
                                case XCP_COMMANDS.START_STOP_SYNCH:
                                    result = XCPOnCANHelper.ValidateStartStopDAQListSynchResponse(rxMessage.Data, out responseError);
                                    if (result != XCPResult.SUCCESS) {
                                        mCommandStatus = WaitStatus.Failed;
                                    }
                                    else {
                                        mCommandStatus = WaitStatus.Success;
                                    }

                                    break;
                                // A pending command with no case here counts as Failed, so the
                                // caller fails at once instead of waiting out its timeout.
                                default:
                                    mCommandStatus = WaitStatus.Failed;
                                    break;
                            }

                            // Releases the command thread blocked in Wait. The thread then reads
                            // mCommandStatus and mResponseData.
                            mCommandWaitHandle.Set();
                        }
                    }
                    else {
                        // With an empty queue the loop waits on the connection, with 1000 as the
                        // limit, instead of spinning, and then checks IsConnected again.
                        mNetConnection.WaitForCommandMessage(1000);
                    }
                }
            }
            catch (Exception e) {
                Debug.Assert(true, e.Message);
                Disconnect();
            }
        }

        /// <summary>
        /// Raises change notifications for the four properties that read the connection's sequence
        /// counters, so bound views refresh when those counters change.
        /// </summary>
        private void OnMessageOutOfSequenceChanged(Object sender, EventArgs e) {
            UpdateProperty("OutOfSequenceCounts");
            UpdateProperty("OutOfSequenceHasOccurred");
            UpdateProperty("ErrorSequenceCounter");
            UpdateProperty("ExpectedSequenceCounter");
        }

        /// <summary>
        /// Body of the DAQ task. It dequeues DAQ packets, finds active log messages with the same
        /// PID, and enqueues the payload with a timestamp chosen by mTimeStampMode. After
        /// cancellation it keeps draining until the connection's DAQ queue is empty, then clears
        /// mDaqLoggingActive.
        /// </summary>
        private void DaqProcessing() {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            XCPTcpIpMessage rxMessage;

            // The source is captured locally, so when StartDaqListProcessing replaces the field
            // this loop still watches the source that was current when it started.
            var token = mDaqCancellationTokenSource;
            mDaqLoggingActive = true;
            while (!token.IsCancellationRequested) {
                Int32 pid;
                // The 1000 passed to the dequeue makes each pass end periodically, so cancellation
                // is noticed even when no packets arrive. Non-DAQ packets are skipped.
                if (mNetConnection.TryDequeueDaqMessage(out rxMessage, 1000) && rxMessage.IsDAQPacket(out pid)) {
                    // A snapshot is iterated so that AddActiveLogMessage and
                    // RemoveActiveLogMessage can change the list on other threads while this loop
                    // runs. More than one message may share the PID, and each of them receives the
                    // packet.
                    foreach (XCPOnTcpIpLogMessage message in GetActiveLogMessagesSnapshot()) {
                        if (message.DAQPayload.PID == pid) {
                            // SYSTEM example: a packet stamped 2.5 s after mConnectionTime gives
                            // 25,000,000 ticks / 10,000 = 2500 ms. RELATIVE example: the fifth
                            // packet (4 already enqueued) with a 10 ms interval gets 40 ms.
                            switch (mTimeStampMode) {
                                case MotoSimTimeStampMode.SYSTEM:
                                    //Relative to the DAQ start time, based on the DateTime.Now.Ticks counter
                                    message.EnqueueDAQPacket((rxMessage.TimeStamp.Ticks - mConnectionTime.Ticks) / TimeSpan.TicksPerMillisecond,
                                                              rxMessage.Data, mReverseBytes);
                                    break;
                                case MotoSimTimeStampMode.RELATIVE:
                                    //Relative to the number of packets processed (this can be useful when analyzing log packets for dropped packet, the timestamp will
                                    //always appear to be a continuous stream based on the defined DAQ rate, therefore no packets dropped even if MotoHawk drops packets on the
                                    //CAN line.
                                    message.EnqueueDAQPacket(message.NumberOfElementsEnqueuedSinceLastCleared * message.Interval, rxMessage.Data, mReverseBytes);
                                    break;
                                default:
                                    //Default to system
                                    message.EnqueueDAQPacket((rxMessage.TimeStamp.Ticks - mConnectionTime.Ticks) / TimeSpan.TicksPerMillisecond,
                                                              rxMessage.Data, mReverseBytes);
                                    break;

                            }
                        }
                    }
                }
            }

            //Clear out any remaining messages in the queue
            while (mNetConnection.DaqMessageCount > 0) {
                // Drains the packets that were already queued when cancellation arrived, with the
                // same PID matching and timestamp rules, so none are left for the next session.
                Int32 pid;
                if (mNetConnection.TryDequeueDaqMessage(out rxMessage, 1000) && rxMessage.IsDAQPacket(out pid)) {
                    foreach (XCPOnTcpIpLogMessage message in GetActiveLogMessagesSnapshot()) {
                        if (message.DAQPayload.PID == pid) {
                            switch (mTimeStampMode) {
                                case MotoSimTimeStampMode.SYSTEM:
                                    //Relative to the DAQ start time, based on the DateTime.Now.Ticks counter
                                    message.EnqueueDAQPacket((rxMessage.TimeStamp.Ticks - mConnectionTime.Ticks) / TimeSpan.TicksPerMillisecond,
                                                              rxMessage.Data, mReverseBytes);
                                    break;
                                case MotoSimTimeStampMode.RELATIVE:
                                    //Relative to the number of packets processed (this can be useful when analyzing log packets for dropped packet, the timestamp will
                                    //always appear to be a continuous stream based on the defined DAQ rate, therefore no packets dropped even if MotoHawk drops packets on the
                                    //CAN line.
                                    message.EnqueueDAQPacket(message.NumberOfElementsEnqueuedSinceLastCleared * message.Interval, rxMessage.Data, mReverseBytes);
                                    break;
                                default:
                                    //Default to system
                                    message.EnqueueDAQPacket((rxMessage.TimeStamp.Ticks - mConnectionTime.Ticks) / TimeSpan.TicksPerMillisecond,
                                                              rxMessage.Data, mReverseBytes);
                                    break;

                            }
                        }
                    }
                }
            }

            // Cleared only after the drain, so IsDaqLoggingActive stays true until every queued
            // packet has been handled.
            mDaqLoggingActive = false;
        }

        /// <summary>
        /// Timer callback that polls each enabled on-demand message with SHORT_UPLOAD. Each upload
        /// goes through ShortUpload, which takes mSyncRoot, so polling waits for any command
        /// already running.
        /// </summary>
        private void OnDemandLogTimerTick(MultimediaTimer timer) {
            // Tick events are suppressed while uploads run and enabled again at the end, so a slow
            // pass of blocking uploads does not overlap with the next tick.
            timer.SuppressTickEvents = true;
            //Attempt to upload every message twice before ending the DAQ process
            foreach (XCPMessage msg in mOnDemandDynamicDAQList.DAQMessages) {
                if (msg.IsEnabled) {
                    // The || tries the second upload only when the first one fails, giving each
                    // message at most two attempts per tick.
                    if (!(ShortUpload(msg) || ShortUpload(msg))) {
                        Trace.TraceError("Failed to upload {0} at address 0x{1:X8}!", msg.Name, msg.Address);
                        msg.IsEnabled = false;
                        // After two failures the message is disabled and the rest of this pass is
                        // skipped, so later messages wait for the next tick.
                        break;
                    }
                    Trace.TraceInformation("Successful upload of {0} at address 0x{1:X8}.", msg.Name, msg.Address);
                }
            }
            timer.SuppressTickEvents = false;
        }

        /// <summary>
        /// Does nothing when the on-demand list is empty. The timer period is the rate multiplied
        /// by the list prescaler, for example 100 ms × 2 = 200 ms.
        /// </summary>
        public void StartOnDemandLogger() {
            if (mOnDemandDynamicDAQList.HasDAQMessages) {
                mOnDemandLogTimer.ChangeInterval(mOnDemandLogRate * mOnDemandDynamicDAQList.Prescalar);
                mOnDemandLogTimer.Start();
                mOnDemandDynamicDAQList.Status = DAQListStatus.Active;
                mOnDemandStartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Stops polling and marks the list inactive. Messages stay on the list for the next start.
        /// </summary>
        public void StopOnDemandLogger() {
            mOnDemandLogTimer.Stop();
            mOnDemandDynamicDAQList.Status = DAQListStatus.Inactive;
        }

        /// <summary>
        /// Cancels any earlier DAQ loop and starts a new long-running task with its own token
        /// source. The old loop drains its queue and exits independently of the new one.
        /// </summary>
        public void StartDaqListProcessing() {
            if (mDaqTask != null) {
                mDaqCancellationTokenSource.Cancel();
            }
            mDaqCancellationTokenSource = new CancellationTokenSource();
            mDaqTask = Task.Factory.StartNew(DaqProcessing, mDaqCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Cancels the DAQ loop and then asks the device to stop all DAQ lists at once.
        /// </summary>
        public void StopDaqListProcessing() {
            if(mDaqCancellationTokenSource != null) {
                mDaqCancellationTokenSource.Cancel();
            }
            // The loop sends at most three STOP_ALL requests: after failures the counter goes
            // 3→2→1→0, and the loop exits at 0.
            var retry = 3;

            while(!StartStopDAQListsSynch(StartStopDAQListSynchMode.StopAll, 1000)) {
                if(--retry <= 0) {
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the current event count as the new channel number, so five existing events give
        /// channel 5. When mDaq has no events, the common section's count is used.
        /// </summary>
        private ushort GetNextEventChannelNumber() {
            if (mDaq.Events.Count > 0) {
                return (ushort)mDaq.Events.Count;
            }

            return (ushort)mDevice.XCPCommon.DAQ.Events.Count;    //If the XCP on tcp/ip portion doesn't override events, pull from the common section.

        }

        /// <summary>
        /// The next list number is the count of lists in the chosen DAQ section.
        /// </summary>
        private ushort GetNextDAQListNumber() {
            return (ushort)mDaq.DAQListCount;
        }

        public Boolean TryGetXCPVariable(String name, out IXCPVariable variable) {
            return mDevice.TryGetXCPVariable(name, out variable);
        }

        /// <summary>
        /// Returns a cached message for (name, offset), or builds one from the device measurement
        /// and caches it. Blank names and unknown measurements give false with message null. The
        /// work runs under mSyncRoot, so it waits while a command is in progress.
        /// </summary>
        public Boolean TryGetLogMessage(String name, out XCPOnTcpIpLogMessage message, Int32 addressOffset = 0) {
            lock (mSyncRoot) {
                if (!String.IsNullOrWhiteSpace(name)) {
                    Measurement measurement;
                    if (mTcpIpLogMessages.TryGetValue(new KeyValuePair<String, Int32>(name, addressOffset), out message)) {
                        return true;
                    }

                    if (mDevice.Measurements.TryGetValue(name, out measurement)) {
                        XCPOnTcpIpLogMessage xmsg = new XCPOnTcpIpLogMessage(measurement, this, addressOffset);
                        // The new entry is keyed by measurement.Name, the name the measurement was
                        // found under.
                        mTcpIpLogMessages.Add(new KeyValuePair<String, Int32>(measurement.Name, addressOffset), xmsg);
                        message = xmsg;
                        return true;
                    }
                }

                message = null;
                return false;
            }
        }

        /// <summary>
        /// Moves a measurement onto the list with the given number. Any existing entry is removed
        /// first, so one message is never on two lists. When logAsVector is true, or the name is
        /// unknown, the call only removes it.
        /// </summary>
        public void AddActiveLogMessage(String name, Int32 listNumber, Int32 addressOffset = 0, Boolean logAsVector = false) {
            RemoveActiveLogMessage(name, addressOffset);
            XCPOnTcpIpLogMessage newMessage;
            // TryGetLogMessage returns the cached instance, so the same object is removed above
            // and then added here.
            if (TryGetLogMessage(name, out newMessage, addressOffset) && !logAsVector) {
                foreach (DynamicDAQList daqList in mDynamicDAQLists) {
                    if (daqList.ListNumber == listNumber) {
                        lock (mActiveLogMessages) {
                            // On-demand messages stay out of the active list because their values
                            // come from timer uploads, not from DAQ packets matched by PID.
                            if (!XCPExtensions.Contains(mActiveLogMessages, newMessage) && !IsOnDemandDAQList(daqList)) {
                                mActiveLogMessages.Add(newMessage);
                            }
                        }
                        // The message joins the matching DAQ list even when it was already on the
                        // active list.
                        daqList.AddLogMessage(newMessage);
                        // The active list is kept ordered by ODT, which fixes the order
                        // DaqProcessing visits it in.
                        SortActiveLogMessageList();
                        break;
                    }
                }
            }

            //Update log rates in PropertyGrids
            UpdateDAQLists();
        }

        /// <summary>
        /// Orders by ascending ODT, so a message in ODT 0 comes before one in ODT 1. The lock keeps
        /// the sort from overlapping a snapshot or an add.
        /// </summary>
        private void SortActiveLogMessageList() {
            lock (mActiveLogMessages) {
                mActiveLogMessages.Sort((msg1, msg2) => {
                    return msg1.DAQPayload.ODT.CompareTo(msg2.DAQPayload.ODT);
                });
            }
        }

        /// <summary>
        /// Copies the list under its lock. Readers then iterate the copy without holding the lock,
        /// so writers are not blocked for a whole DAQ pass.
        /// </summary>
        private XCPMessage[] GetActiveLogMessagesSnapshot() {
            lock (mActiveLogMessages) {
                return mActiveLogMessages.ToArray();
            }
        }

        /// <summary>
        /// Same path as any other list, using the on-demand list number, so AddActiveLogMessage
        /// keeps the message off the active DAQ list.
        /// </summary>
        public void AddToOnDemandDAQList(String name, Int32 addressOffset = 0) {
            AddActiveLogMessage(name, mOnDemandDynamicDAQList.ListNumber, addressOffset);
        }

        /// <summary>
        /// Returns false only when the name cannot be resolved to a log message. Otherwise the
        /// message is removed from the active list and from every DAQ list, and true is returned
        /// even if it was on none of them.
        /// </summary>
        public Boolean RemoveActiveLogMessage(String name, Int32 addressOffset = 0) {
            XCPOnTcpIpLogMessage message;
            if (TryGetLogMessage(name, out message, addressOffset)) {
                lock (mActiveLogMessages) {
                    mActiveLogMessages.Remove(message);
                }
                foreach (DynamicDAQList daqList in mDynamicDAQLists) {
                    daqList.RemoveLogMessage(message);
                }

                //Update log rates in PropertyGrids
                UpdateDAQLists();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks each DAQ list to raise change notifications for all its properties, so displayed
        /// log rates follow any add or remove.
        /// </summary>
        private void UpdateDAQLists() {
            foreach (DynamicDAQList daqList in mDynamicDAQLists) {
                daqList.UpdateAllProperties();
            }
        }

        /// <summary>
        /// Compared with Equals against the on-demand list; null gives false.
        /// </summary>
        public Boolean IsOnDemandDAQList(DynamicDAQList daqList) {
            return daqList != null ? mOnDemandDynamicDAQList.Equals(daqList) : false;
        }

        /// <summary>
        /// Closes any earlier session, opens the socket, starts the receive task, and sends
        /// CONNECT. It then sends GET_STATUS to create the security status. Any failure disconnects
        /// and returns false.
        /// </summary>
        public Boolean Connect(IPAddress address, Int32 port, XCP_CONNECTION_MODE mode = XCP_CONNECTION_MODE.NORMAL, Int32 timeout = 3000) {
            Disconnect(timeout);
            // Monitor is used instead of lock so the lock can be released before GetStatus on one
            // path and released early on each failure path.
            Monitor.Enter(mSyncRoot);

            if (mNetConnection.Connect(address, port, timeout)) {
                // The receive task has to be running before CONNECT goes out, otherwise nothing
                // would match the response and set the wait handle.
                mRxTask = Task.Factory.StartNew(ProcessCommands, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                mPendingCommand = XCP_COMMANDS.CONNECT;
                mCommandStatus = WaitStatus.Timeout;
                // Same preset order as every command: the status is set to Timeout and the handle
                // reset before sending, so only the reply to this CONNECT can complete the wait.
                mCommandWaitHandle.Reset();

                // The || chain stops at the first failure: a send failure, no signal within
                // timeout, or a response that is not Success.
                if (!mNetConnection.Send(XCPOnTcpIpHelper.GetConnectMessage(mMasterToSlaveCounter++, mode), timeout) ||
                    !mCommandWaitHandle.Wait(timeout) ||
                    mCommandStatus != WaitStatus.Success) {
                    mPendingCommand = null;
                    Disconnect(timeout);
                    Monitor.Exit(mSyncRoot);
                    return false;
                }

                // Released before GetStatus, which takes mSyncRoot itself.
                Monitor.Exit(mSyncRoot);

                //Get the status message to retrieve the security status
                XCPStatusResponseData status;
                // At this point mSecurityStatus may still be null or hold the previous session's
                // value. The receive task only updates it when it is non-null, and this line then
                // replaces it.
                if (!GetStatus(out status, timeout)) {
                    mPendingCommand = null;
                    Disconnect(timeout);
                    return false;
                }

                mSecurityStatus = new XcpSecurityStatus(status);
                return true;
            }
            else {
                Monitor.Exit(mSyncRoot);
                return false;
            }
        }

        /// <summary>
        /// Overload that runs the callback with the CONNECT response only when the connection
        /// succeeds, on the thread that called Connect.
        /// </summary>
        public Boolean Connect(IPAddress address, Int32 port, EventHandler<XCPConnectionEventArgs> onSuccessfulConnection, XCP_CONNECTION_MODE mode = XCP_CONNECTION_MODE.NORMAL, Int32 timeout = 3000) {
            // The callback runs only on a successful connect, on the calling thread.
            Boolean result = Connect(address, port, mode, timeout);
            if (result && onSuccessfulConnection != null) {
                onSuccessfulConnection(this, new XCPConnectionEventArgs(mResponseData.ConnectionResponse));
            }
            return result;
        }



        /// <summary>
        /// Sends DISCONNECT when connected, but closes the socket whatever the device answers. The
        /// return value comes only from closing the connection.
        /// </summary>
        public Boolean Disconnect(Int32 timeout = 3000) {
            lock (mSyncRoot) {
                if (IsConnected) {
                    mPendingCommand = XCP_COMMANDS.DISCONNECT;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (!mNetConnection.Send(XCPOnTcpIpHelper.GetDisconnectMessage(mMasterToSlaveCounter++), timeout) ||
                        !mCommandWaitHandle.Wait(timeout) ||
                        mCommandStatus != WaitStatus.Success) {
                        mPendingCommand = null;
                    }
                }

                // Once this runs, IsConnected turns false and the receive loop in ProcessCommands
                // ends.
                return mNetConnection.Disconnect(timeout);
            }
        }

        /// <summary>
        /// Sends SYNCH. The receive task counts the ERR_CMD_SYNCH error reply as Success, so that
        /// reply returns true.
        /// </summary>
        public Boolean Synch(Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.SYNCH;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetSynchMessage(mMasterToSlaveCounter++), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the latest GET_STATUS data. On failure, or when not connected, status is a
        /// default-constructed value and the result is false. A successful reply also updates
        /// mSecurityStatus in the receive task.
        /// </summary>
        public Boolean GetStatus(out XCPStatusResponseData status, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.GET_STATUS;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetStatusMessage(mMasterToSlaveCounter++), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        status = mResponseData.StatusResponse;
                        return true;
                    }

                    mPendingCommand = null;
                }

                // The out parameter must be assigned on every path, so failures hand back an empty
                // struct.
                status = new XCPStatusResponseData();
                return false;
            }
            else {
                status = new XCPStatusResponseData();
                return false;
            }
        }

        /// <summary>
        /// Reads the communication-mode info. On failure or when not connected, the result is false
        /// with a default-constructed info.
        /// </summary>
        public Boolean GetCommunicationMode(out XCPCommModeResponseData info, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.GET_COMM_MODE_INFO;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetCommModeInfoMessage(mMasterToSlaveCounter++), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        info = mResponseData.CommuncationModeResponse;
                        return true;
                    }

                    mPendingCommand = null;
                }

                info = new XCPCommModeResponseData();
                return false;
            }
            else {
                info = new XCPCommModeResponseData();
                return false;
            }
        }

        /// <summary>
        /// Reads DAQ processor info. On failure or when not connected, the result is false with a
        /// default-constructed info.
        /// </summary>
        public Boolean GetDaqProcessorInfo(out XCPGetDAQProcessorInfoData info, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.GET_DAQ_PROCESSOR_INFO;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetDAQProcessorInfoMessage(mMasterToSlaveCounter++), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        info = mResponseData.DaqProcessorInfoResponse;
                        return true;
                    }

                    mPendingCommand = null;
                }

                info = new XCPGetDAQProcessorInfoData();
                return false;
            }
            else {
                info = new XCPGetDAQProcessorInfoData();
                return false;
            }
        }

        /// <summary>
        /// Reads DAQ resolution info. On failure or when not connected, the result is false with a
        /// default-constructed info.
        /// </summary>
        public Boolean GetDaqResolutionInfo(out XCPGetDAQResolutionInfoData info, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.GET_DAQ_RESOLUTION_INFO;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetDAQResolutionInfoMessage(mMasterToSlaveCounter++), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        info = mResponseData.DaqResolutionInfoResponse;
                        return true;
                    }

                    mPendingCommand = null;
                }

                info = new XCPGetDAQResolutionInfoData();
                return false;
            }
            else {
                info = new XCPGetDAQResolutionInfoData();
                return false;
            }
        }

        /// <summary>
        /// Reads the mode of one DAQ list. The list number is encoded in the protocol layer's byte
        /// order.
        /// </summary>
        public Boolean GetDaqListMode(Int32 listNumber, out XCPGetDAQListModeResponseData info, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.GET_DAQ_LIST_MODE;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetGetDAQListModeMessage(mMasterToSlaveCounter++, listNumber, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        info = mResponseData.DaqListModeResponse;
                        return true;
                    }

                    mPendingCommand = null;
                }

                info = new XCPGetDAQListModeResponseData();
                return false;
            }
            else {
                info = new XCPGetDAQListModeResponseData();
                return false;
            }
        }

        /// <summary>
        /// Unlocks one privilege. It checks the connection and the security DLL path, gets the full
        /// seed, computes the key from the DLL (from the password when one is given, otherwise from
        /// the seed alone), sends the key, then refreshes the security status. Every failure is
        /// thrown inside and turned into false with error set to the exception message.
        /// </summary>
        public Boolean Unlock(XCPSecurityPrivilege privilege, String securityDll, out String error, String password = null, Int32 securityLevel = 8, Int32 timeout = 1000) {
            try {
                if (!IsConnected) {
                    throw new Exception("Connection Not Available!");
                }

                // A missing or blank path fails before anything is sent to the device.
                if (String.IsNullOrWhiteSpace(securityDll) || !File.Exists(securityDll)) {
                    throw new FileNotFoundException("Invalid security dll file path!", securityDll);
                }

                //Acquire seed
                Byte[] seed;
                // GetSeed may take several GET_SEED round trips for a long seed. An empty seed
                // means the device needs no key.
                if (!GetSeed(out seed, privilege, timeout)) {
                    throw new Exception("Failed to acquire seed!");
                }

                //Calculate key
                Byte[] key;
                XCPSecurityDll xcpSecurityDll = new XCPSecurityDll(securityDll);
                // A non-empty password selects the password-based calculation, which also takes
                // securityLevel, cast to a Byte.
                if (!String.IsNullOrEmpty(password)) {
                    if (!xcpSecurityDll.CalculateKeyFromPassword(privilege, seed, (Byte)securityLevel, password, out key, out error)) {
                        throw new Exception(String.Format("Failed to calculate key from security dll: {0}", error));
                    }
                }
                else {
                    if (!xcpSecurityDll.CalculateKeyFromSeed(privilege, seed, out key, out error)) {
                        throw new Exception(String.Format("Failed to calculate key from security dll: {0}", error));
                    }
                }

                //Send key
                if (!GetKeyResponse(privilege, key, timeout)) {
                    // GetKeyResponse makes up to three full attempts before this path is taken.
                    throw new Exception("Key authentication failed!");
                }

                XCPStatusResponseData status;
                // Uses the default 1000 ms timeout. When this GetStatus fails, Unlock still
                // returns true with the earlier security status unchanged.
                if (GetStatus(out status)) {
                    mSecurityStatus.Update(status);
                }

                error = null;
                return true;
            }
            catch (Exception e) {
                // Whatever failed, the message ends up in error, so callers can show the reason
                // without catching anything.
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets the seed, over more than one GET_SEED if needed, while holding mSyncRoot for the
        /// whole exchange. The first reply gives the total seed length; later replies give the
        /// bytes still remaining.
        /// </summary>
        private Boolean GetSeed(out Byte[] seed, XCPSecurityPrivilege privilege, Int32 timeout = 1000) {
            lock (mSyncRoot) {
                seed = null;
                mPendingCommand = XCP_COMMANDS.GET_SEED;
                mCommandStatus = WaitStatus.Timeout;
                mCommandWaitHandle.Reset();

                if (mNetConnection.Send(XCPOnTcpIpHelper.GetSeedMessage(mMasterToSlaveCounter++, SeedMode.FirstPartOfSeed, privilege), timeout) &&
                    mCommandWaitHandle.Wait(timeout) &&
                    mCommandStatus == WaitStatus.Success) {
                    // A total length of 0 means the device needs no key, shown by returning an
                    // empty array.
                    if (mResponseData.GetSeedResponse.TotalLengthOfSeedOrRemainingBytes == 0) {
                        //Seed not required
                        seed = new Byte[0];
                        return true;
                    }

                    // The array is sized from the first reply's total. Its bytes go to offset 0,
                    // and Count is taken as the number of bytes carried. Example: total 10 with 6
                    // carried gives remaining 4 and totalCount 6.
                    seed = new Byte[mResponseData.GetSeedResponse.TotalLengthOfSeedOrRemainingBytes];
                    mResponseData.GetSeedResponse.CopyTo(seed, 0);
                    Int32 remaining = mResponseData.GetSeedResponse.TotalLengthOfSeedOrRemainingBytes - mResponseData.GetSeedResponse.Count;
                    Int32 totalCount = seed.Length - remaining;

                    // Continuing the example: the next reply reports 4 remaining and carries 4,
                    // which are copied at offset 6. That gives remaining 0 and ends the loop.
                    while (remaining > 0) {
                        // Each further request asks for the remaining part and goes through the
                        // same preset, reset, send and wait steps.
                        mPendingCommand = XCP_COMMANDS.GET_SEED;
                        mCommandStatus = WaitStatus.Timeout;
                        mCommandWaitHandle.Reset();
                        if (!mNetConnection.Send(XCPOnTcpIpHelper.GetSeedMessage(mMasterToSlaveCounter++, SeedMode.RemainingPartOfSeed, privilege), timeout) ||
                            !mCommandWaitHandle.Wait(timeout) ||
                            mCommandStatus != WaitStatus.Success) {
                            return false;
                        }
                        else {
                            mResponseData.GetSeedResponse.CopyTo(seed, totalCount);
                            remaining = mResponseData.GetSeedResponse.TotalLengthOfSeedOrRemainingBytes - mResponseData.GetSeedResponse.Count;
                            totalCount = seed.Length - remaining;
                        }
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sends the key in chunks sized to MaxCTO, and the whole key is sent again on failure, up
        /// to three times. It succeeds only when the last chunk is accepted and the reply shows the
        /// requested privilege unlocked.
        /// </summary>
        private Boolean GetKeyResponse(XCPSecurityPrivilege privilege, Byte[] key, Int32 timeout = 1000) {
            lock (mSyncRoot) {
                // The post-decrement allows exactly three passes: 3, 2 and 1 pass the check, and 0
                // stops the loop.
                Int32 retry = 3;
                while (retry-- > 0) {
                    // Each attempt resends the key from its first byte. GetUnlockMessage lowers
                    // remaining through ref as it packs each chunk.
                    Int32 remaining = key.Length;
                    while (remaining > 0) {
                        mPendingCommand = XCP_COMMANDS.UNLOCK;
                        mCommandStatus = WaitStatus.Timeout;
                        mCommandWaitHandle.Reset();

                        if (!mNetConnection.Send(XCPOnTcpIpHelper.GetUnlockMessage(mMasterToSlaveCounter++, ref remaining, key, (Int32)mProtocolLayer.MaxCTO), timeout) ||
                            !mCommandWaitHandle.Wait(timeout) ||
                            mCommandStatus != WaitStatus.Success) {
                            // A send failure, a timeout or a negative reply ends this attempt
                            // early.
                            break;
                        }
                        else {
                            // Only the reply to the final chunk decides the result. If the
                            // privilege is still locked, the inner loop ends because remaining is
                            // 0, and the next attempt starts.
                            if (remaining <= 0 && mResponseData.KeyResponse.IsResourceUnlocked(privilege)) {
                                return true;
                            }
                        }
                    }

                    // A short pause separates the attempts.
                    Thread.Sleep(1);
                }

                return false;
            }
        }

        /// <summary>
        /// Binds a DAQ list to an event channel with a prescaler and priority. Multi-byte fields
        /// follow the protocol layer's byte order.
        /// </summary>
        public Boolean SetDaqListMode(Int32 listNumber, DAQListMode mode, Int32 eventChannel, Int32 priority = 0, Int32 txRatePrescalar = 1, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.SET_DAQ_LIST_MODE;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    // The argument order given to the message builder differs from this method's
                    // parameter order.
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetSetDAQListModeMessage(
                        mMasterToSlaveCounter++, mode, listNumber, eventChannel, txRatePrescalar, priority, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the configuration of one DAQ list on the device; true only on a positive reply.
        /// </summary>
        public Boolean ClearDaqList(Int32 listNumber, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.CLEAR_DAQ_LIST;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetClearDAQListConfigurationMessage(mMasterToSlaveCounter++, listNumber, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Points the device's DAQ write pointer at one entry of one ODT of a list. WriteDAQ calls
        /// that follow then fill entries starting from this position.
        /// </summary>
        public Boolean SetDAQPointer(Int32 listNumber, Int32 odtNumber, Int32 odtEntryNumber, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.SET_DAQ_PTR;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetSetDAQPointerMessage(
                        mMasterToSlaveCounter++, listNumber, odtNumber, odtEntryNumber, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes one ODT entry (bit offset, size, address extension, address) at the position set
        /// by SetDAQPointer.
        /// </summary>
        public Boolean WriteDAQ(Int32 bitOffset, Int32 size, Int32 addressExtension, Int32 address, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.WRITE_DAQ;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetWriteDAQMessage(
                        mMasterToSlaveCounter++, bitOffset, size, addressExtension, address, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts, stops or selects one DAQ list according to mode. A successful reply is also
        /// stored in mResponseData.DaqStartStopResponse.
        /// </summary>
        public Boolean StartStopDAQList(StartStopDAQListMode mode, Int32 listNumber, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.START_STOP_DAQ_LIST;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetStartStopDAQListMessage(mMasterToSlaveCounter++, mode, listNumber, mProtocolLayer.IsLittleEndian), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts or stops DAQ lists together. StopDaqListProcessing uses StopAll here with up to
        /// three attempts.
        /// </summary>
        public Boolean StartStopDAQListsSynch(StartStopDAQListSynchMode mode, Int32 timeout = 1000) {
            if (IsConnected) {
                lock (mSyncRoot) {
                    mPendingCommand = XCP_COMMANDS.START_STOP_SYNCH;
                    mCommandStatus = WaitStatus.Timeout;
                    mCommandWaitHandle.Reset();
                    if (mNetConnection.Send(XCPOnTcpIpHelper.GetStartStopDAQListSynchMessage(mMasterToSlaveCounter++, mode), timeout) &&
                        mCommandWaitHandle.Wait(timeout) &&
                        mCommandStatus == WaitStatus.Success) {
                        return true;
                    }

                    mPendingCommand = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads one value with SHORT_UPLOAD and enqueues it on the message. Element count and
        /// address extension are cast to Byte for the request. Unlike the other commands, it does
        /// not check IsConnected first.
        /// </summary>
        public Boolean ShortUpload(XCPMessage source, Int32 timeout = 1000) {
            lock (mSyncRoot) {
                mPendingCommand = XCP_COMMANDS.SHORT_UPLOAD;
                mCommandStatus = WaitStatus.Timeout;
                mCommandWaitHandle.Reset();
                if (mNetConnection.Send(XCPOnTcpIpHelper.GetShortUploadMessage(mMasterToSlaveCounter++, (Byte)source.NumberOfDataElements, (Byte)source.AddressExtension, source.Address, mReverseBytes), timeout) &&
                    mCommandWaitHandle.Wait(timeout) &&
                    mCommandStatus == WaitStatus.Success) {
                    // The timestamp is the response time minus mConnectionTime, so a reply 1.5 s
                    // after connection is stored at 1500 ms.
                    source.EnqueueUploadPacket(new XCPDataPacket((Int64)mResponseData.LastResponseTimeStamp.Subtract(mConnectionTime).TotalMilliseconds, mResponseData.UploadResponse));
                    return true;
                }

                mPendingCommand = null;
            }

            return false;
        }

        /// <summary>
        /// SET_MTA to the message's address, then DOWNLOAD of the data; each waits for its
        /// positive response.
        /// </summary>
        public Boolean SetMemoryTransferAddressAndDownload(XCPMessage source, Byte[] data, Int32 timeout = 1000) {
            // The && means DOWNLOAD is sent only after SET_MTA succeeds. The whole data array is
            // sent in one DOWNLOAD, with its length taken from data.Length.
            return SendAndWait(XCP_COMMANDS.SET_MTA, XCPOnCANHelper.GetSetMTAMessage(source.Address, source.AddressExtension, mProtocolLayer.IsLittleEndian), timeout) &&
                   SendAndWait(XCP_COMMANDS.DOWNLOAD, XCPOnCANHelper.GetDownloadByteAddressingMessage(data.Length, data), timeout);
        }

        /// <summary>
        /// Explicit interface version that calls the public method with its default 1000 ms
        /// timeout.
        /// </summary>
        Boolean IXCPDriver.SetMemoryTransferAddressAndDownload(XCPMessage source, Byte[] data) {
            return SetMemoryTransferAddressAndDownload(source, data);
        }

        /// <summary>
        /// Shared send-and-wait for a prebuilt raw packet. The packet is wrapped with the next
        /// counter value and goes through the same preset, reset, send and wait steps as the other
        /// commands.
        /// </summary>
        private Boolean SendAndWait(XCP_COMMANDS command, Byte[] packet, Int32 timeout) {
            lock (mSyncRoot) {
                mPendingCommand = command;
                mCommandStatus = WaitStatus.Timeout;
                mCommandWaitHandle.Reset();
                if (mNetConnection.Send(new XCPTcpIpMessage(mMasterToSlaveCounter++, packet), timeout) &&
                    mCommandWaitHandle.Wait(timeout) &&
                    mCommandStatus == WaitStatus.Success) {
                    return true;
                }

                mPendingCommand = null;
            }

            return false;
        }

        /// <summary>
        /// Moves the time origin to now. DAQ packets in SYSTEM mode and later uploads are then
        /// measured from this point.
        /// </summary>
        public void ResetConnectionTimeStamp() {
            mConnectionTime = DateTime.Now;
        }

        /// <summary>
        /// Passes through to the connection, which fills the caller's statistics struct in place.
        /// </summary>
        public void UpdateStatistics(ref NetConnectionStatistics statistics) {
            mNetConnection.UpdateStatistics(ref statistics);
        }

        public void ResetStatistics() {
            mNetConnection.ResetStatistics();
        }

        #region INotifyPropertyChanged Events
        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        private void UpdateProperty(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
