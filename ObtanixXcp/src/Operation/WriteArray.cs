/*
 * Writes an array by reusing WriteValue's transfer, but builds the value stream from each element
 * in turn, encoded by the element descriptor. The constructor also passes the elements wrapped in
 * one TextValue to the base class, and keeps them and the starting index for callers.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
    internal class WriteArray : WriteValue
    {
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private int _valueStreamLength;

        public WriteArray(uint address, bool isLittleEndian, int maximumBlockSize, TimeSpan minimumBlockSeperationTime, 
            uint beginIndex, TextValue[] values, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished) 
            : base(address, isLittleEndian, maximumBlockSize, minimumBlockSeperationTime, 
                new TextValue(values), dataTypeDescriptor, finished)
        {
            Values = values;
            BeginIndex = beginIndex;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        protected override MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            // Each element is appended in array order, so its position in the stream follows its
            // index.
            var stream = new MemoryDataStream(isLittleEndian, true);
            foreach (var value in Values)
                _dataTypeDescriptor.WriteValueToStream(value, stream);
            // Rewound so the base class reads the encoded bytes from the start; _valueStreamLength
            // records their total count.
            stream.Position = 0;
            _valueStreamLength = stream.EncodedData.Length;
            return stream;
        }

        public uint BeginIndex { get; private set; }

        public TextValue[] Values { get; private set; }
    }
}
