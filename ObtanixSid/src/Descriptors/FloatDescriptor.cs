using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Encapsulates the metadata needed to describe and support a Servlink floating point real value data subtype of
    /// varying precision.
    /// </summary>  
    [Serializable]
    public class FloatDescriptor : ISerializable, INumericDescriptor, IBasicDataTypeDescriptor
    {
        #region Constants
        
        /// <summary>
        /// The <see cref="ServlinkTypeId"/> associated with the single-precision descriptor class.
        /// </summary>
        private const byte FloatServlinkTypeId = 0x20;

        #endregion // Constants

        /// <summary>
        /// The precision of the values described by this instance.
        /// </summary>
        private readonly PrecisionEnum _precision;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatDescriptor"/> class.
        /// </summary>
        /// <param name="precisionString">
        /// The <see cref="PrecisionEnum" /> value associated with this descriptor.
        /// </param>
        public FloatDescriptor(PrecisionEnum precisionString)
            : this(precisionString, 10) { }

        /// <summary>
        /// Percentage bound used when stepping values. It defaults to 10, as in
        /// FixedRealDescriptor.
        /// </summary>
        private UInt32 _maximumPercentageChange = 10;

        /// <summary>
        /// Rejecting anything other than Single means the Double branches in this class cannot be
        /// reached through the constructors. Deserialized data is not checked the same way.
        /// </summary>
        public FloatDescriptor(PrecisionEnum precision, UInt32 maximumPercentageChange) {
            if (precision != PrecisionEnum.Single)
            {
                throw new NotImplementedException("Float: only single precision currently implemented");
            }

            _precision = precision;
            _maximumPercentageChange = maximumPercentageChange;
        }
        #region Serialization

        /// <summary>
        /// A missing or zero "_maximumPercentageChange" entry falls back to 10, so older streams
        /// load. The precision is not re-checked here.
        /// </summary>
        protected FloatDescriptor(SerializationInfo info, StreamingContext context)
        {
            _precision = (PrecisionEnum)info.GetValue("_precision", typeof(PrecisionEnum));
            if (info.Exists("_maximumPercentageChange")) {
                _maximumPercentageChange = info.GetUInt32("_maximumPercentageChange");
            }
            else {
                _maximumPercentageChange = 10;
            }
            if (_maximumPercentageChange == 0) {
                _maximumPercentageChange = 10;
            }
        }
       
        /// <summary>
        /// The key names must stay in step with the serialization constructor.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_precision", _precision);
            info.AddValue("_maximumPercentageChange", _maximumPercentageChange);
        }

        #endregion Serialization

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets the <see cref="PrecisionEnum" /> value associated with this descriptor.
        /// </summary>
        public PrecisionEnum Precision { get { return _precision; } }

        #endregion // Properties

        /// <summary>
        /// Compares the <see cref="PrecisionEnum" /> values of this and the specified instance.
        /// </summary>
        /// <param name="obj">The <see cref="FloatDescriptor" /> to compare to this instance.</param>
        /// <returns>
        /// <c>true</c> if the values are the same; <c>false</c> otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            FloatDescriptor descriptor = obj as FloatDescriptor;
            if (descriptor == null)
            {
                return false;
            }

            // Only precision is compared, so the percentage bound does not affect equality.
            return _precision == descriptor._precision;
        }

        /// <summary>
        /// Gets the hashcode for this object.
        /// </summary>
        /// <returns>The object's hashcode.</returns>
        public override int GetHashCode()
        {
            // The hash is based on precision, matching Equals.
            return _precision.GetHashCode();
        }

        #region IDataTypeDescriptor members
       
        /// <summary>
        /// Gets the number of bytes used to represent the real value.
        /// </summary>
        public int ByteCount
        {
            get
            {
                if (_precision.Equals(PrecisionEnum.Single))
                {
                    return 4;
                }
                
                // Reached only for Double.
                return 8; // (_precision == PrecisionEnum.Double)
            }
        }

        /// <summary>
        /// Gets the default minimum value limit that should be used with this data type.
        /// </summary>
        /// <returns>The minimum range limit descriptor.</returns>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // Limits use round-trip "r" text so that the exact float extreme survives being parsed
            // again. IsRangeConstrained depends on matching this exact text.
            return new RangeLimitDescriptor(true,
                    new TextValue((_precision == PrecisionEnum.Single) ? ToInvariantString(float.MinValue) : ToInvariantString(double.MinValue)));
        }

        /// <summary>
        /// Gets the default maximum value limit that should be used with this data type.
        /// </summary>
        /// <returns>The maximum range limit descriptor.</returns>
        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return new RangeLimitDescriptor(true,
                new TextValue((_precision == PrecisionEnum.Single) ? ToInvariantString(float.MaxValue) : ToInvariantString(double.MaxValue)));
        }

        /// <summary>
        /// Determines whether the specified text value can be parsed by this domain descriptor.
        /// </summary>
        /// <param name="inputValue">The text value.</param>
        /// <returns><c>true</c> if the value can be parsed; otherwise, <c>false</c>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            // Same grammar as in FixedRealDescriptor. The digits after the separator are required,
            // and the exponent needs digits.
            const string regex = @"^[{0}{1}]?(\d*{2})?\d+([eE][{0}{1}]?\d+)?$";
            var pattern = string.Format(regex,
                Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign),
                Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign),
                Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator));
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Tests whether the specified input value is valid for a partial parsing operation.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <returns><c>true</c> if valid for a partial parse; otherwise, <c>false</c>.</returns>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            // This looser version allows an empty string, a lone sign, a trailing separator or an
            // unfinished exponent while the user is still typing.
            const string regex = @"^[{0}{1}]?(\d*{2})?(\d+([eE][{0}{1}]?\d*)?)?$";
            var pattern = string.Format(regex,
                Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign),
                Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign),
                Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator));
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Formats the specified text value.
        /// </summary>
        /// <param name="value">The text value.</param>
        /// <param name="numberFormat">The format string.</param>
        /// <param name="provider">The format provider.</param>
        /// <returns>The formatted output value.</returns>
        public virtual string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                string valueString;

                if (_precision != PrecisionEnum.Single)
                {
                    double doubleValue = value.AsDouble(); // Might throw an exception
                    // FixFormat turns a missing format or "g" into "r" so the displayed text
                    // parses back to the same float.
                    valueString = doubleValue.ToString(FixFormat(numberFormat), provider);
                }
                else
                {
                    float floatValue = value.AsFloat(); // Might throw an exception
                    valueString = floatValue.ToString(FixFormat(numberFormat), provider);
                }
                return valueString;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("FloatDescriptor.Format(): " + e);
                throw;
            }
        }

        /// <summary>
        /// Gets whether the specified range limits describe a constrained range for this data type.
        /// </summary>
        /// <param name="minimum">The minimum range limit.</param>
        /// <param name="maximum">The maximum range limit.</param>
        /// <returns><c>true</c> if the range is constrained; <c>false</c> otherwise.</returns>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // Equality with the "r" default strings decides whether the range counts as
            // constrained. Equivalent values written differently count as constrained.
            return !(DefaultMinimumRangeLimit().Equals(minimum) && DefaultMaximumRangeLimit().Equals(maximum));
        }
        
        /// <summary>
        /// Writes the specified text value to the provided data stream using the appropriate size and format.
        /// </summary>
        /// <param name="value">The text value.</param>
        /// <param name="dataStream">The data stream.</param>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Convert to bytes, just to test that we can
            BitConverter.GetBytes(value.AsFloat()); // May throw exception

            // Always written as a 4-byte single, which matches the only precision the constructors
            // allow.
            dataStream.WriteSingle(value.AsFloat());
        }

        /// <summary>
        /// Reads a value of this type from the specified <see cref="DataStream"/>.
        /// </summary>
        /// <param name="dataStream">The <see cref="DataStream"/> from which the value should be read.</param>
        /// <returns>The text value read from the data stream.</returns>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // "r" keeps every bit of the read float when the text is parsed back.
            return new TextValue(ToInvariantString(dataStream.ReadSingle()));
        }

        /// <summary>
        /// Writes the Servlink type ID of the data type into the provided data stream (for eventual transmission).
        /// </summary>
        /// <param name="dataStream">The data stream.</param>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            // The single ID is written regardless of precision.
            dataStream.WriteUInt8(FloatServlinkTypeId);
        }

        /// <summary>
        /// Compares two values for equality or relative comparison.
        /// </summary>
        /// <param name="value1">The first text value.</param>
        /// <param name="value2">The second text value.</param>
        /// <returns>
        /// 0 if the two values are equal; a value less than 0 if <c>value1</c> is less
        /// than <c>value2</c>; a value greater than 0 if <c>value1</c> is greater than
        /// <c>value2</c>.
        /// </returns>
        public int Compare(TextValue value1, TextValue value2)
        {
            if (_precision != PrecisionEnum.Single)
            {
                return value1.AsDouble().CompareTo(value2.AsDouble());
            }
            // Comparison is done at float precision. Values that differ only beyond float
            // precision compare equal.
            return value1.AsFloat().CompareTo(value2.AsFloat());
        }

        /// <summary>
        /// Formats the specified formattable value (used in an <see cref="ExpressionParameterDescriptor"/>) using the specified culture.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The formatted value.</returns>
        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // Unlike FixedRealDescriptor, this uses "r" so that expression values round-trip
            // exactly.
            return value.ToString("r", cultureInfo);
        }

        private string ToInvariantString(IFormattable value)
        {
            return value.ToString("r", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a <see cref="TextValue"/> instance from the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>A TextValue instance for this datatype.</returns>
        /// <exception cref="ArgumentException">If the string value is invalid for this datatype.</exception>
        public TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);
            if (!CanParse(textValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return textValue;
        }

        /// <summary>
        /// Indicates whether values described by this descriptor can support text search parameter matching.
        /// </summary>
        /// <value><c>true</c> if text search is supported; <c>false</c> otherwise.</value>
        public bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Converts a <see cref="TextValue" /> to a <see cref="IConvertible" />.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>An IConvertible version of the specified TextValue.</returns>
        public IConvertible ConvertToPrimitive(TextValue value)
        {
            if (_precision == PrecisionEnum.Double)
                return value.AsDouble();
            return value.AsFloat();
        }

        /// <summary>
        /// Increments the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="incrementPercentage">The amount of the increment.</param>
        /// <returns> The incremented value formatted using the specified number format and culture </returns>
        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, UInt32 incrementPercentage) {
            // Same stepping rule as FixedRealDescriptor. A factor of |±1 + p/100| is applied
            // outside ±0.2, and a fixed 0.01 is added inside it. The factor is stored with "r"
            // text so it reaches Multiply at full float precision.
            float increment = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;
            increment = Math.Abs(increment + (Convert.ToSingle(incrementPercentage) / 100));

            // Comparison uses float, but Multiply and Add work in double. A value at exactly 0.2
            // therefore gets the fixed step.
            if ((Compare(value, new TextValue("-0.2")) < 0) || (Compare(value, new TextValue("0.2")) > 0)) {
                return Multiply(value, FixFormat(numberFormat), cultureInfo, new TextValue(ToInvariantString(increment)));
            }
            return Add(value, FixFormat(numberFormat), cultureInfo, new TextValue("0.01"));
        }

        /// <summary>
        /// Decrements the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="decrementPercentage">The amount of the decrement.</param>
        /// <returns> The decremented value formatted using the specified number format and culture </returns>
        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, UInt32 decrementPercentage) {
            // The mirror of Increment. For 10%, a positive value is multiplied by 0.9 and a
            // negative one by 1.1. Near zero, 0.01 is subtracted.
            float decrement = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;
            decrement = Math.Abs(decrement - (Convert.ToSingle(decrementPercentage) / 100));

            if ((Compare(value, new TextValue("-0.2")) < 0) || (Compare(value, new TextValue("0.2")) > 0)) {
                return Multiply(value, FixFormat(numberFormat), cultureInfo, new TextValue(ToInvariantString(decrement)));
            }
            return Subtract(value, FixFormat(numberFormat), cultureInfo, new TextValue("0.01"));
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="addValue">The add value.</param>
        /// <returns> The resulting value formatted using the specified number format and culture </returns>
        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue) {
            // The arithmetic is done in double even for single precision, so the result text can
            // carry digits that are lost when it is later read back as a float.
            return (value.AsDouble() + addValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        /// <summary>
        /// Subtracts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="subtractValue">The subtract value.</param>
        /// <returns> The resulting value formatted using the specified number format and culture </returns>
        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue) {
            return (value.AsDouble() - subtractValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        /// <summary>
        /// Multiplies the specified value by the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="multiplyValue">The multiply value.</param>
        /// <returns> The resulting value formatted using the specified number format and culture </returns>
        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue) {
            return (value.AsDouble() * multiplyValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        /// <summary>
        /// Divides the specified value by the provided value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <param name="divideValue">The divideValue value.</param>
        /// <returns> The resulting value formatted using the specified number format and culture </returns>
        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue) {
            // Double division by zero gives infinity or NaN text rather than throwing.
            return (value.AsDouble() / divideValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        /// <summary>
        /// Gets or sets the maximum percentage change.
        /// </summary>
        /// <value>
        /// The maximum percentage change of this parameter.
        /// </value>
        public UInt32 MaximumPercentageChange { get { return _maximumPercentageChange; } set { _maximumPercentageChange = value; } }
        #endregion // IDataTypeDescriptor members

        public override string ToString()
        {
            if (_precision != PrecisionEnum.Single) return "Double";
            return "Single";
        }

        /// <summary>
        /// Builds the appropriate data type descriptor for this type and the specified Servlink type ID (if supported).
        /// </summary>
        /// <param name="servlinkTypeId">The Servlink type ID.</param>
        /// <returns>The new descriptor, or <c>null</c> if the specified Servlink type ID is not supported.</returns>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            
            if (servlinkTypeId == FloatServlinkTypeId)
            {
                return new FloatDescriptor(PrecisionEnum.Single);
            }
            return null;
        }

        /// <summary>
        /// An empty format or "g" would drop float digits. Any other format is passed through
        /// unchanged, and only lowercase "g" is replaced.
        /// </summary>
        private static string FixFormat(string format)
        {
            return (string.IsNullOrEmpty(format) || format.Equals("g") ) ? "r" : format;
        }

        public enum PrecisionEnum
        {
            Single,
            Double
        }
    }
}
