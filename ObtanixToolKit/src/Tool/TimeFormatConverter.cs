/*
 * Offers the supported time formats to type-descriptor users as sample times rendered from one
 * DateTime taken when the converter is created, and maps a chosen sample string back to its
 * format. Because the samples and the reverse lookup use the same stored instant, a sample text
 * matches its format again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    public class TimeFormatConverter:StringConverter
    {
        internal static String[] SupportedTimeFormats
            = new String[]{"HH:mm:ss", "HH:mm:ss.fff", "hh:mm:ss tt", "hh:mm:ss.fff tt"};
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(String));
        }

        public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {            
            return (destinationType == typeof(String));
        }
        
        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            DateTime time;
            // Text that does not parse as a date/time is returned unchanged; parseable text
            // matching no sample falls back to "HH:mm:ss".
            if(DateTime.TryParse(((String)value), out time))
            {
                foreach(var format in SupportedTimeFormats)
                {
                    if(_time.ToString(format).Equals(value))
                    {
                        return format;
                    }
                }
                return SupportedTimeFormats[0];
            }
           
            return value;
        }

        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            // The value must be a string. A supported format string becomes its sample, so
            // "HH:mm:ss" at 14:05:09 gives "14:05:09"; any other string passes through.
            if (SupportedTimeFormats.Contains((String)value))
            {
                return _time.ToString((String)value);
            }

            return value;
        }

        public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override Boolean GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Samples are built once per converter instance and reused.
            if (_formatedTimes.Count == 0)
            {
                foreach (var format in SupportedTimeFormats)
                {
                    _formatedTimes.Add(_time.ToString(format));
                }
            }
            return new StandardValuesCollection(_formatedTimes);
        }

        /// <summary>
        /// Fixed at construction, so the samples shown and the strings matched in ConvertFrom come
        /// from the same instant.
        /// </summary>
        private DateTime _time = DateTime.Now;

        private List<String> _formatedTimes = new List<String>();
    }
}
