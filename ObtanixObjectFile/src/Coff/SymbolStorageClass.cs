/*
 * Base for a symbol's storage class. It keeps the raw byte from the symbol entry and a
 * version-neutral class code, which the boolean properties test against the C_ constants. Create
 * picks the subclass from the file's version id and returns null for an unknown id.
 */
using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;
using Obtanix.ObjectFile.Coff.Pic;

namespace Obtanix.ObjectFile.Coff
{
	public abstract class SymbolStorageClass
	{
		/// <summary>
		/// The version-neutral code that every boolean property and ToString read; the setter is
		/// how it gets assigned.
		/// </summary>
		public int StorageClass
		{
			get
			{
				return _storageClass;
			}
			set
			{
				_storageClass = value;
			}
			
		}
		public bool EndOfStruct
		{
			get
			{
				return (_storageClass == C_EOS);
			}
			
		}
		public bool EnumTag
		{
			get
			{
				return (_storageClass == C_ENTAG);
			}
			
		}
		public bool External
		{
			get
			{
				return (_storageClass == C_EXT);
			}
			
		}
		public bool File
		{
			get
			{
				return (_storageClass == C_FILE);
			}
			
		}
		public bool MemberOfEnum
		{
			get
			{
				return (_storageClass == C_MOE);
			}
			
		}
		public bool MemberOfStruct
		{
			get
			{
				return (_storageClass == C_MOS);
			}
			
		}
		public bool Field
		{
			get
			{
				return (_storageClass == C_FIELD);
			}
			
		}
		public bool Static
		{
			get
			{
				return (_storageClass == C_STAT);
			}
			
		}
		public bool StructTag
		{
			get
			{
				return (_storageClass == C_STRTAG);
			}
			
		}
		/// <summary>
		/// The codes are chars, so comparing them with the int field uses their numeric values 0 to
		/// 9 and 100.
		/// </summary>
		public const char C_NULL = (char) 0;
		public const char C_IGNORE = (char) 100;
		public const char C_ENTAG = (char) 1;
		public const char C_EOS = (char) 2;
		public const char C_EXT = (char) 3;
		public const char C_FILE = (char) 4;
		public const char C_MOE = (char) 5;
		public const char C_MOS = (char) 6;
		public const char C_STAT = (char) 7;
		public const char C_STRTAG = (char) 8;
		public const char C_FIELD = (char) 9;
		
		private byte _rawValue;
		private int _storageClass;
		
		protected internal SymbolStorageClass(byte rawValue)
		{
			this._rawValue = rawValue;
			// The code starts as 0, which is C_NULL, until set through StorageClass.
			_storageClass = 0;
		}
		
        public static SymbolStorageClass Create(CoffFileHeader header, byte rawValue)
		{
            switch (header.VersionId)
            {
                case CoffFileHeader.TI_COFF_1_TYPE:
                    return new TICoff1.TICoff1SymbolStorageClass(rawValue);
                case CoffFileHeader.TI_COFF_2_TYPE:
                    return new TICoff2.TICoff2SymbolStorageClass(rawValue);
                case CoffFileHeader.PIC_COFF_1_TYPE:
                    return new Pic.PicSymbolStorageClass(rawValue);
                case CoffFileHeader.PIC_COFF_2_TYPE:
                    return new Pic.Pic2SymbolStorageClass(rawValue);
				default: 
					return null;
            }
		}
		public override string ToString()
		{
			string[] CStringTable = new string[]{"null (C_NULL)", "enumreation tag (T_ENTAG)", "end of structure (T_EOS)", "external symbol (T_EXT)", "file name (T_FILE)", "member of enumeration (T_MOE)", "member of strucutre (T_MOS)", "static (T_STAT)", "stucture tag (T_STRTAG)"};
			
			string classString;
			// The table names codes 0 to 8; other codes below 100 give "?" and 100 or more give
			// "<ignored>"; e.g. C_FIELD, which is 9, prints "?".
			if (_storageClass < CStringTable.Length)
			{
				classString = CStringTable[_storageClass];
			}
			else if (_storageClass < 100)
			{
				classString = "?";
			}
			else
			{
				classString = "<ignored>";
			}
			return classString;
		}
	}
}
