using System.IO;
using System.IO.Compression;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Utility.Tests
{
    public class FormattedStreamTests
    {
        [Fact]
        public void HeaderWrittenWithTheFileIsReadBackAndContentPositionsStartAfterIt()
        {
            var file = new MemoryStream();
            var writer = new FormattedStream(file, FormattedStream.FormatTypes.DataLog, 3);
            writer.Write(new byte[] { 7, 8, 9 }, 0, 3);
            Assert.Equal(3, writer.Position);

            file.Position = 0;
            var reader = new FormattedStream(file);
            Assert.Equal(FormattedStream.FormatTypes.DataLog, reader.FormatType);
            Assert.Equal((ushort)3, reader.Version);
            Assert.Equal(3, reader.Length);
            reader.Position = 1;
            Assert.Equal(8, reader.ReadByte());
        }

        [Fact]
        public void SealedToolHeaderIsTheSixtyFourBitValueTheToolKitChecks()
        {
            var file = new MemoryStream();
            new FormattedStream(file, FormattedStream.FormatTypes.Tool, 1);
            file.Position = 0;
            Assert.Equal(-4442398799591818727L, (long)new FormattedStream(file).FormatType);
            Assert.Equal(FormattedStream.StreamType.SealedTool, FormattedStream.FormatTypes.Tool);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GZipContentIsDetectedAndReadWhole(bool seekable)
        {
            var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress, true)) gzip.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Stream source = seekable ? (Stream)new MemoryStream(zipped.ToArray()) : new ForwardOnlyStream(zipped.ToArray());

            var formatted = new FormattedStream(source);
            Assert.Equal(FormattedContentType.GZip, formatted.FormatType);
            var unzipped = new MemoryStream();
            new GZipStream(formatted, CompressionMode.Decompress).CopyTo(unzipped);
            Assert.Equal(new byte[] { 1, 2, 3 }, unzipped.ToArray());
        }

        [Fact]
        public void PlainContentIsUnknownAndLeftAtItsStart()
        {
            var plain = new MemoryStream(new byte[] { (byte)'<', (byte)'?', (byte)'x' });
            var formatted = new FormattedStream(plain);
            Assert.Equal(FormattedStream.FormatTypes.Unknown, formatted.FormatType);
            Assert.Equal(0, plain.Position);
        }

        private class ForwardOnlyStream : MemoryStream
        {
            public ForwardOnlyStream(byte[] data) : base(data) { }
            public override bool CanSeek { get { return false; } }
        }
    }
}
