/*
 * Reads CAN frames from an RP1210 channel on one thread and hands them to a callback on another.
 * The polling thread calls Rp1210ReadMessage in a loop, decodes each returned buffer into an
 * identifier and up to eight data bytes, and queues the frame in a thread-safe collection. The
 * delivery thread takes frames off that queue and invokes the messageReceived callback. It also
 * carries out flush requests made through Clear, so a flush never runs in the middle of a
 * delivery. Dispose sets a manual-reset event that both loops check and stop on.
 */
using System;
using Obtanix.Can.RP1210;
using System.Diagnostics;
using Trace = Obtanix.Utility.LoggingTrace;
using System.Threading;
using System.Collections.Concurrent;

namespace Obtanix.Can.RP1210
{
    class Reader : IDisposable
    {
        /// <summary>
        /// Manual reset, so once set it stays set and IsDisposed returns true from then on.
        /// </summary>
        private readonly EventWaitHandle _disposed = new ManualResetEvent(false);
        private readonly EventWaitHandle _clearRequested = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset, so each Clear call consumes one completion signal.
        /// </summary>
        private readonly EventWaitHandle _clearFinished = new AutoResetEvent(false);

        private readonly Thread _readerThread;
        private readonly Thread _pollingThread;

        private readonly short _clientID;
        private readonly Rp1210CanChannel _canChannel;

        private Action<ReceivedFrameInfo> _messageReceived;
        private Action<Exception> _unrecoverableError;

        private BlockingCollection<ReceivedFrameInfo> _receiveFrames =
            new BlockingCollection<ReceivedFrameInfo>(new ConcurrentQueue<ReceivedFrameInfo>()); //we use this since it is more efficient to get/put from differnet threads
        public Reader(short clientID, Rp1210CanChannel canChannel, Action<ReceivedFrameInfo> messageReceived, 
            Action<Exception> unrecoverableError)
        {
            _clientID = clientID;
            _canChannel = canChannel;
            _messageReceived = messageReceived;
            _unrecoverableError = unrecoverableError;

            // Both threads start here; they are background threads, so they do not keep the
            // process alive.
            _readerThread = new Thread(Run);
            _readerThread.Name = GetType().FullName;
            _readerThread.Priority = ThreadPriority.Normal;
            _readerThread.IsBackground = true;
            _readerThread.Start();

            _pollingThread = new Thread(ReadMessages);
            _pollingThread.Name = GetType().FullName;
            _pollingThread.Priority = ThreadPriority.AboveNormal;
            _pollingThread.IsBackground = true;
            _pollingThread.Start();
        }

        public void Dispose()
        {
            // The callback is cleared before signalling, and both threads exit on their next check
            // of IsDisposed.
            _messageReceived = null;
            _disposed.Set();
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        if (IsDisposed) break;

                        ClearIfRequested();

                        ReceivedFrameInfo receiveFrame;
                        // The 1 ms timeout lets the loop check for disposal and pending clear
                        // requests about once a millisecond while the queue is empty.
                        if (_receiveFrames.TryTake(out receiveFrame, 1))
                        {
                            _messageReceived(receiveFrame);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing callback is logged and the loop continues with the next frame.
                        Trace.WriteLine(e);
                    }
                }
            }
            catch(Exception e)
            {
                // Only exceptions that escape the inner handler reach the unrecoverableError
                // callback, and the thread then ends.
                _unrecoverableError(e);
            }
        }

        private Boolean IsDisposed
        {
            // A zero-timeout wait tests the event without blocking.
            get { return _disposed.WaitOne(0); }
        }

        public void Clear()
        {
            _clearRequested.Set();

            // Blocks the caller for at most five seconds until the delivery thread has flushed; if
            // that thread has stopped, for example after Dispose, this throws.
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

        private void PrivateClear()
        {
            try
            {
                // A nonzero status is logged as an RP1210Error name but not thrown, so Clear still
                // completes.
                int status = _canChannel.Rp1210SendCommand((short)RP1210_Command.FLUSH_TX_RX_BUFFERS, _clientID, null, 0);
                if (status != 0)
                {
                    Trace.WriteLine(String.Format("Flush Tx Rx Buffers Command status: {0}", ((RP1210Error)status).ToString()));
                }
            }
            finally
            {
                // The finally block resets the request and signals completion even if the command
                // throws, so Clear does not wait out its timeout in that case.
                _clearRequested.Reset();
                _clearFinished.Set();
            }
        }

        private void ReadMessages()
        {
            while (true)
            {
                // A fresh 17-byte buffer is used for each read; the decoding below reads the
                // extended flag from byte 4 and the identifier from byte 5 onward.
                byte[] message = new byte[17];
                int status = 0;
                // The loop ends once either this reader or the channel is disposed.
                if (!_canChannel.IsDisposed && !IsDisposed)
                {
                    status = _canChannel.Rp1210ReadMessage(_clientID, message, (short)message.Length, 0);
                }
                else
                {
                    return;
                }

                // A positive status is the number of bytes returned, zero means nothing was read,
                // and a negative status is an error code.
                if (status > 0)
                {
                    bool isExtended = (message[4] == 1);
                    int id;
                    if (isExtended)
                    {
                        byte[] can29BitTemp = new byte[4];
                        Array.Copy(message, 5, can29BitTemp, 0, 4);
                        // The identifier bytes are big-endian, so they are reversed on
                        // little-endian hosts before conversion; for example, bytes 00 00 01 23
                        // give 0x123.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(can29BitTemp);
                        }

                        id = BitConverter.ToInt32(can29BitTemp, 0);
                    }
                    else
                    {
                        byte[] can11BitTemp = new byte[2];
                        Array.Copy(message, 5, can11BitTemp, 0, 2);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(can11BitTemp);
                        }
                        id = BitConverter.ToInt16(can11BitTemp, 0);
                    }
                    // The data is what the read returned past the identifier, at most eight bytes.
                    int dataOffset = 5 + (isExtended ? 4 : 2);
                    // For example, an extended frame with status 17 gives offset 9 and 8 data
                    // bytes, a standard frame with status 10 gives offset 7 and 3 bytes, and a
                    // status shorter than the offset gives an empty array.
                    byte[] data = new byte[Math.Max(0, Math.Min(8, status - dataOffset))];
                    Array.Copy(message, dataOffset, data, 0, data.Length);

                    _receiveFrames.Add(new ReceivedFrameInfo(new CanIdentifier(isExtended, (UInt32)id), data, DateTime.Now));
                }
                else if (status != 0)
                {
                    // The error code is the negated status; ERR_CLIENT_DISCONNECTED ends the
                    // polling thread, while other errors are logged and reading continues.
                    Trace.WriteLine(String.Format("Read Message status: {0}", ((RP1210Error)(short)-status).ToString()));
                    if (-status == (int)RP1210Error.ERR_CLIENT_DISCONNECTED)
                    {
                        break;
                    }
                }
            }
        }
    }
}
