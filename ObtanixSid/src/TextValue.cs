/*
 * Represents a value as an array of text elements plus the culture used to parse them, so scalars
 * and arrays travel through one type. Elements stay as strings and are parsed only on request. The
 * As* accessors parse the first element with the stored culture, while Elements and the indexers
 * wrap single elements in new instances that share that culture. Space-delimited text can be split
 * into elements, and ToString joins them back with single spaces. Equality and hashing compare the
 * culture and the exact element strings, not numeric values, and serialization stores the element
 * array and the culture under fixed entry names.
 */
namespace Obtanix.Sid
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using Obtanix.Utility;

    [TypeConverter(typeof(TextValueConverter))]
    [Serializable]
    public class TextValue : ISerializable
    {
        /// <summary>
        /// One string per element. An element may be null, and the indexers and Elements pass it on
        /// as null.
        /// </summary>
        private readonly string[] _value;

        public TextValue(string value)
            : this(value, CultureInfo.InvariantCulture, false)
        {
        }

        public TextValue(string value, CultureInfo cultureInfo)
            : this(value, cultureInfo, false)
        {

        }

        /// <summary>
        /// Invariant by default. Only constructors that leave it unassigned keep this value: the
        /// double array one, and the TextValue array one when its first entry is null.
        /// </summary>
        private readonly CultureInfo _cultureInfo = CultureInfo.InvariantCulture;
        /// <summary>
        /// Without splitting, the whole string becomes one element. Splitting is on single spaces
        /// only: "1 2" gives two elements, "1  2" gives three with an empty middle one, and an
        /// empty string gives one empty element.
        /// </summary>
        public TextValue(string value, CultureInfo cultureInfo, bool spaceDelimited)
        {
            if (value == null)
            {
                throw new ArgumentNullException("Value cannot be null");
            }

            this._value = spaceDelimited ? value.Split(new char[] { ' ' }) : new string[] { value };
            this._cultureInfo = cultureInfo;
        }

        public static TextValue FromSpaceDelimited(string value)
        {
            return new TextValue(value, CultureInfo.InvariantCulture, true);
        }

        public TextValue(string[] valueList) : this(valueList, CultureInfo.InvariantCulture)
        {

        }

        public TextValue(string[] valueList, CultureInfo cultureInfo)
        {
            if (valueList == null)
            {
                throw new ArgumentNullException("ValueList cannot be null");
            }

            // The caller's array is stored by reference, so later changes to it show through this
            // value.
            this._value = valueList;
            this._cultureInfo = cultureInfo;
        }

        /// <summary>
        /// Concatenates the elements of each non-null entry in order and skips null entries. For
        /// example, ["1"], null and ["2","3"] give three elements. The culture is taken from the
        /// first entry only.
        /// </summary>
        public TextValue(TextValue[] valuesList)
        {

            foreach (var textValue in valuesList)
            {
                if (textValue != null)
                {
                    _value = (_value == null ? new string[0] : _value).Concat(textValue._value).ToArray();
                }
            }

            if (valuesList[0] != null)
            {
                _cultureInfo = valuesList[0].CultureInfo;
            }
        }

        public TextValue(double[] values)
        {
            // Each double is formatted with the invariant culture, matching the stored culture,
            // so the text parses back regardless of the thread culture.
            this._value = Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds one element per item with the caller's converter, keeping the enumeration order.
        /// </summary>
        public static TextValue From<T>(System.Collections.Generic.IEnumerable<T> values, ConvertToString<T> convertToString, CultureInfo cultureInfo)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (var item in values)
            {
                list.Add(convertToString(item));
            }

            return new TextValue(list.ToArray(), cultureInfo);
        }

        /// <summary>
        /// Reads "_value" as a string array when CanGetValue reports it can, and otherwise reads it
        /// as one string stored as a single element, so both stored shapes load. GetValue throws
        /// when the culture entry is absent.
        /// </summary>
        private TextValue(SerializationInfo info, StreamingContext context)
        {
            if (info.CanGetValue("_value", typeof(string[])))
            {
                this._value = (string[])(info.GetValue("_value", typeof(string[])));
            }
            else
            {
                this._value = new string[] { info.GetString("_value") };
            }
            this._cultureInfo = (CultureInfo)info.GetValue("_cultureInfo", typeof(CultureInfo));
        }

        /// <summary>
        /// Writes the entry names that the private deserialization constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
            info.AddValue("_cultureInfo", _cultureInfo);
        }

        [Browsable(false)]
        public CultureInfo CultureInfo
        {
            get { return this._cultureInfo; }
        }

        /// <summary>
        /// A negative int becomes a large uint in the cast and so fails the array bounds check.
        /// </summary>
        public TextValue this[int index]
        {
            get { return this[(uint)index]; }
        }

        /// <summary>
        /// Returns the element as its own single-element value in the same culture, or null for a
        /// null element.
        /// </summary>
        public TextValue this[uint index]
        {
            get
            {
                if (_value[index] == null)
                {
                    return null;
                }

                return new TextValue(this._value[index], this._cultureInfo);
            }
        }

        public int ElementCount
        {
            get { return _value.Length; }
        }

        public TextValue[] Elements
        {
            get
            {
                return Array.ConvertAll(_value, delegate(string value)
                {
                    if (value == null)
                    {
                        return null;
                    }

                    return new TextValue(value, this._cultureInfo);
                });
            }
        }

        public string AsString()
        {
            return ToString();
        }

        /// <summary>
        /// Boolean.Parse ignores the stored culture and accepts only the True and False literals,
        /// in any letter case.
        /// </summary>
        public bool AsBoolean()
        {
            return Boolean.Parse(_value[0]);
        }

        /// <summary>
        /// Two elements are read as seconds and milliseconds, so "5" and "250" give 5 + 250/1000 =
        /// 5.25 s. Any other count parses only the first element as TimeSpan text.
        /// </summary>
        public TimeSpan AsTimeSpan()
        {
            var elements = Elements;
            if (elements.Length == 2)
            {
                return TimeSpan.FromSeconds(elements[0].AsDouble() + elements[1].AsDouble() / 1000);
            }
            return TimeSpan.Parse(_value[0]);
        }

        /// <summary>
        /// This accessor and the numeric and date accessors after it parse only the first element,
        /// with the stored culture, and ignore the rest. Malformed or out-of-range text throws from
        /// the framework parser.
        /// </summary>
        public SByte AsSByte()
        {
            return SByte.Parse(_value[0], _cultureInfo);
        }

        public Int16 AsShort()
        {
            return Int16.Parse(_value[0], _cultureInfo);
        }

        public Int32 AsInt()
        {
            return Int32.Parse(_value[0], _cultureInfo);
        }

        public Int64 AsLong()
        {
            return Int64.Parse(_value[0], _cultureInfo);
        }

        public Byte AsByte()
        {
            return Byte.Parse(_value[0], _cultureInfo);
        }

        public UInt16 AsUShort()
        {
            return UInt16.Parse(_value[0], _cultureInfo);
        }

        public UInt32 AsUInt()
        {
            return UInt32.Parse(_value[0], _cultureInfo);
        }

        public UInt64 AsULong()
        {
            return UInt64.Parse(_value[0], _cultureInfo);
        }

        public Single AsFloat()
        {
            return Single.Parse(_value[0], _cultureInfo);
        }

        public Double AsDouble()
        {
            return Double.Parse(_value[0], _cultureInfo);
        }

        public Decimal AsDecimal()
        {
            return Decimal.Parse(_value[0], _cultureInfo);
        }

        public DateTime AsDateTime()
        {
            return DateTime.Parse(_value[0], _cultureInfo.DateTimeFormat);
        }

        /// <summary>
        /// Only a single element can count as numeric. The style allows a sign, a decimal point,
        /// group separators, an exponent and surrounding white space, but not currency symbols,
        /// parentheses or hex. In the invariant culture "-1,234.5e2" is numeric while "$5" is not.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                if (_value.Length != 1)
                {
                    return false;
                }

                const NumberStyles style = NumberStyles.AllowLeadingWhite
                                           | NumberStyles.AllowTrailingWhite
                                           | NumberStyles.AllowLeadingSign
                                           | NumberStyles.AllowDecimalPoint
                                           | NumberStyles.AllowThousands
                                           | NumberStyles.AllowExponent;

                double unused;
                return Double.TryParse(_value[0], style, _cultureInfo, out unused);
            }
        }

        /// <summary>
        /// Returns the raw strings of the elements that match the pattern, in element order.
        /// </summary>
        public string[] GetMatches(String pattern, RegexOptions options)
        {
            System.Collections.Generic.List<string> matches = new System.Collections.Generic.List<string>();
            foreach (String value in _value)
            {
                if (Regex.IsMatch(value, pattern, options))
                {
                    matches.Add(value);
                }
            }
            return matches.ToArray();
        }

        /// <summary>
        /// Joins with single spaces, so FromSpaceDelimited(ToString()) restores the elements when
        /// none of them contains a space. Null elements come out empty.
        /// </summary>
        public override string ToString()
        {
            return String.Join(" ", _value);
        }

        /// <summary>
        /// Hashes the culture and each element, so values that Equals treats as equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = _cultureInfo == null ? 0 : _cultureInfo.GetHashCode();
                if (_value != null)
                {
                    foreach (var element in _value)
                    {
                        hash = hash * 31 + (element == null ? 0 : element.GetHashCode());
                    }
                }

                return hash;
            }
        }

        /// <summary>
        /// Equal only with equal cultures, the same element count and ordinally equal element
        /// strings, where null matches only null. "1.0" and "1" therefore differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var second = obj as TextValue;

            if (second == null || !_cultureInfo.Equals(second._cultureInfo) || _value.Length != second._value.Length)
            {
                return false;
            }

            for (int i = 0; i < _value.Length; ++i)
            {
                if (_value[i] == null && second._value[i] != null)
                {
                    return false;
                }

                if (_value[i] != null && second._value[i] == null)
                {
                    return false;
                }

                if (_value[i] != null && !_value[i].Equals(second._value[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Converter used by From to turn each item into its element text.
        /// </summary>
        public delegate string ConvertToString<T>(T value);
    }
}
