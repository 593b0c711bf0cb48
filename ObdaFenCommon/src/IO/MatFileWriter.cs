using System;
using System.Collections.Generic;
using System.IO;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This public class outlines the mat file writer that can be used to save tabular simulation data in .mat format.
    /// </summary>
    public sealed class MatFileWriter : IDisposable
    {
        #region MatCharEncoding

        /// <summary>
        /// The character encoding format with which to output text in the data files.
        /// </summary>
        public enum MatCharEncoding : int
        {
            /// <summary>
            /// Set to enable encoding in UTF8.
            /// </summary>
            UTF8 = 1,

            /// <summary>
            /// Set to enable encoding in UTF16.
            /// </summary>
            UTF16 = 2,

            /// <summary>
            /// Set to enable encoding in UTF32.
            /// </summary>
            UTF32 = 4
        }

        #endregion
        #region MatArrayClasses

        /// <summary>
        /// Represents the class of number storage for specified matrices.
        /// </summary>
        private enum MatFileArrayClasses : byte
        {
            /// <summary>
            /// MATLAB cell array with specified number of dimensions.
            /// </summary>
            mxCell = 0x01,

            /// <summary>
            /// MATLAB structure with specified dimensions, fields, and lengths.
            /// </summary>
            mxStruct = 0x02,

            /// <summary>
            /// MATLAB class with specified properties.
            /// </summary>
            mxObject = 0x03,

            /// <summary>
            /// Character array.
            /// </summary>
            mxChar = 0x04,

            /// <summary>
            /// Sparse matrix with double precision real array and implicit column index array.
            /// </summary>
            mxSparse = 0x05,

            /// <summary>
            /// Double precision real and complex array.
            /// </summary>
            mxDouble = 0x06,

            /// <summary>
            /// Single precision real and complex array.
            /// </summary>
            mxSingle = 0x07,

            /// <summary>
            /// 8-bit signed integral real or complex array.
            /// </summary>
            mxInt8 = 0x08,

            /// <summary>
            /// 8-bit unsigned integral real or complex array.
            /// </summary>
            mxUInt8 = 0x09,

            /// <summary>
            /// 16-bit signed integral real or complex array.
            /// </summary>
            mxInt16 = 0x0A,

            /// <summary>
            /// 16-bit unsigned integral real or complex array.
            /// </summary>
            mxUInt16 = 0x0B,

            /// <summary>
            /// 32-bit signed integral real or complex array.
            /// </summary>
            mxInt32 = 0x0C,

            /// <summary>
            /// 32-bit unsigned integral real or complex array.
            /// </summary>
            mxUInt32 = 0x0D,

            /// <summary>
            /// 64-bit signed integral real or complex array.
            /// </summary>
            mxInt64 = 0x0E,

            /// <summary>
            /// 64-bit unsigned integral real or complex array.
            /// </summary>
            mxUInt64 = 0x0F
        }

        #endregion
        #region MatFileDataTypes

        /// <summary>
        /// Enumerates the valid data types supported by writing files in .mat format.
        /// </summary>
        private enum MatFileDataTypes : int
        {
            /// <summary>
            /// 8-bit signed integer.
            /// </summary>
            miInt8 = 0x00000001,

            /// <summary>
            /// 8-bit unsigned integer.
            /// </summary>
            miUInt8 = 0x00000002,

            /// <summary>
            /// 16-bit signed integer.
            /// </summary>
            miInt16 = 0x00000003,

            /// <summary>
            /// 16-bit unsigned integer.
            /// </summary>
            miUInt16 = 0x00000004,

            /// <summary>
            /// 32-bit signed integer.
            /// </summary>
            miInt32 = 0x00000005,

            /// <summary>
            /// 32-bit unsigned integer.
            /// </summary>
            miUInt32 = 0x00000006,

            /// <summary>
            /// IEEE 754 single format.
            /// </summary>
            miSingle = 0x00000007,

            /// <summary>
            /// IEEE 754 double format.
            /// </summary>
            miDouble = 0x00000009,

            /// <summary>
            /// 64-bit signed integer.
            /// </summary>
            miInt64 = 0x0000000c,

            /// <summary>
            /// 64-bit unsigned integer.
            /// </summary>
            miUInt64 = 0x0000000d,

            /// <summary>
            /// MATLAB array.
            /// </summary>
            miMatrix = 0x0000000e,

            /// <summary>
            /// Compressed data.
            /// </summary>
            miCompressed = 0x0000000f,

            /// <summary>
            /// Unicode UTF-8 encoded character data.
            /// </summary>
            miUTF8 = 0x00000010,

            /// <summary>
            /// Unicode UTF-16 encoded character data.
            /// </summary>
            miUTF16 = 0x00000011,

            /// <summary>
            /// Unicode UTF-32 encoded character data.
            /// </summary>
            miUTF32 = 0x00000012
        }

        #endregion

        private string mFileName;
        private FileStream mFileStream;

        #region Private Methods

        /// <summary>
        /// Given a <see cref="MatFileDataTypes"/>-value, this function returns a collection of bytes that represent the given value.
        /// </summary>
        /// <param name="datatype">The .mat data type to get an actual data array from.</param>
        /// <returns>A collection of bytes that represent the given value is returned.</returns>
        private byte[] GetMatFileDataTypeBytes(MatFileDataTypes datatype)
        {
            UInt32 value = (UInt32)datatype;
            return BitConverter.GetBytes(value);
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the MATFileWriter object and attempts to open or create
        /// the specified file in .mat format.
        /// </summary>
        public MatFileWriter(string fileName, string description = null)
        {
            mFileName = fileName;
            // FileMode.Create truncates an existing file of the same name, and FileShare.None
            // keeps others from opening it until Dispose.
            mFileStream = new FileStream(mFileName, FileMode.Create, FileAccess.Write, FileShare.None);

            // These four fields must be written in this order and before any matrix. The 116 bytes
            // of text, 8 bytes of subsystem offset, 2 bytes of version and 2 bytes of endian
            // indicator make up the fixed 128-byte header that the data elements follow.
            WriteHeader(description);
            WriteSubsystemDataOffsetField();
            WriteVersionField();
            WriteEndianIndicatorField();
        }

        /// <summary>
        /// Writes the descriptive header text of the .mat file.
        /// </summary>
        private void WriteHeader(string description)
        {
            // The text field is fixed at 116 bytes. Longer text is cut at byte 116, and shorter
            // text is followed by zero bytes.
            var data = new byte[116];
            byte[] characters;

            if (description == null)
            {
                // The date and time use the current culture's short formats, so the header text
                // differs between machines.
                characters = System.Text.Encoding.UTF8.GetBytes(string.Format("MATLAB 5.0 MAT-file, Exported By: ObdaFen, Created on: {0} - {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));
            }
            else
            {
                characters = System.Text.Encoding.UTF8.GetBytes(string.Format("MATLAB 5.0 MAT-file, Exported By: ObdaFen, Created on: {0} - {1}, {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), description));
            }

            Buffer.BlockCopy(characters, 0, data, 0, Math.Min(data.Length, characters.Length));
            mFileStream.Write(data, 0, data.Length);
        }

        private void WriteSubsystemDataOffsetField()
        {
            // All zero bytes, so the file carries no subsystem data offset.
            var data = new byte[8];
            mFileStream.Write(data, 0, data.Length);
        }

        private void WriteVersionField()
        {
            // Version 0x0100 is written in the machine's byte order, so readers interpret it
            // together with the endian indicator that follows.
            var data = BitConverter.GetBytes((Int16)0x0100);
            mFileStream.Write(data, 0, data.Length);
        }

        private void WriteEndianIndicatorField()
        {
            byte[] endianIndicator;

            // The indicator is the characters 'M','I' stored as a 16-bit value in native order,
            // which on a little-endian machine lands as 'I','M'. Readers use it to decide whether
            // to swap bytes in everything that follows, so it must match the order of all other
            // numbers written.
            if (BitConverter.IsLittleEndian)
            {
                endianIndicator = System.Text.Encoding.UTF8.GetBytes("IM");
            }
            else
            {
                endianIndicator = System.Text.Encoding.UTF8.GetBytes("MI");
            }

            mFileStream.Write(endianIndicator, 0, endianIndicator.Length);
        }

        /// <summary>
        /// Writes a new matrix to the .mat file.
        /// </summary>
        /// <param name="value">The matrix to write to the mat file.</param>
        public void Write(MatArray value)
        {
            // Each matrix writes itself at the current end of the stream. The writer adds no
            // framing, so matrices appear in the file in call order.
            value.Write(mFileStream);
        }

        /// <summary>
        /// Writes a collection of matrices to the .mat file.
        /// </summary>
        /// <param name="values">Collection of matrices to write to the mat file.</param>
        public void Write(IEnumerable<MatArray> values)
        {
            // Items are written one at a time; if one throws, the items before it are already in
            // the file.
            foreach (var item in values)
            {
                Write(item);
            }
        }

        /// <summary>
        /// Closes the .mat file for writing.
        /// </summary>
        public void Dispose()
        {
            // Nulling the stream makes further Dispose calls do nothing.
            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream.Dispose();
                mFileStream = null;
                mFileName = null;
            }
        }
    }
}
