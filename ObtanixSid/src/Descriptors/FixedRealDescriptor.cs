using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Encapsulates the metadata needed to describe and support a Servlink fixed point real value data subtype.
    /// </summary>
    [Serializable]
    public class FixedRealDescriptor : ISerializable, INumericDescriptor, IBasicDataTypeDescriptor
    {
        #region Constants

        /// <summary>
        /// The <see cref="ServlinkTypeId"/> associated with this descriptor class.
        /// </summary>
        private const byte FixedRealServlinkTypeId = 0x30;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The number of bits used for whole part of the real.
        /// </summary>
        private readonly int _wholeSize;

        /// <summary>
        /// The number of bits used for fractional part of the real.
        /// </summary>
        private readonly int _fractionSize;

        #endregion Fields

        #region Construction
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedRealDescriptor"/> class.
        /// </summary>
        /// <param name="wholeSize">The number of bits used to represent the whole part of the value.</param>
        /// <param name="fractionSize">The number of bits used to represent the fraction of the value.</param>
        public FixedRealDescriptor(int wholeSize, int fractionSize)
            : this(wholeSize, fractionSize, 10) { }

        /// <summary>
        /// Percentage bound used when stepping values. The two-argument constructor and
        /// deserialization both fall back to 10 when nothing else is given.
        /// </summary>
        private UInt32 _maximumPercentageChange = 10;

        /// <summary>
        /// The sizes are stored without checks. Only 16 and 16 can be streamed, so any other pair
        /// throws NotSupportedException on read, write or type-ID write.
        /// </summary>
        public FixedRealDescriptor(int wholeSize, int fractionSize, UInt32 maximumPercentageChange) {
            _wholeSize = wholeSize;
            _fractionSize = fractionSize;
            _maximumPercentageChange = maximumPercentageChange;
        }

        #endregion Construction

        #region Serialization

        /// <summary>
        /// Streams written before the percentage field existed carry no "_maximumPercentageChange"
        /// entry. Those, and a stored zero, both come back as 10, so a deserialized descriptor
        /// never has a zero bound.
        /// </summary>
        protected FixedRealDescriptor(SerializationInfo info, StreamingContext context)
        {
            _wholeSize = info.GetInt32("_wholeSize");
            _fractionSize = info.GetInt32("_fractionSize");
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
        /// The field names here must match the keys read in the serialization constructor, or old
        /// and new streams stop round-tripping.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_wholeSize", _wholeSize);
            info.AddValue("_fractionSize", _fractionSize);
            info.AddValue("_maximumPercentageChange", _maximumPercentageChange);
        }
        #endregion Serialization

        #region Properties

        /// <summary>
        /// Gets the number of bits allocated to represent the whole portion of a value described by this instance.
        /// </summary>
        public int WholeSize { get { return _wholeSize; } }

        /// <summary>
        /// Gets the number of bits allocated to represent the decimal portion of a value described by this instance.
        /// </summary>
        public int FractionSize { get { return _fractionSize; } }

        #endregion Properties
      
        /// <summary>
        /// Compares the <see cref="WholeSize"/> and <see cref="FractionSize"/> of this and the specified <see cref="FixedRealDescriptor"/> instance.
        /// </summary>
        /// <param name="obj">The <see cref="FixedRealDescriptor"/> to compare to this instance.</param>
        /// <returns><c>true</c> if the size values are all the same; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Only the two bit sizes take part in equality. Two descriptors that differ only in
            // maximum percentage change compare equal.
            FixedRealDescriptor descriptor = obj as FixedRealDescriptor;
            if (descriptor == null)
            {
                return false;
            }

            return (_wholeSize == descriptor._wholeSize) && (_fractionSize == descriptor._fractionSize);
        }

        /// <summary>
        /// Gets the hashcode for this object.
        /// </summary>
        /// <returns>The object's hashcode.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the two sizes, the same fields that Equals compares.
            return (_wholeSize * 397) ^ _fractionSize;
        }

        #region Private Methods
        
        /// <summary>
        /// Returns the maximum whole part of the value described by this instance.
        /// </summary>
        private decimal MaxWholeValue
        {
            // Signed whole part. For 16 bits this is 2^15 - 1 = 32767.
            get { return (decimal)Math.Pow(2, (WholeSize - 1)) - 1; }
        }

        /// <summary>
        /// Returns the maximum fractional part of the value described by this instance.
        /// </summary>
        private decimal MaxFractionalValue
        {
            get
            {
                // Starts at 0.0: zero with scale 1.
                decimal result = new decimal(0, 0, 0, false, ((byte)(1)));
                decimal bitWeight = 1;
                for (int i = 0; i < FractionSize; i++)
                {
                    // Multiplies by 0.5 each pass, giving a running sum of 0.5 + 0.25 + and so on.
                    // For FractionSize 2 that is 0.5 + 0.25 = 0.75.
                    bitWeight = bitWeight * new decimal(5, 0, 0, false, ((byte)(1)));
                    result += bitWeight;
                }

                return result;
            }
        }

        #endregion Private Methods
      
        #region IDataTypeDescriptor members

        /// <summary>
        /// Gets the number of bytes used to represent the real value.
        /// </summary>
        public int ByteCount
        {
            // Integer division. For 16+16 bits this is 4 bytes, and bit totals that are not a
            // multiple of 8 round down.
            get { return (_wholeSize + _fractionSize) / 8; }
        }
        
        /// <summary>
        /// Gets the default minimum value limit that should be used with this data type.
        /// </summary>
        /// <returns>The minimum range limit descriptor.</returns>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // Built as invariant-culture text so that IsRangeConstrained can compare it by
            // equality with limits read from the file.
            return new RangeLimitDescriptor(true, new TextValue((-MaxWholeValue - MaxFractionalValue).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Gets the default maximum value limit that should be used with this data type.
        /// </summary>
        /// <returns>The maximum range limit descriptor.</returns>
        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue((MaxWholeValue + MaxFractionalValue).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Determines whether the specified text value can be parsed by this domain descriptor.
        /// </summary>
        /// <param name="inputValue">The text value.</param>
        /// <returns><c>true</c> if the value can be parsed; otherwise, <c>false</c>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            // Accepts an optional sign, an optional integer part ending in the culture's decimal
            // separator, required digits, and an optional exponent. "1.5e3" matches; "1." and ".",
            // which have no digits after the separator, do not. The sign class is built from the
            // culture's sign strings, so a multi-character sign only matches as single characters.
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
            // Same shape as CanParse, but the digits and exponent digits may be missing, so text
            // typed partway through still passes. "-", "1." and "1e" all match, and so does an
            // empty string.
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
        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                // The rethrow keeps the original exception for the caller; the trace only records
                // it.
                decimal decimalValue = value.AsDecimal(); // Might throw an exception
                return decimalValue.ToString(numberFormat, provider);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("FixedRealDescriptor.Format(): " + e);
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
            // Any limit that differs from the type defaults, even only in text form, counts as
            // constrained. "32767.9" against the computed default string would count as
            // constrained.
            return !(DefaultMinimumRangeLimit().Equals(minimum) && DefaultMaximumRangeLimit().Equals(maximum));
        }
        
        /// <summary>
        /// Writes the specified text value to the provided data stream using the appropriate size and format.
        /// </summary>
        /// <param name="value">The text value.</param>
        /// <param name="dataStream">The data stream.</param>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // The 16x16 layout is the only one the stream has a method for.
            if ((_wholeSize != 16) || (_fractionSize != 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");
            }
            dataStream.WriteFixed16x16(value.AsDecimal());
        }

        /// <summary>
        /// Reads a value of this type from the specified <see cref="DataStream"/>.
        /// </summary>
        /// <param name="dataStream">The <see cref="DataStream"/> from which the value should be read.</param>
        /// <returns>The text value read from the data stream.</returns>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            if ((_wholeSize != 16) || (_fractionSize != 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");
            }
            // Written back as invariant-culture text so that later AsDecimal parsing does not
            // depend on the user's culture.
            return new TextValue(dataStream.ReadFixed16x16().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the Servlink type ID of the data type into the provided data stream (for eventual transmission).
        /// </summary>
        /// <param name="dataStream">The data stream.</param>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if ((_wholeSize != 16) || (_fractionSize != 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");
            }
            // The type ID is only emitted for the layout that can actually be streamed.
            dataStream.WriteUInt8((Byte)FixedRealServlinkTypeId);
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
            return value1.AsDecimal().CompareTo(value2.AsDecimal());
        }

        /// <summary>
        /// Formats the specified formattable value (used in an <see cref="ExpressionParameterDescriptor"/>) using the specified culture.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The formatted value.</returns>
        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // "g" may round a decimal differently from the stored text. FloatDescriptor uses "r"
            // for the same job.
            return value.ToString("g", cultureInfo);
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
            return value.AsDecimal();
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
            // Start from +1 or -1 by sign, then add the percentage. For 10%, a positive value
            // gives |1 + 0.1| = 1.1. A negative value gives |-1 + 0.1| = 0.9, so the product still
            // moves toward positive.
            float increment = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;
            increment = Math.Abs(increment + (Convert.ToSingle(incrementPercentage) / 100));

            // Within ±0.2, multiplying would barely move the value and cannot move zero at all, so
            // a fixed step of 0.01 is added instead. A value of 5 at 10% becomes 5.5; a value of
            // 0.1 becomes 0.11.
            if ((Compare(value, new TextValue("-0.2")) < 0) || (Compare(value, new TextValue("0.2")) > 0)) {
                // The factor passes through float. 1.1f renders as "1.1", but other percentages
                // may carry float rounding into the decimal product.
                return Multiply(value, numberFormat, cultureInfo, new TextValue(increment.ToString(CultureInfo.InvariantCulture)));
            }
            return Add(value, numberFormat, cultureInfo, new TextValue("0.01"));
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
            // The mirror of Increment. For 10%, a positive value gives |1 - 0.1| = 0.9 and a
            // negative value gives |-1 - 0.1| = 1.1, both moving toward the negative. A percentage
            // over 200 flips the sign of a positive value, because the absolute value folds it
            // back.
            float decrement = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;
            decrement = Math.Abs(decrement - (Convert.ToSingle(decrementPercentage) / 100));

            // Near zero, 0.01 is subtracted so that a value of 0 still moves, to -0.01.
            if ((Compare(value, new TextValue("-0.2")) < 0) || (Compare(value, new TextValue("0.2")) > 0)) {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(decrement.ToString(CultureInfo.InvariantCulture)));
            }
            return Subtract(value, numberFormat, cultureInfo, new TextValue("0.01"));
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
            return (value.AsDecimal() + addValue.AsDecimal()).ToString(numberFormat, cultureInfo);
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
            return (value.AsDecimal() - subtractValue.AsDecimal()).ToString(numberFormat, cultureInfo);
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
            return (value.AsDecimal() * multiplyValue.AsDecimal()).ToString(numberFormat, cultureInfo);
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
            // A zero divisor throws DivideByZeroException for decimal.
            return (value.AsDecimal() / divideValue.AsDecimal()).ToString(numberFormat, cultureInfo);
        }

        /// <summary>
        /// Gets or sets the maximum percentage change.
        /// </summary>
        /// <value>
        /// The maximum percentage change of this parameter.
        /// </value>
        public UInt32 MaximumPercentageChange { get { return _maximumPercentageChange; } set { _maximumPercentageChange = value; } }
        #endregion  IDataTypeDescriptor members

        /// <summary>
        /// Builds the appropriate data type descriptor for this type and the specified Servlink type ID (if supported).
        /// </summary>
        /// <param name="servlinkTypeId">The Servlink type ID.</param>
        /// <returns>The new descriptor, or <c>null</c> if the specified Servlink type ID is not supported.</returns>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Only the 16x16 layout is known by type ID. Any other ID returns null so the caller
            // can try other descriptor types.
            if (servlinkTypeId == FixedRealServlinkTypeId)
            {
                return new FixedRealDescriptor(16, 16);
            }
            return null;
        }
    }
}
