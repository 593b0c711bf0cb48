/*
 * Holds an application's optional Servlink handle, CANopen multiplexor and XCP address, each an
 * unsigned 32-bit value that may be absent, and moves them between SID XML and memory. Reading
 * goes through Parse or the XmlNode constructor. These scan child elements by name and require at
 * least one of the three values. Writing goes through InsertIntoSid for a DOM document or Write
 * for a streaming writer. Both emit only the values that are set, in the order Servlink, CANopen,
 * XCP. Instances expose the values read-only and compare them by value.
 */
using System;
using System.Xml;
using System.Diagnostics;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors {
    /// <summary>
    /// Describes protocol-specific communication protocol for an application.
    /// </summary>
    [Serializable]
    public class CommunicationProperties
    {
        /// <summary>
        /// Null means the element was absent from the SID. Any combination may be set, but the XML
        /// constructor rejects the case where all three are null.
        /// </summary>
        private uint? _servlinkHandle;
        private uint? _canOpenMultiplexor;
        private uint? _xcpAddress;

        /// <summary>
        /// Builds an instance with all three values set to zero, so InsertIntoSid and Write would
        /// emit all three child elements.
        /// </summary>
        public static CommunicationProperties TestCommunicationProperties() {
            return new CommunicationProperties(0,0,0);
        }
        /// <summary>
        /// Returns null instead of throwing when the node has none of the three values or a number
        /// cannot be read by XmlConvert. An OverflowException from a value above 4294967295 is not
        /// caught and reaches the caller.
        /// </summary>
        public static CommunicationProperties Parse(XmlNode communicationPropertiesNode) {
            try {
                return new CommunicationProperties(communicationPropertiesNode);
            }
            catch(FormatException e) {
                Trace.WriteLine("FormatException in CommunicationProperties: " + e.Message);
                return null;
            }
        }

        private CommunicationProperties() { }

        public CommunicationProperties(XmlNode communicationPropertiesNode)
        {
            // Unknown elements and attributes are only traced, not rejected. If an element such as
            // Servlink appears twice, the later Handle overwrites the earlier one.
            foreach(XmlNode childNode in communicationPropertiesNode.ChildNodes)
            {
                if(childNode.Name.Equals("Servlink"))
                {
                    foreach(XmlNode attribute in childNode.Attributes)
                    {
                        if(attribute.Name.Equals("Handle")) {
                            // XmlConvert.ToUInt32 expects an invariant decimal integer such as
                            // "5". Text like "0x5" raises FormatException, which Parse turns into
                            // a null result.
                            _servlinkHandle = XmlConvert.ToUInt32(attribute.Value);
                        }
                        else {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Servlink in SID file.",attribute.Name),"SID Parser");
                        }
                    }
                }
                else if (childNode.Name.Equals("CANopen")) {
                    foreach(XmlNode attribute in childNode.Attributes) {
                        if(attribute.Name.Equals("Multiplexor")) {
                            _canOpenMultiplexor = XmlConvert.ToUInt32(attribute.Value);
                        }
                        else {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in CANopen in SID file.",attribute.Name),"SID Parser");
                        }
                    }
                }
                else if (childNode.Name.Equals("XCP")) {
                    foreach(XmlNode attribute in childNode.Attributes) {
                        if(attribute.Name.Equals("Address")) {
                            _xcpAddress = XmlConvert.ToUInt32(attribute.Value);
                        }
                        else {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in XCP in SID file.",attribute.Name),"SID Parser");
                        }
                    }
                }
                else {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in CommunicationProperties in SID file.",childNode.Name),"SID Parser");
                }
            }
            // At least one protocol value must be present. For example, an empty
            // CommunicationProperties element, or one whose only child is an XCP element without
            // an Address attribute, fails here.
            if(!_servlinkHandle.HasValue && !_canOpenMultiplexor.HasValue && !_xcpAddress.HasValue) {
                throw new FormatException("Missing required communication properties");
            }
        }
        /// <summary>
        /// Unlike the XML constructor, this one accepts all three values as null.
        /// </summary>
        public CommunicationProperties(uint? servlinkHandle, uint? canOpenMultiplexor = null, uint? xcpAddress = null) {
            _servlinkHandle = servlinkHandle;
            _canOpenMultiplexor = canOpenMultiplexor;
            _xcpAddress = xcpAddress;
        }
        /// <summary>
        /// Creates the element through the given document, attaches it under parentNode and returns
        /// it. The child layout is the one the XML constructor reads, so the element parses back to
        /// an equal instance whenever at least one value is set.
        /// </summary>
        public XmlElement InsertIntoSid(XmlDocument sid, XmlElement parentNode) {
            XmlElement communicationProperties = sid.CreateElement("CommunicationProperties");
            
            if(_servlinkHandle.HasValue) {
                XmlElement servlink = sid.CreateElement("Servlink");
                servlink.SetAttribute("Handle",XmlConvert.ToString(_servlinkHandle.Value));
                communicationProperties.AppendChild(servlink);
            }
            if(_canOpenMultiplexor.HasValue) {
                XmlElement canOpen = sid.CreateElement("CANopen");
                canOpen.SetAttribute("Multiplexor",XmlConvert.ToString(_canOpenMultiplexor.Value));
                communicationProperties.AppendChild(canOpen);
            }
            if(_xcpAddress.HasValue) {
                XmlElement xcp = sid.CreateElement("XCP");
                xcp.SetAttribute("Address",XmlConvert.ToString(_xcpAddress.Value));
                communicationProperties.AppendChild(xcp);
            }
            parentNode.AppendChild(communicationProperties);
            return communicationProperties;
        }
        public void Write(XmlTextWriter fileWriter) {
            Write("CommunicationProperties",fileWriter);
        }
        /// <summary>
        /// Streams the same layout as InsertIntoSid but lets the caller choose the wrapper element
        /// name. Start and end elements are balanced here, so the writer is left at the same
        /// nesting depth it had on entry.
        /// </summary>
        public void Write(string elementName, XmlTextWriter fileWriter) {
            fileWriter.WriteStartElement(elementName);
            if(_servlinkHandle.HasValue) {
                fileWriter.WriteStartElement("Servlink");
                fileWriter.WriteAttributeString("Handle",XmlConvert.ToString(_servlinkHandle.Value));
                fileWriter.WriteEndElement();
            }
            if(_canOpenMultiplexor.HasValue) {
                fileWriter.WriteStartElement("CANopen");
                fileWriter.WriteAttributeString("Multiplexor",XmlConvert.ToString(_canOpenMultiplexor.Value));
                fileWriter.WriteEndElement();
            }
            if(_xcpAddress.HasValue) {
                fileWriter.WriteStartElement("XCP");
                fileWriter.WriteAttributeString("Address",XmlConvert.ToString(_xcpAddress.Value));
                fileWriter.WriteEndElement();
            }
            fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads only. Cannot change. 
        /// </summary>
        public uint? ServlinkHandle {
            get { return _servlinkHandle; }
        }
        /// <summary>
        /// Reads only. Cannot change.
        /// </summary>
        public uint? CANopenMultiplexor {
            get { return _canOpenMultiplexor; }
        }

        /// <summary>
        /// Reads only. Cannot change.
        /// </summary>
        public uint? XcpAddress 
        {
            get { return _xcpAddress; }
        }

        /// <summary>
        /// Compares all three nullable values. Two nulls are equal, and a null never equals a set
        /// value, including zero.
        /// </summary>
        public override bool Equals(object other)
        {
            CommunicationProperties languages = other as CommunicationProperties;
            if(languages != null)
            {
                return _servlinkHandle == languages._servlinkHandle && _canOpenMultiplexor == languages._canOpenMultiplexor && _xcpAddress == languages._xcpAddress;
            }
            return false;
        }
        /// <summary>
        /// Produces for example "Servlink Handle: 3; CanOpen Multiplexor: 7" when both are set,
        /// only one part when one is set, and an empty string when neither is set.
        /// </summary>
        public override string ToString() {
            string result = string.Empty;
            if(_servlinkHandle.HasValue) {
                result = "Servlink Handle: " + _servlinkHandle;
            }
            if(_canOpenMultiplexor.HasValue) {
                if(_servlinkHandle.HasValue) {
                    result += "; ";
                }
                result += "CanOpen Multiplexor: " + _canOpenMultiplexor;
            }
            return result;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
