using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>Maps true to Collapsed and false to Visible.</summary>
	public class BooleanTrueToVisibilityCollapsedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Visibility && (Visibility)value == Visibility.Collapsed;
		}
	}
}
