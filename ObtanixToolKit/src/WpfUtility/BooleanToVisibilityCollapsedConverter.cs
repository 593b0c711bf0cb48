using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// True shows the element; false collapses it so it takes no space.
	/// </summary>
	public class BooleanToVisibilityCollapsedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Visibility && (Visibility)value == Visibility.Visible;
		}
	}
}
