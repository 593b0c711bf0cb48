/*
 * Runs the wizard pages for loading a settings file into a device by reacting to events raised by
 * a LoadSettingsProcedure. Each event switches the wizard to a message, progress,
 * conversion-messages or edit panel. A handler that waits on the user enables Next and stores in
 * _nextAction the call that resumes the procedure, and the wizard's Next click runs whatever
 * action is stored at that moment. When conversion leaves target settings missing, the user can
 * resolve differences before the completed file is passed back to the procedure. The owner
 * constructs the object, calls Start, and disposes it afterwards to detach from the procedure and
 * the wizard.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.Sid;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.ToolKit.SaveValues;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Implements ISettingsEditor because it passes itself to LoadSettingsProcedure, which can then
    /// call EditSettings to show an edit page inside this wizard.
    /// </summary>
    public class LoadSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// Starts as the file passed in and is replaced by the converted file once
        /// AutoConversionFinished runs.
        /// </summary>
        private SettingsFile _settingsFile;
        private readonly IWizardUI _wizardForm;
        private SettingsResolutionViewModel _settingsResolutionViewModel;
        private readonly ProgressViewModel _progressViewModel;
        private readonly MessageViewModel _messageViewModel;
        private readonly ElementHost _messageViewWpfElementHost;
        private readonly ElementHost _progressViewWpfElementHost;

        private readonly SettingsConversionMessagesView _settingsConversionMessagesView;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;
        private readonly ElementHost _settingsConvMsgWpfElementHost;


        /// <summary>
        /// Keeps the file exactly as passed in, so its SidSpecification, FilePath and LoadMessage
        /// stay available after _settingsFile has been replaced by the converted file.
        /// </summary>
        private readonly SettingsFile _originalSettings;
        private readonly ISidDocument _targetSidDocument;
        /// <summary>
        /// Callback given by the procedure through EditSettings; it is cleared after one call so a
        /// later Next press cannot run it twice.
        /// </summary>
        private Action _editSettingsFinished;
        private readonly LoadSettingsProcedure _loadProcedure;
        /// <summary>
        /// The step that the next Next press resumes. Every handler that enables Next assigns this
        /// first, and the constructor disables Next so it is not pressed before an action exists.
        /// </summary>
        private Action _nextAction;
        private readonly Action<string> _loadFailed;
        /// <summary>
        /// Result of automatic conversion, kept so the resolution dialog and the later
        /// CompleteConversion call work on the same object.
        /// </summary>
        private ConversionResult _conversionResult;
        /// <summary>
        /// {0} is filled with the original file's SidSpecification.
        /// </summary>
        private const string ResolveDifferencesMessage = "Device application difference.\n\nThe selected file is intended for application: {0}.\n\nSome settings in the file do not match settings in the device application.\n\nTo view or resolve the differences press Resolve Differences. To continue press Next.  Otherwise, press Cancel";
        /// <summary>
        /// {0} is filled with the settings file's LoadMessage.
        /// </summary>
        private const string PreLoadMessage = "{0}\n\nTo continue press Next.  Otherwise, press Cancel";

        public LoadSettings(SettingsFile settingsFile, IParameterDocument parameterDocument,
            IWizardUI wizardForm, Action loadFinished, Action<string> loadFailed)
        {
            _messageViewModel = new MessageViewModel();
            _messageViewWpfElementHost = new ElementHost(new MessageView(), _messageViewModel);

            _progressViewModel = new ProgressViewModel();
            _progressViewWpfElementHost = new ElementHost(new ProgressView(), _progressViewModel);

            _settingsConversionMessagesView = new SettingsConversionMessagesView();
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel();
            _settingsConvMsgWpfElementHost = new ElementHost();

            _settingsFile = settingsFile;
            _originalSettings = _settingsFile;
            _loadFailed = loadFailed;

            _targetSidDocument = parameterDocument.SidDocument;

            // The two true flags and the conversion directory are passed through unchanged. The
            // messages view model is shared, so conversion messages written by the procedure
            // appear in this class's message panel.
            _loadProcedure = new LoadSettingsProcedure(_settingsFile, parameterDocument, wizardForm, loadFinished, loadFailed, this,
                ToolKitApplication.SettingsConversionDirectory, true, true, _settingsConversionMessagesViewModel);

            _wizardForm = wizardForm;
            _wizardForm.NextButtonClicked += _wizardForm_NextButtonClicked;

            _loadProcedure.WaitingForPreloadMessageAcknowledge += ShowPreloadMessage;
            _loadProcedure.ReadyToConvert += ReadyToConvert;
            _loadProcedure.Converted += AutoConversionFinished;
            _loadProcedure.GettingRunStatus += GettingRunStatus;
            _loadProcedure.LockIOWarning += LockIOWarning;
            _loadProcedure.LockingIO += LockingIO;
            _loadProcedure.ExecutingPreLoadFunction += ExecutingPreLoadFunction;
            _loadProcedure.SettingWritten += SettingWritten;
            _loadProcedure.SaveValuesDisabled += SaveValuesDisabled;
            _loadProcedure.Saving += Saving;
            _loadProcedure.Resetting += Resetting;
            _loadProcedure.ExecutingPostLoadFunction += ExecutingPostLoadFunction;

            // Both buttons stay disabled and the wizard stays busy until Start returns.
            _wizardForm.NextButtonEnabled = false;
            _wizardForm.CancelButtonEnabled = false;
            _wizardForm.ShowBusyState();
        }

        public void Dispose()
        {
            // Detaches the procedure events before disposing the procedure so no handler runs
            // against a torn-down wizard page.
            _loadProcedure.ReadyToConvert -= ReadyToConvert;
            _loadProcedure.Converted -= AutoConversionFinished;
            _loadProcedure.GettingRunStatus -= GettingRunStatus;
            _loadProcedure.LockIOWarning -= LockIOWarning;
            _loadProcedure.LockingIO -= LockingIO;
            _loadProcedure.SettingWritten -= SettingWritten;
            _loadProcedure.Saving -= Saving;
            _loadProcedure.Resetting -= Resetting;
            _loadProcedure.Dispose();

            _wizardForm.NextButtonClicked -= _wizardForm_NextButtonClicked;
        }

        public void Start()
        {
            _messageViewModel.MessageText = "Reading settings file...";
            // Start may raise procedure events synchronously, so panels and the Next button can
            // change before Cancel is re-enabled below.
            _loadProcedure.Start();
            _wizardForm.CancelButtonEnabled = true;
            _wizardForm.ShowReadyState();
        }

        public bool IsResetting
        {
            get { return _loadProcedure.IsResetting; }
        }

        /// <summary>
        /// Becomes true on the first SettingWritten event; SettingsLoader reads it on cancel to
        /// warn that the device may be partly loaded.
        /// </summary>
        public bool LoadingStarted { get; internal set; }

        /// <summary>
        /// Stops the load to show the file's load message. The icon and the panel title ("Warning"
        /// or "Message") both follow ShowLoadMessageAsWarning, and Next resumes the procedure.
        /// </summary>
        private void ShowPreloadMessage(SettingsFile settingsFile)
        {
            _nextAction = NextAction_ContinueLoadWithSettingsFileMessage;
            _wizardForm.NextButtonEnabled = true;

            _messageViewModel.MessageImage = settingsFile.ShowLoadMessageAsWarning
                ? SystemIcons.Warning
                : SystemIcons.Information;

            _messageViewModel.MessageText = String.Format(PreLoadMessage, _settingsFile.LoadMessage);
            _wizardForm.SwitchPanel(_messageViewWpfElementHost, string.Format("Settings File {0}", settingsFile.ShowLoadMessageAsWarning ? "Warning" : "Message"), String.Empty);
        }

        private void ReadyToConvert(string message)
        {
            DisplaySettingsConvertingMessage();
        }

        /// <summary>
        /// Runs on Next after the edit page. It calls the procedure's callback once, clears it, and
        /// then shows the converting message while conversion proceeds.
        /// </summary>
        private void NextAction_NotifySettingsEditFinished()
        {
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }

            DisplaySettingsConvertingMessage();
        }

        private void DisplaySettingsConvertingMessage()
        {
            _messageViewModel.MessageText = "Please wait while settings are being converted...";
            _wizardForm.SwitchPanel(_messageViewWpfElementHost, "Converting Settings", String.Empty);
            // Next stays disabled while conversion runs; the later conversion handlers enable it
            // again when the user has to act.
            _wizardForm.NextButtonEnabled = false;
        }

        /// <summary>
        /// When target settings are missing, the user must decide on the differences before
        /// warnings are written. Otherwise warnings and errors are written now and the load
        /// continues or stops to show them.
        /// </summary>
        private void AutoConversionFinished(ConversionResult result)
        {
            _conversionResult = result;
            _settingsFile = _conversionResult.SettingsFile;

            if (result.HasMissingTargetSettings)
            {
                ResolveIncompleteConversion();
            }
            else
            {
                _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);
                SettingsConverted();
            }
        }

        /// <summary>
        /// Shows the differences warning with a Resolve Differences button. Next continues with
        /// whatever mappings the user made, or with none if the dialog was never opened.
        /// </summary>
        private void ResolveIncompleteConversion()
        {
            _nextAction = NextAction_ContinueLoadAfterConversion;
            _wizardForm.NextButtonEnabled = true;

            _messageViewModel.MessageImage = SystemIcons.Warning;
            _messageViewModel.ShowMessageButton("ResolveDifferences");
            _messageViewModel.ButtonClickEventHandler += DifferencesButtonClicked;
            _messageViewModel.MessageText = String.Format(ResolveDifferencesMessage, _originalSettings.SidSpecification);
            _wizardForm.SwitchPanel(_messageViewWpfElementHost, "Settings Differences", String.Empty);
            
        }

        /// <summary>
        /// With no conversion messages the load continues straight away with no user stop;
        /// otherwise the messages are shown for review.
        /// </summary>
        private void SettingsConverted()
        {
            if (_settingsConversionMessagesViewModel.Messages.Count == 0)
            {
                _loadProcedure.ContinueLoadAfterConversion();
            }
            else
            {
                DisplayConversionMessages();
            }
        }

        /// <summary>
        /// Next is enabled only when ErrorCount is 0, so when conversion has errors the user can
        /// only cancel. The view's DataContext and the host's Child are set here, not in the
        /// constructor.
        /// </summary>
        private void DisplayConversionMessages()
        {
            _nextAction = NextAction_ContinueLoadAfterGenericConversion;
            _wizardForm.NextButtonEnabled = _settingsConversionMessagesViewModel.ErrorCount == 0;
            _settingsConversionMessagesView.DataContext = _settingsConversionMessagesViewModel;
            _settingsConvMsgWpfElementHost.Child = _settingsConversionMessagesView;
            string panelTitle = _settingsConversionMessagesViewModel.ErrorCount > 0 ? "Settings Conversion Failed" : "Settings Conversion Finished";
            _wizardForm.SwitchPanel(_settingsConvMsgWpfElementHost, panelTitle, String.Empty);
        }

        /// <summary>
        /// Example: with MaxValue 120 and a count of 30, the message reads "Processing 30 of 120
        /// settings." and the bar stands at 30.
        /// </summary>
        private void SettingWritten(int settingsWrittenCount)
        {
            LoadingStarted = true;
            _progressViewModel.Message = "Loading Settings...\n\nProcessing " + settingsWrittenCount + " of " + _progressViewModel.MaxValue + " settings.";
            _progressViewModel.Progress = settingsWrittenCount;
        }

        /// <summary>
        /// Sets the progress range to 0 through the device settings count, which SettingWritten
        /// later reports against. It also hides the Resolve Differences button left over from the
        /// differences panel.
        /// </summary>
        private void SetupProgressPanel(int deviceSettingsCount)
        {
            _progressViewModel.HeaderMessage = "Settings File: \n" + _originalSettings.FilePath;
            _progressViewModel.MinValue = 0;
            _progressViewModel.MaxValue = deviceSettingsCount;
            _wizardForm.NextButtonEnabled = false;
            _messageViewModel.HideMessageButton();
        }

        private void GettingRunStatus(int deviceSettingsCount)
        {
            SetupProgressPanel(deviceSettingsCount);
            _progressViewModel.Message = "Getting device run status...";
            _wizardForm.SwitchPanel(_progressViewWpfElementHost, "Loading Settings", "Please wait");
        }

        /// <summary>
        /// Stops the load until the user acknowledges the I/O lock warning; Next then tells the
        /// procedure to lock I/O and go on.
        /// </summary>
        private void LockIOWarning(string warning)
        {
            _nextAction = NextAction_ContinueLoadWithLockIO;
            _wizardForm.NextButtonEnabled = true;

            _messageViewModel.MessageImage = SystemIcons.Warning;
            _messageViewModel.MessageText = warning;
            _wizardForm.SwitchPanel(_messageViewWpfElementHost, "Load Settings", "Please acknowledge the following safety warning.");
        }

        private void NextAction_ContinueLoadWithLockIO()
        {
            _loadProcedure.ContinueLoadWithLockIO();
        }

        private void LockingIO(int deviceSettingsCount)
        {
            SetupProgressPanel(deviceSettingsCount);
            _progressViewModel.Message = "Locking device I/O...";
            _wizardForm.SwitchPanel(_progressViewWpfElementHost, "Loading Settings", "Please wait");
        }

        private void _wizardForm_NextButtonClicked(object sender, EventArgs e)
        {
            // Runs whichever step the most recent handler stored; the same click also reaches
            // SettingsLoader, whose table takes no action while the load is running.
            _nextAction();
        }

        private void NextAction_ContinueLoadWithSettingsFileMessage()
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        /// <summary>
        /// Writes the messages first, then completes conversion with the user's extra mappings, or
        /// with null when no resolution dialog was opened. Any exception ends the load through
        /// _loadFailed.
        /// </summary>
        private void NextAction_ContinueLoadAfterConversion()
        {
            _conversionResult.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);

            SettingsFile settingsFile;
            try
            {
                var additionalMappedSettings = _settingsResolutionViewModel == null ? null : _settingsResolutionViewModel.MappedSettings;
                _conversionResult.CompleteConversion(additionalMappedSettings, _targetSidDocument, _originalSettings.LoadMessage, _originalSettings.ShowLoadMessageAsWarning);
                settingsFile = _conversionResult.SettingsFile;

                // Messages were written at the top of this method. If any exist, the user must
                // review them, and their Next press continues with the completed file.
                if (_conversionResult.HasWarningsOrErrors)
                {
                    DisplayConversionMessages();
                    // This must follow DisplayConversionMessages, which sets _nextAction to the
                    // generic continuation. Overwriting it makes Next continue with the completed
                    // file captured here.
                    _nextAction = () => _loadProcedure.ContinueLoadAfterConversion(settingsFile);
                    return;
                }
            }
            catch (Exception ex)
            {
                _loadFailed(ex.Message);
                return;
            }

            _loadProcedure.ContinueLoadAfterConversion(settingsFile);
        }

        private void NextAction_ContinueLoadAfterGenericConversion()
        {
            _loadProcedure.ContinueLoadAfterConversion();
        }

        /// <summary>
        /// The button is disabled and the wizard shown busy while the resolution dialog is open.
        /// The view model is kept so that its MappedSettings can be used when Next is pressed.
        /// </summary>
        private void DifferencesButtonClicked()
        {
            _messageViewModel.MessageButtonEnabled = false;
            _wizardForm.ShowBusyState();
            _settingsResolutionViewModel = new SettingsResolutionViewModel(new SettingsResolutionView(),
                _wizardForm, _conversionResult, _loadProcedure.ParameterDocument.SidDocument, _settingsConversionMessagesViewModel);
            _settingsResolutionViewModel.ShowDialog();
            _wizardForm.ShowReadyState();
            _messageViewModel.MessageButtonEnabled = true;
        }

        #region ISettingsEditor Members

        /// <summary>
        /// Shows an edit page for the given settings and descriptors, and stores the procedure's
        /// callback for the next Next press.
        /// </summary>
        public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;
            _wizardForm.SwitchPanel(new ElementHost(new SettingsInputView(), new SettingsInputViewModel(settings, descriptors, _wizardForm)), "Edit Settings", String.Empty);
            _wizardForm.NextButtonEnabled = true;
            _nextAction = NextAction_NotifySettingsEditFinished;
        }

        #endregion

        private void ExecutingPreLoadFunction(string functionName)
        {
            _wizardForm.NextButtonEnabled = false;
            _progressViewModel.Message = String.Format("{0}...", functionName);
        }

        private void Saving()
        {
            _wizardForm.NextButtonEnabled = false;
            _progressViewModel.Message = "Saving settings within device...";
        }

        private void Resetting()
        {
            _wizardForm.NextButtonEnabled = false;
            _progressViewModel.Message = "Resetting device...";
        }

        private void ExecutingPostLoadFunction(string functionName)
        {
            _wizardForm.NextButtonEnabled = false;
            _progressViewModel.Message = String.Format("{0}...", functionName);
        }

        /// <summary>
        /// Asks the user to enable SaveValues. Next switches back to the progress panel, shows the
        /// saving message, and tells the procedure to continue.
        /// </summary>
        private void SaveValuesDisabled(string disabledMessage, string confirmationMessage)
        {
            _nextAction = NextAction_EnableSaveValuesCommand;
            _wizardForm.NextButtonEnabled = true;
            SaveValuesDisabledViewModel saveValuesDisabledViewModel = new SaveValuesDisabledViewModel(
                disabledMessage, confirmationMessage, "Press 'Next' to enable and execute...");
            var element = new ElementHost(new SaveValuesDisabledView(), saveValuesDisabledViewModel);
            _wizardForm.SwitchPanel(element, "Load Settings", "SaveValues Disabled.");
        }

        private void NextAction_EnableSaveValuesCommand()
        {
            _wizardForm.SwitchPanel(_progressViewWpfElementHost, "Loading Settings", "Please wait");
            Saving();
            _loadProcedure.ContinueWithEnableSaveValues();
        }
    }
}
