/*
 * Holds one decoded symbol with its auxiliary entries. ParentName and Value are settable so
 * StructureDefinition can turn a copied member into a named, addressed instance member, while
 * everything else stays as decoded.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
	
	public class SymbolTableEntry
	{
        /// <summary>Returns name with the parent name prepended.</summary>
        /// <returns>
        /// The concatenated values of parent name and name.
        /// </returns>
        public string Name
        {
            get
            {
                return _parentName + _name;
            }

        }

        public string ParentName
        {
            set
            {
                _parentName = value;
            }
            get
            {
                return _parentName;
            }
        }

        public uint Value
        {
            set
            {
                _value = value;
            }
            get
            {
                return _value;
            }
        }

        public int SectionNumber
		{
			get
			{
				return _sectionNumber;
			}
			
		}
		public SymbolType Type
		{
			get
			{
				return _type;
			}
			
		}

        /// <summary>Returns the InitialValues.</summary>
        public string[] InitialValues
        {
            get
            {
                return _initialValues;
            }
        }

		public SymbolStorageClass StorageClass
		{
			get
			{
				return _storageClass;
			}
			
		}
		public byte AuxillaryEntryCount
		{
			get
			{
				return _auxEntryCount;
			}
			
		}
        
		/// <summary>
		/// Returns the first auxiliary entry, or null when the count is zero; the tag and array
		/// handling reads its data from it.
		/// </summary>
		public SymbolAuxEntry AuxillaryEntry
		{
			get
			{
                if (_auxEntryCount == 0)
                {
                    return null;
                }
				return _auxEntries[0];
			}
			
		}
		/// <summary>
		/// The copy shares the type, storage class, initial values and auxiliary entries with the
		/// original; only the parent name starts empty again.
		/// </summary>
		public SymbolTableEntry Copy
		{
			get
			{
                return new SymbolTableEntry(_name, _value, _sectionNumber, _type, _initialValues, _storageClass, _auxEntryCount, _auxEntries);
			}
		}
		/// <summary>Symbol name</summary>
		private string _name;
		
		/// <summary>Section dependent storage for symbol</summary>
		private uint _value;
		
		private int _sectionNumber;
		private SymbolType _type;
		/// <summary>
		/// The constructor overwrites this default, and the parser passes null when there are no
		/// initial values, so readers check for both null and empty.
		/// </summary>
		private string[] _initialValues = new string[0];
		private SymbolStorageClass _storageClass;
		private byte _auxEntryCount;

        private SymbolAuxEntry[] _auxEntries;
		
		private string _parentName = string.Empty;
		
		/// <summary>
		/// Constructor with parameters.  
		/// </summary>
		public SymbolTableEntry(string name, uint value, int sectionNumber, SymbolType type, string[] initialValues, SymbolStorageClass storageClass, byte auxEntryCount, SymbolAuxEntry[] auxEntries)
		{
			_name = name;
			_value = value;
			_sectionNumber = sectionNumber;
			_type = type;
			_initialValues = initialValues;
			_storageClass = storageClass;
			_auxEntryCount = auxEntryCount;
			_auxEntries = auxEntries;
		}
		
        /// <summary>
        /// Has no bounds check of its own; an index past the array throws IndexOutOfRangeException.
        /// </summary>
        public SymbolAuxEntry GetAuxillaryEntry(int idx)
        {
            return _auxEntries[idx];
        }
	}
}
