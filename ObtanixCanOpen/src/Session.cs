/*
 * Tracks one remote CANopen node over a Connection and reports its identity and connection state.
 * The constructor opens a connection and chains SDO uploads: vendor id, then serial number, then
 * manufacturer software version, with each callback sending the next request. Once the node is
 * identified, the session obtains a SID document, either a NullSidDocument or one that outside
 * code assigns after SidRequested. That assignment raises Connected. A single-shot timer re-reads
 * vendor id and serial number to catch a swapped device, and a mismatch aborts and disposes the
 * session. On communication failure the connection is rebuilt and the identity chain runs again,
 * this time ending in Connected or a SID search instead of a version read.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Can;
using Timer = System.Timers.Timer;

namespace Obtanix.CanOpen
{
    internal sealed class Session : ISession, INotifyPropertyChanged
    {
        /// <summary>
        /// Object addresses passed to SdoUpload for the identity reads.
        /// </summary>
        private const uint VendorIdMultiplexor = 0x101801;
        private const uint SerialNumberMultiplexor = 0x101804;
        private const uint MfctrSwVerMultiplexor = 0x100A00;
        /// <summary>
        /// When the node reports this vendor id, ApplicationId leaves out the vendor prefix.
        /// </summary>
        private const uint ObtanixVendorId = 0x170;
        private const int ExchangePriority = 250;
        /// <summary>
        /// Milliseconds between the end of one identity check and the next. The timer is
        /// single-shot and is restarted after each serial number read.
        /// </summary>
        private const int IdentityCheckInterval = 2000;
        private const int DefaultSecurityLevel = 0;

        /// <summary>
        /// Used as the timer's SynchronizingObject and for BeginInvoke in SearchForSid, so timer
        /// callbacks and SID requests run on its thread.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly ICanChannel _channel;
        private readonly uint _remoteNodeId;
        private readonly Timer _identityCheckTimer;
        /// <summary>
        /// When false, SearchForSid assigns a NullSidDocument itself instead of raising
        /// SidRequested.
        /// </summary>
        private readonly bool _interfaceDescriptoinRequired;
        
        private ISidDocument _sidDocument;
        /// <summary>
        /// Null until the first successful read. Later reads are compared against it, and a
        /// different value aborts the session.
        /// </summary>
        private uint? _vendorId;
        private uint? _serialNumber;
        /// <summary>
        /// Null means the version has not been read yet. SerialNumberReceived uses this to tell
        /// first identification apart from a reconnect or a routine check.
        /// </summary>
        private string _mfctrSwVer;
        /// <summary>
        /// Replaced by each Connect and set to null by Disconnect.
        /// </summary>
        private Connection _connection;
        /// <summary>
        /// Resends from connections already disposed. CommunicationStatistics adds the current
        /// connection's count to this total.
        /// </summary>
        private int _communicationErrorCount;
        private readonly TimeSpan _timeout;
        private SessionConnectedDelegate _connected;
        private ISecurity _security;

        private Status _status = new Status(Status.SessionStatus.Disconnected);

        public Session(uint remoteNodeId, ICanChannel channel, bool interfaceDescriptoinRequired,
            ISynchronizeInvoke synchronizingObject, TimeSpan timeout)
        {
            _remoteNodeId = remoteNodeId;
            Identifier = remoteNodeId.ToString();
            _channel = channel;
            _interfaceDescriptoinRequired = interfaceDescriptoinRequired;
            _synchronizingObject = synchronizingObject;
            _identityCheckTimer = CreateTimer(IdentityCheckInterval, IdentityCheckTimerElapsed);
            _timeout = timeout;
            // The vendor id request is queued before the constructor returns, so its result always
            // arrives through a callback after the caller has had a chance to subscribe.
            Connect();
        }

        public void Dispose()
        {
            // Once the status is Disposed, further calls do nothing. This includes the call Abort
            // makes.
            if (IsDisposed)
            {
                return;
            }
            // Clearing the identity raises PropertyChanged for DeviceId, DeviceNetworkId and
            // ApplicationId while subscribers are still attached.
            VendorId = null;
            MfctrSwVer = null;
            SerialNumber = null;
            Disconnect();
            SetStatus(Status.SessionStatus.Disposed);
            if (_sidDocument != null)
            {
                _sidDocument.Dispose();
            }
            if (Disposed != null)
            {
                // Disposed is raised before ClearAllDelegates, so its handlers still run.
                Disposed(this);
            }
            _identityCheckTimer.Dispose();
            ClearAllDelegates();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region These methods are just here for debugging

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return DeviceNetworkId;
        }

        #endregion // methods just here for debugging

        public event SessionConnectedDelegate Connected
        {
            add
            {
                // A handler added while already connected is called at once with reconnected
                // false, and only that handler is called. Late subscribers therefore still learn
                // the state.
                _connected += value;
                if (IsConnected)
                {
                    value(this, false);
                }
            }
            remove { _connected -= value; }
        }

        public event Action<ISession> Reconnecting;
        public event Action<ISession> SidRequested;
        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;

        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        // Properties

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// <para>Used for locating network nodes on the GAI interface.</para>
        /// <para>For CANopen sessions, this is the remote node identifier.</para>
        /// </summary>
        public string Identifier { get; private set; }

        private uint? VendorId
        {
            set
            {
                // Notifies only on a real change. DeviceId, DeviceNetworkId and ApplicationId are
                // all derived from this value.
                if (value != _vendorId)
                {
                    _vendorId = value;
                    NotifyPropertyChanged("DeviceId");
                    NotifyPropertyChanged("DeviceNetworkId");
                    NotifyPropertyChanged("ApplicationId");
                }
            }
        }

        private uint? SerialNumber
        {
            set
            {
                if (value != _serialNumber)
                {
                    _serialNumber = value;
                    NotifyPropertyChanged("DeviceId");
                    NotifyPropertyChanged("DeviceNetworkId");
                }
            }
        }

        private string MfctrSwVer
        {
            set
            {
                if (value != _mfctrSwVer)
                {
                    _mfctrSwVer = value;
                    NotifyPropertyChanged("ApplicationId");
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return (_status.IsConnectedStatus);
            }
        }

        public bool IsDisposed
        {
            get
            {
                return (_status.IsDisposedStatus);
            }
        }

        public bool IsLoggedInWithCredentials
        {
            get
            {
                return _security != null && _security.IsLoggedInWithCredentials;
            }
        }

        /// <summary>
        /// Identifies the control, but doesn't include communication details.
        /// </summary>
        public string DeviceId
        {
            get
            {
                // A null part concatenates as empty text. For example, vendor 42 and serial 7 give
                // "42-7", and nothing read yet gives "-".
                return _vendorId + "-" + _serialNumber;
            }
        }

        public string DeviceNetworkId
        {
            get
            {
                // For example, "42-7" on node 5 gives "42-7-5".
                return DeviceId + "-" + _remoteNodeId;
            }
        }

        public ApplicationIdentifier ApplicationId
        {
            get
            {
                if (_vendorId == null)
                {
                    return new ApplicationIdentifier(string.Empty, string.Empty);
                }
                // For example, vendor 42 with version "1.2" gives "42-1.2". The built-in vendor id
                // gives just "1.2".
                var comboID = (_vendorId.Equals(ObtanixVendorId)) ? _mfctrSwVer : _vendorId + "-" + _mfctrSwVer;
                // IMPORTANT: The file extension _must_ be ".sid", because a Mocked SID Document Provider
                // uses it to determine the file type and copies it into the search directory.
                return new ApplicationIdentifier(comboID, ".sid");
            }
        }

        public ISidDocument SidDocument
        {
            get
            {
                return _sidDocument;
            }
            set
            {
                // The document can be assigned only while none is set, and its identifier must
                // match the current ApplicationId. The assignment completes the connection
                // sequence.
                if (_sidDocument != null || !value.Identifier.Equals(ApplicationId))
                {
                    throw new InvalidOperationException("Invalid SID Document assignment");
                }
                _sidDocument = value;
                SignalConnected();
            }
        }

        public ISecurity Security
        {
            get
            {
                return _security;
            }
        }

        public void CreateSecurity()
        {
            // DASecurity is built only for a SID that supports security with DataAccess
            // authentication. Otherwise the field is null, and AuthorizedAt then grants every
            // level.
            var isDASecuritySupported = SidDocument != null && SidDocument.SupportsServlinkSecurity &&
                                        SidDocument.SecurityDescriptor.ServlinkAuthenticationType ==
                                        SecurityDescriptor.AuthenticationTypes.DataAccess;
            _security = (isDASecuritySupported) ? new DASecurity(this, _synchronizingObject) : null;
        }

        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return _synchronizingObject;
            }
        }

        #region Statistics

        public string CommunicationStatistics
        {
            get
            {
                // For example, 3 resends on earlier connections plus 2 on the current one gives a
                // total of 5 and "Retries 2". This reads _connection directly.
                int errorCount = _communicationErrorCount + _connection.Resends;
                return String.Concat(DeviceNetworkId, ":\n", "  Communication Errors Total: ", errorCount,
                    "\n", "  Errors for this connection:\n", "    Retries ",
                    _connection.Resends);
            }
        }

        #endregion // Statistics

        #region IO Locking

        public IDisposable LockIO(Action lockIOFinished, Action<String> lockIOFailed)
        {
            throw new NotSupportedException("Native Lock I/O does not exist for CanOpen.");
        }

        #endregion

        #region Reset

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            // The callback runs synchronously with Unsupported.
            resetFinished(SessionRequestResult.Unsupported);
        }

        #endregion

        #region GetRunStatus

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.Unsupported, true);
        }

        #endregion

        #region Feature Support

        public bool SupportsSecurityLogIn
        {
            get
            {
                return _sidDocument != null && _sidDocument.SupportsServlinkSecurity;
            }
        }

        public bool SupportsSaveValues
        {
            get
            {
                return false;
            }
        }

        public bool SupportsLockIO
        {
            get
            {
                return false;
            }
        }

        #endregion // Feature Support

        public bool AuthorizedAt(int level)
        {
            // With no security object, every level is authorized.
            return _security == null || _security.AuthorizedAt(level);
        }

        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<String> failed)
        {
            return false;
        }

        public Connection Connection
        {
            get { return _connection; }
        }

        public uint RemoteNodeId
        {
            get { return _remoteNodeId; }
        }

        public Status Status
        {
            get { return _status; }
        }

        // Private Methods

        private void SetStatus(Status.SessionStatus status)
        {
            // Notifies only when the new status differs from the current one.
            Status newStatus = new Status(status, 0);
            if (!_status.Equals(newStatus))
            {
                _status = newStatus;
                NotifyPropertyChanged("Status");
            }
        }

        private Timer CreateTimer(double interval, ElapsedEventHandler elapsedDelegate)
        {
            // With AutoReset false, each Start gives exactly one Elapsed. The SynchronizingObject
            // marshals that event onto the session's thread.
            var timer = new Timer(interval)
                              {
                                  SynchronizingObject = _synchronizingObject,
                                  AutoReset = false,
                              };
            timer.Elapsed += elapsedDelegate;
            return timer;
        }

        private void Connect()
        {
            _connection = new Connection(_remoteNodeId, _channel, _synchronizingObject, _timeout);
            // The failure handler is attached before the first send, so a failure of that send
            // triggers a reconnect.
            _connection.CommunicationFailed += CommunicationFailed;
            _connection.Send(new SdoUpload(VendorIdMultiplexor, VendorIdReceived), ExchangePriority);
        }

        private void VendorIdReceived(IMessageExchange exchange, DataStream dataStream)
        {
            // Ignores replies that arrive after the session disposed this connection or replaced
            // it on reconnect.
            if (_connection == null || _connection.IsDisposed)
            {
                return;
            }
            if (!exchange.DidSucceed)
            {
                Trace.WriteLine("Error: Vendor Id read on node " + _remoteNodeId + " failed");
                Abort();
            }
            else
            {
                try
                {
                    var vendorId = dataStream.ReadUInt32();
                    // A vendor id that differs from the one already known means a different device
                    // answers at this node. DeviceIdentityChanged is raised, then the session is
                    // aborted.
                    if (_vendorId.HasValue && !vendorId.Equals(_vendorId))
                    {
                        Trace.WriteLine("ControlID changed. Was: " + _vendorId + ", changed to: " + vendorId + ".");
                        if (DeviceIdentityChanged != null)
                        {
                            DeviceIdentityChanged(this);
                        }
                        Abort();
                        return;
                    }
                    VendorId = vendorId;
                    // The serial number read is chained from here, so it always follows a
                    // successful vendor id read.
                    _connection.Send(new SdoUpload(SerialNumberMultiplexor, SerialNumberReceived), ExchangePriority);
                }
                catch (Exception)
                {
                    Abort();
                }
            }
        }

        private void SerialNumberReceived(IMessageExchange exchange, DataStream dataStream)
        {
            if (_connection == null || _connection.IsDisposed)
            {
                return;
            }
            try
            {
                uint serialNumber;
                if (!exchange.DidSucceed)
                {
                    // The Serial Number SDO Upload fails on the Mystic V4 development units.
                    Trace.WriteLine("Serial number read on node " + _remoteNodeId + " failed");
                    // A failed read counts as serial 0. Later failed reads give 0 again, so the
                    // identity comparison stays stable.
                    serialNumber = 0;
                }
                else
                {
                    serialNumber = dataStream.ReadUInt32();
                }
                if (_serialNumber.HasValue && !serialNumber.Equals(_serialNumber))
                {
                    Abort();
                    return;
                }
                SerialNumber = serialNumber;
                // Restarting the timer after every serial read keeps the identity check running
                // for the session's lifetime.
                _identityCheckTimer.Start();
                // Three cases follow. With no version yet, this is first identification. With a
                // version and Reconnecting status, the connection is restored. With a version and
                // no reconnect, this was a routine identity check and nothing more is done.
                if (_mfctrSwVer == null)
                {
                    SignalIdentifyingDevice();
                    _connection.Send(new SdoUpload(MfctrSwVerMultiplexor, MfctrSwVerReceived), ExchangePriority);
                }
                else if (_status.IsReconnectingStatus)
                {
                    if (_sidDocument == null)
                    {
                        SearchForSid();
                    }
                    else
                    {
                        SignalConnected();
                    }
                }
            }
            catch (Exception)
            {
                Abort();
            }
        }

        private void IdentityCheckTimerElapsed(object source, ElapsedEventArgs args)
        {
            if (_connection == null || _connection.IsDisposed)
            {
                return;
            }
            // A pending exchange postpones the check by one more interval instead of queuing
            // another identity read.
            if (_connection.HasPendingExchanges)
            {
                _identityCheckTimer.Start();
            }
            else
            {
                _connection.Send(new SdoUpload(VendorIdMultiplexor, VendorIdReceived), ExchangePriority);
            }
        }

        private void MfctrSwVerReceived(IMessageExchange exchange, DataStream dataStream)
        {
            if (_connection == null || _connection.IsDisposed)
            {
                return;
            }
            if (exchange.DidSucceed)
            {
                try
                {
                    // A decode exception while reading the version aborts the session.
                    MfctrSwVer = dataStream.ReadString(System.Text.Encoding.ASCII);
                    Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId + " with a manufacturer software version of " + _mfctrSwVer);
                }
                catch
                {
                    Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId + " failed");
                    Abort();
                    return;
                }
            }
            else
            {
                Trace.WriteLine("Mfctr SW Ver read on node " + _remoteNodeId + " failed");
                // The fallback keeps ApplicationId unique per device. For example, vendor 42,
                // serial 7 on node 5 gives "CANopen-42-7-5".
                MfctrSwVer = "CANopen-" + DeviceNetworkId;
            }
            // Clearing the document here lets the SidDocument setter accept a new assignment.
            _sidDocument = null;
            SearchForSid();
        }

        private void SearchForSid()
        {
            SignalSearchingForSid();
            // The work is deferred through BeginInvoke, so the status change is published before
            // SidRequested handlers or the NullSidDocument assignment run.
            _synchronizingObject.BeginInvoke((Action) (() =>
                                                          {
                                                              if (!_interfaceDescriptoinRequired)
                                                              {
                                                                  // The NullSidDocument is built from ApplicationId,
                                                                  // so the setter's identifier check passes and
                                                                  // Connected is raised.
                                                                  SidDocument =
                                                                      new NullSidDocument(
                                                                          ApplicationId);
                                                                  return;
                                                              }
                                                              if (SidRequested != null)
                                                              {
                                                                  SidRequested(this);
                                                              }
                                                          }), null);
        }

        private void Abort()
        {
            // Aborted is raised before Dispose, while the session is not yet disposed.
            if (Aborted != null)
            {
                Aborted(this);
            }
            Dispose();
        }

        private void SignalIdentifyingDevice()
        {
            SetStatus(Status.SessionStatus.IdentifyingDevice);
            if (IdentifyingDevice != null)
            {
                IdentifyingDevice(this);
            }
        }

        private void SignalConnected()
        {
            // The flag is captured before SetStatus overwrites the Reconnecting status. Handlers
            // use it to tell a reconnect from a first connect.
            var reconnected = _status.IsReconnectingStatus;
            SetStatus(Status.SessionStatus.Connected);

            if (_connected != null)
            {
                _connected(this, reconnected);
            }
        }

        private void SignalSearchingForSid()
        {
            SetStatus(Status.SessionStatus.SearchingForSidDocument);
        }

        private void SignalReconnecting()
        {
            // Only the first failure in a reconnect sequence raises Reconnecting.
            if (_status.IsReconnectingStatus)
            {
                return;
            }
            SetStatus(Status.SessionStatus.Reconnecting);
            if (Reconnecting != null)
            {
                Reconnecting(this);
            }
        }

        private void Disconnect()
        {
            _identityCheckTimer.Stop();
            if (_connection != null)
            {
                // Resends are folded into the running total before the connection goes away. The
                // handler is detached so the disposed connection cannot trigger another reconnect.
                _communicationErrorCount += _connection.Resends;
                _connection.CommunicationFailed -= CommunicationFailed;
                _connection.Dispose();
                _connection = null;
            }
        }

        private void CommunicationFailed()
        {
            if (IsDisposed)
            {
                return;
            }
            Disconnect();
            SignalReconnecting();
            // Reconnecting handlers may dispose the session, so status is checked again before a
            // new connection is opened.
            if (IsDisposed)
            {
                return;
            }
            try
            {
                Connect();
            }
            catch (Exception e)
            {
                // An exception from Connect is only traced, and the status stays Reconnecting.
                Trace.WriteLine(e.StackTrace);
            }
        }

        private void ClearAllDelegates()
        {
            _connected = null;
            Reconnecting = null;
            IdentifyingDevice = null;
            Disposed = null;
            DeviceIdentityChanged = null;
        }

        #region Not Implemented From ISession

        public bool IsSymbolTableSupported
        {
            get { return false; }
        }

        public bool IsSidAvailable
        {
            get { return _sidDocument != null; }
        }

        public IDisposable SaveValues(System.Action saveFinished, Action<String> savefailed)
        {
            throw new NotSupportedException("CanOpen does not support native save values request");
        }

        #endregion
    }
}
