/*
 * Controls how a LocalizedString is created and edited. While an add-in is assigned, it expands
 * into properties and can be rebuilt from them. Otherwise, it accepts plain strings as the default
 * text.
 */
namespace Obtanix.Localize
{
    using System;
    using System.Globalization;
    using System.ComponentModel;
    using Obtanix.Localize;
    using System.Collections;

    internal class LocalizedStringConverter : ExpandableObjectConverter
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Only DefaultText is read from the property values, so the rebuilt instance has no
            // localization index.
            return new LocalizedString((string)propertyValues["DefaultText"]);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return LocalizationProvider.AddInAssigned;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Conversion from string is offered only when no add-in is assigned. Other source
            // types go to the base converter.
            return (sourceType == typeof(string) && !LocalizationProvider.AddInAssigned) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null || value is string)
            {
                // Null or string input becomes a LocalizedString without an index, and null
                // becomes an empty default text.
                return new LocalizedString(value as string);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
