/*
 * Shows each designed device application as a read-only property grid row whose value is its
 * specification, and attaches an editor that changes it. The descriptor holds the application, the
 * online view and the service provider. The editor reads them back through
 * context.PropertyDescriptor, gets a DesignToolsView from the service provider and hands them all
 * to SetSpecification.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    class DeviceApplicationSpecificationEditor : SidSpecificationEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The cast needs the row to come from DeviceApplicationsPropertyDescriptor, which
            // attaches this editor through its Attributes; a row from any other descriptor throws
            // InvalidCastException here.
            DeviceApplicationsPropertyDescriptor propDesc = (DeviceApplicationsPropertyDescriptor)context.PropertyDescriptor;
            DesignToolsView activeDeviceDesignView = (DesignToolsView)propDesc.ServiceProvider.GetService(typeof(DesignToolsView));
            return SetSpecification(propDesc.ServiceProvider, activeDeviceDesignView, propDesc.OnlineView, propDesc.DeviceApplication);
        }
    }

    public class DeviceApplicationsPropertyDescriptor : PropertyDescriptor
    {
        private readonly DesignedDeviceApplication _deviceApplication;
        private readonly OnlineView _onlineView;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// deviceApplication must not be null, because its Name is read before the body runs to
        /// form the property name.
        /// </summary>
        public DeviceApplicationsPropertyDescriptor(DesignedDeviceApplication deviceApplication, OnlineView onlineView,
            IServiceProvider serviceProvider) : base(deviceApplication.Name.ToString(), null)
        {
            _deviceApplication = deviceApplication;
            _onlineView = onlineView;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// A new collection is built on each read; its only attribute makes
        /// DeviceApplicationSpecificationEditor the UITypeEditor for this row.
        /// </summary>
        public override AttributeCollection Attributes => new AttributeCollection(new EditorAttribute(typeof(DeviceApplicationSpecificationEditor), typeof(UITypeEditor)));

        public DesignedDeviceApplication DeviceApplication => _deviceApplication;

        public OnlineView OnlineView => _onlineView;

        public IServiceProvider ServiceProvider => _serviceProvider;

        public override string DisplayName => _deviceApplication.Name.ToString();

        /// <summary>
        /// For a name "Main" and specification "SpecA", the description reads "Main - SpecA".
        /// </summary>
        public override string Description => string.Format("{0} - {1}", _deviceApplication.Name.ToString(), _deviceApplication.Specification);

        public override Type ComponentType => typeof(DataAccess.DeviceApplications);

        /// <summary>
        /// SetValue and ResetValue do nothing, so the value changes only through the editor.
        /// </summary>
        public override bool IsReadOnly => true;

        public override Type PropertyType => _deviceApplication.GetType();

        public override bool CanResetValue(object component)
        {
            return true;
        }

        public override object GetValue(object component)
        {
            // If the SidDocument was resolved, this returns the Specification object itself.
            // Otherwise it returns a string such as "(Not Found) SpecA", so a missing
            // specification shows in the grid.
            return _deviceApplication.SidDocument != null ? _deviceApplication.Specification as object : string.Format("(Not Found) {0}", _deviceApplication.Specification);
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }
    }
}
