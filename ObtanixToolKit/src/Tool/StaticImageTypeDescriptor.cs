/*
 * Supplies three property grid descriptors for a static image descriptor: the image built here,
 * then size and location from inherited helpers keyed by StaticImageDescriptor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides the property descriptors for a <see cref="StaticImageDescriptor"/>.
    /// </summary>
    internal class StaticImageTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public StaticImageTypeDescriptor(StaticImageDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor)) { }

        /// <summary>
        /// Provides the property descriptors for this type descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor to get the descriptor for.</param>
        private static PropertyDescriptorCollection GetPropertyDescriptors(StaticImageDescriptor descriptor)
        {
            return new PropertyDescriptorCollection(
                new List<PropertyDescriptor>
                {
                    CreateImagePropertyDescriptor(),
                    CreateSizePropertyDescriptor(typeof(StaticImageDescriptor)),
                    CreateLocationPropertyDescriptor(typeof(StaticImageDescriptor))
                }.ToArray());
        }

        /// <summary>
        /// The value type is System.Drawing.Image, edited with ImagePropertyEditor as a
        /// UITypeEditor; StaticImageDisplayedValueConverter is passed in the converter slot that
        /// the run button command entries leave null.
        /// </summary>
        protected static PropertyDescriptor CreateImagePropertyDescriptor()
        {
            return CreatePropertyDescriptorCustomEditor(typeof(StaticImageDescriptor), typeof(Image), typeof(ImagePropertyEditor), typeof(System.Drawing.Design.UITypeEditor),
                "Appearance", "Image", "Image",
                "The image displayed.", true, typeof(StaticImageDisplayedValueConverter), false);
        }
    }
}
