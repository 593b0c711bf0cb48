using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Represents a mat-file cell
    /// </summary>
    public sealed class MatCell : MatArray
    {
        /// <summary>
        /// Number of bytes for this mat-file cell
        /// </summary>
        public override int NumberOfBytes
        {
            get
            {
                // The size is recomputed from the children on every access, and it is used in the
                // tag before the body is written.
                return this.GetRealOnlyMatrixTotalBytes();
            }
        }

        /// <summary>
        /// Number of rows in this mat-file cell
        /// </summary>
        public override int Rows
        {
            get
            {
                return (this.mElements == null) ? 0 : 1;
            }
        }

        /// <summary>
        /// Number of columns in this mat-file cell
        /// </summary>
        public override int Columns
        {
            get
            {
                // A cell is always written as 1 x N, one column per element.
                return (this.mElements == null) ? 0 : this.mElements.Count();
            }
        }

        // backing field
        IEnumerable<MatArray> mElements;

        /// <summary>
        /// Constructor to set all the arguments for a new mat-file cell.
        /// </summary>
        /// <param name="name">Name of the mat-file cell</param>
        /// <param name="values">An enumerable of all the mat-file matrices to store in this cell.</param>
        public MatCell(String name, IEnumerable<MatArray> values) : base(name)
        {
            this.Class = MatFileArrayClasses.mxCell;
            this.mDataType = MatFileDataTypes.miMatrix;
            this.mIsGlobal = false;

            if (values != null)
            {
                this.mElements = values;
            }
        }

        /// <summary>
        /// Writes the data tag to the specified stream.
        /// </summary>
        private void WriteTag(Stream stream)
        {
            // write the data tag
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miMatrix), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)this.NumberOfBytes), 0, 4);
        }

        /// <summary>
        /// Writes the array flags format (Flags- and Class Field)
        /// </summary>
        private void WriteArrayFlagsFormat(Stream stream)
        {
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miUInt32), 0, 4);
            // The flags subelement is always 8 bytes: the class byte, the flags byte and six zero
            // bytes.
            stream.Write(BitConverter.GetBytes(8), 0, 4);

            byte flags = 0;

            if (this.mIsGlobal)
            {
                // Bit value 4 in the flags byte marks the array as global.
                flags |= 4;
            }

            byte[] data;
            if (BitConverter.IsLittleEndian)
            {
                // The byte order is chosen so that, read back as a 32-bit word in the machine's
                // order, the class occupies the lowest byte and the flags the next byte.
                data = new byte[] { (byte)this.Class, flags, 0, 0, 0, 0, 0, 0 };
            }
            else
            {
                data = new byte[] { 0, 0, flags, (byte)this.Class, 0, 0, 0, 0 };
            }

            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the dimensions array
        /// </summary>
        private void WriteDimensionsArray(Stream stream)
        {
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt32), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)8), 0, 4);
            stream.Write(BitConverter.GetBytes(this.Rows), 0, 4);
            stream.Write(BitConverter.GetBytes(this.Columns), 0, 4);
        }

        /// <summary>
        /// Writes the array name
        /// </summary>
        private void WriteArrayName(Stream stream)
        {
            byte[] name = Encoding.UTF8.GetBytes(this.Name ?? string.Empty);

            // this is the new number of bytes, that is always a multiple of 8
            uint newSize = (uint)name.Length;

            if (newSize % 8 != 0)
            {
                // The size is padded up to the next multiple of 8. For example, a 5-byte name
                // is padded to 8 and a 9-byte name to 16.
                newSize += 8 - newSize % 8;
            }

            byte[] newArray = new byte[newSize];

            // copy the old bytes into the new array;
            // the remaining bytes in the new array are zero-bytes (that works, too)
            Buffer.BlockCopy(name, 0, newArray, 0, name.Length);

            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt8), 0, 4);
            // The tag records the unpadded length, while the padded bytes follow.
            stream.Write(BitConverter.GetBytes((UInt32)name.Length), 0, 4);
            stream.Write(newArray, 0, newArray.Length);
        }

        /// <summary>
        /// Calculates the real number of bytes that this cell consumes.
        /// </summary>
        private int GetRealOnlyMatrixTotalBytes()
        {
            int nameDataSectionSize;
            int nameBytesSize;

            nameBytesSize = 8; // 4 bytes + 4 bytes
            nameDataSectionSize = Encoding.UTF8.GetByteCount(this.Name ?? string.Empty);

            if (nameDataSectionSize % 8 != 0)
            {
                nameDataSectionSize += 8 - (nameDataSectionSize % 8);
            }

            int dataBytes = 0;

            if (this.mElements != null)
            {
                // calculate the number of needed bytes for the actual data values
                dataBytes = this.mElements.Sum(x => x.NumberOfBytes) + (8 * this.mElements.Count());
            }

            // The 32 bytes are the 16-byte flags subelement plus the 16-byte dimensions
            // subelement. Each child adds its own 8-byte tag on top of its NumberOfBytes. An
            // unnamed cell writes only the 8-byte tag of an empty name element.
            int numBytes = 32 + nameBytesSize + nameDataSectionSize + dataBytes;

            if (numBytes % 8 != 0)
            {
                numBytes += 8 - (numBytes % 8);
            }

            return numBytes;
        }

        /// <summary>
        /// Writes the data into the specified stream
        /// </summary>
        private void WriteData(Stream stream)
        {
            if (this.mElements != null)
            {
                foreach (MatArray array in this.mElements)
                {
                    // write the data into the stream
                    array.Write(stream);
                }
            }
        }

        /// <summary>
        /// Writes the cell into the specified stream.
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        public override void Write(Stream stream)
        {
            // These must stay in this order and match the sum in GetRealOnlyMatrixTotalBytes,
            // because the tag's byte count is written before the body.
            this.WriteTag(stream);
            this.WriteArrayFlagsFormat(stream);
            this.WriteDimensionsArray(stream);
            this.WriteArrayName(stream);
            this.WriteData(stream);
        }
    }
}
