/*
 * Reads one value of a DWARF base type from the object stream and returns it as text, choosing the
 * reader by encoding and byte size. A static table maps each supported encoding/size pair,
 * combined by DataTypeHash, to a reader. The constructor rejects pairs that have no entry, and
 * ReadValueFrom looks the pair up again on every read. Because the SizeInBytes and Encoding
 * setters skip that check, a pair changed after construction must still be in the table, or
 * ReadValueFrom's lookup throws KeyNotFoundException. CalculateArrayAddress turns
 * multi-dimensional element indices into a byte address using the element size.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf
{
    internal class DataType : IDataType
    {
        /// <summary>
        /// Each reader reads one element from the stream's current position, which advances it by
        /// the element's size, and formats the value with ToString.
        /// </summary>
        private delegate string ReadElementDelegate(ObjectFileStream inStream);

        /// <summary>
        /// Keyed by DataTypeHash(encoding, byteSize), so the same encoding at two sizes, or two
        /// encodings at one size, get separate entries.
        /// </summary>
        private static readonly IDictionary<Int32, ReadElementDelegate> ReadElementDelegates;

        // initialize the dictionary referenced above
        static DataType()
        {
            // Add throws on a duplicate key, so each pair may appear only once. Only 1-, 2- and
            // 4-byte integers and 4-byte floats are registered; any other size or encoding fails
            // in the constructor.
            ReadElementDelegates = new SortedList<Int32, ReadElementDelegate>();
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char, 1), ReadSignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char, 1), ReadUnsignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 1), ReadSignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 1), ReadUnsignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 2), ReadSignedInteger16);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 2), ReadUnsignedInteger16);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 4), ReadSignedInteger32);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 4), ReadUnsignedInteger32);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_float, 4), ReadSingle);
        }

        private String _typeName = String.Empty;

        private Int32 _byteSize;
        private AbbreviationAttribute.BaseTypeEncodings _encoding;

        public DataType(AbbreviationAttribute.BaseTypeEncodings encoding, Int32 byteSize, string name)
        {
            // Checks support up front, so an unreadable type fails when the type is described
            // rather than on its first value read.
            var dataTypeHash = DataTypeHash(encoding, byteSize);
            if (!ReadElementDelegates.ContainsKey(dataTypeHash))
                throw new NotImplementedException(encoding.ToString() + " " + byteSize + " not supported");

            _encoding = encoding;
            _byteSize = byteSize;
            _typeName = name;
        }

        /// <summary>
        /// Row-major layout: each index is multiplied by the product of all later dimension sizes.
        /// For example, dimensions [3,4], indices [2,1] and a 4-byte element: i=1 gives 1*1, i=0
        /// gives 2*4, so arrayIndex is 9 and the result is arrayAddress+36. dimensionSizes[0] never
        /// enters the product, and indices are not checked against the sizes.
        /// </summary>
        public UInt32 CalculateArrayAddress(Int64 arrayAddress, Int32[] arrayElementIndices, Int32[] dimensionSizes)
        {
            var arrayIndex = 0;
            for (var i = arrayElementIndices.Length - 1; i >= 0; --i)
            {
                var multiDimensionArrayIndex = 1;
                for (var j = i + 1; j < dimensionSizes.Length; ++j)
                    multiDimensionArrayIndex *= dimensionSizes[j];
                arrayIndex += arrayElementIndices[i] * multiDimensionArrayIndex;
            }

            // The sum is computed in 64 bits and then cut to its low 32 bits by the cast.
            return (UInt32) (arrayAddress + _byteSize * arrayIndex);
        }

        /// <summary>
        /// Folds the char encodings into the matching integer categories. Encodings not listed here
        /// map to Invalid.
        /// </summary>
        public DataTypeEncodings DataTypeEncoding
        {
            get
            {
                switch (_encoding)
                {
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_float:
                        return DataTypeEncodings.Float;

                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed:
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char:
                        return DataTypeEncodings.SignedInteger;

                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned:
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char:
                        return DataTypeEncodings.UnsignedInteger;
                }
                return DataTypeEncodings.Invalid;
            }
        }

        public Int32 BitCount
        {
            get { return _byteSize * 8; }
        }

        public string TypeName
        {
            set { _typeName = value; }
        }

        public Int32 SizeInBytes
        {
            get { return _byteSize; }
            set { _byteSize = value; }
        }

        public AbbreviationAttribute.BaseTypeEncodings Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        public string ReadValueFrom(ObjectFileStream inStream)
        {
            // Uses the current _encoding and _byteSize, not the values checked in the constructor.
            return ReadElementDelegates[DataTypeHash(_encoding, _byteSize)].Invoke(inStream);
        }

        /// <summary>
        /// Places the encoding above the low 8 bits and adds the size, so encoding e with size 4
        /// gives e*256+4. Keys stay distinct only while byteSize is below 256.
        /// </summary>
        private static Int32 DataTypeHash(AbbreviationAttribute.BaseTypeEncodings encoding, Int32 byteSize)
        {
            return ((Int32) encoding << 8) + byteSize;
        }

        private static string ReadSignedInteger8(ObjectFileStream inStream)
        {
            // The byte is reinterpreted as signed, so 0xFF is rendered as "-1".
            return inStream.ReadSignedByte().ToString();
        }

        private static string ReadUnsignedInteger8(ObjectFileStream inStream)
        {
            return inStream.ReadByte().ToString();
        }

        private static string ReadSignedInteger16(ObjectFileStream inStream)
        {
            return inStream.ReadInteger16().ToString();
        }

        private static string ReadUnsignedInteger16(ObjectFileStream inStream)
        {
            return inStream.ReadUnsignedInteger16().ToString();
        }

        private static string ReadSignedInteger32(ObjectFileStream inStream)
        {
            return inStream.ReadInteger32().ToString();
        }

        private static string ReadUnsignedInteger32(ObjectFileStream inStream)
        {
            return inStream.ReadUnsignedInteger32().ToString();
        }

        private static string ReadSingle(ObjectFileStream inStream)
        {
            // Single.ToString uses the current culture, so the decimal separator in the returned
            // text depends on the machine's settings.
            return inStream.ReadSingle().ToString();
        }
    }
}
