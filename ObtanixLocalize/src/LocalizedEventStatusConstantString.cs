/*
 * Keeps one localizable string per event of an event status descriptor, holding the constant value
 * of a chosen attribute and keyed by event identifier. GetLocalizedText and GetLongestConstantSize
 * read the current display text of these strings. AssignLocalizationIndices and
 * ClearLocalizationIndicies replace every entry and raise Changed. ConstantStrings merges equal
 * strings shared by several events and feeds both ToString and the property grid rows built
 * through the converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    class LocalizedEventStatusConstantStringConverter : TypeConverter
    {
        /// <summary>
        /// Always expandable in a property grid, whether or not an add-in is loaded.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ((LocalizedEventStatusConstantString)value).GetProperties(attributes);
        }
    }


    [TypeConverter(typeof(LocalizedEventStatusConstantStringConverter))]
    [Serializable]
    public class LocalizedEventStatusConstantString
    {
        private Dictionary<int, LocalizedString> _constLocalizedStrings;
        private EventStatusDescriptor _descriptor;

        /// <summary>
        /// Reads the constant attribute value of every event once; Dictionary.Add throws if two
        /// events share an identifier.
        /// </summary>
        public LocalizedEventStatusConstantString(EventStatusDescriptor descriptor, EventStatusDescriptor.AttributeDescriptor attribute)
        {
            _descriptor = descriptor;
            _constLocalizedStrings = new Dictionary<int, LocalizedString>();
            foreach (var eventDesc in descriptor.Events)
            {
                TextValue value = descriptor.ConstantAttributeValue(eventDesc.Identifier, attribute);
                _constLocalizedStrings.Add(eventDesc.Identifier, new LocalizedString(value.AsString()));
            }
        }

        /// <summary>
        /// Builds a new dictionary with a new LocalizedString per entry, so replacing entries in
        /// the clone leaves this instance's dictionary untouched; the descriptor reference is
        /// shared.
        /// </summary>
        private LocalizedEventStatusConstantString(LocalizedEventStatusConstantString copy)
        {
            _constLocalizedStrings = new Dictionary<int, LocalizedString>();
            foreach (var item in copy._constLocalizedStrings)
            {
                _constLocalizedStrings.Add(item.Key, new LocalizedString(item.Value));
            }
            _descriptor = copy._descriptor;
        }

        public EventStatusDescriptor Descriptor { get { return _descriptor; } }

        public event Action<LocalizedEventStatusConstantString> Changed;

        /// <summary>
        /// Measures each entry's display text in the given font and keeps the widest. It returns
        /// SizeF.Empty when there are no events, and the first entry when several are equally wide.
        /// </summary>
        public SizeF GetLongestConstantSize(Graphics g, Font font)
        {
            SizeF longest = SizeF.Empty;

            foreach (var constLocalizedString in _constLocalizedStrings.Values)
            {
                SizeF size = g.MeasureString(constLocalizedString.ToString(), font);
                if (size.Width > longest.Width)
                    longest = size;
            }
            return longest;
        }

        /// <summary>
        /// An event id with no entry returns defaultValue as given; otherwise a new TextValue is
        /// built from the entry's display text.
        /// </summary>
        public TextValue GetLocalizedText(int eventId, TextValue defaultValue)
        {
            if (!_constLocalizedStrings.ContainsKey(eventId))
                return defaultValue;
            return new TextValue(_constLocalizedStrings[eventId].ToString());
        }

        public LocalizedEventStatusConstantString DeepClone() 
        {
            return new LocalizedEventStatusConstantString(this);
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            foreach (var constLocString in _constLocalizedStrings.Values)
                AddLocalizationIndex(indices, constLocString.LocalizationIndex);
        }

        private static void AddLocalizationIndex(ICollection<string> indices, string index)
        {
            if (!String.IsNullOrEmpty(index))
                indices.Add(index);
        }

        /// <summary>
        /// Entries are replaced rather than changed: each new LocalizedString is built from the old
        /// default text plus the add-in's index for it under the descriptor's name path. Iterating
        /// the EventIds snapshot keeps the dictionary from being enumerated while values are
        /// written. Needs a loaded add-in.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            string[] nameArray = _descriptor.Name.AsArray;
            foreach (var constId in EventIds)
            {
                _constLocalizedStrings[constId] = new LocalizedString(_constLocalizedStrings[constId].DefaultText,
                                                                      LocalizationProvider.GetLocalizationIndex(nameArray, _constLocalizedStrings[constId].DefaultText));
            }
            NotifyChanged();
        }

        /// <summary>
        /// Replaces each entry with one built from its default text alone, dropping the index, then
        /// raises Changed.
        /// </summary>
        public void ClearLocalizationIndicies()
        {
            foreach (var constId in EventIds)
            {
                _constLocalizedStrings[constId] = new LocalizedString(_constLocalizedStrings[constId].DefaultText);
            }
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        /// <summary>
        /// Distinct entries in dictionary order, judged by List.Contains, so events whose strings
        /// compare equal yield one grid row and one item in ToString.
        /// </summary>
        private LocalizedString[] ConstantStrings
        {
            get
            {
                var constStrings = new List<LocalizedString>();
                foreach (var constString in _constLocalizedStrings.Values)
                {
                    if (!constStrings.Contains(constString))
                        constStrings.Add(constString);
                }
                return constStrings.ToArray();
            }
        }

        private int[] EventIds
        {
            get
            {
                var ids = new List<int>();
                foreach (var constId in _constLocalizedStrings.Keys)
                {
                    ids.Add(constId);
                }
                return ids.ToArray();
            }
        }

        private class ElementPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// The captured entry: because assignment replaces entries, a row built before
            /// AssignLocalizationIndices keeps showing the old index, while GetProperties builds
            /// fresh rows on every call.
            /// </summary>
            private LocalizedString _constString;

            public ElementPropertyDescriptor(LocalizedString constString)
                : base(constString.DefaultText, new Attribute[0])
            {
                _constString = constString;
            }

            public override Type ComponentType
            {
                get { return typeof(LocalizedEventStatusConstantString); }
            }

            public override Type PropertyType
            {
                get { return typeof(string); }
            }

            public override object GetValue(object component)
            {
                return _constString.LocalizationIndex;
            }

            public override void SetValue(object component, object value)
            {
                throw new NotImplementedException();
            }

            public override string Category
            {
                get { return "Appearance"; }
            }

            public override string Description
            {
                get { return "Localization index for " + Name + " value"; }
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

        internal PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection props = new PropertyDescriptorCollection(null);

            foreach (var constString in ConstantStrings)
                props.Add(new ElementPropertyDescriptor(constString));

            return props;
        }

        /// <summary>
        /// Sorts the display texts and joins them with comma and space, so Stopped and Running give
        /// "Running, Stopped".
        /// </summary>
        public override string ToString()
        {
            string[] constStrings = Array.ConvertAll(ConstantStrings, value => value.ToString());
            Array.Sort(constStrings);
            StringBuilder fullText = new StringBuilder(String.Join(", ", constStrings));
            return fullText.ToString();
        }

    }
}
