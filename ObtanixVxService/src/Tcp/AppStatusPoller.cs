/*
 * Reads the service's null-terminated strings on a background thread and drives multi-step device
 * operations through command callbacks. Reader passes each complete string to its listener.
 * AppStatusPoller sends GetAppStatus, reports each reply and re-arms its timer until it is
 * stopped, fails or passes a deadline. StopOperation and StartAppOperation use a poller to wait
 * for the Stopped or Running state, then a further five-second timer, and ResetOperation chains a
 * stop and a start using the name the stop learned. ChangePasswordOperation opens its own
 * connection on the service port and logs in with saved credentials before sending ChangePassword,
 * while RebootOperation races a session reset against a timeout.
 */
namespace Obtanix.VxService.Tcp
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Net.Sockets;
    using System.Threading;
    using Obtanix.Utility;
    using Obtanix.VxService.Commands;
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// Splits an ASCII stream into strings that end at '\0' and delivers each one to the listener
    /// from a background thread. That thread starts inside the constructor, so the listener may be
    /// called while the constructor's caller is still running.
    /// </summary>
    public sealed class Reader
    {
        private IReaderListener _listener;
        /// <summary>
        /// Volatile because Dispose clears it from another thread, and Run re-reads it on each loop
        /// pass to decide whether to continue.
        /// </summary>
        private volatile Thread _readerThread;
        private readonly System.IO.Stream _input;
        private readonly System.IO.StreamReader _inputReader;
        /// <summary>
        /// Holds the characters received since the last terminator. It is touched only by the
        /// reader thread through ProcessByte.
        /// </summary>
        private string _currentString = string.Empty;
        public Reader(System.IO.Stream input, IReaderListener listener)
        {
            _listener = listener;
            _input = input;
            // Encoding.ASCII decodes any byte above 127 as '?'.
            _inputReader = new System.IO.StreamReader(input, Encoding.ASCII);

            _readerThread = new Thread(Run);
            _readerThread.Name = GetType().FullName + "_readerThread";
            // As a background thread it does not keep the process alive while Run is blocked in
            // Read.
            _readerThread.IsBackground = true;
            _readerThread.Start();
        }
        /// <summary>
        /// Does not interrupt a Read that is already blocked. The loop ends only after that Read
        /// returns, at end of stream, or when a read timeout wakes it and it sees the cleared
        /// field. Strings completed after the listener is cleared are dropped.
        /// </summary>
        public void Dispose()
        {
            _readerThread = null;
            _listener = null;
        }
        /// <summary>
        /// Returns false after Dispose; otherwise it reports whether Peek on the shared
        /// StreamReader sees a next character.
        /// </summary>
        public bool IsDataAvailable
        {
            get
            {
                if (_readerThread == null)
                    return false;
                return _inputReader.Peek() != -1;
            }
        }
        /// <summary>
        /// Reads one character at a time until Read returns -1 or Dispose clears the thread field.
        /// An IOException that is not a socket timeout ends the thread silently, as does a thread
        /// interrupt. Any other exception is traced under "TCP", together with its inner exception,
        /// and also ends the thread. The listener is not notified when the thread ends.
        /// </summary>
        private void Run()
        {
            try
            {
                while (_readerThread != null)
                {
                    // blocking call, wait for next char.
                    try
                    {
                        var nextByte = _inputReader.Read();
                        if (nextByte == -1)
                            break;
                        ProcessByte((char)nextByte);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // Test for timeout, which is used to wake up this thread. Otherwise throw the exception.
                        var socketException = ex.InnerException as SocketException;
                        if (socketException == null || socketException.SocketErrorCode != SocketError.TimedOut)
                            throw;
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "TCP");
                if (e.InnerException != null)
                    Trace.WriteLine(e.InnerException, "TCP");
            }
        }
        /// <summary>
        /// A '\0' completes the current string: the bytes "OK\0" deliver "OK", and two terminators
        /// in a row deliver an empty string. The buffer is reset only after the listener has
        /// returned.
        /// </summary>
        private void ProcessByte(char chr)
        {
            const char endOfStringChar = '\0';
            if (chr == endOfStringChar)
            {
                SignalStringReceived();
                _currentString = string.Empty;
            }
            else
                _currentString += chr.ToString();
        }
        private void SignalStringReceived()
        {
            if (_listener != null)
                _listener.AcceptString(_currentString);
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using Obtanix.VxService.Commands;
    using Obtanix.VxService.Tcp;
    using Obtanix.Utility;
    using System.Diagnostics;
    using System.ComponentModel;

    /// <summary>
    /// Polls application status over one Connection. Start sends the first request immediately.
    /// Each successful reply is reported and then starts the 500 ms timer, and that timer's elapse
    /// sends the next request. Because each new request waits on the previous reply, a failed reply
    /// or one that never arrives ends polling.
    /// </summary>
    internal class AppStatusPoller
    {
        const double StatusPollingIntervalMilliseconds = 500;
        private Connection _connection;
        private ISynchronizeInvoke _synchronizingObject;
        private Obtanix.Utility.Timer _statusTimer;
        private Action<GetAppStatus.State, string> _statusReceived;
        private Action<string> _error;
        /// <summary>
        /// A tick at or after this moment ends polling with a TimeoutException. DateTime.MaxValue
        /// means there is no time limit.
        /// </summary>
        private DateTime _expirationTime;
        /// <summary>
        /// Set by Stop and cleared by Start. It is checked both before re-arming the timer and when
        /// the timer fires, so a tick that is already scheduled sends nothing after Stop.
        /// </summary>
        private bool _stopped;

        public AppStatusPoller(Connection connection, Action<GetAppStatus.State, string> statusReceived, Action<string> error, ISynchronizeInvoke synchronizingObject)
        {
            _connection = connection;
            _statusReceived = statusReceived;
            _error = error;
            _synchronizingObject = synchronizingObject;

            _statusTimer = new Obtanix.Utility.Timer(StatusTimerElapsed, StatusTimerException);
            _statusTimer.Interval = StatusPollingIntervalMilliseconds;
            _statusTimer.SynchronizingObject = _synchronizingObject;
            _expirationTime = DateTime.MaxValue;
        }

        /// <summary>
        /// A second call returns at once because the timer field is already null.
        /// </summary>
        public void Dispose()
        {
            if (_statusTimer == null)
                return;
            _statusTimer.Dispose();
            _statusTimer = null;
            _connection = null;
            _synchronizingObject = null;
            _statusReceived = null;
            _error = null;
        }

        public bool IsDisposed
        {
            get
            {
                return _statusTimer.IsDisposed;
            }
        }

        /// <summary>
        /// A stopped poller can be started again with a new deadline, as StopOperation does after
        /// its StopApp reply. For example, StartAppOperation passes now plus 100000 ms, so a tick
        /// after that point reports a timeout.
        /// </summary>
        public void Start(DateTime expirationTime)
        {
            _stopped = false;
            _expirationTime = expirationTime;
            _connection.Send(new GetAppStatus(StatusReceived));
        }
        public void Stop()
        {
            _stopped = true;
        }
        /// <summary>
        /// A reply that is not a GetAppStatus, or that failed, becomes an error, and the timer is
        /// not started again, so polling stops there. On success the state is reported first. A
        /// handler that calls Stop during that report therefore prevents the re-arm below.
        /// </summary>
        private void StatusReceived(Command command)
        {
            var statusCommand = command as GetAppStatus;
            if (statusCommand == null)
            {
                SignalError(new InvalidOperationException("Command response does not match sent command."));
                return;
            }
            if (!statusCommand.DidSucceed)
            {
                SignalError(new System.FormatException("GetAppStatus command failed " + statusCommand.ErrorMessage));
                return;
            }
            SignalStatusReceived(statusCommand.ApplicationState, statusCommand.ApplicationName);

            if (!_stopped && _statusTimer != null)
                _statusTimer.Start();
        }
        /// <summary>
        /// Disposal and Stop are checked before the deadline, so a stopped poller never reports a
        /// timeout.
        /// </summary>
        private void StatusTimerElapsed()
        {
            if (IsDisposed || _stopped)
                return;

            if (DateTime.Now >= _expirationTime)
            {
                SignalError(new TimeoutException("Timeout"));
                return;
            }
            _connection.Send(new GetAppStatus(StatusReceived));
        }
        private void StatusTimerException(Exception e)
        {
            SignalError(e);
        }

        private void SignalStatusReceived(GetAppStatus.State applicationState, string appName)
        {
            if (_statusReceived != null)
                _statusReceived(applicationState, appName);
        }
        /// <summary>
        /// Only the message text reaches the owner; the exception type, such as TimeoutException,
        /// is not passed on.
        /// </summary>
        private void SignalError(Exception e)
        {
            Trace.WriteLine(e.Message, "VxService");
            if (_error != null)
                _error(e.Message);
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using System.Diagnostics;
    using Obtanix.VxService.Commands;
    using Obtanix.VxService.Tcp;
    using Obtanix.Tcp;
    using Obtanix.DataAccess.Security;
    using Obtanix.DataAccess;
    using System.ComponentModel;
    /// <summary>
    /// Changes the logged-in account's password over a separate service connection. The constructor
    /// starts connecting at once. When the new session requests credentials it receives the
    /// application session's last login credentials, and its Connected event sets IsReady and calls
    /// ready. BeginExecute may be called only after that.
    /// </summary>
    public class ChangePasswordOperation
    {
        const int MinimumPasswordLength = 6;
        const int MaximumPasswordLength = 30;
        /// <summary>
        /// Every character that Char.IsLetter rejects counts as a non-letter, so digits,
        /// punctuation and spaces all qualify.
        /// </summary>
        const int MinimumLetterPasswordCharacters = 2;
        const int MinimumNonLetterPasswordCharacters = 2;

        private TcpNetwork _network;
        private string _password;
        private Session _session;
        private INetwork _applicationNetwork;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private AccountBasedSecurityCredentials _securityCredentials;
        private Action _finished;
        private Action<string> _error;
        private Action _ready;

        /// <summary>
        /// Throws before any connection attempt unless the last login used account credentials.
        /// Those credentials log in the new connection and also serve as the old password during
        /// validation.
        /// </summary>
        public ChangePasswordOperation(INetwork network, ISession applicationSession, Action ready, Action<string> error, ISynchronizeInvoke synchronizingObject)
        {
            if (applicationSession == null || applicationSession.Security == null || !(applicationSession.Security.LastLoginCredentials is AccountBasedSecurityCredentials))
                throw new InvalidOperationException("Must be connected and logged in to an account prior to changing the password.");
            _securityCredentials = (AccountBasedSecurityCredentials)applicationSession.Security.LastLoginCredentials;
            _applicationNetwork = network;
            _ready = ready;
            _error = error;
            _synchronizingObject = synchronizingObject;
            ConnectOverVxService();
        }

        public void Dispose()
        {
            Disconnect();
            if (_network != null)
            {
                _network.Dispose();
                _network = null;
            }
            _error = null;
        }

        private static char[] InvalidPasswordCharacters = new char[] { ':', ';', '\\' };

        public bool IsReady
        {
            get;
            private set;
        }

        /// <summary>
        /// Checks the rules in a fixed order and reports only the first failure: same as the old
        /// password, invalid character, minimum length, non-letter count, letter count, maximum
        /// length. "abcdef" has 6 letters and 6 + 2 &gt; 6, so it fails the non-letter rule.
        /// "ab12cd" has 4 letters and 4 + 2 = 6, which is not over 6, so it passes. A 40-character
        /// password containing ':' reports the character rather than the length. A null newPassword
        /// throws NullReferenceException.
        /// </summary>
        public static bool IsPasswordValid(string oldPassword, string newPassword, out string errorMessage)
        {
            errorMessage = String.Empty;

            var numLetters = 0;
            for (var i = 0; i < newPassword.Length; i++)
            {
                if (Char.IsLetter(newPassword[i]))
                    numLetters++;
            }
            var badCharIndex = newPassword.IndexOfAny(InvalidPasswordCharacters);
            if (oldPassword == newPassword)
                errorMessage = "Password must be different from previous password";
            else if (badCharIndex >= 0)
                errorMessage = "Password contains an invalid character: \"" + newPassword[badCharIndex].ToString() + "\"";
            else if (newPassword.Length < MinimumPasswordLength)
                errorMessage = "Password must be at least " + MinimumPasswordLength.ToString() + " characters in length";
            else if (numLetters + MinimumNonLetterPasswordCharacters > newPassword.Length)
                errorMessage = "Password must contain at least " + MinimumNonLetterPasswordCharacters.ToString() + " non-letter characters";
            else if (numLetters < MinimumLetterPasswordCharacters)
                errorMessage = "Password must contain at least " + MinimumLetterPasswordCharacters.ToString() + " letters";
            else if (newPassword.Length > MaximumPasswordLength)
                errorMessage = "Password may be at most " + MaximumPasswordLength.ToString() + " characters in length";
            return String.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// Builds a new TcpNetwork for the service protocol. It targets the host of the application
        /// network's first last-connected device, but on ApplicationProtocolFactory.ServicePort. An
        /// empty device list throws when index 0 is read.
        /// </summary>
        private void ConnectOverVxService()
        {
            var factories = new ITcpApplicationProtocolFactory[] { new ApplicationProtocolFactory(_synchronizingObject) };
            _network = new TcpNetwork(new UpdateLoaderFactory.VxServiceNetworkPropertiesStore(factories), _synchronizingObject, factories);
            var defaultHost = ((NetworkProperties)_applicationNetwork.Properties).LastConnectedDeviceIdsForSelectedProtocol[0].Host;
            ((NetworkProperties)_network.Properties).LastConnectedDeviceIdsForSelectedProtocol = new NetworkProperties.DeviceIdentifier[] { new NetworkProperties.DeviceIdentifier(defaultHost, ApplicationProtocolFactory.ServicePort) };
            _network.SessionCreated += SessionCreated;
            _network.Connect(false, NetworkConnectFailed);
        }
        /// <summary>
        /// Handlers are removed from any earlier session before the new one is stored, so a
        /// replaced session can no longer raise events here. A null session leaves no handlers
        /// attached.
        /// </summary>
        private void SessionCreated(ISession session)
        {
            RemoveSessionListeners();
            _session = (Session)session;
            if (_session != null)
            {
                _session.Reconnecting += SessionAbortedOrReconnecting;
                _session.Aborted += SessionAbortedOrReconnecting;
                _session.CredentialsRequested += SessionCredentialsRequested;
                _session.Connected += SessionConnected;
            }
        }
        private void SessionCredentialsRequested(ISession session, Action<Obtanix.DataAccess.Security.AccountBasedSecurityCredentials> credentialsSupplied)
        {
            credentialsSupplied(_securityCredentials);
        }

        /// <summary>
        /// isReconnecting is not checked, so any Connected event marks the operation ready.
        /// </summary>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            IsReady = true;
            if (_ready != null)
                _ready();
        }
        /// <summary>
        /// The password and callback are stored before the checks, so they replace earlier values
        /// even when this call throws. The call throws if the operation is not ready or the
        /// password fails validation against the stored old password. Otherwise the result comes
        /// back through finished or error when the reply arrives.
        /// </summary>
        public void BeginExecute(string password, Action finished)
        {
            _password = password;
            _finished = finished;

            if (!IsReady)
                throw new InvalidOperationException("Operation not ready to change password.");

            var errorMessage = String.Empty;
            if (!IsPasswordValid(_securityCredentials.Password, _password, out errorMessage))
                throw new ArgumentException("Password is invalid.: " + errorMessage);

            _session.Connection.Send(new ChangePassword(_password, ChangePasswordReply));
        }
        private void ChangePasswordReply(Command command)
        {
            if (!command.DidSucceed)
            {
                SignalError("Unable to change the password: " + command.ErrorMessage);
                return;
            }
            SignalFinished();
        }

        /// <summary>
        /// Leaves the operation not ready and unsubscribes from both the network and the session
        /// before reporting.
        /// </summary>
        private void NetworkConnectFailed(string deviceId)
        {
            IsReady = false;
            RemoveCommunicationListeners();
            SignalError("Unable to connect to device " + deviceId + ".");
        }

        private void RemoveCommunicationListeners()
        {
            if (_network != null)
            {
                _network.SessionCreated -= SessionCreated;
            }
            RemoveSessionListeners();
        }
        private void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Reconnecting -= SessionAbortedOrReconnecting;
                _session.Aborted -= SessionAbortedOrReconnecting;
                _session.CredentialsRequested -= SessionCredentialsRequested;
                _session.Connected -= SessionConnected;
            }
        }
        /// <summary>
        /// Clears IsReady, so BeginExecute throws until Connected is raised again.
        /// </summary>
        private void SessionAbortedOrReconnecting(ISession session)
        {
            IsReady = false;
            SignalError("Connection with the device was lost.  The password was not changed.");
        }

        private void SignalFinished()
        {
            if (_finished != null)
                _finished();
        }
        public void SignalError(string failure)
        {
            Trace.WriteLine(failure);
            if (_error != null)
                _error(failure);
        }
        /// <summary>
        /// Listeners are removed before the network disconnects, so any Aborted or Reconnecting
        /// event raised during the disconnect is not reported as an error.
        /// </summary>
        private void Disconnect()
        {
            IsReady = false;
            RemoveCommunicationListeners();
            _session = null;
            if (_network != null)
                _network.Disconnect();
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using Obtanix.VxService.Commands;
    using Obtanix.Utility;
    using System.Diagnostics;
    using System.ComponentModel;

    /// <summary>
    /// Resets the control through the session and waits for either the reset result or the timer.
    /// Whichever arrives first reports the outcome and then cleans up.
    /// </summary>
    internal class RebootOperation
    {
        /// <summary>
        /// 5000 + 95000 = 100000 ms, the same span StartAppOperation allows for a start.
        /// </summary>
        const double RebootTimeoutIntervalMilliseconds = 5000 + 95000;
        private Session _session;
        private Action _finished;
        private Action<string> _error;
        private Timer _rebootTimer;
        private DateTime _expirationTime;

        public RebootOperation(Session session, ISynchronizeInvoke synchronizingObject)
        {
            _session = session;
            _rebootTimer = new Timer(RebootTimerElapsed, RebootTimerException);
            _rebootTimer.Interval = RebootTimeoutIntervalMilliseconds;
            _rebootTimer.SynchronizingObject = synchronizingObject;
        }

        #region Reset

        /// <summary>
        /// The timer starts after Reset is requested. Cleanup nulls the timer, and
        /// RebootTimerElapsed returns early when it finds it null.
        /// </summary>
        public void BeginExecute(Action finished, Action<string> error)
        {
            _finished = finished;
            _error = error;
            _session.Reset(RebootFinished);
            _rebootTimer.Start();
        }
        /// <summary>
        /// Any result other than Success is reported with a fixed message; the result value itself
        /// is not passed on.
        /// </summary>
        private void RebootFinished(Obtanix.DataAccess.SessionRequestResult result)
        {
            if (result != Obtanix.DataAccess.SessionRequestResult.Success)
            {
                SignalError("Error rebooting the control.");
                return;
            }

            SignalFinished();
        }
        #endregion Reset
        private void StartTimer(DateTime expirationTime)
        {
            _expirationTime = expirationTime;
        }
        private void RebootTimerElapsed()
        {
            if (_rebootTimer == null)
                return;
            SignalError("Timeout waiting for the control to reboot.");
        }
        private void RebootTimerException(Exception e)
        {
            SignalError(e.Message);
        }
        private void SignalFinished()
        {
            _rebootTimer.Stop();
            if (_finished != null)
                _finished();
            Cleanup();
        }
        /// <summary>
        /// Invokes the error callback before Cleanup clears it along with the timer and session
        /// references.
        /// </summary>
        private void SignalError(string errorMsg)
        {
            _rebootTimer.Stop();
            Trace.WriteLine(errorMsg, "VxService");
            if (_error != null)
                _error(errorMsg);
            Cleanup();
        }
        private void Cleanup()
        {
            if (_rebootTimer == null)
                return;
            _rebootTimer.Dispose();
            _rebootTimer = null;
            _session = null;
            _finished = null;
            _error = null;
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using System.Linq;
    using System.Text;
    using Obtanix.Update;
    using Obtanix.Utility;
    using Obtanix.VxService.Commands;
    using Obtanix.VxService.Tcp;
    using System.Diagnostics;
    using Obtanix.VxService;
    using System.ComponentModel;

    /// <summary>
    /// Starts an application by file name and finishes five seconds after the first Running status.
    /// It fails if the device rejects StartApp or if no Running status arrives before the poller's
    /// deadline.
    /// </summary>
    internal class StartAppOperation
    {
        public const double StartAppTimeoutMilliseconds = 100000;
        const int StartWaitTimeMilliseconds = 5000;
        private Obtanix.VxService.Tcp.Connection _connection;
        private PathName _appPath;
        private Action _finished;
        private Action<string> _error;
        private AppStatusPoller _statusPoller;
        private ISynchronizeInvoke _synchronizingObject;
        private Obtanix.Utility.Timer _startWaitTimer;

        public StartAppOperation(Connection connection, PathName applicationPath, ISynchronizeInvoke synchronizingObject)
        {
            _connection = connection;
            _appPath = applicationPath;
            _synchronizingObject = synchronizingObject;
            _statusPoller = new AppStatusPoller(connection, StatusReceived, SignalError, synchronizingObject);
        }

        public void BeginExecute(Action finished, Action<string> error)
        {
            _finished = finished;
            _error = error;
            // Sends only the file name part of the path, because StartApp rejects any name that
            // has a directory part.
            _connection.Send(new StartApp(_appPath.FileName, StartAppReply));
        }
        private void StartAppReply(Command command)
        {
            if (!command.DidSucceed)
            {
                SignalError("The device was not able to start the application " + command.ErrorMessage);
                return;
            }
            // Polling starts only once the device accepts StartApp, with a deadline 100 seconds
            // after that reply.
            _statusPoller.Start(DateTime.Now.AddMilliseconds(StartAppTimeoutMilliseconds));
        }
        private void StatusReceived(GetAppStatus.State applicationState, string appName)
        {
            // Polling continues during the five-second wait, and the null check stops later
            // Running replies from creating a second timer. Other states, and the reported name,
            // are ignored.
            if (applicationState == GetAppStatus.State.Running && _startWaitTimer == null)
            {
                _startWaitTimer = new Obtanix.Utility.Timer(SignalFinished, StartWaitTimerException);
                _startWaitTimer.Interval = StartWaitTimeMilliseconds;
                _startWaitTimer.SynchronizingObject = _synchronizingObject;
                _startWaitTimer.Start();
            }
        }
        private void StartWaitTimerException(Exception e)
        {
            SignalError(e.Message);
        }

        private void SignalFinished()
        {
            _statusPoller.Stop();
            if (_finished != null)
                _finished();
            Cleanup();
        }
        private void SignalError(string msg)
        {
            _statusPoller.Stop();
            var text = "Error starting the application: " + msg;
            Trace.WriteLine(text, "VxService");
            if (_error != null)
                _error(text);
            Cleanup();
        }
        private void Cleanup()
        {
            // The start wait timer is disposed here as well. The poller is disposed before Stop can be
            // called again, so a second SignalFinished or SignalError would throw on the null
            // poller.
            if (_startWaitTimer != null)
            {
                _startWaitTimer.Dispose();
                _startWaitTimer = null;
            }
            _statusPoller.Dispose();
            _statusPoller = null;
            _connection = null;
            _finished = null;
            _error = null;
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using Obtanix.VxService.Tcp;
    using System.Diagnostics;
    using Obtanix.VxService.Commands;
    using System.Linq;
    using System.Text;
    using Obtanix.Update;
    using Obtanix.Utility;
    using System.ComponentModel;

    /// <summary>
    /// Restarts the current application by stopping it and then starting it again under the name
    /// StopOperation read from status replies. An error from either step is reported once, with a
    /// restart prefix.
    /// </summary>
    internal class ResetOperation
    {
        private Connection _connection;
        private Action _finished;
        private Action<string> _error;
        private ISynchronizeInvoke _synchronizingObject;
        private StopOperation _stopOperation;

        public ResetOperation(Connection connection, ISynchronizeInvoke synchronizingObject)
        {
            _connection = connection;
            _synchronizingObject = synchronizingObject;
        }

        public void BeginExecute(Action finished, Action<string> error)
        {
            _finished = finished;
            _error = error;
            _stopOperation = new StopOperation(_connection, _synchronizingObject);
            _stopOperation.BeginExecute(StopOpFinished, SignalError);
        }
        private void StopOpFinished()
        {
            // StopOperation updates ApplicationName on every status reply, so it holds the name
            // from the last reply before the stop finished.
            var startOp = new StartAppOperation(_connection, _stopOperation.ApplicationName, _synchronizingObject);
            startOp.BeginExecute(SignalFinished, SignalError);
        }

        private void SignalFinished()
        {
            if (_finished != null)
                _finished();
            Cleanup();
        }
        private void SignalError(string msg)
        {
            // Nested messages stack their prefixes, for example "Error restarting the application:
            // Error stopping the application: Timeout".
            var text = "Error restarting the application: " + msg;
            Trace.WriteLine(text, "VxService");
            if (_error != null)
                _error(text);
            Cleanup();
        }
        private void Cleanup()
        {
            _connection = null;
            _finished = null;
            _error = null;
        }
    }
}
namespace Obtanix.VxService.Operations
{
    using System;
    using Obtanix.VxService.Commands;
    using Obtanix.VxService.Tcp;
    using Obtanix.Utility;
    using System.Diagnostics;
    using Obtanix.Update;
    using Obtanix.VxService;
    using System.ComponentModel;

    /// <summary>
    /// Stops the running application. It polls status without a deadline and sends StopApp once if
    /// the application is not already stopped. It then polls with a 25-second deadline until
    /// Stopped is reported, and finishes five seconds later.
    /// </summary>
    internal class StopOperation
    {
        private const int TimeoutMilliseconds = 20000;
        const int StopWaitTimeMilliseconds = 5000;
        private Connection _connection;
        private Action _finished;
        private Action<string> _error;
        private StopApp _stopAppCommand;
        private AppStatusPoller _statusPoller;
        private ISynchronizeInvoke _synchronizingObject;
        private Obtanix.Utility.Timer _stopWaitTimer;

        public StopOperation(Connection connection, ISynchronizeInvoke synchronizingObject)
        {
            _connection = connection;
            _synchronizingObject = synchronizingObject;
            _statusPoller = new AppStatusPoller(connection, StatusReceived, SignalError, synchronizingObject);
        }
        public PathName ApplicationName
        {
            get;
            private set;
        }

        public void BeginExecute(Action finished, Action<string> error)
        {
            _finished = finished;
            _error = error;
            _statusPoller.Start(DateTime.MaxValue);
        }
        /// <summary>
        /// On the first reply that is not Stopped, the poller is stopped from inside its own
        /// report, so it does not re-arm, and StopApp is sent. The stored command keeps StopApp
        /// from being sent twice. If the first reply already says Stopped, no StopApp is sent and
        /// only the wait timer runs.
        /// </summary>
        private void StatusReceived(GetAppStatus.State applicationState, string appName)
        {
            ApplicationName = new PathName(appName);
            if (applicationState == GetAppStatus.State.Stopped && _stopWaitTimer == null)
            {
                _stopWaitTimer = new Obtanix.Utility.Timer(SignalFinished, StopWaitTimerException);
                _stopWaitTimer.Interval = StopWaitTimeMilliseconds;
                _stopWaitTimer.SynchronizingObject = _synchronizingObject;
                _stopWaitTimer.Start();
            }
            else if (applicationState != GetAppStatus.State.Stopped && _stopAppCommand == null)
            {
                _statusPoller.Stop();
                _stopAppCommand = new StopApp(StopAppReply);
                _connection.Send(_stopAppCommand);
            }
        }
        private void StopAppReply(Command command)
        {
            if (!command.DidSucceed)
            {
                SignalError(command.ErrorMessage);
                return;
            }
            // Polling resumes only after the device accepts StopApp, now with a deadline 25000 ms
            // after the reply.
            _statusPoller.Start(DateTime.Now.AddMilliseconds(25000));
        }
        private void StopWaitTimerException(Exception e)
        {
            SignalError(e.Message);
        }

        private void SignalFinished()
        {
            _statusPoller.Stop();
            if (_finished != null)
                _finished();
            Cleanup();
        }
        private void SignalError(string msg)
        {
            _statusPoller.Stop();
            var text = "Error stopping the application: " + msg;
            Trace.WriteLine(text, "VxService");
            if (_error != null)
                _error(text);
            Cleanup();
        }
        private void Cleanup()
        {
            if (_stopWaitTimer != null)
            {
                _stopWaitTimer.Dispose();
                _stopWaitTimer = null;
            }
            _statusPoller.Dispose();
            _statusPoller = null;
            _connection = null;
            _finished = null;
            _stopAppCommand = null;
            _error = null;
            _synchronizingObject = null;
        }
    }
}
