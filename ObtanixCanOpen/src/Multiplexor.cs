/*
 * Holds an SDO object address as a 16-bit index and an 8-bit sub-index. It is built from a packed
 * 24-bit number or read from a frame stream, and written back in the same index-then-sub-index
 * order.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    /// <summary>CAN Open SDO "multiplexor" index/sub-index value</summary>
    internal class Multiplexor
    {
        private ushort _index;
        private byte _subIndex;

        public Multiplexor(uint value)
        {
            // Only 24 bits fit: 0x123456 gives index 0x1234 and sub-index 0x56, printed as "Index:
            // 1234h; SubIndex: 56h".
            if (value > 0xffffff)
            {
                throw new ArgumentOutOfRangeException("Invalid multiplexor value");
            }
            _index = (ushort) (value >> 8);
            _subIndex = (byte) value;
        }


        public Multiplexor(DataStream dataStream)
        {
            // Reads the index before the sub-index, the same order WriteTo uses.
            _index = dataStream.ReadUInt16();
            _subIndex = dataStream.ReadUInt8();
        }


        public void WriteTo(DataStream dataStream)
        {
            dataStream.WriteUInt16(_index);
            dataStream.WriteUInt8(_subIndex);
        }


        public override string ToString()
        {
            return string.Format("Index: {0:X4}h; SubIndex: {1:X2}h", _index, _subIndex);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Multiplexor;
            if (other == null)
            {
                return false;
            }
            // Equal only to another Multiplexor with the same index and sub-index; null or any
            // other type gives false.
            return _index == other._index && _subIndex == other._subIndex;
        }

        public override int GetHashCode()
        {
            return (_index << 8) & _subIndex;
        }
    }
}
