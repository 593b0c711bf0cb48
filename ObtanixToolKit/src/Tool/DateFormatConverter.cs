/*
 * A string TypeConverter that lets a property editor pick one of the supported date format strings
 * by showing each as a sample date. The sample is the time when the converter was created.
 * ConvertTo formats that time with a format string, and ConvertFrom maps a displayed sample back
 * to its format.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System;
namespace Obtanix.ToolKit.Tool
{
    public class DateFormatConverter : StringConverter
    {    
        /// <summary>
        /// Sample strings, built once from _date on the first GetStandardValues call and reused
        /// after that.
        /// </summary>
        private List<string> _formatedDates = new List<string>();
        private DateTime _date = DateTime.Now;

        internal static string[] SupportedDateFormats = new string[] 
                { "dd-MMM-yyyy", "MMM-dd-yyy", "yyyy-MMM-dd" };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Returns the first format whose rendering of _date equals the value, and falls back
            // to the first format when none match. If two formats render the same text, the
            // earlier one is returned.
            foreach (string s in SupportedDateFormats)
            {
                if (_date.ToString(s).Equals(value))
                {
                    return s;
                }
            } 
            return SupportedDateFormats[0];
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The value must be a format string; the cast throws for any other type.
            return _date.ToString((string)value);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive, so only the listed samples can be chosen, not free text.
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (_formatedDates.Count == 0)
            {
                foreach (string format in SupportedDateFormats)
                {
                    _formatedDates.Add(_date.ToString(format));
                }
            }
            return new TypeConverter.StandardValuesCollection(_formatedDates);
        }
    }
}
