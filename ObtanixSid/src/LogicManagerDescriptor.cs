/*
 * Describes a logic-manager parameter parsed from a SID XML element: its name, communication
 * handle, three input enumerations, delay texts, security levels and optional initial values. The
 * constructor runs ParseAttributes before ParseSubElements, so a CommunicationProperties child
 * replaces settings built from the Handle attribute. Missing required data raises a
 * FormatException, which the constructor traces and rethrows and the static Parse swallows, so a
 * malformed element is simply left out of the dictionary. A value has ten text elements and is
 * written to and read from a fixed fourteen-byte stream layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Sid
{
	[Serializable]
	public class LogicManagerDescriptor : IParameterDescriptor
	{
		public LogicManagerDescriptor()
		{
		}

		public LogicManagerDescriptor(XmlNode logicMgrNode, string namePrefix, IDictionary enumerationDescriptors)
		{
			try
			{
				ParseAttributes(logicMgrNode, namePrefix, enumerationDescriptors);
				ParseSubElements(logicMgrNode);
			}
			catch (FormatException e)
			{
				Trace(e.Message);
				throw e;
			}
		}

		public static void Parse(XmlNode logicMgrNode, IDictionary logicMgrDescriptors, IDictionary enumerationDescriptors)
		{
			Parse(logicMgrNode, logicMgrDescriptors, string.Empty, enumerationDescriptors);
		}

		public static void Parse(XmlNode logicMgrNode, IDictionary logicMgrDescriptors, string namePrefix, IDictionary enumerationDescriptors)
		{
			try
			{
				LogicManagerDescriptor logicMgrDescriptor = new LogicManagerDescriptor(logicMgrNode, namePrefix, enumerationDescriptors);

				// IDictionary.Add throws ArgumentException for a name already present, and only
				// FormatException is caught below.
				logicMgrDescriptors.Add(logicMgrDescriptor.Name, logicMgrDescriptor);
			}
			catch (FormatException)
			{
				// Already traced in the constructor, so just consume this exception
			}
		}

		public ParameterName Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public bool SupportsTextSearch { get { return true; } }

		public CommunicationProperties CommunicationProperties
		{
			get { return _communicationProperties; }
			set { _communicationProperties = value; }
		}

		public int ReadSecurityLevel
		{
			get { return _readSecurityLevel; }
			set { _readSecurityLevel = value; }
		}

		public int WriteSecurityLevel
		{
			get { return _writeSecurityLevel; }
			set { _writeSecurityLevel = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public bool IsHidden
		{
			get { return false; }
		}
		public TextValue InitialValue { get; private set; }

		public string DelayOnText
		{
			get { return _delayOnText; }
			set { _delayOnText = value; }
		}

		public string DelayOffText
		{
			get { return _delayOffText; }
			set { _delayOffText = value; }
		}

		public string DelayUnits
		{
			get { return _delayUnits; }
			set { _delayUnits = value; }
		}

		public uint NonVolatileGroupId { get { return 0; } }

		public EnumerationDescriptor[] InputEnumerations
		{
			get { return _inputEnumerations; }
		}

		public string InputSelector1InitialValue
		{
			get { return _inputSelector1InitalValue; }
		}

		public string InputSelector2InitialValue
		{
			get { return _inputSelector2InitalValue; }
		}

		public string InputSelector3InitialValue
		{
			get { return _inputSelector3InitalValue; }
		}

		public string UnaryOperator1InitialValue
		{
			get { return _unaryOperator1InitalValue; }
		}

		public string UnaryOperator2InitialValue
		{
			get { return _unaryOperator2InitalValue; }
		}

		public string UnaryOperator3InitialValue
		{
			get { return _unaryOperator3InitalValue; }
		}

		public string BinaryOperator1InitialValue
		{
			get { return _binaryOperator1InitalValue; }
		}

		public string BinaryOperator2InitialValue
		{
			get { return _binaryOperator2InitalValue; }
		}

		public string DelayOnInitialValue
		{
			get { return _delayOnInitalValue; }
		}

		public string DelayOffInitialValue
		{
			get { return _delayOffInitalValue; }
		}

		public bool AllowSettingsCreationFromDefaultValues
		{
			// True only when an InitialValue element was parsed and none of the ten stored values,
			// including the three mapped through the enumerations, is null.
			get { return _inputSelector1InitalValue != null && _inputSelector2InitalValue != null &&
				_inputSelector3InitalValue != null && _unaryOperator1InitalValue != null && _unaryOperator2InitalValue != null &&
				_unaryOperator3InitalValue != null && _binaryOperator1InitalValue != null && _binaryOperator2InitalValue != null && 
				_delayOnInitalValue != null && _delayOffInitalValue != null;
			}
		}

		public override bool Equals(object obj)
		{
			LogicManagerDescriptor descriptor = obj as LogicManagerDescriptor;

			// Any argument that is not a LogicManagerDescriptor, including null, falls back to
			// reference equality.
			if (descriptor == null)
				return base.Equals(obj);

			// Compares every parsed field except the initial values; the three enumeration slots
			// are compared one by one.
			return _name.Equals(descriptor._name) && _communicationProperties.Equals(descriptor._communicationProperties) &&
						 _readSecurityLevel.Equals(descriptor._readSecurityLevel) && _writeSecurityLevel.Equals(descriptor._writeSecurityLevel) &&
						 string.Equals(_description, descriptor._description) && string.Equals(_delayOnText, descriptor._delayOnText) &&
             string.Equals(_delayOffText, descriptor.DelayOffText) && _delayUnits.Equals(descriptor._delayUnits) &&
             _inputEnumerations[0].Equals(descriptor._inputEnumerations[0]) && _inputEnumerations[1].Equals(descriptor._inputEnumerations[1])
             && _inputEnumerations[2].Equals(descriptor._inputEnumerations[2]);
		}

		public override int GetHashCode()
		{
			// Hashing the name alone stays consistent with Equals, because equal descriptors have
			// equal names.
			return _name.GetHashCode();
		}

		public void Compare(LogicManagerDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
		{
			List<ParameterDifferenceType> changes = new List<ParameterDifferenceType>();

			// Reports nothing unless the names match. Security and data-type differences go out
			// together in one callback, and description, communication properties and initial
			// values are not compared.
			if (Equals(otherDescriptor.Name, Name))
			{
				if (ReadSecurityLevel != otherDescriptor.ReadSecurityLevel || WriteSecurityLevel != otherDescriptor.WriteSecurityLevel)
				{
					changes.Add(ParameterDifferenceType.Security);
				}

				if (DelayOnText != otherDescriptor.DelayOnText ||
				    DelayOffText != otherDescriptor.DelayOffText ||
				    DelayUnits != otherDescriptor.DelayUnits ||
				    !InputEnumerations.SequenceEqual(otherDescriptor.InputEnumerations))
				{
					changes.Add(ParameterDifferenceType.DataType);
				}

				if (changes.Count > 0)
				{
					sidDifferencesCallback.ParameterChanged(this, otherDescriptor, changes);
				}
			}
		}

	    /// <summary>
	    /// The number of text elements in a value, and the number of tokens an InitialValue element
	    /// must hold.
	    /// </summary>
	    private const int ElementCount = 10;

		/// <summary>
		/// Layout: two UInt16 delays, three bytes of packed operators, one zero padding byte, then
		/// three UInt16 input selectors, fourteen bytes in all.
		/// </summary>
		public void WriteValueToStream(TextValue value, DataStream dataStream)
		{
			if (value.ElementCount != ElementCount) 
				throw new ArgumentException("invalid value");

			// Delay On Value
            ushort delayOnValue = value[0].AsUShort();
			dataStream.WriteUInt16(delayOnValue);

			// Delay Off Value
            ushort delayOffValue = value[1].AsUShort();
			dataStream.WriteUInt16(delayOffValue);

			// Unary Op 1 & Binary Op 1
			UInt32 firstByte = (value[2].AsUInt() << 4) | value[3].AsUInt();
			dataStream.WriteUInt8((byte) firstByte);

			// Unary Op 2 & Binary Op 2
			UInt32 secondByte = (value[4].AsUInt() << 4) | value[5].AsUInt();
			dataStream.WriteUInt8((byte) secondByte);

			// Unary Op 3
			UInt32 thirdByte = value[6].AsUInt() << 4;
			dataStream.WriteUInt8((byte) thirdByte);

			//Padding byte
			dataStream.WriteUInt8(0);

			// Input selectors
			UInt16 inputSel1 = (UInt16)_inputEnumerations[0].GetValue(value[7]);
			dataStream.WriteUInt16(inputSel1);

			UInt16 inputSel2 = (UInt16)_inputEnumerations[1].GetValue(value[8]);
			dataStream.WriteUInt16(inputSel2);

			UInt16 inputSel3 = (UInt16)_inputEnumerations[2].GetValue(value[9]);
			dataStream.WriteUInt16(inputSel3);
		}

		/// <summary>
		/// Reads the layout written by WriteValueToStream back into ten elements in the same order.
		/// </summary>
		public TextValue ReadValueFromStream(DataStream dataStream)
		{
			List<TextValue> elements = new List<TextValue>();

			// Delay On Values
			elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));

			// Delay Off Values
			elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));

			// Unary Op 1 & Binary Op 1
			UInt32 firstByte = dataStream.ReadUInt8();
			// Splits the byte into nibbles: 0x35 gives unary 3 and binary 5.
			UInt32 unaryOperator1 = firstByte >> 4;
			UInt32 binaryOperator1 = firstByte & 15;
			elements.Add(new TextValue(unaryOperator1.ToString()));
			elements.Add(new TextValue(binaryOperator1.ToString()));


			// Unary Op 2 & Binary Op 2
			UInt32 secondByte = dataStream.ReadUInt8();
			UInt32 unaryOperator2 = secondByte >> 4;
			UInt32 binaryOperator2 = secondByte & 15;
			elements.Add(new TextValue(unaryOperator2.ToString()));
			elements.Add(new TextValue(binaryOperator2.ToString()));

			// Unary Op 3
			UInt32 thirdByte = dataStream.ReadUInt8();
			UInt32 unaryOperator3 = thirdByte >> 4;
			elements.Add(new TextValue(unaryOperator3.ToString()));

			// Padding byte
			dataStream.ReadUInt8();

			// Input selectors
			elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
			elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
			elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));

			return new TextValue(elements.ToArray());
		}

		/// <summary>
		/// Traces issued here run before _name is set, so they show an empty name.
		/// </summary>
		private void ParseAttributes(XmlNode logicMgrNode, string namePrefix, IDictionary enumerationDescriptors)
		{
			XmlNode nameNode = null;
			XmlNode communicationHandleNode = null;

			foreach (XmlNode attribute in logicMgrNode.Attributes)
			{
				if (attribute.Name.Equals("Name"))
				{
					nameNode = attribute;
				}
				else if (attribute.Name.Equals("Handle"))
				{
					communicationHandleNode = attribute;
				}
				else if (attribute.Name.Equals("InEnum1"))
				{
					// An enumeration name missing from the dictionary leaves the slot null, and
					// the required-attribute check below then rejects the element.
					if (enumerationDescriptors.Contains(attribute.Value))
					{
						_inputEnumerations[0] = (EnumerationDescriptor) enumerationDescriptors[attribute.Value];
					}
				}
				else if (attribute.Name.Equals("InEnum2"))
				{
					if (enumerationDescriptors.Contains(attribute.Value))
					{
						_inputEnumerations[1] = (EnumerationDescriptor) enumerationDescriptors[attribute.Value];
					}
				}
				else if (attribute.Name.Equals("InEnum3"))
				{
					if (enumerationDescriptors.Contains(attribute.Value))
					{
						_inputEnumerations[2] = (EnumerationDescriptor) enumerationDescriptors[attribute.Value];
					}
				}
				else if (attribute.Name.Equals("DelayOnText"))
				{
					_delayOnText = attribute.Value;
				}
				else if (attribute.Name.Equals("DelayOffText"))
				{
					_delayOffText = attribute.Value;
				}
				else if (attribute.Name.Equals("DelayUnits"))
				{
					_delayUnits = attribute.Value;
				}
				else
				{
					Trace(string.Format("Unexpected attribute ({0})", attribute.Name));
				}
			}

			// Name, all three input enumerations and the three delay attributes are required.
			// Handle is optional here because a CommunicationProperties element can supply the
			// settings instead.
			if (nameNode == null || _inputEnumerations[0] == null || _inputEnumerations[1] == null || _inputEnumerations[2] == null ||
			    _delayOnText == null || _delayOffText == null || _delayUnits == null)
			{
				throw new FormatException("Missing attributes");
			}

			// The prefix is prepended unchanged and the name's dots are doubled: prefix "P" with
			// Name "a.b" gives "Pa..b".
			_name = new ParameterName(namePrefix + nameNode.Value.Replace(".", ".."));

			if (communicationHandleNode != null)
			{
				_communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(communicationHandleNode.Value), null,
					null);
			}
		}

		private void ParseSubElements(XmlNode logicMgrNode)
		{
			// Every child node is visited, so whitespace and comment nodes are traced as
			// unsupported elements.
			foreach (XmlNode node in logicMgrNode.ChildNodes)
			{
				if (node.Name.Equals("Security"))
				{
					ParseSecurityElement(node);
				}
				else if (node.Name.Equals("CommunicationProperties"))
				{
					_communicationProperties = CommunicationProperties.Parse(node);
				}
				else if (node.Name.Equals("Description"))
				{
					_description = node.InnerText;
				}
				else if (node.Name.Equals("InitialValue"))
				{
					ParseInitialValues(node);
				}
				else
				{
					Trace(string.Format("Unsupported Element ({0})", node.Name));
				}
			}

			// The settings must come from either the Handle attribute or a CommunicationProperties
			// element.
			if (_communicationProperties == null)
			{
				throw new FormatException("Missing CommunicationProperties");
			}
		}

		private void ParseInitialValues(XmlNode initialValueNode)
		{
			// The text is split on single spaces, so it must hold exactly ten tokens; doubled,
			// leading or trailing spaces add empty tokens and fail the count check.
			string[] values = initialValueNode.InnerText.Split(' ');

			if (values.Length != ElementCount)
				throw new FormatException("LogicManagerDescriptor InitialValue element count is incorrect.");

			List<string> elements = new List<string>();
			_delayOnInitalValue = values[0];
			elements.Add(_delayOnInitalValue);

			_delayOffInitalValue = values[1];
			elements.Add(_delayOffInitalValue);

			_unaryOperator1InitalValue = values[2];
			elements.Add(_unaryOperator1InitalValue);

			_binaryOperator1InitalValue = values[3];
			elements.Add(_binaryOperator1InitalValue);

			_unaryOperator2InitalValue = values[4];
			elements.Add(_unaryOperator2InitalValue);

			_binaryOperator2InitalValue = values[5];
			elements.Add(_binaryOperator2InitalValue);

			_unaryOperator3InitalValue = values[6];
			elements.Add(_unaryOperator3InitalValue);

			// values[7]-[9] are numeric values which represent enumerations; they are mapped
			// to their enumeration names.

			_inputSelector1InitalValue = PreferredEnumeratedInitialValue(values[7], 0);
			elements.Add(_inputSelector1InitalValue);

			_inputSelector2InitalValue = PreferredEnumeratedInitialValue(values[8], 1);
			elements.Add(_inputSelector2InitalValue);

			_inputSelector3InitalValue = PreferredEnumeratedInitialValue(values[9], 2);
			elements.Add(_inputSelector3InitalValue);

			InitialValue = new TextValue(elements.ToArray(), CultureInfo.InvariantCulture);
		}

		private string PreferredEnumeratedInitialValue(string initialValue, int inputEnumerationIndex)
		{
			// GetName turns the numeric text into the enumeration's name; the slots are already
			// filled because ParseAttributes runs before ParseSubElements.
			return _inputEnumerations[inputEnumerationIndex].GetName(new TextValue(initialValue));
		}

		private void ParseSecurityElement(XmlNode securityNode)
		{
			string operation = string.Empty;
			int level = 0;

			foreach (XmlNode attribute in securityNode.Attributes)
			{
				if (attribute.Name.Equals("Operation"))
				{
					operation = attribute.Value;
				}
				else if (attribute.Name.Equals("Level"))
				{
					level = XmlConvert.ToInt32(attribute.Value);
				}
				else
				{
					Trace(string.Format("Unexpected security attribute ({0})", attribute.Name));
				}
			}

			// Read overwrites the read level and raises write to at least it, and Write sets write
			// to at least the read level. So write never ends below read: Write 2 then Read 5
			// leaves both at 5, and Read 5 then Write 2 gives write 5. A missing Level counts as
			// 0.
			if (operation.Equals("Read"))
			{
				_readSecurityLevel = level;
				_writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
			}
			else if (operation.Equals("Write"))
			{
				_writeSecurityLevel = Math.Max(_readSecurityLevel, level);
			}
			else
			{
				Trace(string.Format("Unsupported Security Operation ({0})", operation));
			}
		}

		private void Trace(string message)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0} in LogicManager ({1}).", message, _name), "SID Parser");
		}

		private ParameterName _name;
		private CommunicationProperties _communicationProperties;
		private string _delayOnText;
		private string _delayOffText;
		private string _delayUnits;
		private int _readSecurityLevel;
		private int _writeSecurityLevel;
		private string _description;

		private string _inputSelector1InitalValue;
		private string _inputSelector2InitalValue;
		private string _inputSelector3InitalValue;
		private string _unaryOperator1InitalValue;
		private string _unaryOperator2InitalValue;
		private string _unaryOperator3InitalValue;
		private string _binaryOperator1InitalValue;
		private string _binaryOperator2InitalValue;
		private string _delayOnInitalValue;
		private string _delayOffInitalValue;
		/// <summary>
		/// Three slots, filled from InEnum1 to InEnum3 and used for value elements 7 to 9.
		/// </summary>
		private readonly EnumerationDescriptor[] _inputEnumerations = new EnumerationDescriptor[3];
	}
}
