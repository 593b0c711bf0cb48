// The compilation unit's own entry; its name prefixes the file-local variables of the unit.
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class CompileUnitCompilationEntry : CompilationEntry
    {
        private readonly string _name = string.Empty;

        public CompileUnitCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes,
            StringSectionHeader stringHeader)
        {
            foreach (var attribute in attributes)
            {
                if (attribute.NameCode != AbbreviationAttribute.NameCodes.DW_AT_name)
                    attribute.ConsumeAttributeValue(inStream);
                else if (attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string)
                    _name = attribute.GetName(inStream);
                else
                    _name = stringHeader.GetStringFromPointer(attribute.GetStringPointer(inStream));
            }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
