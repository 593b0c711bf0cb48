/*
 * Builds the property descriptors for a string view descriptor, depending on where it is placed.
 * Identifier, continuous update, device and parameter name are always included. Identifier
 * position, size and location are added only when the descriptor is not inside a parameter group.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides the property descriptors for a <see cref="StringViewDescriptor"/>.
    /// </summary>
    internal class StringViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public StringViewDescriptorTypeDescriptor(StringViewDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor)) { }

        /// <summary>
        /// Provides the property descriptors for this type descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor to get the descriptor for.</param>
        private static PropertyDescriptorCollection GetPropertyDescriptors(StringViewDescriptor descriptor)
        {
            var list = new List<PropertyDescriptor>();
            
            list.Add(CreateIdentifierPropertyDescriptor(typeof(StringViewDescriptor)));
            list.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(StringViewDescriptor)));
            list.Add(CreateDevicePropertyDescriptor(typeof(StringViewDescriptor)));
            list.Add(CreateParameterNamePropertyDescriptor(typeof(StringViewDescriptor)));

            // Inside a ParameterGroupDescriptor the view acts as a group row, and StringView's
            // ClearSizeLocationBindings drops its own size and position bindings, so those entries
            // are left out.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                list.Add(CreateIdentifierPositionPropertyDescriptor(typeof(StringViewDescriptor)));
                list.Add(CreateSizePropertyDescriptor(typeof(StringViewDescriptor)));
                list.Add(CreateLocationPropertyDescriptor(typeof(StringViewDescriptor)));
            }

            // The set is fixed when this type descriptor is constructed; moving the descriptor
            // into or out of a group changes it only through a new type descriptor.
            return new PropertyDescriptorCollection(list.ToArray());
        }
    }
}
