/*
 * Parses a DWARF structure type: its name and byte size, then its child entries as members.
 * Building a variable of this type reports each member as a separate field variable. The members'
 * data type descriptors can also be combined into an event status descriptor when the structure
 * has the required shape.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class StructureTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private readonly MemberCompilationEntry[] _members;
        private string _name = string.Empty;
        /// <summary>
        /// Stays -1 when the entry has no DW_AT_byte_size.
        /// </summary>
        private int _sizeInBytes = -1;

        public StructureTypeCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider,
            
            List<AbbreviationAttribute> attributes, long compilationOffset,  StringSectionHeader stringHeader)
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
                    case AbbreviationAttribute.NameCodes.DW_AT_byte_size:
                        _sizeInBytes = attribute.GetByteSize(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
            CompilationEntry[] members = compEntryProvider.CreateChildren(inStream, compilationOffset, stringHeader);
            _members = new MemberCompilationEntry[members.Length];
            // The copy throws if any child is not a MemberCompilationEntry, because the target
            // array has that element type.
            members.CopyTo(_members, 0);
        }
        
        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            // Each member adds its own offset to address and appends a dot and its name to name.
            foreach (var member in _members)
            {
                member.BuildField(name, address, listener, elfHeader);
            }
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            return null;
        }
        
        public EventStatusDescriptor BuildEventStatusDescriptor()
        {
            var attributes = new List<EventStatusDescriptor.AttributeDescriptor>();
            // Any member without a descriptor makes the whole structure yield null; this includes
            // a nested struct, an enumeration or a non-numeric base type.
            foreach (var member in _members)
            {
                IDataTypeDescriptor dataTypeDescriptor = member.BuildDataTypeDescriptor();
                if (dataTypeDescriptor == null)
                    return null;

                var attribute = new EventStatusDescriptor.AttributeDescriptor
                {
                    DataTypeDescriptor = dataTypeDescriptor,
                    Name = member.Name
                };
                attributes.Add(attribute);
            }
            // A descriptor is returned only when there is at least one member and the first member
            // is a signed IntegerDescriptor of Size 16. For example, a first member of signed size
            // 16 followed by a float qualifies, while an unsigned first member gives null.
            if (attributes.Count > 0 && attributes[0].DataTypeDescriptor is IntegerDescriptor &&
                ((IntegerDescriptor)attributes[0].DataTypeDescriptor).Size == 16 &&
                ((IntegerDescriptor)attributes[0].DataTypeDescriptor).IsSigned)
            {
                return new EventStatusDescriptor(attributes);
            }
            return null;
        }
        public int SizeInBytes
        {
            get
            {
                return _sizeInBytes;
            }
        }
        public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
        }
    }
}
