/*
 * Runs one background thread that owns a Kvaser CANlib channel handle. The thread opens the
 * channel and goes on bus, then waits on three handles: disposal, the driver's receive event and a
 * clear request. Each time one fires, it drains the receive queue. All CANlib calls on the handle
 * run on that thread, and Clear only signals it and waits for the answer. Good frames go to the
 * message callback, setup failures go to the error callback, and the handle is closed when the
 * loop ends.
 */
using System;
using System.Threading;
using canlibCLSNET;

namespace Obtanix.Can.Kvaser
{
    internal class Reader : IDisposable
    {
        private readonly Thread _readerThread;
        /// <summary>
        /// Manual-reset, so once set it stays signalled for every later WaitAny and IsDisposed
        /// check.
        /// </summary>
        readonly EventWaitHandle _disposed = new ManualResetEvent(false);
        private readonly int _channelNum;
        int _handle;
        private Action<ReceivedFrameInfo> _messageReceived;
        private Action<Exception> _unrecoverableError;
        readonly EventWaitHandle _clearRequested = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so each Set releases one waiting Clear call and then drops back to
        /// unsignalled.
        /// </summary>
        readonly EventWaitHandle _clearFinished = new AutoResetEvent(false);

        public Reader(int channelNum, Action<ReceivedFrameInfo> messageReceived, Action<Exception> unrecoverableError)
        {
            _channelNum = channelNum;
            _messageReceived = messageReceived;
            _unrecoverableError = unrecoverableError;
            _readerThread = new Thread(Run) { Name = GetType().FullName, Priority = ThreadPriority.AboveNormal, IsBackground = true };
            _readerThread.Start();
        }

        /// <summary>
        /// Only signals the thread and does not wait for it; the loop breaks at its next wake-up
        /// and closes the handle in its finally block.
        /// </summary>
        public void Dispose()
        {
            _messageReceived = null;
            _disposed.Set();
        }

        private void Run()
        {
            // The flags ask CANlib not to take init access, to open even if the channel is held
            // exclusively, to accept virtual channels and to require extended-identifier support;
            // a negative result is an error code.
            _handle = Canlib.canOpenChannel(_channelNum, Canlib.canOPEN_NO_INIT_ACCESS | Canlib.canOPEN_OVERRIDE_EXCLUSIVE | Canlib.canOPEN_ACCEPT_VIRTUAL | Canlib.canOPEN_REQUIRE_EXTENDED);
            if (_handle < 0)
            {
                _unrecoverableError(new Exception("Kvaser Canlib.canOpenChannel failed."));
                return;
            }

            try
            {
                if (Canlib.canBusOn(_handle) != Canlib.canStatus.canOK)
                {
                    throw new Exception("Kvaser Canlib.canBusOn failed.");
                }

                var eventHandle = new CanEvent(_handle);
                var events = new WaitHandle[] { _disposed, eventHandle, _clearRequested };

                while (true)
                {
                    try
                    {
                        // The index that fired is ignored; after every wake-up the loop checks
                        // disposal first, then a clear request, then reads.
                        WaitHandle.WaitAny(events);
                        if (IsDisposed) break;
                        ClearIfRequested();
                        ReadMessages();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                }
            }
            catch (Exception e)
            {
                _unrecoverableError(e);
            }
            finally
            {
                Canlib.canClose(_handle);
            }
        }

        private bool IsDisposed
        {
            get { return _disposed.WaitOne(0); }
        }

        /// <summary>
        /// Blocks the caller up to 5 seconds for the reader thread to run PrivateClear; if that
        /// thread has already exited, for example after canOpenChannel failed, nothing answers and
        /// this throws.
        /// </summary>
        public void Clear()
        {
            _clearRequested.Set();

            if (!_clearFinished.WaitOne(TimeSpan.FromSeconds(5)))
            {
                throw new Exception(".Clear() isn't responding");
            }
        }

        private void ClearIfRequested()
        {
            if (_clearRequested.WaitOne(0))
            {
                PrivateClear();
            }
        }

        /// <summary>
        /// The finally block resets the request and releases the waiter even when a step throws, so
        /// Clear returns instead of timing out; the exception then reaches the loop's trace.
        /// </summary>
        private void PrivateClear()
        {
            try
            {
                if (Canlib.canBusOff(_handle) != Canlib.canStatus.canOK)
                {
                    throw new Exception("Kvaser Canlib.canBusOff failed; can't go off bus.");
                }

                Canlib.canFlushTransmitQueue(_handle);
                Canlib.canFlushReceiveQueue(_handle);

                if (Canlib.canBusOn(_handle) != Canlib.canStatus.canOK)
                {
                    throw new Exception("Kvaser Canlib.canBusOn failed; can't go on bus.");
                }
            }
            finally
            {
                _clearRequested.Reset();
                _clearFinished.Set();
            }
        }

        /// <summary>
        /// Reads until canRead reports an empty queue, since one event signal can stand for several
        /// frames. Frames with any error bit in 0xff30 are dropped. Any other failing status ends
        /// the loop and traces the driver's text.
        /// </summary>
        private void ReadMessages()
        {
            Canlib.canStatus status;
            while (true)
            {
                int id;
                var data = new byte[8];
                int dlc;
                int flags;
                long time;

                status = Canlib.canRead(_handle, out id, data, out dlc, out flags, out time);
                if (status == Canlib.canStatus.canERR_NOMSG) return;

                var messageFlags = new MessageFlags(flags);
                if (status != Canlib.canStatus.canOK) break;

                if (!messageFlags.HasErrors)
                {
                    // Trims the 8-byte buffer to the reported length, so dlc 3 yields 3 bytes.
                    if (dlc < data.Length) Array.Resize(ref data, dlc);
                    _messageReceived(new ReceivedFrameInfo(new CanIdentifier(messageFlags.IsExtendedFormat, (uint)id), data, DateTime.Now));
                }
            }

            // If canRead returned a failure, get and report the error message
            String errorMessage = String.Empty;
            Canlib.canGetErrorText(status, out errorMessage);
            System.Diagnostics.Trace.WriteLine("Kvaser canRead failed: " + errorMessage);
        }
    }
}
