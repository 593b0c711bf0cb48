/*
 * Describes a parameter whose value is a structure. It reads a StructureItem SID element, links it
 * to a named StructureDescriptor, and builds one child parameter descriptor per field, expanding
 * bit-field fields into their individual bits, so each field can be handled as a parameter. The
 * XML constructor must run ParseAttributes first, because it sets Name and DataType, then
 * ParseChildElements, which needs DataType to parse InitialValue, then
 * BuildFieldParameterDescriptors, which registers every child in the shared parameter table.
 * Instances serialize through ISerializable and write back to SID XML with AsXml. Compare reports
 * differences to a callback, and CreateValue assembles a structure value from per-field values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using Obtanix.Utility;

// ReSharper disable once CheckNamespace
namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// Equality covers name, communication, address, access, data type, security levels, initial
	/// value, description and group id, but not IsHidden or the field descriptors. GetHashCode uses
	/// a subset of those members, so equal objects still hash alike.
	/// </summary>
	[Serializable]
	public class StructureParameterDescriptor : IParameterDescriptor, ISerializable, IEquatable<StructureParameterDescriptor>
	{
		private AccessType _access;
		private ParameterDescriptor[] _fieldParameterDescriptors;
		/// <summary>
		/// Malformed definitions (FormatException) are traced and dropped. A duplicate name makes
		/// Dictionary.Add throw ArgumentException, which escapes this method.
		/// </summary>
		public static void Parse(XmlNode structureNode, IDictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, IDictionary<string, StructureDescriptor> structureDescriptors, Hashtable parameterDescriptors, string namePrefix)
		{
			try
			{
				var descriptor = new StructureParameterDescriptor(structureNode, structureDescriptors, parameterDescriptors, namePrefix);
				structureParameterDescriptors.Add(descriptor.Name, descriptor);
			}
			catch (FormatException e)
			{
				Trace.WriteLine("Invalid StructureItemDescriptor: " + e.Message);
			}
		}

		/// <summary>
		/// IsHidden is not set here, so it stays false. With buildFieldParameterDescriptors set,
		/// the field descriptors go into a fresh table that is discarded, so they are not
		/// registered anywhere else.
		/// </summary>
		public StructureParameterDescriptor(ParameterName name, CommunicationProperties communicationProps,
			StructureDescriptor structure, AccessType access, TextValue initialValue, int readSecurity,
			int writeSecurity, string description, uint? address, uint nvGroupId, bool buildFieldParameterDescriptors)
		{
			Name = name;
			Communication = communicationProps;
			DataType = structure;
			_access = access;
			InitialValue = initialValue;
			ReadSecurityLevel = readSecurity;
			WriteSecurityLevel = writeSecurity;
			Description = description;
			Address = address;
			_nonVolatileGroupId = nvGroupId;
			if (buildFieldParameterDescriptors)
			{
				BuildFieldParameterDescriptors(new Hashtable());
			}
		}

		public StructureParameterDescriptor(XmlNode itemNode, IDictionary<string, StructureDescriptor> structureDescriptors, Hashtable parameterDescriptors, string namePrefix)
		{
			ParseAttributes(itemNode, structureDescriptors, namePrefix);
			ParseChildElements(itemNode);
			BuildFieldParameterDescriptors(parameterDescriptors);
		}

		public StructureParameterDescriptor(SerializationInfo info, StreamingContext context)
		{
			bool hadLegacyAccessType = false;
			var wasHidden = false;
			Name = (ParameterName)info.GetValue("Name", typeof(ParameterName));
			Communication = (CommunicationProperties)info.GetValue("Communication", typeof(CommunicationProperties));
			Address = (uint?)info.GetValue("Address", typeof(uint?));
			// When the stored _access cannot be read as AccessType, it is read as LegacyAccessType
			// and converted. If the conversion reports a legacy value, the descriptor becomes
			// hidden below.
			if (!info.TryGet("_access", ref _access))
			{
				var legacy = (LegacyAccessType)info.GetValue("_access", typeof(LegacyAccessType));
				_access = AccessTypeFunctions.FixLegacyAccessType(legacy, out hadLegacyAccessType);
			}
			// wasHidden keeps false unless TryGet sets it from the stored data.
			info.TryGet("IsHidden", ref wasHidden);
			DataType = (StructureDescriptor)info.GetValue("DataType", typeof(StructureDescriptor));
			ReadSecurityLevel = info.GetInt32("ReadSecurityLevel");
			WriteSecurityLevel = info.GetInt32("WriteSecurityLevel");
			InitialValue = (TextValue)info.GetValue("InitialValue", typeof(TextValue));
			Description = info.GetString("Description");
			_nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");
			// Field descriptors are restored as stored, not rebuilt from DataType.
			_fieldParameterDescriptors = (ParameterDescriptor[])info.GetValue("_fieldParameterDescriptors", typeof(ParameterDescriptor[]));
			// Either the legacy access conversion or the stored flag makes the descriptor hidden.
			IsHidden = hadLegacyAccessType || wasHidden;
		}

		/// <summary>
		/// Every key written here must match a key read in the deserialization constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", Name);
			info.AddValue("Communication", Communication);
			info.AddValue("Address", Address);
			info.AddValue("_access", _access);
			info.AddValue("IsHidden", IsHidden);
			info.AddValue("DataType", DataType);
			info.AddValue("ReadSecurityLevel", ReadSecurityLevel);
			info.AddValue("WriteSecurityLevel", WriteSecurityLevel);
			info.AddValue("InitialValue", InitialValue);
			info.AddValue("Description", Description);
			info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
			info.AddValue("_fieldParameterDescriptors", _fieldParameterDescriptors);
		}

		/// <summary>
		/// Builds one descriptor per entry of DataType.Fields and adds each to the shared table;
		/// Hashtable.Add throws ArgumentException on a name already present. A bit-fields field is
		/// added to the table, but only its expanded bits go into the array. For example, fields
		/// [a, b], where b has 3 bits, put a, b and b's 3 bits in the table, and a plus 3 bits (4
		/// entries) in the array. fieldOrdinal counts structure fields, not array entries.
		/// </summary>
		private void BuildFieldParameterDescriptors(Hashtable parameterDescriptors)
		{
			var descriptors = new List<ParameterDescriptor>();
			var fieldOrdinal = 0;
			foreach (var field in DataType.Fields)
			{
				var fieldParameterDescriptor = new StructureFieldParameterDescriptor(Communication, _access,
					IsHidden, DataType.ExtractFieldValue(InitialValue, fieldOrdinal), field, Name, fieldOrdinal);

				// Because a StructureItemDescriptor can have a field who's type is a BitFields.  These BitFields paramter names would clash
				// with the top level structure (which in fact doesn't really make sense should never happen realistically).  
				// Treet the BitFields inside the structure uniquely.
				parameterDescriptors.Add(fieldParameterDescriptor.Name, fieldParameterDescriptor);
				if (fieldParameterDescriptor.DataTypeDescriptor is BitFieldsDescriptor)
				{
					TextValue bitFieldsValue = null;
					// The bit-fields value is re-created only from non-blank initial text;
					// otherwise the bits get a null initial value.
					if (fieldParameterDescriptor.InitialValue != null &&
						!string.IsNullOrWhiteSpace(fieldParameterDescriptor.InitialValue.ToString()))
					{
						bitFieldsValue = fieldParameterDescriptor.DataTypeDescriptor.CreateValue(fieldParameterDescriptor.InitialValue.AsString());
					}
					var bitFieldParameterDescriptors = new List<ParameterDescriptor>();
					((BitFieldsDescriptor)fieldParameterDescriptor.DataTypeDescriptor).CreateParameterDescriptors(
							fieldParameterDescriptor.Name.EscapedName, _access, IsHidden, bitFieldsValue,
							fieldParameterDescriptor.ReadSecurityLevel, fieldParameterDescriptor.WriteSecurityLevel,
							fieldParameterDescriptor.NonVolatileGroupId,
							bitFieldParameterDescriptors);
					foreach (var parameterDescriptor in bitFieldParameterDescriptors)
					{
						parameterDescriptors.Add(parameterDescriptor.Name, parameterDescriptor);
						descriptors.Add(parameterDescriptor);
					}
					// The ordinal must advance before continue, or every later field would read
					// the wrong slot of InitialValue.
					++fieldOrdinal;
					continue;
				}
				descriptors.Add(fieldParameterDescriptor);
				++fieldOrdinal;
			}
			_fieldParameterDescriptors = descriptors.ToArray();
		}

		public ParameterName Name
		{
			get;
			private set;
		}

		public bool SupportsTextSearch
		{
			get
			{
				return DataType.SupportsTextSearch;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return _access == AccessType.ReadOnly;
			}
		}

		public bool IsHidden
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns DataType.LogicalFields, while field descriptors and CreateValue walk
		/// DataType.Fields.
		/// </summary>
		public IList<StructureFieldDescriptor> Fields
		{
			get
			{
				return DataType.LogicalFields;
			}
		}

		/// <summary>
		/// Returns (name, value text, units) for each entry of Fields. fieldIndex counts positions
		/// in that list and is passed as the ordinal to ExtractFieldValue.
		/// </summary>
		public Tuple<string, string, string>[] GetFieldNamesValuesUnits(TextValue value, CultureInfo cultureInfo)
		{
			var values = new List<Tuple<string, string, string>>();
			int fieldIndex = 0;

			foreach (var field in Fields)
			{
                values.Add(new Tuple<string, string, string>(field.Name, DataType.ExtractFieldValue(value, fieldIndex).ToString(), field.Units));
				++fieldIndex;
			}
			return values.ToArray();
		}

		public CommunicationProperties Communication
		{
			get;
			private set;
		}

		public StructureDescriptor DataType
		{
			get;
			private set;
		}

		public int ReadSecurityLevel
		{
			get;
			private set;
		}

		public int WriteSecurityLevel
		{
			get;
			private set;
		}

		public TextValue InitialValue
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		/// <summary>
		/// uint.MaxValue means no group; AsXml omits the element in that case.
		/// </summary>
		private uint _nonVolatileGroupId = uint.MaxValue;
		public uint NonVolatileGroupId
		{
			get { return _nonVolatileGroupId; }
		}

		public uint? Address
		{
			get;
			private set;
		}

		public bool AllowSettingsCreationFromDefaultValues
		{
			get
			{
				// Only read-write items with an initial value qualify.
				return IsSetting && InitialValue != null;
			}
		}

		public bool IsSetting
		{
			get
			{
				return _access == AccessType.ReadWrite;
			}
		}

		public bool Equals(StructureParameterDescriptor other)
		{
			return other != null &&
				   Equals(Name, other.Name) &&
				   Equals(Communication, other.Communication) &&
				   Equals(Address, other.Address) &&
				   Equals(_access, other._access) &&
				   Equals(DataType, other.DataType) &&
				   ReadSecurityLevel == other.ReadSecurityLevel &&
				   WriteSecurityLevel == other.WriteSecurityLevel &&
				   Equals(InitialValue, other.InitialValue) &&
				   string.Equals(Description, other.Description) &&
				   _nonVolatileGroupId == other._nonVolatileGroupId;
		}

		/// <summary>
		/// Field descriptors are compared pairwise by position. A differing count or name records a
		/// DataType difference and stops the walk. Per-field differences are gathered through a
		/// local SidDifferenceCallback and merged. Distinct removes repeats, and the callback is
		/// called once, only when something differs.
		/// </summary>
		public void Compare(StructureParameterDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
		{
			var detectedDifferences = new List<ParameterDifferenceType>();
			var differencesCallback = new SidDifferenceCallback();

			if (_access != otherDescriptor._access)
			{
				detectedDifferences.Add(ParameterDifferenceType.AccessType);
			}

			if (!Equals(ReadSecurityLevel, otherDescriptor.ReadSecurityLevel) ||
				!Equals(WriteSecurityLevel, otherDescriptor.WriteSecurityLevel))
			{
				detectedDifferences.Add(ParameterDifferenceType.Security);
			}


			if (otherDescriptor.FieldParameterDescriptors.Length != FieldParameterDescriptors.Length)
			{
				detectedDifferences.Add(ParameterDifferenceType.DataType);
			}
			else
			{
				// If the field parameters are the same, compare each of the sub parameters
				var count = 0;
				foreach (var fieldParameterDescriptor in FieldParameterDescriptors)
				{
					var otherFieldParameterDescriptor = otherDescriptor.FieldParameterDescriptors[count];
					if (Equals(fieldParameterDescriptor.Name, otherFieldParameterDescriptor.Name))
					{
						// The field's own differences go to the local collector, not straight to
						// sidDifferencesCallback.
						fieldParameterDescriptor.Compare(otherFieldParameterDescriptor, differencesCallback);
					}
					else
					{
						detectedDifferences.Add(ParameterDifferenceType.DataType);
						break;
					}
					++count;
				}
			}
			detectedDifferences.AddRange(differencesCallback.Differences);

			if (detectedDifferences.Count > 0)
			{
				sidDifferencesCallback.ParameterChanged(this, otherDescriptor, detectedDifferences.Distinct());
			}
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as StructureParameterDescriptor);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-xor chain wrap on overflow instead of throwing.
			unchecked
			{
				var hash = Name != null ? Name.GetHashCode() : 0;
				hash = (hash * 397) ^ _access.GetHashCode();
				hash = (hash * 397) ^ ReadSecurityLevel;
				hash = (hash * 397) ^ WriteSecurityLevel;
				// Under unchecked, the default group id uint.MaxValue casts to -1.
				hash = (hash * 397) ^ (int)_nonVolatileGroupId;
				return hash;
			}
		}

		public ParameterDescriptor[] FieldParameterDescriptors
		{
			get
			{
				return _fieldParameterDescriptors;
			}
		}

		/// <summary>
		/// Starts from InitialValue, or from all zeros when there is none, and replaces each field
		/// of DataType.Fields in turn. Keys are matched by the end of their name against the field
		/// name, and the first match in dictionary order wins. After all fields are placed,
		/// DataType.CanParse must accept the result, or ArgumentException is thrown.
		/// </summary>
		public TextValue CreateValue(IDictionary<ParameterDescriptor, TextValue> fieldValues)
		{
			var structureValue = CreateEmptyValue();
			foreach (StructureFieldDescriptor fieldDescriptor in DataType.Fields)
			{
				if (fieldDescriptor.DataTypeDescriptor is BitFieldsDescriptor)
				{
					// Construct a value for the bit fields and insert it into the parent structure value.
					var bitFieldDescriptor = (BitFieldsDescriptor)fieldDescriptor.DataTypeDescriptor;
					var parameterValues = new Dictionary<ParameterDescriptor, TextValue>();
					foreach (var parameterValue in fieldValues)
					{
						// Only bit-field keys whose base parameter name ends with this field's
						// name feed the bit-fields value. The field's slot of InitialValue, when
						// there is one, is passed as the fallback.
						if (!parameterValue.Key.IsBitField) { continue; }
						var parameterName = parameterValue.Key.BitFieldBaseParameterName.ToString();
						if (parameterName.EndsWith(fieldDescriptor.Name)) { parameterValues.Add(parameterValue.Key, parameterValue.Value); }
					}
					structureValue = DataType.InsertFieldValue(structureValue,
						bitFieldDescriptor.CreateValue(parameterValues, InitialValue == null ? null : InitialValue[DataType.Fields.IndexOf(fieldDescriptor)]), DataType.Fields.IndexOf(fieldDescriptor));

				}
				else
				{
					// Find the parameter descriptor for this field, if it doesn't exist use the initial value
					var parameterDescriptor = fieldValues.Keys.FirstOrDefault(fv => fv.Name.ToString().EndsWith(fieldDescriptor.Name));
					// A field with no supplied value falls back to InitialValue; with neither
					// available, the whole value is rejected.
					if (parameterDescriptor == null && InitialValue == null) { throw new ArgumentException("Invalid value"); }
					var index = DataType.Fields.IndexOf(fieldDescriptor);
					var textValue = parameterDescriptor == null ? InitialValue[index] : fieldValues[parameterDescriptor];
					structureValue = DataType.InsertFieldValue(structureValue, textValue, index);
				}
			}
			if (!DataType.CanParse(structureValue)) { throw new ArgumentException("Invalid value"); }
			return structureValue;
		}

		/// <summary>
		/// Without an initial value, builds one "0" per field: for three fields, ("0", "0", "0").
		/// </summary>
		private TextValue CreateEmptyValue()
		{
			if (InitialValue != null)
			{
				return InitialValue;
			}

			var zeroValues = new List<TextValue>();
			for (var i = 0; i < DataType.Fields.Count; i++)
			{
                zeroValues.Add(new TextValue("0"));
			}

			return new TextValue(zeroValues.ToArray());
		}

		/// <summary>
		/// Writes only Name.LastSubName, so any prefix added during parsing is not written. The
		/// node belongs to a new XmlDocument, so a caller must import it before appending it to
		/// another document.
		/// </summary>
		internal XmlNode AsXml()
		{
			var document = new XmlDocument();
			var structureNode = document.CreateElement("StructureItem");
			structureNode.SetAttribute("Name", Name.LastSubName);
			structureNode.SetAttribute("Structure", DataType.Name.EscapedName);

			// Write the AccessType and the modern Hidden attribute, which the parser prefers to a hidden Access value.
			if (_access != AccessType.Unspecified)
			{
				structureNode.SetAttribute("Access", _access.ToString());
			}
			if (IsHidden)
			{
				structureNode.SetAttribute("Hidden", XmlConvert.ToString(IsHidden));
			}

			Communication.InsertIntoSid(document, structureNode);

			// Security elements appear only for levels above zero, matching what SecurityParser
			// reads back.
			if (ReadSecurityLevel > 0)
			{
				var readSecurityLevelNode = document.CreateElement("Security");
				readSecurityLevelNode.SetAttribute("Operation", "Read");
				readSecurityLevelNode.SetAttribute("Level", XmlConvert.ToString(ReadSecurityLevel));
				structureNode.AppendChild(readSecurityLevelNode);
			}

			if (WriteSecurityLevel > 0)
			{
				var writeSecurityLevelNode = document.CreateElement("Security");
				writeSecurityLevelNode.SetAttribute("Operation", "Write");
				writeSecurityLevelNode.SetAttribute("Level", XmlConvert.ToString(WriteSecurityLevel));
				structureNode.AppendChild(writeSecurityLevelNode);
			}

			if (InitialValue != null)
			{
				var initialValueNode = document.CreateElement("InitialValue");
				initialValueNode.InnerText = InitialValue.AsString();
				structureNode.AppendChild(initialValueNode);
			}

			if (!string.IsNullOrEmpty(Description))
			{
				var xmlNode = document.CreateElement("Description");
				xmlNode.InnerText = Description;
				structureNode.AppendChild(xmlNode);
			}

			if (_nonVolatileGroupId != uint.MaxValue)
			{
				var nonVolatileGroupNode = document.CreateElement("NonVolatileGroupId");
				nonVolatileGroupNode.InnerText = XmlConvert.ToString(_nonVolatileGroupId);
				structureNode.AppendChild(nonVolatileGroupNode);
			}
			return structureNode;
		}

		private void ParseAttributes(XmlNode structureNode, IDictionary<string, StructureDescriptor> structureDescriptors, string namePrefix)
		{
			foreach (XmlNode attribute in structureNode.Attributes)
			{
				if (attribute.Name.Equals("Name"))
				{
					// Dots in the attribute are doubled before namePrefix is prepended: "a.b"
					// becomes "a..b".
					Name = new ParameterName(namePrefix + attribute.Value.Replace(".", ".."));
				}
				else if (attribute.Name.Equals("Structure"))
				{
					// The referenced structure must already be in structureDescriptors; lookup
					// uses the exact attribute text.
					if (!structureDescriptors.ContainsKey(attribute.Value))
					{
						throw new FormatException(string.Format("Referenced Structure ({0}) in StructureItem ({1}) does not exist in SID file.", attribute.Value, Name));
					}
					DataType = structureDescriptors[attribute.Value];
				}
				else if (attribute.Name.Equals("Access"))
				{
					bool hidden;
					_access = AccessTypeFunctions.Parse(attribute, string.Format("StructureItem ({0})", Name), out hidden);
					// The Hidden attribute wins over a hidden flag from Access whatever their
					// order, because this checks the whole attribute list rather than what has
					// been read so far.
					if (!structureNode.Attributes.Cast<XmlNode>().Any(attr => attr.Name.Equals("Hidden")))
					{
						// No new style Hidden attribute, so take it from the old style Access value
						IsHidden = hidden;
					}
					// Else new style Hidden exists and takes precidence so don't modify it.
				}
				else if (attribute.Name.Equals("Hidden"))
				{
					IsHidden = XmlConvert.ToBoolean(attribute.Value);
				}
				else
				{
					Trace.WriteLine(string.Format("Unexpected attribute ({0}) in StructureItem ({1}) in SID file.", attribute.Name, Name), "SID Parser");
				}
			}

			// Both are required: later steps dereference Name and DataType.
			if (Name == null || DataType == null)
			{
				Trace.WriteLine("Missing Name or Structure attribute in StructureItem definition in SID file.", "SID Parser");
				throw new FormatException("Missing Name or Structure attribute in StructureItem definition in SID file.");
			}
		}

		private void ParseChildElements(XmlNode structureNode)
		{
			// Security children only feed the parser during the loop; the levels are copied out
			// after it.
			var securityParser = new SecurityParser(string.Format("StructureItem ({0})", Name));

			foreach (XmlNode childNode in structureNode.ChildNodes)
			{
				if (childNode.Name.Equals("CommunicationProperties"))
				{
					Communication = CommunicationProperties.Parse(childNode);
				}
				else if (childNode.Name.Equals("Security"))
				{
					securityParser.Parse(childNode);
				}
				else if (childNode.Name.Equals("InitialValue"))
				{
					// Parsing uses DataType, which is why ParseAttributes must run first.
					InitialValue = DataType.Parse(childNode.InnerText);
				}
				else if (childNode.Name.Equals("Description"))
				{
					Description = childNode.InnerText;
				}
				else if (childNode.Name.Equals("NonVolatileGroupId"))
				{
					_nonVolatileGroupId = XmlConvert.ToUInt32(childNode.InnerText);
				}
				else
				{
					Trace.WriteLine(string.Format("Unsupported element ({0}) in StructureItem ({1}) in SID file.", childNode.Name, Name), "SID Parser");
				}
			}

			// Communication is required because field descriptors and AsXml use it.
			if (Communication == null)
			{
				throw new FormatException(string.Format("Missing CommunicationProperties element in StructureItem ({0}) in SID file.", Name));
			}

			ReadSecurityLevel = securityParser.ReadLevel;
			WriteSecurityLevel = securityParser.WriteLevel;
		}

	}
}
