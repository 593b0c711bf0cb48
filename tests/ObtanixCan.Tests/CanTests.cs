using System;
using System.Collections.Generic;
using Obtanix.Can;
using Obtanix.Can.Ixxat;
using Obtanix.Can.Kvaser;
using Obtanix.Can.RP1210;
using Xunit;

namespace Obtanix.Can.Tests
{
    public class CanTests
    {
        // A channel whose bus hands every sent frame straight back, as a reader would.
        private sealed class LoopbackChannel : CanChannel
        {
            public LoopbackChannel() : base(null, null) { }
            public override string Identifier { get { return "loopback"; } }
            public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended) { }
            public override void Clear() { }
            public override void Send(CanIdentifier identifier, byte[] data)
            {
                CheckDisposed();
                OnMessageReceived(new ReceivedFrameInfo(identifier, data, DateTime.Now));
            }
            public void Fail(string message) { SignalUnrecoverableError(message); }
        }

        [Fact]
        public void WrittenFramesReachTheMessageReceivedListeners()
        {
            ICanChannel channel = new LoopbackChannel();
            var received = new List<ReceivedFrameInfo>();
            string error = null;
            channel.MessageReceived += (sender, frame) => { Assert.Same(channel, sender); received.Add(frame); };
            channel.UnrecoverableError += message => error = message;

            channel.Send(new CanIdentifier(true, 0x18FEF100), new byte[] { 1, 2 });
            ((LoopbackChannel)channel).Fail("bus off");

            Assert.Equal(new CanIdentifier(CanIdentifier.SizeEnum.Extended, 0x18FEF100), received[0].Identifier);
            Assert.Equal(new byte[] { 1, 2 }, received[0].Data);
            Assert.Equal("bus off", error);

            channel.Dispose();
            Assert.True(channel.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => channel.Send(new CanIdentifier(false, 1), new byte[0]));
        }

        [Fact]
        public void WithNoAdapterNoChannelIsListed()
        {
            Assert.Empty(IxxatCanChannelBuilder.CreateChannelBuilders(null));
            Assert.Empty(KvaserCanChannelBuilder.CreateChannelBuilders(null));
            Assert.Empty(Rp1210CanChannelBuilder.CreateChannelBuilders(null));
        }

        [Fact]
        public void WithNoAdapterOpeningFails()
        {
            var kvaser = new KvaserCanChannelBuilder(0, "Kvaser Leaf", null);
            Assert.Equal("Kvaser Canlib.canOpenChannel failed.",
                Assert.Throws<Exception>(() => kvaser.CreateChannel(null, BaudRateMode.Baud_250KBit)).Message);

            var rp1210 = new Rp1210CanChannelBuilder(1, 0, "/no/such/vendor.dll", "Vendor Device 1", new List<string> { "250" }, new List<string> { "1" }, null);
            Assert.Equal("Could not load library:  /no/such/vendor.dll",
                Assert.Throws<Exception>(() => rp1210.CreateChannel(null, BaudRateMode.Baud_250KBit)).Message);
            Assert.Throws<ArgumentException>(() => rp1210.CreateChannel(null, (BaudRateMode)9));
        }

        [Fact]
        public void KvaserFlagsTellErrorsAndExtendedFrames()
        {
            Assert.True(new MessageFlags(0x0004).IsExtendedFormat);
            Assert.False(new MessageFlags(0x0004).HasErrors);
            Assert.True(new MessageFlags(0x0020).HasErrors);
            Assert.Equal("flags = 0x420 [Error Frame | HW/SW buffer overrun]", new MessageFlags(0x0420).ToString());
        }
    }
}
