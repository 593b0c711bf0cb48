// Obtanix.Utility: a DataStream over its own growable memory buffer.
using System.IO;

namespace Obtanix.Utility
{
    public class MemoryDataStream : DataStream
    {
        public MemoryDataStream() : this(true, false) { }

        public MemoryDataStream(int capacity) : base(new MemoryStream(capacity), true, false) { }

        public MemoryDataStream(bool isLittleEndian, bool nullTerminatedStrings)
            : base(new MemoryStream(), isLittleEndian, nullTerminatedStrings) { }

        public MemoryDataStream(byte[] data, bool isLittleEndian, bool nullTerminatedStrings)
            : base(new MemoryStream(data), isLittleEndian, nullTerminatedStrings) { }

        public byte[] EncodedData { get { return ((MemoryStream)EncodedStream).ToArray(); } }

        public void SetLength(long length) { EncodedStream.SetLength(length); }
    }
}
