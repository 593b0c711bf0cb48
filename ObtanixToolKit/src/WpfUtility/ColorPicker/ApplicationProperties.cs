/*
 * Two WPF value converters for color bindings. The first turns a color given as a string, Color or
 * SerializableColor into a Visibility and hides fully transparent colors. The second maps a
 * SerializableColor to a WPF Color, and on the way back it can return the system color of an
 * ISystemColorSelector passed as the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Ink;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    public class TransparentColorToVisibilityConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other input type, null included, keeps this Transparent default and so yields
            // Collapsed.
            var color = Colors.Transparent;
            if( value is string)
            {
                color = (Color)ColorConverter.ConvertFromString((string)value);
            }
            else if( value is Color)
            {
                color = (Color)value;
            }
            else if( value is ColorRepresentations.SerializableColor)
            {
                color = ((ColorRepresentations.SerializableColor)value).WpfColor;
            }
            // Only alpha is tested: #00FF0000 (alpha 0) collapses, while #01FF0000 stays visible.
            return color.A == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    [ValueConversion(typeof(Color), typeof(SerializableColor))]
    public class ColorToSerializableColorConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value != null)
            {
                return ((SerializableColor)value).WpfColor;
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When the parameter reports that its system color was chosen, its stored
            // SerializableColor is returned in place of a new one built from the bound Color.
            if (parameter != null && (parameter as ISystemColorSelector).IsSystemColorSelected)
            {
                return (parameter as ISystemColorSelector).SystemColor;
            }
            return new SerializableColor((Color)value);
        }

        #endregion
    }
}
