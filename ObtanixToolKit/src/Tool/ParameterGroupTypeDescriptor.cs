/*
 * Builds the property list for a parameter group descriptor: a localized Title and a
 * ShowRightSeparator flag, both in Appearance, then location and size. The group's own location
 * and size are always offered, unlike those of an LED placed inside it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    internal class ParameterGroupTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ParameterGroupTypeDescriptor(ParameterGroupDescriptor descriptor) : 
            base(GetPropertyDescriptors(descriptor))
        {}

        /// <summary>
        /// Static because it runs in the base constructor call; the descriptor argument is not
        /// read.
        /// </summary>
        private static PropertyDescriptorCollection GetPropertyDescriptors(ParameterGroupDescriptor descriptor)
        {
            // Title is a LocalizedString and ShowRightSeparator a bool, both built with the same
            // helper arguments apart from their names and descriptions.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
                                                    {
                                                        CreatePropertyDescriptor(typeof (ParameterGroupDescriptor),
                                                                                 typeof (LocalizedString),
                                                                                 "Appearance",
                                                                                 "Title",
                                                                                 "Title",
                                                                                 "The text that describes the group.",
                                                                                 true,
                                                                                 null,
                                                                                 null,
                                                                                 false),
                                                        CreatePropertyDescriptor(typeof (ParameterGroupDescriptor),
                                                                                 typeof (bool),
                                                                                 "Appearance",
                                                                                 "ShowRightSeparator",
                                                                                 "Show Right Separator",
                                                                                 "Show a separator line on right side of the group.",
                                                                                 true,
                                                                                 null,
                                                                                 null,
                                                                                 false),
                                                        CreateLocationPropertyDescriptor(typeof (ParameterGroupDescriptor)),
                                                        CreateSizePropertyDescriptor(typeof (ParameterGroupDescriptor))
                                                    }.ToArray());
        }
    }
}
