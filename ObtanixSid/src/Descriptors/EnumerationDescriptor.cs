/*
 * Models a named enumeration from a SID file: an array of name/value elements plus an optional
 * else text, with lookups in both directions. Elements come from XML through the constructor and
 * ParseElement, from a sequence or IDictionary, or from serialized data, and are held in one array
 * whose order drives lookups, equality and the default initial value. Text lookups go through the
 * private GetEnumElement, which matches a name or a number, lets an unlisted integer stand for
 * itself and throws ArgumentException otherwise; GetName, GetValue, Compare and ConvertToPrimitive
 * build on it. EnumerationConvertible carries a looked-up value and its name as an IConvertible.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Xml;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.Utility;
using System.Collections.Generic;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class EnumerationDescriptor : ISerializable
    {
        /// <summary>
        /// Builds a descriptor from one Enumeration node and registers it under its escaped name. A
        /// FormatException from a missing Name, a bad Analog flag or a bad element is traced and
        /// the enumeration is skipped. A second enumeration with the same escaped name makes
        /// Hashtable.Add throw ArgumentException, which is not caught here.
        /// </summary>
        public static void Parse(XmlNode enumerationNode, Hashtable enumerationDescriptors, String namePrefix)
        {
            try
            {
                EnumerationDescriptor enumerationDescriptor = new EnumerationDescriptor(enumerationNode, namePrefix);
                enumerationDescriptors.Add(enumerationDescriptor.Name.EscapedName, enumerationDescriptor);
            }
            catch (FormatException fe)
            {
                Trace.WriteLine("Invalid EnumerationDescriptor: " + fe.Message);
            }
        }

        /// <summary>
        /// Constructor, takes an Xml node from the sid file 
        /// </summary>
        /// <param name="enumerationNode">the base of the node from the sid file</param>
        public EnumerationDescriptor(XmlNode enumerationNode, String namePrefix)
        {
            bool isAnalog = false; // Temporary storage for Analog flag while name is being set

            foreach (XmlNode thisNode in enumerationNode.Attributes)
            {
                if (thisNode.Name.Equals("Name"))
                {
                    // The prefix is joined to the attribute text, so prefix "P_" and Name "Mode"
                    // give the name "P_Mode".
                    _name = new ParameterName(namePrefix + thisNode.Value);
                }
                else if (thisNode.Name.Equals("Else"))
                {
                    _elseText = thisNode.Value;
                }
                else if (thisNode.Name.Equals("Analog"))
                {
                    // Only takes effect if the "Else" attribute is absent
                    isAnalog = XmlConvert.ToBoolean(thisNode.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unexpected attribute ({0}) in Enumeration ({1}) in SID file.",
                            thisNode.Name, _name), "SID Parser");
                }
            }

            // Name is the only required attribute; without it the enumeration is rejected with
            // FormatException, which Parse catches.
            if (_name == null)
            {
                Trace.WriteLine(string.Format("Missing Name attribute in Enumeration definition for {0} in SID file.", _name),
                    "SID Parser");
                throw new FormatException("Missing attribute(s) in Enumeration definition in SID file.");
            }

            // Keyed by element name so that a repeated name is rejected; repeated values are
            // allowed, and the lookups then return the first element holding that value.
            Dictionary<string, EnumerationElement> elements = new Dictionary<string, EnumerationElement>();

            // Every child that is not an Element node, including XML comments, is traced and
            // ignored rather than rejected.
            foreach (XmlNode thisNode in enumerationNode.ChildNodes)
            {
                if (thisNode.Name.Equals("Element"))
                {
                    EnumerationElement element = ParseElement(thisNode);
                    if (elements.ContainsKey(element.Name))
                    {
                        throw new FormatException("Duplicate names in Enumeration definition");
                    }
                    elements.Add(element.Name, element);
                }
                else
                {
                    Trace.WriteLine(string.Format(
                        "Unsupported element ({0}) found in Enumeration ({1}) in SID file.", thisNode.Name,
                        _name), "SID Parser");
                }
            }

            _elements = elements.Values.ToArray();

            // Analog should be set true only if there is no Else node
            if (_elseText == null && isAnalog)
            {
                IsAnalog = true;
            }
        }

        public EnumerationDescriptor(string name, IEnumerable<EnumerationElement> elements) : this(name, elements, null)
        {
        }

        public EnumerationDescriptor(string name, IEnumerable<EnumerationElement> elements, string elseText)
        {
            // An empty or null name maps to ParameterName.NullParameterName. The elements are
            // copied into a new array, so later changes to the caller's sequence are not seen.
            // IsAnalog stays false on this path.
            _name = string.IsNullOrEmpty(name) ? ParameterName.NullParameterName : new ParameterName(name);
            _elements = elements.ToArray();
            _elseText = elseText;
        }

        /// <summary>
        /// Every key must be a string and every value an int, or ToEnumerable throws
        /// InvalidCastException.
        /// </summary>
        public EnumerationDescriptor(string name, IDictionary elements) : this(name, ToEnumerable(elements), null)
        {
        }

        public EnumerationDescriptor(string name, IDictionary elements, String elseText)
            : this(name, elements)
        {
            // Set after the chained constructor, which passes null for the else text.
            _elseText = elseText;
        }

        /// <summary>
        /// Converts a dictionary of names and values to enumeration elements
        /// </summary>
        /// <param name="dict">the names and values to be converted</param>
        private static IEnumerable<EnumerationElement> ToEnumerable(IDictionary dict)
        {
            // Element order follows the dictionary's own enumeration order.
            List<EnumerationElement> elements = new List<EnumerationElement>();
            foreach (DictionaryEntry kvp in dict)
            {
                elements.Add(new EnumerationElement((string)kvp.Key, (int)kvp.Value));
            }
            return elements;
        }

        #region ISerializable Members

        /// <summary>
        /// _elseText and Translations are read only when present, so data written without them
        /// still loads with null for both. IsAnalog is neither written nor read, so a deserialized
        /// descriptor has IsAnalog false.
        /// </summary>
        protected EnumerationDescriptor(SerializationInfo info, StreamingContext context)
        {
            _name = (ParameterName)info.GetValue("_name", typeof(ParameterName));

            if (info.Exists("_elseText"))
                _elseText = info.GetString("_elseText");

            if (info.Exists("Translations"))
                Translations = info.GetValue("Translations", typeof(object));

            // Three stored shapes of the element list are accepted: an element array, an ArrayList
            // of elements, or a ListDictionary of names to int values. Any other shape throws
            // InvalidCastException.
            object thisObject = info.GetValue("_elements", typeof(Object));
            if (thisObject is EnumerationElement[])
            {
                _elements = (EnumerationElement[])thisObject;
            }
            else if (thisObject is ArrayList)
            {
                _elements = (EnumerationElement[])((ArrayList)thisObject).ToArray(typeof(EnumerationElement));
            }
            else if (thisObject is ListDictionary)
            {
                _elements = ToEnumerable((ListDictionary)thisObject).ToArray();
            }
            else
            {
                throw new InvalidCastException("unexpected serialized type for " + GetType().FullName + "._elements");
            }

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Elements are always written as an array, the first shape the deserializing
            // constructor accepts.
            info.AddValue("_name", _name);
            info.AddValue("_elements", _elements);
            info.AddValue("_elseText", _elseText);
            info.AddValue("Translations", Translations);
        }

        #endregion

        private static EnumerationDescriptor _nullEnumerationDescriptor;

        public static EnumerationDescriptor NullEnumerationDescriptor
        {
            get
            {
                // Created on first access and reused afterwards. It has the null parameter name
                // and no elements, so a text lookup on it succeeds only for integers.
                if (_nullEnumerationDescriptor == null)
                {
                    _nullEnumerationDescriptor = new EnumerationDescriptor(string.Empty, new EnumerationElement[0]);
                }
                return _nullEnumerationDescriptor;
            }
        }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public ParameterName Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The DefaultInitialValue of the Enumeration Descriptor.
        /// </summary>
        public EnumerationElement DefaultInitialValue
        {
            get
            {
                // With no elements there is no default and callers receive null; otherwise the
                // first array element is the default.
                if (_elements.Length == 0)
                {
                    return null;
                }
                return _elements[0];
            }
        }

        /// <summary>
        /// Finds the minimum of the enumeration descriptor
        /// </summary>
        public string MinimumValue
        {
            get
            {
                // Starts at int.MaxValue so any element lowers it. For values 3, -1 and 7 the
                // result is "-1"; with no elements the text of int.MaxValue is returned.
                int result = int.MaxValue;
                foreach (EnumerationElement enumerationElement in _elements)
                {
                    result = System.Math.Min(enumerationElement.Value, result);
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Finds the maximum of the enumeration descriptor
        /// </summary>
        public string MaximumValue
        {
            get
            {
                // Mirror of MinimumValue: for 3, -1 and 7 the result is "7", and with no elements
                // the text of int.MinValue is returned. Both properties format with the current
                // culture.
                int result = int.MinValue;
                foreach (EnumerationElement enumerationElement in _elements)
                {
                    result = System.Math.Max(enumerationElement.Value, result);
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// The analog attribute.
        /// </summary>
        public bool IsAnalog { get; set; }

        /// <summary>
        /// Returns the first element with the value. An unlisted value gets a new element named by
        /// the else text, or by the value's digits when there is none. So value 9 gives ("Other",
        /// 9) with else text "Other" and ("9", 9) without.
        /// </summary>
        public EnumerationElement GetEnumElement(int value)
        {
            foreach (EnumerationElement elem in _elements)
            {
                if (elem.Value == value)
                    return elem;
            }
            return new EnumerationElement(_elseText != null ? _elseText : value.ToString(), value);
        }

        public override bool Equals(object obj)
        {
            EnumerationDescriptor compEnumerationDescriptor = obj as EnumerationDescriptor;

            if (compEnumerationDescriptor == null)
            {
                return false;
            }

            // Names, element counts and else texts must match before elements are compared
            // position by position, so the same elements in another order are unequal. IsAnalog
            // and Translations take no part.
            if (_name.Equals(compEnumerationDescriptor._name) == false
                || _elements.Length != compEnumerationDescriptor._elements.Length
                || _elseText != compEnumerationDescriptor._elseText)
            {
                return false;
            }
            for (int i = 0; i < _elements.Length; i++)
            {
                if (compEnumerationDescriptor._elements[i].Equals(_elements[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The hash combines the elements in order and the else text, as Equals compares them.
            int hash = _elseText != null ? _elseText.GetHashCode() : 0;
            foreach (EnumerationElement element in _elements)
            {
                hash = unchecked(hash * 31 + element.GetHashCode());
            }
            return hash;
        }

        public EnumerationElement[] Elements
        {
            get
            {
                return _elements;
            }
        }

        public string ElseText
        {
            get
            {
                return _elseText;
            }
        }

        /// <summary>
        /// Goes through the integer lookup, so it never throws for an unlisted value and returns
        /// the else text or the digits instead.
        /// </summary>
        public string GetName(int integerValue, IFormatProvider provider)
        {
            return GetEnumElement(integerValue).Name;
        }

        /// <summary>
        /// Goes through the text lookup, so an unknown non-numeric text throws ArgumentException.
        /// </summary>
        public string GetName(TextValue nameOrInteger)
        {
            return GetEnumElement(nameOrInteger).Name;
        }

        public int GetValue(TextValue textValue)
        {
            return GetEnumElement(textValue).Value;
        }

        /// <summary>
        /// Matches on both name and value through EnumerationElement.Equals.
        /// </summary>
        public bool IsDefined(EnumerationElement element)
        {
            return _elements.Contains(element);
        }

        /// <summary>
        /// Checks names only, with an exact, case-sensitive comparison. A numeric text is not
        /// matched against element values, so "1" is defined only if an element is named "1".
        /// </summary>
        public bool IsDefined(TextValue text)
        {
            if (text == null)
            {
                return false;
            }
            foreach (EnumerationElement elem in _elements)
            {
                if (elem.Name == text.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both sides are resolved to integer values first, so names and numbers can be mixed. With
        /// Off=0 and On=1, comparing "On" with "0" gives a positive result. An unknown non-numeric
        /// name throws ArgumentException.
        /// </summary>
        public int Compare(TextValue name1, TextValue name2)
        {
            long value1 = GetValue(name1);
            long value2 = GetValue(name2);

            return value1.CompareTo(value2);
        }

        public Object Translations { get; set; }

        #region Convert an XML element to an enumeration element object

        /// <summary>
        /// Parses the element for enumerations 
        /// </summary>
        /// <param name="elementNode">XML node part of the SID (enumeration element)</param>
        private EnumerationElement ParseElement(XmlNode elementNode)
        {
            // valueSet is needed because 0 is a valid element value and so cannot mark a missing
            // attribute.
            string name = null;
            int value = 0;
            bool valueSet = false;
            //Every xml attribute(expression element) is parsed and it's name is compared to the name field of the xml node
            //to ensure integrity of the document.
            foreach (XmlNode thisNode in elementNode.Attributes)
            {
                if (thisNode.Name.Equals("Name"))
                {
                    name = thisNode.Value;
                }
                else if (thisNode.Name.Equals("Value"))
                {
                    // XmlConvert reads the value independently of culture. It throws
                    // FormatException on bad text and OverflowException outside the int range.
                    value = XmlConvert.ToInt32(thisNode.Value);
                    valueSet = true;
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected Enumeration Element attribute ({0}) in Enumeration ({1}) in SID file.", thisNode,
                            _name), "SID Parser");
                }
            }

            // Both Name and Value are required. The FormatException aborts the whole enumeration,
            // not just this element.
            if (name == null || !valueSet)
            {
                Trace.WriteLine(
                    string.Format(
                        "Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.",
                        _name), "SID Parser");
                throw new FormatException(
                    string.Format(
                        "Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.",
                        _name));
            }
            return new EnumerationElement(name, value);
        }


        private EnumerationElement GetEnumElement(TextValue textOrNumber)
        {
            long textOrNumberAsLong;
            // NumberStyles.Integer accepts surrounding white space and a leading sign, parsed with
            // the value's own culture.
            bool isNumeric = long.TryParse(textOrNumber.ToString(), NumberStyles.Integer,
                textOrNumber.CultureInfo, out textOrNumberAsLong);

            // Name and number matches are checked together in array order, so the first element
            // that matches either way wins. With elements ("1", 2) then ("X", 1), the text "1"
            // resolves to value 2 by name.
            foreach (EnumerationElement elem in _elements)
            {
                if (elem.Name.Equals(textOrNumber.ToString()) || (isNumeric && elem.Value == textOrNumberAsLong))
                    return elem;
            }

            // allow an integer to represent itself, even if
            // it is not listed in the enumeration
            if (isNumeric && textOrNumberAsLong <= Int32.MaxValue && textOrNumberAsLong >= Int32.MinValue)
                return new EnumerationElement(textOrNumber.ToString(), (int)textOrNumberAsLong);

            // Non-numeric text that names no element, and numbers outside the int range, end here;
            // the else text is not consulted.
            throw new ArgumentException();
        }

        #endregion

        /// <summary>
        /// When the text lookup fails, text equal to the else text comes back as that string
        /// itself, and any other text is wrapped together with AsLong of the text. Otherwise the
        /// matched or self-standing element's value and name are wrapped.
        /// </summary>
        internal IConvertible ConvertToPrimitive(TextValue value)
        {
            try
            {
                EnumerationElement elementValue = GetEnumElement(value);
                return new EnumerationConvertible(elementValue.Value, elementValue.Name);
            }
            catch (ArgumentException)
            {
                if (value.ToString().Equals(_elseText))
                    return _elseText;
                else
                    return new EnumerationConvertible(value.AsLong(), value.ToString());
            }
        }

        #region Nested type: EnumerationElement

        /// <summary>
        /// An element for enumerations
        /// </summary>
        [Serializable]
        public class EnumerationElement : IEquatable<EnumerationElement>
        {
            /// <summary>
            /// Creates an Enumeration Element from the string, value format
            /// </summary>
            public EnumerationElement(String name, int value)
            {
                // A null name is rejected here, so Name, Equals and GetHashCode can rely on it
                // being set.
                if (name == null)
                    throw new ArgumentNullException();

                _value = value;
                _name = name;
            }

            /// <summary>
            /// Integer value of the Element.
            /// </summary>
            public int Value
            {
                get
                {
                    return _value;
                }
            }

            /// <summary>
            /// Name of the Element.
            /// </summary>
            public String Name
            {
                get
                {
                    return _name;
                }
            }

            public override string ToString()
            {
                return Name;
            }

            #region IEquatable<EnumerationElement> Members

            public bool Equals(EnumerationElement other)
            {
                // Equal when it is the same instance, or when both value and name match with an
                // ordinal comparison.
                return this == other || (other != null && _value == other._value && _name.Equals(other._name));
            }

            #endregion

            public override bool Equals(object obj)
            {
                return Equals(obj as EnumerationElement);
            }

            public override int GetHashCode()
            {
                // Hashes the name with the value appended, so "On" and 1 hash as "On1". ("A1", 2)
                // and ("A", 12) share a hash but stay unequal.
                return (_name + _value).GetHashCode();
            }

            private readonly int _value;
            private readonly String _name;
        }

        #endregion

        private readonly ParameterName _name;
        private string _elseText;
        private readonly EnumerationElement[] _elements;
    }

    /// <summary>
    /// Exposes an enumeration value as an IConvertible whose numeric conversions use the stored
    /// long and whose string form is the element name. A name "On" with value 1 gives ToInt32 1 and
    /// ToString "On".
    /// </summary>
    public class EnumerationConvertible : IConvertible
    {
        public EnumerationConvertible(long enumValue, string enumString)
        {
            _enumString = enumString;
            _enumValue = enumValue;
        }


        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            // Reports Int64, the type of the stored value, not String.
            return _enumValue.GetTypeCode();
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToBoolean(provider);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToByte(provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToChar(provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToDateTime(provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToDecimal(provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToDouble(provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToInt16(provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            // Conversions to narrower types follow long's own conversions, which throw
            // OverflowException when the value does not fit.
            return ((IConvertible)_enumValue).ToInt32(provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToInt64(provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToSByte(provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToSingle(provider);
        }

        /// <summary>
        /// Both ToString overloads return the name whatever the provider, so formatting code sees
        /// the label instead of the number.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return _enumString;
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToType(conversionType, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt16(provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt32(provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt64(provider);
        }

        public override string ToString()
        {
            return _enumString;
        }

        #endregion

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private readonly string _enumString;
        private readonly long _enumValue;
    }
}
