/*
 * Builds the property list that a property grid shows for an LED descriptor and hands it to the
 * ControlDescriptorTypeDescriptor base. Identifier, false and true colors, continuous update,
 * reverse logic, device and parameter name are always offered. Identifier position, size and
 * location are added only when the descriptor is not parented by a ParameterGroupDescriptor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    internal class LedViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public LedViewDescriptorTypeDescriptor(LedViewDescriptor descriptor) : 
            base(GetPropertyDescriptors(descriptor))
        {}

        /// <summary>
        /// Static because it runs inside the base constructor call, before any instance state
        /// exists.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(LedViewDescriptor descriptor)
        {
            var propertyDescriptors = new List<PropertyDescriptor>();
            propertyDescriptors.Add(CreateIdentifierPropertyDescriptor(typeof(LedViewDescriptor)));
            // The false and true color entries are built identically apart from name and
            // description, both in Appearance with KnownColor.Control as their color argument.
            propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof (LedViewDescriptor),
                                                                    "Appearance", 
                                                                    "FalseColor", 
                                                                    "FalseColor",
                                                                    "The color of the LED when the value is false.",
                                                                    KnownColor.Control,
                                                                    true));
            propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof (LedViewDescriptor), 
                                                                    "Appearance", 
                                                                    "TrueColor", 
                                                                    "TrueColor",
                                                                    "The color of the LED when the value is true.",
                                                                    KnownColor.Control,
                                                                    true));
            propertyDescriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof (LedViewDescriptor)));
            propertyDescriptors.Add(CreateReverseLogicPropertyDescriptor(typeof (LedViewDescriptor)));
            propertyDescriptors.Add(CreateDevicePropertyDescriptor(typeof (LedViewDescriptor)));
            propertyDescriptors.Add(CreateParameterNamePropertyDescriptor(typeof (LedViewDescriptor)));

            // Under a parameter group the LED gets no position, size or location entries, so these
            // values are not editable there; elsewhere all three are appended after the parameter
            // name.
            if(!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                propertyDescriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof (LedViewDescriptor)));
                propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof (LedViewDescriptor)));
                propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof (LedViewDescriptor)));
            }

            // The list order is the order the entries have in the collection.
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
