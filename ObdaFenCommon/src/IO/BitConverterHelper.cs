using System;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Helper class that operates on translating binary data.
    /// </summary>
    public class BitConverterHelper
    {
        /// <summary>
        /// Byte order of the input data, compared with BitConverter.IsLittleEndian of the running
        /// machine to decide whether bytes must be reversed.
        /// </summary>
        private bool mIsLittleEndian;
        /// <summary>
        /// Eight bytes fit the widest type. This scratch buffer is shared by all conversions, so
        /// one instance must not be used by several threads at once.
        /// </summary>
        private byte[] mDataBuffer;

        /// <summary>
        /// Gets value that represents the byte order for this class.
        /// </summary>
        public bool IsLittleEndian
        {
            get { return mIsLittleEndian; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isLittleEndian">Value that represents the byte order for this class.</param>
        public BitConverterHelper(bool isLittleEndian)
        {
            mIsLittleEndian = isLittleEndian;
            mDataBuffer = new byte[8];
        }

        /// <summary>
        /// Converts bytes to a int8 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Int16 ToInt8(Byte[] buffer, Int32 offset)
        {
            // Only one byte is read, so byte order does not matter; it is reinterpreted as signed,
            // e.g. 0xFF gives -1 and 0x7F gives 127, then widened to the return type.
            return ((SByte)buffer[offset]);
        }

        /// <summary>
        /// Converts bytes to a int16 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Int16 ToInt16(Byte[] buffer, Int32 offset)
        {
            // When the data order matches the machine order the bytes are read in place; otherwise
            // they are reversed into the scratch buffer first.
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                // BitConverter throws when fewer than two bytes remain from offset; the reversing
                // path throws IndexOutOfRangeException instead.
                return BitConverter.ToInt16(buffer, offset);
            }
            else
            {
                // E.g. big-endian 0x01 0x02 on a little-endian machine is stored as 0x02 0x01 and
                // read as 0x0102, which is 258.
                mDataBuffer[0x00] = buffer[offset + 0x01];
                mDataBuffer[0x01] = buffer[offset];

                return BitConverter.ToInt16(mDataBuffer, 0x00);
            }
        }

        /// <summary>
        /// Converts bytes to a int32 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Int32 ToInt32(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToInt32(buffer, offset);
            }
            else
            {
                // Full reversal of four bytes, e.g. big-endian 0x00 0x00 0x01 0x00 is stored as
                // 0x00 0x01 0x00 0x00 and read as 256.
                mDataBuffer[0x00] = buffer[offset + 0x03];
                mDataBuffer[0x01] = buffer[offset + 0x02];
                mDataBuffer[0x02] = buffer[offset + 0x01];
                mDataBuffer[0x03] = buffer[offset + 0x00];

                return BitConverter.ToInt32(mDataBuffer, 0x00);
            }
        }


        /// <summary>
        /// Converts bytes to a int64 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Int64 ToInt64(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToInt64(buffer, offset);
            }
            else
            {
                // All eight bytes are reversed, so buffer[offset + 7] must exist.
                mDataBuffer[0x00] = buffer[offset + 0x07];
                mDataBuffer[0x01] = buffer[offset + 0x06];
                mDataBuffer[0x02] = buffer[offset + 0x05];
                mDataBuffer[0x03] = buffer[offset + 0x04];
                mDataBuffer[0x04] = buffer[offset + 0x03];
                mDataBuffer[0x05] = buffer[offset + 0x02];
                mDataBuffer[0x06] = buffer[offset + 0x01];
                mDataBuffer[0x07] = buffer[offset + 0x00];

                return BitConverter.ToInt64(mDataBuffer, 0x00);
            }
        }

        /// <summary>
        /// Converts bytes to a uint16 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public UInt16 ToUInt16(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToUInt16(buffer, offset);
            }
            else
            {
                // Same swap as ToInt16; e.g. big-endian 0xFF 0xFE gives 65534 here instead of -2.
                mDataBuffer[0x00] = buffer[offset + 0x01];
                mDataBuffer[0x01] = buffer[offset];

                return BitConverter.ToUInt16(mDataBuffer, 0x00);
            }
        }

        /// <summary>
        /// Converts bytes to a uint32 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public UInt32 ToUInt32(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToUInt32(buffer, offset);
            }
            else
            {
                // Same four-byte reversal as ToInt32.
                mDataBuffer[0x00] = buffer[offset + 0x03];
                mDataBuffer[0x01] = buffer[offset + 0x02];
                mDataBuffer[0x02] = buffer[offset + 0x01];
                mDataBuffer[0x03] = buffer[offset + 0x00];

                return BitConverter.ToUInt32(mDataBuffer, 0x00);
            }
        }


        /// <summary>
        /// Converts bytes to a uint64 value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public UInt64 ToUInt64(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToUInt64(buffer, offset);
            }
            else
            {
                // Same eight-byte reversal as ToInt64.
                mDataBuffer[0x00] = buffer[offset + 0x07];
                mDataBuffer[0x01] = buffer[offset + 0x06];
                mDataBuffer[0x02] = buffer[offset + 0x05];
                mDataBuffer[0x03] = buffer[offset + 0x04];
                mDataBuffer[0x04] = buffer[offset + 0x03];
                mDataBuffer[0x05] = buffer[offset + 0x02];
                mDataBuffer[0x06] = buffer[offset + 0x01];
                mDataBuffer[0x07] = buffer[offset + 0x00];

                return BitConverter.ToUInt64(mDataBuffer, 0x00);
            }
        }

        /// <summary>
        /// Converts bytes to a float value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Single ToSingle(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToSingle(buffer, offset);
            }
            else
            {
                // The IEEE 754 bit pattern is reversed byte-wise like an integer of the same
                // width, e.g. big-endian 0x3F 0x80 0x00 0x00 reads as 1.0.
                mDataBuffer[0x00] = buffer[offset + 0x03];
                mDataBuffer[0x01] = buffer[offset + 0x02];
                mDataBuffer[0x02] = buffer[offset + 0x01];
                mDataBuffer[0x03] = buffer[offset + 0x00];

                return BitConverter.ToSingle(mDataBuffer, 0x00);
            }
        }

        /// <summary>
        /// Converts bytes to a double value.
        /// </summary>
        /// <param name="buffer">Buffer that holds the data to convert.</param>
        /// <param name="offset">Offset in buffer where data resides.</param>
        /// <returns>The value of converted buffer bytes.</returns>
        public Double ToDouble(Byte[] buffer, Int32 offset)
        {
            if ((mIsLittleEndian && BitConverter.IsLittleEndian) || (!mIsLittleEndian && !BitConverter.IsLittleEndian))
            {
                return BitConverter.ToDouble(buffer, offset);
            }
            else
            {
                // E.g. big-endian 0x3F 0xF0 followed by six zero bytes reads as 1.0.
                mDataBuffer[0x00] = buffer[offset + 0x07];
                mDataBuffer[0x01] = buffer[offset + 0x06];
                mDataBuffer[0x02] = buffer[offset + 0x05];
                mDataBuffer[0x03] = buffer[offset + 0x04];
                mDataBuffer[0x04] = buffer[offset + 0x03];
                mDataBuffer[0x05] = buffer[offset + 0x02];
                mDataBuffer[0x06] = buffer[offset + 0x01];
                mDataBuffer[0x07] = buffer[offset + 0x00];

                return BitConverter.ToDouble(mDataBuffer, 0x00);
            }
        }
    }
}
