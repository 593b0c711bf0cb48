/*
 * Exposes each LocalizedString in a collection as a read-only string property. The property is
 * named by the item's default text and its value is the item's localization index. Properties are
 * offered only while LocalizationProvider.AddInAssigned is true.
 */
namespace Obtanix.Localize
{
    using System;
    using System.ComponentModel;
    using Obtanix.Localize;

    public class LocalizedStringCollectionConverter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // A null value passes the cast and yields an empty property collection. A value of
            // another type throws InvalidCastException.
            LocalizedStringCollection locStrings = (LocalizedStringCollection)value;
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);

            if (locStrings != null)
            {
                foreach (LocalizedString locString in locStrings)
                {
                    // Items with the same default text produce properties with the same name.
                    properties.Add(new LocalizedStringPropertyDescriptor(locString.DefaultText));
                }
            }

            return properties;
        }

        private class LocalizedStringPropertyDescriptor : TypeConverter.SimplePropertyDescriptor
        {
            public LocalizedStringPropertyDescriptor(string name)
                : base(typeof(LocalizedStringCollection), name, typeof(string))
            {
            }

            /// <summary>
            /// Scans the collection for the first item whose default text matches this property's
            /// name and returns that item's index. Duplicates therefore all show the first match's
            /// index, and null is returned when nothing matches.
            /// </summary>
            public override object GetValue(object component)
            {
                foreach (LocalizedString locString in (LocalizedStringCollection)component)
                {
                    if (locString.DefaultText.Equals(Name))
                    {
                        return locString.LocalizationIndex;
                    }
                }

                return null;
            }

            public override void SetValue(object component, object value)
            {
                throw new NotSupportedException();
            }

            public override string Category
            {
                get
                {
                    return "Appearance";
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }
        }
    }
}
