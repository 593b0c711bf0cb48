/*
 * Wraps a socket as a connection that turns an incoming XCP-over-TCP/IP byte stream into queued
 * messages. Connect starts a long-running receive task once the socket connects, and that task
 * starts a processing task. The receive loop copies each read into a shared byte queue and signals
 * the processing loop. The processing loop frames messages, checks their sequence counters, and
 * routes DAQ packets to a separate queue and all other messages to the inherited queue. Disconnect
 * sets a request flag, then waits for the receive loop's cleanup to signal before replacing the
 * socket, so a later Connect starts on a fresh socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Concurrent;
using ObdaFen.Core.Performance;
using ObdaFen.Core.XCP.TcpIp;
using ObdaFen.Core.Timers;

namespace ObdaFen.Core.Network
{
    /// <summary>
    /// The inherited queue holds only non-DAQ (command) messages; DAQ packets go to mDaqMessages
    /// and are read through TryDequeueDaqMessage.
    /// </summary>
    public class ConcurrentNetConnection : ConcurrentQueue<XCPTcpIpMessage>, IDisposable
    {
        /// <summary>
        /// 10 KiB. This also sizes mRxBuffer, which caps the bytes taken by a single Receive call.
        /// </summary>
        private const int DEFAULT_RX_BUFFER_SIZE = 1024 * 10;

        //Public events that are available to subscribe too
        public event EventHandler<EventArgs> Connected;
        public event EventHandler<EventArgs> ConnectionFailed;
        public event EventHandler<EventArgs> Disconnected;
        public event EventHandler<EventArgs> DisconnectionFailed;
        /// <summary>
        /// Raised on the processing thread only for non-DAQ messages, after the message is queued
        /// and the command wait handle is set.
        /// </summary>
        public event EventHandler<EventArgs> MessageAvailable;
        public event EventHandler<EventArgs> Error;
        /// <summary>
        /// Raised whenever OutOfSequenceCounter is assigned, including the reset to 0 at the start
        /// of each processing run.
        /// </summary>
        public event EventHandler<EventArgs> MessageOutOfSequenceChanged;

        //Public properties
        public bool IsConnected { get { return mSocket.Connected; } }
        /// <summary>
        /// Values below 1 become 1 ms, so 0, which a Socket treats as no timeout, cannot be set
        /// through this property.
        /// </summary>
        public int ReceiveTimeout 
        {
            get { return mSocket.ReceiveTimeout; } 
            set { mSocket.ReceiveTimeout = Math.Max(1, value); }
        }

        /// <summary>
        /// Changing this does not resize mRxBuffer, and ResetSocket restores the default on the
        /// replacement socket.
        /// </summary>
        public int ReceiveBufferSize
        {
            get { return mSocket.ReceiveBufferSize; }
            set { mSocket.ReceiveBufferSize = Math.Max(1, value); }
        }

        public IPEndPoint LocalAddress { get { return mSocket.LocalEndPoint as IPEndPoint; } }
        public IPEndPoint RemoteAddress { get { return mSocket.RemoteEndPoint as IPEndPoint; } }
        public bool IsMessageAvailable { get { return !IsEmpty; } }
        public string LastError { get { return mLastError; } }
        public bool IsRunning { get { return mIsRunning; } }
        public int DaqMessageCount { get { return mDaqMessages.Count; } }

        //Private implementation
        private bool mIsDisposed;
        private bool mIsRunning;
        private SocketType mSocketType;
        private ProtocolType mProtocolType;
        private bool mDisconnectRequested;
        private bool mFlushRequestPending;
        private byte[] mRxBuffer;
        /// <summary>
        /// Shared between the receive thread, which enqueues raw bytes, and the processing thread,
        /// which the framer consumes from.
        /// </summary>
        private ConcurrentQueue<byte> mDataQueue;
        private ConcurrentQueue<XCPTcpIpMessage> mDaqMessages;
        private Socket mSocket;
        private Task mDataReceivedTask;
        private CancellationTokenSource mProcessTaskCancellationTokenSource;
        private string mLastError;
        private XCPTcpIpMessageFramer mMessageFramer;
        private ManualResetEventSlim mMessageAvailableWaitHandle;
        private ManualResetEventSlim mDaqMessageAvailableWaitHandle;
        private ManualResetEventSlim mDisconnectionWaitHandle;
        private ManualResetEventSlim mDataAvailableWaitHandle;
        private int mMaxQueueDepth;
        private int mNumberReceivedFrames;
        private int mNumberOfTransmittedFrames;
        private int mNumberOfReceivedBytes;
        private int mNumberOfTransmittedBytes;
        private int mOutOfSequenceCounter;
        /// <summary>
        /// Counter of the last framed message. A ushort, so incrementing past 65535 wraps to 0 and
        /// still matches a peer that wraps the same way.
        /// </summary>
        private ushort mSequenceCounter;
        private ushort mExpectedSequenceCounter;
        private ushort mErrorSequenceCounter;


        public int OutOfSequenceCounter
        {
            get { return mOutOfSequenceCounter; }
            private set
            {
                mOutOfSequenceCounter = value;
                if (MessageOutOfSequenceChanged != null)
                    MessageOutOfSequenceChanged(this, EventArgs.Empty);
            }
        }

        public ushort ExpectedSequenceCounter
        {
            get { return mExpectedSequenceCounter; }
            private set { mExpectedSequenceCounter = value; }
        }

        public ushort ErrorSequenceCounter
        {
            get { return mErrorSequenceCounter; }
            private set { mErrorSequenceCounter = value; }
        }

        //Constructor
        public ConcurrentNetConnection(SocketType socketType = SocketType.Stream, ProtocolType protocolType = ProtocolType.Tcp)
        {
            mIsDisposed = false;
            mIsRunning = false;
            mFlushRequestPending = false;
            mDisconnectRequested = false;
            mSocketType = socketType;
            mProtocolType = protocolType;
            mSocket = new Socket(AddressFamily.InterNetwork, socketType, protocolType);
            mSocket.ReceiveBufferSize = DEFAULT_RX_BUFFER_SIZE;
            mRxBuffer = new byte[mSocket.ReceiveBufferSize];
            mDataQueue = new ConcurrentQueue<byte>();
            mMessageFramer = new XCPTcpIpMessageFramer();
            mMessageAvailableWaitHandle = new ManualResetEventSlim();
            mDisconnectionWaitHandle = new ManualResetEventSlim();
            mDataAvailableWaitHandle = new ManualResetEventSlim();
            mDaqMessageAvailableWaitHandle = new ManualResetEventSlim();
            mMaxQueueDepth = 0;
            mDaqMessages = new ConcurrentQueue<XCPTcpIpMessage>();
            mOutOfSequenceCounter = 0;
        }

        //Private methods
        private void DataReceive()
        {
            // Flush clears both message queues and marks the framer for reset before the first
            // read.
            mIsRunning = true;
            mDisconnectionWaitHandle.Reset();
            Flush();
            mMaxQueueDepth = 0;
            mProcessTaskCancellationTokenSource = new CancellationTokenSource();

            // The processing task is started before the first read so it is already waiting on
            // mDataAvailableWaitHandle when bytes arrive.
            var task = Task.Factory.StartNew(DataProcess, mProcessTaskCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            try
            {
                while (mSocket.Connected)
                {
                    // The framer is reset here on the receive thread, between reads, rather than
                    // inside Flush on the caller's thread.
                    if(mFlushRequestPending == true)
                    {
                        mFlushRequestPending = false;
                        mMessageFramer.Reset();
                    }

                    // Blocks until data arrives. A graceful close by the peer returns 0, which
                    // ends the loop.
                    var bytesRead = mSocket.Receive(mRxBuffer);
                    if (bytesRead == 0)
                        break;
                    mNumberOfReceivedBytes += bytesRead;

                    // Bytes from a read that completes after a disconnect request are dropped
                    // instead of being queued.
                    if (mDisconnectRequested)
                        break;

                    for (int i = 0; i < bytesRead; i += 1)
                    {
                        mDataQueue.Enqueue(mRxBuffer[i]);
                    }

                    // Set is done under the same lock that DataProcess holds while it checks Count
                    // and resets the handle, so a signal for bytes enqueued after that check is
                    // not lost.
                    lock (mDataQueue)
                        mDataAvailableWaitHandle.Set();

                    //This is for diagnostics
                    if(mDataQueue.Count > mMaxQueueDepth) 
                    {
                        mMaxQueueDepth = mDataQueue.Count;
                        Trace.TraceInformation("Max Queue Depth: {0}", mMaxQueueDepth);
                    }
                }
            }
            catch (SocketException e)
            {
                // When a disconnect was requested, this particular error code from the interrupted
                // blocking Receive is the expected way out and is not reported through Error.
                if (mDisconnectRequested == true && e.ErrorCode == 10004)
                    return;

                mLastError = e.Message;
                Trace.TraceError(mLastError);
                if (Error != null)
                    Error(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                mLastError = e.Message;
                Trace.TraceError(mLastError);
                if (Error != null)
                    Error(this, EventArgs.Empty);
            }
            finally
            {
                // Runs on every exit path. Waiters on the message, disconnection and data handles
                // are released, and cancellation plus the final data Set lets DataProcess leave
                // its outer loop.
                mIsRunning = false;
                mDisconnectRequested = false;
                mMessageAvailableWaitHandle.Set(); //Hack: Enables a waiting thread to timeout
                mDisconnectionWaitHandle.Set();
                mProcessTaskCancellationTokenSource.Cancel();
                mDataAvailableWaitHandle.Set();
            }
        }

        /// <summary>
        /// Runs on its own task for the life of one receive session and stops once DataReceive
        /// cancels the token.
        /// </summary>
        private void DataProcess()
        {
            XCPTcpIpMessage message;
            int daqIdentifier;
            bool firstTicket = true;
            ErrorSequenceCounter = 0;
            ExpectedSequenceCounter = 0;
            OutOfSequenceCounter = 0;

            while (!mProcessTaskCancellationTokenSource.IsCancellationRequested)
            {
                mDataAvailableWaitHandle.Wait();

                while (mDataQueue.Count > 0)
                {
                    if (mProcessTaskCancellationTokenSource.IsCancellationRequested)
                        break;

                    // The framer takes bytes from the shared queue by reference, and a message is
                    // handled only when it reports a complete one.
                    if(mMessageFramer.GetMessage(ref mDataQueue, out message) == true)
                    {
                        mNumberReceivedFrames += 1;
                        if(firstTicket == true)
                        {
                            firstTicket = false; //Skip one value and align the counter with whatever we receive first
                        }
                        else if(++mSequenceCounter != message.Counter)
                        {
                            ErrorSequenceCounter = message.Counter;
                            ExpectedSequenceCounter = mSequenceCounter;
                            OutOfSequenceCounter += 1;
                        }
                        mSequenceCounter = message.Counter;

                        if (message.IsDAQPacket(out daqIdentifier))
                        {
                            mDaqMessages.Enqueue(message);
                            mDaqMessageAvailableWaitHandle.Set();
                        }
                        else
                        {
                            Enqueue(message);
                            mMessageAvailableWaitHandle.Set();
                            if (MessageAvailable != null)
                            {
                                MessageAvailable(this, EventArgs.Empty);
                                Trace.TraceInformation("Message Available");
                            }
                        }
                    }
                }

                // The handle is reset only if no bytes remain, checked under the lock used by
                // DataReceive when it sets the handle.
                lock(mDataQueue)
                    if(mDataQueue.Count == 0)
                        mDataAvailableWaitHandle.Reset();
            }
        }

        /// <summary>
        /// Disposes the current socket and creates a new one with the stored type and protocol, so
        /// the next Connect has an unused socket. mRxBuffer keeps its length, which matches the
        /// default size given here.
        /// </summary>
        private void ResetSocket()
        {
            mSocket.Dispose();
            mSocket = new Socket(AddressFamily.InterNetwork, mSocketType, mProtocolType);
            mSocket.ReceiveBufferSize = DEFAULT_RX_BUFFER_SIZE;
            mDisconnectRequested = false;
        }

        //Public interface methods
        public bool Connect(IPEndPoint endPoint, int timeout = 3000)
        {
            try
            {
                if (mSocket.Connected == false)
                {
                    var connectResult = mSocket.BeginConnect(endPoint, (result) =>
                        {
                            try
                            {
                                // In the callback, a connected socket starts the receive task and
                                // raises Connected; otherwise ConnectionFailed is raised and the
                                // socket is replaced after EndConnect. Statistics are reset on
                                // every outcome.
                                var socket = (Socket)result.AsyncState;
                                if (socket.Connected)
                                {
                                    mDataReceivedTask = Task.Factory.StartNew(DataReceive, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                                    if(Connected != null)
                                        Connected(this, EventArgs.Empty);
                                }
                                else if(ConnectionFailed != null)
                                        ConnectionFailed(this, EventArgs.Empty);

                                socket.EndConnect(result);

                                if (socket.Connected == false)
                                    ResetSocket();
                            }
                            catch(Exception e)
                            {
                                ResetSocket();
                                Trace.TraceError(e.Message);
                            }
                            finally
                            {
                                ResetStatistics();
                            }
                        }, mSocket);

                    if (connectResult.AsyncWaitHandle.WaitOne(timeout) == false)
                        return false;
                }

                return mSocket.Connected;
            }
            catch (Exception e)
            {
                mLastError = e.Message;
                Trace.TraceError(e.Message);
                ResetSocket();
                return false;
            }
        }

        public bool Connect(IPAddress address, int port, int timeout = 1000)
        {
            return Connect(new IPEndPoint(address, port), timeout);
        }

        /// <summary>
        /// Returns true when already disconnected. Otherwise it returns whether the receive loop's
        /// cleanup signalled within timeout, or false if Disconnect throws. In either case the
        /// socket is replaced afterwards.
        /// </summary>
        public bool Disconnect(int timeout = 3000)
        {
            var result = mSocket.Connected == false;
            
            if (mSocket.Connected)
            {
                // Set before disconnecting, so the receive loop treats the resulting end of
                // Receive or socket error as requested.
                mDisconnectRequested = true;
                try
                {
                    mSocket.Disconnect(false);
                    return mDisconnectionWaitHandle.Wait(timeout);
                }
                catch(Exception e)
                {
                     mLastError = e.Message;
                     Trace.TraceError(e.Message);
                }
                finally
                {
                    ResetSocket();
                }
            }

            return result;
        }

        public void Flush()
        {
            // Only raises the flag for the receive loop. Bytes already in mDataQueue are not
            // cleared here.
            mFlushRequestPending = true;
            XCPTcpIpMessage item;
            while (!IsEmpty)
            {
                TryDequeue(out item);
            }

            //Drain the DAQ messages
            while (mDaqMessages.Count > 0)
            {
                mDaqMessages.TryDequeue(out item);
            }
        }

        /// <summary>
        /// Returns true immediately when command messages are queued. Otherwise it resets and
        /// waits. The receive loop's cleanup also sets this handle, so a true result after a
        /// disconnect does not guarantee a message.
        /// </summary>
        public bool WaitForCommandMessage(int timeout = 1000)
        {
            if (Count == 0)
            {
                mMessageAvailableWaitHandle.Reset();
                return mMessageAvailableWaitHandle.Wait(timeout);
            }

            return true;
        }

        public bool WaitForDaqMessage(int timeout = 1000)
        {
            if (mDaqMessages.Count == 0)
            {
                mDaqMessageAvailableWaitHandle.Reset();
                return mDaqMessageAvailableWaitHandle.Wait(timeout);
            }
            return true;
        }

        /// <summary>
        /// Tries an immediate dequeue, then waits up to timeout and tries once more. Returns false
        /// if the queue is still empty after that.
        /// </summary>
        public bool TryDequeueDaqMessage(out XCPTcpIpMessage message, int timeout = 1000)
        {
            return mDaqMessages.TryDequeue(out message) || (WaitForDaqMessage(timeout) && mDaqMessages.TryDequeue(out message));
        }

        //Note: Passing the length separately enables resending subpacket chunks from larger packets
        public bool Send(byte[] buffer, int length, int offset = 0, int timeout = 1000)
        {
            // SendTimeout is applied on every call. The result is true only when all length bytes
            // starting at offset were sent, and false when not connected.
            if (IsConnected)
            {
                mSocket.SendTimeout = timeout;
                var bytesSent = mSocket.Send(buffer, offset, length, SocketFlags.None);
                mNumberOfTransmittedBytes += bytesSent;
                return bytesSent == length;
            }

            return false;
        }

            /// <summary>
            /// Use this to send TpIp Xcp messages
            /// </summary>
            /// <param name="message"></param>
            /// <param name="timeout"></param>
            /// <returns></returns>
        public bool Send(INetMessage message, int timeout = 1000)
        {
            var buffer = message.GetMessageFrame();
            // Counted before sending, so failed sends still increase the transmitted frame count.
            mNumberOfTransmittedFrames += 1;
            bool success = Send(buffer, buffer.Length, 0, timeout);
            if (success)
                Trace.TraceInformation("--> {0}", message.ToString());
            return success;
        }

        public IAsyncResult SendAsync(byte[] buffer, int length, AsyncCallback callback, object state, int offset = 0, int timeout = 1000)
        {
            // Returns null when not connected, so callers must check the result before using it.
            if (IsConnected)
                return mSocket.BeginSend(buffer, offset, length, SocketFlags.None, callback, state);

            return null;
        }

        public void UpdateStatistics(ref NetConnectionStatistics statistics)
        {
            // Does nothing for a null reference. The values passed are a snapshot of counters that
            // other threads keep updating.
            if (statistics != null)
                statistics.Update(IsConnected, mNumberReceivedFrames, mNumberOfTransmittedFrames, mNumberOfReceivedBytes,
                    mNumberOfTransmittedBytes, mMaxQueueDepth);
        }

        /// <summary>
        /// Sequence counters are not cleared here. They reset at the start of each DataProcess run.
        /// </summary>
        public void ResetStatistics()
        {
            mNumberReceivedFrames = 0;
            mNumberOfTransmittedFrames = 0;
            mNumberOfTransmittedBytes = 0;
            mNumberOfReceivedBytes = 0;
            mMaxQueueDepth = 0;
        }

        public void Dispose()
        {
            // The flag makes repeated calls dispose the socket only once.
            if (!mIsDisposed)
            {
                mSocket.Dispose();
                mIsDisposed = true;
            }
        }
    }

      /// <summary>
      /// Immutable pairing of an integer identifier with a float value.
      /// </summary>
      public struct MotoSimNetworkLogMessage
      {
          private int mIdentifier;
          private float mValue;

          public int Identifier { get { return mIdentifier; } }
          public float Value { get { return mValue; } }

          public MotoSimNetworkLogMessage(int identifier, float value)
          {
              mIdentifier = identifier;
              mValue = value;
          }
      }
}
