using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// Paints with a colour: a Color becomes a solid brush of it.
	/// </summary>
	public class ColorToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Color ? new SolidColorBrush((Color)value) : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var brush = value as SolidColorBrush;
			return brush == null ? (object)null : brush.Color;
		}
	}
}
