/*
 * Converts a page Guid to the display string of its page, which it looks up through the
 * PagesViewModel service of the descriptor context. Guid.Empty converts to null. Other conversions
 * go to the base TypeConverter, and converting from any type is refused.
 */
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
	public class PageGuidConverter : TypeConverter
	{
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
		{
			if (destinationType == typeof(string) && value is System.Guid)
			{
				System.Guid pageGuid = (System.Guid)value;
				if (pageGuid.Equals(System.Guid.Empty))
				{
					return null;
				}
                var pageViewModel = (PagesViewModel)context.GetService(typeof(PagesViewModel));
                return pageViewModel.GetPage(pageGuid).ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
		{
			return false;
		}
	}
}
