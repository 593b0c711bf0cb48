/*
 * Reads a range of elements from an array parameter on the device. It sends the array's handle, a
 * start index and a count, then decodes values from the reply with the array's element descriptor
 * until the reply runs out.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    [Serializable]
    internal sealed class ReadArray : Request
    {
        /// <summary>
        /// The largest count that fits the 16-bit count field.
        /// </summary>
        public const int MaxReadCount = 65535;

        public enum Result
        {
            InvalidBeginIndex = 2
        }

        private readonly uint _handle;
        private readonly ushort _beginIndex;
        private readonly ushort _readCount;
        private readonly IDataTypeDescriptor _descriptor;
        private TextValue[] _arrayValues;

        public ReadArray(uint handle, IDataTypeDescriptor descriptor, int beginIndex, int readCount, FinishedDelegate finished) : base(finished)
        {
            _handle = handle;
            _descriptor = descriptor;
            // Both are cut to 16 bits, so 70000 would become 4464.
            _beginIndex = (ushort) beginIndex;
            _readCount = (ushort) readCount;
        }
 
        protected override byte Identifier { get { return ReadArrayId; } }

        public TextValue[] Values { get { return _arrayValues; } }

        public int BeginIndex { get { return _beginIndex; } }

        protected override void ReadReplyArguments(DataStream inStream)
        {
            List<TextValue> arrayValues = new List<TextValue>();
            // The number of values comes from the reply length, not from the requested count, so
            // the two may differ.
            while (inStream.Position < inStream.Length)
                arrayValues.Add(_descriptor.ReadValueFromStream(inStream));

            _arrayValues = arrayValues.ToArray();
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Layout: a 4-byte handle, then a 16-bit start index, then a 16-bit count.
            outStream.WriteUInt32(_handle);
            outStream.WriteUInt16(_beginIndex);
            outStream.WriteUInt16(_readCount);
        }
    }
}
