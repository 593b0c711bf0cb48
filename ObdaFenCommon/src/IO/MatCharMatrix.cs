using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This class represents a mat-file character ('char') matrix
    /// </summary>
    public sealed class MatCharMatrix : MatMatrix
    {
        /// <summary>
        /// Text is stored as UTF-8 with one byte per unit declared, but non-ASCII characters encode
        /// to more than one byte.
        /// </summary>
        private const MatFileDataTypes DATATYPE = MatFileDataTypes.miUTF8;
        private const Int32 DATATYPE_BYTE_SIZE = 1;

        // backing field
        private String mValue;

        /// <summary>
        /// Number of rows in this matrix
        /// </summary>
        public override int Rows
        {
            get
            {
                if (String.IsNullOrEmpty(this.mValue))
                {
                    return 0;
                }

                return 1;
            }
        }

        /// <summary>
        /// Number of columns in this matrix
        /// </summary>
        public override int Columns
        {
            get
            {
                if (String.IsNullOrEmpty(this.mValue))
                {
                    return 0;
                }

                // The column count is in UTF-16 code units, which can differ from the number of
                // encoded bytes written.
                return this.mValue.Length;
            }
        }

        /// <summary>
        /// Constructor to initialize a mat-file character ('char') matrix
        /// </summary>
        /// <param name="name">Name of the mat-file character ('char') matrix</param>
        /// <param name="value">The string to save into the matrix</param>
        public MatCharMatrix(String name, String value) : base(name)
        {
            this.Class = MatFileArrayClasses.mxChar;
            this.mValue = value;
            this.mDataType = MatFileDataTypes.miUTF8;
        }

        /// <summary>
        /// Writes the inner data of a matrix into the specified stream
        /// </summary>
        /// <param name="stream">The stream to write into</param>
        protected override void WriteData(Stream stream)
        {
            List<Byte> data = new List<Byte>();
            Int32 dataLength = 0;

            if (!String.IsNullOrEmpty(this.mValue))
            {
                char[] characters = this.mValue.ToCharArray();

                for (int i = 0; i < this.mValue.Length; i++)
                {
                    // get the encoded utf-8 bytes for each character
                    int count = (Char.IsHighSurrogate(characters[i]) && i + 1 < characters.Length && Char.IsLowSurrogate(characters[i + 1])) ? 2 : 1;
                    Byte[] utf8chars = Encoding.UTF8.GetBytes(characters, i, count);
                    i += count - 1;

                    data.AddRange(utf8chars);
                }

                // Data elements must end on an 8-byte boundary. The padding is not counted in the size
                // written below, so the declared length excludes the zero bytes.
                dataLength = data.Count;
                while (data.Count % 8 != 0)
                {
                    data.Add(0);
                }
            }

            // write the binary data into the stream
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miUTF8), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)dataLength), 0, 4);
            stream.Write(data.ToArray(), 0, data.Count);
        }
    }
}
