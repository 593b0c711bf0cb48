// The .debug_abbrev section: its abbreviation tables, each found by its offset in the section.
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
    internal class DebugAbbrevSection
    {
        private readonly Dictionary<uint, AbbreviationTable> _tables = new Dictionary<uint, AbbreviationTable>();

        public DebugAbbrevSection(ObjectFileStream inStream, ElfSectionHeader sectionHeader)
        {
            if (sectionHeader == null)
                return;

            var compStream = new CompilationStream(inStream);
            compStream.Seek(sectionHeader.SectionBeginOffset);
            while (compStream.Position < sectionHeader.SectionEndOffset)
            {
                var tableOffset = (uint)(compStream.Position - sectionHeader.SectionBeginOffset);
                _tables.Add(tableOffset, new AbbreviationTable(compStream));
            }
        }

        public CompilationEntry CreateCompilationEntry(ObjectFileStream inStream, long compilationOffset, uint abbrevOffset,
            StringSectionHeader stringHeader, LEB128Value abbrevCode)
        {
            AbbreviationTable table;
            if (!_tables.TryGetValue(abbrevOffset, out table))
                throw new FormatException("No abbreviation table at offset " + abbrevOffset + ".");
            return table.CreateCompilationEntry(inStream, compilationOffset, abbrevCode, stringHeader);
        }
    }
}
