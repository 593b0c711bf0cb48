using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.ObjectFile.Coff;
using Xunit;

namespace ObtanixObjectFile.Tests
{
    public class CoffFileParserTests : IDisposable
    {
        private const int Text = 1, Data = 2;
        private const int C_EXT = 2, C_STAT = 3, C_MOS = 8, C_STRTAG = 10, C_ENTAG = 15, C_MOE = 16, C_EOS = 102, C_FILE = 103;
        private const int T_CHAR = 2, T_INT = 4, T_STRUCT = 8, T_ENUM = 10, T_MOE = 11, T_UCHAR = 12;

        private readonly string _path = Path.GetTempFileName();

        public void Dispose() { File.Delete(_path); }

        private class Coff
        {
            private readonly bool _pic2;
            private readonly Image _symbols = new Image(false);
            public int Count;

            public Coff(bool pic2) { _pic2 = pic2; }

            private int EntrySize => _pic2 ? 20 : 18;

            public Coff Symbol(string name, long value, int section, int type, int storageClass, params Action<Image>[] aux)
            {
                _symbols.Name8(name).U32(value).U16(section);
                if (_pic2) _symbols.U32(type); else _symbols.U16(type);
                _symbols.U8(storageClass, aux.Length);
                foreach (var fill in aux)
                {
                    var entry = new Image(false);
                    fill(entry);
                    _symbols.Add(entry.Pad(EntrySize));
                }
                Count += 1 + aux.Length;
                return this;
            }

            // Header, a .text and a .data section header, the .data contents, symbols, string table.
            public byte[] Build(int version, int dataAddress, Image data, Image strings)
            {
                int headerSize = _pic2 ? 20 : 22, dataOffset = headerSize + 2 * 40;
                var file = new Image(false).U16(version).U16(2).U32(0).U32(dataOffset + data.Length).U32(Count).U16(0).U16(0);
                if (!_pic2) file.U16(0);
                file.Name8(".text").U32(0).U32(0).U32(0).U32(0).U32(0).U32(0).U16(0).U16(0).U16(0x20).U8(0, 0);
                file.Name8(".data").U32(dataAddress).U32(dataAddress).U32(data.Length).U32(dataOffset).U32(0).U32(0).U16(0).U16(0).U16(64).U8(0, 0);
                return file.Add(data).Add(_symbols).U32(4 + strings.Length).Add(strings).ToArray();
            }
        }

        private static Action<Image> Tag(int index) => a => a.U32(index);
        private static Action<Image> Dimension(int size) => a => a.Pad(8).U16(size);

        private List<string> Parse(byte[] file)
        {
            File.WriteAllBytes(_path, file);
            var listener = new RecordingListener();
            var parser = new CoffFileParser(_path, listener);
            parser.Parse();
            parser.Close();
            return listener.Calls;
        }

        private static byte[] TICoff1File(out int length)
        {
            var coff = new Coff(false)
                .Symbol(".file", 0, -2, 0, C_FILE, a => a.Str("main.c"))
                .Symbol("count", 0x100, Data, T_INT, C_EXT)
                .Symbol("table", 0x101, Data, T_INT | 3 << 4, C_EXT, Dimension(3))
                .Symbol("_color", 0, 0, T_ENUM, C_ENTAG, Tag(0))
                .Symbol("RED", 0, 0, T_MOE, C_MOE)
                .Symbol("GREEN", 1, 0, T_MOE, C_MOE)
                .Symbol(".eos", 0, 0, 0, C_EOS, Tag(5))
                .Symbol("_pt", 0, 0, T_STRUCT, C_STRTAG, Tag(0))
                .Symbol("x", 0, 0, T_INT, C_MOS)
                .Symbol("y", 16, 0, T_INT, C_MOS)
                .Symbol(".eos", 0, 0, 0, C_EOS, Tag(11))
                .Symbol("mode", 0x104, Data, T_ENUM, C_EXT, Tag(5))
                .Symbol("origin", 0x105, Data, T_STRUCT, C_EXT, Tag(11))
                .Symbol("hidden", 0x107, Data, T_INT, C_STAT);
            var words = new Image(false).U16(42).U16(1).U16(2).U16(3).U16(1).U16(5).U16(6).U16(9);
            var file = coff.Build(193, 0x100, words, new Image(false));
            length = file.Length;
            return file;
        }

        [Fact]
        public void TICoff1FileReportsItemsArraysEnumerationsStructuresAndStatics()
        {
            Assert.Equal(new[]
            {
                "item count @100 SignedInteger16 = ",
                "array table @101 SignedInteger16 [3] = 1,2,3",
                "enumdef _color {RED=0,GREEN=1}",
                "enum mode : _color @104 = 1",
                "item origin.x @105 SignedInteger16 = ",
                "item origin.y @106 SignedInteger16 = ",
                "item main..c.hidden @107 SignedInteger16 = "
            }, Parse(TICoff1File(out _)));
        }

        [Fact]
        public void Pic2FileReadsWideSymbolsBytesAndTheSourceNameFromTheStringTable()
        {
            var coff = new Coff(true)
                .Symbol(".file", 0, -2, 0, C_FILE, Tag(4))
                .Symbol("level", 0x20, Data, T_INT, C_STAT)
                .Symbol("label", 0x22, Data, T_UCHAR | 3 << 5, C_EXT, Dimension(3));
            var bytes = new Image(false).U16(300).U8('O', 'K', 0);
            var calls = Parse(coff.Build(4672, 0x20, bytes, new Image(false).Str(@"C:\src\pump.c")));

            Assert.Equal(new[]
            {
                "item pump..c.level @20 SignedInteger16 = ",
                "array label @22 UnsignedInteger8 [3] = 79,75,0"
            }, calls);
        }

        [Fact]
        public void Pic2SignedCharsAreReadAsNegativeNumbers()
        {
            var coff = new Coff(true).Symbol("trim", 0x20, Data, T_CHAR | 3 << 5, C_EXT, Dimension(2));
            var calls = Parse(coff.Build(4672, 0x20, new Image(false).U8(0xFF, 5), new Image(false)));

            Assert.Equal(new[] { "array trim @20 SignedInteger8 [2] = -1,5" }, calls);
        }

        [Fact]
        public void Pic2UnsignedShortLongIsReportedAsUnsigned()
        {
            const int T_USLONG = 18;
            var coff = new Coff(true).Symbol("total", 0x20, Data, T_USLONG, C_EXT);
            var calls = Parse(coff.Build(4672, 0x20, new Image(false).U8(0, 0, 0x80), new Image(false)));

            Assert.Equal(new[] { "item total @20 UnsignedInteger24 = " }, calls);
        }

        [Fact]
        public void Pic2ShortLongArraysKeepAllThreeBytes()
        {
            const int T_SLONG = 17, T_USLONG = 18;
            var coff = new Coff(true)
                .Symbol("offsets", 0x20, Data, T_SLONG | 3 << 5, C_EXT, Dimension(2))
                .Symbol("totals", 0x26, Data, T_USLONG | 3 << 5, C_EXT, Dimension(1));
            var calls = Parse(coff.Build(4672, 0x20, new Image(false).U8(0x45, 0x23, 0x01, 0xFE, 0xFF, 0xFF, 0, 0, 0x80), new Image(false)));

            Assert.Equal(new[]
            {
                "array offsets @20 SignedInteger24 [2] = 74565,-2",
                "array totals @26 UnsignedInteger24 [1] = 8388608"
            }, calls);
        }

        [Fact]
        public void ASidIsBuiltFromACoffFile()
        {
            Assert.Equal(0x100u, ElfParserTests.BuildSid(TICoff1File(out _), "count").XcpAddress);
        }

        [Fact]
        public void UnknownVersionOrTruncatedFileIsRefused()
        {
            var file = TICoff1File(out int length);
            Array.Resize(ref file, length - 30);
            Assert.ThrowsAny<IOException>(() => Parse(file));

            file[0] = 0x99;
            Assert.Throws<FormatException>(() => Parse(file));
        }
    }
}
