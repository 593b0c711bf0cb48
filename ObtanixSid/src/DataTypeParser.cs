/*
 * Builds data type descriptors from SID XML elements by choosing a type-specific parser from the
 * element name. Each parser reads the element's attributes, and Array elements recursively parse
 * their nested element type. The schema version and enumeration dictionary given at construction
 * are shared by every parse. Enumerated integers, enumerated booleans and bit fields look up their
 * Enumeration attribute in that dictionary, so it must be filled before types are parsed. Unknown
 * attributes are only traced, unknown element names yield null, and any exception surfaces as an
 * XmlException carrying the original message.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
	public class DataTypeParser
	{
		/// <summary>
		/// Keyed by enumeration block name, with values cast to EnumerationDescriptor on lookup; it
		/// is held by reference, so entries the owner adds later are visible here.
		/// </summary>
		private readonly IDictionary _enumerationDescriptors;
		private int _schemaVersion;

		public DataTypeParser(int schemaVersion, IDictionary enumerationDescriptors)
		{
			_enumerationDescriptors = enumerationDescriptors;
			_schemaVersion = schemaVersion;
		}

		public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, bool nullTerminateMaxLengthStrings = true)
		{
			// Delegates with a null expression, so an Array or MultiParamArray parsed through this
			// overload gets no expression.
			return ParseDataType(dataTypeNode, null, nullTerminateMaxLengthStrings);
		}

		/// <summary>
		/// The expression reaches only Array and MultiParamArray descriptors, and the string flag
		/// only String. A name that matches no case returns null rather than throwing, so callers
		/// must check for it.
		/// </summary>
		public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, ExpressionDescriptor expression, bool nullTerminateMaxLengthStrings)
		{
			try
			{
				switch (dataTypeNode.Name)
				{
					case "Integer":
					case "EnumeratedInteger":
						return ParseInteger(dataTypeNode);
					case "Float":
						return ParseFloat(dataTypeNode);
					case "FixedReal":
						return ParseFixedReal(dataTypeNode);
					case "Boolean":
						return ParseBoolean(dataTypeNode);
					case "String":
						return new StringDescriptor(dataTypeNode, nullTerminateMaxLengthStrings, _schemaVersion);
					case "Timer":
						return new TimerDescriptor(dataTypeNode);
                    case "WGTime":
                        return new WgTimeDescriptor(dataTypeNode);
					case "BitVector":
						return ParseBitVector(dataTypeNode);
					case "Array":
						return ParseArray(dataTypeNode, expression);
					case "MultiParamArray":
						return ParseMultiParamArray(dataTypeNode, expression);
					case "BitFields":
						return BitFieldsDescriptor.Parse(dataTypeNode, _enumerationDescriptors);
				}

				return null;
			}
			catch (Exception e)
			{
				// Turns every failure, such as a FormatException from XmlConvert or an
				// out-of-range bit position, into an XmlException with the same message; the inner
				// exception is not attached.
				throw new XmlException(e.Message);
			}
		}

		private IDataTypeDescriptor ParseInteger(XmlNode dataTypeNode)
		{
			int size = 0;
			bool isSigned = true;
			string enumerationBlockName = string.Empty;
			bool isEnumeration = false;
			uint maximumPercentageChange = 10;				// default of 10% allows flexibility without being too sensitive.

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(attribute.Value);
				}
				else if (attribute.Name.Equals("IsSigned"))
				{
					// bool.Parse accepts only "true" or "false" in any letter case; "1" or "yes"
					// throws.
					isSigned = bool.Parse(attribute.Value);
				}
				else if ( attribute.Name.Equals("Enumeration") )
				{
					enumerationBlockName = attribute.Value;
					isEnumeration = true;
				}
				else if (attribute.Name.Equals("MaximumPercentageChange"))
				{
					maximumPercentageChange = XmlConvert.ToUInt32(attribute.Value);
				}
				else
				{
				    Trace.WriteLine("Unexpected attribute in Integer definition.", "SID Parser");
				}
			}

			// For enumerations, MaximumPercentageChange is read but not passed on; size and
			// signedness are.
			if (isEnumeration)
			{
				// the enumeration block may not be in the xml file, some blocks should not be defined, so just ignore them
				if ( _enumerationDescriptors.Contains(enumerationBlockName) )
				{
					return new EnumeratedIntegerDescriptor(size, (EnumerationDescriptor) _enumerationDescriptors[enumerationBlockName], isSigned);
				}
				Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumerationBlockName), "SID Parser");
				// Returning null lets the caller skip a parameter whose enumeration block is
				// absent instead of failing the whole file.
				return null;
			}

			return new IntegerDescriptor(size, isSigned, maximumPercentageChange);
		}

		private IDataTypeDescriptor ParseFloat(XmlNode dataTypeNode)
		{
			FloatDescriptor.PrecisionEnum precision = FloatDescriptor.PrecisionEnum.Single;
			uint maximumPercentageChange = 10;				// default of 10% allows flexibility without being too sensitive.

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Precision"))
				{
					// Only "double" in any letter case selects double precision; any other value,
					// including a misspelling, leaves single precision without a trace.
					if (attribute.Value.ToLower().Equals("double"))
					{
						precision = FloatDescriptor.PrecisionEnum.Double;
					}
				}
				else if (attribute.Name.Equals("MaximumPercentageChange"))
				{
					maximumPercentageChange = XmlConvert.ToUInt32(attribute.Value);
				}
				else
				{
                    Trace.WriteLine("Unexpected attribute in Float definition.", "SID Parser");
				}
			}

			return new FloatDescriptor(precision, maximumPercentageChange);
		}

		private IDataTypeDescriptor ParseFixedReal(XmlNode dataTypeNode)
		{
			int whole = 0;
			int fraction = 0;
			uint maximumPercentageChange = 10;				// default of 10% allows flexibility without being too sensitive.

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Whole"))
				{
					whole = XmlConvert.ToInt32(attribute.Value);
				}
				else if (attribute.Name.Equals("Fraction"))
				{
					fraction = XmlConvert.ToInt32(attribute.Value);
				}
				else if (attribute.Name.Equals("MaximumPercentageChange"))
				{
					maximumPercentageChange = XmlConvert.ToUInt32(attribute.Value);
				}
				else
				{
                    Trace.WriteLine("Unexpected attribute in Fixed Real definition.", "SID Parser");
				}
			}

			return new FixedRealDescriptor(whole, fraction, maximumPercentageChange);
		}

		/// <summary>
		/// Unlike ParseInteger, there is no IsSigned attribute here, and unsigned is passed
		/// whenever a size is given explicitly.
		/// </summary>
		private IDataTypeDescriptor ParseBoolean(XmlNode dataTypeNode)
		{
			int size = 0;
			string enumerationBlockName = string.Empty;
			bool isEnumeration = false;

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(attribute.Value);
				}
				else if ( attribute.Name.Equals("Enumeration") )
				{
					enumerationBlockName = attribute.Value;
					isEnumeration = true;
				}
				else
				{
                    Trace.WriteLine("Unexpected attribute in Boolean definition.", "SID Parser");
				}
			}

			if (isEnumeration)
			{
				// A size of exactly 8 uses the constructor that takes only the enumeration. Any
				// other size, including 0 when Size is missing, is passed explicitly with signed
				// set to false.
				if ( _enumerationDescriptors.Contains(enumerationBlockName) )
				{
                    // we need to use EnumeratedIntegerDescriptor for Boolean because the enumerations may have more than 2 items in them.
				    return size == 8
				               ? new EnumeratedIntegerDescriptor((EnumerationDescriptor) _enumerationDescriptors[enumerationBlockName])
				               : new EnumeratedIntegerDescriptor(size,
				                                                 (EnumerationDescriptor) _enumerationDescriptors[enumerationBlockName], false);
				}
				Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumerationBlockName), "SID Parser");
				return null;
			}

			return new BooleanDescriptor(size);
		}

		/// <summary>
		/// Size is read first because it fixes the length of the name array, which is indexed by
		/// each bit's Position; positions never given stay null.
		/// </summary>
		private IDataTypeDescriptor ParseBitVector(XmlNode dataTypeNode)
		{
			int size = 0;

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Size"))
				{
                      size = System.Xml.XmlConvert.ToInt32(attribute.Value);
				}
				else
				{
                    Trace.WriteLine("Unexpected attribute in Bit Vector definition.", "SID Parser");
				}
			}

			ParameterName[] bits = new ParameterName[size];

			foreach (XmlNode bitsChildNode in dataTypeNode.ChildNodes)
			{
				// Whitespace and comment children must be skipped because their Attributes
				// collection is null and the inner loop would throw.
				if (bitsChildNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				ParameterName name = null;

				int bit = -1;
				foreach (XmlNode attribute in bitsChildNode.Attributes)
				{
                    if (attribute.Name.Equals("Name"))
					{
						// Dots in the bit name are doubled, so "a.b" becomes "a..b".
						name = new ParameterName(attribute.Value.Replace(".", ".."));
					}
					else if (attribute.Name.Equals("Position"))
					{
						bit = System.Xml.XmlConvert.ToInt32(attribute.Value);
					}
					else
					{
                        Trace.WriteLine("Unexpected attribute in Bit Vector Bits definition.", "SID Parser");
					}
				}

				// Position starts at -1 as a "not seen" marker. A bit missing either attribute is
				// traced and left out, and when Name is missing the traced name is empty.
				if ((name == null) || (bit == -1))
				{
					Trace.WriteLine(string.Format("Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", name), "SID Parser");
					continue;
				}

				// A position outside 0 to Size-1 throws IndexOutOfRangeException, which
				// ParseDataType turns into an XmlException; a repeated position keeps the later
				// name.
				bits[bit] = name;
			}

			return new BitVectorDescriptor(size, false, bits);
		}

		private IDataTypeDescriptor ParseArray(XmlNode dataTypeNode, ExpressionDescriptor expressionDescriptor)
		{
		    int size = 0;
		    // The nested parser has the same schema version and enumeration dictionary, so it
		    // behaves like this one.
		    DataTypeParser dataTypeParser = new DataTypeParser(_schemaVersion, _enumerationDescriptors);

			foreach (XmlNode attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(attribute.Value);
				}
				else
				{
				    Trace.WriteLine("Unexpected attribute in Array definition.", "SID Parser");
				}
			}

			// The element type comes from the first child node. It is always parsed with no
			// expression and with max-length strings null-terminated, whatever the outer flag was;
			// the expression goes to the array itself.
			return new ArrayDescriptor(dataTypeParser.ParseDataType(dataTypeNode.FirstChild, true), size, expressionDescriptor);
		}

		private IDataTypeDescriptor ParseMultiParamArray(XmlNode dataTypeNode, ExpressionDescriptor expression)
		{
			ArrayList multiParamArrayElements = new ArrayList();

			// Each MultiParamArrayElement child is handed, in document order, to
			// MultiParamArrayElementDescriptor.Parse together with the shared list. Any other
			// child, including whitespace and comment nodes, is only traced.
			for (int child = 0; child < dataTypeNode.ChildNodes.Count; ++child)
			{
				if (dataTypeNode.ChildNodes[child].Name.Equals("MultiParamArrayElement"))
				{
					MultiParamArrayElementDescriptor.Parse(_schemaVersion, dataTypeNode.ChildNodes[child], multiParamArrayElements);
				}
				else
				{
                    Trace.WriteLine("Unexpected child node in MultiParamArray definition.", "SID Parser");
				}
			}

			return new MultiParameterArrayDescriptor(multiParamArrayElements, expression);
		}
	}
}
