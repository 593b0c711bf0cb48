/*
 * Lets component-model tools convert between TextValue and text. A TextValue becomes its AsString
 * text, and a non-empty string becomes a TextValue in the requested culture. Creating instances
 * and listing sub-properties are turned off.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Sid
{
    public class TextValueConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(TextValue)
                || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The type check is exact, so values of a type derived from TextValue fall through to
            // the base converter.
            if ((destinationType == typeof(string)) &&
                (value != null) &&
                (value.GetType() == typeof(TextValue)))
            {
                return ((TextValue)value).AsString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string)
                || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string valueString = value as string;
            // Only a null value reaches the base converter. Non-string values leave valueString
            // null and fall to the next line.
            if (value == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            // For example, "12.5" becomes a TextValue with the given culture, while an empty
            // string or a non-string value returns null.
            return (!string.IsNullOrEmpty(valueString)) ? new TextValue(valueString, culture) : null;
        }

        // Strings can create new instances from the DOM, but not the designer UI.
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        // Strings do not like property grids which call properties like
        // Chars[] and FirstChar.
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
