using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This object is used to import mat-files only by demand and not all at once
    /// </summary>
    public sealed class MatLazyLoadedArray
    {
        // basic backing fields
        private String mName;
        private MatArraysFlag mArraysFlag;
        private List<String> mFieldNames;
        private MatFileDataTypes mDataType;
        private Int32 mTotalNumberOfDataBytes;
        private Int32[] mDimensions;

        /// <summary>
        /// Lazy-loading objects also need the name of the file from where they can be loaded in the future
        /// </summary>
        public String FileName
        {
            get
            {
                return this.mFileName;
            }
        }
        
        /// <summary>
        /// Name of the array
        /// </summary>
        public String Name
        {
            get
            {
                return this.mName;
            }
        }

        /// <summary>
        /// Class of the array
        /// </summary>
        public MatFileArrayClasses Class
        {
            get
            {
                return this.mArraysFlag.Class;
            }
        }

        /// <summary>
        /// Indicates of the array has already been loaded
        /// </summary>
        public Boolean IsLoaded
        {
            get
            {
                return this.mIsLoaded;
            }
        }

        /// <summary>
        /// Indicates whether loading the array has failed
        /// </summary>
        public Boolean HasLoadFailed
        {
            get
            {
                return this.mLoadFailed;
            }
        }

        /// <summary>
        /// Returns the dimensions array of this instance
        /// </summary>
        public Int32[] Dimensions
        {
            get
            {
                return this.mDimensions;
            }
        }

        /// <summary>
        /// Number of rows in this object
        /// </summary>
        public int Rows
        {
            get
            {
                // Only the first two dimensions are read; Load rejects arrays with any other
                // number of dimensions.
                return this.mDimensions[0];
            }
        }

        /// <summary>
        /// Number of columns in this object
        /// </summary>
        public int Columns
        {
            get
            {
                return this.mDimensions[1];
            }
        }

        /// <summary>
        /// Indicates whether the data will be loaded row by row inside of a 1D vector or not.
        /// </summary>
        public Boolean IsRowArray
        {
            get
            {
                // A 1 x 1 array counts as scalar, not as a row array, and an empty 0 x N array
                // matches none of these shapes.
                return (this.mDimensions[0] == 1 && this.mDimensions[1] > 1);
            }
        }

        /// <summary>
        /// Indicates whether the data will be loaded column by column inside of a 1D vector or not.
        /// </summary>
        public Boolean IsColumnArray
        {
            get
            {
                return (this.mDimensions[1] == 1 && this.mDimensions[0] > 1);
            }
        }

        /// <summary>
        /// Indicates whether the data will represent a scalar matrix
        /// </summary>
        public Boolean IsScalar
        {
            get
            {
                return (this.mDimensions[0] == 1 && this.mDimensions[1] == 1);
            }
        }

        /// <summary>
        /// Indicates whether the data will represent a matrix
        /// </summary>
        public Boolean IsMatrix
        {
            get
            {
                return (this.mDimensions[0] > 1 && this.mDimensions[1] > 1);
            }
        }

        // file-based backing fields
        private string mFileName;

        // helper that allows lazy loading of the array
        private Stream mWasLoadedFromStream;

        /// <summary>
        /// Offset inside of the binary where the data bytes are located
        /// </summary>
        private Int64 mDataOffset;

        /// <summary>
        /// Total number of bytes that need to be loaded
        /// </summary>
        private Int64 mLength;

        /// <summary>
        /// Bit converter for the conversion of the inner data
        /// </summary>
        private BitConverterHelper mBitConverter;

        /// <summary>
        /// Helper that indicates if the array has already been loaded
        /// </summary>
        private Boolean mIsLoaded;

        /// <summary>
        /// Helper that indicates if an error occurred while loading the array
        /// </summary>
        private Boolean mLoadFailed;

        /// <summary>
        /// Initializes this mat-file based array object. The array will not be loaded completly from
        /// the specified stream object. The constructor only tries to load the array definiton and
        /// independently of the stream object, the array will be lazy-loaded from the file object instead.
        /// </summary>
        public MatLazyLoadedArray(Stream stream, Int32 numberOfBytesToRead, BitConverterHelper converter, string fileName)
        {
            // numberOfBytesToRead is the element size after its tag. The struct branch uses it to
            // skip the rest of the element.
            this.mLength = numberOfBytesToRead;
            this.mFileName = fileName;

            this.mFieldNames = new List<String>();
            this.mLoadFailed = false;
            this.mIsLoaded = false;
            // A fresh helper with the same byte order is created instead of keeping the caller's
            // instance.
            this.mBitConverter = new BitConverterHelper(converter.IsLittleEndian);

            this.Load(stream);
        }

        /// <summary>
        /// Loads the basic array definition from the specified stream
        /// </summary>
        private void Load(Stream stream)
        {
            Byte[] buffer = new Byte[16];

            // initialize the dimensions array
            this.mDimensions = new Int32[2];

            // the number of bytes that have already been read
            Int32 numberOfBytesRead = stream.Read(buffer, 0, 16);

            if (numberOfBytesRead != 16)
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }

            // The first 16 bytes are the array flags subelement.
            this.mArraysFlag = new MatArraysFlag(buffer, mBitConverter);

            // continue to read bytes
            numberOfBytesRead += stream.Read(buffer, 0, 16);

            if (numberOfBytesRead != (16 + 16))
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }

            // Type 5 is the Int32 data type used by the dimensions subelement.
            uint dataType = mBitConverter.ToUInt32(buffer, 0);

            // check if correct data type (32 bit integer)
            if (dataType != 5)
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }

            // number of entries in the dimensions array (4 bytes each)
            int numberOfBytes = mBitConverter.ToInt32(buffer, 4) / 4;

            // two dimensions need two values
            if (numberOfBytes != 2)
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }

            // read the dimensions array
            this.mDimensions[0] = mBitConverter.ToInt32(buffer, 8);
            this.mDimensions[1] = mBitConverter.ToInt32(buffer, 12);

            if (this.mDimensions[0] < 0 || this.mDimensions[1] < 0)
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }

            this.ReadArrayName(stream, ref buffer, ref numberOfBytesRead);

            if (this.mArraysFlag.Class == MatFileArrayClasses.mxStruct)
            {
                this.ReadFieldNames(stream, ref buffer, ref numberOfBytesRead);

                this.mDataOffset = stream.Position;
                // Struct field values are not parsed; the stream is moved to the end of the
                // element so the caller can read the next one.
                stream.Seek(this.mLength - numberOfBytesRead, SeekOrigin.Current);
            }
            else
            {
                // read data type from stream and total number of bytes needed for this matrix
                numberOfBytesRead += stream.Read(buffer, 0, 8);
                this.mDataType = (MatFileDataTypes)mBitConverter.ToInt32(buffer, 0);
                this.mTotalNumberOfDataBytes = mBitConverter.ToInt32(buffer, 4);

                // The declared size must fit within the remainder of the stream. Otherwise a later
                // allocation and read would use an unchecked length from the file.
                if (this.mTotalNumberOfDataBytes < 0 || this.mTotalNumberOfDataBytes > stream.Length - stream.Position)
                {
                    throw new ArgumentException("Invalid stream object for MatFileReader.");
                }

                // padding
                if (mTotalNumberOfDataBytes % 8 != 0)
                {
                    // When padding applies, the data offset recorded here is shifted past the pad
                    // bytes, even though the data itself begins at the current position and the
                    // padding follows it.
                    this.mDataOffset = stream.Position + (8 - mTotalNumberOfDataBytes % 8);
                    stream.Seek(mTotalNumberOfDataBytes + (8 - mTotalNumberOfDataBytes % 8), SeekOrigin.Current);
                }
                else
                {
                    this.mDataOffset = stream.Position;
                    stream.Seek(this.mTotalNumberOfDataBytes, SeekOrigin.Current);
                }
            }
        }
        
        /// <summary>
        /// Reads out the array name
        /// </summary>
        private void ReadArrayName(Stream stream, ref Byte[] buffer, ref int numberOfBytesRead)
        {
            // read the name data tag into the valid region of the temporary buffer array
            numberOfBytesRead += stream.Read(buffer, 0, 8);

            // check for the small data format string
            uint dataType = this.mBitConverter.ToUInt32(buffer, 0);

            // A nonzero upper 16 bits marks the compact form: the length sits in the upper half,
            // the type in the lower half, and up to 4 name bytes are packed into the same 8 bytes.
            if ((dataType & 0xffff0000) != 0)
            {
                int length = (int)(dataType >> 16);

                if (length <= 0 || length > 4)
                {
                    throw new ArgumentException("Invalid stream object for MatFileReader.");
                }

                // TrimEnd removes only whitespace, not zero bytes.
                this.mName = Encoding.UTF8.GetString(buffer, 4, length).TrimEnd();

                // there is no need for additional padding at the end since the total length of the data
                // element is 8 bytes long, at which point the field ends and is automatically padded
                // at the end
            }
            // check for a regular string inside of the data element (8 bit integer)
            else if (dataType == 1)
            {
                int nameLength = this.mBitConverter.ToInt32(buffer, 4);

                if (nameLength < 0 || nameLength > stream.Length - stream.Position)
                {
                    throw new ArgumentException("Invalid stream object for MatFileReader.");
                }

                // The name is padded to 8 bytes, and the whole padded block is read so that the
                // stream stays aligned for the next element.
                int numberOfPadBytes = nameLength;    // for padding check
                if (nameLength % 8 != 0)
                {
                    numberOfPadBytes += (8 - (nameLength % 8));
                }

                // make a new buffer available
                buffer = new byte[Math.Max(numberOfPadBytes, 16)];

                numberOfBytesRead += stream.Read(buffer, 0, numberOfPadBytes);
                this.mName = Encoding.UTF8.GetString(buffer, 0, nameLength).TrimEnd();
            }
            else
            {
                throw new ArgumentException("Invalid stream object for MatFileReader.");
            }
        }

        /// <summary>
        /// Reads out the field names from the specified stream
        /// </summary>
        private void ReadFieldNames(Stream stream, ref Byte[] buffer, ref int numberOfBytesRead)
        {
            // read the name data tags, field lengths and the number of total bytes to read
            numberOfBytesRead += stream.Read(buffer, 0, 16);

            // the length of a field name, fixed at 32 bytes in this implementation
            int length = mBitConverter.ToInt32(buffer, 4);
            int numberOfTotalBytes = mBitConverter.ToInt32(buffer, 12);

            // the total number of bytes to read must be a multiple of the field length and
            // the length of a field must be 32 bytes
            if (length != 32 || (numberOfTotalBytes % length != 0))
            {
                throw new FormatException("Mat struct contains an invalid number of fieldname bytes.");
            }

            if (numberOfTotalBytes < 0 || numberOfTotalBytes > stream.Length - stream.Position)
            {
                throw new FormatException("Mat struct contains an invalid number of fieldname bytes.");
            }

            byte[] fieldName = new byte[length];

            // calculate the number of fields to read
            int numberOfFields = numberOfTotalBytes / length;

            // load a single field name...
            for (int i = 0; i < numberOfFields; i++)
            {
                numberOfBytesRead += stream.Read(fieldName, 0, 32);
                // Names are zero-padded to 32 bytes, and the padding is trimmed off here.
                this.mFieldNames.Add(Encoding.UTF8.GetString(fieldName).TrimEnd('\0'));
            }
        }

        /// <summary>
        /// Lazy-loads the contents from the specified stream and returns it as a MatArray
        /// </summary>
        /// <param name="stream">The opened stream to read the data from</param>
        /// <returns>A MatArray object containing the file's contents</returns>
        private MatArray LoadContentsFromStream(Stream stream)
        {
            Byte[] buffer = new Byte[this.mTotalNumberOfDataBytes];
            // The data is read again from mDataOffset, so the stream passed in must be the same
            // file layout used during construction.
            stream.Seek(this.mDataOffset, SeekOrigin.Begin);

            // A short read is not checked, so a truncated file leaves the trailing values as zero.
            Int32 numberOfBytesRead = stream.Read(buffer, 0, this.mTotalNumberOfDataBytes);
            MatFileArrayClasses arrayClass = this.mArraysFlag.Class;

            if (arrayClass == MatFileArrayClasses.mxDouble)
            {
                if (this.mDataType != MatFileDataTypes.miDouble)
                {
                    this.mLoadFailed = true;
                    return null;
                }
                else
                {
                    if (this.IsScalar)
                    {
                        this.mIsLoaded = true;
                        return new MatDoubleMatrix(this.mName, mBitConverter.ToDouble(buffer, 0));
                    }
                    else if (this.IsRowArray || this.IsColumnArray)
                    {
                        // The element count comes from the byte count rather than the dimensions.
                        // For example, 24 bytes give 3 values.
                        double[] array = new double[this.mTotalNumberOfDataBytes / 8];

                        for (int i = 0; i < array.Length; i++)
                        {
                            array[i] = this.mBitConverter.ToDouble(buffer, i * 8);
                        }

                        this.mIsLoaded = true;
                        return new MatDoubleMatrix(this.mName, array, this.IsRowArray);
                    }
                    else
                    {
                        // The product is computed in long so that large dimensions cannot overflow
                        // before the bounds check.
                        if (this.Rows < 0 || this.Columns < 0 || (long)this.Rows * this.Columns * 8 > buffer.Length)
                        {
                            this.mLoadFailed = true;
                            return null;
                        }

                        // read out the whole matrix to an 2D array instance
                        double[,] array = new double[this.Rows, this.Columns];

                        // Data is stored column-major, so the row index runs fastest.
                        for (int col = 0, dataCursor = 0; col < array.GetLength(1); col++)
                        {
                            for (int row = 0; row < array.GetLength(0); row++)
                            {
                                // read out the double value and step forward for exactly 8 bytes
                                array[row, col] = this.mBitConverter.ToDouble(buffer, dataCursor);
                                dataCursor += 8;
                            }
                        }

                        this.mIsLoaded = true;
                        return new MatDoubleMatrix(this.mName, array, this.IsRowArray);
                    }
                }
            }

            // Any class other than mxDouble, including structs, cells and chars, is reported as a
            // failed load.
            this.mLoadFailed = true;
            return null;
        }

        /// <summary>
        /// Loads the file-based array's contents
        /// </summary>
        public MatArray Load()
        {
            try
            {
                // A failure is remembered permanently, so later calls return null without touching
                // the file.
                if (this.mLoadFailed)
                {
                    return null;
                }

                // A fresh FileStream is opened for each call, so repeated Load calls reread the
                // data and build a new object every time.
                using (FileStream fileStream = File.OpenRead(this.mFileName))
                {
                    return this.LoadContentsFromStream(fileStream);
                }
            }
            catch (Exception e)
            {
                // Exceptions are not passed to the caller; they are only traced, and null is
                // returned.
                Trace.TraceError(e.Message);

                mLoadFailed = true;
                return null;
            }
        }

        /// <summary>
        /// Loads the array's contents from the specified stream
        /// </summary>
        public MatArray LoadImmediate(Stream stream)
        {
            try
            {
                if (this.mLoadFailed)
                {
                    return null;
                }

                return this.LoadContentsFromStream(stream);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);

                mLoadFailed = true;
                return null;
            }
        }

        /// <summary>
        /// Returns a string representation of this matrix
        /// </summary>
        /// <returns>A string that represents this matrix</returns>
        public override string ToString()
        {
            return string.Format("{0} double[{1}x{2}]", this.Name, this.Rows, this.Columns);
        }
    }
}
