/*
 * Parses a DWARF variable entry: its name, type reference, memory location and whether it is
 * external. Build reports the variable through its type entry, adding the supplied prefix to the
 * front of non-external names. The type entry then decides how the value is read and reported.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class VariableCompilationEntry : CompilationEntry
    {
        private string _name = string.Empty;
        private uint _memoryAddress;
        private bool _isGlobal;
        private ITypeCompilationEntry _typeEntry;


        public VariableCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, 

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
                        typeOffset = attribute.GetType(inStream);
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_location:
                        _memoryAddress = attribute.GetMemoryLocation(inStream);
                        break;
                    case AbbreviationAttribute.NameCodes.DW_AT_external:
                        _isGlobal = attribute.IsGlobal(inStream);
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
            // The type is resolved while parsing, so Build needs no stream access later.
            _typeEntry = (ITypeCompilationEntry)GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader);
        }
        public bool IsTypeEntryPresent
        {
            get
            {
                return _typeEntry != null;
            }
        }

        public override void Build(string globalNamePrefix, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            // A variable is skipped if it has no name, if its address is 0 (the default when there
            // is no DW_AT_location) or if its type was not resolved.
            if (string.IsNullOrEmpty(_name) == true ||
                _memoryAddress == 0 ||
                _typeEntry == null )
            {
                return;
            }
            // Example: a non-external counter with prefix "mod_" becomes "mod_counter", while an
            // external one stays "counter".
            string name = _isGlobal ? _name : globalNamePrefix + _name;
            // Any exception from the type entry, such as a failed value read for an enumeration,
            // is traced and the variable skipped, so the exception does not escape Build.
            try
            {
                _typeEntry.BuildVariable(name, _memoryAddress, listener, elfHeader);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Ignored variable " + name + ": " + e.Message);
            }
        }

    }
}
