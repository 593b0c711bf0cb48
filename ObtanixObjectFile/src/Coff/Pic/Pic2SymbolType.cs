/*
 * Describes symbol types for the second PIC object format, the one SymbolType.Create picks for
 * version id 4672. The constructor splits a 32-bit raw type into a 5-bit basic type and nine 3-bit
 * derived slots, and passes them to the SymbolType base. Every other member switches on BasicType
 * alone, so the derived slots never change a width or a read. The name, width, bit count and
 * reader chosen for each basic type agree with one another, so CalculateArrayAddress steps through
 * memory by the same size that ReadValue reads per element.
 */
using System;

namespace Obtanix.ObjectFile.Coff.Pic
{
    /// <summary>
	/// Summary description for Pic2SymbolType.
	/// </summary>
	internal class Pic2SymbolType : SymbolType
	{
		/// <summary>
		/// There are nine 3-bit derived slots, so ToString shows only the first six.
		/// </summary>
		private const int SymbolTableSize = 9;

		/// <summary>
		/// The low five bits give the basic type, which allows T_SLONG and T_USLONG (17 and 18).
		/// Nine 3-bit slots follow. For example, 0x71 gives basic 17 with slot 0 = 3 (array).
		/// </summary>
		public Pic2SymbolType(int rawValue) : base(SymbolTableSize, rawValue, (short)((rawValue & 0x1F)), new[]
                                                                     {
                                                                         (char)((rawValue >> 5) & 7),
                                                                         (char)((rawValue >> 8) & 7), 
                                                                         (char)((rawValue >> 11) & 7),
                                                                         (char)((rawValue >> 14) & 7),
                                                                         (char)((rawValue >> 17) & 7),
                                                                         (char)((rawValue >> 20) & 7),
                                                                         (char)((rawValue >> 23) & 7),
                                                                         (char)((rawValue >> 26) & 7),
                                                                         (char)((rawValue >> 29) & 7)
                                                                     })
        {
		}

        /// <summary>
        /// Types with no case, such as T_ENUM, T_VOID and T_STRUCT, give an empty string. T_LNGDBL
        /// is named with the 32-bit signed integers, which matches its 4-byte width and 32-bit
        /// read.
        /// </summary>
        public override string BasicTypeAsString {
            get {
                switch (BasicType) {
                    case T_CHAR:
                        return "SignedInteger8";
                    case T_SHORT:
                    case T_INT:
                        return "SignedInteger16";
                    case T_LONG:
                    case T_LNGDBL:
                    case T_SLONG:
                        return "SignedInteger32";
                    case T_FLOAT:
                    case T_DOUBLE:
                        return "Float";
                    case T_UCHAR:
                        return "UnsignedInteger8";
                    case T_USHORT:
                    case T_UINT:
                        return "UnsignedInteger16";
                    case T_ULONG:
                    case T_USLONG:
                        return "UnsignedInteger32";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// T_SLONG and T_USLONG are 24-bit, so they take 3 bytes. T_DOUBLE takes 4 bytes, as it is
        /// read.
        /// </summary>
        public override int WidthInBytes {
            get {
                // Starting at 2 means that any basic type without a case below, such as T_VOID,
                // T_STRUCT or T_MOE, still reports 2 bytes, though ReadValue reads nothing for it.
                var width = 2;
                switch (BasicType)
                {
                    case T_CHAR:
                    case T_UCHAR:
                        width = 1;
                        break;
                    case T_SHORT:
                    case T_INT:
                    case T_ENUM:
                    case T_USHORT:
                    case T_UINT:
                        width = 2;
                        break;
                    case T_SLONG:
                    case T_USLONG:
                        width = 3;
                        break;
                    case T_LONG:
                    case T_LNGDBL:
                    case T_FLOAT:
                    case T_DOUBLE:
                    case T_ULONG:
                        width = 4;
                        break;
                }
                    return width;
            }
        }

        public override bool SupportedType {
            get {
                // T_ENUM is left out here, so it reports false, even though WidthInBytes and
                // ReadValue both handle it as a 2-byte value.
                switch (BasicType)
                {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_LONG:
                    case T_FLOAT:
                    case T_LNGDBL:
                    case T_DOUBLE:
                    case T_UCHAR:
                    case T_USHORT:
                    case T_UINT:
                    case T_ULONG:
                    case T_SLONG:
                    case T_USLONG:
                        return true;
                }
                    return false;
            }
        }

        public override int BitCount
        {
            get
            {
                // The base gives chars 16 bits, so both char types are narrowed to 8 here. All
                // other types keep the base widths, such as 24 for the short long types.
                if (BasicType == T_UCHAR || BasicType == T_CHAR)
                    return 8;
                return base.BitCount;
            }
        }

        /// <summary>
        /// Byte-addressed, so there is no halving. For example, dims {2,3}, element [1,1], 3-byte
        /// type: offset 4, and 4*3 = 12 bytes.
        /// </summary>
        public override uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			var offset = 0;
		    // This walks the indices in row-major order from last to first, and weights each index
		    // by the product of all later dimension sizes. For dims {2,3,4} and indices [1,2,3],
		    // the steps add 3*1, 2*4 and 1*12, for an element offset of 23, or 46 bytes for a
		    // 2-byte type. With fewer indices than dimensions the trailing sizes still multiply
		    // in, so dims {2,3} with index [1] gives offset 3, the start of row 1.
		    for (var idx = arrayElementIndices.Length - 1; idx >= 0; idx--)
			{
				var width = 1;
				for (var jdx = idx + 1; jdx < dimensionSizes.Length; jdx++)
				{
					width = width* dimensionSizes[jdx];
				}
				offset = offset + arrayElementIndices[idx] * width;
		    }
			return (uint)(arrayAddress + (WidthInBytes * offset));
		}

        /// <summary>
        /// Floating types come back as their raw 32-bit integer pattern, not as a decoded number.
        /// </summary>
        public override string ReadValue(CoffFileInputStream stream)
        {
            // Each case uses the reader whose size in its name matches WidthInBytes for that type.
            switch (BasicType)
            {
                case T_CHAR:
                    // The unchecked cast turns the low eight bits into a signed value, so 0xFF
                    // prints as -1.
                    return Convert.ToString(unchecked((sbyte)stream.ReadInteger8()));
                case T_UCHAR:
                    // Casting to byte gives 0 to 255.
                    return Convert.ToString((byte)stream.ReadInteger8());
                case T_SHORT:
                case T_INT:
                case T_ENUM:
                case T_USHORT:
                case T_UINT:
                    // The unsigned 2-byte types share this reader with the signed ones. Unlike
                    // T_UCHAR, no unsigned cast is applied.
                    return Convert.ToString(stream.ReadInteger16());
                case T_SLONG:
                    // The short long types are the only 3-byte types. They are read as signed or
                    // unsigned 24-bit values to match their width of 3.
                    return Convert.ToString(stream.ReadInteger24());
                case T_USLONG:
                    return Convert.ToString(stream.ReadUnsignedInteger24());
                case T_LONG:
                case T_ULONG:
                    return Convert.ToString(stream.ReadInteger32());
                case T_FLOAT:
                case T_DOUBLE:
                case T_LNGDBL:
                    return stream.ReadInteger32().ToString();
            }
            // Null comes back, with nothing read, for the null, void, struct, union and enum
            // member types, so a caller must check for it.
            return null;
        }
    }
}
