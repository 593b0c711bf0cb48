using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Writes values into an array parameter starting at an index.
    /// </summary>
    internal sealed class WriteArray : Request
    {
        private readonly uint _handle;
        private readonly IDataTypeDescriptor _descriptor;
        private readonly uint _beginIndex;
        private readonly TextValue[] _values;

        public WriteArray(uint handle, IDataTypeDescriptor descriptor, uint beginIndex, TextValue[] values, FinishedDelegate finished)
            : base(finished)
        {
            _handle = handle;
            _descriptor = descriptor;
            _beginIndex = beginIndex;
            _values = values;
        }

        /// <summary>
        /// Room left for values after the handle and two 16-bit fields, so a limit of 100 leaves
        /// 92.
        /// </summary>
        public static int ValuesByteCountLimit(int requestByteCountLimit)
        {
            return requestByteCountLimit - sizeof(uint) - sizeof(ushort) - sizeof(ushort);
        }

        protected override byte Identifier { get { return WriteArrayId; } }

        public uint BeginIndex { get { return _beginIndex; } }

        public TextValue[] Values { get { return _values; } }

        /// <summary>
        /// Description of the packet we need to write.  
        /// 
        /// Request identifier (1 byte)
        /// Handle to the start of the array (uint - 4 bytes)
        /// The first index to start writing at (ushort - 2 bytes, probably should always be 0 since we're setting the entire array)
        /// And then the values encoded based on Descriptor
        /// </summary>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt32(_handle);
            // The index is cut to 16 bits, and the values follow with no count field.
            outStream.WriteUInt16((ushort)_beginIndex);
            Array.ForEach(_values, value => _descriptor.WriteValueToStream(value, outStream));
        }
    }
}
