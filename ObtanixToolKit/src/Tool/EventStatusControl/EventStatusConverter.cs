/*
 * Type converter that exposes an object's properties for display, hiding the one named
 * CommandButtons unless a localization add-in is assigned, in which case the full property set is
 * returned unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
  class EventStatusConverter : TypeConverter
  {
    public override bool GetPropertiesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
    {
      var props = TypeDescriptor.GetProperties(value, attributes);

      if (LocalizationProvider.AddInAssigned)
        return props;

      var displayableProps = new PropertyDescriptorCollection(null);

      // Matching is on display name, so a property shown under another name is kept.
      foreach (PropertyDescriptor pd in props)
      {
        // Skip the CommandButtons property
        if (!pd.DisplayName.Equals("CommandButtons"))
          displayableProps.Add(pd);
      }
      return displayableProps;
    }
  }
}
