// A session with a VxWorks service: handshake, account login, then the application status polled until it closes.
namespace Obtanix.VxService
{
    using System;
    using System.ComponentModel;
    using System.Net.Sockets;
    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Security;
    using Obtanix.Sid;
    using Obtanix.VxService.Commands;
    using Obtanix.VxService.Operations;
    using Obtanix.VxService.Tcp;

    public sealed class Session : ISession, ISecurityLoginTarget
    {
        private const int LoggedInSecurityLevel = 1;
        private readonly string _host;
        private readonly int _port;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private TcpClient _client;
        private Connection _connection;
        private AppStatusPoller _statusPoller;
        private ISecurity _security;
        private Action<Exception> _connectFailed;
        private Status _status = new Status(Status.SessionStatus.Unconnected);

        public event SessionConnectedDelegate Connected;
        public event Action<ISession> Reconnecting;
        public event Action<ISession> SidRequested;
        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        internal Session(string host, int port, ISynchronizeInvoke synchronizingObject)
        {
            _host = host;
            _port = port;
            _synchronizingObject = synchronizingObject;
            CreateSecurity();
        }

        public Connection Connection { get { return _connection; } }

        internal GetAppStatus.State ApplicationStatus { get; private set; }

        public string Identifier { get { return _host; } }
        public bool IsConnected { get { return _status.IsConnectedStatus; } }
        public bool IsDisposed { get; private set; }
        public bool IsLoggedInWithCredentials { get { return _security.IsLoggedInWithCredentials; } }
        public string DeviceId { get; private set; }
        public string DeviceNetworkId { get; private set; }
        public ApplicationIdentifier ApplicationId { get { return null; } }
        public ISidDocument SidDocument { get; set; }
        public ISecurity Security { get { return _security; } }
        public ISynchronizeInvoke SynchronizingObject { get { return _synchronizingObject; } }
        public string CommunicationStatistics { get { return _host + ":" + _port; } }
        public Status Status { get { return _status; } }
        public bool SupportsSecurityLogIn { get { return true; } }
        public bool SupportsSaveValues { get { return false; } }
        public bool SupportsLockIO { get { return false; } }
        public bool IsSymbolTableSupported { get { return false; } }
        public bool IsSidAvailable { get { return false; } }

        public void CreateSecurity()
        {
            _security = new AccountBasedSecurity(this);
        }

        /// <summary>
        /// Opens the socket; a failure before the session is connected goes to connectFailed, a
        /// later loss of the connection raises Aborted.
        /// </summary>
        internal void Connect(Action<Exception> connectFailed)
        {
            _connectFailed = connectFailed;
            SetStatus(Status.SessionStatus.Connecting);
            _client = new TcpClient();
            try
            {
                _client.BeginConnect(_host, _port, result => Post(() => SocketConnected(result)), null);
            }
            catch (Exception e)
            {
                SignalConnectFailed(e);
            }
        }

        private void SocketConnected(IAsyncResult result)
        {
            if (IsDisposed)
                return;
            try
            {
                _client.EndConnect(result);
            }
            catch (Exception e)
            {
                SignalConnectFailed(e);
                return;
            }
            _connection = new Connection(_client, _synchronizingObject);
            _connection.Failed += ConnectionFailed;
            SetStatus(Status.SessionStatus.IdentifyingDevice);
            if (IdentifyingDevice != null)
                IdentifyingDevice(this);
            _connection.Send(new GetConnectionResponse(HandshakeReply));
        }

        private void HandshakeReply(Command command)
        {
            if (!command.DidSucceed)
            {
                ConnectionFailed("The device refused the connection. " + command.ErrorMessage);
                return;
            }
            var reply = (GetConnectionResponse)command;
            DeviceId = reply.ControlName;
            DeviceNetworkId = reply.IpAddress;
            RequestCredentials();
        }

        /// <summary>
        /// Asked again after every refused login; null credentials end the session.
        /// </summary>
        private void RequestCredentials()
        {
            if (CredentialsRequested == null)
            {
                StartStatusPolling();
                return;
            }
            CredentialsRequested(this, CredentialsSupplied);
        }

        private void CredentialsSupplied(AccountBasedSecurityCredentials credentials)
        {
            Post(() =>
            {
                if (IsDisposed || _connection == null)
                    return;
                if (credentials == null)
                {
                    ConnectionFailed("No login credentials were given.");
                    return;
                }
                _security.LogIn(new AccountBasedSecurityLoginOperation(this, credentials), StartStatusPolling, reason =>
                {
                    System.Diagnostics.Trace.WriteLine("Login refused: " + reason, "VxService");
                    RequestCredentials();
                });
            });
        }

        public void LogIn(AccountBasedSecurityCredentials credentials, Action<int> loggedIn, Action<string> failed)
        {
            _connection.Send(new Login(credentials, command =>
            {
                if (command.DidSucceed)
                    loggedIn(LoggedInSecurityLevel);
                else
                    failed(command.ErrorMessage ?? command.ToString());
            }));
        }

        private void StartStatusPolling()
        {
            _statusPoller = new AppStatusPoller(_connection, StatusReceived, StatusError, _synchronizingObject);
            _statusPoller.Start(DateTime.MaxValue);
        }

        private void StatusReceived(GetAppStatus.State applicationState, string applicationName)
        {
            ApplicationStatus = applicationState;
            SignalConnected();
        }

        /// <summary>
        /// A refused status request (no application) ends polling but not the session.
        /// </summary>
        private void StatusError(string message)
        {
            ApplicationStatus = GetAppStatus.State.Unavailable;
            SignalConnected();
        }

        private void SignalConnected()
        {
            if (IsConnected || IsDisposed)
                return;
            _connectFailed = null;
            SetStatus(Status.SessionStatus.Connected);
            if (Connected != null)
                Connected(this, false);
        }

        private void ConnectionFailed(string message)
        {
            if (IsDisposed)
                return;
            CloseConnection();
            if (_connectFailed != null)
            {
                SignalConnectFailed(new System.IO.IOException(message));
                return;
            }
            SetStatus(Status.SessionStatus.Disconnected);
            if (Aborted != null)
                Aborted(this);
        }

        private void SignalConnectFailed(Exception e)
        {
            var connectFailed = _connectFailed;
            _connectFailed = null;
            CloseConnection();
            SetStatus(Status.SessionStatus.Disconnected);
            if (connectFailed != null)
                connectFailed(e);
        }

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            _connection.Send(new RebootControl(command => resetFinished(ToRequestResult(command))));
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            _connection.Send(new GetAppStatus(command =>
                getRunStatusFinished(ToRequestResult(command), ((GetAppStatus)command).IsRunning)));
        }

        private static SessionRequestResult ToRequestResult(Command command)
        {
            if (command.DidSucceed)
                return SessionRequestResult.Success;
            return command.IsSupported ? SessionRequestResult.Failed : SessionRequestResult.Unsupported;
        }

        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed)
        {
            throw new NotSupportedException("Lock I/O does not exist for the VxWorks service.");
        }

        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed)
        {
            throw new NotSupportedException("Save values does not exist for the VxWorks service.");
        }

        public bool AuthorizedAt(int level)
        {
            return _security.AuthorizedAt(level);
        }

        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            return false;
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            CloseConnection();
            SetStatus(Status.SessionStatus.Disposed);
            if (Disposed != null)
                Disposed(this);
        }

        private void CloseConnection()
        {
            if (_statusPoller != null)
            {
                _statusPoller.Dispose();
                _statusPoller = null;
            }
            if (_connection != null)
            {
                _connection.Failed -= ConnectionFailed;
                _connection.Dispose();
                _connection = null;
            }
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private void SetStatus(Status.SessionStatus status)
        {
            _status = new Status(status);
        }

        private void Post(Action action)
        {
            if (_synchronizingObject != null && _synchronizingObject.InvokeRequired)
                _synchronizingObject.BeginInvoke(action, null);
            else
                action();
        }

        public override string ToString()
        {
            return Identifier;
        }
    }
}
