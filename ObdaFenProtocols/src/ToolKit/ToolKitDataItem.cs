using System;
using System.Linq;
using System.Text;
using System.Xml;
using ObdaFen.Common.Data;
using ObdaFen.Common.Enumerations;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing a ToolKit data item.
    /// </summary>
    public sealed class ToolKitDataItem : IDataSource
    {
        #region Public Read Only Fields

        /// <summary>
        /// Gets the <see cref="ToolKitAccess"/> of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public ToolKitAccess Access
        {
            get
            {
                return mAccess;
            }
        }

        /// <summary>
        /// Gets the <see cref="ToolKitCommunicationProperties"/> of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public ToolKitCommunicationProperties CommunicationProperties
        {
            get
            {
                return mCommunicationProperties;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataSourceDataType"/> of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public DataSourceDataType DataType
        {
            get
            {
                return mDataType;
            }
        }

        /// <summary>
        /// Gets the <see cref="ToolKitExpression"/> of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public IDataSourceExpression Expression
        {
            get
            {
                return mExpression;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the <see cref="ToolKitDataItem"/> class is hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return mIsHidden;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataSourceDimensions"/> of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public DataSourceDimensions Dimensions
        {
            get
            {
                return mDimensions;
            }
        }

        /// <summary>
        /// Gets the units of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public string Units
        {
            get
            {
                return mUnits;
            }
        }

        /// <summary>
        /// Gets the description of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        public string Description
        {
            get
            {
                return mDescription;
            }
        }

        #endregion

        #region Private Fields

        private IDataSourceFolder mFolder;

        private readonly DataSourceDataType mDataType;

        private readonly ToolKitAccess mAccess;

        private readonly bool mIsHidden;

        private readonly string mShortName;

        private string mFullName;

        private string mQualifiedName;

        private readonly DataSourceDimensions mDimensions;

        private readonly bool mIsReadOnly;

        private readonly DataSourceAddress mOfflineAddress;

        private readonly DataSourceAddress mOnlineAddress;

        private readonly string mEnumerationReference;

        private readonly ToolKitCommunicationProperties mCommunicationProperties;

        private readonly string mUnits;

        private readonly string mDescription;

        private readonly string mInitialValue;

        private readonly DataSourceSecurity mReadSecurity;

        private readonly DataSourceSecurity mWriteSecurity;

        private readonly ToolKitExpression mExpression;

        private readonly DataSourceValue mMinimum;

        private readonly DataSourceValue mMaximum;

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Reads <see cref="ToolKitDataItem"/> data from a valid XML reader.
        /// </summary>
        /// <param name="reader">The valid <see cref="XmlReader"/>.</param>
        /// <returns>Returns the read <see cref="ToolKitDataItem"/>.</returns>
        /// <exception cref="XmlException">Throws a <see cref="XmlException"/> if the valid parse of the <see cref="XmlReader"/> fails.</exception>
        public static ToolKitDataItem ReadFromXml(XmlReader reader)
        {
            var nameAttribut = default(string);
            var hiddenAttribute = default(bool);
            var accessAttribute = default(ToolKitAccess);
            var addressAttribute = default(DataSourceAddress);
            var addressAttributeValue = default(uint);
            var datatype = default(DataSourceDataType);
            var dimensions = default(DataSourceDimensions);
            var enumeration = default(string);
            var units = default(string);
            var communicationProperties = default(ToolKitCommunicationProperties);
            var initialValue = default(string);
            var operation = default(DataSourceSecurityType);
            var levelValue = default(int);
            // Read and write security stay None unless a Security child names that operation; a
            // later Security element for the same operation replaces the earlier one.
            var readSecurity = DataSourceSecurity.None;
            var writeSecurity = DataSourceSecurity.None;
            var description = default(string);
            var expression = default(ToolKitExpression);
            var minimum = default(DataSourceValue);
            var maximum = default(DataSourceValue);

            // Continue to get DataItem sub tree.
            using (var subReader = reader.ReadSubtree())
            {
                // The first Read on a fresh subtree reader positions it on the root, here the
                // DataItem element itself.
                subReader.Read();

                // Verify node is DataItem.
                if (subReader.NodeType != XmlNodeType.Element || subReader.Name != "DataItem")
                {
                    throw new XmlException(String.Format("Invalid element node for {0} type.", "ToolKitDataItem"));
                }

                // Get name, hidden, access, and address.
                nameAttribut = subReader.GetAttribute("Name");
                // Name is the only required attribute; it also ends up as the short name that the
                // qualified and full names are built from.
                if (String.IsNullOrEmpty(nameAttribut))
                {
                    throw new XmlException("Missing or invalid Name attribute of ToolKitDataItem node");
                }

                // A missing or unparsable Access falls back to ReadOnly, which the constructor in
                // turn turns into a read-only item; Enum.TryParse here is case-sensitive.
                if (!Enum.TryParse(subReader.GetAttribute("Access"), out accessAttribute))
                {
                    accessAttribute = ToolKitAccess.ReadOnly;
                }

                // Hidden defaults to false, but the constructor still hides DeviceOnlyWrite items
                // whatever this says.
                if (!Boolean.TryParse(subReader.GetAttribute("Hidden"), out hiddenAttribute))
                {
                    hiddenAttribute = false;
                }

                // A missing, non-numeric, negative or over-32-bit Address gives a default
                // DataSourceAddress instead of failing the item.
                if (!UInt32.TryParse(subReader.GetAttribute("Address"), out addressAttributeValue))
                {
                    addressAttribute = new DataSourceAddress();
                }
                else
                {
                    addressAttribute = new DataSourceAddress(addressAttributeValue);
                }

                // Move to next node...should be data type.
                reader.Read();

                // Get size of the array, if no array, size is 1.  Get the data type.
                if (!TryParseDataTypeAndSize(reader, out datatype, out dimensions, out enumeration))
                {
                    // The type element (or an Array wrapping it) must be the first child; any
                    // other first child ends the parse here.
                    throw new XmlException("Invalid, missing, or sequence order error with DataType/Size of DataItem element");
                }

                // Get the rest of the properties.
                bool advanced;
                do
                {
                    // ReadInnerXml already moves the reader past the element it reads, so the
                    // loop then goes on without another Read.
                    advanced = false;
                    // Get element properties.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Each known child is handled by name; elements that match none of the
                        // names below are passed over by the loop's Read without error.
                        if (reader.Name == "CommunicationProperties")
                        {
                            // Get communications properties.
                            if (!TryParseCommunicationProperties(reader, out communicationProperties))
                            {
                                throw new XmlException(String.Format("Invalid CommunicationProperties child of DataItem element '{0}'.", nameAttribut));
                            }
                        }

                        if (reader.Name == "Units")
                        {
                            // Units, InitialValue and Description are taken as inner XML, so any
                            // child markup is kept as text instead of being rejected.
                            units = reader.ReadInnerXml();
                            advanced = true;
                        }
                        else if (reader.Name == "InitialValue")
                        {
                            initialValue = reader.ReadInnerXml();
                            advanced = true;
                        }
                        else if (reader.Name == "Security")
                        {
                            // Operation and Level are both required; a Security element missing
                            // either one fails the whole DataItem.
                            if (!Enum.TryParse(reader.GetAttribute("Operation"), out operation))
                            {
                                throw new XmlException(String.Format("Invalid operation attribute in child Security element of DataItem element '{0}'.", nameAttribut));
                            }

                            if (!Int32.TryParse(reader.GetAttribute("Level"), out levelValue))
                            {
                                throw new XmlException(String.Format("Invalid level attribute in child Security element of DataItem element '{0}'.", nameAttribut));
                            }

                            // Operations other than Read and Write parse without error but are not
                            // kept.
                            switch (operation)
                            {
                                case DataSourceSecurityType.Read:
                                    readSecurity = new DataSourceSecurity(operation, levelValue);
                                    break;

                                case DataSourceSecurityType.Write:
                                    writeSecurity = new DataSourceSecurity(operation, levelValue);
                                    break;
                            }
                        }
                        else if (reader.Name == "Description")
                        {
                            description = reader.ReadInnerXml();
                            advanced = true;
                        }
                        else if (reader.Name == "Expression")
                        {
                            // Create expression object.
                            if (!ToolKitExpression.TryParseExpressionText(reader.ReadInnerXml(), out expression))
                            {
                                // The text must be either "gain offset" or "reference gain
                                // offset"; anything else fails the item.
                                throw new XmlException(String.Format("Invalid expression value of DataItem '{0}'.", nameAttribut));
                            }
                            advanced = true;
                        }
                        else if (reader.Name == "Minimum")
                        {
                            // Read minimum.
                            if (!TryParseRange(reader, datatype, out minimum))
                            {
                                // The range is converted with the data type read earlier, which is
                                // why the type element has to come first.
                                throw new XmlException(String.Format("Invalid Minimum value of DataItem '{0}'.", nameAttribut));
                            }
                        }
                        else if (reader.Name == "Maximum")
                        {
                            // Read maximum.
                            if (!TryParseRange(reader, datatype, out maximum))
                            {
                                throw new XmlException(String.Format("Invalid Maximum value of DataItem '{0}'.", nameAttribut));
                            }
                        }
                    }

                    // Just get out of here when hit DataItem end tag.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DataItem")
                    {
                        // Only the DataItem end tag produces an item; optional parts that never
                        // appeared stay null, and input that ends first falls through to the throw
                        // below.
                        return new ToolKitDataItem(nameAttribut, accessAttribute, hiddenAttribute, datatype, dimensions, enumeration,
                            addressAttribute, communicationProperties, readSecurity, writeSecurity, expression, initialValue, minimum, maximum, units, description);
                    }
                }
                while (advanced || reader.Read());
            }

            // Didn't hit the case where could create object and never parse unknown.
            throw new XmlException(String.Format("Unknown parse error of DataItem element '{0}'.", nameAttribut));
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Reads the type element the reader is on, possibly wrapped in Array. Scalars get
        /// dimensions (1, 1, 1); an Array's Size becomes the column count; strings use MaximumSize
        /// instead. Returns false only when the node is not a known type element, while bad
        /// attributes on a known one throw.
        /// </summary>
        private static bool TryParseDataTypeAndSize(XmlReader reader, out DataSourceDataType datatype, out DataSourceDimensions dimensions, out string enumerationReference)
        {
            var typeSize = default(int);
            var rows = 1;
            var columns = 1;
            var dims = 1;
            var isSigned = default(bool);
            var subReader = reader;

            // For an Array the type element is its first child, so the subtree reader steps from
            // Array onto it. Example: Array Size 4 around Integer Size 16 gives dimensions (1, 4,
            // 1).
            if (reader.Name == "Array")
            {
                // Get size attribute of array.
                subReader = reader.ReadSubtree();
                subReader.Read();
                if (!int.TryParse(subReader.GetAttribute("Size"), out columns))
                {
                    throw new XmlException("Invalid or missing Size attribute of Array element.");
                }

                subReader.Read();
            }

            // Get data type and size.
            if (subReader.NodeType == XmlNodeType.Element)
            {
                if (subReader.Name == "Integer")
                {
                    if (!int.TryParse(subReader.GetAttribute("Size"), out typeSize))
                    {
                        throw new XmlException("Invalid or missing Size attribute of Integer element.");
                    }

                    // IsSigned is optional and defaults to true, so an Integer without it is
                    // signed.
                    if (!bool.TryParse(subReader.GetAttribute("IsSigned"), out isSigned))
                    {
                        isSigned = true;
                    }

                    // Only 8, 16 and 32 bit integers are accepted, e.g. Size 16 with IsSigned
                    // false gives UnsignedShort; any other size throws.
                    switch (typeSize)
                    {
                        case 8:
                            datatype = isSigned ? DataSourceDataType.SignedChar : DataSourceDataType.UnsignedChar;
                            break;

                        case 16:
                            datatype = isSigned ? DataSourceDataType.SignedShort : DataSourceDataType.UnsignedShort;
                            break;

                        case 32:
                            datatype = isSigned ? DataSourceDataType.SignedInteger : DataSourceDataType.UnsignedInteger;
                            break;

                        default:
                            throw new XmlException(String.Format("Invalid Integer size attribute '{0}'.", typeSize));
                    }

                    // Enumeration is optional and is null when absent.
                    enumerationReference = subReader.GetAttribute("Enumeration");

                    // Create DataSourceDimensions and return true.
                    dimensions = new DataSourceDimensions(dims, columns, rows);
                    return true;
                }

                // Get data type and size.
                if (subReader.Name == "Float")
                {
                    // Precision is required and compared case-sensitively; anything other than
                    // Single or Double throws.
                    switch (subReader.GetAttribute("Precision"))
                    {
                        case "Single":
                            datatype = DataSourceDataType.Float;
                            break;

                        case "Double":
                            datatype = DataSourceDataType.Double;
                            break;

                        default:
                            throw new XmlException("Invalid Float precision attribute.");
                    }

                    enumerationReference = null;

                    // Create DataSourceDimensions and return true.
                    dimensions = new DataSourceDimensions(dims, columns, rows);
                    return true;
                }

                // Get data type and size.
                if (subReader.Name == "Boolean")
                {
                    if (!int.TryParse(subReader.GetAttribute("Size"), out typeSize))
                    {
                        throw new XmlException("Invalid or missing Size attribute of Boolean element.");
                    }

                    // 8 is the only Boolean size accepted.
                    switch (typeSize)
                    {
                        case 8:
                            datatype = DataSourceDataType.Boolean8;
                            break;
                            
                        default:
                            throw new XmlException(String.Format("Invalid Boolean size attribute '{0}'.", typeSize));
                    }

                    enumerationReference = subReader.GetAttribute("Enumeration");

                    // Create DataSourceDimensions and return true.
                    dimensions = new DataSourceDimensions(dims, columns, rows);
                    return true;
                }

                if (subReader.Name == "String")
                {
                    // MaximumSize must be at least 1 and becomes the column count, so MaximumSize
                    // 20 gives dimensions (1, 20, 1) whatever Size an enclosing Array gave.
                    if (!int.TryParse(subReader.GetAttribute("MaximumSize"), out typeSize) || typeSize < 1)
                    {
                        throw new XmlException("Invalid or missing MaximumSize attribute of String element.");
                    }

                    // Get encoding attribute.
                    switch (subReader.GetAttribute("Encoding"))
                    {
                        case "UTF-8":
                            datatype = DataSourceDataType.Utf8;
                            break;

                        case "UTF-16LE":
                            datatype = DataSourceDataType.Utf16Le;
                            break;

                        case "UTF-16BE":
                            datatype = DataSourceDataType.Utf16Be;
                            break;

                        case "UTF-8 BOM":
                            datatype = DataSourceDataType.Utf8Bom;
                            break;

                        case "UTF-16LE BOM":
                            datatype = DataSourceDataType.Utf16LeBom;
                            break;

                        case "UTF-16BE BOM":
                            datatype = DataSourceDataType.Utf16BeBom;
                            break;

                        // A missing or unrecognised Encoding falls back to Ascii instead of
                        // failing.
                        default:
                            datatype = DataSourceDataType.Ascii;
                            break;
                    }

                    enumerationReference = null;

                    // Create DataSourceDimensions and return true.
                    dimensions = new DataSourceDimensions(1, typeSize, 1);
                    return true;
                }

                // Get data type and size.
                if (subReader.Name == "WGTime")
                {
                    // A missing or unrecognised Type maps to WgTimeUnspecified instead of failing.
                    switch (subReader.GetAttribute("Type"))
                    {
                        case "DateTime":
                            datatype = DataSourceDataType.WgDateTime;
                            break;

                        case "TimeSpan":
                            datatype = DataSourceDataType.WgTimeSpan;
                            break;

                        default:
                            datatype = DataSourceDataType.WgTimeUnspecified;
                            break;
                    }

                    enumerationReference = null;

                    // Create DataSourceDimensions and return true.
                    dimensions = new DataSourceDimensions(dims, columns, rows);
                    return true;
                }
            }

            // Out values must be set on every path; these are placeholders, and the caller throws
            // on false without using them.
            datatype = DataSourceDataType.Double;
            dimensions = null;
            enumerationReference = null;
            return false;
        }

        /// <summary>
        /// Accepts only Servlink, CANopen and XCP children, each with a uint attribute. Any other
        /// element, a bad attribute or an unexpected end tag gives false. True needs at least one
        /// of the three, so an empty CommunicationProperties counts as invalid.
        /// </summary>
        private static bool TryParseCommunicationProperties(XmlReader reader, out ToolKitCommunicationProperties commProperties)
        {
            var servlinkHandle = default(uint?);
            var canOpenMultiplexor = default(uint?);
            var xcpAddress = default(uint?);

            // Continue to get CommunicationProperties sub tree.
            using (var subReader = reader.ReadSubtree())
            {
                subReader.Read();

                // Verify node is CommunicationProperties.
                if (!subReader.IsStartElement("CommunicationProperties"))
                {
                    commProperties = null;
                    return false;
                }

                while (subReader.Read())
                {
                    // Just get out of here when hit CommunicationProperties end tag.
                    if (subReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (subReader.Name == "CommunicationProperties")
                        {
                            commProperties = new ToolKitCommunicationProperties(servlinkHandle, canOpenMultiplexor, xcpAddress);
                            // The object is built even when false is returned; the caller throws
                            // in that case and ignores it.
                            return (servlinkHandle != null || canOpenMultiplexor != null) || xcpAddress != null;
                        }
                        else
                        {
                            commProperties = null;
                            return false;
                        }
                    }

                    var intValue = default(uint);

                    // A repeated child of the same kind overwrites the value read earlier.
                    if (subReader.Name == "Servlink")
                    {
                        if (!UInt32.TryParse(subReader.GetAttribute("Handle"), out intValue))
                        {
                            commProperties = null;
                            return false;
                        }

                        servlinkHandle = intValue;
                    }
                    else if (subReader.Name == "CANopen")
                    {
                        if (!UInt32.TryParse(subReader.GetAttribute("Multiplexor"), out intValue))
                        {
                            commProperties = null;
                            return false;
                        }

                        canOpenMultiplexor = intValue;
                    }
                    else if (subReader.Name == "XCP")
                    {
                        if (!UInt32.TryParse(subReader.GetAttribute("Address"), out intValue))
                        {
                            commProperties = null;
                            return false;
                        }

                        xcpAddress = intValue;
                    }
                    else
                    {
                        // Wrong node type.
                        commProperties = null;
                        return false;
                    }
                }
            }

            // Shouldn't get here.
            commProperties = null;
            return false;
        }

        /// <summary>
        /// Expects a Minimum or Maximum element whose child is a Constant with non-empty text; the
        /// text is converted using the item's data type.
        /// </summary>
        private static bool TryParseRange(XmlReader reader, DataSourceDataType datatype, out DataSourceValue value)
        {
            var valueString = default(string);

            // Read min/max node then read child constant node.
            using (var subReader = reader.ReadSubtree())
            {
                subReader.Read();
                value = null;
                var navigator = subReader.Name;

                // Verify reader is min/max node
                if (!subReader.IsStartElement("Minimum") && !subReader.IsStartElement("Maximum"))
                {
                    return false;
                }

                while (subReader.Read())
                {
                    // Just get out of here when hit min/max end tag.
                    if (subReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == navigator && value != null)
                        {
                            break;
                        }

                        // Any other end tag, or an end tag before a Constant was read, fails the
                        // range.
                        return false;
                    }

                    // Verify child node is Constant node.
                    if (subReader.Name != "Constant")
                    {
                        // Any node here that is not Constant fails the range.
                        return false;
                    }

                    // Get range value.
                    valueString = subReader.ReadInnerXml();
                    if (String.IsNullOrEmpty(valueString))
                    {
                        return false;
                    }

                    value = new DataSourceValue(valueString, datatype);
                }

                return value != null;
            }
        }

        #endregion

        #region Public Read Only Properties

        /// <summary>
        /// Gets the abstracted <see cref="IDataSourceFolder"/> for the DataItem.
        /// </summary>
        public IDataSourceFolder Folder
        {
            get
            {
                return mFolder;
            }

            // The old folder is unhooked before the new one is hooked, so a moved item stops
            // reacting to its previous folder; names are rebuilt even when the folder is set to
            // null.
            set
            {
                // Remove any handler from any old folder.
                if (mFolder != null)
                {
                    mFolder.FolderChanged -= OnFolderChanged;
                }

                mFolder = value;

                // Register this item, if it is folderless register with null.
                if (mFolder != null)
                {
                    mFolder.FolderChanged += OnFolderChanged;
                }

                // Update the names.
                UpdateNames();
            }
        }

        /// <summary>
        /// Gets the full name of the item, including namespace.
        /// </summary>
        public string FullName
        {
            get
            {
                return mFullName;
            }
        }
        
        /// <summary>
        /// Gets whether item is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return mIsReadOnly;
            }
        }

        /// <summary>
        /// Gets the offline address of the item.
        /// </summary>
        public DataSourceAddress OfflineAddress
        {
            get
            {
                return mOfflineAddress;
            }
        }

        /// <summary>
        /// Gets the online address of the item.
        /// </summary>
        public DataSourceAddress OnlineAddress
        {
            get
            {
                return mOnlineAddress;
            }
        }
        
        /// <summary>
        /// Gets the qualified name of the item, including folders.
        /// </summary>
        public string QualifiedName
        {
            get
            {
                return mQualifiedName;
            }
        }

        /// <summary>
        /// Gets the short name of the item, without namespace or folders.
        /// </summary>
        public string ShortName
        {
            get
            {
                return mShortName;
            }
        }
        
        /// <summary>
        /// Gets the read security level.
        /// </summary>
        public DataSourceSecurity ReadSecurity
        {
            get
            {
                return mReadSecurity;
            }
        }

        /// <summary>
        /// Gets the write security level.
        /// </summary>
        public DataSourceSecurity WriteSecurity
        {
            get
            {
                return mWriteSecurity;
            }
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public DataSourceValue Minimum
        {
            get
            {
                return mMinimum;
            }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public DataSourceValue Maximum
        {
            get
            {
                return mMaximum;
            }
        }
        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ToolKitDataItem"/> class.
        /// </summary>
        /// <param name="name">The <see cref="string"/> name of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="access">The <see cref="ToolKitAccess"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="isHidden">Indicates whether or not the <see cref="ToolKitDataItem"/> class is hidden.</param>
        /// <param name="datatype">The <see cref="DataSourceDataType"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="dimensions">The dimensions of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="enumReference">The enum reference of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="offlineAddress">The offline <see cref="DataSourceAddress"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="communicationProperties">The <see cref="ToolKitCommunicationProperties"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="readSecurity">The read <see cref="DataSourceSecurity"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="writeSecurity">The write <see cref="DataSourceSecurity"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="expression">The <see cref="ToolKitExpression"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="initialValue">The initial value <see cref="string"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="minimum">The minimum value of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="maximum">The maximum value of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="units">The units <see cref="string"/> of the <see cref="ToolKitDataItem"/> class.</param>
        /// <param name="description">The description <see cref="string"/> of the <see cref="ToolKitDataItem"/> class.</param>
        public ToolKitDataItem(string name, ToolKitAccess access, bool isHidden, DataSourceDataType datatype, DataSourceDimensions dimensions, string enumReference, DataSourceAddress offlineAddress, 
            ToolKitCommunicationProperties communicationProperties, DataSourceSecurity readSecurity, DataSourceSecurity writeSecurity, ToolKitExpression expression, string initialValue = null, 
            DataSourceValue minimum = null, DataSourceValue maximum = null, string units = null, string description = null)
        {
            // Update easy fields.
            mShortName = name;
            mAccess = access;
            // Only ReadOnly access makes the item read-only; every other access value is writable.
            mIsReadOnly = access == ToolKitAccess.ReadOnly;
            // DeviceOnlyWrite items are always hidden, whatever isHidden says.
            mIsHidden = isHidden || access == ToolKitAccess.DeviceOnlyWrite;
            mDataType = datatype;
            mDimensions = dimensions;
            mEnumerationReference = enumReference;
            mOfflineAddress = offlineAddress;
            mCommunicationProperties = communicationProperties;

            // Check for XCP Address.
            if (communicationProperties != null && communicationProperties.XCPAddress != null)
            {
                // The online address comes only from the XCP address and is the default address
                // without one, while the offline address comes from the Address attribute.
                mOnlineAddress = new DataSourceAddress(communicationProperties.XCPAddress.Value);
            }
            else
            {
                mOnlineAddress = new DataSourceAddress();
            }
            
            mUnits = units;
            mDescription = description;
            mInitialValue = initialValue;
            mReadSecurity = readSecurity;
            mWriteSecurity = writeSecurity;
            mExpression = expression;
            mMinimum = minimum;
            mMaximum = maximum;

            // Update names and folder.
            UpdateNames();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Renames or moves higher up the folder chain change this item's qualified name, so the
        /// names are rebuilt on every folder change.
        /// </summary>
        private void OnFolderChanged(object sender, EventArgs e)
        {
            UpdateNames();
        }

        /// <summary>
        /// Walks up the folder chain, putting each folder name and a dot in front. Example: "Speed"
        /// in folder "Drive" inside "Root" gives "Root.Drive.Speed"; with no folder it is just the
        /// short name.
        /// </summary>
        private void UpdateNames()
        {
            // Construct the qualified name.
            var sb = new StringBuilder(ShortName);
            for (var folder = Folder; folder != null; folder = folder.Folder)
            {
                // The dot goes in first and the name then goes in front of it, so each folder name
                // ends up followed by its dot.
                sb.Insert(0, '.');
                sb.Insert(0, folder.Name);
            }
            mQualifiedName = sb.ToString();
            
            // Resolve the full name.
            mFullName = DataSourceResolver.ResolveFullName(mQualifiedName);
        }
        #endregion
    }
}
