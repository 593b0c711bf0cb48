/*
 * Makes TypeDescriptor describe DeviceApplications instances through
 * DeviceApplicationsTypeDescriptor, passing along the online view and service provider held here.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    internal class DeviceApplicationsTypeDescriptorProvider : TypeDescriptionProvider
    {
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        public DeviceApplicationsTypeDescriptorProvider(OnlineView onlineView, IServiceProvider serviceProvider)
        {
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            if (instance is DeviceApplications)
            {
                return new DeviceApplicationsTypeDescriptor((DeviceApplications)instance, _onlineView, _serviceProvider);
            }
            // Any other instance, and a null instance, fall back to the base provider.
            return base.GetTypeDescriptor(objectType, instance);
        }
    }
}
