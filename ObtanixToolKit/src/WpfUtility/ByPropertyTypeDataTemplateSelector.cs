/*
 * Chooses a data template from the runtime type of one property of an item. The property named by
 * PropertyName is read by reflection, and the value's type is looked up as an implicit template
 * key in the container's resources. Every failed step returns null, and configuration errors are
 * also written to trace output.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;

namespace Obtanix.ToolKit.WpfUtility
{
    class ByPropertyTypeDataTemplateSelector : DataTemplateSelector
    {
        public string PropertyName { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            FrameworkElement element = container as FrameworkElement;

            if (PropertyName == null || element == null)
            {
                TraceError("PropertyName is null or container is not a FrameworkElement");
                return null;
            }

            PropertyInfo property = item.GetType().GetProperty(PropertyName);
            if (property == null)
            {
                TraceError("The specified property can't be found");
                return null;
            }
            object value = property.GetValue(item, null);
            if (value == null)
            {
                return null;
            }
            // The key matches a template declared with DataType set to the value's exact runtime
            // type and no explicit key. TryFindResource searches upward from the container and
            // returns null when nothing matches.
            DataTemplateKey key = new DataTemplateKey(value.GetType());
            return element.TryFindResource(key) as DataTemplate;
        }

        private void TraceError(string msg)
        {
            Trace.WriteLine(this.GetType().FullName + " Error: " + msg);
        }
    }

}
