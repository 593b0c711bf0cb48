/*
 * Reads a byte stream on a background thread and parses it into packets of a type byte, a two-byte
 * big-endian length and that many data bytes, passing each finished packet to a listener. Parsing
 * is a state machine in which each state delegate consumes one byte and sets the next state in
 * _currentState. The thread starts in the constructor only when a stream is given, and stops on
 * end-of-stream, on any I/O error other than a socket timeout, or once Dispose clears
 * _readerThread. An unknown type byte reports a transport error and keeps the machine in its start
 * state.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Obtanix.Utility;

#endregion

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// An instance of this class reads TCP bytes received on its underlying input stream and indicates
    /// the data read to the listener that is specified by the constructor.
    /// </summary>
    public sealed class Reader
    {
        /// <summary>
        /// The minimum size, in bytes, of a reply packet.
        /// </summary>
        /// <seealso cref="Packet.MinimumRequestPacketSize"/>
        public const int MinimumReplyPacketSize = 3;

        /// <summary>
        /// Each state receives one byte value, 0 to 255, as returned by ReadByte.
        /// </summary>
        private delegate void StateDelegate(int inValue);
        /// <summary>
        /// Every callback runs on the reader thread, and each receives the packet data rewound to
        /// position 0.
        /// </summary>
        public interface IListener
        {
            void AcceptConnect(DataStream serviceData);
            void AcceptMessage(DataStream serviceData);
            void AcceptTransportError();
        }
        private readonly StateDelegate _startState;
        private readonly StateDelegate _dataSizeHighState;
        private readonly StateDelegate _dataSizeLowState;
        private readonly StateDelegate _serviceDataState;
        /// <summary>
        /// Replaced with a fresh stream at the start of each packet, so a stream already passed to
        /// the listener is not written again.
        /// </summary>
        private DataStream _serviceDataStream = new MemoryDataStream(false, true); // initial value makes the compiler happy
        private StateDelegate _currentState;
        private IListener? _listener;
        /// <summary>
        /// Dispose clears this from another thread while the loop tests it before each byte;
        /// volatile makes that write visible to the loop.
        /// </summary>
        private volatile Thread? _readerThread;
        private readonly Stream _input;
        private int _datasize;
        private Packet.TypeId _channelId;

        public Reader(Stream input, IListener? listener)
        {
            _listener = listener;
            _input = input;
            // Set to the largest value so reads block rather than time out; socket timeouts that
            // still surface are tolerated in Run.
            if (_input != null) _input.ReadTimeout = int.MaxValue;
            _startState = StartState;
            _dataSizeHighState = DataSizeHighState;
            _dataSizeLowState = DataSizeLowState;
            _serviceDataState = ServiceDataState;
            _currentState = _startState;
            // Without a stream the reader stays idle and never calls the listener.
            if (_input is null) return;
            _input.Flush();
            _readerThread = new Thread(Run)
            {
                Name = GetType().FullName + "_readerThread",
                IsBackground = true
            };
            // As a background thread it does not keep the process alive.
            _readerThread.Start();
        }

        /// <summary>
        /// The thread is neither interrupted nor is the stream closed; the loop exits only after
        /// its current read returns, and clearing the listener suppresses any later callback.
        /// </summary>
        public void Dispose()
        {
            _readerThread = null;
            _listener = null;
        }

        /// <summary>
        /// The processes bytes on our input stream until end-of-stream is reached.
        /// </summary>
        private void Run()
        {
            try
            {
                while (_readerThread != null)
                {
                    try
                    {
                        // ReadByte returns -1 at end of stream, which ends the thread quietly.
                        int nextInput = _input.ReadByte();
                        if (nextInput == -1)
                        {
                            return; // end-of-stream
                        }
                        _currentState(nextInput);
                    }
                    catch (IOException ex) 
                    {
                        // is this one of those lost phone conection socket exceptions?
                        if (!(ex.InnerException is SocketException socketEx) || (socketEx.SocketErrorCode != SocketError.TimedOut))
                        {
                            // Only an IOException wrapping a SocketException with TimedOut is
                            // swallowed and reading continues; any other one reaches the outer
                            // handler, which ends the thread.
                            throw;
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by a listener callback, is traced and
                // ends the thread.
                Trace.WriteLine(ex, "TCP");
                if (ex.InnerException is not null) 
                {
                    Trace.WriteLine(ex.InnerException, "TCP");
                }
            }
        }

        private void StartState(int inValue)
        {
            // Only 0 (Connect) and 1 (Request) are accepted; the state stays at start, so the next
            // byte is tried as a type byte.
            if (!Enum.IsDefined(typeof(Packet.TypeId), inValue))
            {
                Trace.WriteLine(this, "Unexpected channelId or channel error: " + inValue);
                IndicateTransportError();
                return;
            }
            _channelId = (Packet.TypeId) inValue;
            _serviceDataStream = new MemoryDataStream(false, true);
            _currentState = _dataSizeHighState;
        }

        private void DataSizeHighState(int inValue)
        {
            _datasize = inValue;
            _currentState = _dataSizeLowState;
        }

        private void DataSizeLowState(int inValue)
        {
            // Example: bytes 0x01 then 0x2C give (1 << 8) | 44 = 300 data bytes.
            _datasize <<= 8;
            _datasize |= inValue;
            // A zero-length packet is delivered at once with an empty stream.
            if (_datasize == 0)
            {
                _currentState = _startState;
                IndicateParseResult();
                return;
            }
            _currentState = _serviceDataState;
        }

        private void ServiceDataState(int inValue)
        {
            if (_serviceDataStream.Length < _datasize)
                _serviceDataStream.WriteUInt8((byte)inValue);
            // When the stream holds exactly the announced count, the machine returns to start
            // before the listener is called.
            if (_serviceDataStream.Length == _datasize)
            {
                _currentState = _startState;
                IndicateParseResult();
            }
        }

        private void IndicateParseResult()
        {
            // A local copy guards against Dispose clearing the field between the null test and the
            // call.
            IListener? listener = _listener;
            if (listener is null) return;

            _serviceDataStream.Position = 0;
            switch (_channelId)
            {
                case Packet.TypeId.Connect:
                    listener.AcceptConnect(_serviceDataStream);
                    break;
                case Packet.TypeId.Request:
                    listener.AcceptMessage(_serviceDataStream);
                    break;
            }
        }

        private void IndicateTransportError()
        {
            IListener? listener = _listener;
            listener?.AcceptTransportError();
        }
    }
}
