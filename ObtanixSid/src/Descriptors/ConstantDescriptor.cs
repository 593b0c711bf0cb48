/*
 * Reads one Constant element from a SID file into a name, a data type, a value text and optional
 * units and description. Parse builds the descriptor and adds it to a caller's dictionary keyed by
 * its ParameterName. The constructor runs three steps in order: attributes give the name, the
 * child elements after the first give value, units and description, and the first child is handed
 * to DataTypeParser as the data type. Any failure is traced with the constant's name, when known,
 * and rethrown.
 */
using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;


namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// Represents a constant defined in the SID file
	/// </summary>
	public class ConstantDescriptor
	{
        private ParameterName _name;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private string _value;
        private string _units;
        private string _description;

        /// <summary>
        /// Only FormatException is caught and traced, leaving the dictionary unchanged. The
        /// XmlException thrown for a missing name, value or data type, and the exception
        /// IDictionary.Add raises for a name already present, reach the caller.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode constantNode, IDictionary constantDescriptors, string namePrefix) {
            try {
                ConstantDescriptor constantDescriptor = new ConstantDescriptor(schemaVersion, constantNode, namePrefix);
                constantDescriptors.Add(constantDescriptor.Name, constantDescriptor);
            } catch (FormatException exception) {
                Trace.WriteLine("FormatException in ConstantDescriptor: " + exception.Message);
            }
        }

        public ConstantDescriptor(int schemaVersion,XmlNode constantNode,string namePrefix)
		{
            try
            {
                // ParseAttributes must run first, because the later steps and the error trace use
                // _name in their messages.
                ParseAttributes(constantNode,namePrefix);
                ParseSubElements(constantNode);
                ParseDataType(schemaVersion,constantNode);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error in Constant element ({0}): {1}", _name == null ? string.Empty : _name.DisplayName, e.Message), "SID Parser");
                throw e;
            }
		}

        private void ParseAttributes(XmlNode constantNode, string namePrefix)
        {
            foreach(XmlNode attribute in constantNode.Attributes)
            {
                if(attribute.Name.Equals("Name"))
                {
                    // The Name value is XML-decoded, then each dot in it is doubled before the
                    // prefix is added. For example, prefix "P." and name "A.B" give "P.A..B", so
                    // the prefix's own dot stays single.
                    string encodedName = XmlConvert.DecodeName(attribute.Value); // Undo encoding of the name
                    // Add dots to Structure Item names in the name if they exist
                    encodedName = encodedName.Replace(".", "..");
                    _name = new ParameterName(namePrefix + encodedName);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Constant {1} in SID file.",attribute.Name,_name == null?string.Empty:_name.DisplayName),"SID Parser");
                }
            }
            if(_name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        private void ParseSubElements(XmlNode constantNode)
        {
            // Starts at index 1 because the first child is the data-type element read by
            // ParseDataType. A repeated Value, Units or Description element overwrites the earlier
            // one.
            for(int i=1;i<constantNode.ChildNodes.Count;i++)
            {
                if(constantNode.ChildNodes[i].Name.Equals("Value"))
                {
                    _value = constantNode.ChildNodes[i].InnerText;
                }
                else if(constantNode.ChildNodes[i].Name.Equals("Units"))
                {
                    _units = constantNode.ChildNodes[i].InnerText;
                }
                else if(constantNode.ChildNodes[i].Name.Equals("Description"))
                {
                    _description = constantNode.ChildNodes[i].InnerText;
                }
                else
                {
                    // _name is non-null here, since ParseAttributes throws when no Name attribute
                    // was found.
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Constant ({1}) in SID file.",constantNode.ChildNodes[i].Name,_name.DisplayName),"SID Parser");
                }
            }
            // Units and Description may stay null, but a Value child is required.
            if(_value == null)
            {
                throw new XmlException("Missing required value for Constant");
            }
        }

        private void ParseDataType(int schemaVersion,XmlNode constantNode)
        {
            DataTypeParser parser = new DataTypeParser(schemaVersion,null);
            // A null result means the first child was not a data type the parser recognises, and
            // the constant is rejected.
            _dataTypeDescriptor = parser.ParseDataType(constantNode.FirstChild,true);
            if (_dataTypeDescriptor == null)
            {
                throw new XmlException("Unsupported Data Type");
            }
        }

        /// <summary>
        /// Only reads. Cannot change.
        /// </summary>
        public ParameterName Name { get { return _name; } }

        public IDataTypeDescriptor DataTypeDescriptor { get { return _dataTypeDescriptor; } }

        public string Value { get { return _value; } }

        /// <summary>
        /// Reads and Writes.
        /// </summary>
        public string Units {
            // Units is the only member that can be changed after construction.
            get { return _units; }
            set { _units = value; }
        }

        public string Description { get { return _description; } }
	}
}
