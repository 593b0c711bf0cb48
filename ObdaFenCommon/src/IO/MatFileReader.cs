using System;
using System.IO;
using System.Collections.Generic;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This public struct represents L5 .mat file header data.
    /// </summary>
    public struct MatFileHeader
    {
        /// <summary>
        /// Creates a new instance of the MatFileHeader struct.
        /// </summary>
        /// <param name="descriptionText">The description text decoded from the .mat file header.</param>
        /// <param name="version">The version number decoded from the .mat file header.</param>
        /// <param name="subsystemOffset">The subsystem offset number decoded from the .mat file header.</param>
        /// <param name="isLittleEndian">True if the file is little endian encoded; false if it is big endian encoded.</param>
        public MatFileHeader(string descriptionText, int version, UInt64 subsystemOffset, bool isLittleEndian)
        {
            DescriptionText = descriptionText;
            Version = version;
            IsLittleEndian = isLittleEndian;
            SubsystemOffset = subsystemOffset;
        }

        /// <summary>
        /// The description text read from a L5 .mat file header section.
        /// </summary>
        public string DescriptionText;

        /// <summary>
        /// The version number of the .mat file format read from a L5 .mat file header section.
        /// </summary>
        public int Version;

        /// <summary>
        /// Indicates whether or not the .mat file endianness is little endian.
        /// </summary>
        public bool IsLittleEndian;

        /// <summary>
        /// The subsystem offset, which is 116 bytes into the .mat file stream.
        /// </summary>
        public UInt64 SubsystemOffset;
    }

    /// <summary>
    /// This public class represents a .MAT format reader. This tool will parse the .MAT file and report the 
    /// MAT data found in the file in the form of the public data structures available.
    /// </summary>
    public class MatFileReader : IDisposable
    {
        #region Attributes

        private static byte UTF8_CHAR_M;
        private static byte UTF8_CHAR_I;

        private string mFileName;
        private Stream mFileStream;
        private MatFileHeader mHeader;
        private BitConverterHelper mBitConverter;
        private byte[] mTagBuffer;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the description read from the MAT file header.
        /// </summary>
        public string Description { get { return mHeader.DescriptionText; } }

        /// <summary>
        /// Gets the version number read from the MAT file header.
        /// </summary>
        public int Version { get { return mHeader.Version; } }

        /// <summary>
        /// Gets whether or not the MAT file is little endian encoded.
        /// </summary>
        public bool IsLittleEndian { get { return mHeader.IsLittleEndian; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the MAT file reader and decodes the MAT file header.
        /// </summary>
        /// <param name="filePath">The path to the file to read.</param>
        public MatFileReader(string filePath)
        {
            mFileName = filePath;
            mFileStream = System.IO.File.OpenRead(filePath);

            if (mFileStream.Length < 128)
            {
                throw new FileFormatException(string.Format("The input file format is not a valid L5 .mat file."));
            }

            mTagBuffer = new byte[8];
            ReadHeader();
        }

        /// <summary>
        /// Creates a new instance of the MAT file reader and decodes the MAT file header.
        /// </summary>
        /// <param name="stream">The stream to read .mat data from.</param>
        public MatFileReader(Stream stream)
        {
            mFileName = string.Empty;
            mFileStream = stream;

            if (mFileStream.Length < 128)
            {
                throw new FileFormatException(string.Format("The input file format is not a valid L5 .mat file."));
            }

            mTagBuffer = new byte[8];
            ReadHeader();
        }

        /// <summary>
        /// Initializes static members used by this MAT file reader.
        /// </summary>
        static MatFileReader()
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes("MI");
            UTF8_CHAR_M = buffer[0];
            UTF8_CHAR_I = buffer[1];
        }

        /// <summary>
        /// Reads and decodes the MAT file header.
        /// </summary>
        private void ReadHeader()
        {
            bool littleEndian;
            string descriptionText;
            int versionNumber;
            UInt64 subsystemOffset;

            byte[] headerDataBuffer = new byte[128];
            mFileStream.Read(headerDataBuffer, 0, 128);

            // Decode endian indicator.
            if (headerDataBuffer[126] == UTF8_CHAR_M && headerDataBuffer[127] == UTF8_CHAR_I)
            {
                littleEndian = false;
            }
            else if (headerDataBuffer[126] == UTF8_CHAR_I && headerDataBuffer[127] == UTF8_CHAR_M)
            {
                littleEndian = true;
            }
            else
            {
                throw new FileFormatException("Invalid .mat file header - Endian indicator is not valid.");
            }

            mBitConverter = new BitConverterHelper(littleEndian);

            // Decode version number.
            versionNumber = mBitConverter.ToUInt16(headerDataBuffer, 124);

            // Make sure this version is supported.
            if (versionNumber != 0x100)
            {
                throw new FileFormatException("Invalid .mat file header - version number did not match expected value.");
            }

            // Decode subsystem offset.
            subsystemOffset = mBitConverter.ToUInt64(headerDataBuffer, 116);

            // Decode description text.
            descriptionText = System.Text.Encoding.UTF8.GetString(headerDataBuffer, 0, 116);

            // Create the header object.
            mHeader = new MatFileHeader(descriptionText, versionNumber, subsystemOffset, littleEndian);
        }

        /// <summary>
        /// Reads the next tag from the .mat file.
        /// </summary>
        /// <param name="datatype">Outputs the next .mat subsystem tag data type.</param>
        /// <param name="length">Outputs the size in bytes occupied by the .mat subsystem tag.</param>
        private void ReadTag(out MatFileDataTypes datatype, out int length)
        {
            mFileStream.Read(mTagBuffer, 0, 8);
            int datatypeValue = mBitConverter.ToInt32(mTagBuffer, 0);

            if (!Enum.IsDefined(typeof(MatFileDataTypes), datatypeValue))
            {
                throw new FileFormatException(string.Format("Invalid tag found at position {0}.", mFileStream.Position));
            }

            datatype = (MatFileDataTypes)datatypeValue;
            length = mBitConverter.ToInt32(mTagBuffer, 4);
        }

        #endregion

        /// <summary>
        /// Reads the available matrices stream for viewing only (since the matrix can be too large to load simultaneously all at once).
        /// </summary>
        public IEnumerable<MatLazyLoadedArray> Read()
        {
            MatFileDataTypes datatype;
            int tagLength;

            var matrices = new List<MatLazyLoadedArray>();

            while (mFileStream.Position < mFileStream.Length)
            {
                // Fetch the next tag.
                ReadTag(out datatype, out tagLength);

                switch (datatype)
                {
                    case MatFileDataTypes.miMatrix:
                        matrices.Add(new MatLazyLoadedArray(mFileStream, tagLength, mBitConverter, mFileName));
                        break;
                    default:
                        // Skip the payload of elements that are not matrices.
                        mFileStream.Position += tagLength;
                        break;
                }
            }

            return matrices;
        }

        /// <summary>
        /// Reads a collection of matrices from the .mat stream that pass through the provided filtering function.
        /// </summary>
        /// <param name="filter">A predicate function used to filter only a valid subset of matrices from the collection of possible matrices.</param>
        /// <returns>An enumerable collection of Lazy Load array filters.</returns>
        public IEnumerable<MatLazyLoadedArray> ReadFiltered(Func<MatLazyLoadedArray,bool> filter)
        {
            MatFileDataTypes datatype;
            int tagLength;

            var matrices = new List<MatLazyLoadedArray>();

            while (mFileStream.Position < mFileStream.Length)
            {
                // Fetch the next tag.
                ReadTag(out datatype, out tagLength);

                switch (datatype)
                {
                    case MatFileDataTypes.miMatrix:
                        var llarray = new MatLazyLoadedArray(mFileStream, tagLength, mBitConverter, mFileName);
                        if (filter(llarray)) matrices.Add(llarray);
                        break;
                    default:
                        // Skip the payload of elements that are not matrices.
                        mFileStream.Position += tagLength;
                        break;
                }
            }

            return matrices;
        }

        /// <summary>
        /// Reads all the matrices from the .mat file and loads them into memory, making it so that the reader can
        /// be disposed of and all the data will remain accessible. This function could throw an out of memory exception
        /// depending on the contents of the stream.
        /// </summary>
        public IEnumerable<MatArray> ReadAndLoad()
        {
            MatFileDataTypes datatype;
            int tagLength;

            var matrices = new List<MatArray>();

            while (mFileStream.Position < mFileStream.Length)
            {
                // Fetch the next tag.
                ReadTag(out datatype, out tagLength);

                switch (datatype)
                {
                    case MatFileDataTypes.miMatrix:
                        var llarray = new MatLazyLoadedArray(mFileStream, tagLength, mBitConverter, mFileName);
                        matrices.Add(llarray.LoadImmediate(mFileStream));
                        break;
                    default:
                        // Skip the payload of elements that are not matrices.
                        mFileStream.Position += tagLength;
                        break;
                }
            }

            return matrices;
        }

        /// <summary>
        /// Closes and tears down the file reader and its allocated resources.
        /// </summary>
        public void Dispose()
        {
            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream.Dispose();
                mFileStream = null;
            }
        }
    }
}
