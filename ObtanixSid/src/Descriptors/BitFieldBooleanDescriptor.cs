/*
 * Describes a one-bit boolean field that lives inside a larger integer parameter value. A wrapped
 * one-bit BitFieldIntegerDescriptor holds the base parameter name and bit position and does all
 * the bit work. This class converts between "True"/"False" text and the 0/1 field value.
 * CreateCopy clones the descriptor against another base parameter and keeps the same signedness
 * and position.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        /// <summary>
        /// Holds the size, signedness, base parameter name and bit position; Equals and GetHashCode
        /// depend only on this object.
        /// </summary>
        private readonly BitFieldIntegerDescriptor _bitFieldIntegerDescriptor;

        public BitFieldBooleanDescriptor(bool isSigned, ParameterName baseParameterName, int position)
            : base(1)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(1, isSigned, baseParameterName, position);
        }

        private BitFieldBooleanDescriptor(BitFieldBooleanDescriptor bitFieldBooleanDescriptor, ParameterName baseParameterName)
            : base(1)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(bitFieldBooleanDescriptor._bitFieldIntegerDescriptor,
                baseParameterName);
        }

        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldBooleanDescriptor(this, baseParameterName);
        }

        /// <summary>
        /// Reads the wrapped descriptor when it was stored as one entry. Otherwise it rebuilds it
        /// from the separate "_size", "_isSigned", "_bitVectorName" and "_bitPosition" entries, so
        /// both stream layouts load.
        /// </summary>
        protected BitFieldBooleanDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info.Exists("_bitFieldIntegerDescriptor"))
            {
                _bitFieldIntegerDescriptor = (BitFieldIntegerDescriptor)info.GetValue("_bitFieldIntegerDescriptor", typeof(BitFieldIntegerDescriptor));
            }
            else
            {
                _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(info.GetInt32("_size"),
                                                                   info.GetBoolean("_isSigned"),
                                                                   (ParameterName)info.GetValue("_bitVectorName", typeof(ParameterName)),
                                                                   info.GetInt32("_bitPosition"));
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitFieldIntegerDescriptor", _bitFieldIntegerDescriptor);
        }

        public int Position
        {
            get
            {
                return _bitFieldIntegerDescriptor.Position;
            }
        }

        /// <summary>
        /// Any nonzero field value gives true, and the text comes from bool.ToString, so it is
        /// "True" or "False".
        /// </summary>
        public String ExtractFieldValue(TextValue baseValue)
        {
            bool result = _bitFieldIntegerDescriptor.GetFieldValue(baseValue) != 0;

            return result.ToString();
        }

        /// <summary>
        /// The field text must parse as a bool, or bool.Parse throws. True is stored as 1 and false
        /// as 0 at this field's position, and the other bits of the base value are kept. For
        /// example, true at position 3 in base 0 gives "8".
        /// </summary>
        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            TextValue bitValue = bool.Parse(fieldValue.AsString()) ? new TextValue("1") : new TextValue("0");

            return _bitFieldIntegerDescriptor.InsertFieldValue(bitValue, baseValue);
        }

        public ParameterName BaseParameterName
        {
            get { return _bitFieldIntegerDescriptor.BaseParameterName; }
        }

        /// <summary>
        /// Accepts exactly bool.TrueString or bool.FalseString, compared case-sensitively.
        /// </summary>
        public bool IsValidValue(TextValue inputValue)
        {
            return inputValue.AsString()
                             .Equals(bool.TrueString) || inputValue.AsString()
                                                                   .Equals(bool.FalseString);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            throw new NotImplementedException("partial boolean values not expected");
        }

        /// <summary>
        /// Range limits do not apply to a boolean, so only the text form is checked.
        /// </summary>
        public bool IsValidValue(TextValue inputValue, RangeLimitDescriptor minimumValue, RangeLimitDescriptor maximumValue)
        {
            return IsValidValue(inputValue);
        }

        public uint GetFieldValue(TextValue baseValue)
        {
            return _bitFieldIntegerDescriptor.GetFieldValue(baseValue);
        }

        public TextValue PutFieldValue(uint fieldValue, TextValue baseValue, int position)
        {
            return _bitFieldIntegerDescriptor.PutFieldValue(fieldValue, baseValue, position);
        }

        /// <summary>
        /// Two boolean bit fields are equal when their wrapped integer descriptors are equal; state
        /// held by the BooleanDescriptor base is not compared.
        /// </summary>
        public override bool Equals(object other)
        {
            var otherBitFieldBooleanDescriptor = other as BitFieldBooleanDescriptor;

            if (otherBitFieldBooleanDescriptor == null)
            {
                return false;
            }

            return Equals(_bitFieldIntegerDescriptor, otherBitFieldBooleanDescriptor._bitFieldIntegerDescriptor);
        }

        public override int GetHashCode()
        {
            return _bitFieldIntegerDescriptor.GetHashCode();
        }
    }
}
