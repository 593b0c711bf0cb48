/*
 * Describes a bit field inside a base parameter whose values are enumerator names rather than
 * plain numbers. Enumeration lookups come from the EnumeratedIntegerDescriptor base, while the bit
 * masking and shifting go to an inner BitFieldIntegerDescriptor built with the same size and sign.
 * Extraction therefore reads the raw bits, turns them into a number and then into a name.
 * Insertion goes the other way, from name to number to packed bits. CreateCopy points the same
 * field at another base parameter, and serialization stores the inner descriptor next to the base
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldEnumeratedIntegerDescriptor : EnumeratedIntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        /// <summary>
        /// Holds the position and base parameter name; its Size and IsSigned are given the same
        /// values as this object's base, so both stay in step.
        /// </summary>
        private readonly BitFieldIntegerDescriptor _bitFieldIntegerDescriptor;

        public BitFieldEnumeratedIntegerDescriptor(int size, bool isSigned, ParameterName baseParameterName, EnumerationDescriptor enumeration, int position)
            : base(size, enumeration, isSigned)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(size, isSigned, baseParameterName, position);
        }

        /// <summary>
        /// Used only by CreateCopy: size, sign and enumeration come from the source, and the
        /// position is copied through the internal BitFieldIntegerDescriptor copy constructor.
        /// </summary>
        private BitFieldEnumeratedIntegerDescriptor(BitFieldEnumeratedIntegerDescriptor bitFieldEnumeratedIntegerDescriptor, ParameterName baseParameterName)
            : base(bitFieldEnumeratedIntegerDescriptor.Size, bitFieldEnumeratedIntegerDescriptor.Enumeration, bitFieldEnumeratedIntegerDescriptor.IsSigned)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(bitFieldEnumeratedIntegerDescriptor._bitFieldIntegerDescriptor,
                baseParameterName);
        }

        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldEnumeratedIntegerDescriptor(this, baseParameterName);
        }

        protected BitFieldEnumeratedIntegerDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _bitFieldIntegerDescriptor = (BitFieldIntegerDescriptor)info.GetValue("_bitFieldIntegerDescriptor", typeof (BitFieldIntegerDescriptor));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This key must match the one read back in the serialization constructor.
            info.AddValue("_bitFieldIntegerDescriptor", _bitFieldIntegerDescriptor);
        }

        public String ExtractFieldValue(TextValue baseValue)
        {
            var fieldValue = _bitFieldIntegerDescriptor.GetFieldValue(baseValue);
            // The raw field value is cast to int and sign extended for signed fields, so negative
            // enumerator values map.
            var intValue = (int)fieldValue;
            // For example, a signed Size 4 field with raw 0xF is shifted left 28 and then
            // arithmetically right 28, giving -1; at Size 32 the int cast alone already gives the
            // signed value.
            if (IsSigned && Size < 32)
                intValue = (intValue << (32 - Size)) >> (32 - Size);
            return Enumeration.GetName(intValue, baseValue.CultureInfo);
        }

        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            // Enumerator names are turned into raw numbers before packing; negative values wrap to
            // large uint values.
            var value = (uint) Enumeration.GetValue(fieldValue);
            // PutFieldValue does not mask the value to the field width, so it is masked here to
            // keep it out of the neighbouring bits.
            if (Size < 32)
                value &= (1u << Size) - 1;
            // Passing the inner descriptor's own Position keeps the cleared bits and the written
            // bits the same.
            return _bitFieldIntegerDescriptor.PutFieldValue(value, baseValue, _bitFieldIntegerDescriptor.Position);
        }

        public ParameterName BaseParameterName
        {
            get { return _bitFieldIntegerDescriptor.BaseParameterName; }
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // Validity uses the inherited enumeration parsing, not the numeric patterns that
            // BitFieldIntegerDescriptor applies.
            return CanParse(inputValue);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return IsPartialInputValid(inputValue);
        }

        public override String Format(TextValue value, String format, IFormatProvider provider)
        {
            // The stored text is returned as it is; format and provider are ignored.
            return value.AsString();
        }

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // Returns false for any limits, so this field is never treated as range constrained.
            return false;
        }
    }
}
