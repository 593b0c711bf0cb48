/*
 * Keeps one device link alive and checks that it still reaches the same device and application.
 * The constructor asks the connection builder for a connection. Each new connection then runs a
 * chain of requests: control identifier, application identifier, an optional table purge, symbol
 * table size, supported functions and SID availability. The session reports Connected once a SID
 * document is assigned. A one-shot timer repeats the control identifier request, and a changed
 * device or application identifier aborts and disposes the session. Communication failures and
 * connection-driven reconnects tear down the connection and SID reader and rebuild through the
 * builder, while `_status` drives IsConnected, IsDisposed and PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Servlink.Parameter;
using Obtanix.Servlink.Request;
using Obtanix.Servlink.Request.Programming;
using Status=Obtanix.DataAccess.Status;
using Timer = System.Timers.Timer;

namespace Obtanix.Servlink
{
    public sealed partial class Session : ISession
    {
        /// <summary>
        /// Milliseconds between identity checks; the same value is also passed to Send along with
        /// each periodic identity request.
        /// </summary>
        private const int IdentityCheckInterval = 2000;
        /// <summary>
        /// Sentinel for "no application identifier received yet"; `_applicationId` and the
        /// placeholder SID document start with it and are reset to it when communication fails
        /// before the session ever connected.
        /// </summary>
        private static readonly ApplicationIdentifier InitialAppId = new ApplicationIdentifier();

        /// <summary>
        /// Reset callback held from Reset until the outcome is known; each path that invokes it
        /// also nulls it, so it fires at most once.
        /// </summary>
        private Action<SessionRequestResult> _resetFinished;
        /// <summary>
        /// Run status callback; unlike the reset callback it is not cleared after a successful
        /// reply.
        /// </summary>
        private GetRunStatusResult _getRunStatusFinished;
        private IConnection _connection;
        private string _deviceId;
        private readonly Timer _identityCheckTimer;
        /// <summary>
        /// Errors counted on connections already destroyed, so statistics survive reconnects.
        /// </summary>
        private int _communicationErrorCount;
        private bool _isSymbolTableSupported;
        private bool _isSidAvailable;
        private SidReader _sidReader;
        private readonly IConnectionBuilder _connectionBuilder;
        private ApplicationIdentifier _applicationId = InitialAppId;
        private readonly bool _interfaceDescriptoinRequired;
        /// <summary>
        /// True only after the device accepted a reset; FinishReset reports success only when set,
        /// and PrepareForReconnect reports failure only when not set.
        /// </summary>
        private bool _resetStarted;
        private Status _status = new Status(Status.SessionStatus.Unconnected, 0);
        /// <summary>
        /// Placeholder until a real document arrives; the SidDocument setter accepts a new value
        /// only while this is still a NullSidDocument.
        /// </summary>
        private ISidDocument _sidDocument = new NullSidDocument(InitialAppId);
        /// <summary>
        /// True until the first IndicateConnected; lets Connected handlers tell reconnects apart
        /// and lets builder status Unconnected be shown as Reconnecting afterwards.
        /// </summary>
        private bool _isInitialConnect = true;
        private Action<string> _sidReadFailed;
        private ISecurity _security;
        private SessionConnectedDelegate _connected;

        /// <summary>
        /// The timer is built before Connect because replies to the first identity request restart
        /// it. SupportsLockIO starts true and is only narrowed by a successful supported-functions
        /// query.
        /// </summary>
        public Session(bool interfaceDescriptoinRequired, IConnectionBuilder connectionBuilder)
        {
            _interfaceDescriptoinRequired = interfaceDescriptoinRequired;
            _connectionBuilder = connectionBuilder;

            _identityCheckTimer = CreateIdentityCheckTimer();
            Identifier = _connectionBuilder.ConnectionIdentifier;
            SupportsLockIO = true;

            Connect();
        }

        #region Protocol Services Implementation
        #region Reset Interface
        /// <summary>
        /// Requires a live `_connection`. A new call overwrites any pending callback. Success is
        /// not reported here: ResetStarted reconnects, and FinishReset reports once the new
        /// connection is created.
        /// </summary>
        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            _resetFinished = resetFinished;
            _connection.Send(new ResetControl(ResetStarted));
        }

        /// <summary>
        /// Each failure reports and clears the callback right away. On success the device drops the
        /// link, so the session marks the reset as started and reconnects instead of reporting.
        /// </summary>
        private void ResetStarted(Request.Request request)
        {
            if (!request.IsSupported)
            {
                _resetFinished(SessionRequestResult.Unsupported);
                _resetFinished = null;
            }
            else if (request.IsSecurityLockout)
            {
                _resetFinished(SessionRequestResult.SecurityLockout);
                _resetFinished = null;
            }
            else if (!request.DidSucceed)
            {
                _resetFinished(SessionRequestResult.Failed);
                _resetFinished = null;
            }
            else
            {
                _resetStarted = true;
                Reconnect();
            }
        }

        /// <summary>
        /// Runs after every connection creation, so the flag is always cleared to keep later
        /// reconnects from reporting a reset again.
        /// </summary>
        private void FinishReset()
        {
            if (_resetStarted && _resetFinished != null)
            {
                _resetFinished(SessionRequestResult.Success);
                _resetFinished = null;
            }
            _resetStarted = false;
        }
        #endregion
        #region Run Status Interface
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            _getRunStatusFinished = getRunStatusFinished;
            _connection.Send(new GetRunStatus(GetRunStatusFinished));
        }

        /// <summary>
        /// Failure results pass true as the second argument; only a successful reply carries the
        /// device's IsControlling value.
        /// </summary>
        private void GetRunStatusFinished(Request.Request request)
        {
            if (!request.IsSupported)
            {
                _getRunStatusFinished(SessionRequestResult.Unsupported, true);
                _getRunStatusFinished = null;
            }
            else if (request.IsSecurityLockout)
            {
                _getRunStatusFinished(SessionRequestResult.SecurityLockout, true);
                _getRunStatusFinished = null;
            }
            else if (!request.DidSucceed)
            {
                _getRunStatusFinished(SessionRequestResult.Failed, true);
                _getRunStatusFinished = null;
            }
            else
            {
                _getRunStatusFinished(SessionRequestResult.Success, ((GetRunStatus)request).IsControlling);
            }
        }
        #endregion
        #endregion

        #region Properties
        #region ISession Members
        #region IsConnected
        public bool IsConnected
        {
            get { return _status.IsConnectedStatus; }
        }
        #endregion
        #region IsDisposed
        public bool IsDisposed
        {
            get { return _status.IsDisposedStatus; }
        }
        #endregion
        #region IsLoggedInWithCredentials
        public bool IsLoggedInWithCredentials
        {
            get { return _security != null && _security.IsLoggedInWithCredentials; }
        }
        #endregion
        #region DeviceId
        public string DeviceId
        {
            get { return _deviceId; }
        }

        /// <summary>
        /// Raises two notifications because DeviceNetworkId is derived from the device id.
        /// </summary>
        private void SetDeviceId(string deviceId)
        {
            if (deviceId != _deviceId)
            {
                _deviceId = deviceId;
                NotifyPropertyChanged("DeviceId");
                NotifyPropertyChanged("DeviceNetworkId");
            }
        }
        #endregion
        #region Identifier
        public string Identifier { get; private set; }
        #endregion
        #region DeviceNetworkId
        /// <summary>
        /// Example: device "A12" with Identifier "COM3" gives "A12-COM3"; an empty Identifier gives
        /// "A12"; a null or empty device id gives "Unidentified Device".
        /// </summary>
        public string DeviceNetworkId
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceId))
                    return "Unidentified Device";
                if (string.IsNullOrEmpty(Identifier))
                    return _deviceId;
                return _deviceId + "-" + Identifier;
            }
        }
        #endregion
        #region ApplicationId
        public ApplicationIdentifier ApplicationId
        {
            get { return _applicationId; }
        }
        #endregion
        #region Status
        public Status Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Compares with Status.Equals, so setting the same status and progress twice raises
        /// PropertyChanged only once.
        /// </summary>
        private void SetStatus(Status.SessionStatus status, int progress)
        {
            var newStatus = new Status(status, progress);
            if (!_status.Equals(newStatus))
            {
                _status = newStatus;
                NotifyPropertyChanged("Status");
            }
        }
        #endregion
        #region CommunicationStatistics
        /// <summary>
        /// Example: 3 errors from earlier connections plus 2 on the live one report a total of 5.
        /// Returns an empty string while no connection exists.
        /// </summary>
        public string CommunicationStatistics
        {
            get
            {
                if (_connection == null)
                    return string.Empty;
                return DeviceNetworkId + ":" + "\n" +
                       "  Communication Errors Total: " + (_communicationErrorCount + _connection.TotalErrorCount) + "\n" +
                       _connection.CommunicationStatistics;
            }
        }
        #endregion
        #region SidDocument
        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            // Accepted once per placeholder: it throws if a real document is already set or the
            // value's identifier differs from ApplicationId. With builder credentials, no security
            // yet and Accounts authentication, Connected is raised only after a successful login;
            // a failed login aborts the session. Otherwise it connects at once.
            set
            {
                if (!(_sidDocument is NullSidDocument) || !value.Identifier.Equals(ApplicationId))
                    throw new InvalidOperationException("Invalid SID Document assignment");

                _sidDocument = value;

                if (_connectionBuilder.Credentials != null
                    && Security == null
                    && _sidDocument.SecurityDescriptor.ServlinkAuthenticationType == SecurityDescriptor.AuthenticationTypes.Accounts)
                {
                    _security = new AccountBasedSecurity(this);
                    Security.LogIn(new AccountBasedSecurityLoginOperation(this, _connectionBuilder.Credentials), IndicateConnected, AcctLoginFailed);
                }
                else
                    IndicateConnected();
            }
        }
        #endregion
        #region SynchronizingObject
        public ISynchronizeInvoke SynchronizingObject
        {
            get { return _connectionBuilder.SynchronizingObject;}
        }
        #endregion
        #region SupportsSecurityLogIn
        public bool SupportsSecurityLogIn
        {
            get {  return _sidDocument.SupportsServlinkSecurity; }
        }
        #endregion
        #region SupportsSaveValues
        public bool SupportsSaveValues
        {
            get { return SidDocument.NonVolatileProtocol != NonVolatileProtocolType.Disabled; }
        }
        #endregion
        #region SupportsLockIO
        public bool SupportsLockIO { get; private set; }
        
        #endregion
        #region Security
        public ISecurity Security
        {
            get { return _security; }
        }

        /// <summary>
        /// Replaces any existing security object. It becomes null when there is no document or no
        /// Servlink security. An authentication type not handled below is traced and then thrown.
        /// </summary>
        public void CreateSecurity()
        {
            if (_sidDocument == null || !_sidDocument.SupportsServlinkSecurity)
            {
                _security = null;
            }
            else
            {
                switch (_sidDocument.SecurityDescriptor.ServlinkAuthenticationType)
                {
                    case SecurityDescriptor.AuthenticationTypes.Password:
                        _security = new MessageBasedSecurity(this);
                        break;
                    case SecurityDescriptor.AuthenticationTypes.DataAccess:
                        _security = new DASecurity(this, SynchronizingObject);
                        break;
                    case SecurityDescriptor.AuthenticationTypes.Accounts:
                        _security = new AccountBasedSecurity(this);
                        break;
                    default:
                        Trace.WriteLine("Unsupported security protocol specified: " + _sidDocument.SecurityDescriptor.ServlinkAuthenticationType);
                        throw new Exception("Unsupported security protocol specified: " + _sidDocument.SecurityDescriptor.ServlinkAuthenticationType);
                }
            }
        }

        /// <summary>
        /// With no security object every level counts as authorized.
        /// </summary>
        public bool AuthorizedAt(int level)
        {
            return _security == null || _security.AuthorizedAt(level);
        }
        #endregion

        /// <summary>
        /// Returns false without reading when the device reported no SID. Otherwise it hooks the
        /// current reader's events, hands the reader to the provider and returns true; the outcome
        /// arrives through SidReadFinished or SidReadError.
        /// </summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            if (!_isSidAvailable)
                return false;

            _sidReadFailed = failed;
            _sidReader.Finished += SidReadFinished;
            _sidReader.Error += SidReadError;
            _sidReader.ProgressChanged += SidReadProgress;

            sidProvider.ReadSidFile(_sidReader, ApplicationId);
            return true;
        }
        #endregion
        #endregion

        #region Properties
        #region Connection
        public IConnection Connection
        {
            get { return _connection; }
        }
        #endregion
        #region IsSymbolTableSupported
        public bool IsSymbolTableSupported
        {
            get { return _isSymbolTableSupported; }
        }
        #endregion
        #region IsSidAvailable
        public bool IsSidAvailable
        {
            get { return _isSidAvailable; }
        }

        /// <summary>
        /// When an interface description is required, SidRequested subscribers are asked to fetch
        /// one, for example through GetSidFromDevice. Otherwise a placeholder for the current
        /// application id is assigned, which passes the setter checks and completes the connection.
        /// </summary>
        private void IsSidAvailableCallback(bool isAvailable)
        {
            _isSidAvailable = isAvailable;
            if (_interfaceDescriptoinRequired)
                IndicateSidRequested();
            else
                SidDocument = new NullSidDocument(_applicationId);
        }
        #endregion
        #endregion

        #region Events
        #region Connected
        public event SessionConnectedDelegate Connected
        {
            // A handler added while already connected is called immediately with false.
            add
            {
                _connected += value;
                if (IsConnected)
                    value(this, false);
            }
            remove { this._connected -= value; }
        }
        #endregion
        public event Action<Obtanix.DataAccess.ISession> Reconnecting;
        public event Action<Obtanix.DataAccess.ISession> SidRequested;
        public event Action<Obtanix.DataAccess.ISession> IdentifyingDevice;
        public event Action<Obtanix.DataAccess.ISession> Disposed;
        public event Action<Obtanix.DataAccess.ISession> Aborted;
        public event Action<Obtanix.DataAccess.ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region Methods
        #region Private Methods
        /// <summary>
        /// The builder calls GetCredentials when it needs account credentials and reports its
        /// progress through ConnectionBuilderStatusChanged.
        /// </summary>
        private void Connect()
        {
            _connectionBuilder.CreateConnection(ConnectionCreated, GetCredentials, ConnectionBuilderStatusChanged);
        }

        /// <summary>
        /// Supplies null when nobody handles CredentialsRequested or the builder already holds
        /// credentials; otherwise the handler receives the continuation and must call it.
        /// </summary>
        private void GetCredentials(string deviceId, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested == null || _connectionBuilder.Credentials != null)
                credentialsSupplied(null);
            else
                CredentialsRequested(this, credentialsSupplied);
        }

        /// <summary>
        /// Failure events are hooked before the first identity request, whose reply starts the
        /// identity chain in GetControlIdentifierFinished. Setup exceptions are only traced, and
        /// FinishReset still runs afterwards.
        /// </summary>
        private void ConnectionCreated(IConnection connection)
        {
            try
            {
                _connection = connection;
                _connection.CommunicationFailed += CommunicationFailed;
                _connection.ReconnectionStarted += ReconnectionStarted;

                _connection.Send(new GetControlIdentifier(GetControlIdentifierFinished));
            }
            catch (Exception e)
            {
                Trace.WriteLine("Session.ConnectionCreated( ): " + e.Message);
                Trace.WriteLine(e.StackTrace);
            }

            FinishReset();
        }

        /// <summary>
        /// Used after a reset and after failed identity or application requests. The old connection
        /// is dropped first so it can no longer raise events, and the builder is not called once
        /// the session is disposed.
        /// </summary>
        private void Reconnect()
        {
            DestroyConnection();
            IndicateReconnecting();
            if (IsDisposed) 
                return;
            try
            {
                _connectionBuilder.Reconnect(ConnectionCreated, ConnectionBuilderStatusChanged);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "Servlink");
            }
        }

        /// <summary>
        /// Folds the connection's error count into the running total and unsubscribes before
        /// disposal, so a destroyed connection cannot call back into the session.
        /// </summary>
        private void DestroyConnection()
        {
            if (_connection != null)
            {
                _communicationErrorCount += _connection.TotalErrorCount;
                _connection.CommunicationFailed -= CommunicationFailed;
                _connection.ReconnectionStarted -= ReconnectionStarted;
                _connection.Dispose();
                _connection = null;
            }            
        }

        /// <summary>
        /// A session that was connected or reconnecting keeps its device id, application id and
        /// document, so the next connection can verify it reached the same device. One still
        /// setting up is wiped back to the initial state, so the next connection starts as if new.
        /// </summary>
        private void CommunicationFailed()
        {
            if (IsDisposed) return;
            
            PrepareForReconnect();

            if (_status.IsConnectedStatus || _status.IsReconnectingStatus)
                IndicateReconnecting();
            else
            {
                SetStatus(Status.SessionStatus.Unconnected, 0);
                _isSymbolTableSupported = false;
                _isSidAvailable = false;
                SupportsLockIO = true;
                _deviceId = null;
                _applicationId = InitialAppId;
                _sidDocument.Dispose();
                _sidDocument = new NullSidDocument(_applicationId);
            }

            _connectionBuilder.Reconnect(ConnectionCreated, ConnectionBuilderStatusChanged);
        }

        /// <summary>
        /// A reset the device already accepted stays pending for FinishReset on the new connection;
        /// one still waiting for the device's answer is reported as failed here.
        /// </summary>
        private void PrepareForReconnect()
        {
            if(_resetFinished != null && !_resetStarted)
            {
                _resetFinished(SessionRequestResult.Failed);
                _resetFinished = null;
            }

            DestroyConnection();
            if (_sidReader != null)
            {
                _sidReader.Dispose();
                _sidReader = null;
            }
        }

        /// <summary>
        /// Raised by the connection itself, so the session waits for the builder to restore it
        /// rather than asking for a new one.
        /// </summary>
        private void ReconnectionStarted()
        {
            if (IsDisposed) return;

            PrepareForReconnect();
            IndicateReconnecting();
            _connectionBuilder.WaitForReconnect(ConnectionCreated, ConnectionBuilderStatusChanged);
        }

        #region Identity Check
        private Timer CreateIdentityCheckTimer()
        {
            // AutoReset is false, so the timer fires once; each identity reply restarts it, so
            // checks never overlap. Elapsed is marshalled through the builder's synchronizing
            // object.
            var result = new Timer(IdentityCheckInterval){AutoReset = false};
            result.Elapsed += IdentityCheckTimerElapsed;
            result.SynchronizingObject = SynchronizingObject;
            return result;
        }

        private void IdentityCheckTimerElapsed(object source, System.Timers.ElapsedEventArgs args)
        {
            if (_connection == null || IsDisposed)
                return;
            
            // Busy connections defer the check by restarting the timer instead of queuing another
            // request.
            if (_connection.HasPendingExchanges)
            {
                _identityCheckTimer.Start();
                return;
            }
            
            try
            {
                _connection.Send(new GetControlIdentifier(GetControlIdentifierFinished), IdentityCheckInterval);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "Servlink");
                // A failed send is treated as a lost link and triggers a full reconnect.
                Reconnect();
            }
        }

        /// <summary>
        /// Shared by the first identity request and the periodic checks. The timer restarts even
        /// after a failed reply. The first identifier seen is recorded and starts the application
        /// id query, and a different identifier aborts the session. A matching one queries the
        /// application id again only before it is known or while reconnecting; otherwise the
        /// periodic check ends here.
        /// </summary>
        private void GetControlIdentifierFinished(Request.Request request)
        {
            if (IsDisposed) return;
            
            _identityCheckTimer.Start();

            if (!request.DidSucceed) return;

            var identifierRequest = (GetControlIdentifier) request;

            if (_deviceId == null)
            {
                SetDeviceId(identifierRequest.ControlIdentifier);
                IndicateIdentifyingDevice();
                _connection.Send(new GetApplicationIdentifier(GetApplicationIdFinished));
            }
            else if (!_deviceId.Equals(identifierRequest.ControlIdentifier))
            {
                Trace.WriteLine(string.Format("Unable to reconnect: Device identifier changed from {0} to {1}.", _deviceId, identifierRequest.ControlIdentifier));
                AbortDueToDeviceIdentityChange();
            }
            else if(_applicationId == InitialAppId || _status.IsReconnectingStatus)
            {
                _connection.Send(new GetApplicationIdentifier(GetApplicationIdFinished));
            }
        }
        #endregion

        /// <summary>
        /// Adopts the reported id when none is known yet or the document still carries the initial
        /// id. A different id aborts the session. A matching id while reconnecting reconnects at
        /// once and skips the table and SID steps; any other match continues the setup chain.
        /// </summary>
        private void GetApplicationIdFinished(Request.Request request)
        {
            if (!request.DidSucceed)
            {
                Trace.WriteLine("GetApplicationIdentifier failed", "Servlink");
                Reconnect();
                return;
            }
            
            var applicationId = ((GetApplicationIdentifier) request).ApplicationIdentifier;
            if(_applicationId == InitialAppId || _sidDocument.Identifier == InitialAppId)
            {
                _applicationId = applicationId;
                Trace.WriteLine("Application ID received:  " + applicationId);
                NotifyPropertyChanged("ApplicationId");
            }
            else if(!applicationId.Equals(_applicationId))
            {
                Trace.WriteLine(string.Format("Unable to reconnect: Device's service interface identifier changed from {0} to {1}.", _applicationId, applicationId));
                AbortDueToDeviceIdentityChange();
                return;
            }
            else if (_status.IsReconnectingStatus)
            {
                Trace.WriteLine("Reconnected");
                IndicateConnected();
                return;
            }

            // An owning connection purges tables before the symbol table size query; others go
            // straight to that query.
            if (_connection.IsOwner)
                _connection.Send(new DestroyAllTables(DestroyAllTablesFinished));
            else
                _connection.Send(new GetSymbolTableSize(GetSymbolTableSizeFinished));
        }

        private void AbortDueToDeviceIdentityChange()
        {
            // The handler is captured first because Dispose clears DeviceIdentityChanged; it is
            // raised after the session is disposed.
            var raiseEvent = DeviceIdentityChanged;
            Abort();
            if(raiseEvent != null) raiseEvent(this);
        }

        /// <summary>
        /// The purge result is ignored; the chain continues either way.
        /// </summary>
        private void DestroyAllTablesFinished(Request.Request request)
        {
            _connection.Send(new GetSymbolTableSize(GetSymbolTableSizeFinished));
        }

        private void GetSymbolTableSizeFinished(Request.Request request)
        {
            // Symbol table support is inferred only from whether the size request succeeded.
            _isSymbolTableSupported = request.DidSucceed;
            _connection.Send(new QuerySupportedFunctions(QuerySupportedFunctionsFinished));
        }

        private void QuerySupportedFunctionsFinished(Request.Request request)
        {
            if (request.DidSucceed)
            {
                var query = (QuerySupportedFunctions)request;
                // Lock IO is supported only when the device lists the Shutdown function; a failed
                // query leaves the previous value, true by default.
                SupportsLockIO = Array.Exists(query.SupportedFunctions, functionId => functionId == Shutdown.FunctionIdentifier);
            }

            StartSearchForSid();
        }

        private void StartSearchForSid()
        {
            // Each connection gets a new reader, and the status stays ReadingSidOutOfBand until
            // availability is reported.
            _sidReader = new SidReader(this);
            SetStatus(Status.SessionStatus.ReadingSidOutOfBand, 0);
            _sidReader.IsSidAvailable(IsSidAvailableCallback);
        }

        private void IndicateSidRequested()
        {
            if(SidRequested != null) SidRequested(this);
        }

        private bool SidReadProgress(uint bytesAvailable, int count)
        {
            // Percent rounded up: 512 of 2048 bytes gives 25, and 1 of 3 gives 33.3, shown as 34.
            var progress = (int)Math.Ceiling((double)count/bytesAvailable*100);
            SetStatus(Status.SessionStatus.Downloading, progress);
            return false;
        }

        private void SidReadFinished(ISidDocument sidDocument)
        {
            // The reader is released before the setter runs, since the setter may start a login or
            // raise Connected.
            _sidReader.Dispose();
            _sidReader = null;
            SidDocument = sidDocument;
        }

        /// <summary>
        /// Reports through the callback given to GetSidFromDevice, then disposes the whole session.
        /// </summary>
        private void SidReadError(string message)
        {
            _sidReader.Dispose();
            _sidReader = null;
            _sidReadFailed(message);
            Dispose();
        }

        private void AcctLoginFailed(string failure)
        {
            Trace.WriteLine("Account Security was unable to login to device application. " + failure);
            Abort();
        }

        /// <summary>
        /// Aborted is raised before Dispose, while handlers are still attached.
        /// </summary>
        private void Abort()
        {
            IndicateAborted();
            Dispose();
        }
        #endregion

        public override string ToString()
        {
            return DeviceNetworkId;
        }

        #region IDisposable Members
        /// <summary>
        /// Repeat calls are ignored once the status is Disposed. Clearing the device id raises its
        /// property notifications first. The timer, builder, connection, reader and document are
        /// released, and the Disposed status and event are raised before delegates are cleared so
        /// subscribers still hear them.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;
            
            SetDeviceId(null);
            _identityCheckTimer.Stop();
            _connectionBuilder.Dispose();
            DestroyConnection();
            if (_sidReader != null)
            {
                _sidReader.Dispose();
                _sidReader = null;
            }
            _sidDocument.Dispose();
            IndicateDisposed();
            _identityCheckTimer.Elapsed -= IdentityCheckTimerElapsed;
            _identityCheckTimer.Dispose();
            ClearAllDelegates();
        }
        #endregion
        #endregion

        #region Protocol Services Implementation
        #region Lock IO Interface
        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            // The shutdown work is carried out by ShutdownOperation, which receives this session
            // and both callbacks.
            return new ShutdownOperation(lockIOFinished, lockIOFailed, this);
        }
        #endregion

        #region Save Values Interface
        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            // Saving is carried out by SaveValuesOperation, which receives this session and both
            // callbacks.
            return new SaveValuesOperation(saveFinished, saveFailed, this);
        }
        #endregion
        #endregion

        #region State Handling
        private void ClearAllDelegates()
        {
            _sidReadFailed = null;
            _connected = null;
            Reconnecting = null;
            IdentifyingDevice = null;
            Disposed = null;
            DeviceIdentityChanged = null;
        }

        private void IndicateDisposed()
        {
            SetStatus(Status.SessionStatus.Disposed, 0);
            if(Disposed != null) Disposed(this);
        }

        private void IndicateIdentifyingDevice()
        {
            SetStatus(Status.SessionStatus.IdentifyingDevice, 0);
            if(IdentifyingDevice != null) IdentifyingDevice(this);
        }

        private void IndicateConnected()
        {
            SetStatus(Status.SessionStatus.Connected, 0);
            // The second argument is false on the first connect and true on every later one.
            if(_connected != null) _connected(this, !_isInitialConnect);
            _isInitialConnect = false;
        }

        private void IndicateReconnecting()
        {
            SetStatus(Status.SessionStatus.Reconnecting, 0);
            if(Reconnecting != null) Reconnecting(this);
        }

        private void IndicateAborted()
        {
            if (Aborted != null)
                Aborted(this);
        }

        private void ConnectionBuilderStatusChanged(Status.SessionStatus status)
        {
            // After the first connect, a builder report of Unconnected is shown as Reconnecting.
            // Every other status is applied with zero progress.
            if (!_isInitialConnect && status == Status.SessionStatus.Unconnected)
                SetStatus(Status.SessionStatus.Reconnecting, 0);
            else
                SetStatus(status, 0);
        }
        #endregion
    }
}
