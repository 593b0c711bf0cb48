/*
 * Builds the property grid entries for a one-dimensional array view descriptor and passes them to
 * the base type descriptor at construction. Unlike the enumeration and numeric views, every entry
 * here is unconditional: the same eleven entries in the same order whatever the descriptor holds,
 * including size and location. Two entries, highlight color and orientation, are built inline with
 * the general factory rather than a shared helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.NumericView
{
    internal class Array1DTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public Array1DTypeDescriptor(Array1DDescriptor descriptor) 
            : base(GetPropertyDescriptors(descriptor))
        {
        }
        
        private static PropertyDescriptorCollection GetPropertyDescriptors(Array1DDescriptor descriptor)
        {
            // The descriptor argument is not read here, so every array view gets an identical
            // list.
            return new PropertyDescriptorCollection
            (
                new List<PropertyDescriptor>()
                {
                    CreateIdentifierPropertyDescriptor(typeof(Array1DDescriptor)),
                    CreateNumberFormatPropertyDescriptor(typeof(Array1DDescriptor)),
                    CreateUnitsPropertyDescriptor(typeof(Array1DDescriptor)),
                    CreatePropertyDescriptor(typeof(Array1DDescriptor), typeof(SerializableColor), "Appearance",
                        "HighlightColor", "HighlightColor", "The color used to highlight the operating cells.",
                        false, null),

                    CreateUpdateContinuouslyPropertyDescriptor(typeof(Array1DDescriptor)),
                    CreateDevicePropertyDescriptor(typeof(Array1DDescriptor)),
                    CreateParameterNamePropertyDescriptor(typeof(Array1DDescriptor)),

                    CreatePropertyDescriptor(typeof(Array1DDescriptor), typeof(Array1DDescriptor.ArrayOrientation), "Layout",
                        "Orientation", "Orientation", "The orientation of the array.", false, null),
                    CreateSizePropertyDescriptor(typeof(Array1DDescriptor)),
                    CreateLocationPropertyDescriptor(typeof(Array1DDescriptor))
                }.ToArray()
            );
        }
    }
}
