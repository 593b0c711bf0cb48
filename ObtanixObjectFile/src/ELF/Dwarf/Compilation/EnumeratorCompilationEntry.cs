/*
 * Parses one DWARF enumerator entry, keeping its name (from an inline string or a string-section
 * offset) and its constant value. The values of other attributes are consumed so the stream stays
 * in step. EnumerationTypeCompilationEntry reads Name and Value from its children of this type.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class EnumeratorCompilationEntry : CompilationEntry
    {
        private string _name = string.Empty;
        /// <summary>
        /// Stays 0 when the entry has no DW_AT_const_value.
        /// </summary>
        private int _value;


        public EnumeratorCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes,
            StringSectionHeader stringHeader)
        {
            foreach (var attribute in attributes)
            {
                switch (attribute.NameCode)
                {
                    case AbbreviationAttribute.NameCodes.DW_AT_name:
                        if (attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string)
                        {
                            _name = attribute.GetName(inStream);
                        }
                        else
                        {
                            uint stringOffset = attribute.GetStringPointer(inStream);
                            _name = stringHeader.GetStringFromPointer(stringOffset);
                        }
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_const_value:
                        _value = attribute.GetConstantValue(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
        public int Value
        {
            get
            {
                return _value;
            }
        }

    }
}
