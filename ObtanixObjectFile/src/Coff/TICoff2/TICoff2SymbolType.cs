/*
 * Splits a TICoff2 raw symbol type into basic and derived parts and supplies the widths, value
 * reading and array addressing for this format, where memory is addressed in 16-bit words.
 */
using System;

namespace Obtanix.ObjectFile.Coff.TICoff2
{
    /// <summary>
	/// Summary description for TICoff2SymbolType.
	/// </summary>
	public class TICoff2SymbolType : SymbolType
	{
		/// <summary>
		/// The low nibble is the basic type, except that a raw value of 0 is treated as T_VOID;
		/// bits 4-5, 6-7 and 8-9 give three derived codes. Raw 0x14 decodes to int with DT_PTR in
		/// slot 0, so ToString yields "int pointer".
		/// </summary>
		public TICoff2SymbolType(short rawValue) : base(rawValue, (short)((rawValue != 0) ? (rawValue & 0xF) : 1), new char[]
					        {
					            (char)((rawValue >> 4) & 3),
					            (char)((rawValue >> 6) & 3),
					            (char)((rawValue >> 8) & 3)
					        })
        {
		}

        public override string BasicTypeAsString {
            get {
                switch (BasicType) {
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
        /// Char, short, int, enum and the 16-bit unsigned types take 2 bytes, and long, float and
        /// unsigned long take 4; any other type keeps the starting value of 2.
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
                    case T_UCHAR:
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

        /// <summary>
        /// Supported types are the 16-bit and 32-bit integers and float, unsigned char included;
        /// double and all others report false.
        /// </summary>
        public override bool SupportedType {
            get {
                switch (BasicType) {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_LONG:
                    case T_FLOAT:
                    case T_UCHAR:
                    case T_USHORT:
                    case T_UINT:
                    case T_ULONG:
                        return true;
                }
                return false;
            }
        }

		/// <summary>
		/// Each index is weighted by the product of the dimensions after it (row-major), and the
		/// element count times the width is halved into 16-bit words. Dimensions [2,5], indices
		/// [1,3] and 2-byte ints give 1*5 + 3 = 8 elements, 16 bytes, 8 words past the address.
		/// </summary>
		public override uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			var offset = 0;
		    for (var idx = arrayElementIndices.Length - 1; idx >= 0; idx--)
			{
				var width = 1;
				for (var jdx = idx + 1; jdx < dimensionSizes.Length; jdx++)
				{
					width = width* dimensionSizes[jdx];
				}
				offset = offset + arrayElementIndices[idx] * width;
		    }
			return (uint)(arrayAddress + (WidthInBytes * offset) / 2);
		}

        /// <summary>
        /// The 16-bit types are read unsigned and the 32-bit types, float included, as signed
        /// 32-bit integers, then printed in decimal; other types return null without reading.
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
