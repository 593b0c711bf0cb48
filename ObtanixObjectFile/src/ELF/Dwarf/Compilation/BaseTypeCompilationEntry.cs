/*
 * Reads a DWARF base-type entry's name, byte size and encoding from its attributes, consuming the
 * value of every other attribute so the stream stays in step. It then ends a type chain. Variables
 * and character arrays of this type are reported to the listener, with initial values read through
 * the ELF header. The same fields also yield an integer or float descriptor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class BaseTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
    {
        private int _sizeInBytes;
        private AbbreviationAttribute.BaseTypeEncodings _encoding;
        private string _name = string.Empty;


        public BaseTypeCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes,
             StringSectionHeader stringHeader)
        {
            // Each attribute's value is read from the stream in list order, so every case must
            // either read or consume it.
            foreach (var attribute in attributes)
            {
                switch (attribute.NameCode)
                {
                    case AbbreviationAttribute.NameCodes.DW_AT_name:
                        // An inline string is read directly from the entry; any other form is
                        // taken as an offset into the string section.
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
                    case AbbreviationAttribute.NameCodes.DW_AT_encoding:
                        _encoding = attribute.GetEncoding(inStream);
                        break;
                    default:
                        attribute.ConsumeAttributeValue(inStream);
                        break;
                }
            }
        }

        public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
        {
            // An encoding of DW_ATE_UNINITIALIZED or a size below one byte makes the entry
            // unusable, so nothing is reported.
            if (_encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_UNINITIALIZED || _sizeInBytes < 1)
            {
                return;
            }
            var dataType = new DataType(_encoding, _sizeInBytes, _name);
            string value = null;
            // If ValueAt throws ArgumentException, the failure is traced and the variable is still
            // reported, with a null value.
            try
            {
                value = elfHeader.ValueAt(address, dataType);
            }
            catch (ArgumentException)
            {
                Trace.WriteLine(String.Format("Initial value could not be found for parameter {0}, address {1}.", 
                    name, address));
            }
            listener.OnDataItem(name, address, dataType, value);
        }

        public IDataTypeDescriptor BuildDataTypeDescriptor()
        {
            IDataType dataType = new DataType(_encoding, _sizeInBytes, _name);
			// Only float, signed integer and unsigned integer encodings produce a descriptor, and
			// any other encoding gives null. A float is always described as single precision,
			// whatever its byte size.
			switch (dataType.DataTypeEncoding)
			{
				case DataTypeEncodings.Float:
					return new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
				case DataTypeEncodings.SignedInteger:
                    return new IntegerDescriptor(dataType.BitCount, true);
				case DataTypeEncodings.UnsignedInteger:
                    return new IntegerDescriptor(dataType.BitCount, false);
				default:
                    return null;
			}
        }

        public EventStatusDescriptor BuildEventStatusDescriptor()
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
            // Only char encodings and plain signed or unsigned integer encodings can hold
            // characters; any other encoding reports nothing.
            if (CanEncodeCharacter == false)
            {
                return;
            }
            var dataType = new DataType(_encoding, _sizeInBytes, _name);
            string[] values = new string[charAddresses.Length];
            // A failure at any one address discards every value, and the listener then gets null
            // along with the address count. charAddresses needs at least one element, because its
            // first address is always reported.
            try
            {
                for (int i = 0; i < charAddresses.Length; i++)
                {
                    values[i] = elfHeader.ValueAt(charAddresses[i], dataType);
                }
            }
            catch (ArgumentException)
            {
                Trace.WriteLine(String.Format("Initial value could not be found for parameter {0}, address {1}.",
                    name, charAddresses[0]));
                values = null;
            }
            listener.OnPotentialString(name, charAddresses[0], dataType, values, charAddresses.Length);
        }

        
        private bool CanEncodeCharacter
        {
            get
            {
                return _encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char ||
					_encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char ||
					_encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed ||
					_encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned;
            }
        }

    }
}
