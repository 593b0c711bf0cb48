/*
 * Turns a Color into either the text "Transparent" or an eight-digit ARGB hex string; converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    [ValueConversion(typeof(Color), typeof(String))]
    public class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color c = (Color)value;
            // Packs A, R, G and B into one 32-bit value; opaque red (255, 255, 0, 0) becomes
            // 0xFFFF0000, shown as "#FFFF0000".
            int clr = (int)((((((c.R << 8) | c.G) << 8) | c.B) | (c.A << 24)) & 0xffffffff);
            // Reached only when all four channels are zero.
            if (clr == 0)
                return "Transparent";
            return "#" + clr.ToString("X8");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
