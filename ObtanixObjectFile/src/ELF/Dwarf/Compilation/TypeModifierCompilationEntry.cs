/*
 * Parses a DWARF type modifier entry, keeping only its type reference, which is parsed at once
 * through GetReferenceEntry. Every type-entry request is forwarded to the referenced entry, so the
 * modifier is transparent to variable, string and descriptor building. The referenced entry may
 * itself be another modifier or a typedef, so requests can pass along a chain until they reach a
 * concrete type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class TypeModifierCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private ITypeCompilationEntry _typeEntry;


        public TypeModifierCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, 

            List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
        {
            int typeOffset = -1;
            foreach (var attribute in attributes)
            {
                switch (attribute.NameCode)
                {
                    case AbbreviationAttribute.NameCodes.DW_AT_type:
                        // Unlike a structure member, a modifier accepts any reference form here.
                        typeOffset = attribute.GetType(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
            // A modifier with no type reference keeps a null _typeEntry. Each member below then
            // does nothing or returns null or zero instead of forwarding.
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
            // A string needs a character type at the end of the chain, so reaching here with no
            // target is traced.
            if (_typeEntry == null)
            {
                Trace.WriteLine("Unexpected: type modifier is the last type entry for " + name);
                return;
            }
            _typeEntry.BuildString(name, charAddresses, listener, elfHeader);
        }

    }
}
