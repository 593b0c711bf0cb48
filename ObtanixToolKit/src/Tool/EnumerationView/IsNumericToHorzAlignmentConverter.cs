/*
 * Aligns values that parse as numbers in the given culture to the right and text or null to the
 * left.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    public class IsNumericToHorzAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return HorizontalAlignment.Left;

            double result;
            // Allows a decimal point, exponent and thousands separators: under en-US "1,234.5"
            // gives Right and "Open" gives Left.
            return double.TryParse(value.ToString(),
                System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, culture, out result)
                ? HorizontalAlignment.Right
                : HorizontalAlignment.Left;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }   
    }
}
