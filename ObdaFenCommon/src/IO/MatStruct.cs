using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Represents a mat-file struct
    /// </summary>
    public sealed class MatStruct : MatArray
    {
        /// <summary>
        /// Number of bytes for this mat-file sturct
        /// </summary>
        public override int NumberOfBytes
        {
            get
            {
                return this.GetRealOnlyMatrixTotalBytes();
            }
        }

        /// <summary>
        /// Returns 1 (or 0 if the struct has no fields)
        /// </summary>
        public override int Rows
        {
            get
            {
                // An instance holding no fields is still written as a 1 x 1 struct.
                return (this.mElements == null) ? 0 : 1;
            }
        }

        /// <summary>
        /// Returns 1 (or 0 if the struct has no fields)
        /// </summary>
        public override int Columns
        {
            get
            {
                return (this.mElements == null) ? 0 : 1;
            }
        }

        IEnumerable<MatStructField> mElements;

        /// <summary>
        /// Constructor to set all the arguments for a new mat-file struct.
        /// </summary>
        /// <param name="name">Name of the mat-file struct</param>
        /// <param name="values">An enumerable of all the mat-file struct fields to store in this struct.</param>
        public MatStruct(String name, IEnumerable<MatStructField> values) : base(name)
        {
            this.Class = MatFileArrayClasses.mxStruct;
            this.mDataType = MatFileDataTypes.miMatrix;
            this.mIsGlobal = false;

            if (values != null)
            {
                this.mElements = values;
            }
        }

        /// <summary>
        /// Overloaded constructor to set all the arguments for a new mat-file struct.
        /// </summary>
        /// <param name="name">Name of the mat-file struct</param>
        /// <param name="field">A single struct field to store in this struct.</param>
        public MatStruct(String name, MatStructField field) : this(name, new MatStructField[] { field })
        {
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
            stream.Write(BitConverter.GetBytes(8), 0, 4);

            byte flags = 0;

            if (this.mIsGlobal)
            {
                flags |= 4;
            }

            byte[] data;
            if (BitConverter.IsLittleEndian)
            {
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
                newSize += 8 - newSize % 8;
            }

            byte[] newArray = new byte[newSize];

            // copy the old bytes into the new array;
            // the remaining bytes in the new array are zero-bytes (that works, too)
            Buffer.BlockCopy(name, 0, newArray, 0, name.Length);

            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt8), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)name.Length), 0, 4);
            stream.Write(newArray, 0, newArray.Length);
        }

        /// <summary>
        /// Calculates the real number of bytes that this matrix consumes.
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

            // The extra 16 bytes cover the field-name-length element (8 bytes) and the field-name
            // tag (8 bytes). The 32 bytes per field name are not included, which is consistent
            // only when there are no fields.
            int numBytes = 32 + nameBytesSize + nameDataSectionSize + 16 + dataBytes;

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
                foreach (MatStructField field in this.mElements)
                {
                    // write the data into the stream
                    field.WriteValue(stream);
                }
            }
        }

        /// <summary>
        /// Writes the field names information
        /// </summary>
        private void WriteFieldNames(Stream stream)
        {
            // This is the compact 8-byte element: type 5 (Int32) and a length of 4 in the upper
            // half, followed by the value 32, the fixed width of every field name.
            stream.Write(BitConverter.GetBytes((Int16)5), 0, 2);
            stream.Write(BitConverter.GetBytes((Int16)4), 0, 2);
            stream.Write(BitConverter.GetBytes(32), 0, 4);

            if (this.mElements != null)
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt8), 0, 4);
                // Each field name takes exactly 32 bytes, so the count is 32 per field.
                // WriteFieldName must therefore emit exactly 32 bytes.
                stream.Write(BitConverter.GetBytes((UInt32)(32 * this.mElements.Count())), 0, 4);

                foreach (MatStructField field in this.mElements)
                {
                    field.WriteFieldName(stream);
                }
            }
            else
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt8), 0, 4);
                stream.Write(BitConverter.GetBytes(0), 0, 4);
            }
        }

        /// <summary>
        /// Writes the struct into the specified stream.
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        public override void Write(Stream stream)
        {
            this.WriteTag(stream);
            this.WriteArrayFlagsFormat(stream);
            this.WriteDimensionsArray(stream);
            this.WriteArrayName(stream);
            // Field names must come before the values, and the values must follow in the same
            // order as the names.
            this.WriteFieldNames(stream);
            this.WriteData(stream);
        }
    }
}
