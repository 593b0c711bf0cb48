/*
 * Builds the property list shown for a buffered editing view descriptor and passes it to
 * ControlDescriptorTypeDescriptor. The list holds a LocalizedString Title in the Appearance
 * category, followed by the location and size descriptors from the base helpers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    internal class BufferedEditingViewTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public BufferedEditingViewTypeDescriptor(BufferedEditingViewDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(BufferedEditingViewDescriptor descriptor)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(BufferedEditingViewDescriptor), typeof(LocalizedString), "Appearance", "Title", "Title", "The text that describes the group of components.", true, null, null, false));
            propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(BufferedEditingViewDescriptor)));
            propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(BufferedEditingViewDescriptor)));

            // The collection keeps the order Title, location, size.
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
