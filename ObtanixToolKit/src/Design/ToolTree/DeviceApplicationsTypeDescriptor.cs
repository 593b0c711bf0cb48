/*
 * Shows a DeviceApplications collection to the property grid as one property per contained
 * application. The list is built again on each request. Every DeviceApplicationsPropertyDescriptor
 * it creates gets the same online view and service provider that were passed in here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    internal class DeviceApplicationsTypeDescriptor : CustomTypeDescriptor
    {
        private readonly DeviceApplications _deviceApplications;
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        public DeviceApplicationsTypeDescriptor(DeviceApplications deviceApplications, OnlineView onlineView, IServiceProvider serviceProvider) 
        {
            _deviceApplications = deviceApplications;
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            var properties = new List<PropertyDescriptor>();
            // The foreach casts each element to DesignedDeviceApplication, so an element of any
            // other type throws InvalidCastException.
            foreach (DesignedDeviceApplication deviceApplication in _deviceApplications)
            {
                properties.Add(new DeviceApplicationsPropertyDescriptor(deviceApplication, _onlineView, _serviceProvider));
            }
            return new PropertyDescriptorCollection(properties.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; every call returns the full list.
            return GetProperties();
        }
    }
}
