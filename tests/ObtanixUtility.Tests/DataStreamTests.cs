using System;
using System.IO;
using System.Text;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Utility.Tests
{
    public class DataStreamTests
    {
        [Theory]
        [InlineData(true, new byte[] { 0x04, 0x03, 0x02, 0x01 })]
        [InlineData(false, new byte[] { 0x01, 0x02, 0x03, 0x04 })]
        public void EachWidthRoundTripsInTheStreamsByteOrder(bool isLittleEndian, byte[] expectedUInt32)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            stream.WriteUInt32(0x01020304);
            stream.WriteUInt8(0xFE);
            stream.WriteInt8(-2);
            stream.WriteUInt16(0xBEEF);
            stream.WriteInt16(-1234);
            stream.WriteInt32(-123456789);
            stream.WriteSingle(1.5f);
            stream.WriteBoolean8(true);
            stream.WriteFixed16x16(-2.25m);
            stream.WriteTimer(TimeSpan.FromSeconds(3), 0.01f);
            stream.WriteWgTime(TimeSpan.FromMilliseconds(5250));
            stream.WriteString("abc", Encoding.ASCII);

            byte[] encoded = stream.EncodedData;
            Assert.Equal(expectedUInt32, new[] { encoded[0], encoded[1], encoded[2], encoded[3] });
            Assert.Equal(4 + 1 + 1 + 2 + 2 + 4 + 4 + 1 + 4 + 4 + 8 + 4, encoded.Length);

            stream.Position = 0;
            Assert.Equal(0x01020304u, stream.ReadUInt32());
            Assert.Equal(0xFE, stream.ReadUInt8());
            Assert.Equal(-2, stream.ReadInt8());
            Assert.Equal(0xBEEF, stream.ReadUInt16());
            Assert.Equal(-1234, stream.ReadInt16());
            Assert.Equal(-123456789, stream.ReadInt32());
            Assert.Equal(1.5f, stream.ReadSingle());
            Assert.True(stream.ReadBoolean8());
            Assert.Equal(-2.25m, stream.ReadFixed16x16());
            Assert.Equal(TimeSpan.FromSeconds(3), stream.ReadTimer(0.01f));
            Assert.Equal(TimeSpan.FromMilliseconds(5250), stream.ReadWgTime());
            Assert.Equal("abc", stream.ReadString(Encoding.ASCII));
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void StringsAreTerminatedOnlyWhereTheStreamOrTheBoundAsksForIt()
        {
            var unterminated = new MemoryDataStream(true, false);
            unterminated.WriteString("ab", Encoding.ASCII);
            Assert.Equal(new byte[] { 0x61, 0x62 }, unterminated.EncodedData);

            var bounded = new MemoryDataStream(false, true);
            bounded.WriteBoundedString("ab", Encoding.ASCII, 3);
            bounded.WriteBoundedString("abc", Encoding.ASCII, 3);
            Assert.Equal(new byte[] { 0x61, 0x62, 0, 0x61, 0x62, 0x63 }, bounded.EncodedData);
            Assert.Throws<ArgumentException>(() => bounded.WriteBoundedString("abcd", Encoding.ASCII, 3));

            var reply = new DataStream(new MemoryStream(new byte[] { 0x56, 0x31 }), true, false);
            Assert.Equal("V1", reply.ReadString(Encoding.ASCII));
        }

        [Fact]
        public void ReadingPastTheEndThrowsAndMoveBytesToCopiesFromThePosition()
        {
            var stream = new MemoryDataStream(new byte[] { 1, 2, 3 }, true, false);
            Assert.Equal(1, stream.ReadUInt8());
            var destination = new MemoryStream();
            stream.MoveBytesTo(destination, 2);
            Assert.Equal(new byte[] { 2, 3 }, destination.ToArray());
            Assert.Throws<EndOfStreamException>(() => stream.ReadUInt8());
            stream.Position = 2;
            Assert.Throws<EndOfStreamException>(() => stream.ReadUInt16());
        }

        [Fact]
        public void CanFrameIsPaddedToItsFullLength()
        {
            var stream = new MemoryDataStream(8);
            stream.WriteUInt8(0x40);
            stream.WriteUInt16(0x1018);
            stream.SetLength(8);
            Assert.Equal(new byte[] { 0x40, 0x18, 0x10, 0, 0, 0, 0, 0 }, stream.EncodedData);
        }
    }
}
