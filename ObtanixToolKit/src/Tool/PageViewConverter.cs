/*
 * Type converter that hides the VisibilityConfiguration property from property listings while an
 * online page view shows the tool home page.
 */
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    internal class PageViewConverter : TypeConverter
    {
        public override Boolean GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);
            // Every other value, and an online view on any other page, gets the standard property
            // list unchanged.
            if (value is OnlinePageView && ((OnlinePageView)value).CurrentPage is ToolHomePage)
            {
                PropertyDescriptorCollection onlineProperties = new PropertyDescriptorCollection(null);
                // The remaining descriptors keep their original order.
                foreach (PropertyDescriptor descriptor in properties)
                    if (!(descriptor.Name.Equals("VisibilityConfiguration")))
                        onlineProperties.Add(descriptor);
                return onlineProperties;
            }
            return properties;
        }
    }
}
