/*
 * Contract for DWARF type entries that give their size, build data-type and event-status
 * descriptors, and report variables or strings to a parser listener.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    internal interface ITypeCompilationEntry
    {
        void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader);
        IDataTypeDescriptor BuildDataTypeDescriptor();
        EventStatusDescriptor BuildEventStatusDescriptor();
        void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader);
        int SizeInBytes { get; }
    }
}
