using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Lets designers and property grids convert between a ParameterName and its escaped text.
    /// </summary>
    public class ParameterNameConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? new ParameterName(text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var name = value as ParameterName;
            if (destinationType == typeof(string) && name != null)
            {
                return name.EscapedName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
