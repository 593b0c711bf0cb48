using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolDesigner.ToolTree
{
	/// <summary>
	/// Column width in pixels, where the text "Auto" stands for the automatic width.
	/// </summary>
	public class ColumnWidthTypeConverter : Int32Converter
	{
		private const string Auto = "Auto";

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text != null && text.Trim().Equals(Auto, StringComparison.OrdinalIgnoreCase))
				return EventStatusColumn.AutoSizeWidthValue;
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is int && (int)value == EventStatusColumn.AutoSizeWidthValue)
				return Auto;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
