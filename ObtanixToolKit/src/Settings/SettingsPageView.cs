/*
 * SettingsPageView is a settings page that gives each instance its own
 * ParameterDocumentUserRegistry and uses NullParameterPollingGroup.Singleton as its polling
 * provider. Callers push a parameter document to the registered users through
 * NotifyParametersAvailable.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using DataAccess;
    using Tool;

    public class SettingsPageView : Obtanix.ToolKit.PageView
    {
        public SettingsPageView()
            : base()
        {
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
        }

        public SettingsPageView(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(pagesViewModel, serviceProvider, presentationFactory)
        {
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
        }

        protected override ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            get
            {
                return GetPollingGroup;
            }
        }

        /// <summary>
        /// Relies on the registry created in either constructor; users registered with it receive
        /// this document.
        /// </summary>
        public void NotifyParametersAvailable(IParameterDocument parameterDocument)
        {
            ParameterDocumentUserRegistry.ParametersAvailable(parameterDocument);
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            return NullParameterPollingGroup.Singleton;
        }
    }
}
