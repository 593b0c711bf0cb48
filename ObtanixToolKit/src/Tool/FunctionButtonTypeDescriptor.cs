/*
 * Defines the fixed property set shown and serialized for a function button descriptor: button
 * text, text colour, button colour, font size and image, the device, a function name, location and
 * size. Unlike the check box and date/time descriptors, it adds location and size without checking
 * the descriptor's parent, so every function button gets the same nine properties.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// TypeDescriptor for FunctionButtonDescriptor (for controlling Serialization).
    /// </summary>
    class FunctionButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public FunctionButtonTypeDescriptor(FunctionButtonDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(FunctionButtonDescriptor descriptor)
        {
            var descriptors = new List<PropertyDescriptor>
            {
                CreateButtonTextPropertyDescriptor(typeof (FunctionButtonDescriptor), true),
                CreateButtonTextColorPropertyDescriptor(typeof (FunctionButtonDescriptor), true),
                CreateButtonColorPropertyDescriptor(typeof (FunctionButtonDescriptor), true),
                CreateButtonFontSizePropertyDescriptor(typeof (FunctionButtonDescriptor), true),
                CreateButtonImagePropertyDescriptor(typeof (FunctionButtonDescriptor)),
                CreateDevicePropertyDescriptor(typeof (FunctionButtonDescriptor)),
                CreatePropertyDescriptorCustomEditor(typeof(FunctionButtonDescriptor), typeof(ParameterName), typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor),
                    "Data", "ParameterName", "Function Name",
                    "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  " +
                    "Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", true),
                CreateLocationPropertyDescriptor(typeof (FunctionButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof (FunctionButtonDescriptor))
            };

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }
    }
}
