using System;
using System.IO;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This public struct represents a structure field that can be written to a MAT file.
    /// </summary>
    public struct MatStructField
    {
        #region Attributes

        private string mFieldName;
        private MatArray mValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the field for this structure element.
        /// </summary>
        public string FieldName { get { return mFieldName; } }

        /// <summary>
        /// Gets the value of this structure field element.
        /// </summary>
        public MatArray Value { get { return mValue; } }

        /// <summary>
        /// Gets the total number of bytes required to write this structure field to a .mat file.
        /// </summary>
        public int NumberOfBytes { get { return 32 + (mValue != null ? mValue.NumberOfBytes : 0); } }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the MatStructField object with the specified name and value.
        /// </summary>
        /// <param name="fieldName">Name of the structure field.</param>
        /// <param name="value">Value of the structure field.</param>
        public MatStructField(string fieldName, MatArray value)
        {
            mFieldName = fieldName;
            mValue = value;
        }

        #endregion

        /// <summary>
        /// Writes the name of this field to a .mat format stream.
        /// </summary>
        /// <param name="stream">The .mat format stream to write this field name to.</param>
        public void WriteFieldName(Stream stream)
        {
            byte[] buffer = new byte[32];
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(mFieldName);

            System.Buffer.BlockCopy(nameBytes, 0, buffer, 0, Math.Min(nameBytes.Length, 31));
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the value of this structure field to the .mat format stream.
        /// </summary>
        /// <param name="stream">The .mat format stream to write this value to.</param>
        public void WriteValue(Stream stream)
        {
            if (mValue != null)
            {
                mValue.Write(stream);
            }
        }
    }
}
