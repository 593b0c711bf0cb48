/*
 * Decodes a COFF symbol type into a basic type code and a fixed set of derived-type slots, and
 * answers questions about it: value encoding, size in bits, whether it is an array, pointer,
 * function, struct or enum, and a readable name. Format-specific subclasses split the raw value
 * and supply the width, value reading and array addressing. Create chooses the subclass from the
 * file header's version id.
 */
using System;
using Obtanix.ObjectFile.Coff.Pic;
using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;

namespace Obtanix.ObjectFile.Coff
{
    /// <summary>
	/// Summary description for SymbolType.
	/// </summary>
	public abstract class SymbolType : IDataType
	{
		/// <summary>
		/// Slot count used by the shorter constructor; ToString reads exactly six slots, so it
		/// relies on this size.
		/// </summary>
		const int DefaultSymbolTableSize = 6;
		/// <summary>
		/// Basic type codes; each value is also the index of its name in the table in ToString.
		/// </summary>
		public const short T_NULL = 0;
		public const short T_VOID = 1;
		public const short T_CHAR = 2;
		public const short T_SHORT = 3;
		public const short T_INT = 4;
		public const short T_LONG = 5;
		public const short T_FLOAT = 6;
		public const short T_DOUBLE = 7;
		public const short T_STRUCT = 8;
		public const short T_UNION = 9;
		public const short T_ENUM = 10;
		public const short T_MOE = 11;
		public const short T_UCHAR = 12;
		public const short T_USHORT = 13;
		public const short T_UINT = 14;
		public const short T_ULONG = 15;
		public const short T_LNGDBL = 16;
		public const short T_SLONG = 17;
		public const short T_USLONG = 18;
		/// <summary>
		/// Derived type codes stored per slot; 0 marks an empty slot, and each value indexes the
		/// suffix table in ToString.
		/// </summary>
		public const short DT_NON = 0;
		public const short DT_PTR = 1;
		public const short DT_FCN = 2;
		public const short DT_ARY = 3;
		public const short DT_ROMPTR = 4;
		public const short DT_FARRROMPTR = 5;
        private int _rawValue;
        private short _basicType = 0;
		/// <summary>
		/// One derived-type code per slot, held as char; slots not filled by the constructor stay
		/// 0, which reads as DT_NON.
		/// </summary>
		private char[] _derivedType;
       
        public abstract bool SupportedType { get; }

        public abstract uint CalculateArrayAddress(long arrayOffset, int[] arrayElement, int[] dimensions);

        public abstract string BasicTypeAsString { get; }
        public abstract int WidthInBytes { get; }

        public abstract string ReadValue(CoffFileInputStream stream);

	    /// <summary>
	    /// Allocates the slots, so it has to run before the constructor copies codes into them.
	    /// </summary>
	    private void InitBlock(int size)
		{
			_derivedType = new char[size];
		}

		/// <summary>
		/// Copies only as many codes as fit in both arrays: three decoded codes in six slots leave
		/// slots 3 to 5 at DT_NON, and codes beyond the slot count are dropped.
		/// </summary>
		protected internal SymbolType(int symbolTableSize, int rawValue, short basicType, char[] derivedType)
		{
			InitBlock(symbolTableSize);
			_basicType = basicType;
			for (var idx = 0; idx < _derivedType.Length && idx < derivedType.Length; idx++)
			{
				_derivedType[idx] = derivedType[idx];
			}
			_rawValue = rawValue;
		}

		protected internal SymbolType(int rawValue, short basicType, char[] derivedType) : this(DefaultSymbolTableSize, rawValue, basicType, derivedType)
		{
		}

        /// <summary>
        /// Maps the signed, unsigned and floating basic types to an encoding; null, void, struct,
        /// union, enum member and long double give Invalid.
        /// </summary>
        public DataTypeEncodings DataTypeEncoding
        {
            get
            {
                switch (_basicType)
                {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_LONG:
                    case T_ENUM:
                    case T_SLONG:
                        return DataTypeEncodings.SignedInteger;
                    case T_FLOAT:
                    case T_DOUBLE:
                        return DataTypeEncodings.Float;
                    case T_UCHAR:
                    case T_USHORT:
                    case T_UINT:
                    case T_ULONG:
                    case T_USLONG:
                        return DataTypeEncodings.UnsignedInteger;
                    default:
                        return DataTypeEncodings.Invalid;
                }
            }
        }

        /// <summary>
        /// Sizes for this type family: 16 bits for the char, short, int and enum group, 24 for the
        /// short long types, and 32 for long, float, double and unsigned long; any other type gives
        /// 0.
        /// </summary>
        public virtual int BitCount
        {
            get
            {
                switch (_basicType)
                {
                    case T_CHAR:
                    case T_SHORT:
                    case T_INT:
                    case T_ENUM:
                    case T_UCHAR:
                    case T_USHORT:
                    case T_UINT:
                        return 16;
                    case T_SLONG:
                    case T_USLONG:
                        return 24;
                    case T_LONG:
                    case T_FLOAT:
                    case T_DOUBLE:
                    case T_ULONG:
                        return 32;
                    default:
                        return 0; 
                }
            }
        }

        // Call this to create the appropriate SymbolType instance
        // based on the object file type (type is an unsigned short in the coff
        // symbol table record).
		public static SymbolType Create(CoffFileHeader header, int type)
		{
			// Versions 193 and 194 select the TICoff1 and TICoff2 types, and 4660 and 4672 the two
			// PIC types; any other version returns null, so the caller must check the result.
			switch(header.VersionId)
			{
				case 193:
					return (new TICoff1SymbolType((short)type));
				case 194:
					return (new TICoff2SymbolType((short)type));
				case 4660:
					return (new PicSymbolType((short)type));
                case 4672:
                    return new Pic2SymbolType(type);
			}
            return null;
		}

        public short BasicType
        {
            get
            {
                return _basicType;
            }
        }

        public int RawValue => _rawValue;

        /// <summary>
        /// True when any slot holds DT_ARY, whatever its position; the pointer, function and memory
        /// pointer checks below scan the slots the same way.
        /// </summary>
        public bool Array
        {
            get
            {
                var isArray = false;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    isArray |= (_derivedType[idx] == DT_ARY);
                }
                return (isArray);
            }
        }

        public bool Enum => (_basicType == T_ENUM);

        public bool Function
        {
            get
            {
                var isFunction = false;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    isFunction = isFunction | (_derivedType[idx] == DT_FCN);
                }
                return (isFunction);
            }
        }

        /// <summary>
        /// True only when every slot is DT_NON, so a single pointer, function or array code
        /// anywhere makes it false.
        /// </summary>
        public bool NoDerivedType
        {
            get
            {
                var noDerived = true;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    noDerived = noDerived & (_derivedType[idx] == DT_NON);
                }
                return (noDerived);
            }
        }

        public bool Pointer
        {
            get
            {
                var isPointer = false;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    isPointer |= (_derivedType[idx] == DT_PTR);
                }
                return (isPointer);
            }
        }

        public bool PointerToMem
        {
            get
            {
                var isPointerToMem = false;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    isPointerToMem |= (_derivedType[idx] == DT_ROMPTR);
                }
                return (isPointerToMem);
            }
        }

        public bool FarPointerToMem
        {
            get
            {
                var isFarPtrToMem = false;
                for (var idx = 0; idx < _derivedType.Length; idx++)
                {
                    isFarPtrToMem |= (_derivedType[idx] == DT_FARRROMPTR);
                }
                return (isFarPtrToMem);
            }
        }

        public bool Struct => (_basicType == T_STRUCT);

        /// <summary>
        /// Returns one slot's raw code; idx must be below the slot count or the array access
        /// throws.
        /// </summary>
        public int GetDerivedType(int idx)
		{
			return (_derivedType[idx]);
		}

		/// <summary> This function returns a string representing the type.
		/// This goes through the derived types and converts them to strings
		/// and then through the basic type.  Please note that this depends
		/// on the constants here being less than two bytes in value.
		/// </summary>
		/// <returns> A description of the type
		/// </returns>
		public override string ToString()
		{
			// The position in this table equals the basic type code, so it covers codes 0 to 18.
			string[] formatted =
				new[] {
					"null", "void", "char", "short", "int",
					"long", "float", "double", "struct",
					"union", "enum", "enum member", "unsigned char",
					"unsigned short", "unsigned int", "unsigned long", "long double", "short long", "unsigned short long"
				};
			// Suffixes indexed by derived codes 0 to 5; an empty slot adds nothing.
			string[] derivedTypeFormats  = new[] { string.Empty, " pointer", " function", " array", "ptr to prog mem", "far ptr to prog mem" };
			// Appends suffixes for slots 0 to 5 in order, so int with DT_PTR in slot 0 prints as
			// "int pointer".
			return (formatted[_basicType] + derivedTypeFormats[_derivedType[0]] + derivedTypeFormats[_derivedType[1]] + derivedTypeFormats[_derivedType[2]] + derivedTypeFormats[_derivedType[3]] + derivedTypeFormats[_derivedType[4]] + derivedTypeFormats[_derivedType[5]]);
		}
	}
}
