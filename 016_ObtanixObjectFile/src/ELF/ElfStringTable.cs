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
                var offset = (UInt32) inStream.Stream.Position - stringTableHeader.SectionBeginOffset;
                var s = inStream.ReadString();
                _strings.Add(offset, s);
            }
        }

        public String StringAt(UInt32 index)
        {
            return _strings[index];
        }
    }
}
