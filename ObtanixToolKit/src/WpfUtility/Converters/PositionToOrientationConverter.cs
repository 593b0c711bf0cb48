using System;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.WpfUtility.Converters
{
    /// <summary>
    /// Defines the converter class that maps an identifier position to an orientation
    /// </summary>
    public class PositionToOrientationConverter : IValueConverter
    {
        /// <summary>
        /// Converts an identifier position to an orientation
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Horizontal if the position is Top, Vertical otherwise, null if the value is not a position</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Top maps to Horizontal; every other position maps to Vertical.
            if (value is ToolControlViewModelBase.IdentifierPosition)
            {
                return ((ToolControlViewModelBase.IdentifierPosition)value == ToolControlViewModelBase.IdentifierPosition.Top)
                    ? Orientation.Horizontal : Orientation.Vertical;
            }

            // Null, or a value that is not a position, gives null instead of an orientation.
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
            // This converter is one-way only; a binding that writes back would throw here.
            throw new NotImplementedException();
        }
    }
}
