using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Obtanix.Servlink.Serial;
using Obtanix.Servlink.Serial.Encoding;

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// Runs posted work on one thread, as the host's dispatcher does.
    /// </summary>
    internal sealed class PumpContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public PumpContext()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (Action action in _work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            _thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => _work.Add(() => d(state));

        public T Run<T>(Func<T> func)
        {
            var done = new ManualResetEventSlim();
            T result = default(T);
            Exception error = null;
            _work.Add(() => { try { result = func(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait(5000);
            if (error != null) throw error;
            return result;
        }

        public void Dispose() => _work.CompleteAdding();
    }

    /// <summary>
    /// A loopback serial channel with a device on its far end: frames the host writes are decoded
    /// and answered by the device.
    /// </summary>
    internal sealed class SerialDevice : Stream, IChannel
    {
        private readonly Queue<byte> _toHost = new Queue<byte>();
        private readonly Packet.Decoder _decoder = new Packet.Decoder();

        public SerialDevice()
        {
            _decoder.PacketReceived += packet =>
            {
                Received.Add(packet);
                if (packet.Type == Packet.PacketType.Connect && AnswerConnect)
                    Send(new Packet(Packet.PacketType.Connect, 0, new byte[] { MaxExchangeCount, 2, 0, 2, 0 }));
                else if (packet.Type == Packet.PacketType.Message && Answer != null)
                {
                    byte[] reply = Answer(packet.Data);
                    if (reply != null) Send(new Packet(Packet.PacketType.Message, packet.SequenceNumber, reply));
                }
            };
        }

        public bool AnswerConnect = true;
        public byte MaxExchangeCount = 2;
        public Func<byte[], byte[]> Answer;
        public readonly BlockingCollection<Packet> Received = new BlockingCollection<Packet>();
        public bool Closed;

        public void Send(Packet packet)
        {
            var frame = new MemoryStream();
            packet.WriteTo(frame);
            SendRaw(frame.ToArray());
        }

        public void SendRaw(byte[] bytes)
        {
            int count;
            lock (_toHost)
            {
                foreach (byte b in bytes) _toHost.Enqueue(b);
                count = _toHost.Count;
            }
            ThreadPool.QueueUserWorkItem(s => DataAvailable?.Invoke(count));
        }

        public Packet Next(Packet.PacketType type)
        {
            Packet packet;
            while (Received.TryTake(out packet, 5000))
                if (packet.Type == type) return packet;
            throw new TimeoutException("No " + type + " packet from the host");
        }

        public event Action<int> DataAvailable;
        public event Action<string> DiagnosticEventOccurred;
        public Stream Output => this;
        public void AbortPendingIo() { }
        public override void Close() => Closed = true;

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_toHost)
            {
                int read = 0;
                while (read < count && _toHost.Count > 0) buffer[offset + read++] = _toHost.Dequeue();
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; ++i) _decoder.Accept(buffer[offset + i]);
        }

        public override void Flush() { }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    /// <summary>
    /// Hands the loopback device out as the channel, and counts reconfigurations.
    /// </summary>
    internal sealed class DeviceConnectionBuilder : ConnectionBuilder
    {
        private sealed class ChannelBuilder : IChannelBuilder
        {
            public SerialDevice Device;
            public void CreateChannel(Action<IChannel> created, Action<Exception> failed) =>
                SynchronizationContext.Current.Post(s => created(Device), null);
            public void Abort() { }
            public string ChannelName => "loopback";
            public void Dispose() { }
        }

        public DeviceConnectionBuilder(SerialDevice device, SessionStatusDispatcher dispatcher)
            : base(new ChannelBuilder { Device = device }, dispatcher) { }

        public int ReconfigureCount;

        protected override void Reconfigure(IChannel channel) => ReconfigureCount++;
    }

    internal sealed class Observer : ISessionObserver
    {
        public readonly BlockingCollection<DiagnosticEventEnum> Diagnostics = new BlockingCollection<DiagnosticEventEnum>();

        public bool Saw(DiagnosticEventEnum diagnostic)
        {
            DiagnosticEventEnum seen;
            while (Diagnostics.TryTake(out seen, 5000))
                if (seen == diagnostic) return true;
            return false;
        }

        public void SessionConnected(Serial.Session session) { }
        public void SessionReconnecting(Serial.Session session) { }
        public void DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message) => Diagnostics.Add(diagnosticEvent);
        public void BaudRateChanged(int baudRate) { }
        public void TelephoneCallStatusChanged(TelephoneCallStatus status) { }
    }
}
