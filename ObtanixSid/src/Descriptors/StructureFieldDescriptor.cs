/*
 * Describes one field of a structure: its name, data type, optional range limits, units,
 * description and expression. The XML constructor reads the Name attribute, then any Expression
 * child, then the data type from the first child, and then the remaining children for limits,
 * units and description. The expression must exist before the data type is parsed, because it is
 * passed to the DataTypeParser. The limits are parsed against the finished data type. The other
 * constructors build a field directly and leave the limits to the Minimum and Maximum setters.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class StructureFieldDescriptor
    {
        private string _name;

        private string _description;

        private string _units;

        private RangeLimitDescriptor _minimum;

        private RangeLimitDescriptor _maximum;

        private IDataTypeDescriptor _dataTypeDescriptor;

        private ExpressionDescriptor _expressionDescriptor;

        /// <summary>
        /// The field node must have its data type element as the first child. Parse failures
        /// surface as FormatException for a missing name or XmlException for a missing data type.
        /// </summary>
        public StructureFieldDescriptor(XmlNode fieldNode, int schemaVersion, IDictionary enumerationDescriptors, bool nullTerminateMaxLengthStrings)
        {
            ParseAttributes(fieldNode);
            ParseSubElements(fieldNode, schemaVersion, enumerationDescriptors, nullTerminateMaxLengthStrings);
        }

        public StructureFieldDescriptor(string name, IDataTypeDescriptor dataTypeDescriptor, string units = null)
        {
            _name = name;
            _dataTypeDescriptor = dataTypeDescriptor;
            _units = units;
        }

        /// <summary>
        /// Copies only the bit field's name, data type and units; limits, description and
        /// expression stay null.
        /// </summary>
        public StructureFieldDescriptor(BitFieldDescriptor bitFieldDescriptor) : this(bitFieldDescriptor.Name, bitFieldDescriptor.DataTypeDescriptor, bitFieldDescriptor.Units)
        {
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public IDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                return _dataTypeDescriptor;
            }
        }

        public String Units
        {
            get
            {
                return _units;
            }
        }

        public RangeLimitDescriptor Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }

        public RangeLimitDescriptor Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
        }

        public ExpressionDescriptor ExpressionDescriptor
        {
            get
            {
                return _expressionDescriptor;
            }
        }

        /// <summary>
        /// Any attribute other than Name is traced and ignored. A missing Name is traced and then
        /// thrown as a FormatException.
        /// </summary>
        private void ParseAttributes(XmlNode fieldNode)
        {
            foreach (XmlNode node in fieldNode.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    _name = node.Value;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Unexpected attribute in Structure Field definition.", "SID Parser");
                }
            }

            if (_name == null)
            {
                Trace.WriteLine(
                    "Missing Name attribute in Field definition in Structure in SID file.",
                    "SID Parser");
                throw new FormatException(
                    "Missing Name attribute in Field definition in Structure in SID file.");
            }
        }

        /// <summary>
        /// The order matters. The expression is read first so the data type parser can use it, and
        /// the data type is parsed before the loop because Minimum and Maximum are parsed against
        /// it. The loop skips the first child, which is the data type. A repeated Minimum, Maximum,
        /// Units or Description element overwrites the earlier one.
        /// </summary>
        private void ParseSubElements(XmlNode fieldNode, int schemaVersion, IDictionary enumerationDescriptors, bool nullTerminateMaxLengthStrings)
        {
            ParseExpressionDescriptor(fieldNode);
            ParseDataType(fieldNode.FirstChild, schemaVersion, enumerationDescriptors, nullTerminateMaxLengthStrings);

            for (var index = 1; index < fieldNode.ChildNodes.Count; index++)
            {
                if (fieldNode.ChildNodes[index].Name.Equals("Minimum"))
                {
                    _minimum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[index], _name, _dataTypeDescriptor);
                }
                else if (fieldNode.ChildNodes[index].Name.Equals("Maximum"))
                {
                    _maximum = RangeLimitDescriptor.Parse(fieldNode.ChildNodes[index], _name, _dataTypeDescriptor);
                }
                else if (fieldNode.ChildNodes[index].Name.Equals("Units"))
                {
                    _units = fieldNode.ChildNodes[index].InnerText;
                }
                else if (fieldNode.ChildNodes[index].Name.Equals("Description"))
                {
                    _description = fieldNode.ChildNodes[index].InnerText;
                }
                else
                {
                    Trace.WriteLine(String.Format("Unsupported Element ({0}) found in Structure Field ({1}) in SID file.", fieldNode.ChildNodes[index].Name, Name), "SID Parser");
                }
            }
        }

        private void ParseDataType(XmlNode dataTypeNode, int schemaVersion, IDictionary enumerationDescriptors, bool nullTerminateMaxLengthStrings)
        {
            _dataTypeDescriptor = new DataTypeParser(schemaVersion, enumerationDescriptors).ParseDataType(dataTypeNode, _expressionDescriptor, nullTerminateMaxLengthStrings);
            if (_dataTypeDescriptor == null)
            {
                throw new XmlException(String.Format("Missing required data type element in Structure Field ({0}) in SID file.", Name));
            }
        }

        /// <summary>
        /// Scans from the second child, since the first is the data type. If several Expression
        /// elements appear, the last one is kept; with none, the expression stays null.
        /// </summary>
        private void ParseExpressionDescriptor(XmlNode fieldNode)
        {
            for (var index = 1; index < fieldNode.ChildNodes.Count; index++)
            {
                if (fieldNode.ChildNodes[index].Name.Equals("Expression"))
                {
                    _expressionDescriptor = new ExpressionDescriptor(fieldNode.ChildNodes[index]);
                }
            }
        }

        /// <summary>
        /// All seven fields take part, compared with object.Equals, so null values on both sides
        /// count as equal.
        /// </summary>
        public override bool Equals(Object other)
        {

            var otherStructureFieldDescriptor = other as StructureFieldDescriptor;

            if (otherStructureFieldDescriptor == null)
            {
                return false;
            }

            return Equals(_name, otherStructureFieldDescriptor._name) &&
            Equals(_dataTypeDescriptor, otherStructureFieldDescriptor._dataTypeDescriptor) &&
            Equals(_minimum, otherStructureFieldDescriptor._minimum) &&
            Equals(_maximum, otherStructureFieldDescriptor._maximum) &&
            Equals(_units, otherStructureFieldDescriptor._units) &&
            Equals(_description, otherStructureFieldDescriptor._description) &&
            Equals(_expressionDescriptor, otherStructureFieldDescriptor._expressionDescriptor);
        }

        /// <summary>
        /// Hashing by name alone stays consistent with Equals, because equal descriptors always
        /// have equal names.
        /// </summary>
        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }
    }
}
