using System;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.BarChart
{
	/// <summary>
	/// Property-grid converter for Bar. It hides the Enumeration property unless a localization
	/// add-in is assigned and the bar's Enumeration can localize.
	/// </summary>
	internal class BarConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);
			if (LocalizationProvider.AddInAssigned && ((Bar)value).Enumeration.CanLocalize)
			{
				return properties;
			}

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
