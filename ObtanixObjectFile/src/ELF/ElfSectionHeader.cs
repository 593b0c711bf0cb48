/*
 * Holds one 32-bit ELF section header, read as ten consecutive 32-bit words in the struct layout
 * sketched below, and maps addresses inside the section to file offsets. The one-argument
 * constructor leaves the name empty and serves for the section-name string table, which has to be
 * read before any name can be resolved; the two-argument form resolves the name through that
 * table. ElfHeader uses SectionContains and GetStreamPositionOf to find where a value at an
 * address is stored in the file.
 */
using System;

namespace Obtanix.ObjectFile.ELF
{
    //typedef unsigned int Elf32_Word;
    //typedef unsigned int Elf32_Addr;
    //typedef unsigned int Elf32_Off;
    //
    //typedef struct {
    //    Elf32_Word        sh_name;    // Section name 
    //    Elf32_Word        sh_type;    // Section type 
    //    Elf32_Word        sh_flags;    // Section attributes 
    //    Elf32_Addr        sh_addr;    // Virtual address in memory 
    //    Elf32_Off        sh_offset;  // Offset in file 
    //    Elf32_Word        sh_size;    // Size of section 
    //    Elf32_Word        sh_link;    // Link to other section 
    //    Elf32_Word        sh_info;    // Miscellaneous information 
    //    Elf32_Word        sh_addralign; // Address alignment boundary 
    //    Elf32_Word        sh_entsize;   // Size of entries, if section has table 
    //} Elf32_Shdr;

    internal class ElfSectionHeader
    {
        private readonly UInt32 _sectionNameIndex;
        private readonly UInt32 _sectionType;
        private readonly UInt32 _flags;
        private readonly UInt32 _sectionAddress;
        private readonly UInt32 _sectionOffset;
        private readonly UInt32 _sectionSize;
        private readonly UInt32 _sectionHeaderLink;
        private readonly UInt32 _info;
        private readonly UInt32 _addressAlignment;
        private readonly UInt32 _sectionEntrySize;
        private readonly String _sectionName = String.Empty;

        /// <summary>
        /// Consumes exactly 40 bytes from the current stream position, in the field order of the
        /// struct above.
        /// </summary>
        public ElfSectionHeader(ObjectFileStream inStream)
        {
            _sectionNameIndex = inStream.ReadUnsignedInteger32();
            _sectionType = inStream.ReadUnsignedInteger32(); //SHT
            _flags = inStream.ReadUnsignedInteger32();
            _sectionAddress = inStream.ReadUnsignedInteger32();
            _sectionOffset = inStream.ReadUnsignedInteger32();
            _sectionSize = inStream.ReadUnsignedInteger32();
            _sectionHeaderLink = inStream.ReadUnsignedInteger32();
            _info = inStream.ReadUnsignedInteger32();
            _addressAlignment = inStream.ReadUnsignedInteger32();
            _sectionEntrySize = inStream.ReadUnsignedInteger32();
        }

        public ElfSectionHeader(ObjectFileStream inStream, ElfStringTable stringTable) : this(inStream)
        {
            // _sectionNameIndex is a byte offset into the string table section, not an ordinal.
            _sectionName = stringTable.StringAt(_sectionNameIndex);
        }

        public string Name
        {
            get { return _sectionName; }
        }

        public UInt32 SectionBeginOffset
        {
            get { return _sectionOffset; }
        }

        public UInt32 SectionEndOffset
        {
            // Exclusive end: offset 0x200 with size 0x80 gives 0x280, the first byte past the
            // section.
            get { return _sectionOffset + _sectionSize; }
        }

        public SectionTypes SectionType
        {
            // Enum.ToObject accepts values with no named member, so other section types come back
            // as unnamed values equal to none of the members.
            get { return (SectionTypes)Enum.ToObject(typeof(SectionTypes), _sectionType); }
        }

        public bool SectionContains(UInt32 address)
        {
            // Half-open range [address, address+size); a zero-size section contains no address.
            return address >= _sectionAddress && address < _sectionAddress + _sectionSize;
        }

        private string ValueAt(uint address, Dwarf.DataType dataType, ObjectFileStream stream)
        {
            if (SectionType == SectionTypes.NoBits)
                return null;

            var oldPosition = stream.Position;
            stream.Position = GetStreamPositionOf(address);
            var s = dataType.ReadValueFrom(stream);
            stream.Position = oldPosition;
            return s;
        }

        /// <summary>
        /// Maps an address to its file offset by its distance from the section start. For example,
        /// address 0x1010 in a section at 0x1000 stored at file offset 0x300 gives 0x310. Addresses
        /// outside the section throw ArgumentException.
        /// </summary>
        public Int64 GetStreamPositionOf(uint address)
        {
            if (!SectionContains(address))
                throw new ArgumentException();
            return _sectionOffset + address - _sectionAddress;
        }

        /// <summary>
        /// Numeric values are the ELF sh_type codes; only these four are named.
        /// </summary>
        public enum SectionTypes : uint
        {
            ProgramBits = 1,
            SymbolTable = 2,
            StringTable = 3,
            NoBits = 8
        }
    }
}
