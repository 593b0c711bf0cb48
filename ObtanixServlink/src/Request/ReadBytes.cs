/*
 * Reads a byte block from the device in one of two modes, chosen by the requested count. A count
 * of zero asks for the block's size and data type. A nonzero count fetches raw bytes starting at
 * the given index. Both modes send the same three 4-byte fields.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class ReadBytes : Request
    {
        public enum DataTypes : uint
        {
            Undefined = 0,
            GZippedXml = 1
        }

        private readonly uint _handle;
        private readonly uint _beginIndex;
        private readonly uint _desiredCount;
        private uint _bytesAvailable;
        private DataTypes _dataType;
        /// <summary>
        /// Starts as an empty array, so Bytes is never null, even when only the size was queried.
        /// </summary>
        private byte[] _bytes = new byte[0];

       
        public ReadBytes(uint handle, uint beginIndex, uint desiredCount, FinishedDelegate finished) : base(finished)
        {
            _handle = handle;
            _beginIndex = beginIndex;
            _desiredCount = desiredCount;
        }

        protected override byte Identifier { get { return ReadBytesId; } }

        public uint BeginIndex { get { return _beginIndex; } }

        public uint BytesAvailable { get { return _bytesAvailable; } }

        public DataTypes DataType { get { return _dataType; } }

        public byte[] Bytes { get { return _bytes; } }

        protected override void ReadReplyArguments(DataStream inStream)
        {
            // A zero count means a size query, and the reply holds the available byte count and a
            // data type code instead of data.
            if (_desiredCount == 0)
            {
                _bytesAvailable = inStream.ReadUInt32();
                uint dataTypeValue = inStream.ReadUInt32();
                // A code outside the enum, such as 2, sets Undefined and throws; the base Request
                // catches the exception and marks the request as failed.
                if (!Enum.IsDefined(typeof(DataTypes), dataTypeValue))
                {
                    _dataType = DataTypes.Undefined;
                    throw new FormatException("Unknown datatype in Read Bytes request.");
                }
                _dataType = (DataTypes)dataTypeValue;
            }
            else
            {
                // Everything left in the reply is taken as data, so the reply length, not the
                // requested count, decides how many bytes are returned.
                int bytesToRead = (int)(inStream.Length - inStream.Position);
                _bytes = new byte[bytesToRead];
                inStream.EncodedStream.Read(_bytes, 0, bytesToRead);
            }
        }
        
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Layout: handle, start index and requested count, each a 4-byte value.
            outStream.WriteUInt32(_handle);
            outStream.WriteUInt32(_beginIndex);
            outStream.WriteUInt32(_desiredCount);
        }
    }
}
