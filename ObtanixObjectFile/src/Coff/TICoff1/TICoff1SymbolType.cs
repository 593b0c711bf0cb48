/*
 * Splits a TICoff1 raw symbol type into basic and derived parts and supplies the sizes, value
 * reading and array addressing for this format, where addresses count 16-bit words.
 */
using System;

namespace Obtanix.ObjectFile.Coff.TICoff1
{
    /// <summary>
	/// Summary description for TICoff1SymbolType.
	/// </summary>
	public class TICoff1SymbolType : SymbolType
	{
		/// <summary>
		/// The basic type is the low four bits, except that a raw value of 0 becomes T_VOID; three
		/// 2-bit derived codes come from bits 4-5, 6-7 and 8-9. For 0x34 the basic type is 4 (int)
		/// and slot 0 holds 3 (array), with the other slots 0.
		/// </summary>
		public TICoff1SymbolType(short rawValue) : base(rawValue,  (short) (( rawValue != 0 ) ? ( rawValue & 0xF ) : 1),
		    new[]
		    {
		        (char) ((rawValue >> 4) & 3),
		        (char) ((rawValue >> 6) & 3),
		        (char) ((rawValue >> 8) & 3)
		    })
		{
		}

        public override string BasicTypeAsString {
            get {
                switch (BasicType)
                {
                    case T_CHAR:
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
        /// Starts at 2 bytes and becomes 4 only for long, float and unsigned long; every other
        /// type, listed or not, reports 2.
        /// </summary>
        public override int WidthInBytes {
            get {
                var width = 2;
                switch (BasicType)
                {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_ENUM:
                    case T_USHORT:
                    case T_UINT:
                        width = 2;
                        break;
                    case T_LONG:
                    case T_FLOAT:
                    case T_ULONG:
                        width = 4;
                        break;
                }
                    return width;
            }
        }

        public override bool SupportedType {
            get {
                switch (BasicType) {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_LONG:
                    case T_FLOAT:
                    case T_USHORT:
                    case T_UINT:
                    case T_ULONG:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a row-major element offset, multiplying each index by the product of all later
        /// dimensions, then turns bytes into 16-bit words. Dimensions [3,4], indices [1,2] and
        /// 4-byte longs give 1*4 + 2 = 6 elements, 24 bytes, 12 words added to the address.
        /// </summary>
        public override uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			var offset = 0;
		    for (var idx = arrayElementIndices.Length - 1; idx >= 0; idx--)
			{
				var width = 1;
				for (var jdx = idx + 1; jdx < dimensionSizes.Length; jdx++)
				{
					width *= dimensionSizes[jdx];
				}
				offset += arrayElementIndices[idx]*width;
			}
			return (uint)(arrayAddress + (WidthInBytes*offset)/2);
		}

	    /// <summary>
	    /// 16-bit types are read as unsigned 16-bit values and 32-bit types, float included, as a
	    /// signed 32-bit integer, both printed in decimal; other types read nothing and return
	    /// null.
	    /// </summary>
	    public override string ReadValue(CoffFileInputStream stream)
	    {
	        switch (BasicType)
	        {
	            case T_CHAR:
	            case T_SHORT:
	            case T_INT:
	            case T_ENUM:
	            case T_UCHAR:
	            case T_USHORT:
	            case T_UINT:
	                return Convert.ToString(stream.ReadUnsignedInteger16());
	            case T_LONG:
	            case T_FLOAT:
	            case T_ULONG:
	                return Convert.ToString(stream.ReadInteger32());
	        }
	        return null;
	    }

	}
}
