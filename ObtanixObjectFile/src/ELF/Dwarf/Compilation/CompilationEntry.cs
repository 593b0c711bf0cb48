/*
 * Base for parsed DWARF compilation entries; Build does nothing unless overridden.
 * GetReferenceEntry parses the entry that a type reference points to. It seeks to the compilation
 * unit offset plus the reference offset and reads the abbreviation code as an unsigned LEB128. The
 * provider then builds the entry, and the stream seeks back so the caller's attribute parsing
 * resumes where it stopped.
 */
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    abstract class CompilationEntry 
    {

        public CompilationEntry()
        {
        }
        public virtual void Build(string globalNamePrefix, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
        }


        protected CompilationEntry GetReferenceEntry(CompilationStream inStream, 
            ICompilationEntryProvider compEntryProvider, long compilationOffset, int offset, 
            StringSectionHeader stringHeader)
        {
            // Note: This stream is at the new position. 
            // Re-seek back to our previous position after getting the information we need.
            long position = inStream.Position;
            inStream.Seek(compilationOffset + offset);
            CompilationEntry baseTypeEntry = compEntryProvider.CreateCompilationEntry(inStream,
                compilationOffset, new LEB128Value(inStream, false), stringHeader);
            inStream.Seek(position);
            return baseTypeEntry;
        }


    }
}
