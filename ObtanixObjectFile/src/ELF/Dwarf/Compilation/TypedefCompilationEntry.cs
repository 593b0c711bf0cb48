/*
 * Parses a DWARF typedef: its name, from an inline string or a string-section offset, and its type
 * reference. The referenced entry is parsed at once through GetReferenceEntry. Every type-entry
 * member forwards to that entry, so a variable declared with the typedef is built exactly like one
 * of the underlying type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class TypedefCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private ITypeCompilationEntry _typeEntry;
        private string _name = string.Empty;


        public TypedefCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider,
            

            List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
        {
            // -1 marks a missing DW_AT_type; the constructor then stops without a type entry.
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
                        // Any reference form is accepted, and the offset is relative to the start
                        // of the compilation unit, as GetReferenceEntry adds compilationOffset.
                        typeOffset = attribute.GetType(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
            if (typeOffset == -1)
            {
                return;
            }
            _typeEntry = (ITypeCompilationEntry)GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader);
        }
        public bool IsTypeEntryPresent
        {
            get
            {
                return _typeEntry != null;
            }
        }

        /// <summary>
        /// With no type entry nothing is reported, so a typedef with no target type, such as one
        /// for void, yields no variable.
        /// </summary>
        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            if (_typeEntry == null)
            {
                return;
            }
            _typeEntry.BuildVariable(name, address, listener, elfHeader);
        }

        public EventStatusDescriptor BuildEventStatusDescriptor()
        {
            if (_typeEntry == null)
            {
                return null;
            }
            return _typeEntry.BuildEventStatusDescriptor();
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            if (_typeEntry == null)
            {
                return null;
            }
            return _typeEntry.BuildDataTypeDescriptor();
        }

        /// <summary>
        /// Zero is returned when there is no target type.
        /// </summary>
        public int SizeInBytes
        {
            get
            {
                if (_typeEntry == null)
                {
                    return 0;
                }
                return _typeEntry.SizeInBytes;
            }
        }

        public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            if (_typeEntry == null)
            {
                Trace.WriteLine("Unexpected: type modifier is the last type entry for " + name);
                return;
            }
            _typeEntry.BuildString(name, charAddresses, listener, elfHeader);
        }

    }
}
