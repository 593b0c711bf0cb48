using System;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.Utility;
using System.Diagnostics;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A integer child of a DataTypeDescriptor. Placed in the Generic subclass of DateTypeDescriptor because it applies
    /// to all interfaces, not just PMX.
    /// </summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : IntegerDescriptor
    {
        /// <summary>
        /// This single-argument form makes an 8-bit unsigned value and marks it boolean, so on the
        /// wire its type id is written as a BooleanDescriptor.
        /// </summary>
        public EnumeratedIntegerDescriptor(EnumerationDescriptor enumeration) : base(8, false)
        {
            _enumeration = enumeration;
            _isBoolean = true;
        }

        public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
            : base(size, isSigned)
        {
            _enumeration = enumeration;
        }

        protected EnumeratedIntegerDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _enumeration =
                (EnumerationDescriptor)
                    info.GetValue(
                        "_enumeration", typeof(EnumerationDescriptor));
            try
            {
                _isBoolean = info.GetBoolean("_isBoolean");
            }
            catch (SerializationException)
            {
                _isBoolean = false;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_enumeration", _enumeration);
            info.AddValue("_isBoolean", _isBoolean);
        }

        /// <summary>
        /// A description of the enumeration list.
        /// </summary>
        public EnumerationDescriptor Enumeration
        {
            get { return _enumeration; }
            set { _enumeration = value; }
        }

        /// <summary>
        /// Is the minimum of the range.
        /// </summary>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // A non-analog enumeration takes its range from its smallest and largest element
            // values. An analog one falls back to the plain integer range.
            if (!_enumeration.IsAnalog)
                return new RangeLimitDescriptor(true, new TextValue(_enumeration.MinimumValue));
            return base.DefaultMinimumRangeLimit();
        }

        /// <summary>
        /// is the maximum of the range.
        /// </summary>
        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            if (!_enumeration.IsAnalog)
                return new RangeLimitDescriptor(true, new TextValue(_enumeration.MaximumValue));
            return base.DefaultMaximumRangeLimit();
        }

        /// <summary>
        /// Checks if  inputValue can be Parsed.
        /// </summary>
        public override bool CanParse(TextValue inputValue)
        {
            // Any name that matches an element, and any integer that fits in Int32, parses.
            // GetValue throws for everything else.
            try
            {
                _enumeration.GetValue(inputValue);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Is a valid value.
        /// </summary>
        public bool IsValidValue(TextValue initialValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return CanParse(initialValue);
        }

        public override int Compare(TextValue value1, TextValue value2)
        {
            return _enumeration.Compare(value1, value2);
        }

        public override string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                // A number is turned into its element name. A number with no element gets
                // ElseText, or else the number itself, from GetEnumElement.
                return _enumeration.GetName(_enumeration.GetValue(value), provider);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EnumeratedIntegerDescriptor.Format(): " + ex.Message);
                // This is reached only when the value is neither a known name nor an integer in
                // range.
                return _enumeration.ElseText != null ? _enumeration.ElseText : value.ToString();
            }
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            //read as an integer but format through the enumeration
            var baseRead = base.ReadValueFromStream(dataStream);
            // The stream holds the integer, but callers receive the display name.
            // WriteValueToStream reverses this by mapping the name back to its number.
            return new TextValue(Format(baseRead, null, CultureInfo.InvariantCulture));
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // This accepts either a name or a number. An unknown name throws ArgumentException
            // here instead of writing anything.
            TextValue cv = new TextValue(_enumeration.GetValue(value).ToString(value.CultureInfo),
                value.CultureInfo);
            base.WriteValueToStream(cv, dataStream);
        }

        public override void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if (_isBoolean)
            {
                new BooleanDescriptor(Size).WriteServlinkTypeIdToStream(dataStream);
            }
            else
            {
                base.WriteServlinkTypeIdToStream(dataStream);
            }
        }

        public override string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            //We're passing a number.  Make sure the number will parse as an integer.  There is no NumberStyles enum that 
            //corresponds to parsing a number as an integer without the decimal digits after it, despite what
            //the documentation seems to imply.  Therefore, just parse the value with the correct culture info.
            int index = _enumeration.GetValue(new TextValue(value.ToString(null, cultureInfo), cultureInfo));


            return _enumeration.GetName(index, cultureInfo);
        }

        public override bool SupportsTextSearch
        {
            get
            {
                return true;
            }
        }

        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            return _enumeration.ConvertToPrimitive(value);
        }

        /// <summary>
        /// Equality needs both the integer layout and the enumeration to match. The hash uses only
        /// the base, which is consistent, because equal objects have equal bases.
        /// </summary>
        public override bool Equals(object obj)
        {
            EnumeratedIntegerDescriptor eid = obj as EnumeratedIntegerDescriptor;
            if (eid == null)
                return false;
            else
                return base.Equals(eid) && Enumeration.Equals(eid.Enumeration);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private EnumerationDescriptor _enumeration;
        private bool _isBoolean = false;
    }
}
