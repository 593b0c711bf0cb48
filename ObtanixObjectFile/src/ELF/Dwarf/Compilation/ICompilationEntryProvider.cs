/*
 * Contract for building DWARF compilation entries from an object file stream, either a single
 * entry for an abbreviation code or an entry's children.
 */
namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    internal interface ICompilationEntryProvider
    {
        CompilationEntry CreateCompilationEntry(
            ObjectFileStream inStream,
            long compilationOffset,
            LEB128Value abbrevCode,
            StringSectionHeader stringHeader);

        CompilationEntry[] CreateChildren(
            ObjectFileStream inStream,
            long compilationOffset,
            StringSectionHeader stringHeader);
    }
}
