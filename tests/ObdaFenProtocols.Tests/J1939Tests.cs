using ObdaFen.Protocols.ISO15765;
using ObdaFen.Protocols.J1939;
using Xunit;

namespace ObdaFenProtocols.Tests
{
    public class J1939Tests
    {
        [Fact]
        public void BuildsAndDecodesJ1939Identifiers()
        {
            var broadcast = new J1939Identifier(6, 0xFEF1, 0x00);
            var addressed = new J1939Identifier(6, 0xEF00, 0x21, 0x05);

            Assert.Equal(0x18FEF100, broadcast.Identifier);
            Assert.Equal(J1939PduFormat.PDU2, broadcast.PduFormat);
            Assert.Equal(0x18EF0521, addressed.Identifier);
            Assert.Equal(J1939PduFormat.PDU1, addressed.PduFormat);
            Assert.Equal(new[] { 6, 0x21, 0x05 }, new[] { addressed.Priority, addressed.SourceAddress, addressed.DestinationAddress });
            Assert.True(J1939Identifier.IsPgnMatch(0xFEF1, 0x0CFEF1FE));
        }

        [Fact]
        public void DecodesISO15765Identifiers()
        {
            var physical = new ISO15765Identifier(0x18DA10F1);

            Assert.Equal(ISO15765IdentifierAddressMode.NormalPhysical, physical.AddressMode);
            Assert.Equal(new[] { 6, 0x10, 0xF1 }, new[] { physical.Priority, physical.DestinationAddress, physical.SourceAddress });
            Assert.Equal(ISO15765IdentifierAddressMode.NormalFunctional, new ISO15765Identifier(0x18DB33F1).AddressMode);
            Assert.Equal(ISO15765IdentifierAddressMode.NotDefined, new ISO15765Identifier(0x19DA10F1).AddressMode);
        }

        [Fact]
        public void LastValueStaysOnTheLastLoggedSampleWhileViewOnly()
        {
            var signal = new J1939Signal(new J1939Message("EEC1", new J1939Identifier(0x0CF00400)), "Speed", 190, 4, 1, 16, 0, 8031.875);
            signal.IsEnabled = true;
            signal.Add(0, 1.0);
            signal.ViewOnly = true;
            signal.Add(10, 2.0);

            Assert.Equal(1.0, signal.LastValue);
            Assert.Equal(2.0, signal.RecentValue);
        }

        [Theory]
        [InlineData("0x21", true)]
        [InlineData("255", true)]
        [InlineData("254", false)]
        [InlineData("0xFE", false)]
        [InlineData("256", false)]
        [InlineData("x", false)]
        public void DestinationAddressRuleAcceptsOnlyValidAddresses(string text, bool valid)
        {
            Assert.Equal(valid, J1939Address.TryParseValidDestinationAddress(text, out int _));
        }
    }
}
