/*
 * Wraps a shared serial client as one connection to a device. Each request is serialized and
 * handed to the client under a 16-bit exchange id, then tracked in a table until the client's
 * completion event returns reply bytes for that id, which are fed back to the matching exchange.
 * Size limits and timeouts come from the device limits reported at connect time. The constructor
 * subscribes to four client events and Dispose unsubscribes them; after that, sends are dropped
 * and completions ignored. A send failure or a client reconnect disposes the connection before
 * raising CommunicationFailed or ReconnectionStarted.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Utility;

#endregion

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// The class represents a high-speed connecting instance between Servlink and the particular device
    /// it owns or collaborates with.
    /// </summary>
    internal sealed class Connection : IConnection
    {
        // 255 means infinite
        private const byte UnlimitedRetries = 255;
        // If not 255, when 1 retry, means up to 2 tries will be attempted.
        private const byte RetryLimit = 1;

        #region Public methods

        private readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Exchanges handed to the shared client and still awaiting a reply, keyed by the id they
        /// were sent under; the table is emptied on completion, on abort and on dispose.
        /// </summary>
        private readonly Dictionary<ushort, IMessageExchange> _sentExchanges = new();
        private readonly TimeSpan _largeExchangeTimeout;
        private readonly int _requestByteCountLimit;
        private readonly int _replyByteCountLimit;
        private readonly SharedSerialClient _sharedSerialClient;
        /// <summary>
        /// Next id to send under; it wraps from 65535 to 0 and skips ids still in the table.
        /// </summary>
        private ushort _exchangeId;
        private bool _isDisposed;
        private ISynchronizeInvoke? _synchronizingObject;
        private bool _retryForever;
        private int _deviceInitiatedResendCounter;
        private int _resendCounter;
        private int _corruptCounter;
        private int _framingErrorCounter;
        public event Action? CommunicationFailed;
        public event Action? ReconnectionStarted;

        /// <summary>
        /// The device limits arrive from the shared client's Connected event; maxExchangeCount must
        /// be nonzero because the request limit divides by it.
        /// </summary>
        public Connection(SharedSerialClient sharedSerialClient,
            byte maxExchangeCount, ushort maxDeviceInByteCount, ushort maxDeviceOutByteCount, ISynchronizeInvoke synchronizingObject, bool isOwner)
        {
            _synchronizingObject = synchronizingObject;
            _sharedSerialClient = sharedSerialClient;
            _sharedSerialClient.MessagesExchanged += ExchangeMessagesCompleted;
            _sharedSerialClient.Reconnecting += Reconnecting;
            _sharedSerialClient.DiagnosticEvent += DiagnosticEvent;
            _sharedSerialClient.OwnershipAcquired += OwnershipAcquired;
            IsOwner = isOwner;
            // The device input buffer is shared among concurrent exchanges, e.g. 512 bytes over 2
            // exchanges gives 256 per packet, and (256 - 2) / 2 - 4 = 123 data bytes per request.
            _requestByteCountLimit = MinimumDataBytesInPacket(maxDeviceInByteCount / maxExchangeCount);
            // A device that reports no output limit (zero) gets the request limit for replies as
            // well.
            _replyByteCountLimit = maxDeviceOutByteCount > 0 ? MinimumDataBytesInPacket(maxDeviceOutByteCount) : _requestByteCountLimit;
            // Each allowed concurrent exchange adds half a second to the one-second base, e.g. 2
            // exchanges give 2 s, and large exchanges then get 3 × 2 = 6 s.
            _defaultTimeout += TimeSpan.FromMilliseconds(maxExchangeCount * 500);
            // enough time to transfer in each direction at 38400 baud + overhead
            _largeExchangeTimeout = TimeSpan.FromSeconds(3 * _defaultTimeout.TotalSeconds);
        }

        public void Dispose()
        {
            // Repeated calls do nothing, so the failure and reconnect paths can dispose without
            // checking first.
            if (_isDisposed)
                return;
            _sentExchanges.Clear();
            _isDisposed = true;
            // Clearing the events stops any later callback from reaching subscribers of a dead
            // connection.
            CommunicationFailed = null;
            ReconnectionStarted = null;
            _synchronizingObject = null;
            // The shared client outlives this connection, so leaving these handlers attached would
            // keep routing its events here.
            _sharedSerialClient.MessagesExchanged -= ExchangeMessagesCompleted;
            _sharedSerialClient.Reconnecting -= Reconnecting;
            _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
            _sharedSerialClient.OwnershipAcquired -= OwnershipAcquired;

            // The error summary is traced only when at least one counter is nonzero.
            if (_resendCounter > 0 || _deviceInitiatedResendCounter > 0
                                   || _corruptCounter > 0 || _framingErrorCounter > 0)
            {
                Trace.WriteLine(DateTime.Now.TimeOfDay + " Communication Errors");
                Trace.WriteLine("    Retries " + _resendCounter);
                Trace.WriteLine("    Device Initated Retries " + _deviceInitiatedResendCounter);
                Trace.WriteLine("    Corrupt Packets " + _corruptCounter);
                Trace.WriteLine("    Framing Errors " + _framingErrorCounter);
            }
        }

        public int RequestByteCountLimit { get { return _requestByteCountLimit; } }
        public int ReplyByteCountLimit { get { return _replyByteCountLimit; } }

        /// <summary>
        /// Setting this affects only later Send calls, switching their retry limit between one
        /// retry and the unlimited value.
        /// </summary>
        public bool AllowSlowReplies
        {
            get { return _retryForever; }
            set { _retryForever = value; }
        }

        public string CommunicationStatistics 
        { 
            get
            {
                return "Errors for this connection:" + '\n'
                                + " Retries " + _resendCounter + '\n'
                                + " Device Initated Retries " + _deviceInitiatedResendCounter + '\n'
                                + " Corrupt Packets " + _corruptCounter + '\n'
                                + " Framing Errors " + _framingErrorCounter;
            }
        }

        /// <summary>
        /// Sums all four counters that DiagnosticEvent maintains.
        /// </summary>
        public int TotalErrorCount
        {
            get { return _corruptCounter + _framingErrorCounter + _resendCounter + _deviceInitiatedResendCounter; }
        }

        public bool HasPendingExchanges
        {
            get { return _sentExchanges.Count > 0; }
        }

        public void Send(IMessageExchange exchange)
        {
            Send(exchange, UpdateGroup.DefaultPriority);
        }
        /// <summary>
        /// A disposed connection drops the exchange after tracing; it is not queued and no callback
        /// follows.
        /// </summary>
        public void Send(IMessageExchange exchange, int priority)
        {
            if (_isDisposed)
            {
                Trace.WriteLine(GetType() + ".Send() called after dispose().");
                return;
            }

            try
            {
                MemoryDataStream requestData = new MemoryDataStream(false, true);
                exchange.WriteRequestTo(requestData);
                TimeSpan timeoutDuration = exchange.IsLarge ? _largeExchangeTimeout : _defaultTimeout;
                // With RetryLimit at 1 a request is tried at most twice; 255 tells the client to
                // retry without limit.
                byte retryLimit = _retryForever ? UnlimitedRetries : RetryLimit;
                _sharedSerialClient.ExchangeMessages(_exchangeId, requestData.EncodedData, (float)timeoutDuration.TotalSeconds, retryLimit, (ushort) priority);
                // The exchange is recorded only after the client accepted the request, so a
                // throwing ExchangeMessages leaves nothing in the table.
                _sentExchanges.Add(_exchangeId, exchange);
                IncrementExchangeId();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(GetType() + ".Send() failure: " + ex);
                // Any failure to serialize or hand off the request ends the whole connection, not
                // just this exchange.
                IndicateCommunicationFailed();
            }
        }

        private void IndicateCommunicationFailed()
        {
            // The handler is captured first because Dispose nulls the event.
            Action? communicationFailed = CommunicationFailed;
            Dispose();
            communicationFailed?.Invoke();
        }

        public void AbortMessageExchange(IMessageExchange exchange)
        {
            // A finished exchange is left untouched.
            if (exchange.IsFinished)
                return;
            // The exchange is marked aborted even when it is no longer tracked, so a late reply is
            // not read into it.
            exchange.Abort();
            if (!FindExchangeId(exchange, out var exchangeId))
                return; // Exchange no longer in the sent queue
            _sharedSerialClient.AbortMessageExchanges(new[] { exchangeId });
            _sentExchanges.Remove(exchangeId);
        }

        public bool IsOwner { get; private set; }

        private bool FindExchangeId(IMessageExchange exchange, out ushort exchangeId)
        {
            // Matching is by reference and scans the whole table; with no match FirstOrDefault
            // yields a pair with a null Value and key 0, so the result is false.
            KeyValuePair<ushort, IMessageExchange> match = _sentExchanges.FirstOrDefault(id_exchg => ReferenceEquals(exchange, id_exchg.Value));
            exchangeId = match.Key;
            return match.Value != null;
        }

        private void IncrementExchangeId()
        {
            // Incrementing a ushort wraps, so after 65535 the search continues from 0, past any id
            // still awaiting a reply.
            do { _exchangeId++; } while (_sentExchanges.ContainsKey(_exchangeId)); // Skip ids that are in use
        }

        private void Reconnecting()
        {
            // Captured before Dispose clears the event, as in IndicateCommunicationFailed.
            Action? reconnectedCallback = ReconnectionStarted;
            Dispose();
            reconnectedCallback?.Invoke();
        }

        private void ExchangeMessagesCompleted(ushort exchangeId, byte[] serverMessage, DateTime whenCompleted)
        {
            if (_isDisposed)
            {
                return;
            }
            CompleteExchange(exchangeId, serverMessage);
        }

        private void CompleteExchange(ushort exchangeId, byte[]? replyMessage)
        {
            // Ids not in the table are ignored, e.g. exchanges already aborted or completed.
            if (!_sentExchanges.ContainsKey(exchangeId))
                return;

            // empty reply is valid if there was an internal error but should still be parsed by exchange
            IMessageExchange exchange = _sentExchanges[exchangeId];
            // The entry is removed before the abort check so aborted exchanges do not stay in the
            // table.
            _sentExchanges.Remove(exchangeId);
            if (exchange.Aborted)
                return;
            if (replyMessage is null)
            {
                // The exchange is dropped without reading a reply; only the trace records it.
                Trace.WriteLine("Null reply message.", "Servlink.Serial"); // a reply message could be null on a disconnect
                return;
            }

            DeliverReply(exchange, replyMessage);
        }

        private static void DeliverReply(IMessageExchange exchange, byte[] replyMessage)
        {
            DataStream replyDataStream = new DataStream(new MemoryStream(replyMessage), false, true);
            exchange.ReadReplyFrom(replyDataStream);
            // Bytes left unread after the exchange parsed its reply are traced, not treated as an
            // error.
            if (replyDataStream.Length > replyDataStream.Position)
            {
                Trace.WriteLine("Reply was longer than expected");
            }
        }

        private void DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message)
        {
            // Only these four diagnostic kinds are counted; any other kind is ignored here.
            switch (diagnosticEvent)
            {
                case DiagnosticEventEnum.Resend:
                    _resendCounter++;
                    break;
                case DiagnosticEventEnum.CorruptMessage:
                    _corruptCounter++;
                    break;
                case DiagnosticEventEnum.DeviceInitiatedResend:
                    _deviceInitiatedResendCounter++;
                    break;
                case DiagnosticEventEnum.FramingError:
                    _framingErrorCounter++;
                    break;
            }
        }

        private void OwnershipAcquired()
        {
            // Ownership can be gained after construction but is never cleared here.
            IsOwner = true;
        }

        /// <summary>
        /// Example: 100 bytes give (100 - 2) / 2 - 4 = 45; any packet of 11 bytes or fewer clamps
        /// to 0.
        /// </summary>
        private static int MinimumDataBytesInPacket(int packetByteCount)
        {
            // needed for one pad ('random' bytes).  assumes no frame overhead because of no minimum bytes per frame
            return Math.Max((packetByteCount - 2)/2 - 4, 0);
        }
        #endregion
    }
}
