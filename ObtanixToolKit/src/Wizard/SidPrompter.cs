/*
 * Shows an application selection panel in a wizard and reports what the user picks. Each SelectSid
 * call builds a new SidSpecSelectorPropertiesViewModel, hosts its view in an ElementHost, and
 * switches the wizard to it. Next stays disabled until the model reports a valid selection.
 * SelectedSid reads the chosen document from the current model, and Dispose disposes that model.
 */
using System;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    class SidPrompter : IDisposable
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IWizardUI _wizardUi;

        private SidSpecSelectorPropertiesViewModel _sidSelectorPropertiesViewModel = null;

        public SidPrompter(IServiceProvider serviceProvider, IWizardUI wizardUi)
        {
            _serviceProvider = serviceProvider;
            _wizardUi = wizardUi;
        }

        public void Dispose()
        {
            _sidSelectorPropertiesViewModel?.Dispose();
        }

        /// <summary>
        /// This is null until SelectSid has run.
        /// </summary>
        public ISidDocument SelectedSid => _sidSelectorPropertiesViewModel?.SidDocument;

        public void SelectSid(Action sidSelected, Action<string> sidCreationError)
        {
            InitializeSidSpecSelector();

            // The new document passed to the handler is ignored, so callers read SelectedSid
            // instead.
            _sidSelectorPropertiesViewModel.SidSelected += (newSidDocument) => { sidSelected(); };
            _sidSelectorPropertiesViewModel.CurrentSelectionChanged += SidSelectionChanged;
            _sidSelectorPropertiesViewModel.SidCreationError += sidCreationError;
        }

        /// <summary>
        /// This overload works like the one above but takes no callback for a completed selection.
        /// </summary>
        public void SelectSid(Action<string> sidCreationError)
        {
            InitializeSidSpecSelector();

            _sidSelectorPropertiesViewModel.CurrentSelectionChanged += SidSelectionChanged;
            _sidSelectorPropertiesViewModel.SidCreationError += sidCreationError;
        }

        private void InitializeSidSpecSelector()
        {
            // Each call replaces the current model with a new one.
            _sidSelectorPropertiesViewModel = new SidSpecSelectorPropertiesViewModel(_serviceProvider, null, null);
            var host = new ElementHost(new SidSpecSelectorPropertiesView(), _sidSelectorPropertiesViewModel);
            _sidSelectorPropertiesViewModel.Message = "Select the application that you wish to associate the selected settings with.";
            _wizardUi.SwitchPanel(host, "Application Selection", string.Empty);
            // Next is disabled after the switch and stays so until SidSelectionChanged reports a
            // valid choice.
            _wizardUi.NextButtonEnabled = false;
        }

        private void SidSelectionChanged(bool validSelection)
        {
            // An invalid selection disables Next again.
            _wizardUi.NextButtonEnabled = validSelection;
        }
    }
}
