/*
 * Runs one CANopen SDO channel to a remote node, keeping at most one message exchange in flight
 * and queueing the rest by priority. Send transmits at once when idle and queues otherwise.
 * ReceiveMessage feeds each reply to the pending exchange, then either sends that exchange's next
 * request frame or moves on to the next queued exchange. Nothing here runs on a timer, so the
 * owner must call Retry periodically to resend after a timeout. Dispose aborts the pending and
 * queued exchanges and detaches the channel.
 */
using System;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Utility;
using ISignal = Obtanix.DataAccess.ISignal;

namespace Obtanix.CanOpen
{
    internal class Sdo : IDisposable
    {
        public enum RetryStatus
        {
            NoResendRequired,
            Resent,
            RetryLimitExceeded
        }

        /// <summary>
        /// One resend per timeout cycle; each received reply restores this count.
        /// </summary>
        public const int RetryLimit = 1;

        private const int CanOpenMessageByteCount = 8;

        private readonly TimeSpan _timeout;

        /// <summary>
        /// Has no effect while _retryLimitingEnabled is false.
        /// </summary>
        private int _retriesRemaining;

        private DateTime _timeoutTime;

        private bool _retryLimitingEnabled;

        private readonly CanIdentifier _requestCobId;
        private readonly CanIdentifier _replyCobId;

        private ICanChannel _channel;

        private IMessageExchange _pendingExchange;

        private readonly PriorityQueue<IMessageExchange> _unsentExchanges = new PriorityQueue<IMessageExchange>();

        public Sdo(CanIdentifier requestCobId, CanIdentifier replyCobId, ICanChannel channel, TimeSpan timeout)
        {
            _requestCobId = requestCobId;
            _replyCobId = replyCobId;
            _channel = channel;
            _timeout = timeout;
            RetriesRemaining = RetryLimit;
        }

        /// <summary>
        /// Uses the default SDO identifiers: 1536 (0x600) plus the node ID for requests and 1408
        /// (0x580) plus the node ID for replies, so node 5 uses 0x605 and 0x585.
        /// </summary>
        public Sdo(uint remoteNodeId, ICanChannel channel, TimeSpan timeout)
            : this(new CanIdentifier(CanIdentifier.SizeEnum.Standard, 1536 + remoteNodeId), new CanIdentifier(CanIdentifier.SizeEnum.Standard, 1408 + remoteNodeId), channel, timeout)
        {
        }

        public void Dispose()
        {
            AbortAllExchanges();
            _channel = null;
        }

        /// <summary>
        /// A negative value turns retry limiting off, so Retry then resends without limit.
        /// </summary>
        public int RetriesRemaining
        {
            set
            {
                _retryLimitingEnabled = value >= 0;
                _retriesRemaining = value;
            }
        }

        public void Send(IMessageExchange exchange, int priority)
        {
            if (HasPendingExchanges)
            {
                _unsentExchanges.Enqueue(exchange, priority);
            }
            else
            {
                Send(exchange);
                _pendingExchange = exchange;
            }
        }

        /// <summary>
        /// Returns NoResendRequired before the deadline. Example with RetryLimit 1: the first
        /// timeout resends and leaves 0 retries; the next timeout returns RetryLimitExceeded and
        /// keeps the exchange pending for the owner to handle.
        /// </summary>
        public RetryStatus Retry()
        {
            if (!HasPendingExchanges || DateTime.Now.CompareTo(_timeoutTime) < 0)
            {
                return RetryStatus.NoResendRequired;
            }
            if (_pendingExchange.IsFinished || _pendingExchange.Aborted)
            {
                StartNextExchange();
                return RetryStatus.NoResendRequired;
            }
            if (_retryLimitingEnabled)
            {
                if (_retriesRemaining <= 0)
                {
                    return RetryStatus.RetryLimitExceeded;
                }
                _retriesRemaining--;
            }
            Send(_pendingExchange);
            return RetryStatus.Resent;
        }

        /// <summary>
        /// A frame on this client's own request identifier means another client is using the same
        /// SDO, so it is logged and refused.
        /// </summary>
        public bool WillReceiveMessage(CanIdentifier cobId)
        {
            if (cobId.Equals(_requestCobId))
            {
                Trace.WriteLine("Error: SDO contention; received request message for the same SDO as is used by this client.");
                return false;
            }
            return HasPendingExchanges && (cobId.Equals(_replyCobId) || cobId.Equals(_requestCobId));
        }

        /// <summary>
        /// An exchange aborted while in flight is given no reply data, but its reply still moves
        /// the queue on here.
        /// </summary>
        public void ReceiveMessage(CanIdentifier cobId, DataStream dataStream)
        {
            if (!HasPendingExchanges)
            {
                return;
            }
            if (!_pendingExchange.Aborted)
            {
                _pendingExchange.ReadReplyFrom(dataStream);
                // ReadReplyFrom can lead to Dispose, which clears the channel; returning here
                // avoids sending on it.
                if (Disposed)
                {
                    return;
                }
            }
            RetriesRemaining = RetryLimit;
            if (!HasPendingExchanges || _pendingExchange.IsFinished || _pendingExchange.Aborted)
            {
                StartNextExchange();
                return;
            }
            // The exchange is not finished, so its next request frame is sent, as in a segmented
            // transfer.
            Send(_pendingExchange);
        }

        /// <summary>
        /// A queued exchange is removed from the queue. The in-flight exchange is only marked, and
        /// the queue moves on when its reply arrives or Retry sees the abort.
        /// </summary>
        public void Abort(IMessageExchange exchange)
        {
            _unsentExchanges.Remove(exchange);
            exchange.Abort();
        }

        public bool HasPendingExchanges { get { return _pendingExchange != null; } }

        private bool Disposed { get { return _channel == null; } }

        /// <summary>
        /// Each request is padded to the 8-byte CAN frame, and each send restarts the timeout
        /// deadline.
        /// </summary>
        private void Send(IMessageExchange exchange)
        {
            var stream = new MemoryDataStream(CanOpenMessageByteCount);
            exchange.WriteRequestTo(stream);
            stream.SetLength(CanOpenMessageByteCount);
            _channel.Send(_requestCobId, stream.EncodedData);
            _timeoutTime = DateTime.Now.Add(_timeout);
        }

        private void StartNextExchange()
        {
            _pendingExchange = null;
            if (_unsentExchanges.Count > 0)
            {
                _pendingExchange = _unsentExchanges.Dequeue();
                Send(_pendingExchange);
            }
        }

        private void AbortAllExchanges()
        {
            if (HasPendingExchanges)
            {
                _pendingExchange.Abort();
                _pendingExchange = null;
            }
            while (_unsentExchanges.Count > 0)
            {
                _unsentExchanges.Dequeue().Abort();
            }
        }
    }
}
