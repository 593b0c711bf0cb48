/*
 * Type converter that ignores the value passed in and reads from the object being edited instead:
 * ConvertTo returns its ImageName and ConvertFrom its Image. It recognizes a StaticImage, a
 * StaticImageDescriptor, or a designer action list whose component is a StaticImage, and returns
 * null for any other instance.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.ComponentModel.Design;

    public class StaticImageDisplayedValueConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // context must be non-null, since Instance is read before any check; the checks run in
            // order and the first match wins.
            if (context.Instance is StaticImage)
            {
                return ((StaticImage) context.Instance).ImageName;
            }
            if (context.Instance is StaticImageDescriptor)
            {
                return ((StaticImageDescriptor) context.Instance).ImageName;
            }
            if (context.Instance is DesignerActionList)
            {
                return (((DesignerActionList)context.Instance).Component as StaticImage).ImageName;
            }
            return null;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (context.Instance is StaticImage)
            {
                return ((StaticImage)context.Instance).Image;
            }
            if (context.Instance is StaticImageDescriptor)
            {
                return ((StaticImageDescriptor)context.Instance).Image;
            }
            if (context.Instance is DesignerActionList)
            {
                return (((DesignerActionList)context.Instance).Component as StaticImage).Image;
            }
            return null;
        }
    }
}
