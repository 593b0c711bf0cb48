using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// SID file descriptor for a group of bits within an integer.
	/// </summary>
	[Serializable]
	public class BitFieldsDescriptor : IntegerDescriptor, ISerializable
	{
		private List<BitFieldDescriptor> _bitFieldDescriptors;

		/// <summary>
		/// Creates the instance of this <see cref="BitFieldDescriptor"/> from
		/// the supplied <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="dataTypeNode">The <see cref="XmlNode"/> from which to parse this instance.</param>
		/// <param name="enumerationDescriptors">A dictionary of enumeration descriptors used to find
		/// the appropriate enumeration descriptor for bit fields with enumerations.</param>
		public static BitFieldsDescriptor Parse(XmlNode dataTypeNode, IDictionary enumerationDescriptors)
		{
			// Size stays 0 when the attribute is absent, and the check below then rejects the
			// node.
			var size = 0;
			var isSigned = true;
			foreach (XmlAttribute attribute in dataTypeNode.Attributes)
			{
				if (attribute.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(attribute.Value);
				}
				else if (attribute.Name.Equals("IsSigned"))
				{
					isSigned = Boolean.Parse(attribute.Value);
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in BitField definition.", "SID Parser");
				}
			}
			// Size counts bytes; zero or negative sizes are rejected before any field is built.
			if (size <= 0)
			{
				throw new XmlException("Unsupported BitField size");
			}

			return new BitFieldsDescriptor(size, isSigned, dataTypeNode.ChildNodes, enumerationDescriptors);
		}

		/// <summary>
		/// Constructs an instance of <see cref="BitFieldsDescriptor"/>.
		/// </summary>
		/// <param name="size">Number of bytes in the data type.</param>
		/// <param name="isSigned">Whether the data type supports negative values.</param>
		/// <param name="fieldNodes">All the bit fields of this data type.</param>
		/// <param name="enumerationDescriptors">A dictionary of enumeration descriptors used to find
		/// the appropriate enumeration descriptor for bit fields with enumerations.</param>
		private BitFieldsDescriptor(int size, bool isSigned, XmlNodeList fieldNodes, IDictionary enumerationDescriptors)
			: base(size, isSigned)
		{
			_bitFieldDescriptors = new List<BitFieldDescriptor>();
			foreach (XmlNode node in fieldNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				// Every child element is parsed as a field, in document order. That order is the
				// element order GetValue relies on.
				_bitFieldDescriptors.Add(new BitFieldDescriptor(node, enumerationDescriptors, isSigned));
			}
		}

		#region ISerializable support

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		protected BitFieldsDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_bitFieldDescriptors = (List<BitFieldDescriptor>)info.GetValue("_bitFieldDescriptors", typeof(List<BitFieldDescriptor>));
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_bitFieldDescriptors", _bitFieldDescriptors);
		}

		#endregion ISerializable support

		/// <summary>
		/// Get the <see cref="BitFieldDescriptor"/> count.
		/// </summary>
		public int FieldsCount
		{
			get { return _bitFieldDescriptors.Count; }
		}

		/// <summary>
		/// Gets the <see cref="BitFieldDescriptor"/>'s contained in this instance.
		/// </summary>
		/// <returns></returns>
		public BitFieldDescriptor[] GetFields()
		{
			return _bitFieldDescriptors.ToArray();
		}

		/// <summary>
		/// Gets the individual bit field values from the supplied packed value.
		/// </summary>
		/// <param name="value">The entire value of the the <see cref="BitFieldsDescriptor"/>'s.</param>
		/// <param name="valueIndex">The position in <paramref name="value"/> at which the descriptor's elements start.</param>
		/// <returns>A <see cref="TextValue"/> representing the combined BitField values from <paramref name="value"/>.</returns>
		public TextValue GetValue(TextValue value, int valueIndex)
		{
			// Packing starts from 0, so bits not covered by any field come out cleared.
			var bitFieldValue = new TextValue("0");
			for(var i = 0; i < _bitFieldDescriptors.Count; i++)
			{
				// The value holds one element per field, starting at valueIndex, in field order.
				// With valueIndex 2 and three fields, elements 2, 3 and 4 are read.
				bitFieldValue = _bitFieldDescriptors[i].DataTypeDescriptor.InsertFieldValue(value[valueIndex + i], bitFieldValue);
			}
			return bitFieldValue;
		}

		/// <summary>
		/// Returns a value derived by inserting the bit field specific values from <paramref name="bitFieldDescriptorsWithFieldValues"/> into <paramref name="initialValue"/>.
		/// </summary>
		/// <param name="bitFieldDescriptorsWithFieldValues">The bit field 
		/// specific Nameed values as specified by the SID file and the user.</param>
		/// <param name="initialValue">The initial (bast) value into which the specific values should
		/// be inserted.</param>
		/// <returns></returns>
		public TextValue CreateValue(IDictionary<ParameterDescriptor, TextValue> bitFieldDescriptorsWithFieldValues, TextValue initialValue)
		{
			// The initial value supplies the bits of any field not given in the dictionary.
			var resultValue = initialValue ?? new TextValue("0");
			foreach (var bitFieldDescriptor in _bitFieldDescriptors)
			{
				// Keys are matched by name suffix, skipping keys that a longer field name also
				// matches, and the first match wins.
				var key = bitFieldDescriptorsWithFieldValues.Keys.FirstOrDefault(fieldDescriptor => fieldDescriptor.Name.ToString().EndsWith(bitFieldDescriptor.Name)
					&& !_bitFieldDescriptors.Any(other => other.Name.Length > bitFieldDescriptor.Name.Length && fieldDescriptor.Name.ToString().EndsWith(other.Name)));
				// Without an initial value every field must have a supplied value, or the call
				// throws.
				if (key == null && initialValue == null)
				{
					throw new ArgumentException("Invalid value");
				}
				if (key == null)
				{
					continue;
				}

				var value = bitFieldDescriptorsWithFieldValues[key];
				// A value this field cannot parse aborts the whole call; no partial result is
				// returned.
				if (!bitFieldDescriptor.DataTypeDescriptor.CanParse(value))
				{
					throw new ArgumentException("Invalid value");
				}

				resultValue = bitFieldDescriptor.DataTypeDescriptor.InsertFieldValue(value, resultValue);
			}
			return resultValue;
		}

		/// <summary>
		/// Populates a list of <see cref="ParameterDescriptor"/>s respective to the bit fields within this <see cref="BitFieldsDescriptor"/>.
		/// </summary>
		/// <param name="namePrefix">Base name of the <see cref="ParameterDescriptor"/>.</param>
		/// <param name="access">Defines what type of access this <see cref="ParameterDescriptor"/> supports (ReadOnly or ReadWrite).</param>
		/// <param name="isHidden">Defines if the <see cref="ParameterDescriptor"/> should be displayed or not.</param>
		/// <param name="baseInitialValue">Init value of all bit fields.</param>
		/// <param name="readSecurityLevel">The read security level for <see cref="ParameterDescriptor"/>.</param>
		/// <param name="writeSecurityLevel">The write security level for <see cref="ParameterDescriptor"/>.</param>
		/// <param name="nonVolatileGroupNumber">The non-volatile group number of the parameter.</param>
		/// <param name="parameterDescriptors">The list of <see cref="ParameterDescriptor"/>s to be populated from the <see cref="BitFieldsDescriptor"/>.</param>
		public void CreateParameterDescriptors(string namePrefix, AccessType access, bool isHidden,
			TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber,
			List<ParameterDescriptor> parameterDescriptors)
		{
			// One parameter is added per field, in field order, appended to the caller's list.
			foreach (var bitField in _bitFieldDescriptors)
			{
				parameterDescriptors.Add(bitField.CreateParameterDescriptor(namePrefix,
					access, isHidden, baseInitialValue, readSecurityLevel, writeSecurityLevel, nonVolatileGroupNumber));
			}
		}
	}
}
