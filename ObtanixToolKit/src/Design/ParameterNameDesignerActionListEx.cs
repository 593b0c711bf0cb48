/*
 * An action list that exposes the component's compatible descriptor filter and device name by
 * forwarding both to the component itself. The cast in the constructor throws InvalidCastException
 * unless the component implements ICompatibleTypesFilterProvider.
 */
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Linq.Expressions;
   using System.Windows.Forms;
   using Obtanix.Sid;

   using Obtanix.DataAccess;

   public class ParameterNameDesignerActionListEx : DesignerActionListEx, ICompatibleTypesFilterProvider, IDeviceAssociate
   {
      private readonly ICompatibleTypesFilterProvider _compatibleParameterDescriptorTypesFilterProvider;

      public ParameterNameDesignerActionListEx(IComponent component)
         : base(component)
      {
         _compatibleParameterDescriptorTypesFilterProvider = (ICompatibleTypesFilterProvider)component;
      }

      public System.Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
      {
         get { return _compatibleParameterDescriptorTypesFilterProvider.CompatibleDescriptorFilter; }
      }

      public DeviceName DeviceName
      {
         get { return _compatibleParameterDescriptorTypesFilterProvider.DeviceName; }
         // The value is written straight to the component, not through SetProperty, so no property
         // descriptor is involved.
         set { _compatibleParameterDescriptorTypesFilterProvider.DeviceName = value; }
      }
   }

}
