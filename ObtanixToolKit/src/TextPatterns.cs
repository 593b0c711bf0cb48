/*
 * Regular expression strings for numeric and time-span text, built from the number format of the
 * culture current when the class is first used. They are static readonly fields, so later culture
 * changes are not reflected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit
{
    public static class TextPatterns
    {
        public static readonly string NumberDecimalSeparator = Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
        /// <summary>
        /// Matches an optional positive sign and up to 10 digits. With "+" as the sign, "+42" and
        /// "42" match and "-42" does not. Empty text also matches.
        /// </summary>
        public static readonly string PositiveIntegerPattern = "^" + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "?\\d{0,10}$";
        /// <summary>
        /// An optional fraction part ending in the separator, then digits with an optional exponent
        /// of up to two digits. With "." as the separator, "1.5e+3" matches.
        /// </summary>
        public static readonly string PositiveRealNumberPattern = "^" + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "?(\\d{0,10}" + NumberDecimalSeparator + ")?(\\d{1,10}([eE][" + Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign) + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "]?\\d{0,2})?)?$";
        /// <summary>
        /// Allows up to 8 whole digits and up to 3 after the separator. For example, "12.345" and
        /// ".5" match, but "12.3456" does not.
        /// </summary>
        public static readonly string TimeSpanPattern = @"^(\d{0,8}|\d{1,8}" + NumberDecimalSeparator + @"|\d{1,8}" + NumberDecimalSeparator + @"\d{0,3}|" + NumberDecimalSeparator + @"|" + NumberDecimalSeparator + @"\d{1,3})$";
        public static readonly string RealNumberPattern = "^[" + Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign) + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "]?(\\d{0,10}" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?(\\d{1,10}([eE][" + Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign) + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "]?\\d{0,2})?)?$";
        /// <summary>
        /// Same shape as the real-number pattern without a leading sign, but with unlimited digit
        /// counts.
        /// </summary>
        public static readonly string CanOpenProtocolTimeSpanPattern = "^(\\d*" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) 
                         + ")?(\\d+([eE][" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NegativeSign) + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.PositiveSign) + "]?\\d*)?)?$";
    }
}
