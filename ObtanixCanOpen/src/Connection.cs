/*
 * Ties one SDO object for a remote node to a CAN channel and moves every send, abort, received
 * frame and retry tick onto the thread of an ISynchronizeInvoke object. Calls made from other
 * threads are re-posted with BeginInvoke. Incoming frames are filtered, copied and delivered
 * later. A one-shot timer asks the SDO to retry at half the timeout and is re-armed after each
 * tick. One lock guards the SDO and the disposed state, and when retries run out or a retry
 * throws, CommunicationFailed is posted and the connection disposes itself.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal sealed class Connection
    {
        /// <summary>
        /// Priority used by the one-argument Send overload.
        /// </summary>
        public const int DefaultPriority = 250;
        private readonly object _mutex = new object();
        private readonly ICanChannel _channel;
        private readonly Sdo _defaultSdo;
        /// <summary>
        /// Also serves as the disposed flag: IsDisposed is true once Dispose sets this to null, so
        /// every entry point checks it before touching the SDO.
        /// </summary>
        private ISynchronizeInvoke _synchronizingObject;
        private readonly System.Timers.Timer _retryTimer;
        /// <summary>
        /// Counts retries that actually resent a request; read through Resends and traced on
        /// dispose.
        /// </summary>
        private int _resendCounter;

        /// <summary>This method must be thread safe</summary>
        public Connection(uint remoteNodeId, ICanChannel channel, ISynchronizeInvoke synchronizingObject, TimeSpan timeout)
        {
            _synchronizingObject = synchronizingObject;
            _channel = channel;
            _defaultSdo = new Sdo(remoteNodeId, _channel, timeout);

            _channel.MessageReceived += MessageReceived;

            // Half the timeout, so a 2 second timeout gives a 1000 ms tick; the timer starts at
            // once.
            _retryTimer = CreateRetryTimer((int) timeout.TotalMilliseconds/2);
        }


        public void Dispose()
        {
            // Returns early without taking the lock when already disposed.
            if (IsDisposed)
            {
                return;
            }
            lock (_mutex)
            {
                // Timer and channel handlers are detached first so no further callbacks arrive
                // during teardown.
                _retryTimer.Elapsed -= RetryTimerElapsed;
                _retryTimer.Dispose();
                _channel.MessageReceived -= MessageReceived;


                CommunicationFailed = null;
                // Clearing this is what marks the connection as disposed.
                _synchronizingObject = null;
                _defaultSdo.Dispose();

                if (_resendCounter > 0)
                {
                    System.Diagnostics.Trace.WriteLine(DateTime.Now.TimeOfDay + " Communication Errors");
                    System.Diagnostics.Trace.WriteLine("    Retries " + _resendCounter);
                }
            }
        }


        /// <summary>This method must be thread safe</summary>
        public void Send(IMessageExchange exchange)
        {
            Send(exchange, DefaultPriority);
        }


        /// <summary>This method must be thread safe</summary>
        public void Send(IMessageExchange exchange, int priority)
        {
            lock (_mutex)
            {
                if (IsDisposed)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".Send() called after dispose().");
                    return;
                }

                // Off the synchronizing thread, the call is re-posted to that thread and returns
                // at once, so the SDO is only reached from that thread and a send made elsewhere
                // is queued, not done synchronously.
                if (_synchronizingObject.InvokeRequired)
                {
                    _synchronizingObject.BeginInvoke(new SendDelegate(Send), new object[] {exchange, priority});
                    return;
                }

                _defaultSdo.Send(exchange, priority);
            }
        }


        public void Abort(IMessageExchange exchange)
        {
            // Null or already finished exchanges are ignored without locking.
            if (exchange == null || exchange.IsFinished)
            {
                return;
            }

            lock (_mutex)
            {
                if (IsDisposed)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".Abort() called after dispose().");
                    return;
                }

                if (_synchronizingObject.InvokeRequired)
                {
                    _synchronizingObject.BeginInvoke(new Action<IMessageExchange>(Abort), new object[] {exchange});
                    return;
                }

                _defaultSdo.Abort(exchange);
            }
        }


        public event Action CommunicationFailed;


        public int Resends
        {
            get { return _resendCounter; }
        }


        public bool IsDisposed
        {
            get { return _synchronizingObject == null; }
        }


        /// <summary>This method must be thread safe</summary>
        private void SignalCommunicationFailed()
        {
            // Posted rather than invoked directly, and needs _synchronizingObject to be non-null,
            // which is why the retry handler calls it before Dispose.
            if (CommunicationFailed != null) _synchronizingObject.BeginInvoke(CommunicationFailed, null);
        }


        private void MessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            lock (_mutex)
            {
                // Frames the SDO does not expect are dropped here, on the channel's thread, before
                // any copy or post.
                if (IsDisposed || !_defaultSdo.WillReceiveMessage(canFrameInfo.Identifier))
                    return;
                // Must make a copy of data so it can be receive asynchronously!
                DataStream dataStream = new MemoryDataStream(canFrameInfo.Data, true, false);
                // Delivery runs later on the synchronizing thread, so the lambda takes the lock
                // again and re-checks IsDisposed, because the connection may have been disposed in
                // between.
                _synchronizingObject.BeginInvoke(new Action(() =>
                {
                    lock (_mutex)
                    {
                        if (!IsDisposed)
                        {
                            _defaultSdo.ReceiveMessage(canFrameInfo.Identifier, dataStream);
                        }
                    }
                }), null);
                return;
            }
        }


        private void RetryTimerElapsed(object source, ElapsedEventArgs args)
        {
            lock (_mutex)
            {
                if (IsDisposed)
                {
                    return;
                }
                try
                {
                    // Resent bumps the counter and re-arms the timer; RetryLimitExceeded posts the
                    // failure and disposes; any other status only re-arms.
                    var retryStatus = _defaultSdo.Retry();
                    if (retryStatus == Sdo.RetryStatus.Resent) _resendCounter++;

                    if (retryStatus == Sdo.RetryStatus.RetryLimitExceeded)
                    {
                        // Must come before Dispose, which clears the event and the synchronizing
                        // object; calling Dispose inside this lock works because the lock is
                        // re-entrant.
                        SignalCommunicationFailed();
                        Dispose();
                        return;
                    }
                    // Needed because AutoReset is false: each tick fires once and is restarted
                    // only here, after the retry work, so ticks never overlap.
                    _retryTimer.Start();
                    return;
                }
                catch (Exception ex)
                {
                    // An exception from Retry is handled the same way as exceeding the retry
                    // limit.
                    System.Diagnostics.Trace.WriteLine(ex);
                    SignalCommunicationFailed();
                    Dispose();
                    return;
                }
            }
        }


        private System.Timers.Timer CreateRetryTimer(int milliseconds)
        {
            var timer = new System.Timers.Timer(milliseconds);
            timer.Elapsed += RetryTimerElapsed;
            timer.AutoReset = false;
            // With a synchronizing object set, Elapsed is marshalled onto the same thread as sends
            // and received frames.
            timer.SynchronizingObject = _synchronizingObject;
            timer.Start();
            return timer;
        }


        public bool HasPendingExchanges
        {
            get
            {
                // Read under the lock but on the caller's thread, not marshalled.
                lock (_mutex)
                {
                    return _defaultSdo.HasPendingExchanges;
                }
            }
        }

        #region Nested type: SendDelegate


        /// <summary>
        /// Matches Send(exchange, priority) so BeginInvoke can re-post that overload.
        /// </summary>
        private delegate void SendDelegate(IMessageExchange exchange, int priority);

        #endregion
    }
}
