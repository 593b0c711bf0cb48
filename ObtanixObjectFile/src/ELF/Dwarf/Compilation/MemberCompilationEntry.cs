/*
 * Parses a DWARF structure member: its name, type reference, byte offset within the structure and
 * bit size. The referenced type entry is parsed at once through GetReferenceEntry. BuildField
 * later asks that entry to report the member as a variable at the structure address plus the
 * member offset. The variable is named after the enclosing variable, a dot and the member name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class MemberCompilationEntry : CompilationEntry
    {
        private uint _memberOffset;
        private ITypeCompilationEntry _typeEntry;
        private string _name = string.Empty;
        private int _bitCount;


        public MemberCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, 

            List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
        {
            int typeOffset = -1;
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
                    case AbbreviationAttribute.NameCodes.DW_AT_type:
                        // Only 4-byte references are followed; for any other form the value is
                        // consumed and no type entry is kept.
                        if (attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_ref4)
                        {
                            typeOffset = attribute.GetType(inStream);
                        }
                        else
                        {
                            Trace.WriteLine("Structure member " + _name + " has type reference with unexpected form");
                            attribute.ConsumeAttributeValue(inStream);
                        }
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_data_member_location:
                        _memberOffset = attribute.GetMemberOffset(inStream);
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_bit_size:
                        _bitCount = attribute.GetBitSize(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;

                }
            }
            // Without a type reference, _typeEntry stays null, and IsTypeEntryPresent reports
            // that.
            if (typeOffset == -1)
            {
                return;
            }
            // The cast throws InvalidCastException if the referenced entry is not a type entry.
            _typeEntry = (ITypeCompilationEntry)GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader);
        }
        public bool IsTypeEntryPresent
        {
            get
            {
                return _typeEntry != null;
            }
        }

        public void BuildField(string variableName, uint structAddress, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            // Any nonzero bit size skips the member, so unions and bit-fields are not reported.
            if (IsUnionOrBitField)
            {
                return;
            }
            // Example: for variable s at 0x1000, a member y at offset 8 is reported as s.y at
            // 0x1008.
            uint address = structAddress + _memberOffset;
            _typeEntry.BuildVariable(variableName + "." + _name, address, listener, elfHeader);
        }
        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            return _typeEntry.BuildDataTypeDescriptor();
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        private bool IsUnionOrBitField
        {
            get
            {
                // CodeWarrior puts bit size on both bitfields and unions.
                return _bitCount != 0;
            }
        }

    }
}
