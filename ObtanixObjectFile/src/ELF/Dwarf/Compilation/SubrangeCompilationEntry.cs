// One dimension of an array type: its element count from the upper bound or count attribute.
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class SubrangeCompilationEntry : CompilationEntry
    {
        private readonly int _size;

        public SubrangeCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes,
            StringSectionHeader stringHeader)
        {
            foreach (var attribute in attributes)
            {
                switch (attribute.NameCode)
                {
                    case AbbreviationAttribute.NameCodes.DW_AT_upper_bound:
                        _size = attribute.GetConstantValue(inStream) + 1;
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_count:
                        _size = attribute.GetConstantValue(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
        }

        public int Size
        {
            get { return _size; }
        }
    }
}
