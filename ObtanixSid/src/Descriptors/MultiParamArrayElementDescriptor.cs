/*
 * Describes one element of a multi-parameter array: its communication properties, its non-volatile
 * group id and an optional basic data type. An element is built from an XML node, from values or
 * from serialized data. Parse wraps the XML constructor and appends the result to a caller's list.
 * The XML constructor requires communication properties, from either a Handle attribute or a
 * CommunicationProperties child.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class MultiParamArrayElementDescriptor : ISerializable
    {
        private readonly CommunicationProperties _communicationProperties;
        private uint _nonVolatileGroupId;
        private IDataTypeDescriptor _dataTypeDescriptor;

        /// <summary>
        /// On FormatException nothing is added and the error is only traced, so a malformed element
        /// is skipped. XmlConvert raises FormatException for bad number text, which is caught here.
        /// Other exceptions, such as an overflowing number or a failed cast, reach the caller.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode arrayElementNode, ArrayList arrayElements)
        {
            try
            {
                arrayElements.Add(new MultiParamArrayElementDescriptor(schemaVersion, arrayElementNode));
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in MultiParamArrayElementDescriptor: " + e.Message);
            }
        }

        public MultiParamArrayElementDescriptor(int schemaVersion, XmlNode arrayElementNode)
        {
            // Parse out the element's XML attributes
            foreach (XmlNode node in arrayElementNode.Attributes)
            {
                // A Handle attribute creates properties carrying only the handle. Children are
                // read after attributes, so a CommunicationProperties child replaces them.
                if (node.Name.Equals("Handle"))
                {
                    _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(node.Value), null, null);
                }
                else
                {
                    // Unknown attributes are traced and ignored, not rejected.
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected attribute ({0}) in MultiParamArrayElement in SID file.", node.Name), "SID Parser");
                }
            }

            // Parse out the element's XML nodes
            foreach (XmlNode node in arrayElementNode.ChildNodes)
            {
                if (node.Name.Equals("NonVolatileGroupId"))
                {
                    // Stays 0 when this child is absent.
                    _nonVolatileGroupId = XmlConvert.ToUInt32(node.InnerText);
                }
                else if (node.Name.Equals("CommunicationProperties"))
                {
                    _communicationProperties = CommunicationProperties.Parse(node);
                }
                else if (node.Name.Equals("Float")
                    || node.Name.Equals("Integer"))
                {
                    // Float and Integer children are parsed by DataTypeParser. If several appear,
                    // the last one wins. The cast throws InvalidCastException when the result is
                    // not a basic data type.
                    var dataTypeParser = new DataTypeParser(schemaVersion, null);
                    _dataTypeDescriptor = (IBasicDataTypeDescriptor)dataTypeParser.ParseDataType(node, true);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected child node ({0}) in MultiParamArrayElement in SID file.", node.Name), "SID Parser");
                }                                                                
            }
		    

            // validate the parsed node: the communication properties are mandatory
            if (_communicationProperties == null)
            {
                // Checked after both loops, so either the attribute or the child satisfies it. The
                // data type may still be null.
                Trace.WriteLine(
                    string.Format(
                        "Missing CommunicationProperties in MultiParamArrayElement definition in SID file."), "SID Parser");
                throw new FormatException(
                    string.Format(
                        "Missing CommunicationProperties in MultiParamArrayElement definition in SID file."));
            }
        }

        public MultiParamArrayElementDescriptor(CommunicationProperties communicationProperties, uint nonVolatileGroupId, IDataTypeDescriptor dataTypeDescriptor)
        {
            _communicationProperties = communicationProperties;
            _nonVolatileGroupId = nonVolatileGroupId;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        protected MultiParamArrayElementDescriptor(SerializationInfo info, StreamingContext context)
        {
            // Data without this key stores only "_handle", and properties are rebuilt from that
            // handle alone. "_nonVolatileGroupId" is required in both cases.
            if (info.Exists("_communicationProperties"))
            {
                _communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties",
                                                                           typeof(CommunicationProperties));
            }
            else
            {
                _communicationProperties = new CommunicationProperties(info.GetUInt32("_handle"), null, null);
            }
            _dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("_dataTypeDescriptor", typeof(IDataTypeDescriptor));
            _nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_communicationProperties", _communicationProperties);
            info.AddValue("_dataTypeDescriptor", _dataTypeDescriptor);
            info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
        }

        /// <summary>
        /// An element with no data type, which the XML constructor may leave null, equals only
        /// another element with no data type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var descriptor = obj as MultiParamArrayElementDescriptor;
            if (descriptor == null)
            {
                return false;
            }
            // All three fields must match. The data type is compared with the static object.Equals
            // so that nulls are handled.
            return _communicationProperties.Equals(descriptor._communicationProperties)
                && object.Equals(_dataTypeDescriptor, descriptor._dataTypeDescriptor)
                && _nonVolatileGroupId.Equals(descriptor._nonVolatileGroupId);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public CommunicationProperties CommunicationProperties
        {
            get { return _communicationProperties; }
        }

        public IDataTypeDescriptor DataType
        {
            get { return _dataTypeDescriptor; }
        }

        public uint NonVolatileGroupId
        {
            get { return _nonVolatileGroupId; }
            // This is the only value that changes after construction. Equals uses it, so setting
            // it changes equality.
            set { _nonVolatileGroupId = value; }
        }


    }
}
