#region Using directives

using System;
using System.Diagnostics;
using System.Timers;
using static Obtanix.DataAccess.Status;

#endregion

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// An instance of this class represents a device that can open a specific byte pipe.
    /// This particular instance uses a serial cable.
    /// </summary>
    internal sealed class ConnectionBuilder : IConnectionBuilder
    {
        /// <summary>
        /// This constant is not read anywhere in this class.
        /// </summary>
        private const int MaximumReplySize = 4096; // arbitrary
        private readonly int[]? _baudRates;
        private readonly System.ComponentModel.ISynchronizeInvoke _synchronizingObject;
        private readonly string _portName;
        private readonly string? _telephoneNumber;
        private readonly SharedSerialClient _sharedSerialClient;
        private Action<IConnection>? _connectionEstablished;
        private Action<SessionStatus>? _statusChanged;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        private ConnectionBuilder(SharedSerialClient sharedSerialClient, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            _sharedSerialClient = sharedSerialClient;
            // The builder listens to the shared client from construction on; Abort removes the
            // handlers again.
            _sharedSerialClient.Connected += Connected;
            _sharedSerialClient.TelephoneCallStatusChanged += CallStateChanged;
            _synchronizingObject = synchronizingObject;
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="portName">The com port name or TAPI phone number.</param>
        /// <param name="baudRates">The serial port baud rates to use or <see langword="null"/> if this is telephone connection.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        public ConnectionBuilder(SharedSerialClient sharedSerialClient, string portName, int[]? baudRates, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
            : this(sharedSerialClient, synchronizingObject)
        {
            _portName = portName;
            _baudRates = baudRates;
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="lineName">The com port name or TAPI phone number.</param>
        /// <param name="telephoneNumber">The phone number to call.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        public ConnectionBuilder(SharedSerialClient sharedSerialClient, string lineName, string telephoneNumber, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
            :this(sharedSerialClient, synchronizingObject)
        {
            _portName = lineName;
            _telephoneNumber = telephoneNumber;
        }

        public void Dispose()
        {
            // After Abort the session is closed a second time without condition, so an established
            // session is also closed.
            Abort();
            try { _sharedSerialClient.CloseSession(); }
            catch (Exception ex) { Trace.WriteLine(ex); }
        }

        public object Credentials { get; private set; }

        public void CreateConnection(Action<IConnection> finished, CredentialsRequiredDelegate credentialsReqd, Action<SessionStatus> statusChanged)
        {
            _connectionEstablished = finished;
            _statusChanged = statusChanged;
            // A builder made with baud rates dials a serial port; one made with a phone number has
            // no baud rates and is treated as a telephone connection.
            if (IsTelephoneConnection)
            {
                _sharedSerialClient.OpenTelephoneSession(_portName, _telephoneNumber);
            }
            else
            {
                _sharedSerialClient.OpenSession(_portName, _baudRates);
            }
        }

        /// <summary>
        /// No session is opened here; the builder only waits for the shared client to report a
        /// connection.
        /// </summary>
        public void WaitForReconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
        {
            _connectionEstablished = finished;
            _statusChanged = statusChanged;
        }

        public void Reconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
        {
            _connectionEstablished = finished;
            _statusChanged = statusChanged;
            // Callbacks are stored before reconnecting so a Connected event raised during the call
            // is not lost.
            _sharedSerialClient.ReconnectSession();
        }

        /// <summary>
        /// Aborts this instance.
        /// </summary>
        private void Abort()
        {
            _sharedSerialClient.Connected -= Connected;
            _sharedSerialClient.TelephoneCallStatusChanged -= CallStateChanged;
            // A pending callback means a session was requested but not yet connected, so that
            // session is closed. CloseSession errors are only traced.
            if (_connectionEstablished is not null)
            {
                try { _sharedSerialClient.CloseSession(); }
                catch (Exception ex) { Trace.WriteLine(ex); }
            }
            _statusChanged = null;
            _connectionEstablished = null;
        }

        public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
        {
            get { return _synchronizingObject; }
        }

        public string ConnectionIdentifier
        {
            get
            {
                return string.Empty;
            }
        }

        private bool IsTelephoneConnection { get { return _baudRates is null; } }

        #region Event Handlers
        /// <summary>
        /// Indicates that a connection has been established.
        /// </summary>
        private void Connected(bool isOwner, byte maxExchangeCount, ushort maxDeviceInByteCount, ushort maxDeviceOutByteCount)
        {
            // handle spurious Connected indications
            if (_connectionEstablished is null)
            {
                return;
            }
            try
            {
                IConnection connection = new Connection(_sharedSerialClient, maxExchangeCount, maxDeviceInByteCount,
                    maxDeviceOutByteCount, _synchronizingObject, isOwner);
                // Status updates stop before the callback so a call state change during hand-over
                // is not reported.
                _statusChanged = null;
                _connectionEstablished(connection);
                // The callback is cleared after it runs, so one connection is delivered per
                // request. If the callback throws, the exception is only traced and the callback
                // is kept.
                _connectionEstablished = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "Servlink.Serial");
            }
        }

        private void CallStateChanged(TelephoneCallStatus status)
        {
            // Call state changes matter only for telephone builders that still have a status
            // listener.
            if (_statusChanged is null || !IsTelephoneConnection) return;
            switch (status)
            {
                case TelephoneCallStatus.CallInProgress:
                    _statusChanged(SessionStatus.TelephoneCalling);
                    break;
                case TelephoneCallStatus.CallNotAnswered:
                    _statusChanged(SessionStatus.TelephoneNoAnswer);
                    break;
                case TelephoneCallStatus.CallBusy:
                    _statusChanged(SessionStatus.TelephoneBusy);
                    break;
                case TelephoneCallStatus.CallNotOpening:
                    _statusChanged(SessionStatus.ModemNotOpening);
                    break;
                case TelephoneCallStatus.CallModemNotFound:
                    _statusChanged(SessionStatus.ModemNotFound);
                    break;
                case TelephoneCallStatus.CallEstablished:
                    _statusChanged(SessionStatus.Initiating);
                    break;
                case TelephoneCallStatus.InitialServerMessageMissing:
                    // A missing first server message or a dropped call ends the attempt and closes
                    // the session, with no status update.
                    Abort();
                    break;
                case TelephoneCallStatus.UnexpectedCallDrop:
                    Abort();
                    break;
            }
        }
        #endregion
    }
}
