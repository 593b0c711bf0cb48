using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Holds the root attributes of a SID file; construction throws XmlException unless schema
    /// location, identifier and specification are present.
    /// </summary>
    public class SidAttributesDescriptor
    {
        /// <summary>
        /// Defaults apply when the attribute is absent: 32-bit handles, most significant byte
        /// first, null-terminated max-length strings.
        /// </summary>
        private readonly int _handleSize = 32;
        private readonly bool _isMostSignificantByteFirst = true;
        private readonly bool _nullTerminateMaxLengthString = true;
        private readonly string _specification;
        private readonly int _schemaVersion;
        private readonly string _appDescription;
        private readonly ApplicationIdentifier _identifier;
        private readonly uint? _identifierAddress;
        private readonly int _sidSpecVersion;
        private bool _strictSpecificationCompatibility;

        /// <summary>
        /// Initializes a new instance of the <see cref="SidAttributesDescriptor"/> class based on the values
        /// in the given sidAttributeNode.
        /// </summary>
        /// <param name="sidAttributeNode">The xml <see cref="XmlNode"/> that describes this object.
        /// The node must be an "Attributes" node from a SID Xml file</param>
        public SidAttributesDescriptor(XmlNode sidAttributeNode)
        {
            string sidSchema = null;
            
            foreach (XmlNode attributeNode in sidAttributeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Specification"))
                {
                    _specification = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("xsi:noNamespaceSchemaLocation"))
                {
                    sidSchema = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Identifier"))
                {
                    _identifier = ApplicationIdentifier.CreateFromSidFile(attributeNode.Value, ".sid");
                }
                else if (attributeNode.Name.Equals("IdentifierAddress"))
                {
                    _identifierAddress = XmlConvert.ToUInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("ApplicationDescription"))
                {
                    _appDescription = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Version"))
                {
                    _sidSpecVersion = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("HandleSize"))
                {
                    // Any HandleSize value other than exactly "32bit" gives 40, including
                    // misspellings.
                    _handleSize = attributeNode.Value.Equals("32bit") ? 32 : 40;
                }
                else if (attributeNode.Name.Equals("IsMostSignificantByteFirst"))
                {
                    _isMostSignificantByteFirst = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("StrictSpecificationCompatibility"))
                {
                    _strictSpecificationCompatibility = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("NullTerminateMaxLengthStrings"))
                {
                    _nullTerminateMaxLengthString = XmlConvert.ToBoolean(attributeNode.Value);
                }
            }

            // The schema location is required because the schema version, which changes string
            // size rules, is derived from it.
            if (string.IsNullOrEmpty(sidSchema))
            {
                throw new XmlException("Invalid SID file. Unsupported schema version.");
            }
            _schemaVersion = ParseSchemaVersion(sidSchema);

            // A default-constructed identifier counts as missing, as does an absent one.
            if (_identifier == null || _identifier.Equals(new ApplicationIdentifier()))
            {
                throw new XmlException("Missing SID Identifier in SID file.");
            }

            if (string.IsNullOrEmpty(_specification))
            {
                throw new XmlException("Invalid SID file; missing specification.");
            }
            
            // When no description is given the identifier text is used, so ApplicationDescription
            // is never empty after construction.
            if (string.IsNullOrEmpty(_appDescription))
            {
                _appDescription = _identifier.ToString();
            }
        }

        #region Properties

        /// <summary>
        /// Gets the main revision field of the specification.
        /// </summary>
        public string Specification
        {
            get { return _specification; }
        }

        /// <summary>
        /// Gets the sub revision field of the specification.
        /// </summary>
        public int SchemaVersion
        {
            get { return _schemaVersion; }
        }

        /// <summary>
        /// Gets the description of the application.
        /// </summary>
        public string ApplicationDescription
        {
            get { return _appDescription; }
        }

        /// <summary>
        /// Gets the identifier of the application of type <see cref="ApplicationIdentifier"/>.
        /// </summary>
        public ApplicationIdentifier Identifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// Gets the address that contains the identifier of the application.
        /// </summary>
        public uint? IdentifierAddress
        {
            get { return _identifierAddress; }
        }

        /// <summary>
        /// Gets the handle size (bits).
        /// </summary>
        public int HandleSize
        {
            get { return _handleSize; }
        }

        /// <summary>
        /// Gets the SID specification version.
        /// </summary>
        public int SidSpecVersion
        {
            get { return _sidSpecVersion; }
        }

        /// <summary>
        /// Gets a value indicating whether or not data arrays are transfered
        /// most significant byte first (big endian).
        /// </summary>
        public bool IsMostSignificantByteFirst
        {
            get { return _isMostSignificantByteFirst; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not a data parser should
        /// strictly follow this specification. False is preferable, as it will
        /// allow the display of data that can be explained through the SID,
        /// but will not be found in protocol.
        /// </summary>
        public bool StrictSpecificationCompatibility 
        {
            get { return _strictSpecificationCompatibility; }
            set { _strictSpecificationCompatibility = value; }
        }

        /// <summary>
        /// Gets a value indicating whether to null terminate max length strings.
        /// </summary>
        /// <value>
        /// It is a good idea to migrate away from storing the null terminator in the max size.
        /// </value>
        public bool NullTerminateMaxLengthString
        {
            get { return _nullTerminateMaxLengthString; }
        }

        #endregion

        #region Overloads

        public override bool Equals(object obj)
        {
            var attrs = obj as SidAttributesDescriptor;
            // StrictSpecificationCompatibility is settable and left out of equality and hashing,
            // so toggling it does not change either.
            return attrs != null &&
                   _specification.Equals(attrs._specification) &&
                   _schemaVersion.Equals(attrs._schemaVersion) &&
                   _appDescription.Equals(attrs._appDescription) &&
                   _identifier.Equals(attrs._identifier) &&
                   _identifierAddress == attrs._identifierAddress &&
                   _handleSize == attrs._handleSize &&
                   _sidSpecVersion == attrs._sidSpecVersion &&
                   _isMostSignificantByteFirst == attrs._isMostSignificantByteFirst &&
                   NullTerminateMaxLengthString == attrs.NullTerminateMaxLengthString;

        }

        public override int GetHashCode()
        {
            return _specification.GetHashCode() ^
                   _schemaVersion.GetHashCode() ^
                   _appDescription.GetHashCode() ^
                   _identifier.GetHashCode() ^
                   _identifierAddress.GetHashCode() ^
                   _handleSize.GetHashCode() ^
                   _sidSpecVersion.GetHashCode() ^
                   _isMostSignificantByteFirst.GetHashCode() ^
                   NullTerminateMaxLengthString.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Takes the number from a name such as "Sid22.xsd", giving 22; a name that does not match
        /// yields an empty group and int.Parse throws FormatException.
        /// </summary>
        static int ParseSchemaVersion(string sidSchema)
        {
            return int.Parse(Regex.Match(sidSchema, @"^Sid(\d+)\.xsd$").Groups[1].Value);
        }
    }
}
