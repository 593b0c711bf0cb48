/*
 * Base view model for components that read device parameters. It keeps the device name on its
 * descriptor and joins a ParameterDocumentUserRegistry, which hands it parameter documents and
 * polling groups. A derived class supplies the three parameter callbacks and calls Initialize to
 * register; Dispose removes that registration.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public abstract class ParameterDocumentUserViewModel :
        ComponentViewModelBase, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        /// <summary>
        /// Registry stays null here, so Initialize does not register and Dispose does not
        /// unregister.
        /// </summary>
        public ParameterDocumentUserViewModel(INotifyPropertyChanged descriptor, IServiceProvider serviceProvider, bool propagateChanges)
            : base(descriptor, serviceProvider, propagateChanges)
        {
        }

        /// <summary>
        /// Only stores the registry and provider; registration happens in Initialize, not here.
        /// </summary>
        public ParameterDocumentUserViewModel(INotifyPropertyChanged descriptor,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider, false)
        {
            Registry = registry;
            PollingGroupProvider = pollingGroupProvider;
        }

        public override void Dispose()
        {
            // Registry is cleared after unregistering, so a second Dispose does nothing.
            if (Registry != null)
            {
                Registry.UnregisterParameterDocumentUser(this);
                Registry = null;
            }

            base.Dispose();
        }

        //no interface method
        protected virtual void Initialize()
        {
            if (Registry != null)
            {
                Registry.RegisterParameterDocumentUser(this, PollingGroupProvider);
            }
        }

        #region IParameterDocumentUser Members

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            // The value is kept on the descriptor and reached through the property expression, not
            // through a field.
            get { return (DeviceName)GetDescriptorPropertyValue(() => DeviceName); }
            set { TrySetDescriptorPropertyValue(() => DeviceName, value); }
        }

        #endregion

        protected ParameterDocumentUserRegistry Registry { get; private set; }

        protected ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; private set; }

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// The registry passed in is not stored, so Dispose will not unregister a user registered
        /// this way.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registry,
                             ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            registry.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region IParameterDocumentUser Members

        public abstract void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup);

        public abstract void ParametersUnavailable(IParameterPollingGroup pollingGroup);

        public abstract void SecurityLevelChanged(IParameterPollingGroup pollingGroup);

        #endregion
    }
}
