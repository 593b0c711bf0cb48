/*
 * Wraps an enumeration descriptor with per-element localization indices, so enumerated and Boolean
 * parameters can be shown in the current culture and written back as their default text. The
 * static Get overloads cache one instance per descriptor in the descriptor's Translations slot, or
 * reuse an existing instance whose descriptor still matches. GetDisplayValue hands out Element
 * objects or localized else text, and GetWritableValue maps them back. AssignLocalizationIndices
 * fills indices from the add-in and raises Changed. The converter and the nested property
 * descriptor expose those indices read-only in a property grid, and custom serialization keeps the
 * shared null instance unique.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Localize
{
    /// <summary>
    /// Makes the value expandable in a property grid only while a localization add-in is loaded;
    /// the rows themselves come from LocalizedEnumeration.GetProperties.
    /// </summary>
    class LocalizedEnumerationConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ((LocalizedEnumeration) value).GetProperties(attributes);
        }
    }

    [TypeConverter(typeof (LocalizedEnumerationConverter))]
    [Serializable]
    public class LocalizedEnumeration : ISerializable, IEquatable<LocalizedEnumeration>
    {

        #region Element Class

        /// <summary>
        /// Pairs one descriptor element with its localization index; the index stays null until one
        /// is assigned.
        /// </summary>
        [Serializable]
        public class Element : IEquatable<Element>
        {
            private EnumerationDescriptor.EnumerationElement _nonLocalizedElement;

            public Element(EnumerationDescriptor.EnumerationElement nonLocalizedElement)
            {
                _nonLocalizedElement = nonLocalizedElement;
            }

            /// <summary>
            /// The element's name serves both as the fallback display text and as the value
            /// GetWritableValue writes back.
            /// </summary>
            public string DefaultText
            {
                get { return _nonLocalizedElement.Name; }
            }

            internal string LocalizationIndex { get; set; }


            public EnumerationDescriptor.EnumerationElement NonLocalizedElement
            {
                get { return _nonLocalizedElement; }
            }

            /// <summary>
            /// Gives the resource entry for LocalizationIndex in the current culture, or the
            /// element name when there is none, so a grid showing an Element follows culture
            /// changes.
            /// </summary>
            public override string ToString()
            {
                return LocalizationProvider.LocalizedText(LocalizationIndex, _nonLocalizedElement.Name);
            }

            public bool Equals(Element other)
            {
                // Two elements are equal when they wrap equal descriptor elements and carry the
                // same index; a null index only equals another null.
                return ReferenceEquals(this, other) ||
                       other != null &&
                       _nonLocalizedElement.Equals(other._nonLocalizedElement) &&
                       String.Equals(LocalizationIndex, other.LocalizationIndex);
            }

            public override bool Equals(object obj) { return Equals(obj as Element); }

            public override int GetHashCode()
            {
                // Consistent with Equals: an element with no index hashes like its descriptor
                // element, otherwise both hashes are combined with XOR.
                return LocalizationIndex == null ?
                    _nonLocalizedElement.GetHashCode() :
                    _nonLocalizedElement.GetHashCode() ^ LocalizationIndex.GetHashCode();
            }

            /// <summary>
            /// Compares position by position, so the same elements in another order are unequal;
            /// the same array, or two nulls, count as equal.
            /// </summary>
            internal static bool ArrayEquals(Element[] a, Element[] b)
            {
                if (ReferenceEquals(a, b)) return true;
                if (a == null || b == null || a.Length != b.Length) return false;

                for (int i = 0; i < a.Length; ++i)
                    if (!a[i].Equals(b[i]))
                        return false;

                return true;
            }
        }
        #endregion

        /// <summary>
        /// Shared instance for parameters that are not enumerations; CanLocalize compares against
        /// it, and serialization restores it through a proxy.
        /// </summary>
        public static readonly LocalizedEnumeration NullLocalizedEnumeration =
            new LocalizedEnumeration(EnumerationDescriptor.NullEnumerationDescriptor);

        private readonly EnumerationDescriptor _descriptor;

        private readonly Element[] _localizedElements;

        private string _elseLocIndex;

        /// <summary>
        /// Creates one Element per descriptor element in the same order, so index i in both arrays
        /// refers to the same value; the deserialization constructor relies on this alignment.
        /// </summary>
        private LocalizedEnumeration(EnumerationDescriptor enumDescriptor)
        {
            _descriptor = enumDescriptor;

            _localizedElements = new Element[_descriptor.Elements.Length];
            for (int i = 0; i < _descriptor.Elements.Length; ++i)
                _localizedElements[i] = new Element(_descriptor.Elements[i]);
        }

        /// <summary>
        /// Builds a new two-element descriptor (True with value 1, False with value 0) on every
        /// access and passes it through Get, so Boolean parameters are localized like enumerations.
        /// </summary>
        private static LocalizedEnumeration BooleanEnumeration
        {
            get
            {
                var booleanEnum = new EnumerationDescriptor.EnumerationElement[]
                    {
                        new EnumerationDescriptor.EnumerationElement(Boolean.TrueString, 1),
                        new EnumerationDescriptor.EnumerationElement(Boolean.FalseString, 0),
                    };
                return Get(new EnumerationDescriptor("DummyToolKitBooleanEnumeration", booleanEnum));
            }
        }

        /// <summary>
        /// Reuses the instance stored in the descriptor's Translations slot when that is a
        /// LocalizedEnumeration; otherwise it creates one and stores it there. Later calls with the
        /// same descriptor object therefore return the same instance and share its indices.
        /// </summary>
        public static LocalizedEnumeration Get(EnumerationDescriptor enumDescriptor)
        {
            LocalizedEnumeration localizedEnum = enumDescriptor.Translations as LocalizedEnumeration;

            if (localizedEnum == null)
            {
                localizedEnum = new LocalizedEnumeration(enumDescriptor);
                enumDescriptor.Translations = localizedEnum;
            }

            return localizedEnum;
        }

        /// <summary>
        /// Keeps an existing instance whose descriptor equals the given one, so its assigned
        /// indices survive; a null or mismatched existing instance is replaced by the one cached on
        /// the descriptor.
        /// </summary>
        public static LocalizedEnumeration Get(LocalizedEnumeration existing, EnumerationDescriptor enumerationDescriptor)
        {
            if (existing == null)
                return Get(enumerationDescriptor);
            return existing.GetLocalized(enumerationDescriptor);
        }

        /// <summary>
        /// Boolean parameters get the Boolean enumeration, enumerated integers get their
        /// descriptor's instance, and every other data type gets the shared null instance.
        /// </summary>
        public static LocalizedEnumeration Get(ParameterDescriptor parameterDescriptor)
        {
            if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                return BooleanEnumeration;

            EnumeratedIntegerDescriptor descriptor = parameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor;
            if (descriptor == null)
                return NullLocalizedEnumeration;

            return Get(descriptor.Enumeration);
        }

        public static LocalizedEnumeration Get(LocalizedEnumeration existing, ParameterDescriptor parameterDescriptor)
        {
            if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                return BooleanEnumeration;

            // Unlike the one-argument overload, other data types keep whatever was passed in,
            // including null.
            if (!(parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor))
                return existing;

            return Get(existing, ((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration);
        }
        private LocalizedEnumeration GetLocalized(EnumerationDescriptor enumerationDescriptor)
        {
            if (!_descriptor.Equals(enumerationDescriptor))
                return Get(enumerationDescriptor);
            return this;
        }

        /// <summary>
        /// Accepts two layouts: a stored Element array, which GetObjectData writes, or a string
        /// array of indices matched by position to the descriptor's elements, from which the
        /// Elements are rebuilt. For descriptor elements A and B with stored indices x and y, A
        /// gets x and B gets y.
        /// </summary>
        private LocalizedEnumeration(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (EnumerationDescriptor)info.GetValue("_descriptor", typeof(EnumerationDescriptor));
            _elseLocIndex = info.GetString("_elseLocIndex");

            if (info.Exists("_localizedElements"))
            {
                _localizedElements = (Element[]) info.GetValue("_localizedElements", typeof (object));
                return;
            }

            _localizedElements = new Element[_descriptor.Elements.Length];
            string[] locIndices = (string[])info.GetValue("_elementLocIndices", typeof(string[]));
            for (int i = 0; i < _localizedElements.Length; ++i)
            {
                _localizedElements[i] = new Element(_descriptor.Elements[i]);
                _localizedElements[i].LocalizationIndex = locIndices[i];
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The shared null instance is written only as a proxy type, so no descriptor is stored
            // and deserializing yields the same shared object again.
            if (Equals(NullLocalizedEnumeration))
            {
                info.SetType(typeof(NullLocalizedEnumerationDeserializer));
                return;
            }

            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_elseLocIndex", _elseLocIndex);
            info.AddValue("_localizedElements", _localizedElements);
        }

        /* Try to prevent this from being serialized in project files */
        [Serializable]
        private sealed class NullLocalizedEnumerationDeserializer : IObjectReference
        {
            /// <summary>
            /// Through IObjectReference, the formatter substitutes the shared null instance for
            /// this placeholder after deserialization.
            /// </summary>
            public object GetRealObject(StreamingContext context)
            {
                return LocalizedEnumeration.NullLocalizedEnumeration;
            }
        }

        public event Action<LocalizedEnumeration> Changed;

        
        
        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }

        [Browsable(false)]
        public Element[] Elements
        {
            get { return _localizedElements; }
        }

        /// <summary>
        /// The descriptor's else text comes back as a localized string. A value matching an
        /// element's default text comes back as that Element, whose ToString localizes it, and any
        /// other value is returned unchanged. With elements Off and On, the value On yields the On
        /// element.
        /// </summary>
        public object GetDisplayValue(string parameterValue)
        {
            if (string.Equals(parameterValue, _descriptor.ElseText))
                return LocalizationProvider.LocalizedText(_elseLocIndex, parameterValue);

            Element element = FindElement(parameterValue);
            return element == null ? parameterValue : element;
        }

        public string GetDisplayString(string parameterValue)
        {
            return GetDisplayValue(parameterValue).ToString();
        }

        /// <summary>
        /// Reverses GetDisplayValue: an Element gives its default text, and a string equal to the
        /// localized else text gives the descriptor's else text. Anything else gives null,
        /// including a string when the current set holds no else translation, since LocalizedText
        /// then returns the null default.
        /// </summary>
        public TextValue GetWritableValue(object displayValue)
        {
            string writiableText = null;

            if (displayValue is Element)
                writiableText = ((Element)displayValue).DefaultText;
            else if (displayValue is string && ((string)displayValue).Equals(LocalizationProvider.LocalizedText(_elseLocIndex, null)))
                writiableText = _descriptor.ElseText;

            if (writiableText == null)
                return null;
            return new TextValue(writiableText);
        }

        public EnumerationDescriptor.EnumerationElement NonLocalizedElement(object displayValue)
        {
            if (!(displayValue is LocalizedEnumeration.Element))
                return null;
            return ((LocalizedEnumeration.Element)displayValue).NonLocalizedElement;
        }

        private string GetLocalizationIndex(string defaultName)
        {
            Element element = FindElement(defaultName);
            return element == null ? null : element.LocalizationIndex;
        }

        /// <summary>
        /// Matches default texts exactly and case-sensitively, returning the first match or null.
        /// </summary>
        private Element FindElement(string text)
        {
            return Array.Find(_localizedElements, element => String.Equals(element.DefaultText, text));
        }

        [DisplayName("<Else>")]
        [Category("Appearance")]
        [Description("The text displayed for values that are not in the enumeration")]
        [ReadOnly(true)]
        public string ElseLocalizationIndex
        {
            get
            {
                return _elseLocIndex;
            }
            set
            {
                // Empty strings are stored as null, so they compare equal to an unassigned index
                // and are skipped by AddLocalizationIndicesTo.
                _elseLocIndex = String.IsNullOrEmpty(value) ? null : value;
                NotifyChanged();
            }

        }

        /// <summary>
        /// Equality covers the descriptor, the else index and every element index in order, so two
        /// instances over the same descriptor differ once their indices differ.
        /// </summary>
        public bool Equals(LocalizedEnumeration other)
        {
            return ReferenceEquals(this, other) ||
                   other != null &&
                   _descriptor.Equals(other._descriptor) &&
                   String.Equals(_elseLocIndex, other._elseLocIndex) &&
                   Element.ArrayEquals(_localizedElements, other._localizedElements);
        }

        public override bool Equals(object obj) { return Equals(obj as LocalizedEnumeration); }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Joins element display texts with comma and space, then adds the else text after a colon
        /// when either a translation or the descriptor's else text exists. For example, elements
        /// Off and On with else text Other give "Off, On : Other".
        /// </summary>
        public override string ToString()
        {
            string[] displayTexts = Array.ConvertAll(_localizedElements, element => element.ToString());
            StringBuilder fullText = new StringBuilder(String.Join(", ", displayTexts));

            string elseText = LocalizationProvider.LocalizedText(_elseLocIndex, _descriptor.ElseText);
            if (elseText != null)
            {
                fullText.Append(" : ");
                fullText.Append(elseText);
            }

            return fullText.ToString();
        }

        /// <summary>
        /// False only for instances equal to the shared null instance; AddLocalizationIndicesTo and
        /// AssignLocalizationIndices then do nothing.
        /// </summary>
        public bool CanLocalize { get { return !Equals(NullLocalizedEnumeration); } }

        /// <summary>
        /// Adds the else index, then each element index, skipping null and empty ones; duplicates
        /// are kept or merged according to the collection passed in.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            if (!CanLocalize)
                return;
            
            AddLocalizationIndex(indices, _elseLocIndex);
            foreach (var element in _localizedElements)
                AddLocalizationIndex(indices, element.LocalizationIndex);
        }

        private static void AddLocalizationIndex(ICollection<string> indices, string index)
        {
            if (!String.IsNullOrEmpty(index))
                indices.Add(index);
        }

        /// <summary>
        /// Asks the add-in for an index for the else text and for each element's default text, all
        /// keyed by the descriptor's name path, then raises Changed. Needs a loaded add-in, since
        /// LocalizationProvider.GetLocalizationIndex forwards to it.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            if (!CanLocalize)
                return;

            string[] nameArray = _descriptor.Name.AsArray;

            _elseLocIndex = LocalizationProvider.GetLocalizationIndex(nameArray, _descriptor.ElseText);
            foreach (Element element in _localizedElements)
                element.LocalizationIndex = LocalizationProvider.GetLocalizationIndex(nameArray, element.DefaultText);
            
            NotifyChanged();
        }

        /// <summary>
        /// Resets the else index and every element index to null and raises Changed, even on the
        /// shared null instance.
        /// </summary>
        public void ClearLocalizationIndicies()
        {
            _elseLocIndex = null;
            foreach (var element in _localizedElements)
                element.LocalizationIndex = null;

            NotifyChanged();
        }

        private void NotifyChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        /// <summary>
        /// Read-only grid row named after one descriptor element; the value is looked up by name on
        /// every read, so it reflects indices assigned after the row was created.
        /// </summary>
        private class ElementPropertyDescriptor : PropertyDescriptor
        {
            public ElementPropertyDescriptor(string name)
                : base(name, new Attribute[0])
            {
            }

            public override Type ComponentType
            {
                get { return typeof (LocalizedEnumeration); }
            }

            public override Type PropertyType
            {
                get { return typeof (string); }
            }

            public override object GetValue(object component)
            {
                // Duplicate element names resolve to the first matching element.
                return ((LocalizedEnumeration) component).GetLocalizationIndex(Name);
            }

            public override void SetValue(object component, object value)
            {
                throw new NotImplementedException();
            }

            public override string Category
            {
                get {return "Appearance"; }
            }

            public override string Description
            {
                get { return "Localization index for " + Name + " enumeration element"; }
           }

            public override bool IsReadOnly
            {
                get { return true; }
            }
            
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Lists an else row only when the descriptor has else text, reusing the reflected
        /// ElseLocalizationIndex descriptor so its &lt;Else&gt; display name and other attributes
        /// apply. It then adds one row per descriptor element, in order.
        /// </summary>
        internal PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var props = new PropertyDescriptorCollection(null);

            if (_descriptor.ElseText != null)
            {
                props.Add(TypeDescriptor.GetProperties(this, attributes).Find("ElseLocalizationIndex", false));
            }

            foreach (EnumerationDescriptor.EnumerationElement element in _descriptor.Elements)
                props.Add(new ElementPropertyDescriptor(element.Name));

            return props;
        }
    }
}
