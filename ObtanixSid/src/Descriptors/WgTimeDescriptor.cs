using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Represents a mapping between data types and text values.
    /// </summary>
    /// <remarks>
    /// Servlink type = 64.
    /// </remarks>
    [Serializable]
    public class WgTimeDescriptor : IFormatDescriptor, IBasicDataTypeDescriptor
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public WgTimeDescriptor()
        {
        }

        /// <summary>
        /// The XML constructor leaves the type Unknown unless the Type attribute is exactly
        /// "DateTime" or "TimeSpan"; other values are silently ignored.
        /// </summary>
        public WgTimeDescriptor(WgTimeType type)
        {
            _type = type;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wgTimeNode">The Xml node on which to base the descriptor.</param>
        public WgTimeDescriptor(XmlNode wgTimeNode)
        {
            foreach (XmlNode attributeNode in wgTimeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Type"))
                {
                    if (attributeNode.Value.Equals("DateTime"))
                    {
                        _type = WgTimeType.DateTime;
                    }
                    else if (attributeNode.Value.Equals("TimeSpan"))
                    {
                        _type = WgTimeType.TimeSpan;
                    }
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in WgTime definition.", "SID Parser");
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The base time from which wgTime values are counted.
        /// </summary>
        public static readonly DateTime BaseTime = new DateTime(1970, 1, 1);

        public WgTimeType Type
        {
            get { return _type; }
        }

        public enum WgTimeType
        {
            Unknown,
            DateTime,
            TimeSpan,
            SetpointTimer,
        }
        #endregion

        #region Implementation of IDataTypeDescriptor
        /// <summary>
        /// Gets the default minimum range limit for the parameter.
        /// </summary>
        /// <returns>The minimum range limit for the parameter.</returns>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return new RangeLimitDescriptor(true, CreateValue(BaseTime));
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            // The stream value is treated as unsigned seconds plus unsigned milliseconds, so the
            // largest is about 136 years past the base time.
            var basePlus136 = BaseTime.AddSeconds(uint.MaxValue).AddMilliseconds(uint.MaxValue);
            return new RangeLimitDescriptor(true, CreateValue(basePlus136));
        }

        public int ByteCount => 8;

        /// <summary>
        /// Checks if the given input TextValue can be parsed as this DataTypeMapper's type.
        /// </summary>
        /// <param name="inputValue">The input TextValue to check.</param>
        /// <returns><see langword="true"/> if the input value given can be parsed; otherwise, <see langword="false"/>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            return ToIComparable(inputValue) != null;
        }

        // Dates and durations take separators, letters and digits while being typed, so any text may be partial input.
        public bool IsPartialInputValid(TextValue inputValue)
        {
            return true;
        }

        private IComparable ToIComparable(TextValue inputValue)
        {
            const string baseTimeSpanPattern = @"^\d{1,10}\s\d{1,10}$";
            // Only invariant-culture text of the form "seconds fraction" is taken as a raw stream
            // value; e.g. "90 500" is 90.5 s. The second part is read as milliseconds here,
            // as CreateValue(string) reads it.
            if ((inputValue.CultureInfo == null || inputValue.CultureInfo.Equals(CultureInfo.InvariantCulture)) &&
                (Regex.IsMatch(inputValue.AsString(), baseTimeSpanPattern)))
            {
                string[] split = inputValue.AsString().Split(' ');
                DateTime dateTime = BaseTime.AddSeconds(double.Parse(split[0]) + (double.Parse(split[1]) / 1000));
                // Raw values landing in the base year are treated as durations, later ones as
                // dates; e.g. 90 s is a TimeSpan.
                if (dateTime.Year == BaseTime.Year)
                    return new TimeSpan(dateTime.Subtract(BaseTime).Ticks);
                else
                    return dateTime;
            }
            switch (_type)
            {
                case WgTimeType.DateTime:
                    return ParseAsDateTime(inputValue);
                case WgTimeType.TimeSpan:
                    return ParseAsTimeSpan(inputValue);
                // An Unknown type tries a date first and falls back to a duration.
                default:
                    IComparable dateTimeCandidate = ParseAsDateTime(inputValue);
                    if (dateTimeCandidate == null)
                        return ParseAsTimeSpan(inputValue);
                    return dateTimeCandidate;
            }
        }

        private IComparable ParseAsDateTime(TextValue inputValue)
        {
            try
            {
                return inputValue.AsDateTime();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private IComparable ParseAsTimeSpan(TextValue inputValue)
        {
            try
            {
                return inputValue.AsTimeSpan();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks if the given minimum and maximum range limits indicate that anything was actually constrained.
        /// </summary>
        /// <param name="minimum">The minimum range limit.</param>
        /// <param name="maximum">The maximum range limit.</param>
        /// <returns><see langword="true"/> if the range limits are constrained; otherwise, <see langword="false"/>.</returns>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        /// <summary>
        /// Writes the text representation of this value to the output stream.
        /// </summary>
        /// <param name="value">The value to write to the stream.</param>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            IComparable comparableDateTime = ToIComparable(value);
            if(comparableDateTime == null)
                throw new ArgumentException("Value was invalid");
            // Dates are stored as the offset from the base time, so both forms reach the stream as
            // a TimeSpan.
            TimeSpan span = comparableDateTime is DateTime
                ? ToTimeSpan((DateTime)comparableDateTime)
                : (TimeSpan)comparableDateTime;
            dataStream.WriteWgTime(span);
        }

        public void WriteValueToStream(DateTime value, DataStream dataStream)
        {
            dataStream.WriteWgTime(ToTimeSpan(value));
        }

        private TimeSpan ToTimeSpan(DateTime value)
        {
            return value.Subtract(BaseTime);
        }

        /// <summary>
        /// Reads a wgTime value from the input stream while advancing the dataStream read pointer.
        /// </summary>
        /// <param name="dataStream">The data stream to read the wgTime value from.</param>
        /// <returns>
        /// The date time value read from the input stream.
        /// </returns>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            TimeSpan span = dataStream.ReadWgTime();
            DateTime dateTime = BaseTime.Add(span);
            return CreateValue(dateTime);
        }

        /// <summary>
        /// Writes the type id of this value to the output stream.
        /// </summary>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(WgTimeServlinkTypeId);
        }

        /// <summary>
        /// Compares two wgTime values. The return value is positive if value1 is greater than value2, negative if value1
        /// is less than value2, and zero if value1 equals value2.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>Greater than zero if value1 is greater than value2, less than zero if value1 is less than value2, and zero if value1 equals value2.</returns>
        public int Compare(TextValue value1, TextValue value2)
        {
            // Both values must parse; an unparseable one yields null and throws, and a date
            // compared with a duration throws ArgumentException.
            return ToIComparable(value1).CompareTo(ToIComparable(value2));
        }

        internal const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Returns a string representation of the given TextValue.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <param name="cultureInfo">The culture to use while formatting.</param>
        /// <returns>A string representation of the given TextValue.</returns>
        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return value.ToString(DateTimeFormat, cultureInfo);
        }

        public string Format(TextValue value, string formatString, IFormatProvider provider)
        {
            IComparable parsed = ToIComparable(value);
            DateTime dateTime = parsed is TimeSpan ? BaseTime.Add((TimeSpan)parsed) : value.AsDateTime();
            return dateTime.ToString(formatString, provider);
        }

        /// <summary>
        /// Creates a TextValue representing this value.
        /// </summary>
        /// <param name="value">The value to create the TextValue from.</param>
        /// <returns>The TextValue for the parameter.</returns>
        public TextValue CreateValue(string value)
        {
            string[] split = value.Split(' ');
            // Expects "seconds milliseconds"; a value without a space throws
            // IndexOutOfRangeException and a negative part fails uint.Parse.
            DateTime dateTime = BaseTime.AddSeconds(uint.Parse(split[0]));
            dateTime = dateTime.AddMilliseconds(uint.Parse(split[1]));

            return CreateValue(dateTime);
        }

        public TextValue CreateValue(DateTime dateTime)
        {
            string value;
            switch (_type)
            {
                case WgTimeType.DateTime:
                    value = dateTime.ToString(DateTimeFormat);
                    break;
                case WgTimeType.TimeSpan:
                    value = dateTime.Subtract(BaseTime).ToString();
                    break;
                default:
                    // Unknown type formats dates in the base year as durations, matching the split
                    // used when parsing raw values.
                    value = dateTime.Year == BaseTime.Year
                                ? dateTime.Subtract(BaseTime).ToString()
                                : dateTime.ToString(DateTimeFormat);
                    break;
            }
            return new TextValue(value);
        }

        /// <summary>
        /// Gets a value indicating whether or not this value supports searching based on text.
        /// </summary>
        public bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Converts a ValueString to an object compatible with most outside systems.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A primitive that corresponds to the given value.</returns>
        public IConvertible ConvertToPrimitive(TextValue value)
        {
            var primitive = ToIComparable(value);
            // Durations become total seconds as a double; dates pass through as DateTime.
            if (primitive is TimeSpan)
                return ((TimeSpan) primitive).TotalSeconds;
            return (IConvertible)primitive;
        }

        #endregion

        public override bool Equals(object other)
        {
            var otherWgTimer = other as WgTimeDescriptor;
            return otherWgTimer != null
                   && _type == otherWgTimer._type;
        }

        /// <summary>
        /// The hash uses the type, as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            return _type.GetHashCode();
        }

        /// <summary>
        /// Builder function to create a <see cref="WgTimeDescriptor"/> from a servlink typeid. If it doesn't recognize
        /// the typeid, it returns <see langword="null"/>.
        /// </summary>
        /// <param name="servlinkTypeId">The servlink type id to parse.</param>
        /// <returns>The appropriate IDataTypeDescriptor or <see langword="null"/> if it did not match.</returns>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if (servlinkTypeId == WgTimeServlinkTypeId)
            {
                // Servlink-built descriptors have an Unknown type, so each value is shown as a
                // date or a duration by its year.
                return new WgTimeDescriptor();
            }
            return null;
        }

        #region Private
        private WgTimeType _type;
        private const byte WgTimeServlinkTypeId = 64;
        #endregion
    }
}
