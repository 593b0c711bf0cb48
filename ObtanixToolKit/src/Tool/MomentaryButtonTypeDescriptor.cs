/*
 * Builds the property list for a momentary button descriptor and passes it to the
 * ControlDescriptorTypeDescriptor base. It offers text, text color, button color, font size,
 * image, device, the parameter name and the button's location and size. Unlike the LED, location
 * and size are always included, with no check on the descriptor's parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    internal class MomentaryButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public MomentaryButtonTypeDescriptor(MomentaryButtonDescriptor descriptor) : 
            base(GetPropertyDescriptors(descriptor))
        {}

        /// <summary>
        /// Static because it is evaluated in the base constructor call; the list is converted to an
        /// array because that is what the PropertyDescriptorCollection constructor takes here.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(MomentaryButtonDescriptor descriptor)
        {
            // The parameter entry edits ParameterName in the Data category under the display name
            // "Function Name", using FilteredParameterDescriptorEditor as its UITypeEditor; its
            // description also sets out how periods inside hierarchical names are written.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
                                                    {
                                                        CreateButtonTextPropertyDescriptor(typeof (MomentaryButtonDescriptor), true),
                                                        CreateButtonTextColorPropertyDescriptor(typeof (MomentaryButtonDescriptor), true),
                                                        CreateButtonColorPropertyDescriptor(typeof (MomentaryButtonDescriptor), true),
                                                        CreateButtonFontSizePropertyDescriptor(typeof (MomentaryButtonDescriptor), true),
                                                        CreateButtonImagePropertyDescriptor(typeof (MomentaryButtonDescriptor), false),
                                                        CreateDevicePropertyDescriptor(typeof (MomentaryButtonDescriptor)),
                                                        CreatePropertyDescriptorCustomEditor(typeof (MomentaryButtonDescriptor),
                                                                                             typeof (ParameterName),
                                                                                             typeof (FilteredParameterDescriptorEditor),
                                                                                             typeof (UITypeEditor),
                                                                                             "Data",
                                                                                             "ParameterName",
                                                                                             "Function Name",
                                                                                             "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.",
                                                                                             true,
                                                                                             null, false),
                                                        CreateLocationPropertyDescriptor(typeof(MomentaryButtonDescriptor)),
                                                        CreateSizePropertyDescriptor(typeof (MomentaryButtonDescriptor))
                                                    }.ToArray());
        }
    }
}
