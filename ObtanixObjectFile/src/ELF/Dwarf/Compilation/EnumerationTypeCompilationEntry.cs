/*
 * Parses a DWARF enumeration type: its name and byte size, then its child enumerator entries,
 * whose names and values are kept in two parallel lists. When a variable of this type is built,
 * the value at its address is read as a signed integer of the enumeration's size. That value is
 * mapped back to an enumerator name and reported. The enumeration definition itself is sent to the
 * listener once per instance, before the first such variable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class EnumerationTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private int _sizeInBytes;
        private bool _isTypeBuilt;
        private readonly string _name = string.Empty;
        /// <summary>
        /// _enumeratorNames and _enumeratorValues stay in step: index i of one list matches index i
        /// of the other.
        /// </summary>
        private readonly List<string> _enumeratorNames = new List<string>();
        private readonly List<int> _enumeratorValues = new List<int>();


        public EnumerationTypeCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider,
            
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
                        // The byte size is read here as an unsigned LEB128, whatever the
                        // attribute's form.
                        _sizeInBytes = new LEB128Value(inStream, false).Value;
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
            // The child entries follow the attribute values in the stream, so they are read only
            // after every attribute has been consumed.
            CompilationEntry[] enumerators = compEntryProvider.CreateChildren(inStream, compilationOffset, stringHeader);
            // A child that is not an enumerator makes the foreach cast throw InvalidCastException,
            // which is rethrown as a FormatException naming the enumeration.
            try
            {
                foreach (EnumeratorCompilationEntry enumerator in enumerators)
                {
                    _enumeratorNames.Add(enumerator.Name);
                    _enumeratorValues.Add(enumerator.Value);
                }
            }
            catch (InvalidCastException e)
            {
                throw new FormatException("Enumeration " + _name + " is invalid.\n" +
                    "Verify that a valid definition exists.\n" +
                    "The Code Warrior compiler is known to generate an invalid object file in this case.", e);
            }
        }

        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            // An anonymous enumeration, or one without a positive size, is not reported.
            if (String.IsNullOrEmpty(_name) || _sizeInBytes < 1)
            {
                return;
            }
            var dataType = new DataType(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, _sizeInBytes,
                _name);

            // Any exception from ValueAt propagates to the caller.
            string valueString = elfHeader.ValueAt(address, dataType);
            string enumeratorName = EnumeratorValueToName(valueString);
            
            BuildType(listener);
            listener.OnEnumeration(name, _name, dataType, address, enumeratorName);
        }

        public EventStatusDescriptor BuildEventStatusDescriptor()
        {
            return null;
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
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

        /// <summary>
        /// _isTypeBuilt keeps the definition from being sent more than once per instance;
        /// ListDictionary.Add throws on a duplicate enumerator name.
        /// </summary>
        private void BuildType(IObjectFileParserListener listener)
        {
            if (_isTypeBuilt)
            {
                return;
            }
            var enumerators = new ListDictionary();
            for (int i = 0; i < _enumeratorNames.Count; i++)
            {
                enumerators.Add(_enumeratorNames[i], _enumeratorValues[i]);
            }
            listener.OnEnumerationDefinition(_name, enumerators);
            _isTypeBuilt = true;
        }

        /// <summary>
        /// Example: the string "2" with values [0, 2] and names [A, B] gives B. An empty or
        /// non-numeric string gives null. So does a value with no enumerator, because IndexOf
        /// returns -1 and the indexing throws.
        /// </summary>
        private string EnumeratorValueToName(string valueString)
        {
            if (String.IsNullOrEmpty(valueString))
            {
                return null;
            }
            try
            {
                int value = Int32.Parse(valueString);
                return _enumeratorNames[_enumeratorValues.IndexOf(value)];
            }
            catch (Exception)
            {
                // Exit gracefully.
                return null;
            }
        }

    }
}
