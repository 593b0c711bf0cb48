/*
 * Parses a COFF object file and passes its symbols to an IObjectFileParserListener. Parse reads
 * the file header, the string table and every section header in sequence from one FileStream, and
 * keeps the headers of sections with initialized data by section number. It then seeks to the
 * symbol table and decodes each entry together with its auxiliary entries. Every decoded entry
 * goes to all seven builders in a fixed order; the struct and enum builders keep state across
 * entries, and _currentFileName carries the latest file symbol so later static names can be
 * prefixed with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.ObjectFile.Coff
{
	
	public class CoffFileParser
	{
		private CoffFileHeader _header;
		private IObjectFileParserListener _coffFileParserListener;
		private SymbolTableEntryInputStream _in;
		/// <summary>
		/// Separate stream on the same file, so seeking to initialized data does not move _file
		/// away from the symbol table.
		/// </summary>
		private CoffFileInputStream _initializationDataInputStream;
		private StringTable _stringTable;
		private Builder[] _builders;
		private FileStream _file;
        private string _fileName;
        /// <summary>
        /// Set by each file symbol and prefixed to the static symbols that follow it.
        /// </summary>
        string _currentFileName = string.Empty;
        /// <summary>
        /// Section headers with initialized data, keyed by the same section number a symbol entry
        /// carries.
        /// </summary>
        Hashtable _sectionHeaders;

        public CoffFileParser(string coffFileName, IObjectFileParserListener coffFileParserListener)
		{
			InitBlock();
            _fileName = coffFileName;
			_coffFileParserListener = coffFileParserListener;
		}
		
		public void Parse()
		{
            _file = File.OpenRead(_fileName);
			try
			{
				// Order matters: the header is read from offset 0, and the string table
				// constructor puts the file position back, so the section headers are read right
				// after the header.
				_header = new CoffFileHeader(new CoffFileInputStream(_file));
				_stringTable = new StringTable(_file, _header.StringTableOffset());
				
				// The first section header is read but not stored; the loop numbers the remaining
				// headers from 2 up to the section count.
				SectionHeader sectionHeader = ExtractSection(_header, new CoffFileInputStream(_file));
				
				for(int i = 2; i <= _header.SectionHeaderCount(); i++)
				{
					sectionHeader = ExtractSection(_header, new CoffFileInputStream(_file));
					if (sectionHeader.HasInitializedData())
					{
                        _sectionHeaders.Add(i, sectionHeader);
					}
				}
				
                _initializationDataInputStream = new CoffFileInputStream(File.OpenRead(_fileName));
			}
			catch (System.IO.IOException e)
			{
				_file.Close();
				throw e;
			}
			
			InitializeBuilders();
			
			// An explicit seek is needed, since reading the section headers left the position
			// after the last one.
			_file.Seek(_header.SymbolTableOffset(), System.IO.SeekOrigin.Begin);
			_in = new SymbolTableEntryInputStream(_header.SymbolTableSize, new CoffFileInputStream(_file), _header.SymbolTableEntryCount());
			
			while (!_in.EndOfSymbolTable())
			{
				SymbolTableEntry entry = ExtractEntry();
				for(int i = 0; i < _builders.Length; i++)
				{
					_builders[i].Build(entry, _coffFileParserListener);
				}
			}
		}

        public void Close()
        {
            _file.Close();
            _file = null;
        }
		
		private void  InitBlock()
		{
            // Seven slots, filled by InitializeBuilders once the header is known.
            _builders = new Builder[7];
            _sectionHeaders = new Hashtable();
		}
		
		private SymbolTableEntry ExtractEntry()
		{
			byte[] rawEntry = _in.GetNextEntry();
			
			string name = ExtractName(rawEntry);
			
			// Primary entry layout: name in bytes 0-7, value at 8, section number at 12, type at
			// 14 (two bytes, or four in 20-byte entries), storage class in the second-to-last byte
			// and auxiliary count in the last; e.g. an 18-byte entry has the class at 16 and the
			// count at 17.
			int value = SymbolTableEntryInputStream.ExtractInt32(rawEntry, 8);
			
			int sectionNumber = SymbolTableEntryInputStream.ExtractInt16(rawEntry, 12);
			
			int entryStorageSize = _header.SymbolTableSize;
			SymbolType symbolType = null;
			if (entryStorageSize == 20)
			{
                symbolType = SymbolType.Create(_header, SymbolTableEntryInputStream.ExtractInt32(rawEntry, 14));
			}
			else
			{
                symbolType = SymbolType.Create(_header, SymbolTableEntryInputStream.ExtractInt16(rawEntry, 14));
			}
            SymbolStorageClass storageClass = SymbolStorageClass.Create(_header, rawEntry[entryStorageSize - 2]);
			
			byte auxillaryEntryCount = rawEntry[entryStorageSize - 1];
            SymbolAuxEntry[] auxEntries = new SymbolAuxEntry[auxillaryEntryCount];
            auxEntries = SymbolAuxEntry.Create(_header, storageClass, symbolType, auxillaryEntryCount);
            // Auxiliary entries directly follow their symbol and have the same size, so they are
            // consumed here and the next GetNextEntry call returns a primary entry again.
            for (int i = 0; i < auxEntries.Length; i++)
            {
                auxEntries[i].Stream = _in.GetNextEntry();
            }

            string[] initializationValue = null;
            SectionHeader section = (SectionHeader)_sectionHeaders[sectionNumber];
			// Initial values are read only when the symbol's section holds initialized data and an
			// auxiliary entry exists, since an array takes its length from that entry.
			if (section != null && auxillaryEntryCount > 0)
			{
                initializationValue = ExtractInitialValues(value, symbolType, section, auxEntries[0].Stream);
			}

            // Static names get the current file name as prefix; e.g. a file symbol naming "Main.c"
            // followed by static "count" gives "main..c.count".
            if (storageClass.Static)
            {
                name = _currentFileName + "." + name;
            }
            else if (storageClass.File)
            {
                if (auxillaryEntryCount > 0)
                {
                    _currentFileName = ((IAuxFileEntry)auxEntries[0]).GetFileName(_stringTable).ToLower().Replace(".", "..");
                }
                else
                {
                    _currentFileName = name.ToLower();
                }
            }
			return new SymbolTableEntry(name, (uint)value, sectionNumber, symbolType, initializationValue, storageClass, auxillaryEntryCount, auxEntries);
		}

        private string[] ExtractInitialValues(int value, SymbolType type, SectionHeader sectionHeader, byte[] auxillaryEntry)
        {
            // The section header turns the symbol's value into a file position, and values are
            // then read one after another from there.
            _initializationDataInputStream.Seek(sectionHeader.GetDataOffset(value));

            List<string> initVals = new List<string>();

            if (type.Array)
            {
                // The element count comes from bytes 8-9 of the first auxiliary entry; e.g. a
                // count of 4 gives four ReadValue calls, each continuing where the last stopped.
                int len = SymbolTableEntryInputStream.ExtractInt16(auxillaryEntry, 8);
                for (int i = 0; i < len; i++)
                {
                    initVals.Add(type.ReadValue(_initializationDataInputStream));
                }
            }
            else
            {
                initVals.Add(type.ReadValue(_initializationDataInputStream));
            }
            
            return initVals.ToArray();
        }
		
		private string ExtractName(byte[] symbolTableEntry)
		{
			string name;
			// A zero first word means the name lives in the string table and bytes 4-7 hold its
			// offset; otherwise up to eight inline characters are used, with zero bytes skipped.
			if (SymbolTableEntryInputStream.ExtractInt32(symbolTableEntry, 0) == 0)
			{
				int nameOrOffset = SymbolTableEntryInputStream.ExtractInt32(symbolTableEntry, 4);
				name = _stringTable.StringAt(nameOrOffset);
			}
			else
			{
				name = new System.String(string.Empty.ToCharArray());
				for(int i = 0; i < 8; i++)
				{
					if (symbolTableEntry[i] != 0)
                        name += ((char)symbolTableEntry[i]).ToString();
				}
			}
            // Literal dots are doubled, so the single dots added for static prefixes and struct
            // members stay apart from dots inside names.
            name = name.Replace(".", "..");
			return name;
		}
		
		private SectionHeader ExtractSection(CoffFileHeader header, CoffFileInputStream inStream)
		{
			byte[] rawName = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				// Section names use the same 8-byte name layout as symbol names.
				rawName[i] = (byte) inStream.ReadInteger8();
			}
			string name = ExtractName(rawName);
			return SectionHeader.Create(header, name, inStream);
		}
		
		private void  InitializeBuilders()
		{
            // Slots 3 and 4 share one StructureInstanceBuilder and slots 5 and 6 one
            // EnumInstanceBuilder, so definitions found by the state machines reach the instances.
            // The array itself is passed, so slots filled after a constructor call are still seen
            // later. Inside this namespace StringBuilder resolves to the Coff builder, not
            // System.Text.StringBuilder.
            _builders[0] = new ArrayBuilder();
            _builders[1] = new SimpleBuilder();
            _builders[2] = new StringBuilder();
            _builders[3] = new StructureInstanceBuilder(_builders);
            _builders[4] = new StructureDefinitionBuilder(_header, (StructureInstanceBuilder)_builders[3], _builders);
            _builders[5] = new EnumInstanceBuilder(_builders);
            _builders[6] = new EnumDefinitionBuilder((EnumInstanceBuilder)_builders[5]);
		}
	}
}
