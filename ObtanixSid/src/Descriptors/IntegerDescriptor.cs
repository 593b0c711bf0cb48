/*
 * Describes a fixed-width integer type of 8, 16 or 32 bits, signed or unsigned, and converts
 * values held as TextValue text to and from it. The same switch on _size and _isSigned chooses the
 * default range limits, the CLR type used for formatting, the binary stream read and write, and
 * the one-byte type id. Text is checked with regexes built from the value's culture signs.
 * Arithmetic goes through double and is rounded to long. Increment and Decrement step by one near
 * zero and by a percentage further out. BuildDescriptor turns a type id byte back into a
 * descriptor, the inverse of WriteServlinkTypeIdToStream.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Utility;
using System.Diagnostics;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class IntegerDescriptor : ISerializable, INumericDescriptor, IFormatDescriptor, IDataTypeDescriptor, IBasicDataTypeDescriptor
    {
        /// <summary>
        /// There are six type id bytes, one for each size and sign pair.
        /// WriteServlinkTypeIdToStream writes them and BuildDescriptor matches them, so changing a
        /// value here changes both directions at once.
        /// </summary>
        private const byte Signed8ServlinkTypeId = 130;
        private const byte Unsigned8ServlinkTypeId = 2;
        private const byte Signed16ServlinkTypeId = 3;
        private const byte Unsigned16ServlinkTypeId = 131;
        private const byte Signed32ServlinkTypeId = 4;
        private const byte Unsigned32ServlinkTypeId = 132;
        /// <summary>
        /// Width in bits. Only 8, 16 and 32 are handled by the switches below, and ByteCount
        /// divides it by 8.
        /// </summary>
        private readonly int _size;
        private readonly bool _isSigned;
        /// <summary>
        /// Uses the default maximum percentage change of 10.
        /// </summary>
        public IntegerDescriptor(int size, bool isSigned):this(size, isSigned, 10) {}
        /// <summary>
        /// This initializer is always overwritten, because every constructor assigns the field.
        /// Only the deserializing constructor turns a zero into 10; this constructor and the
        /// property setter keep zero as given.
        /// </summary>
        private uint _maximumPercentageChange = 10;
        public IntegerDescriptor(int size, bool isSigned, uint maximumPercentageChange)
		{
		    _size=size;
            _isSigned = isSigned;
		    _maximumPercentageChange = maximumPercentageChange;
		}

        /// <summary>
        /// Accepts two key layouts. If an unprefixed "_size" key exists, plain names are used.
        /// Otherwise the size and sign are read under keys prefixed with "IntegerDescriptor+". The
        /// percentage key is only looked up unprefixed, and 10 is used when it is absent.
        /// </summary>
        protected IntegerDescriptor(SerializationInfo info, StreamingContext context)
        {
            var integerDescriptorPrefix = "IntegerDescriptor+";
            if (info.Exists("_size"))
            {
                integerDescriptorPrefix = "";
            }
            _size = info.GetInt32(integerDescriptorPrefix + "_size");
            _isSigned = info.GetBoolean(integerDescriptorPrefix + "_isSigned");
            if (info.Exists("_maximumPercentageChange"))
            {
                _maximumPercentageChange = info.GetUInt32("_maximumPercentageChange");
            }
            else
            {
                _maximumPercentageChange = 10;
            }
            // A stored zero is treated like a missing value, so a deserialized descriptor never
            // has a zero percentage.
            if (_maximumPercentageChange == 0)
            {
                _maximumPercentageChange = 10;
            }

        }
        /// <summary>
        /// Writes the unprefixed layout, which the deserializing constructor recognises by the
        /// presence of "_size".
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_size", _size);
            info.AddValue("_isSigned", _isSigned);
            info.AddValue("_maximumPercentageChange", _maximumPercentageChange);
        }

        public int Size
		{
            get { return _size; }
		}

        public bool IsSigned
        {
            get { return _isSigned; }
        }

        public int ByteCount
	    {
            // For example, 16 gives 2 and 32 gives 4.
            get { return _size / 8; }
	    }

        /// <summary>
        /// Returns the smallest value of the matching CLR type as invariant-culture text, for
        /// example "-128" for signed 8-bit or "0" for any unsigned size. Returns null for any other
        /// size.
        /// </summary>
        public virtual RangeLimitDescriptor DefaultMinimumRangeLimit()
	    {
            switch(_size)
            {
                case 8:
                    if (_isSigned)
                    {
                        return new RangeLimitDescriptor(true, new TextValue(sbyte.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        return new RangeLimitDescriptor(true, new TextValue(byte.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                case 16:
                    if (_isSigned)
                    {
                        return new RangeLimitDescriptor(true, new TextValue(short.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        return new RangeLimitDescriptor(true, new TextValue(ushort.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                case 32:
                    if (_isSigned)
                    {
                        return new RangeLimitDescriptor(true, new TextValue(int.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        return new RangeLimitDescriptor(true, new TextValue(uint.MinValue.ToString(CultureInfo.InvariantCulture)));
                    }
                default:
                    return null;
            }
	    }

	    /// <summary>
	    /// Mirrors DefaultMinimumRangeLimit with the largest value, for example "127" for signed
	    /// 8-bit or "65535" for unsigned 16-bit. Returns null for any other size.
	    /// </summary>
	    public virtual RangeLimitDescriptor DefaultMaximumRangeLimit()
	    {
	        switch (_size)
	        {
	            case 8:
	                if (_isSigned)
	                {
	                    return new RangeLimitDescriptor(true, new TextValue(sbyte.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	                else
	                {
	                    return new RangeLimitDescriptor(true, new TextValue(byte.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	            case 16:
	                if (_isSigned)
	                {
	                    return new RangeLimitDescriptor(true, new TextValue(short.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	                else
	                {
	                    return new RangeLimitDescriptor(true, new TextValue(ushort.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	            case 32:
	                if (_isSigned)
	                {
	                    return new RangeLimitDescriptor(true, new TextValue(int.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	                else
	                {
	                    return new RangeLimitDescriptor(true,
	                                                    new TextValue(uint.MaxValue.ToString(CultureInfo.InvariantCulture)));
	                }
	            default:
	                return null;
	        }
	    }

	    /// <summary>
	    /// The whole string must be an optional sign followed by one or more digits. Signed types
	    /// accept the culture's negative or positive sign; unsigned types accept only the positive
	    /// sign. For example, "-5" passes when signed and fails when unsigned. The value is not
	    /// range-checked, so "300" passes for an 8-bit type. Without the ECMAScript option, .NET's
	    /// \d also matches non-ASCII decimal digits.
	    /// </summary>
	    public virtual bool CanParse(TextValue inputValue)
        {
            string regex;
            if (_isSigned)
            {
                regex = string.Format("^[{0}{1}]?\\d+$",
                    Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign),
                    Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign));
            }
            else
            {
                regex = "^" +
                        Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) + "?" +
                        @"\d+$";
            }
            // IgnoreCase has no effect on digits but applies to sign characters.
            return Regex.IsMatch(inputValue.AsString(), regex, RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Same shape as CanParse but with \d*, so an empty string or a lone sign is accepted for
        /// text that is still being typed.
        /// </summary>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            string normalizedRegex;
            if (_isSigned)
            {
                 normalizedRegex = string.Format(@"^[{0}{1}]?\d*$",
                    Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign),
                    Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign));
            }
            else
            {
                normalizedRegex = "^" +
                    Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) + "?" +
                    @"\d*$";
            }
            return Regex.IsMatch(inputValue.AsString(), normalizedRegex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only the exact lowercase "r" is replaced with "g" by GetBestNumberFormat.
        /// </summary>
        private static readonly string RoundTripFormat = "r";
        private static readonly string GeneralFormat = "g";
        
        /// <summary>
        /// Format a value for display.
        /// </summary>
        /// <param name="value">Value to format in textual form.</param>
        /// <param name="numberFormat">The format to use when converting the value. </param>
        /// <param name="provider">The culture-specific formatting information.</param>
        /// <returns>A displayable string.</returns>
        public virtual string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            // Converts the text to the CLR type of this width and sign, then formats it with that
            // type's ToString.
            string numberFormatToBeUsed = GetBestNumberFormat(numberFormat);

            try
            {
                switch (_size)
                {
                    case 8:
                        return _isSigned ? value.AsSByte().ToString(numberFormatToBeUsed, provider) : value.AsByte().ToString(numberFormatToBeUsed, provider);
                    case 16:
                        return _isSigned ? value.AsShort().ToString(numberFormatToBeUsed, provider) : value.AsUShort().ToString(numberFormatToBeUsed, provider);
                    case 32:
                        return _isSigned ? value.AsInt().ToString(numberFormatToBeUsed, provider) : value.AsUInt().ToString(numberFormatToBeUsed, provider);
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any conversion or formatting failure is traced and then thrown again to the
                // caller.
                Trace.WriteLine("IntegerDescriptor.Format(): " + exception);
                throw exception;
            }
            // Reached only when _size is not 8, 16 or 32.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive, so "R" and any other format string pass
        /// through unchanged.
        /// </summary>
        private string GetBestNumberFormat(string numberFormat)
        {
            if (RoundTripFormat.Equals(numberFormat))
            {
                return GeneralFormat;
            }
            else
            {
                return numberFormat;
            }
        }

        /// <summary>
        /// True when either limit differs from the type's default according to
        /// RangeLimitDescriptor.Equals. For example, a signed 8-bit type with limits "-128" and
        /// "100" is constrained because the maximum is not "127".
        /// </summary>
        public virtual bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        /// <summary>
        /// Writes the value in the binary width matching the type. For any other size nothing is
        /// written and no exception is raised.
        /// </summary>
        public virtual void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            switch (_size)
            {
                case 8:
                    if (_isSigned)
                    {
                        dataStream.WriteInt8(value.AsSByte());
                    }
                    else
                    {
                        dataStream.WriteUInt8(value.AsByte());
                    }
                    break;
                case 16:
                    if (_isSigned)
                    {
                        dataStream.WriteInt16(value.AsShort());
                    }
                    else
                    {
                        dataStream.WriteUInt16(value.AsUShort());
                    }
                    break;
                case 32:
                    if (_isSigned)
                    {
                        dataStream.WriteInt32(value.AsInt());
                    }
                    else
                    {
                        dataStream.WriteUInt32(value.AsUInt());
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the width matching the type and returns invariant-culture text, so the result does
        /// not depend on the current culture. Other sizes throw InvalidOperationException.
        /// </summary>
        public virtual TextValue ReadValueFromStream(DataStream dataStream)
        {
            switch (_size)
            {
                case 8:
                    if (_isSigned)
                    {
                        return new TextValue(dataStream.ReadInt8().ToString(CultureInfo.InvariantCulture));
                    }
                    return new TextValue(dataStream.ReadUInt8().ToString(CultureInfo.InvariantCulture));
                case 16:
                    if (_isSigned)
                    {
                        return new TextValue(dataStream.ReadInt16().ToString(CultureInfo.InvariantCulture));
                    }
                    return new TextValue(dataStream.ReadUInt16().ToString(CultureInfo.InvariantCulture));
                case 32:
                    if (_isSigned)
                    {
                        return new TextValue(dataStream.ReadInt32().ToString(CultureInfo.InvariantCulture));
                    }
                    return new TextValue(dataStream.ReadUInt32().ToString(CultureInfo.InvariantCulture));
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Writes one byte that BuildDescriptor can map back to an equal descriptor. Other sizes
        /// throw InvalidOperationException.
        /// </summary>
        public virtual void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            switch (_size)
            {
                case 8:
                    if (_isSigned)
                    {
                        dataStream.WriteUInt8(Signed8ServlinkTypeId);
                    }
                    else
                    {
                        dataStream.WriteUInt8(Unsigned8ServlinkTypeId);
                    }
                    break;
                case 16:
                    if (_isSigned)
                    {
                        dataStream.WriteUInt8(Signed16ServlinkTypeId);
                    }
                    else
                    {
                        dataStream.WriteUInt8(Unsigned16ServlinkTypeId);
                    }
                    break;
                case 32:
                    if (_isSigned)
                    {
                        dataStream.WriteUInt8(Signed32ServlinkTypeId);
                    }
                    else
                    {
                        dataStream.WriteUInt8(Unsigned32ServlinkTypeId);
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        public virtual int Compare(TextValue value1, TextValue value2)
        {
            // Every supported width, including unsigned 32-bit, fits in long, so comparing as long
            // is exact for all of them.
            return value1.AsLong().CompareTo(value2.AsLong());
        }

        public virtual string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // Always uses the general "g" format, whatever this descriptor's width.
            return value.ToString(GeneralFormat, cultureInfo);
        }

        public TextValue CreateValue(string value)
        {
            // The value is checked only with CanParse. A failure throws ArgumentException, and a
            // range overflow is not caught here.
            var textValue = new TextValue(value);
            if( !CanParse(textValue) )
            {
                throw new ArgumentException("Invalid value");
            }
            return textValue;
        }
        public virtual bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Convert the object representation of this value to one for persistence.
        /// </summary>
        /// <returns>A serializable object.</returns>
        public virtual IConvertible ConvertToPrimitive(TextValue value)
        {
            // long holds every supported width, so persisting as long loses nothing.
            return value.AsLong();

        }

        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
	    {

           // The sign is +1 for zero or positive values and -1 for negative ones. The factor then
           // becomes |sign + pct/100|. Example: 50 with 10% gives 1.1 and Multiply returns 55.
           // Example: -50 with 10% gives |-1 + 0.1| = 0.9 and returns -45. Both results move
           // upward.
           float percentageIncrementMultiplier = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;//Denotes a positive or negative number.
            percentageIncrementMultiplier =
                Math.Abs(percentageIncrementMultiplier + (Convert.ToSingle(incrementPercentage) / 100));

	        // Signed values outside -10..10 and unsigned values above 10 are scaled by the factor.
	        // Smaller values fall through to a plain add of 1.
	        if (_isSigned && (Compare(value, new TextValue("-10")) < 0 || Compare(value, new TextValue("10")) > 0))
	        {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(percentageIncrementMultiplier.ToString(CultureInfo.InvariantCulture)));
	        }
            else if(!_isSigned && Compare(value, new TextValue("10")) > 0)
            {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(percentageIncrementMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture)));
	        }

	        return Add(value, numberFormat, cultureInfo, new TextValue("1"));
	    }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
	    {

            // The factor here is |sign - pct/100|. Example: 50 with 10% gives 0.9 and returns 45.
            // Example: -50 with 10% gives |-1 - 0.1| = 1.1 and returns -55. Both results move
            // downward.
            float percentageIncrementMultiplier = Compare(value, new TextValue("0")) >= 0 ? 1 : -1;//Denotes a positive or negative number.
            percentageIncrementMultiplier =
                Math.Abs(percentageIncrementMultiplier - (Convert.ToSingle(decrementPercentage) / 100));

	        if (_isSigned && (Compare(value, new TextValue("-10")) < 0 || Compare(value, new TextValue("10")) > 0))
	        {
	            return Multiply(value, numberFormat, cultureInfo, new TextValue(percentageIncrementMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture)));
	        }
            else if(!_isSigned && Compare(value, new TextValue("10")) > 0)
            {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(percentageIncrementMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture)));
	        }

	        // Values near zero drop by exactly 1, for example 3 becomes 2.
	        return Subtract(value, numberFormat, cultureInfo, new TextValue("1"));
	    }

        /// <summary>
        /// Increment and Decrement take their percentage as an argument rather than reading this
        /// value. The setter does not apply the deserializer's zero-to-10 rule.
        /// </summary>
        public uint MaximumPercentageChange
        {
            get
            {
                return _maximumPercentageChange;
            }
            set
            {
                _maximumPercentageChange = value;
            }
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            // The result is computed in double, rounded with Math.Round's default to-even midpoint
            // rule, then cast to long. It is not clamped to this type's width.
            return ((long)Math.Round(value.AsDouble() + addValue.AsDouble())).ToString(numberFormat, cultureInfo);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return ((long)Math.Round(value.AsDouble() - subtractValue.AsDouble())).ToString(numberFormat, cultureInfo);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            // Example: 5 times 0.5 is 2.5, which rounds to even and gives 2.
            return ((long)Math.Round(value.AsDouble() * multiplyValue.AsDouble())).ToString(numberFormat, cultureInfo);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return ((long)Math.Round(value.AsDouble() / divideValue.AsDouble())).ToString(numberFormat, cultureInfo);
        }

        public override bool Equals(object other)
        {
            IntegerDescriptor desc = other as IntegerDescriptor;
            
            // Only size and sign are compared, so descriptors differing only in maximum percentage
            // change are equal.
            return (desc != null) && (_size == desc._size) && (_isSigned == desc._isSigned);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal descriptors share a hash.
            return _size ^ _isSigned.GetHashCode();
        }

        public override string ToString()
        {
            // For example, "Int16" or "UInt32".
            return ((IsSigned) ? "Int" : "UInt") + Size;
        }

        /// <summary>
        /// Returns null for an unrecognised id. A built descriptor gets the default maximum
        /// percentage change of 10.
        /// </summary>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if(servlinkTypeId == Signed8ServlinkTypeId)
            {
                return new IntegerDescriptor(8, true);
            }

            if(servlinkTypeId == Unsigned8ServlinkTypeId)
            {
                return new IntegerDescriptor(8, false);
            }

            if(servlinkTypeId == Signed16ServlinkTypeId)
            {
                return new IntegerDescriptor(16, true);
            }

            if(servlinkTypeId == Unsigned16ServlinkTypeId)
            {
                return new IntegerDescriptor(16, false);
            }

            if(servlinkTypeId == Signed32ServlinkTypeId)
            {
                return new IntegerDescriptor(32, true);
            }

            if(servlinkTypeId == Unsigned32ServlinkTypeId)
            {
                return new IntegerDescriptor(32, false);
            }

            return null;
        }
    }
}
