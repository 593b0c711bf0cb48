using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.Servlink.Serial;
using Obtanix.Servlink.Serial.Encoding;
using Xunit;
using SerialSession = Obtanix.Servlink.Serial.Session;

namespace Obtanix.Servlink.Tests
{
    public class SerialLinkTests : IDisposable
    {
        private readonly PumpContext _context = new PumpContext();
        private readonly SerialDevice _device = new SerialDevice();
        private readonly Observer _observer = new Observer();
        private DeviceConnectionBuilder _builder;

        public void Dispose()
        {
            _context.Run(() => { _builder?.Dispose(); return 0; });
            _context.Dispose();
        }

        private Task<Connection> Connect()
        {
            var connected = new TaskCompletionSource<Connection>();
            _context.Run(() =>
            {
                var dispatcher = new SessionStatusDispatcher();
                dispatcher.Add(_observer);
                _builder = new DeviceConnectionBuilder(_device, dispatcher);
                _builder.CreateConnection(connected.SetResult);
                return 0;
            });
            Assert.True(connected.Task.Wait(5000));
            return connected.Task;
        }

        private void Begin(Connection connection, ushort id, byte[] request, int priority, TaskCompletionSource<byte[]> replied,
            int timeoutMilliseconds = 2000)
        {
            _context.Run(() =>
            {
                connection.BeginMessageExchange(new MessageExchange(id, request, TimeSpan.FromMilliseconds(timeoutMilliseconds), 1, priority,
                    (exchangeId, reply, when) => replied.SetResult(reply)));
                return 0;
            });
        }

        [Fact]
        public void ConnectsAndExchangesMessagesWithTheDevice()
        {
            _device.Answer = request => request.Reverse().ToArray();
            Connection connection = Connect().Result;
            Assert.Equal(2, connection.MaxExchangeCount);
            Assert.Equal(512, connection.MaxDeviceInByteCount);

            var replied = new TaskCompletionSource<byte[]>();
            byte[] request = { 0x23, Packet.Flag, Packet.Escape, 0x00 };
            Begin(connection, 7, request, SerialSession.DefaultPriority, replied);

            Assert.True(replied.Task.Wait(5000));
            Assert.Equal(request.Reverse(), replied.Task.Result);
        }

        [Fact]
        public void UnansweredConnectReconfiguresTheChannelAndTriesAgain()
        {
            _device.AnswerConnect = false;
            var connecting = Task.Run(() => Connect());
            Assert.True(_observer.Saw(DiagnosticEventEnum.ConnectionFailedTimeout));
            Assert.True(_context.Run(() => _builder.ReconfigureCount) >= 1);

            _device.AnswerConnect = true;
            Assert.NotNull(connecting.Result);
        }

        [Fact]
        public void ExchangesGoMostUrgentFirstWithinTheDevicesExchangeCount()
        {
            _device.MaxExchangeCount = 1;
            Connection connection = Connect().Result;
            var replies = Enumerable.Range(0, 3).Select(i => new TaskCompletionSource<byte[]>()).ToArray();
            Begin(connection, 1, new byte[] { 1 }, 250, replies[0]);
            Begin(connection, 2, new byte[] { 2 }, 300, replies[1]);
            Begin(connection, 3, new byte[] { 3 }, 10, replies[2]);

            foreach (byte expected in new byte[] { 1, 3, 2 })
            {
                Packet sent = _device.Next(Packet.PacketType.Message);
                Assert.Equal(new[] { expected }, sent.Data);
                _device.Send(new Packet(Packet.PacketType.Message, sent.SequenceNumber, new byte[] { 0 }));
            }
            Assert.True(Task.WaitAll(replies.Select(r => (Task)r.Task).ToArray(), 5000));
        }

        [Fact]
        public void CorruptPacketsAreCountedAndTheDeviceMayAskForAResend()
        {
            Connection connection = Connect().Result;
            var replied = new TaskCompletionSource<byte[]>();
            Begin(connection, 1, new byte[] { 5, 6 }, 250, replied, 5000);
            Packet sent = _device.Next(Packet.PacketType.Message);

            _device.SendRaw(new byte[] { Packet.Flag, 2, sent.SequenceNumber, 9, 0, 0, Packet.Flag });
            Assert.True(_observer.Saw(DiagnosticEventEnum.CorruptMessage));

            _device.Send(new Packet(Packet.PacketType.Resend, sent.SequenceNumber, null));
            Packet resent = _device.Next(Packet.PacketType.Message);
            Assert.Equal(sent.SequenceNumber, resent.SequenceNumber);
            Assert.Equal(sent.Data, resent.Data);
            Assert.True(_observer.Saw(DiagnosticEventEnum.DeviceInitiatedResend));

            _device.Send(new Packet(Packet.PacketType.Message, sent.SequenceNumber, new byte[] { 0 }));
            Assert.True(replied.Task.Wait(5000));
        }

        [Fact]
        public void ADeviceThatStopsAnsweringFailsTheConnection()
        {
            Connection connection = Connect().Result;
            var failed = new ManualResetEventSlim();
            _context.Run(() => { connection.CommunicationFailed += failed.Set; return 0; });
            Begin(connection, 1, new byte[] { 1 }, 250, new TaskCompletionSource<byte[]>(), 200);

            Assert.True(_observer.Saw(DiagnosticEventEnum.Resend));
            Assert.True(failed.Wait(5000));
            Assert.True(_device.Closed);
        }

        [Fact]
        public void ATelephoneSessionWithNoModemFailsAtOnce()
        {
            var error = Assert.Throws<ApplicationException>(() => _context.Run(() => new SerialSession("Modem 1", "5551234")));
            Assert.Contains("Modem 1", error.Message);
        }

        [Fact]
        public void TheSharedSerialHostOpensItsPipeEndpoint()
        {
            using (var host = new SharedSerialHost())
            {
                host.Open();
                Assert.Equal(CommunicationState.Opened, host.State);
                host.CloseAbruptly();
                Assert.Equal(CommunicationState.Closed, host.State);
            }
        }

        [Fact]
        public void HostActivationFailsCleanlyWhenTheHostIsNotInstalled()
        {
            Assert.Null(SharedSerialHostActivation.ActivateHostSync(null));
        }
    }
}
