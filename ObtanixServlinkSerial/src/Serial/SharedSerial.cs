/*
 * Serves serial-port or telephone-line sessions that several WCF clients share, with one service
 * instance per client. An open call closes this instance's earlier session, joins the static
 * SharedSessions registry (the first user of a name owns the session), closes again when the
 * channel faults or closes, and subscribes as the session's observer. Exchanges run only while the
 * session is connected, and each is tracked by a client-chosen id until completion, abort,
 * reconnect or close. Events and completions go back through the client callback on thread-pool
 * tasks, which drop the callback once its channel is no longer open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.Servlink.Serial;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Sessions are required, so each client proxy pairs with its own SharedSerial instance and
    /// receives events through ISharedSerialCallback.
    /// </summary>
    [ServiceKnownType(typeof(Win32Exception))]
    [ServiceContract(CallbackContract = typeof(ISharedSerialCallback), SessionMode = SessionMode.Required)]
    public interface ISharedSerial
    {
        [OperationContract(IsOneWay = true)]
        void HeartBeat();

        /// <summary>
        /// Two-way, so a FaultException from a failed open reaches the caller.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
        void OpenSession(string portName, int[] baudRates);

        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
        void OpenTelephoneSession(string lineName, string telephoneNumber);

        [OperationContract]
        void CloseSession();

        [OperationContract]
        void ReconnectSession();

        /// <summary>
        /// Returns once the exchange is queued; the reply comes later as ExchangeMessagesCompleted
        /// with the same exchangeId.
        /// </summary>
        [OperationContract]
        void ExchangeMessages(ushort exchangeId, byte[] requestMessage, float maxResponseSeconds, byte maxRetryCount, ushort priority);

        [OperationContract]
        void AbortMessageExchanges(ushort[] exchangeIds);
    }

    [ServiceContract]
    public interface ISharedSerialCallback
    {
        [OperationContract(IsOneWay = true)]
        void Connected(bool isOwner, byte maxExchangeCount, ushort maxDeviceInByteCount, ushort maxDeviceOutByteCount);

        [OperationContract(IsOneWay = true)]
        void Reconnecting();

        [OperationContract(IsOneWay = true)]
        void ExchangeMessagesCompleted(ushort exchangeId, byte[] replyMessage, DateTime whenCompleted);

        [OperationContract(IsOneWay = true)]
        void DiagnosticEvent(DiagnosticEventEnum type, string message);

        [OperationContract(IsOneWay = true)]
        void BaudRateChanged(int baudRate);

        [OperationContract(IsOneWay = true)]
        void OwnershipAcquired();

        [OperationContract(IsOneWay = true)]
        void TelephoneCallStatusChanged(TelephoneCallStatus status);
    }

    /// <summary>
    /// One instance per client session, and calls into that instance are serialized.
    /// </summary>
    [ServiceBehavior(
        AutomaticSessionShutdown = true,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single,
        UseSynchronizationContext = true)]
    public class SharedSerial : ISharedSerial, ISessionObserver
    {
        /// <summary>
        /// Shared by every SharedSerial instance, so clients that open the same port or line name
        /// share one Session.
        /// </summary>
        private static readonly SharedSessions _sharedSessions = new SharedSessions();

        /// <summary>
        /// Pending exchanges of this client only; an id can be reused once completion, abort,
        /// reconnect or close removes it.
        /// </summary>
        private readonly Dictionary<UInt16, MessageExchange> _exchangesById = new Dictionary<UInt16, MessageExchange>();
        /// <summary>
        /// Context that was current when the instance was built; ChannelBecameUnusable posts
        /// CloseSession to it instead of running it on the thread that raised the event.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// Null whenever no event should be relayed: before an open, after a close or a failed
        /// open, and after a send fails.
        /// </summary>
        private ISharedSerialCallback _callback;
        private bool _isOwner;
        private Session _session;

        public SharedSerial()
        {
            _synchronizationContext = SynchronizationContext.Current;
            Trace.WriteLine(GetType().Name + " created");
        }

        #region ISerialSharing Members

        public void HeartBeat() { }

        /// <summary>
        /// The callback is set before AddObserver so that the first session event can reach the
        /// client.
        /// </summary>
        public void OpenSession(string portName, int[] baudRates)
        {
            try
            {
                CloseSession(); // Any existing session is closed prior to opening a new one.
                // Captured after CloseSession, which clears it; observer events need it to reach the client.
                _callback = OperationContext.Current.GetCallbackChannel<ISharedSerialCallback>();

                // Server-side coding conventions:
                // - All backend exceptions can be automatically translated into a faulted channel state by following this 
                //   paradigm.
                // - An exception object needs to be decorated with the SerializableAttribute attribute in order to be serialized 
                //   and returned to the requestor.
                // - A Win32Exception object cannot be serialized as it doesn't provide a parameterless constructor.  As such, it
                //   will immediately fault the channel.  Rather, use another exception type or convert the object to a FaultException.

                try
                {
                    // If no session exists under portName, a new one is built from baudRates and
                    // isOwner is true; otherwise this client joins the existing session, its
                    // baudRates go unused, and isOwner is false. The OwnershipAcquired delegate
                    // also identifies this user in RemoveSessionUser, where delegate equality
                    // matches it because the target and method are the same.
                    _session = _sharedSessions.AddSessionUser(portName, baudRates, out _isOwner, OwnershipAcquired);
                }
                catch (IOException e)
                {
                    throw new FaultException(e.Message);
                }
                catch (ArgumentException e)
                {
                    throw new FaultException(e.Message); // Occurs when port doesn't exist or is in use.
                }

                // A client that disappears without calling CloseSession still gives up its user
                // slot; repeated closes do nothing because CloseSession returns when _session is
                // null.
                OperationContext.Current.Channel.Faulted += ChannelBecameUnusable;
                OperationContext.Current.Channel.Closed += ChannelBecameUnusable;

                _session.AddObserver(this);
            }
            catch
            {
                // A failed open leaves no callback, so no event reaches this client.
                _callback = null;
                throw;
            }
        }

        /// <summary>
        /// Works like OpenSession but is keyed by lineName; telephoneNumber is used only when this
        /// client creates the session.
        /// </summary>
        public void OpenTelephoneSession(string lineName, string telephoneNumber)
        {
            try
            {
                CloseSession();
                _callback = OperationContext.Current.GetCallbackChannel<ISharedSerialCallback>();

                try
                {
                    _session = _sharedSessions.AddSessionUser(lineName, telephoneNumber, out _isOwner, OwnershipAcquired);
                }
                catch (IOException e)
                {
                    throw new FaultException(e.Message);
                }
                catch (ArgumentException e)
                {
                    throw new FaultException(e.Message); // Occurs when port doesn't exist or is in use.
                }

                OperationContext.Current.Channel.Faulted += ChannelBecameUnusable;
                OperationContext.Current.Channel.Closed += ChannelBecameUnusable;

                _session.AddObserver(this);
            }
            catch
            {
                _callback = null;
                throw;
            }
        }

        /// <summary>
        /// Removes the observer first so that no further events arrive, then has SharedSessions
        /// drop this user. If this user was the owner, the next user in order is told that it now
        /// owns the session; if no user is left, the session is disposed. Pending exchanges are
        /// discarded without completion callbacks.
        /// </summary>
        public void CloseSession()
        {
            if (_session == null) return;

            _session.RemoveObserver(this);
            _isOwner = false;
            _callback = null;
            // Example: users A, B and C with A as owner; B closing only removes B, then A closing
            // makes B the owner, and a sole remaining user closing disposes the session.
            _sharedSessions.RemoveSessionUser(_session, OwnershipAcquired);
            _session = null;
            _exchangesById.Clear();
        }

        /// <summary>
        /// Does nothing without a session; Reconnect acts on the Session object that all its users
        /// share.
        /// </summary>
        public void ReconnectSession()
        {
            if (_session == null) return;

            _session.Reconnect();
            _exchangesById.Clear();
        }

        /// <summary>
        /// Faults when no session is open, when it is not connected, or when exchangeId is still
        /// pending; a maxResponseSeconds of 2.5 becomes a 2.5-second TimeSpan.
        /// </summary>
        public void ExchangeMessages(UInt16 exchangeId, Byte[] requestMessage, Single maxResponseSeconds, Byte maxRetryCount, UInt16 priority)
        {
            EnsureConnected();

            if (_exchangesById.ContainsKey(exchangeId))
                throw new FaultException("Invalid exchangeId value; value is associated with an existing pending exchange.");

            // Save-off the message exchage object to ensure its life-time.
            MessageExchange messageExchange = new MessageExchange(
                exchangeId,
                requestMessage,
                TimeSpan.FromSeconds(maxResponseSeconds),
                maxRetryCount,
                priority,
                MessagesExchanged);

            _session.BeginMessageExchange(messageExchange);
            _exchangesById.Add(exchangeId, messageExchange);
        }

        public void AbortMessageExchanges(UInt16[] exchangeIds)
        {
            if (_session == null || !_session.IsConnected) return;

            List<MessageExchange> messageExchanges = new List<MessageExchange>();

            // Unknown ids are skipped, and a repeated id aborts only once: ids {5, 5, 9} with only
            // 5 pending yield one exchange.
            foreach (UInt16 exchangeId in exchangeIds)
            {
                if (_exchangesById.ContainsKey(exchangeId))
                {
                    messageExchanges.Add(_exchangesById[exchangeId]);
                    _exchangesById.Remove(exchangeId);
                }
            }

            _session.AbortMessageExchanges(messageExchanges);
        }

        #endregion

        private void ChannelBecameUnusable(object sender, EventArgs e)
        {
            _synchronizationContext.Post(s => CloseSession(), null);
        }

        /// <summary>
        /// Called by SharedSessions when the previous owner closes; the flag is set before the
        /// client is told.
        /// </summary>
        private void OwnershipAcquired()
        {
            _isOwner = true;

            InvokeCallbackAsynch(() => _callback.OwnershipAcquired());
        }

        #region MessageExchange Method Calls

        /// <summary>
        /// Completion handler given to each MessageExchange; the entry is removed before the client
        /// hears of the result, so the id is free again.
        /// </summary>
        private void MessagesExchanged(UInt16 exchangeId, Byte[] replyMessage, DateTime whenCompleted)
        {
            _exchangesById.Remove(exchangeId); // Remove pending exchange as call has now completed...

            InvokeCallbackAsynch(() => _callback.ExchangeMessagesCompleted(exchangeId, replyMessage, whenCompleted));
        }

        #endregion

        #region Session Error-Handling and Event-Publishing Method Calls

        /// <summary>
        /// Raises one fault when no session was opened and another when the session is not yet
        /// connected.
        /// </summary>
        private void EnsureConnected()
        {
            if (_session == null)
                throw new FaultException("A session must be opened prior to invoking this operation.");

            if (!_session.IsConnected)
                throw new FaultException("The session must be connected when invoking this operation; session is connecting.");
        }

        void ISessionObserver.SessionConnected(Session session)
        {
            // The limits are read now, but _isOwner is read only when the queued callback runs.
            Byte maxExchgCount = session.MaxExchangeCount;
            UInt16 maxInByteCount = session.MaxDeviceInByteCount;
            UInt16 maxOutByteCount = session.MaxDeviceOutByteCount;

            InvokeCallbackAsynch(new Action(() => _callback.Connected(_isOwner, maxExchgCount, maxInByteCount, maxOutByteCount)));
        }

        void ISessionObserver.SessionReconnecting(Session session)
        {
            // Pending exchanges are dropped without ExchangeMessagesCompleted, so Reconnecting is
            // the client's only signal.
            _exchangesById.Clear();

            InvokeCallbackAsynch(() => _callback.Reconnecting());
        }

        void ISessionObserver.DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message)
        {
            InvokeCallbackAsynch(() => _callback.DiagnosticEvent(diagnosticEvent, message));
        }

        void ISessionObserver.BaudRateChanged(int baudRate)
        {
            InvokeCallbackAsynch(() => _callback.BaudRateChanged(baudRate));
        }

        void ISessionObserver.TelephoneCallStatusChanged(TelephoneCallStatus status)
        {
            InvokeCallbackAsynch(() => _callback.TelephoneCallStatusChanged(status));
        }

        #endregion

        #region Private Methods

        // Invokes callback asynchronously to avoid potential freezing scenarios.
        private void InvokeCallbackAsynch(Action action)
        {
            // Queue up a call to a thread-pool thread to invoke the callback.
            // Using task instead of 'BeginInvoke' as it use the windows common thread-pool.
            // (see http://stackoverflow.com/questions/5646820/asynchronous-programming-begininvoke-vs-task-factory-startnew-vs-begininvoke)
            Task.Run(() =>
            {
                try
                {
                    // The callback may have been cleared between queuing and running, in which
                    // case the event is dropped.
                    if (_callback == null) return;

                    // Once the callback channel is no longer open, the callback is dropped for
                    // good, and events stay silent until the next open sets it again.
                    if (((ICommunicationObject)_callback).State != CommunicationState.Opened)
                    {
                        _callback = null;
                        return;
                    }

                    action();
                }
                catch (ObjectDisposedException)
                {
                    _callback = null; // Occurs when a client disappears after a communication call has been initiated.
                }
                catch (CommunicationException)
                {
                    // A failed send likewise stops all further events to this client.
                    _callback = null;
                }
                catch (Exception ex)
                {
                    // Any other failure is only traced, and the callback is kept.
                    Trace.WriteLine(ex);
                }
            });
        }

        #endregion
    }
}
