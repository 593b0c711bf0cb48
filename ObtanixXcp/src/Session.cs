// One XCP slave session. It opens the transport channel, connects (CONNECT, GET_COMM_MODE_INFO), reads the
// application name (GET_ID ASAM-MC2 file name), finds a SID document and reports Connected. A communication
// failure reconnects; a different application after a reconnect aborts the session.
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    internal sealed class Session : ISession, INotifyPropertyChanged
    {
        private readonly ITransportChannelBuilder _transportChannelBuilder;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly bool _interfaceDescriptionRequired;
        private ITransportChannel _transportChannel;
        private ConnectionBuilder _connectionBuilder;
        private Connection _connection;
        private GetIdentification _getIdentification;
        private ISidDocument _sidDocument;
        private ISecurity _security;
        private string _applicationName;
        private int _timeOutCount;
        private SessionConnectedDelegate _connected;
        private Status _status = new Status(Status.SessionStatus.Disconnected);

        public Session(ITransportChannelBuilder transportChannelBuilder, ISynchronizeInvoke synchronizingObject, bool interfaceDescriptionRequired)
        {
            _transportChannelBuilder = transportChannelBuilder;
            _synchronizingObject = synchronizingObject;
            _interfaceDescriptionRequired = interfaceDescriptionRequired;
            Identifier = transportChannelBuilder.Identifer;
            SetStatus(Status.SessionStatus.Connecting);
            _transportChannelBuilder.CreateChannel(ChannelCreated);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            _transportChannelBuilder.Abort();
            Disconnect();
            if (_transportChannel != null)
            {
                _transportChannel.Dispose();
                _transportChannel = null;
            }
            SetStatus(Status.SessionStatus.Disposed);
            if (_sidDocument != null)
                _sidDocument.Dispose();
            if (Disposed != null)
                Disposed(this);
            _connected = null;
            Reconnecting = null;
            SidRequested = null;
            IdentifyingDevice = null;
            Disposed = null;
            Aborted = null;
            DeviceIdentityChanged = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event SessionConnectedDelegate Connected
        {
            add
            {
                _connected += value;
                if (IsConnected)
                    value(this, false);
            }
            remove { _connected -= value; }
        }

        public event Action<ISession> Reconnecting;
        public event Action<ISession> SidRequested;
        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }

        /// <summary>
        /// The command identifier of the device on its transport.
        /// </summary>
        public string Identifier { get; private set; }

        public bool IsConnected { get { return _status.IsConnectedStatus; } }

        public bool IsDisposed { get { return _status.IsDisposedStatus; } }

        public bool IsLoggedInWithCredentials { get { return _security != null && _security.IsLoggedInWithCredentials; } }

        public string DeviceId { get { return _applicationName ?? string.Empty; } }

        public string DeviceNetworkId { get { return DeviceId + "-" + Identifier; } }

        public ApplicationIdentifier ApplicationId
        {
            get { return new ApplicationIdentifier(_applicationName ?? string.Empty, ".sid"); }
        }

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                if (_sidDocument != null || !value.Identifier.Equals(ApplicationId))
                    throw new InvalidOperationException("Invalid SID Document assignment");
                _sidDocument = value;
                if (_connection == null)
                    return;
                _connection.SetXcpApplicationProtocolConfiguration(_sidDocument.XcpApplicationProtocolConfiguration);
                SignalConnected();
            }
        }

        public ISecurity Security { get { return _security; } }

        public void CreateSecurity()
        {
            _security = (_sidDocument != null && _sidDocument.SupportsXcpSecurity) ? new PasswordSecurity(this) : null;
        }

        public ISynchronizeInvoke SynchronizingObject { get { return _synchronizingObject; } }

        public string CommunicationStatistics
        {
            get
            {
                var current = _connection == null ? 0 : _connection.TimeOutCount;
                return String.Concat(DeviceNetworkId, ":\n", "  Communication Errors Total: ", _timeOutCount + current,
                    "\n", "  ", _connection == null ? string.Empty : _connection.CommunicationStatistics);
            }
        }

        public Status Status { get { return _status; } }

        public Connection Connection { get { return _connection; } }

        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            throw new NotSupportedException("Native Lock I/O does not exist for XCP.");
        }

        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            throw new NotSupportedException("XCP does not support native save values request");
        }

        /// <summary>
        /// PROGRAM_RESET: the slave restarts its application.
        /// </summary>
        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            if (!IsConnected)
            {
                resetFinished(SessionRequestResult.Failed);
                return;
            }
            _connection.Execute(new SingleCommandOperation(new ProgramReset(_sidDocument.XcpApplicationProtocolConfiguration),
                operation => resetFinished(operation.DidSucceed ? SessionRequestResult.Success : SessionRequestResult.Failed)));
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.Unsupported, true);
        }

        public bool SupportsSecurityLogIn { get { return _sidDocument != null && _sidDocument.SupportsXcpSecurity; } }

        public bool SupportsSaveValues { get { return false; } }

        public bool SupportsLockIO { get { return false; } }

        public bool AuthorizedAt(int level)
        {
            return _security == null || _security.AuthorizedAt(level);
        }

        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            return false;
        }

        public bool IsSymbolTableSupported { get { return false; } }

        public bool IsSidAvailable { get { return _sidDocument != null; } }

        public override string ToString()
        {
            return DeviceNetworkId;
        }

        private void ChannelCreated(ITransportChannel transportChannel)
        {
            if (IsDisposed)
            {
                transportChannel.Dispose();
                return;
            }
            _transportChannel = transportChannel;
            Connect();
        }

        private void Connect()
        {
            _connectionBuilder = new ConnectionBuilder(_transportChannel, null, _synchronizingObject);
            _connectionBuilder.CreateConnection(ConnectionEstablished);
        }

        private void ConnectionEstablished(Connection connection, byte[] connectReply)
        {
            _connectionBuilder = null;
            _connection = connection;
            _connection.CommunicationFailed += CommunicationFailed;
            if (_sidDocument != null)
                _connection.SetXcpApplicationProtocolConfiguration(_sidDocument.XcpApplicationProtocolConfiguration);
            if (!_status.IsReconnectingStatus)
            {
                SetStatus(Status.SessionStatus.IdentifyingDevice);
                if (IdentifyingDevice != null)
                    IdentifyingDevice(this);
            }
            _getIdentification = new GetIdentification(GetId.GetIdRequestIdType.Asammc2Filename, IdentificationReceived);
            _connection.Execute(_getIdentification);
        }

        private void IdentificationReceived(XcpOperation operation)
        {
            if (_connection == null || operation != _getIdentification)
                return;
            _getIdentification = null;
            if (!operation.DidSucceed)
            {
                Trace.WriteLine("Identification of XCP device " + Identifier + " failed", "XCP");
                Abort();
                return;
            }
            var applicationName = ((GetIdentification)operation).Identification ?? string.Empty;
            if (_applicationName != null && applicationName != _applicationName)
            {
                Trace.WriteLine("Application changed. Was: " + _applicationName + ", changed to: " + applicationName + ".", "XCP");
                if (DeviceIdentityChanged != null)
                    DeviceIdentityChanged(this);
                Abort();
                return;
            }
            if (_applicationName == null)
            {
                _applicationName = applicationName;
                NotifyPropertyChanged("DeviceId");
                NotifyPropertyChanged("DeviceNetworkId");
                NotifyPropertyChanged("ApplicationId");
            }
            if (_sidDocument != null)
                SignalConnected();
            else
                SearchForSid();
        }

        private void SearchForSid()
        {
            SetStatus(Status.SessionStatus.SearchingForSidDocument);
            _synchronizingObject.BeginInvoke((Action)(() =>
            {
                if (IsDisposed)
                    return;
                if (!_interfaceDescriptionRequired)
                {
                    SidDocument = new NullSidDocument(ApplicationId);
                    return;
                }
                if (SidRequested != null)
                    SidRequested(this);
            }), null);
        }

        private void CommunicationFailed()
        {
            if (IsDisposed)
                return;
            Disconnect();
            if (!_status.IsReconnectingStatus)
            {
                SetStatus(Status.SessionStatus.Reconnecting);
                if (Reconnecting != null)
                    Reconnecting(this);
            }
            if (IsDisposed)
                return;
            try
            {
                Connect();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString(), "XCP");
            }
        }

        private void Disconnect()
        {
            if (_connectionBuilder != null)
            {
                _connectionBuilder.Dispose();
                _connectionBuilder = null;
            }
            _getIdentification = null;
            if (_connection != null)
            {
                _timeOutCount += _connection.TimeOutCount;
                _connection.CommunicationFailed -= CommunicationFailed;
                _connection.Dispose();
                _connection = null;
            }
        }

        private void Abort()
        {
            if (Aborted != null)
                Aborted(this);
            Dispose();
        }

        private void SignalConnected()
        {
            var reconnected = _status.IsReconnectingStatus;
            SetStatus(Status.SessionStatus.Connected);
            if (_connected != null)
                _connected(this, reconnected);
        }

        private void SetStatus(Status.SessionStatus status)
        {
            var newStatus = new Status(status, 0);
            if (_status.Equals(newStatus))
                return;
            _status = newStatus;
            NotifyPropertyChanged("Status");
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
