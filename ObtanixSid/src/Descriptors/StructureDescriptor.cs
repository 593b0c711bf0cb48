/*
 * Describes a structure data type as an ordered list of field descriptors and applies that list to
 * whole values, where a TextValue holds one element per field. Descriptors come from a SID
 * Structure element through Parse and the XML constructor, or are built directly from field
 * descriptors or bare field types. Checking, creating, reading, writing, converting and byte
 * counting each walk the fields in declaration order and delegate each element to the matching
 * field's IDataTypeDescriptor, so element i of a value pairs with field i. LogicalFields gives a
 * flattened view in which bit-field groups are split into their single bit fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using Obtanix.Utility;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// Parses, stores and writes a StructureDescriptor object that can be used retrieved from SIDParser
	/// to determine how to fill in the given StructureItems InitialValue and Servlink Key.
	/// </summary>
	[Serializable]
	public class StructureDescriptor : ICompoundDataTypeDescriptor, System.IEquatable<StructureDescriptor>
	{
        /// <summary>
        /// Written as a single byte by WriteServlinkTypeIdToStream to identify a structure type on
        /// the stream.
        /// </summary>
        private const byte ServlinkTypeIdentifier = 68;

        /// <summary>
        /// Catches every exception, so a malformed structure, or one whose escaped name is already
        /// in the dictionary, is traced and skipped instead of stopping the load.
        /// </summary>
        public static void Parse(XmlNode structureNode, int schemaVersion, Dictionary<string,StructureDescriptor> structureDescriptors,
        IDictionary enumerationDescriptors, string namePrefix, bool nullTerminateMaxLengthStrings)
        {
            try {
                StructureDescriptor descriptor = new StructureDescriptor(structureNode,schemaVersion,namePrefix,enumerationDescriptors,
                nullTerminateMaxLengthStrings);
                structureDescriptors.Add(descriptor.Name.EscapedName, descriptor);
            }
            catch (Exception e) {
                Trace.WriteLine("Invalid StructureDescriptor: " + e.Message);
            }
        }
        public StructureDescriptor(XmlNode structureNode, int schemaVersion, string namePrefix,
		IDictionary enumerationDescriptors, bool nullTerminateMaxLengthStrings)
		{
            // The list must exist before child parsing, since field parsing searches and appends
            // to it.
            _fields = new List<StructureFieldDescriptor>();
            ParseStructureAttributes(structureNode,namePrefix);
            ParseStructureChildElements(structureNode,schemaVersion,enumerationDescriptors,
            nullTerminateMaxLengthStrings);
		}

        /// <summary>
        /// Create a structure descriptor for use by the tool kit, when trying to send a known structure
        /// for a QRY/TVR, or TLM exchange.
        /// </summary>
        /// <param name="name">Name of the structure</param>
        /// <param name="fields">Field descriptors for each field, in the required order, as well as corresponding
        /// ICompoundFieldHolder objects, for field values.</param>
        public StructureDescriptor(ParameterName name, StructureFieldDescriptor[] fields)
        {
            Name = name;

            // Copies the array into a new list, so later changes to the caller's array do not
            // alter the fields.
            _fields = new List<StructureFieldDescriptor>(fields);
        }
        /// <summary>
        /// Creates a StructureDescriptor suitable for unnamed and anonymous structures
        /// that consist of unnamed fields.
        /// </summary>
        /// <param name="fieldTypes"></param>
        public StructureDescriptor(IDataTypeDescriptor[] fieldTypes)
            : this(null, Array.ConvertAll(fieldTypes,fieldType => new StructureFieldDescriptor(string.Empty, fieldType, string.Empty)))
        {
        }

        /// <summary>
        /// Null for descriptors built from bare field types. The XML constructor throws unless a
        /// name was set.
        /// </summary>
        public ParameterName Name { get; private set; }

        public IList<StructureFieldDescriptor> Fields { get { return _fields; } }

        /// <summary>
        /// Builds a new list on each read. Ordinary fields are kept as they are, while a
        /// BitFieldsDescriptor field is replaced by one entry per bit field. For example, one
        /// integer plus a group of three bit fields yields four entries.
        /// </summary>
        public IList<StructureFieldDescriptor> LogicalFields {
            get {

                List<StructureFieldDescriptor> structureFields = new List<StructureFieldDescriptor>();
                foreach(StructureFieldDescriptor field in _fields) {
                    if(field.DataTypeDescriptor is BitFieldsDescriptor) {
                        AddBitFields(((BitFieldsDescriptor)field.DataTypeDescriptor).GetFields(),structureFields);
                    }
                    else {
                        structureFields.Add(field);
                    }
                }
                return structureFields;
            }
        }
        private void AddBitFields(BitFieldDescriptor[] bitFields, List<StructureFieldDescriptor> structureFields) {
            foreach(BitFieldDescriptor bitField in bitFields) {
                structureFields.Add(new StructureFieldDescriptor(bitField));
            }
        }

        /// <summary>
        /// Parses space delimited list of fields (as in SID files)
        /// to StructurItem InitialValue.
        /// </summary>
        /// <param name="initialValue"></param>
        /// <returns></returns>
        public TextValue Parse(string initialValue)
        {
            // Splits on single spaces, so two adjacent spaces yield an empty element and change
            // the count. For a two-field structure, "1 2" gives two values, while "1  2" gives
            // three and is rejected.
            string[] values = initialValue.Split(' ');
            if(values.Length != _fields.Count) {
                throw new FormatException(string.Format("Incorrect number of values in StructureItem ({0}), InitialValue " +
                                " in SID file.",Name));
            }
            for(int i = 0; i < _fields.Count; i++) {
                IDataTypeDescriptor fieldDataTypeDescriptor = _fields[i].DataTypeDescriptor;
                // An enumerated field's text is replaced by the enumeration's GetName result
                // before the check, and that replaced text is what goes into the returned value.
                values[i] = OptimizeEnumeratedInitialValue(fieldDataTypeDescriptor, values[i]);
                TextValue fieldSidText = new TextValue(values[i]);

                if(!fieldDataTypeDescriptor.CanParse(fieldSidText)) {
                    throw new FormatException(string.Format("Invalid initial value for StructureItem ({0}) in SID file.",Name));
                }
            }

            return new TextValue(values, CultureInfo.InvariantCulture);
        }
        private static string OptimizeEnumeratedInitialValue(IDataTypeDescriptor dataType, string initialValue) {
            if (dataType is EnumeratedIntegerDescriptor) {
                EnumeratedIntegerDescriptor enumDescriptor = dataType as EnumeratedIntegerDescriptor;
                return enumDescriptor.Enumeration.GetName(new TextValue(initialValue));
            }
            return initialValue;
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            throw new NotImplementedException();
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            throw new NotImplementedException();
        }
        
        public bool CanParse(TextValue inputValue)
		{
            // Returns false rather than throwing on a count mismatch or on a field that rejects
            // its element, stopping at the first rejected field.
            if(inputValue.ElementCount != _fields.Count) { return false; }
            for(int i = 0; i< _fields.Count; i++) {
                if (!_fields[i].DataTypeDescriptor.CanParse(inputValue[i])) { return false; }
            }
            return true;
        }

		public bool IsPartialInputValid(TextValue inputValue)
		{
            throw new NotImplementedException();
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            throw new NotImplementedException();
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // The count is checked before any write, so a mismatched value writes nothing. The
            // fields are then written back to back in declaration order.
            if (value.ElementCount != _fields.Count) {
                throw new ArgumentException("invalid value");
            }
            for(int i = 0; i < value.ElementCount; i++) {
                _fields[i].DataTypeDescriptor.WriteValueToStream(value[i], dataStream);
            }
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            List<TextValue> fieldValues = new List<TextValue>();

            // Reads one value per field in declaration order, matching WriteValueToStream, and
            // wraps them as the elements of one TextValue.
            _fields.ForEach(field => fieldValues.Add(field.DataTypeDescriptor.ReadValueFromStream(dataStream)));
            return new TextValue(fieldValues.ToArray());
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(ServlinkTypeIdentifier);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            throw new NotImplementedException();
        }

        public int ByteCount 
        {
            get
            {
                int size = 0;
                // Sum of the field sizes with nothing added between them. For example, fields of
                // 1, 2 and 4 bytes give 7.
                _fields.ForEach(@field => size += @field.DataTypeDescriptor.ByteCount);
                return size;
            }
        }

        public TextValue CreateValue(string value)
        {
            // Takes space-delimited text and throws ArgumentException, instead of returning false,
            // when the count differs or a field rejects its part.
            TextValue sidTextValue = TextValue.FromSpaceDelimited(value);
            if (!CanParse(sidTextValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return sidTextValue;
        }

        public bool SupportsTextSearch
        {
            get { return true; }
        }

        public IConvertible[] ConvertToPrimitive(TextValue value)
        {
            if(_fields.Count != value.ElementCount)
            {
                throw new ArgumentException("Invalid value.");
            }
            List<IConvertible> primitiveValues = new List<IConvertible>();
            for (int fieldIndex = 0; fieldIndex < value.ElementCount; fieldIndex++)
            {
                // Each field's descriptor must implement IBasicDataTypeDescriptor, otherwise the
                // cast throws InvalidCastException. The result holds one primitive per field.
                primitiveValues.Add(((IBasicDataTypeDescriptor) _fields[fieldIndex].DataTypeDescriptor).ConvertToPrimitive(value[fieldIndex]));
            }
            return primitiveValues.ToArray();
        }

        public bool Equals(StructureDescriptor other)
        {
            // Names are compared with the static object.Equals, so two null names match. Fields
            // must be equal pairwise in the same order.
            return other != null && Equals(Name, other.Name) && _fields.SequenceEqual(other._fields);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StructureDescriptor);
        }

        public override int GetHashCode()
        {
            // Uses only the name and the field count, which equal descriptors share. For example,
            // an unnamed three-field structure hashes to 3.
            return (Name == null ? 0 : Name.GetHashCode()) ^ _fields.Count;
        }

        public TextValue ExtractFieldValue(TextValue value, int fieldIndex)
        {
            // A null value gives null instead of throwing. fieldIndex is not checked against the
            // field count here.
            return value == null ? null : value[fieldIndex];
        }

        public TextValue InsertFieldValue(TextValue value, TextValue fieldValue, int fieldIndex)
        {
            // Replaces one element in the array taken from value.Elements and wraps that array in
            // a new TextValue.
            TextValue[] fields = value.Elements;
            fields[fieldIndex] = fieldValue;
            return new TextValue(fields);
        }

        private void ParseStructureAttributes(XmlNode structureNode, string namePrefix)
        {
            foreach(XmlNode attribute in structureNode.Attributes)
            {
                // Only the attribute text has its dots doubled, not the prefix. Unlike constant
                // names, it is not XML-decoded first.
                if(attribute.Name.Equals("Name"))
                {
                    // Add dots to Structure Item names in the name if they exist
                    Name = new ParameterName(namePrefix + attribute.Value.Replace(".", "..")); 
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Structure ({1}) in SID file.",attribute.Name,Name),"SID Parser");
                }
            }
            // A missing Name throws FormatException, which Parse catches and traces.
            if(Name == null)
            {
                Trace.WriteLine("Missing Name attribute in Structure definition in SID file.","SID Parser");
                throw new FormatException("Missing Name attribute in Structure definition in SID file.");
            }
        }

        private void ParseStructureChildElements(XmlNode structureNode, int schemaVersion,
        IDictionary enumerationDescriptors, bool nullTerminateMaxLengthStrings)
        {
            foreach(XmlNode childNode in structureNode.ChildNodes)
            {
                // Any child that is not a Field element is traced and skipped rather than
                // rejected.
                if(!childNode.Name.Equals("Field"))
                {
                    Trace.WriteLine(string.Format("Unsupported element ({0}) in Structure ({1}) in SID file.",childNode.Name,Name),"SID Parser");
                    continue;
                }
                
                {
                    StructureFieldDescriptor newField = new StructureFieldDescriptor(childNode, schemaVersion,
                    enumerationDescriptors, nullTerminateMaxLengthStrings);
                    // Field names must be unique within a structure. The first duplicate aborts
                    // the whole structure.
                    if(_fields.Exists(field => field.Name.Equals(newField.Name))) {
                        throw new FormatException(string.Format("Multiple Fields with same Name ({0}) in Structure ({1}) in SID",
                        newField.Name,Name));
                    }
                    _fields.Add(newField);
                }
            }
            // A structure without Field children is rejected, so every descriptor parsed from XML
            // has at least one field.
            if(_fields.Count < 1) {
                string message = string.Format("Structure ({0}) must have at least one field defined.",Name);
                Trace.WriteLine(message,"SID Parser");
                throw new FormatException(message);
            }
        }

        /// <summary>
        /// Field descriptors in declaration order. This order fixes element positions in values and
        /// the sequence of fields on the stream.
        /// </summary>
        private readonly List<StructureFieldDescriptor> _fields;
	}
}
