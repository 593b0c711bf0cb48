using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility.Converters
{
    /// <summary>
    /// Defines the converter class that maps a boolean to a horizontal alignment
    /// </summary>
    public class BooleanTrueToHorzStretchConverter : IValueConverter
    {
        /// <summary>
        /// Converts a boolean to a horizontal alignment
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Stretch if the value is true, Left if false, null if the value is not a boolean</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-bool input, null included, maps to null rather than to an alignment.
            if (value is bool)
            {
                return ((bool)value) ? HorizontalAlignment.Stretch : HorizontalAlignment.Left; 
            }

            return null;
        }

        /// <summary>
        /// Converting back is not implemented
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter is one-way only; a TwoWay or OneWayToSource binding would throw here.
            throw new NotImplementedException();
        }
    }
}
