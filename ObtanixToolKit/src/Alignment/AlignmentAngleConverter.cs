using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKit.Alignment
{
	/// <summary>
	/// Turns an alignment into the angle that points the top-left corner glyph at it: 0 for top
	/// left, then clockwise in 45 degree steps (top centre 45, top right 90 ... centre left 315);
	/// the centre keeps 0.
	/// </summary>
	public class AlignmentAngleConverter : IValueConverter
	{
		public static readonly AlignmentAngleConverter Instance = new AlignmentAngleConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var alignment = value as SerializableContentAlignment;
			if (alignment == null)
				return 0.0;
			int column = alignment.HorizontalAlignmentWpf == HorizontalAlignment.Left ? 0 : alignment.HorizontalAlignmentWpf == HorizontalAlignment.Right ? 2 : 1;
			int row = alignment.VerticalAlignmentWpf == VerticalAlignment.Top ? 0 : alignment.VerticalAlignmentWpf == VerticalAlignment.Bottom ? 2 : 1;
			if (row == 1 && column == 1)
				return 0.0;
			// Positions around the border, clockwise from the top left corner.
			int[,] step = { { 0, 1, 2 }, { 7, 0, 3 }, { 6, 5, 4 } };
			return step[row, column] * 45.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
