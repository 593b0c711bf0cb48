/*
 * Builds parameter descriptors from one Data Item XML element and registers them in the caller's
 * dictionaries. ParseDataItem runs ParseAttributes, ParseDataType and ParseSubElements in that
 * order, carrying results between them in fields, then adjusts the result for its type. Bit-field
 * types add one extra parameter per field, a string with no write capacity is forced to read-only,
 * and an enumerated type gets default limits and a named initial value. Arrays go to the array
 * dictionary and everything else to the parameter dictionary. Any exception is logged rather than
 * rethrown, and entries added before the failure stay.
 */
using System.Xml;

namespace Obtanix.Sid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Descriptors;

    internal class DataItemParser
    {
        /// <summary>
        /// The first child of this element is always treated as the data type. The remaining
        /// children are sub-elements.
        /// </summary>
        private readonly XmlNode _dataItemNode;
        /// <summary>
        /// Filled by BitFieldsDescriptor.CreateParameterDescriptors, then copied into
        /// _parameterDescriptors after the parent item.
        /// </summary>
        private readonly List<ParameterDescriptor> _bitFieldParameterDescriptors = new List<ParameterDescriptor>();
        
        private string _name;
        private CommunicationProperties _communicationProperties;
        private AccessType _access;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        private uint _nonVolatileGroupNumber;
        private IDataTypeDescriptor _dataTypeDescriptor;
        /// <summary>
        /// The three dictionaries belong to the caller and are keyed by the full prefixed name.
        /// Adding a name that is already present fails inside ParseDataItem's try block.
        /// </summary>
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        /// <summary>
        /// Prepended to the item name and the bit-field names. The first constructor passes an
        /// empty string.
        /// </summary>
        private readonly string _namePrefix;
        /// <summary>
        /// Stays null unless an Address attribute is present.
        /// </summary>
        private uint? _address;
        private ExpressionDescriptor _expressionDescriptor;
        private int _schemaVersion;
        private bool _isHidden;
        private bool _nullTerminateMaxLengthStrings;

        /// <summary>
        /// Same as the prefixed constructor with an empty name prefix.
        /// </summary>
        public DataItemParser(int schemaVersion,
                              XmlNode dataItemNode,
                              IDictionary arrayDescriptors,
                              IDictionary parameterDescriptors,
                              IDictionary enumerationDescriptors, 
                              bool nullTerminateMaxLengthStrings) : this(schemaVersion, 
                                                                         dataItemNode, 
                                                                         arrayDescriptors, 
                                                                         parameterDescriptors, 
                                                                         enumerationDescriptors, 
                                                                         string.Empty, 
                                                                         nullTerminateMaxLengthStrings)
        {
        }

        public DataItemParser(int schemaVersion,
                              XmlNode dataItemNode,
                              IDictionary arrayDescriptors,
                              IDictionary parameterDescriptors,
                              IDictionary enumerationDescriptors, 
                              string namePrefix, 
                              bool nullTerminateMaxLengthStrings)
        {
            _schemaVersion = schemaVersion;
            _dataItemNode = dataItemNode;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _namePrefix = namePrefix;
            _nullTerminateMaxLengthStrings = nullTerminateMaxLengthStrings;
        }

        public void ParseDataItem()
        {
            try
            {
                // Attributes come first so _name is available for messages. The data type must be
                // known before sub-elements, because InitialValue, Minimum and Maximum are parsed
                // against it.
                ParseAttributes();
                ParseDataType();
                ParseSubElements();

                // Runs before the string and enumeration adjustments below, so bit fields receive
                // the access and initial value exactly as parsed.
                if (_dataTypeDescriptor is BitFieldsDescriptor)
                {
                    ((BitFieldsDescriptor) _dataTypeDescriptor).CreateParameterDescriptors(_namePrefix + _name, _access, _isHidden, _initialValue, _readSecurityLevel, _writeSecurityLevel, _nonVolatileGroupNumber, _bitFieldParameterDescriptors);
                }

                // Make a String read-only if it is declared with a max length of 0, i.e. "ReadOnly", regardless of the access attribute value.
                if (_dataTypeDescriptor is StringDescriptor && !((StringDescriptor) _dataTypeDescriptor).HasWriteCapacity)
                {
                    // This overrides whatever the Access attribute said.
                    _access = AccessType.ReadOnly;
                }

                if (_dataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    if (_minimum == null)
                    {
                        _minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
                    }

                    if (_maximum == null)
                    {
                        _maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
                    }

                    if (_initialValue != null)
                    {
                        // Replaces the stored initial value with its enumeration name from the
                        // descriptor's Enumeration.
                        _initialValue = new TextValue(((EnumeratedIntegerDescriptor) _dataTypeDescriptor).Enumeration.GetName(_initialValue));
                    }
                }

                // Built even when bit fields exist; the parent item is registered alongside its
                // fields.
                ParameterDescriptor parameterDescriptor = new ParameterDescriptor(_namePrefix + _name, _communicationProperties,
                                                                  _address, _access, _isHidden,
                                                                  _dataTypeDescriptor, _readSecurityLevel, _writeSecurityLevel,
                                                                  _initialValue, _minimum, _maximum, _expressionDescriptor,
                                                                  _units, _description, _nonVolatileGroupNumber);

                if (_dataTypeDescriptor is IArrayDescriptor)
                {
                    _arrayDescriptors.Add(parameterDescriptor.Name, parameterDescriptor);
                }
                else
                {
                    _parameterDescriptors.Add(parameterDescriptor.Name, parameterDescriptor);
                }

                foreach (ParameterDescriptor bitFieldParameterDescriptor in _bitFieldParameterDescriptors)
                {
                    _parameterDescriptors.Add(bitFieldParameterDescriptor.Name, bitFieldParameterDescriptor);
                }
            }
            catch (Exception exception)
            {
                // If Name was missing, _name is null and the message shows an empty name.
                Trace.WriteLine(String.Format("Error in Data Item element ({0}): {1}", _name, exception.Message), "SID Parser");
            }
        }

        private void ParseAttributes()
        {
            // Receives the hidden flag from AccessTypeFunctions.Parse, which is true only for the
            // deprecated hidden access names.
            bool accessVisible = false;
            bool masterVisibilityFlag = true; // default value
            bool hidden = false;

            foreach (XmlNode attributeNode in _dataItemNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    // XmlConvert.DecodeName reverses _xHHHH_ escapes. Doubling the dots then turns
                    // "Motor.Speed" into "Motor..Speed", so a literal dot can't be read as an
                    // array delimiter.
                    _name = XmlConvert.DecodeName(attributeNode.Value);
                    // Replace array name delimiter (".") with it's encoded value ("..").
                    _name = _name.Replace(".", "..");

                }
                else if (attributeNode.Name.Equals("Handle"))
                {
                    // Only the handle is set here. A later CommunicationProperties sub-element
                    // replaces this object entirely.
                    _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(attributeNode.Value), null, null);
                }
                else if (attributeNode.Name.Equals("Access"))
                {
                    // Attributes are read in document order, so if Access comes before Name the
                    // message context shows an empty name.
                    _access = AccessTypeFunctions.Parse(attributeNode, String.Format("Data Item ({0})", _name), out accessVisible);
                }
                else if (attributeNode.Name.Equals("UserVisible"))
                {
                    masterVisibilityFlag = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Hidden"))
                {
                    hidden = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Address"))
                {
                    _address = XmlConvert.ToUInt32(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected attribute ({0}) in Data Item ({1}) in SID file.", attributeNode.Name, _name), "SID Parser");
                }
            }
            // Any one source hides the item. For example, Access="HiddenRead" with
            // UserVisible="true" and no Hidden attribute still gives _isHidden = true.
            _isHidden = (accessVisible || !masterVisibilityFlag) || hidden;

            if (_name == null)
            {
                // Checked only after every attribute has been read, so Name may appear in any
                // position.
                throw new XmlException("Missing required attribute(s)");
            }
        }

        private void ParseDataType()
        {
            // A Data Item with no child nodes makes FirstChild null. The exception that follows is
            // logged by ParseDataItem and the item is skipped.
            if (_dataItemNode.FirstChild.Name.Equals("BitVector"))
            {
                // Expression elements are not read on this path, so a BitVector item's
                // _expressionDescriptor stays null and ParseSubElements skips any Expression it
                // finds.
                _dataTypeDescriptor = BitFieldsDescriptor.Parse(_dataItemNode.FirstChild, _enumerationDescriptors);
            }
            else
            {
                // The expression must be parsed first because DataTypeParser receives it.
                ParseExpressionDescriptor();
                _dataTypeDescriptor = new DataTypeParser(_schemaVersion, _enumerationDescriptors).ParseDataType(_dataItemNode.FirstChild, _expressionDescriptor, _nullTerminateMaxLengthStrings);
            }

            if (_dataTypeDescriptor == null)
            {
                throw new XmlException("Unsupported Data Type");
            }
        }

        private void ParseExpressionDescriptor()
        {
            // Scans the sub-elements after the data type. If there are several Expression
            // elements, the last one wins.
            for (int subElementNodeIndex = 1; subElementNodeIndex < _dataItemNode.ChildNodes.Count; subElementNodeIndex++)
            {
                var subElementNode = _dataItemNode.ChildNodes[subElementNodeIndex];
                if (subElementNode.Name.Equals("Expression"))
                {
                    _expressionDescriptor = new ExpressionDescriptor(_dataItemNode.ChildNodes[subElementNodeIndex]);
                }
            }
        }

        private void ParseSubElements()
        {
            // Cleared so that absent Minimum/Maximum elements leave null, which ParseDataItem
            // fills with defaults for enumerated types only.
            _minimum = null;
            _maximum = null;

            // Collects Security elements during the loop. Its levels are read once, after all
            // sub-elements.
            SecurityParser securityParser = new SecurityParser(String.Format("Data Item ({0})", _name));

            // Start with the second node since the first is always the data type node
            for (int subElementNodeIndex = 1; subElementNodeIndex < _dataItemNode.ChildNodes.Count; subElementNodeIndex++)
            {
                XmlNode subElementNode = _dataItemNode.ChildNodes[subElementNodeIndex];

                // Skip Expression, we already parsed it
                if (subElementNode.Name.Equals("Expression"))
                {
                    continue;
                }
                
                if (subElementNode.Name.Equals("InitialValue"))
                {
                    try
                    {
                        // An ArgumentException is only logged and leaves the initial value unset.
                        // Any other exception type aborts the whole item.
                        _initialValue = _dataTypeDescriptor.CreateValue(subElementNode.InnerText);
                    }
                    catch (ArgumentException)
                    {
                        Trace.WriteLine(String.Format("Invalid initial value in Data Item element ({0})", _name), "SID Parser");
                    }
                }
                else if (subElementNode.Name.Equals("CommunicationProperties"))
                {
                    // Replaces any properties created from the Handle attribute.
                    _communicationProperties = CommunicationProperties.Parse(subElementNode);
                }
                else if (subElementNode.Name.Equals("Minimum"))
                {
                    _minimum = RangeLimitDescriptor.Parse(subElementNode, _name, _dataTypeDescriptor);
                }
                else if (subElementNode.Name.Equals("Maximum"))
                {
                    _maximum = RangeLimitDescriptor.Parse(subElementNode, _name, _dataTypeDescriptor);
                }
                else if (subElementNode.Name.Equals("Units"))
                {
                    _units = subElementNode.InnerText;
                }
                else if (subElementNode.Name.Equals("Security"))
                {
                    securityParser.Parse(subElementNode);
                }
                else if (subElementNode.Name.Equals("Description"))
                {
                    _description = subElementNode.InnerText;
                }
                else if (subElementNode.Name.Equals("NonVolatileGroupId"))
                {
                    // A negative or non-numeric value throws and aborts the item.
                    _nonVolatileGroupNumber = XmlConvert.ToUInt32(subElementNode.InnerText);
                }
                else
                {
                    Trace.WriteLine(String.Format("Unsupported Element ({0}) found in Data Item ({1}) in SID file.", subElementNode.Name, _name), "SID Parser");
                }
            }

            if (_communicationProperties == null)
            {
                // Either the Handle attribute or a CommunicationProperties element must be
                // present.
                throw new XmlException("Missing required communication properties");
            }

            _readSecurityLevel = securityParser.ReadLevel;
            _writeSecurityLevel = securityParser.WriteLevel;
        }
    }
}
