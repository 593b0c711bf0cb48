/*
 * Reads the ELF file header from the stream's current position, selects the byte order for all
 * later reads, checks the file is a version-1 executable, and loads every section header with its
 * name resolved through the section-name string table. ParseDebugInfo then walks .debug_info one
 * compilation unit at a time, decoding entries through the .debug_abbrev tables and .debug_str
 * strings and building each into the listener. Entries receive this header so they can call
 * ValueAt to read variable values from the section covering an address. All steps share one
 * ObjectFileStream and reposition it, and ValueAt restores the position it found.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF
{
    internal class ElfHeader : IElfHeader
    {
        /// <summary>
        /// The four ELF magic bytes read as a big-endian 32-bit integer, which is why they are read
        /// through the big-endian encoder.
        /// </summary>
        private const UInt32 FS_ELF_IDENTIFIER = 0x7F454C46;
        private const UInt16 EXECUTABLE = 2;
        private const UInt32 SUPPORTED_ELF_VERSION = 1;

        /// <summary>
        /// Only the section header table fields are kept; everything else in the header is read and
        /// checked or skipped.
        /// </summary>
        private UInt32 _versionId;
        private UInt16 _stringTableSectionHeaderIndex;
        private UInt16 _sectionHeaderCount;
        private UInt16 _sectionHeaderSize;
        private UInt32 _sectionHeaderTableOffset;

        private readonly ObjectFileStream _objStream;
        
        /// <summary>
        /// Filled once by ReadSectionHeaders in file order; name lookups and ValueAt search it in
        /// that order.
        /// </summary>
        private List<ElfSectionHeader> _sectionHeaders = new List<ElfSectionHeader>();

        public ElfHeader(ObjectFileStream inStream)
        {
            _objStream = inStream;

            // This encoder shares the underlying stream with inStream, so its reads and
            // inStream.SkipBytes advance one position. The identification bytes are single bytes
            // or a fixed magic, so reading them big-endian is correct for either byte order.
            var initialByteEncoder = new MsbByteEncoder(inStream.Stream);
            var identifier = initialByteEncoder.ReadUnsignedInteger32();
            // Skips the class byte; the fixed 4-byte field reads that follow assume the 32-bit
            // layout.
            inStream.SkipBytes(1);
            var byteOrder = initialByteEncoder.ReadByte();
            // Ten more bytes complete the 16-byte identification block before e_type.
            inStream.SkipBytes(10);

            // Any byte-order value other than MSB keeps the little-endian encoder the stream was
            // created with.
            if (byteOrder == (byte)ByteOrder.MSB)
                inStream.ByteEncoder = initialByteEncoder;

            var type = inStream.ReadUnsignedInteger16();
            // Skips the two-byte machine field between type and version.
            inStream.SkipBytes(2);
            _versionId = inStream.ReadUnsignedInteger32();

            if (identifier != FS_ELF_IDENTIFIER ||
                type != EXECUTABLE ||
                _versionId != SUPPORTED_ELF_VERSION)
                throw new FormatException();

            // Skip processor specific entry and start of program header
            inStream.SkipBytes(8);

            // After entry point and program header offset, reads the section header table offset,
            // then skips flags, header size, program header entry size and count (4+2+2+2 = 10
            // bytes) to reach the section header fields.
            _sectionHeaderTableOffset = inStream.ReadUnsignedInteger32();
            inStream.SkipBytes(10);
            _sectionHeaderSize = inStream.ReadUnsignedInteger16();
            _sectionHeaderCount = inStream.ReadUnsignedInteger16();
            _stringTableSectionHeaderIndex = inStream.ReadUnsignedInteger16();

            // Needs the three section-table fields read above, so it must come last.
            ReadSectionHeaders(inStream);
        }

        public void ParseDebugInfo(IObjectFileParserListener listener)
        {
            // A missing .debug_str gives an empty string table, but a missing .debug_info leaves a
            // null header that throws NullReferenceException at the Seek below.
            var debugAbbrevSection = new DebugAbbrevSection(_objStream, GetSectionHeaderByName(".debug_abbrev"));
            var debugInfoSectionHeader = GetSectionHeaderByName(".debug_info");
            var debugStrSectionHeader = new StringSectionHeader(_objStream, GetSectionHeaderByName(".debug_str"));

            _objStream.Seek(debugInfoSectionHeader.SectionBeginOffset);
            // Each call must consume one whole unit, so the loop ends once the position reaches
            // the section end.
            while (_objStream.Position < debugInfoSectionHeader.SectionEndOffset)
                ParseCompilationUnit(debugAbbrevSection, debugStrSectionHeader, listener);
        }

        /// <summary>
        /// The first section whose address range holds the address is used; no match throws
        /// ArgumentException.
        /// </summary>
        public string ValueAt(UInt32 address, DataType dataType)
        {
            foreach (var sectionHeader in _sectionHeaders)
            {
                if (sectionHeader.SectionContains(address))
                {
                    // NoBits sections occupy no file bytes, so there is nothing to read and null
                    // is returned.
                    if (sectionHeader.SectionType == ElfSectionHeader.SectionTypes.NoBits)
                        return null;

                    // The position is saved and restored because this is called from entry
                    // building while a compilation unit is still being read from the same stream.
                    var oldPosition = _objStream.Position;
                    _objStream.Position = sectionHeader.GetStreamPositionOf(address);
                    var s = dataType.ReadValueFrom(_objStream);
                    _objStream.Position = oldPosition;
                    return s;
                }
            }

            throw new ArgumentException("invalid address");
        }

        private void ParseCompilationUnit(DebugAbbrevSection abbrevSection, StringSectionHeader stringSection, IObjectFileParserListener listener)
        {
            // The unit header is read as 32-bit DWARF: a length that excludes itself, a 2-byte
            // version that is discarded, the abbreviation table offset, and a 1-byte address size
            // that is skipped. For example, a unit starting at 0x100 with length 0x40 ends at
            // 0x104+0x40 = 0x144.
            var compilationUnitStart = _objStream.Position;
            var unitLength = _objStream.ReadUnsignedInteger32();
            var end = _objStream.Position + unitLength;
            _objStream.ReadUnsignedInteger16();
            var abbrevOffset = _objStream.ReadUnsignedInteger32(); //debug_info offset into list of abbrev tables
            _objStream.SkipBytes(1);

            // The first entry is built from the abbreviation code that follows the header and must
            // be a compile-unit entry, or the unit is rejected.
            var compileUnitEntry = abbrevSection.CreateCompilationEntry(_objStream, compilationUnitStart, abbrevOffset, stringSection, new LEB128Value(_objStream, false)) as CompileUnitCompilationEntry;
            if (compileUnitEntry == null)
                throw new FormatException("Missing compile unit debug entry in compilation unit.");

            while (_objStream.Position < end)
            {
                var code = new LEB128Value(_objStream, false);
                // Code zero is a null entry that ends a list of sibling entries; it carries no
                // data, so reading moves on to the next code.
                if (code.IsEmpty)
                    continue;

                var entry = abbrevSection.CreateCompilationEntry(_objStream, compilationUnitStart, abbrevOffset, stringSection, code);
                // CreateCompilationEntry may return null; such entries are not built.
                if (entry != null)
                {
                    // Doubles any dot in the unit name and appends one, so "main.c" becomes
                    // "main..c." and a single dot is left to separate name levels.
                    var parentNames = compileUnitEntry.Name.Replace(".", "..") + ".";
                    entry.Build(parentNames, listener, this);
                }
            }
        }

        private void ReadSectionHeaders(ObjectFileStream inStream)
        {
            // The name string table header has to be read before any other header, since each name
            // is an offset into it. For example, table offset 0x1000, entry size 40 and index 20
            // seek to 0x1000+800 = 0x1320.
            inStream.Seek(_stringTableSectionHeaderIndex * _sectionHeaderSize + _sectionHeaderTableOffset);
            var stringTableHeader = new ElfSectionHeader(inStream);
            var stringTable = new ElfStringTable(inStream, stringTableHeader);

            inStream.Seek(_sectionHeaderTableOffset);
            // Headers are read back to back, so each one must consume exactly _sectionHeaderSize
            // bytes, the 40 bytes of the 32-bit layout.
            for (var i = 0; i < _sectionHeaderCount; ++i)
            {
                _sectionHeaders.Add(new ElfSectionHeader(inStream, stringTable));
            }
        }

        /// <summary>
        /// Linear search returning the first header with that exact name, or null.
        /// </summary>
        private ElfSectionHeader GetSectionHeaderByName(string name)
        {
            foreach (var sectionHeader in _sectionHeaders)
            {
                if (sectionHeader.Name.Equals(name))
                    return sectionHeader;
            }

            return null;
        }

        /// <summary>
        /// Values of the ELF data-encoding byte: 1 little-endian, 2 big-endian.
        /// </summary>
        private enum ByteOrder
        {
            LSB = 1,
            MSB = 2
        } ;
    }
}
