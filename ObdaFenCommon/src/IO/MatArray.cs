using System;
using System.IO;

namespace ObdaFen.Common.IO
{
    #region MatFileClasses Enumeration

    /// <summary>
    /// This public enumeration represents the various .mat file (MATLAB) arrays types.
    /// </summary>
    public enum MatFileArrayClasses :
        byte
    {
        /// <summary>
        /// mxCell class.
        /// </summary>
        mxCell = 0x01,

        /// <summary>
        /// mxStruct class.
        /// </summary>
        mxStruct = 0x02,

        /// <summary>
        /// mxObject class.
        /// </summary>
        mxObject = 0x03,

        /// <summary>
        /// mxChar class.
        /// </summary>
        mxChar = 0x04,

        /// <summary>
        /// mxSparse class.
        /// </summary>
        mxSparse = 0x05,

        /// <summary>
        /// mxDouble class.
        /// </summary>
        mxDouble = 0x06,

        /// <summary>
        /// mxSingle class.
        /// </summary>
        mxSingle = 0x07,

        /// <summary>
        /// mxInt8 class.
        /// </summary>
        mxInt8 = 0x08,

        /// <summary>
        /// mxUInt8 class.
        /// </summary>
        mxUInt8 = 0x09,

        /// <summary>
        /// mxInt16 class.
        /// </summary>
        mxInt16 = 0x0A,

        /// <summary>
        /// mxUInt16 class.
        /// </summary>
        mxUInt16 = 0x0B,

        /// <summary>
        /// mxInt32 class.
        /// </summary>
        mxInt32 = 0x0C,

        /// <summary>
        /// mxUInt32 class.
        /// </summary>
        mxUInt32 = 0x0D,

        /// <summary>
        /// mxInt64 class.
        /// </summary>
        mxInt64 = 0x0E,

        /// <summary>
        /// mxUInt64 class.
        /// </summary>
        mxUInt64 = 0x0F
    }

    #endregion

    #region MatFileTypes Enumeration

    /// <summary>
    /// This public enumeration represents the various .mat file (MATLAB) data types.
    /// </summary>
    public enum MatFileDataTypes :
        int
    {
        /// <summary>
        /// Signed 8-bit integer.
        /// </summary>
        miInt8 = 0x1,

        /// <summary>
        /// Unsigned 8-bit integer.
        /// </summary>
        miUInt8 = 0x2,

        /// <summary>
        /// Signed 16-bit integer.
        /// </summary>
        miInt16 = 0x3,

        /// <summary>
        /// Unsigned 16-bit integer.
        /// </summary>
        miUInt16 = 0x4,

        /// <summary>
        /// Signed 32-bit integer.
        /// </summary>
        miInt32 = 0x5,

        /// <summary>
        /// Unsigned 32-bit integer.
        /// </summary>
        miUInt32 = 0x6,

        /// <summary>
        /// Single Precision floating point numbers.
        /// </summary>
        miSingle = 0x7,

        /// <summary>
        /// Double-Precision floating point numbers.
        /// </summary>
        miDouble = 0x9,

        /// <summary>
        /// Signed 64-bit integer.
        /// </summary>
        miInt64 = 0xC,

        /// <summary>
        /// Unsigned 64-bit integer.
        /// </summary>
        miUInt64 = 0xD,

        /// <summary>
        /// MATLAB Array Matrix.
        /// </summary>
        miMatrix = 0xE,

        /// <summary>
        /// Compressed MATLAB Data.
        /// </summary>
        miCompressed = 0xF,

        /// <summary>
        /// Unicode UTF-8 Encoded Data.
        /// </summary>
        miUTF8 = 0x10,

        /// <summary>
        /// Unicode UTF-16 Encoded Data.
        /// </summary>
        miUTF16 = 0x11,

        /// <summary>
        /// Unicode UTF-32 Encoded Data.
        /// </summary>
        miUTF32 = 0x12,
    }

    #endregion

    /// <summary>
    /// This public abstract class represents a generic matrix of data.
    /// </summary>
    public abstract class MatArray
    {
        #region Attributes

        /// <summary>
        /// The name of the .mat array.
        /// </summary>
        protected string mName;

        /// <summary>
        /// The class in which the .mat array is to be serialized as.
        /// </summary>
        protected MatFileArrayClasses mClass;

        /// <summary>
        /// The data type in which the .mat array is represented in.
        /// </summary>
        protected MatFileDataTypes mDataType;

        /// <summary>
        /// The flag indicating whether or not the array contains complex values.
        /// </summary>
        protected bool mIsComplex;

        /// <summary>
        /// The flag indicating whether or not the array is a global variable in the .mat file.
        /// </summary>
        protected bool mIsGlobal;

        /// <summary>
        /// The flag indicating whether or not the array contains logical (boolean) values.
        /// </summary>
        protected bool mIsLogical;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the value of the .mat array name.
        /// </summary>
        public string Name { get { return mName; } }

        /// <summary>
        /// Gets or sets the class declaration of the .mat array.
        /// </summary>
        public MatFileArrayClasses Class { get { return mClass; } protected set { mClass = value; } }

        /// <summary>
        /// Gets whether or not the array is a complex set of values.
        /// </summary>
        public bool IsComplex { get { return mIsComplex; } }

        /// <summary>
        /// Gets or sets whether or not this is a global array in the .mat file.
        /// </summary>
        public bool IsGlobal { get { return mIsGlobal; } protected set { mIsGlobal = value; } }

        /// <summary>
        /// Gets whether or not this is a logical set of values.
        /// </summary>
        public bool IsLogical { get { return mIsLogical; } }

        /// <summary>
        /// Gets the total number of elements in this matrix by multiplying the number of rows by the number of columns.
        /// </summary>
        public int NumberOfElements { get { return Rows * Columns; } }

        /// <summary>
        /// Gets the total number of rows in this array.
        /// </summary>
        public abstract int Rows { get; }

        /// <summary>
        /// Gets the total number of columns in this array.
        /// </summary>
        public abstract int Columns { get; }

        /// <summary>
        /// Gets the total number of bytes required to store the inheritant matrix.
        /// </summary>
        public abstract int NumberOfBytes { get; }

        #endregion

        /// <summary>
        /// Creates a new instance of the MatArray object with the specified name.
        /// </summary>
        /// <param name="name">The name of the array.</param>
        public MatArray(string name)
        {
            mName = name;
        }

        /// <summary>
        /// Writes this object to the provided stream in .mat file format.
        /// </summary>
        /// <param name="stream">The .mat stream to write this object to.</param>
        public abstract void Write(Stream stream);

        /// <summary>
        /// Given a <see cref="MatFileDataTypes"/>-value, this function returns a collection of bytes that represent the given value.
        /// </summary>
        /// <param name="datatype">The .mat data type to get an actual data array from.</param>
        /// <returns>A collection of bytes that represent the given value is returned.</returns>
        protected static byte[] GetMatFileDataTypeBytes(MatFileDataTypes datatype)
        {
            UInt32 value = (UInt32)datatype;
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets the array name, after having replaced all period (.) characters in the name with underscores.
        /// </summary>
        /// <returns>A .mat compliant array name (max 63 characters in length), with no period characters.</returns>
        public string GetWritableArrayName()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                return string.Empty;
            }
            else
            {
                var name = Name.Replace('.', '_').Trim();

                if (name.Length > 63)
                {
                    name = name.Substring(0, 63);
                }

                return name;
            }
        }
    }

    /// <summary>
    /// This public class derives from the generic MatArray class, represnting an array of matrix values (i.e. multi-dimensional array of data).
    /// </summary>
    public abstract class MatMatrix : MatArray
    {
        /// <summary>
        /// The flag indicating whether or not to transpose this matrix when writing it to an output .mat file.
        /// </summary>
        protected bool mTranpose;

        /// <summary>
        /// Gets the total number of bytes required to store an entire matrix stream, including all dimensions in bytes.
        /// </summary>
        public override int NumberOfBytes
        {
            get { return GetRealOnlyMatrixTotalBytes(); }
        }

        /// <summary>
        /// Creates a new instance of the MatMatrix object with the specified name.
        /// </summary>
        /// <param name="name">The name of the matrix.</param>
        public MatMatrix(string name)
            : base(name)
        {
            mClass = MatFileArrayClasses.mxDouble;
            mDataType = MatFileDataTypes.miDouble;
            mIsComplex = false;
            mIsGlobal = false;
            mIsLogical = false;
            mTranpose = false;
        }

        /// <summary>
        /// Writes the array tag to the .mat file.
        /// </summary>
        private void WriteTag(Stream stream)
        {
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miMatrix), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)NumberOfBytes), 0, 4);
        }

        /// <summary>
        /// Writes the Array Flags section.
        /// </summary>
        protected void WriteArrayFlagsFormat(Stream stream)
        {
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miUInt32), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)8), 0, 4);
            byte flags = 0;
            if (mIsComplex) flags |= 0x08;
            if (mIsGlobal) flags |= 0x04;
            if (mIsLogical) flags |= 0x02;
            byte[] buffer;

            if (BitConverter.IsLittleEndian)
            {
                buffer = new byte[] { (byte)Class, flags, 0, 0, 0, 0, 0, 0 };
            }
            else
            {
                buffer = new byte[] { 0, 0, flags, (byte)Class, 0, 0, 0, 0 };
            }

            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the dimensions array for a real matrix.
        /// </summary>
        protected void WriteDimensionsArray(Stream stream)
        {
            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt32), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)8), 0, 4);
            stream.Write(BitConverter.GetBytes(Rows), 0, 4);
            stream.Write(BitConverter.GetBytes(Columns), 0, 4);
        }

        /// <summary>
        /// Writes the array name.
        /// </summary>
        protected void WriteArrayName(Stream stream)
        {
            var characters = System.Text.Encoding.UTF8.GetBytes(GetWritableArrayName());
            UInt32 nameLength = (UInt32)characters.Length;
            if (nameLength % 8 != 0) nameLength += 8 - (nameLength % 8);
            byte[] nameLengthData = new byte[nameLength];
            System.Buffer.BlockCopy(characters, 0, nameLengthData, 0, characters.Length);

            stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miInt8), 0, 4);
            stream.Write(BitConverter.GetBytes((UInt32)characters.Length), 0, 4);
            stream.Write(nameLengthData, 0, nameLengthData.Length);
        }

        /// <summary>
        /// Gets the total number of bytes to be written to an output .mat file stream.
        /// </summary>
        private int GetRealOnlyMatrixTotalBytes()
        {
            int nameBytes, nameLength;

            nameLength = 8;
            nameBytes = System.Text.Encoding.UTF8.GetByteCount(GetWritableArrayName());
            if (nameBytes % 8 != 0) nameBytes += 8 - nameBytes % 8;

            // Retrieve length of allocated data segment.
            int numberOfBytes;

            switch (mDataType)
            {
                case MatFileDataTypes.miInt8:
                case MatFileDataTypes.miUInt8:
                    numberOfBytes = 1;
                    break;
                case MatFileDataTypes.miInt16:
                case MatFileDataTypes.miUInt16:
                case MatFileDataTypes.miUTF16:
                    numberOfBytes = 2;
                    break;
                case MatFileDataTypes.miInt32:
                case MatFileDataTypes.miUInt32:
                case MatFileDataTypes.miSingle:
                case MatFileDataTypes.miUTF32:
                    numberOfBytes = 4;
                    break;
                case MatFileDataTypes.miDouble:
                case MatFileDataTypes.miInt64:
                case MatFileDataTypes.miUInt64:
                    numberOfBytes = 8;
                    break;
                case MatFileDataTypes.miMatrix:
                case MatFileDataTypes.miCompressed:
                case MatFileDataTypes.miUTF8:
                    numberOfBytes = 1;
                    break;
                default:
                    numberOfBytes = 0;
                    break;
            }

            int byteLength = (32 /* Dimensions */ + nameLength + nameBytes + 8 /* real data tag */ + (numberOfBytes * NumberOfElements) /* real data length */);
            if (byteLength % 8 != 0) byteLength += 8 - (byteLength % 8);

            return byteLength;
        }

        /// <summary>
        /// Writes the matrix to the output stream in .mat file format.
        /// </summary>
        /// <param name="stream">The stream to write the matrix data to.</param>
        public override void Write(Stream stream)
        {
            WriteTag(stream);
            WriteArrayFlagsFormat(stream);
            WriteDimensionsArray(stream);
            WriteArrayName(stream);
            WriteData(stream);
        }

        /// <summary>
        /// Writes data assisted by derived classes.
        /// </summary>
        protected abstract void WriteData(Stream stream);

        /// <summary>
        /// Tranposes this matrix.
        /// </summary>
        public void Transpose()
        {
            mTranpose = !mTranpose;
        }
    }
}
