/*
 * Holds the raw bytes of one auxiliary symbol entry and chooses the class used to interpret them.
 * Create allocates one object per auxiliary entry, with the kind decided by the owning symbol.
 * File symbols get a version-specific file entry; tag-related classes and struct or enum types get
 * AuxTagEntry; arrays get AuxArrayEntry; anything else gets the plain class. The parser fills
 * Stream afterwards.
 */
using System;
using System.IO;
using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;
using Obtanix.ObjectFile.Coff.Pic;

namespace Obtanix.ObjectFile.Coff
{
	
	public class SymbolAuxEntry
	{
		public byte[] Stream
		{
			get
			{
				return _auxEntryStream;
			}
			set
			{
				_auxEntryStream = value;
			}
			
		}
		protected internal byte[] _auxEntryStream;
		

        public SymbolAuxEntry()
		{
            _auxEntryStream = null;
		}

        public SymbolAuxEntry(byte[] auxEntryStream)
        {
            _auxEntryStream = auxEntryStream;
        }
		
        public static SymbolAuxEntry[] Create(CoffFileHeader header, SymbolStorageClass symClass, SymbolType symType, int count)
		{
			SymbolAuxEntry[] auxEntries = new SymbolAuxEntry[count];
            // A count of zero gives an empty array, so callers can loop over it without a check.
            if (count == 0)
            {
                return auxEntries;
            }
			// The checks run in order, so a struct-typed array gets AuxTagEntry, which carries the
			// tag index the struct builders read, rather than AuxArrayEntry.
			if (symClass.File)
			{
                switch (header.VersionId)
                {
                    case CoffFileHeader.TI_COFF_1_TYPE:
                        for (int i = 0; i < count; i++)
                        {
                            auxEntries[i] = new TICoff1AuxFileEntry();
                        }
                        return auxEntries;
                    case CoffFileHeader.PIC_COFF_1_TYPE:
                        for (int i = 0; i < count; i++)
                        {
                            auxEntries[i] = new PicAuxFileEntry();
                        }
                        return auxEntries;
                    case CoffFileHeader.PIC_COFF_2_TYPE:
                        for (int i = 0; i < count; i++)
                        {
                            auxEntries[i] = new Pic2AuxFileEntry();
                        }
                        return auxEntries;
                    default:
                        return auxEntries;
                }
			}
            else if (symClass.StructTag || symClass.EnumTag || symClass.EndOfStruct || symType.Struct || symType.Enum)
			{
				for(int i = 0; i < count; i++)
				{
					auxEntries[i] = new AuxTagEntry();
				}
                return auxEntries;
			}
            else if (symType.Array)
            {
                for(int i = 0; i < count; i++)
                {
                    auxEntries[i] = new AuxArrayEntry();
                }
                return auxEntries;
            }
            for (int i = 0; i < count; i++)
            {
                auxEntries[i] = new SymbolAuxEntry();
            }
			return auxEntries;
		}
		
	}
}
