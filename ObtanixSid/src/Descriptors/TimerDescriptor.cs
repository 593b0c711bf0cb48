using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Describes a timer value type.
    /// </summary>
    /// <remarks>
    /// Servlink type = 66.
    /// </remarks>
    [Serializable]
    public class TimerDescriptor : IBasicDataTypeDescriptor
    {
        private const byte TimerServlinkTypeId = 66;

        private readonly int _size;
        /// <summary>
        /// Resolution defaults to one second when the attribute is absent.
        /// </summary>
        private readonly float _resSec = 1;

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timerNode">The Xml node on which to base the descriptor.</param>
        public TimerDescriptor(XmlNode timerNode)
        {
            foreach (XmlNode attributeNode in timerNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    // Without a Size attribute the size is 0, which makes ByteCount 0 and the
                    // default range limits null.
                    _size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Resolution"))
                {
                    _resSec = XmlConvert.ToSingle(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Timer definition.", "SID Parser");
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">Size of the timer in bits.</param>
        /// <param name="resolutionSeconds">Timer resolution in seconds.</param>
        public TimerDescriptor(int size, float resolutionSeconds)
        {
            _size = size;
            _resSec = resolutionSeconds;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the size of the timer in bits.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        public int ByteCount
        {
            // Sizes that are not multiples of 8 are truncated, e.g. 12 bits gives 1 byte.
            get { return Size / 8; }
        }

        /// <summary>
        /// Gets the timer resolution of the timer in seconds.
        /// </summary>
        public float Resolution
        {
            get { return _resSec; }
        }
        #endregion

        #region Implementation of IDataTypeDescriptor

        /// <summary>
        /// Gets the default minimum range limit for the parameter.
        /// </summary>
        /// <returns>The minimum range limit for the parameter.</returns>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // Only 8, 16 and 32-bit timers have defaults; other sizes return null.
            switch (_size)
            {
                case 8:
                    return new RangeLimitDescriptor(true,  new TextValue(byte.MinValue.ToString()));
                case 16:
                    return new RangeLimitDescriptor(true, new TextValue(ushort.MinValue.ToString()));
                case 32:
                    return new RangeLimitDescriptor(true, new TextValue(uint.MinValue.ToString()));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the default maximum range limit for the parameter.
        /// </summary>
        /// <returns>The maximum range limit for the parameter.</returns>
        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            switch (_size)
            {
                case 8:
                    return new RangeLimitDescriptor(true, new TextValue(byte.MaxValue.ToString()));
                case 16:
                    return new RangeLimitDescriptor(true, new TextValue(ushort.MaxValue.ToString()));
                case 32:
                    return new RangeLimitDescriptor(true, new TextValue(uint.MaxValue.ToString()));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks if the given input TextValue can be parsed as this DataTypeMapper's type.
        /// </summary>
        /// <param name="inputValue">The input TextValue to check.</param>
        /// <returns><see langword="true"/> if the input value given can be parsed; otherwise, <see langword="false"/>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            // Accepts only unsigned digit strings, optionally led by the culture's positive sign;
            // decimals and negatives are rejected.
            string pattern = string.Format(@"^{0}?\d+$", Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign));
            
            return Regex.IsMatch(inputValue.AsString(), pattern);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            return Regex.IsMatch(inputValue.AsString(), string.Format(@"^{0}?\d*$", Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign)));
        }

        /// <summary>
        /// Checks if the given minimum and maximum range limits indicate that anything was actually constrained.
        /// </summary>
        /// <param name="minimum">The minimum range limit.</param>
        /// <param name="maximum">The maximum range limit.</param>
        /// <returns><see langword="true"/> if the range limits are constrained; otherwise, <see langword="false"/>.</returns>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // With a size lacking defaults the default limit is null, so the static Equals
            // is used to compare it.
            return !Equals(DefaultMinimumRangeLimit(), minimum) || !Equals(DefaultMaximumRangeLimit(), maximum);
        }

        /// <summary>
        /// Writes the text representation of this value to the output stream.
        /// </summary>
        /// <param name="value">The value to write to the stream.</param>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            dataStream.WriteTimer(value.AsTimeSpan(), _resSec);
        }

        /// <summary>
        /// Reads a timer value from the input stream while advancing the dataStream read pointer.
        /// </summary>
        /// <param name="dataStream">The data stream to read the timer value from.</param>
        /// <returns>
        /// The timer value read from the input stream.
        /// </returns>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // The timer is read as a TimeSpan and stored through its text form with
            // space-delimited parsing.
            return TextValue.FromSpaceDelimited(dataStream.ReadTimer(_resSec).ToString());
        }

        /// <summary>
        /// Writes the type id of this value to the output stream.
        /// </summary>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(TimerServlinkTypeId);
        }

        /// <summary>
        /// Creates a TextValue representing this value.
        /// </summary>
        /// <param name="value">The value to create the TextValue from.</param>
        /// <returns>The TextValue for the parameter.</returns>
        public TextValue CreateValue(string value)
        {
            var result = new TextValue(value);
            if (!CanParse(result))
                throw new ArgumentException("Invalid value");
            return result;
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
            return value.AsTimeSpan().TotalSeconds;
        }

        #endregion

        /// <summary>
        /// Builder function to create a <see cref="TimerDescriptor"/> from a servlink typeid. If it doesn't recognize
        /// the typeid, it returns <see langword="null"/>.
        /// </summary>
        /// <param name="servlinkTypeId">The servlink type id to parse.</param>
        /// <returns>The appropriate IDataTypeDescriptor or <see langword="null"/> if it did not match.</returns>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if (servlinkTypeId == TimerServlinkTypeId)
            {
                // Servlink timers are taken as 32 bits with a 250 second resolution value.
                return new TimerDescriptor(32, 250f);
            }
            return null;
        }

    }
}
