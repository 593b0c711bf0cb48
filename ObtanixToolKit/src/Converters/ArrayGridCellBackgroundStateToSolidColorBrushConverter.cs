using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Converters
{
    /// <summary>
    /// The background of an array grid cell for its state: the window colour when connected, the control colour when
    /// disconnected and the grid's highlight colour (the converter parameter's) when highlighted, as the Windows Forms grid.
    /// </summary>
    public class ArrayGridCellBackgroundStateToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((ArrayGridCellViewModel.BackgroundState)value)
            {
                case ArrayGridCellViewModel.BackgroundState.Highlighted:
                    return new SolidColorBrush(((ArrayGridViewModel)parameter).HighlightColor.WpfColor);
                case ArrayGridCellViewModel.BackgroundState.Disconnected:
                    return SystemColors.ControlBrush;
                default:
                    return SystemColors.WindowBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
