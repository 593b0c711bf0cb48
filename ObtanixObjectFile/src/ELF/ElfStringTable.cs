/*
 * Reads a whole ELF string table section into a map from each string's byte offset within the
 * section to the NUL-terminated string starting there. StringAt then resolves a name offset,
 * including one that points into the middle of a stored string.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.ObjectFile.ELF
{
    internal class ElfStringTable
    {
        private readonly Dictionary<UInt32, String> _strings = new Dictionary<UInt32, String>();

        public ElfStringTable(ObjectFileStream inStream, ElfSectionHeader stringTableHeader)
        {
            inStream.Seek(stringTableHeader.SectionBeginOffset);
            while (inStream.Stream.Position < stringTableHeader.SectionEndOffset)
            {
                // Offsets are relative to the section start, matching how name indices are stored.
                var offset = (UInt32) inStream.Stream.Position - stringTableHeader.SectionBeginOffset;
                var s = inStream.ReadString();
                _strings.Add(offset, s);
            }
        }

        public String StringAt(UInt32 index)
        {
            String s;
            if (_strings.TryGetValue(index, out s))
                return s;
            foreach (var entry in _strings)
            {
                // An offset inside a stored string returns its tail: an entry ".rel.text" at 10
                // with index 14 gives ".text". An offset equal to the end of a string returns "".
                if (index > entry.Key && index - entry.Key <= entry.Value.Length)
                    return entry.Value.Substring((int) (index - entry.Key));
            }
            // Reached only when no string covers the index, and then the indexer throws
            // KeyNotFoundException.
            return _strings[index];
        }
    }
}
