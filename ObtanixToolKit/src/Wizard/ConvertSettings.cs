/*
 * Runs a settings file conversion inside a wizard and reports either the converted file or a
 * failure message through the two callbacks given to the constructor. Start shows a wait panel,
 * resolves the target sid document if needed, and hands the work to a ConvertSettingsProcedure,
 * which reports back through SettingsConverted or NotifyConversionFailed. The wizard's Next button
 * is routed through _nextAction, which the result handlers and EditSettings set depending on what
 * the user must do next. Both terminal paths detach the Next and Cancel handlers before invoking
 * their callback, so no further button clicks reach this object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Utility;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard
{
    public class ConvertSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// Format placeholder {0} receives the original file's SidSpecification in
        /// ConvertedWithDifferences.
        /// </summary>
        const string SpecificationMismatchMessage = "Device application difference.\n\nThe selected file is intended for application: {0}.\n\nSome settings in the file do not match settings in the device application.\n\nTo view or resolve the differences press Resolve Differences. To continue press Next.  Otherwise, press Cancel";

        private readonly MessageViewModel _messageViewModel;
        private readonly ElementHost _messageViewWpfElementHost;
        private readonly SettingsConversionMessagesView _settingsConversionMessagesView;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;
        /// <summary>
        /// Called once, with the converted file, by NotifyConversionFinished.
        /// </summary>
        private readonly Action<SettingsFile> _conversionFinished;
        private readonly Action<string> _conversionFailed;
        private readonly ElementHost _settingsConvMsgWpfElementHost;
        private readonly ApplicationIdentifier _applicationIdentifier;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWizardUI _wizardForm;
        private readonly SidPrompter _sidPrompter;
        private SettingsFile _originalSettings;
        private SettingsResolutionViewModel _settingsResolutionViewModel;
        private Action _editSettingsFinished;
        private ConvertSettingsProcedure _convertProcedure;
        /// <summary>
        /// Handler for the next Next click. Every place that enables the Next button in this class
        /// also assigns this field in the same call.
        /// </summary>
        private Action _nextAction;
        private SettingsFile _targetSettings;
        private ConversionResult _conversionResult;
        private ISidDocument _targetSidDocument;

        public ConvertSettings(SettingsFile settingsFile, ApplicationIdentifier applicationIdentifier, IWizardUI wizardForm, IServiceProvider serviceProvider, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            _messageViewModel = new MessageViewModel();
            _messageViewWpfElementHost = new ElementHost(new MessageView(), _messageViewModel);

            _settingsConversionMessagesView = new SettingsConversionMessagesView();
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel();
            _settingsConvMsgWpfElementHost = new ElementHost();

            _originalSettings = settingsFile;
            _applicationIdentifier = applicationIdentifier;
            _serviceProvider = serviceProvider;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;

            _wizardForm = wizardForm;
            _sidPrompter = new SidPrompter(_serviceProvider, _wizardForm);
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked += _wizardForm_CancelButtonClicked;
            // Both buttons stay disabled until conversion is under way. StartConversionProcedure
            // enables Cancel, and Next waits for a result or an edit request.
            _wizardForm.NextButtonEnabled = false;
            _wizardForm.CancelButtonEnabled = false;
            _wizardForm.ShowBusyState();
        }


        public void Dispose()
        {
            if (_convertProcedure != null)
            {
                // The Converting handler is detached before disposal so the procedure can no
                // longer call back into this object.
                _convertProcedure.Converting -= ReadyToConvert;
                _convertProcedure.Dispose();
                _convertProcedure = null;
            }
            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
            _sidPrompter?.Dispose();
            
        }

        public void Start()
        {
            // The wait panel is shown first, so it is visible while the sid document is looked up
            // and the procedure starts.
            DisplayConversionMessage();
            if (_targetSidDocument == null)
            {
                FindSid();
                return;
            }
            StartConversionProcedure();
        }

        private void StartConversionProcedure()
		{
            // This object is passed in as the procedure's ISettingsEditor, and SettingsConverted
            // and NotifyConversionFailed are its success and failure callbacks.
            _convertProcedure = new ConvertSettingsProcedure(_originalSettings, ToolKitApplication.SettingsConversionDirectory, this, _targetSidDocument, SettingsConverted, NotifyConversionFailed, _wizardForm, _settingsConversionMessagesViewModel);
            // Each Converting notification redisplays the wait panel and disables Next, for
            // example after an edit panel has been shown.
            _convertProcedure.Converting += ReadyToConvert;
            _convertProcedure.Convert();
			_wizardForm.CancelButtonEnabled = true;
			_wizardForm.ShowReadyState();
        }

        private void FindSid()
		{
            // Looks up the sid document for the constructor's application identifier. A null
            // result ends the wizard step through the failure callback instead of starting a
            // conversion.
            _targetSidDocument = ((ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider))).GetSidDocument(_applicationIdentifier);
            if (_targetSidDocument == null)
            {
                NotifyConversionFailed("The required sid document for the settings conversion could not be found.");
                return;
            }
            StartConversionProcedure();
        }

		private void NextAction_SetSid()
		{
			_targetSidDocument = _sidPrompter.SelectedSid;
			// When the chosen sid already matches the file's specification there is nothing to
			// convert, so the step fails with a message built from the file name and application
			// description.
			if (_targetSidDocument.Specification.Equals(_originalSettings.SidSpecification))
			{
				NotifyConversionFailed($"{Path.GetFileNameWithoutExtension(_originalSettings.FilePath)} is already targeted for {_targetSidDocument.ApplicationDescription}.");
				return;
			}
			StartConversionProcedure();
		}

        private void ConvertedWithDifferences(ConversionResult result)
        {
            // Next will complete the conversion with whatever mappings the user chose in the
            // resolution dialog, or with none if the dialog was never opened.
            _nextAction = NextAction_ContinueAfterGenericConversion;
            _conversionResult = result;

            _wizardForm.NextButtonEnabled = true;

            _messageViewModel.MessageImage = SystemIcons.Warning;
            _messageViewModel.ShowMessageButton("Resolve Differences");
            _messageViewModel.ButtonClickEventHandler += DifferencesButtonClicked;
            _messageViewModel.MessageText = string.Format(SpecificationMismatchMessage, _originalSettings.SidSpecification); 

            _wizardForm.SwitchPanel(_messageViewWpfElementHost, "Settings Differences", string.Empty);
        }

        /// <summary>
        /// The message text is not used; only the wait panel is refreshed.
        /// </summary>
        private void ReadyToConvert(string message)
        {
            DisplayConversionMessage();
        }

        #region ISettingsEditor

        private void NextAction_NotifySettingsEditFinished()
        {
            // The edit callback runs once and is then cleared, so a later Next click cannot invoke
            // it again.
            _editSettingsFinished?.Invoke();
            _editSettingsFinished = null;

            DisplayConversionMessage();
        }
        #endregion

        private void DisplayConversionMessage()
        {
            _messageViewModel.MessageText = "Please wait while settings are being converted...";
            _wizardForm.SwitchPanel(_messageViewWpfElementHost, "Converting Settings", string.Empty);
            _wizardForm.NextButtonEnabled = false;
        }

        /// <summary>
        /// Handles the procedure's result. Missing target settings send the user to the differences
        /// panel. Otherwise, warnings and errors are collected, and with no messages at all the
        /// converted file is returned immediately.
        /// </summary>
        private void SettingsConverted(ConversionResult result)
        {
            _targetSettings = result.SettingsFile;
            if (result.HasMissingTargetSettings)
            {
                ConvertedWithDifferences(result);
                return;
            }

            result.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);
            if (!result.CanCompleteConversion)
            {
                //This will call NotifyConversionFailed() if it fails after already sending all messages to _settingsConversionMessagesViewModel.
                _convertProcedure.Cancel($"There were errors converting settings file: { _settingsConversionMessagesViewModel.ErrorsAsString }");
            }

            if (_settingsConversionMessagesViewModel.Messages.Count == 0)
            {
                NotifyConversionFinished(result.SettingsFile);
                return;
            }

            // The converted file replaces the original here, so NextAction_ContinueAfterConversion
            // passes on the converted settings.
            _originalSettings = _targetSettings;
            _nextAction = NextAction_ContinueAfterConversion;

            _wizardForm.NextButtonEnabled = true;

            _settingsConversionMessagesView.DataContext = _settingsConversionMessagesViewModel;
            _settingsConvMsgWpfElementHost.Child = _settingsConversionMessagesView;

            // The title depends only on errors. For example, 0 errors and 2 warnings gives
            // "Settings Conversion Finished", while 1 error gives "Settings Conversion Failed".
            string status = _settingsConversionMessagesViewModel.ErrorCount == 0 ? "Settings Conversion Finished" : "Settings Conversion Failed"; 
            _wizardForm.SwitchPanel(_settingsConvMsgWpfElementHost, status, string.Empty);

        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            _nextAction();
        }

        private void NextAction_ContinueAfterGenericConversion()
        {
            _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

            // A null value means the resolution dialog was never opened, and CompleteConversion
            // receives no mappings.
            IEnumerable<SettingsMap> mappedSettings = _settingsResolutionViewModel == null ? null : _settingsResolutionViewModel.MappedSettings;
            // The load message and warning flag are taken from the file the wizard was started
            // with.
            _conversionResult.CompleteConversion(mappedSettings, _targetSidDocument, _originalSettings.LoadMessage, _originalSettings.ShowLoadMessageAsWarning);
            NotifyConversionFinished(_conversionResult.SettingsFile);
        }

        private void NextAction_ContinueAfterConversion()
        {
            NotifyConversionFinished(_originalSettings);
        }

        private void _wizardForm_CancelButtonClicked(object sender, EventArgs e)
        {
            _convertProcedure.Cancel("The settings load was cancelled.");
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
        }

        private void DifferencesButtonClicked()
        {
            // The button is disabled and the wizard made busy while the resolution dialog is open,
            // and both are restored after ShowDialog returns.
            _messageViewModel.MessageButtonEnabled = false;
            _wizardForm.ShowBusyState();

            // The view model is kept in a field so that NextAction_ContinueAfterGenericConversion
            // can read its MappedSettings; each click replaces the previous one.
            _settingsResolutionViewModel = new SettingsResolutionViewModel(new SettingsResolutionView(), _wizardForm, _conversionResult, _targetSidDocument, _settingsConversionMessagesViewModel);
            _settingsResolutionViewModel.ShowDialog();

            _wizardForm.ShowReadyState();
            _messageViewModel.MessageButtonEnabled = true;
        }

        #region ISettingsEditor

        /// <summary>
        /// Shows an editor panel for the given settings and descriptors, passing the wizard as the
        /// parent window. The next Next click invokes editSettingsFinished and returns to the wait
        /// panel.
        /// </summary>
        public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;

            _wizardForm.SwitchPanel(new ElementHost(new SettingsInputView(), new SettingsInputViewModel(settings, descriptors, _wizardForm)), "Edit Settings", string.Empty);
            _wizardForm.NextButtonEnabled = true;

            _nextAction = NextAction_NotifySettingsEditFinished;
        }

        #endregion

        private void NotifyConversionFinished(SettingsFile settingsFile)
        {
            // Both handlers are detached before the callback runs, so a click during or after the
            // callback does not reach this object.
            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
            _conversionFinished(settingsFile);
        }

        private void NotifyConversionFailed(string failure)
        {
            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
            _wizardForm.CancelButtonClicked -= _wizardForm_CancelButtonClicked;
            _conversionFailed(failure);
        }
    }
}
