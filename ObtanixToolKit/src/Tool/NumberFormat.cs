/*
 * Describes how a number is displayed. A NumberFormat holds a kind (Auto, Fixed or Scientific) and
 * a precision from 0 to 12, and ToString turns them into a .NET numeric format string such as
 * "f3". Custom serialization writes both fields, and on read it maps an enum value of 3 found in
 * version 14 documents to Auto. NumberFormatTypeConverter lets a property grid show the value as
 * text like "Fixed, 3", parse that text back, and rebuild the object when one of its
 * sub-properties is edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Utility;


namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [TypeConverter(typeof(NumberFormatTypeConverter))]
    public class NumberFormat : ISerializable
    {
        /// <summary>
        /// We are limited by the .Net Framework to 15 digits when converting a decimal to a string.
        /// Since the maximum precision we can show is 12, we are fine under the current approach to C# string conversions.
        /// </summary>
        public const int MaxPrecision = 12; 
        /// <summary>
        /// Kind value that version 14 documents may contain; NumberFormats has no member with this
        /// value.
        /// </summary>
        private const int LegacyCustomFormatType = 3;
        private NumberFormats _numFormatType;
        private uint _decimalPlaces;

        /// <summary>
        /// Indexed by the enum's integer value: Auto gives "g", Fixed gives "f", Scientific gives
        /// "e", so this order must follow the enum's order.
        /// </summary>
        private static string[] _numberFormatTypeMap = new[]
            {
                "g",
                "f",
                "e"
            };

        public NumberFormat()
        {
        }

        /// <summary>
        /// Assigns through the properties so the precision range check applies.
        /// </summary>
        public NumberFormat(NumberFormats numFormatType, uint decimalPlaces)
        {
            NumberFormatType = numFormatType;
            Precision = decimalPlaces;
        }

        public NumberFormat(SerializationInfo info, StreamingContext context)
        {
            NumberFormats numFormatType = info.Get<NumberFormats>("_numFormatType");
            // Only a DocumentSerializationContext at version 14 holding the value 3 is rewritten
            // to Auto; any other stored kind is kept as read.
            if(context.Context != null && ((DocumentSerializationContext)context.Context).Version == 14 && (int)numFormatType == LegacyCustomFormatType)
            {
                this._numFormatType = NumberFormats.Auto;
            }
            else
            {
                this._numFormatType = info.Get<NumberFormats>("_numFormatType");
            }
            // Read straight into the field, so a stored precision skips the range check in the
            // Precision setter.
            this._decimalPlaces = info.GetUInt32("_decimalPlaces");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_numFormatType", this._numFormatType);
            info.AddValue("_decimalPlaces", this._decimalPlaces);
        }

        [Description("Number will be displayed: Auto = All digits; Fixed = # digits in DecimalPlaces; Scientific = In scientific notation.")]
        public NumberFormats NumberFormatType
        {
            get { return _numFormatType; }
            set { _numFormatType = value; }
        }

        [Description("The number of decimal places displayed using Fixed or Scientific.")]
        public uint Precision
        {
            get { return _decimalPlaces; }
            set
            {
                // Only values from 0 through MaxPrecision are accepted; 13 or more throws and
                // leaves the old value in place.
                if(value < 0 || value > MaxPrecision)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Precision range: 0 - {0}", MaxPrecision));
                }
                _decimalPlaces = value;
            }
        }

        public override string ToString()
        {
            // Example: Fixed with precision 3 gives "f3", Scientific with 2 gives "e2", and Auto
            // gives "g" whatever the precision.
            string format = _numberFormatTypeMap[(int)_numFormatType];
            //if it's not auto, append the decimal places
            if(NumberFormatType != NumberFormats.Auto)
            {
                format += _decimalPlaces;
            }
            return format;
        }

        /// <summary>
        /// Member order sets the integer values used to index _numberFormatTypeMap.
        /// </summary>
        public enum NumberFormats
        {
            Auto, //auto decimal places
            Fixed, //xx.yy
            Scientific //exponential
        }
    }

    public class NumberFormatTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {

            if (destinationType == typeof(NumberFormat))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Example: Fixed with precision 3 is shown as "Fixed, 3", the same shape ConvertFrom
            // parses.
            if (destinationType == typeof(string) && value is NumberFormat)
                return ((NumberFormat)value).NumberFormatType.ToString() + ", " + ((NumberFormat)value).Precision;

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
                                           object value)
        {
            if (value.GetType() != typeof(string))
                return base.ConvertFrom(context, culture, value);
            // Example: "Fixed, 3" splits into "Fixed" and " 3"; the name part is compared as is,
            // without trimming and with case, so " Fixed" or "fixed" matches nothing and the kind
            // stays Auto.
            string[] parts = ((string)value).Split(',');

            // Any text with no comma, or with more than one, is rejected.
            if (parts.Length != 2)
                throw new ArgumentException(value + " is incorrect.  The expected value should be in 'NumberFormatType, DecimalPlaces' format");

            NumberFormat.NumberFormats numberFormatType = NumberFormat.NumberFormats.Auto;
            string[] names = Enum.GetNames(typeof(NumberFormat.NumberFormats));
            Array values = Enum.GetValues(typeof(NumberFormat.NumberFormats));

            for (int i = 0; i < names.Length; i++)
                if (names[i].Equals(parts[0]))
                    numberFormatType = (NumberFormat.NumberFormats)values.GetValue(i);

            // The number part is trimmed before parsing; non-numeric text makes uint.Parse throw,
            // and values above 12 are rejected by the constructor.
            uint decimalPlaces = uint.Parse(parts[1].Trim());

            return new NumberFormat(numberFormatType, decimalPlaces);
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // The dictionary keys must match the NumberFormatType and Precision property names,
            // since the grid fills them from the edited sub-properties.
            return new NumberFormat((NumberFormat.NumberFormats)propertyValues["NumberFormatType"], (uint)propertyValues["Precision"]);
        }
        /// <summary>
        /// Returning true makes the grid build a fresh NumberFormat through CreateInstance whenever
        /// one sub-property changes.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
