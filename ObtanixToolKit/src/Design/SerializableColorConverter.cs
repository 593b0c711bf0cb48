using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Used to specify a type converter to be used by the property grid to convert a user string input to a <see cref="SerializableColor"/>
    /// </summary>
    public class SerializableColorConverter : TypeConverter
    {
        /// <summary>
        /// Determines whether the converter is able to convert from the sourceType
        /// </summary>
        /// <param name="context">The context of the type descriptor</param>
        /// <param name="sourceType">The source type which the user would like to convert from</param>
        /// <returns>Returns whether the type converter can convert from the supplied source type</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Does the converting of the user string input to a <see cref="SerializableColor"/>
        /// </summary>
        /// <param name="context">The context of the type descriptor</param>
        /// <param name="culture">The culture info to be used in the conversion</param>
        /// <param name="value">The user input value to be converted</param>
        /// <returns>The converted result, a <see cref="SerializableColor"/> if successful</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The int converter is used because it reads hex text with a "#", "0x" or "&h"
                // prefix. It can also read eight hex digits with the top bit set, giving a
                // negative int. For example, "#ffff0000" gives -65536, and the (uint)(int) cast
                // turns that back into 0xFFFF0000.
                TypeConverter uintConverter = TypeDescriptor.GetConverter(typeof(int));
                // Surrounding whitespace is removed first, so the length checks below count only
                // the colour text.
                string color = (value as string).Trim();

                // Must NOT be an empty string
                if (color.Length == 0)
                {
                    // The base converter throws NotSupportedException for an empty or
                    // all-whitespace entry.
                    return base.ConvertFrom(context, culture, value);
                }

                // A color name that starts with a letter
                if (Regex.IsMatch(color, @"^[a-zA-Z]"))
                {
                    // Any text that starts with a letter is taken as a name, so "ff0000" with no
                    // prefix is looked up as a name and not as hex. Color.FromName does not throw
                    // for a name it does not know.
                    Color namedColor = Color.FromName(color);
                    return new SerializableColor(namedColor);
                }
                // A 3-byte hex RGB value with a '#' prefix (ex: "#ff0000", "#9d8e7d").
                // A 3-byte hex RGB value with a "0x" prefix (ex: "0xff0000", "0x9d8e7d").
                // A 3-byte hex RGB value with a "&h" prefix (ex: "&hff0000", "&h9d8e7d").
                else if ((color.Length == 7 && color[0] == '#') ||
                    (color.Length == 8 && (color.StartsWith("0x") || color.StartsWith("0X"))) ||
                    (color.Length == 8 && (color.StartsWith("&h") || color.StartsWith("&H"))))
                {
                    // OR-ing in 0xFF000000 makes the colour fully opaque. For example, "#9d8e7d"
                    // parses to 0x009D8E7D and becomes 0xFF9D8E7D. Text of the right length with
                    // non-hex digits makes the int converter throw.
                    return new SerializableColor((uint)(0xFF000000 | (uint)(int)uintConverter.ConvertFromString(context, culture, color)));
                }
                // A 4-byte hex ARGB value with a '#' prefix (ex: "#ffff0000", "#9d9d8e7d").
                // A 4-byte hex ARGB value with a "0x" prefix (ex: "0xffff0000", "0x9d9d8e7d").
                // A 4-byte hex ARGB value with a "&h" prefix (ex: "&hffff0000", "&h9d9d8e7d").
                else if ((color.Length == 9 && color[0] == '#') ||
                    (color.Length == 10 && (color.StartsWith("0x") || color.StartsWith("0X"))) ||
                    (color.Length == 10 && (color.StartsWith("&h") || color.StartsWith("&H"))))
                {
                    // The top byte typed by the user is kept as alpha. For example, "#809d8e7d"
                    // keeps alpha 0x80.
                    return new SerializableColor((uint)(int)uintConverter.ConvertFromString(context, culture, color));
                }
            }
            // Other lengths, such as "#fff", and non-string values end up here, and the base
            // converter throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// No conversion to other types is supported at this time
        /// </summary>
        /// <param name="context">The context of the type descriptor</param>
        /// <param name="culture">The culture info to be used in the conversion</param>
        /// <param name="value">The value to be converted to a string</param>
        /// <param name="destinationType">The destination type, must be assignable from a string</param>
        /// <returns>The converted result</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }
            if (destinationType == typeof(string))
            {
                // The value must not be null, since ToString is called on it.
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
