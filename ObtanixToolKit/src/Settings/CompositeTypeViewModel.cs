/*
 * Base for view models of composite parameter types. It registers itself with a parameter document
 * user registry and receives the parameter document through ParametersAvailable. CanEditValue
 * reports true only after that has happened. Subclasses implement EditValue to open their own
 * editor against that document. Service requests are forwarded to the provider passed in.
 */
using System;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Settings
{
    public abstract class CompositeTypeViewModel : IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider
    {
        private readonly IServiceProvider _serviceProvider;

        public CompositeTypeViewModel(IParameterDescriptor paramDescriptor, LocalizedString identifier, IServiceProvider serviceProvider)
        {
            ParameterDescriptor = paramDescriptor;
            Identifier = identifier;
            _serviceProvider = serviceProvider;
        }

        public LocalizedString Identifier { get; private set; }

        public IParameterDocument ParameterDocument { get; private set; }

        public IParameterDescriptor ParameterDescriptor { get; private set; }

        public bool CanEditValue()
        {
            // False until ParametersAvailable has run, and the subclasses' EditValue reads this
            // document without checking it again.
            return ParameterDocument != null;
        }

        public abstract void EditValue(object parameter);

        #region IParameterDocumentUser Members

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Only the document is kept; the polling group is ignored here.
            ParameterDocument = paramDocument;
        }

        /// <summary>
        /// Unavailability and security changes are ignored, so a document once received stays set
        /// and CanEditValue stays true.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // Forwards every request to the injected provider, so a null provider makes this throw
            // NullReferenceException.
            return _serviceProvider.GetService(serviceType);
        }
        #endregion
    }
}
