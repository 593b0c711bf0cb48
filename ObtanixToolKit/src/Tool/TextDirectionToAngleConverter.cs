/*
 * Converts a label text direction to a rotation angle in degrees for WPF bindings, and maps an
 * angle back to a direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Obtanix.ToolKit.Tool
{
    public class TextDirectionToAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a TextDir, including null, is treated as Normal and yields 0.0.
            ToolLabelDescriptor.TextDir direction = (ToolLabelDescriptor.TextDir)(value is ToolLabelDescriptor.TextDir ? value : ToolLabelDescriptor.TextDir.Normal);
            switch (direction)
            {
                case ToolLabelDescriptor.TextDir.Left:
                    return 270.0;
                case ToolLabelDescriptor.TextDir.Right:
                    return 90.0;
                case ToolLabelDescriptor.TextDir.UpsideDown:
                    return 180.0;
                default:
                    return 0.0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-double value counts as 0. Comparisons are exact, so 270.0 gives Left but 269.9
            // falls through to Normal.
            double angle = (value is double ? (double)value : 0);
            if (270 == angle)
                return ToolLabelDescriptor.TextDir.Left;
            if (90 == angle)
                return ToolLabelDescriptor.TextDir.Right;
            if (180 == angle)
                return ToolLabelDescriptor.TextDir.UpsideDown;

            return ToolLabelDescriptor.TextDir.Normal;
        }
    }
}
