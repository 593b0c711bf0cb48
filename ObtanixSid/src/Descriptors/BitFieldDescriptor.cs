using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// SID file descriptor for a bit field within a <see cref="BitFieldsDescriptor"/>.
	/// </summary>
	[Serializable]
	public class BitFieldDescriptor
	{
		private string _name;
		private int _position;
		private int _size = 1;
		private bool _isSigned = true;

		private string _description;
		private string _units;
		private bool _userVisible = true;

		private RangeLimitDescriptor _minimum;
		private RangeLimitDescriptor _maximum;

		private IBitFieldDataTypeDescriptor _dataTypeDescriptor;

		/// <summary>
		/// Constructs a new <see cref="BitFieldDescriptor"/> using the <paramref name="fieldNode"/>.
		/// </summary>
		/// <param name="fieldNode">Xml element containing SID bit field information.</param>
		/// <param name="enumerationDescriptors">A dictionary of enumeration descriptors used to find
		/// the appropriate enumeration descriptor for bit fields with enumerations.</param>
		/// <param name="isBaseSigned">Indicates whether or not the containing <see cref="BitFieldsDescriptor"/> is signed.
		/// Used to determine if this should be a boolean.</param>
		public BitFieldDescriptor(XmlNode fieldNode, System.Collections.IDictionary enumerationDescriptors, bool isBaseSigned)
		{
			string enumeration = null;
			// Enumeration is only needed to pick the data type, so it is passed out through the
			// callback rather than stored.
			ParseAttributes(fieldNode, enumAttribute => enumeration = enumAttribute);
			// Attributes must be parsed first because the data type needs the size, sign, name and
			// position.
			CreateDataTypeDescriptor(enumeration, enumerationDescriptors, isBaseSigned);
			// Sub-elements come after the data type because Minimum and Maximum are parsed against
			// _dataTypeDescriptor.
			ParseSubElements(fieldNode);
		}

		/// <summary>
		/// Returns the name of this bit field.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Returns the unit type for this bit field.
		/// </summary>
		public string Units
		{
			get { return _units; }
		}

		/// <summary>
		/// Returns the <see cref="IBitFieldDataTypeDescriptor"/> for this bit field.
		/// </summary>
		public IBitFieldDataTypeDescriptor DataTypeDescriptor
		{
			get
			{
				return _dataTypeDescriptor;
			}
		}

		private void ParseAttributes(XmlNode fieldNode, Action<string> setEnumeration)
		{
			var nameSet = false;
			foreach (XmlAttribute attribute in fieldNode.Attributes)
			{
				if (attribute.Name.Equals("Name"))
				{
					// Every "." in the name is doubled, so "A.B" is stored as "A..B".
					_name = attribute.Value.Replace(".", "..");
				}
				else if (attribute.Name.Equals("Position"))
				{
					_position = XmlConvert.ToInt32(attribute.Value);
					// This flag is set by Position, not Name. The check below therefore throws
					// when either Name or Position is missing.
					nameSet = true;
				}
				else if (attribute.Name.Equals("Size"))
				{
					_size = XmlConvert.ToInt32(attribute.Value);
				}
				else if (attribute.Name.Equals("IsSigned"))
				{
					_isSigned = Boolean.Parse(attribute.Value);
				}
				else if (attribute.Name.Equals("UserVisible"))
				{
					_userVisible = Boolean.Parse(attribute.Value);
				}
				else if (attribute.Name.Equals("Enumeration"))
				{
					setEnumeration(attribute.Value);
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in BitField definition.", "SID Parser");
				}
			}
			if (_name == null || !nameSet)
			{
				throw new XmlException("Missing required attribute(s)");
			}
		}

		private void ParseSubElements(XmlNode fieldNode)
		{
			foreach (XmlNode element in fieldNode.ChildNodes)
			{
				if (element.Name.Equals("Minimum"))
				{
					_minimum = RangeLimitDescriptor.Parse(element, _name, _dataTypeDescriptor);
				}
				else if (element.Name.Equals("Maximum"))
				{
					_maximum = RangeLimitDescriptor.Parse(element, _name, _dataTypeDescriptor);
				}
				else if (element.Name.Equals("Units"))
				{
					_units = element.InnerText;
				}
				else if (element.Name.Equals("Description"))
				{
					_description = element.InnerText;
				}
				else
				{
					Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Data Item ({1}) in SID file.", element.Name, _name), "SID Parser");
				}
			}
		}

		/// <summary>
		/// Creates the appropriate <see cref="IBitFieldDataTypeDescriptor"/> type given the supplied parameters.
		/// </summary>
		/// <param name="enumeration">Name of the <see cref="EnumerationDescriptor"/> for this <see cref="BitFieldDescriptor"/></param>
		/// <param name="enumerationDescriptors">List of all <see cref="EnumerationDescriptor"/>s from the SID file fragment</param>
		/// <param name="isBaseSigned">Whether or not the containing <see cref="BitFieldsDescriptor"/> is signed.</param>
		private void CreateDataTypeDescriptor(string enumeration, System.Collections.IDictionary enumerationDescriptors, bool isBaseSigned)
		{
			// A one-bit field with no Enumeration attribute becomes a boolean. It takes its sign
			// from the containing descriptor, not from this field's IsSigned.
			if (_size == 1 && enumeration == null)
			{
				_dataTypeDescriptor = new BitFieldBooleanDescriptor(isBaseSigned, new ParameterName(_name), _position);
			}
			else if (string.IsNullOrWhiteSpace(enumeration))
			{
				_dataTypeDescriptor = new BitFieldIntegerDescriptor(_size, _isSigned, new ParameterName(_name), _position);
			}
			else if (enumerationDescriptors.Contains(enumeration))
			{
				_dataTypeDescriptor = new BitFieldEnumeratedIntegerDescriptor(_size, _isSigned, new ParameterName(_name), (EnumerationDescriptor)enumerationDescriptors[enumeration], _position);
			}
			else
			{
				Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumeration), "SID Parser");
			}
		}

		public ParameterDescriptor CreateParameterDescriptor(string namePrefix, AccessType access, bool isHidden,
			TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber)
		{
			TextValue initialValue = null;
			if (baseInitialValue != null)
			{
				// Read-only fields get no initial value. Writable ones get their own bits
				// extracted from the containing value.
				initialValue = access == AccessType.ReadOnly
					? null
					: new TextValue(_dataTypeDescriptor.ExtractFieldValue(baseInitialValue),
									   baseInitialValue.CultureInfo);
			}
			// The parameter name is the prefix, a hyphen, then the field name; prefix "Status" and
			// field "Ready" give "Status-Ready".
			return new ParameterDescriptor(namePrefix + "-" + _name, new CommunicationProperties(0, null, null),
				null,
				access,
				isHidden,
				(IDataTypeDescriptor)_dataTypeDescriptor.CreateCopy(new ParameterName(namePrefix)),
				readSecurityLevel,
				writeSecurityLevel,
				initialValue,
				_minimum,
				_maximum,
				_units,
				_description,
				nonVolatileGroupNumber);
		}
	}
}
