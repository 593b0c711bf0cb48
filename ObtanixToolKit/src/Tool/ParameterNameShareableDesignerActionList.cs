/*
 * Designer action list that exposes a component's device name and its compatible parameter
 * descriptor filter by forwarding both to the component itself.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool
{
    internal class ParameterNameShareableDesignerActionList:
        ShareableDesignerActionList, ICompatibleTypesFilterProvider
    {
        private readonly ICompatibleTypesFilterProvider _compatibleParameterDescriptorTypesFilterProvider;

        public ParameterNameShareableDesignerActionList(IComponent component)
            : base(component)
        {
            // The component must implement ICompatibleTypesFilterProvider, or this cast throws
            // InvalidCastException when the list is created.
            _compatibleParameterDescriptorTypesFilterProvider = (ICompatibleTypesFilterProvider)component;
        }

        public DeviceName DeviceName
        {
            get { return _compatibleParameterDescriptorTypesFilterProvider.DeviceName; }
            set { _compatibleParameterDescriptorTypesFilterProvider.DeviceName = value; }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter 
        {
            get { return _compatibleParameterDescriptorTypesFilterProvider.CompatibleDescriptorFilter; }
        }
    }
}
