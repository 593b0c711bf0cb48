using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq.Expressions;
using Obtanix.Localize;
using Obtanix.UI.ColorPicker;

namespace Obtanix.ToolKit.Tool.Trending
{
	/// <summary>
	/// Property-grid converter for Plot. It hides the Enumeration property unless a localization
	/// add-in is assigned and the plot's Enumeration can localize.
	/// </summary>
	internal class PlotConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// value must be a Plot, because the check below casts it.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);

			// If PlotSelectVariable (EnumStringValue) and EnumStringValueDescriptor (Enumeration)
			//  are used in the same application, then enumeration localization must be disabled for
			//  one or the other.  The CanLocalize property is an attempt to identify the PlotSelectVariable.
			if (LocalizationProvider.AddInAssigned
				&& ((Plot)value).Enumeration.CanLocalize)
			{
				return properties;
			}

			// Copies every property except Enumeration into a new collection.
			PropertyDescriptorCollection localProperties = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor property in properties)
			{
				if (!property.Name.Equals("Enumeration"))
				{
					localProperties.Add(property);
				}
			}

			return localProperties;
		}
	}
}
