/*
 * Loads the .debug_str section into a map from offset within the section to the NUL-terminated
 * string there, reading through a CompilationStream over the shared object stream.
 * GetStringFromPointer resolves a 32-bit offset to its string or to the tail of a longer one. With
 * no section header the map stays empty and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF
{
    internal class StringSectionHeader
    {
        private readonly IDictionary<Int64, String> _stringTable = new Dictionary<Int64, String>();


        public StringSectionHeader(ObjectFileStream inStream, ElfSectionHeader debugStringTableSectionHeader)
        {
            if (debugStringTableSectionHeader == null)
                return;

            var compStream = new CompilationStream(inStream);
            compStream.Seek(debugStringTableSectionHeader.SectionBeginOffset);

            while (compStream.Position < debugStringTableSectionHeader.SectionEndOffset)
            {
                var offset = compStream.Position - debugStringTableSectionHeader.SectionBeginOffset;
                var s = compStream.ReadString();
                _stringTable.Add(offset, s);
            }
        }

        public String GetStringFromPointer(UInt32 ptr)
        {
            if (_stringTable.ContainsKey(ptr))
                return _stringTable[ptr];
            foreach (var entry in _stringTable)
            {
                // An offset inside a stored string returns its tail, for example "counter" at 0x40
                // with ptr 0x43 gives "nter". No match returns null rather than throwing.
                if (entry.Value != null && entry.Key < ptr && ptr <= entry.Key + entry.Value.Length)
                    return entry.Value.Substring((Int32)(ptr - entry.Key));
            }
            return null;
        }
    }
}
