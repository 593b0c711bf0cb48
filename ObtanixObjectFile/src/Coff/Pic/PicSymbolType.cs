/*
 * Describes symbol types for the first PIC object format, the one SymbolType.Create picks for
 * version id 4660. The constructor splits a 16-bit raw type into a 4-bit basic type and six 2-bit
 * derived slots, and uses the base's default six-slot table. A 4-bit basic type can only be 0 to
 * 15, so T_LNGDBL, T_SLONG and T_USLONG never arise and no switch lists them. In the same way,
 * 2-bit slots reach at most 3, so DT_ROMPTR and DT_FARRROMPTR never appear.
 */
using System;

namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Summary description for PicSymbolType.
	/// </summary>
	internal class PicSymbolType : SymbolType
	{
		/// <summary>
		/// The low four bits give the basic type, and six 2-bit derived slots follow. Unlike the
		/// DSP types, a raw value of 0 stays T_NULL.
		/// </summary>
		public PicSymbolType(short rawValue) : base(rawValue, (short)((rawValue & 0xF)),
		    new[]
		    {
		        (char) ((rawValue >> 4) & 3),
		        (char) ((rawValue >> 6) & 3),
		        (char) ((rawValue >> 8) & 3),
		        (char) ((rawValue >> 10) & 3),
		        (char) ((rawValue >> 12) & 3),
		        (char) ((rawValue >> 14) & 3)
		    })
		{
		}

        public override string BasicTypeAsString {
            get {
                // Unlike the second PIC format, T_ENUM is named as a 16-bit signed integer here.
                // Types with no case give an empty string.
                switch (BasicType)
                {
                    case T_CHAR:
                        return "SignedInteger8";
                    case T_SHORT:
                    case T_INT:
                    case T_ENUM:
                        return "SignedInteger16";
                    case T_LONG:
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
                        return "UnsignedInteger32";
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// T_DOUBLE is supported and, like T_FLOAT, is 4 bytes wide.
        /// </summary>
        public override int WidthInBytes {
            get {
                // Types without a case, such as T_VOID or T_STRUCT, keep this default of 2 bytes.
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
                    case T_LONG:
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
                // T_ENUM has a width and a read case but is not listed here, so it reports false.
                switch (BasicType) {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_LONG:
                    case T_FLOAT:
                    case T_DOUBLE:
                    case T_UCHAR:
                    case T_USHORT:
                    case T_UINT:
                    case T_ULONG:
                        return true;
                }
                return false;
            }
        }


        public override int BitCount
        {
            get
            {
                // The base gives chars 16 bits, so they are narrowed to 8 here. Other types keep
                // the base widths.
                if (BasicType == T_UCHAR || BasicType == T_CHAR)
                    return 8;
                return base.BitCount;
            }
        }

        /// <summary>
        /// Byte-addressed. For example, dims {4}, index [2], 4-byte type gives address + 8.
        /// </summary>
        public override uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			var offset = 0;
		    // This works in row-major order, weighting each index by the product of the later
		    // dimension sizes. For dims {3,5} and indices [2,4], the steps add 4*1 and then 2*5,
		    // for an offset of 14, which a 2-byte type turns into 28 bytes.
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
        /// Floats come back as their raw 32-bit pattern.
        /// </summary>
        public override string ReadValue(CoffFileInputStream stream)
        {
            // Each case uses the reader sized to match WidthInBytes. Any other basic type falls
            // through to null without reading.
            switch (BasicType)
            {
                case T_CHAR:
                    // The unchecked cast turns the low eight bits into a signed value, so 0xFF
                    // prints as -1.
                    return Convert.ToString(unchecked((sbyte)stream.ReadInteger8()));
                case T_UCHAR:
                    return Convert.ToString((byte)stream.ReadInteger8());
                case T_SHORT:
                case T_INT:
                case T_ENUM:
                case T_USHORT:
                case T_UINT:
                    return Convert.ToString(stream.ReadInteger16());
                case T_LONG:
                case T_ULONG:
                    return Convert.ToString(stream.ReadInteger32());
                case T_FLOAT:
                case T_DOUBLE:
                    return stream.ReadInteger32().ToString();
            }
            return null;
        }
    }
}
