/*
 * Parses a BitVector data-type element into an integer descriptor for the whole vector plus one
 * boolean parameter per bit. ParseDataType reads Size and IsSigned, then passes each child node to
 * ParseBitNode. ParseBitNode builds a descriptor named from the base parameter and the bit name
 * and appends it to a list owned by the caller. The constructor's parent settings (access, initial
 * value, security levels, non-volatile group) are copied into every bit, and ParseBitNode depends
 * on _isSigned having been set by ParseDataType first.
 */
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid
{
    using System.Collections.Generic;
    using Descriptors;

    internal class BitVectorParser
    {
        /// <summary>
        /// Defaults to signed when IsSigned is absent. Neither this nor _size is reset between
        /// ParseDataType calls on the same instance.
        /// </summary>
        private bool _isSigned = true;
        private int _size;
        private XmlNode _dataTypeNode;
        private string _baseParameterName;
        private AccessType _access;
        private TextValue _baseInitialValue;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private uint _nonVolatileGroupNumber;
        /// <summary>
        /// The caller's list is shared by reference. Each ParseDataType call empties it and refills
        /// it with that vector's bits.
        /// </summary>
        private readonly List<ParameterDescriptor> _parameterDescriptors;

        public BitVectorParser(string baseParameterName, AccessType access, TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber,
                               List<ParameterDescriptor> parameterDescriptors)
        {
            _baseParameterName = baseParameterName;
            _access = access;
            _baseInitialValue = baseInitialValue;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _nonVolatileGroupNumber = nonVolatileGroupNumber;
            _parameterDescriptors = parameterDescriptors;
        }

        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode)
        {
            _dataTypeNode = dataTypeNode;
            _parameterDescriptors.Clear();

            foreach (XmlNode attributeNode in _dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    _size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("IsSigned"))
                {
                    // bool.Parse accepts only "True"/"False" in any letter case, so "1" or "0"
                    // throws FormatException here.
                    _isSigned = bool.Parse(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitVector definition.", "SID Parser");
                }
            }

            // Also catches a missing Size attribute on the first call, which leaves _size at 0.
            if (_size <= 0)
            {
                throw new XmlException("Unsupported BitVector size");
            }

            foreach (XmlNode bitNode in dataTypeNode.ChildNodes)
            {
                ParseBitNode(bitNode);
            }

            // Only the whole-vector integer type is returned. The per-bit parameters reach the
            // caller through the shared list.
            return new IntegerDescriptor(_size, _isSigned);
        }

        private void ParseBitNode(XmlNode bitNode)
        {
            string name = null;
            int position = 0;
            bool positionFound = false;

            foreach (XmlNode attributeNode in bitNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    // For base "Status" and bit "Ready" the parameter is named "Status-Ready".
                    name = _baseParameterName + "-" + attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Position"))
                {
                    position = XmlConvert.ToInt32(attributeNode.Value);
                    // A separate flag is needed because 0 is a valid bit position and can't mark
                    // "absent".
                    positionFound = true;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitNode definition.", "SID Parser");
                }
                }

            if (name == null || !positionFound)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // The descriptor refers to the parent parameter by its base name, not the bit's own
            // name.
            ParameterName parameterName = new ParameterName(_baseParameterName);

            var dataTypeDescriptor = new BitFieldBooleanDescriptor(_isSigned, parameterName, position);
            // Write-only bit fields are supported and should not have any value assigned, even in the NVM case.
            TextValue initialValue = _access == AccessType.WriteOnly ? null : new TextValue(dataTypeDescriptor.ExtractFieldValue(_baseInitialValue), _baseInitialValue.CultureInfo);
            
            // Bits get communication handle 0, no address, no range, units or description, and are
            // never hidden.
            ParameterDescriptor newParameterDescriptor = new ParameterDescriptor(name, new CommunicationProperties(0, null, null), null, _access, isHidden: false,
                                                                       dataTypeDescriptor: dataTypeDescriptor,
                                                                       readSecurityLevel: _readSecurityLevel, writeSecurityLevel: _writeSecurityLevel,
                                                                       initialValue: initialValue, minimum: null, maximum: null,
                                                                       units: null, description: null, nonVolatileGroupId: _nonVolatileGroupNumber);

            _parameterDescriptors.Add(newParameterDescriptor);
        }
    }
}
