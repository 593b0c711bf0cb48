/*
 * Reads the fixed header at the current position of a COFF object file and answers the layout
 * questions the parser asks next. The constructor reads the fields in file order. It rejects an
 * unknown version id, or a negative symbol table offset or entry count, with FormatException. It
 * reads a target id only for the two TI versions, then lets CoffFileOptionalHeader consume any
 * optional header so the stream is left at the first section header. The version id later selects
 * entry sizes and the version-specific section, storage class and structure classes.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
    public class CoffFileHeader
    {
        /// <summary>
        /// Number of bytes CoffFileOptionalHeader skips after this header.
        /// </summary>
        public short OptionalHeaderSize
        {
            get
            {
                return optionalHeaderSize;
            }
        }
        /// <summary>
        /// Read by the Create factories of sections, storage classes and structure definitions to
        /// pick their version-specific subclass.
        /// </summary>
        public short VersionId
        {
            get
            {
                return versionId;
            }
        }
        
        private int sectionCount;
        private int createdTime;
        private int symbolTableOffset;
        private int symbolTableEntryCount;
        private short optionalHeaderSize;
        private int flags;
        private int targetId;
        private CoffFileOptionalHeader optionalHeader;
        private short versionId;
        /// <summary>
        /// The four version ids the constructor accepts; the factories switch on the same values.
        /// </summary>
        internal const short TI_COFF_1_TYPE = 193;
        internal const short TI_COFF_2_TYPE = 194;
        internal const short PIC_COFF_1_TYPE = 4660;
        internal const short PIC_COFF_2_TYPE = 4672;
        /// <summary>Create a new CoffFileHeader object.</summary>
        /// <param name="in">
        /// The <tt>CoffFileInputStream</tt> from which this
        /// object's data is extracted.
        /// </param>
        /// <exception cref="FormatException">
        /// if the header cannot be parsed.
        /// </exception>
        public CoffFileHeader(CoffFileInputStream inStream)
        {
            versionId = inStream.ReadUnsignedInteger16();
            // Checked first, because later reads, the target id and the symbol entry size all
            // depend on the version.
            if (versionId != TI_COFF_1_TYPE && versionId != TI_COFF_2_TYPE && versionId != PIC_COFF_1_TYPE && versionId != PIC_COFF_2_TYPE)
            {
                throw new System.FormatException();
            }
            sectionCount = inStream.ReadUnsignedInteger16();
            createdTime = inStream.ReadInteger32();
            symbolTableOffset = inStream.ReadInteger32();
            if (symbolTableOffset < 0)
            {
                throw new System.FormatException();
            }
            symbolTableEntryCount = inStream.ReadInteger32();
            if (symbolTableEntryCount < 0)
            {
                throw new System.FormatException();
            }
            optionalHeaderSize = inStream.ReadUnsignedInteger16();
            flags = inStream.ReadUnsignedInteger16();
            // Only the TI versions read this extra 16-bit field; for PIC files it is not read and
            // targetId stays 0.
            if (versionId == TI_COFF_1_TYPE || versionId == TI_COFF_2_TYPE)
            {
                targetId = inStream.ReadUnsignedInteger16();
            }
            // A size of zero means no optional header, so the stream already sits at the first
            // section header.
            if (optionalHeaderSize > 0)
            {
                optionalHeader = new CoffFileOptionalHeader(this, inStream);
            }
            // Every constructed header writes its fields to standard output.
            PrintToConsole();
        }
        
        /// <summary>Print the contents of the object into the console.</summary>
        public void  PrintToConsole()
        {
            System.Console.Out.WriteLine("Version ID: " + versionId);
            System.Console.Out.WriteLine("Section Count: " + sectionCount);
            System.Console.Out.WriteLine("Created Time: " + createdTime);
            System.Console.Out.WriteLine("Symbol Table Offset: " + symbolTableOffset);
            System.Console.Out.WriteLine("Symbol Table Entry Count: " + symbolTableEntryCount);
            System.Console.Out.WriteLine("Optional Header Size: " + optionalHeaderSize);
            System.Console.Out.WriteLine("Flags: " + flags);
            System.Console.Out.WriteLine("Target ID: " + targetId);
        }
        
        public int SectionHeaderCount()
        {
            return sectionCount;
        }
		
        /// <summary>
        /// The string table is taken to start right after the symbol table, so its offset is the
        /// symbol table start plus entries times entry size; e.g. offset 1000 with 10 entries of 18
        /// bytes gives 1180.
        /// </summary>
        public int StringTableOffset()
        {
            return symbolTableOffset + symbolTableEntryCount * SymbolTableSize;
        }
		
        public int SymbolTableEntryCount()
        {
            return symbolTableEntryCount;
        }
		
        public int SymbolTableOffset()
        {
            return symbolTableOffset;
        }
        
        /// <summary>
        /// Bytes per symbol table entry, auxiliary entries included: 20 for PIC_COFF_2_TYPE and 18
        /// for the other three versions. ExtractEntry uses it to find the type width and the last
        /// two bytes.
        /// </summary>
        public int SymbolTableSize
        {
            get
            {
                if (versionId != PIC_COFF_2_TYPE)
                {
                    return 18;
                }
                else
                {
                    return 20;
                }
            }
            
        }
    }
}
