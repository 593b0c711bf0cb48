/*
 * Describes an integer field of Size bits at a bit position inside another integer parameter's
 * value, which is named by the base parameter name. GetFieldValue and PutFieldValue mask and shift
 * that field within the base value, read as a 32-bit unsigned number. ExtractFieldValue and
 * InsertFieldValue add sign handling on top of them. Validation uses regular expressions built
 * from the culture's sign characters, and range checks compare long values against the limits.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldIntegerDescriptor : IntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        private readonly ParameterName _baseParameterName;
        private readonly int _position;

        public BitFieldIntegerDescriptor(int size, bool isSigned, ParameterName baseParameterName, int position)
            : base(size, isSigned)
        {
            _baseParameterName = baseParameterName;
            _position = position;
        }

        internal BitFieldIntegerDescriptor(BitFieldIntegerDescriptor bitFieldIntegerDescriptor, ParameterName baseParameterName)
            : base(bitFieldIntegerDescriptor.Size, bitFieldIntegerDescriptor.IsSigned)
        {
            _baseParameterName = baseParameterName;
            _position = bitFieldIntegerDescriptor.Position;
        }

        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldIntegerDescriptor(this, baseParameterName);
        }

        protected BitFieldIntegerDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _baseParameterName = (ParameterName)info.GetValue("_baseParameterName", typeof(ParameterName));
            _position = info.GetInt32("_position");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_baseParameterName", _baseParameterName);
            info.AddValue("_position", _position);
        }

        /// <summary>
        /// Signed fields are sign-extended by shifting the field's top bit into bit 31 and then
        /// arithmetic-shifting back. With Size 4, raw 14 (binary 1110) shifts left 28 and right 28
        /// to give -2.
        /// </summary>
        public String ExtractFieldValue(TextValue baseValue)
        {
            var fieldValue = GetFieldValue(baseValue);
            if (IsSigned)
            {
                var signedFieldValue = (int)fieldValue << (32 - Size);
                signedFieldValue >>= 32 - Size;
                return signedFieldValue.ToString();
            }
            return fieldValue.ToString();
        }

        /// <summary>
        /// The input is cut to its low Size bits before it is placed. With Size 4, -2 becomes
        /// 0xFFFFFFFE &amp; 15 = 14.
        /// </summary>
        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            var mask = (uint)(1 << Size) - 1;
            var value = mask & (uint)fieldValue.AsLong();
            return PutFieldValue(value, baseValue, _position);
        }


        public ParameterName BaseParameterName
        {
            get { return _baseParameterName; }
        }

        public bool IsValidValue(TextValue inputValue)
        {
          return Regex.IsMatch(inputValue.AsString(), RegularExpression(inputValue.CultureInfo.NumberFormat), RegexOptions.IgnoreCase);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return Regex.IsMatch(inputValue.AsString(), PartialInputRegularExpression(inputValue.CultureInfo.NumberFormat), RegexOptions.IgnoreCase);
        }

        public override String Format(TextValue value, String format, IFormatProvider provider)
        {
            return value.AsString();
        }

        /// <summary>
        /// Exclusive limits are narrowed by one, so minimum 0 exclusive and maximum 10 inclusive
        /// accept 1 to 10. Any exception while reading the limits or the input makes the value
        /// invalid instead of propagating.
        /// </summary>
        public bool IsValidValue(TextValue inputValue, RangeLimitDescriptor minimumValue, RangeLimitDescriptor maximumValue)
        {
            try
            {
                var min = minimumValue.ConstantValue.AsLong();
                var max = maximumValue.ConstantValue.AsLong();
                var value = inputValue.AsLong();
                var valueMin = minimumValue.Inclusive ? min : min + 1;
                var valueMax = maximumValue.Inclusive ? max : max - 1;
                return valueMin <= value && value <= valueMax;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public int Position
        {
            get
            {
                return _position;
            }
        }

        /// <summary>
        /// Example: Size 3 at position 4 gives mask 0x70. Base 181 (0xB5) masked is 0x30, and
        /// shifted right by 4 that gives 3.
        /// </summary>
        public uint GetFieldValue(TextValue baseValue)
        {
            var mask = CreateMask();
            var baseValueAsLong = (uint)baseValue.AsLong();
            var maskedValue = baseValueAsLong & mask;

            return maskedValue >> _position;
        }

        /// <summary>
        /// Clears this field's bits in the base value, then ORs in fieldValue shifted by position.
        /// fieldValue is not masked here, so it must already fit in Size bits. Example: Size 3 at
        /// position 4, base 0xB5 and value 5 give 0x85 | 0x50 = 213, returned as decimal text.
        /// </summary>
        public TextValue PutFieldValue(uint fieldValue, TextValue baseValue, int position)
        {
            var originalMask = ~CreateMask();
            var baseValueAsLong = (uint)baseValue.AsLong();
            var masked = (fieldValue<<position) | (originalMask & baseValueAsLong);
            return new TextValue(masked.ToString());
        }

        /// <summary>
        /// Builds Size one-bits shifted up to the field's position, so Size 3 at position 4 gives
        /// 0x70.
        /// </summary>
        private uint CreateMask()
        {
            return (uint) ((1 << Size) - 1) << _position;
        }

        /// <summary>
        /// Requires at least one digit after an optional negative or positive sign from the given
        /// culture.
        /// </summary>
        new private static string RegularExpression(NumberFormatInfo numberFormatInfo)
        {
            return "^[" + Regex.Escape(numberFormatInfo.NegativeSign) +
                   Regex.Escape(numberFormatInfo.PositiveSign) + "]?([0-9]+)$" ;
        }

        /// <summary>
        /// Works like the full-value pattern but allows zero digits, so an empty string or a lone
        /// sign still matches.
        /// </summary>
        private static string PartialInputRegularExpression(NumberFormatInfo numberFormatInfo)
        {
            return "^[" + Regex.Escape(numberFormatInfo.NegativeSign) +
                   Regex.Escape(numberFormatInfo.PositiveSign) + "]?([0-9]*)$";
        }

    }
}
