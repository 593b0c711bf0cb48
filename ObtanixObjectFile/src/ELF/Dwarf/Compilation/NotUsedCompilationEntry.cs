/*
 * Represents DWARF entries whose content is not needed. The constructor consumes every attribute
 * value so the stream reaches the next entry. Every type-entry member does nothing or returns null
 * or zero, so a reference to such a type resolves but reports nothing.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class NotUsedCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {

        public NotUsedCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes,
             StringSectionHeader stringHeader)
        {
            foreach (var attribute in attributes)
            {
                attribute.ConsumeAttributeValue(inStream);
            }
        }

        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
        }
        public int SizeInBytes
        {
            get
            {
                return 0;
            }
        }

        public EventStatusDescriptor BuildEventStatusDescriptor()
        {
            return null;
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            return null;
        }

        public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
        }

    }
}
