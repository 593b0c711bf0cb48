using System.Collections.Generic;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This internal struct represents the array flags subelement of a .mat matrix.
    /// </summary>
    internal struct MatArraysFlag
    {
        private bool mIsComplex;
        private bool mIsGlobal;
        private bool mIsLogical;
        private MatFileArrayClasses mClass;

        /// <summary>
        /// Gets whether or not the corresponding array has complex data entries.
        /// </summary>
        public bool IsComplex { get { return mIsComplex; } }

        /// <summary>
        /// Gets whether or not the corresponding array has global data.
        /// </summary>
        public bool IsGlobal { get { return mIsGlobal; } }

        /// <summary>
        /// Gets whether or not the corresponding array has logical data.
        /// </summary>
        public bool IsLogical { get { return mIsLogical; } }

        /// <summary>
        /// Gets the associated array class read from the .mat file.
        /// </summary>
        public MatFileArrayClasses Class { get { return mClass; } }

        /// <summary>
        /// Creates a new instance of the MatArraysFlag object by decoding the array flags from the provided data.
        /// </summary>
        /// <param name="data">Raw array flags subelement data from raw bit buffer to decode.</param>
        /// <param name="bitConverter">The helper class used to transform raw byte collections into actual representative values, taking care of endianness.</param>
        public MatArraysFlag(byte[] data, BitConverterHelper bitConverter)
        {
            // The flags word is read at byte 8, after the 8-byte tag (data type and size) of the
            // array flags subelement, so data must hold at least 12 bytes.
            var classValue = bitConverter.ToUInt32(data, 8);

            // Bits 11, 10 and 9 of the flags word hold the complex, global and logical flags, and
            // the class sits in the low byte. Example: 0x00000806 gives IsComplex true and class
            // byte 0x06. The byte cast drops everything above the low byte.
            mIsComplex = (classValue & 0x0800) != 0;
            mIsGlobal = (classValue & 0x0400) != 0;
            mIsLogical = (classValue & 0x0200) != 0;
            mClass = (MatFileArrayClasses)(byte)(classValue & 0xFF);
        }
    }

    /// <summary>
    /// This internal class represents a collection of structure field names.
    /// </summary>
    internal class MatStructFieldNames
    {
        private List<string> mFieldNames;

        /// <summary>
        /// Gets the collection of struct field names.
        /// </summary>
        public IEnumerable<string> FieldNames { get { return mFieldNames; } }

        /// <summary>
        /// Creates a new instance of the MatStructFieldNames object with no field names.
        /// </summary>
        public MatStructFieldNames()
        {
            // Starts empty. FieldNames hands out this list itself, typed as IEnumerable, not a
            // copy.
            mFieldNames = new List<string>();
        }
    }
}
