// Session model: what every protocol session (CANopen, XCP, Servlink, VxService) exposes to the tools.
using System;
using System.ComponentModel;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public enum SessionRequestResult
    {
        Success,
        Failed,
        Unsupported,
        SecurityLockout
    }

    public delegate void SessionConnectedDelegate(ISession session, bool reconnected);

    public delegate void SessionCredentialsRequiredDelegate(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied);

    public delegate void GetRunStatusResult(SessionRequestResult result, bool isRunning);

    public interface ISession : IDisposable
    {
        event SessionConnectedDelegate Connected;
        event Action<ISession> Reconnecting;
        event Action<ISession> SidRequested;
        event Action<ISession> IdentifyingDevice;
        event Action<ISession> Disposed;
        event Action<ISession> Aborted;
        event Action<ISession> DeviceIdentityChanged;
        event SessionCredentialsRequiredDelegate CredentialsRequested;

        string Identifier { get; }
        bool IsConnected { get; }
        bool IsDisposed { get; }
        bool IsLoggedInWithCredentials { get; }
        string DeviceId { get; }
        string DeviceNetworkId { get; }
        ApplicationIdentifier ApplicationId { get; }
        ISidDocument SidDocument { get; set; }
        ISecurity Security { get; }
        void CreateSecurity();
        ISynchronizeInvoke SynchronizingObject { get; }
        string CommunicationStatistics { get; }
        Status Status { get; }
        IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed);
        IDisposable SaveValues(Action saveFinished, Action<string> saveFailed);
        void Reset(Action<SessionRequestResult> resetFinished);
        void GetRunStatus(GetRunStatusResult getRunStatusFinished);
        bool SupportsSecurityLogIn { get; }
        bool SupportsSaveValues { get; }
        bool SupportsLockIO { get; }
        bool AuthorizedAt(int level);
        bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed);
        bool IsSymbolTableSupported { get; }
        bool IsSidAvailable { get; }
    }

    /// <summary>
    /// Connection state of a session with a progress value (0-100) for the states that report one.
    /// </summary>
    [Serializable]
    public sealed class Status
    {
        public enum SessionStatus
        {
            Unconnected,
            Disconnected,
            Initiating,
            Connecting,
            TelephoneCalling,
            TelephoneNoAnswer,
            TelephoneBusy,
            ModemNotOpening,
            ModemNotFound,
            IdentifyingDevice,
            SearchingForSidDocument,
            ReadingSidOutOfBand,
            Downloading,
            Connected,
            Reconnecting,
            Disposed
        }

        private readonly SessionStatus _status;
        private readonly int _progress;

        public Status(SessionStatus status) : this(status, 0) { }

        public Status(SessionStatus status, int progress)
        {
            _status = status;
            _progress = progress;
        }

        public SessionStatus Value { get { return _status; } }
        public int Progress { get { return _progress; } }
        public double ProgressValue { get { return _progress; } }
        public bool IsConnectedStatus { get { return _status == SessionStatus.Connected; } }
        public bool IsDisposedStatus { get { return _status == SessionStatus.Disposed; } }
        public bool IsReconnectingStatus { get { return _status == SessionStatus.Reconnecting; } }
        public bool IsRetrievingSid { get { return _status == SessionStatus.ReadingSidOutOfBand || _status == SessionStatus.Downloading; } }

        public override bool Equals(object obj)
        {
            var other = obj as Status;
            return other != null && other._status == _status && other._progress == _progress;
        }

        public override int GetHashCode() { return ((int)_status << 8) ^ _progress; }

        public override string ToString()
        {
            return _progress > 0 ? _status + " " + _progress + "%" : _status.ToString();
        }
    }

    /// <summary>
    /// One request/reply exchange with a device, queued by a protocol connection.
    /// </summary>
    public delegate void MessageExchangedFinishedDelegate(IMessageExchange exchange, Obtanix.Utility.DataStream data);

    public interface IMessageExchange
    {
        event MessageExchangedFinishedDelegate Finished;
        void WriteRequestTo(Obtanix.Utility.DataStream dataStream);
        void ReadReplyFrom(Obtanix.Utility.DataStream dataStream);
        bool IsFinished { get; }
        bool DidSucceed { get; }
        bool Aborted { get; }
        bool IsLarge { get; }
        void Abort();
    }

    public interface ISignal
    {
    }
}
