/*
 * Walks the user through re-targeting a device settings file to another SID document, as a state
 * machine driven by the wizard's Next and Cancel buttons. Each button press looks up the handler
 * for the current state in a two-column table and runs it through DispatchEvent. The handlers move
 * the state forward: choose the original file, choose the SID, choose the target file, convert,
 * then resolve differences or save. Conversion runs through ConvertSettingsProcedure, which
 * reports back through callbacks and can reach EditSettings through this object. Every ending
 * routes through NotifyUserExit, which switches to the final state where Next closes the wizard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.SettingsConversion;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Obtanix.ToolKit.Wizard
{
    public class ReassociateSettings : IDisposable, ISettingsEditor
    {
        /// <summary>
        /// The column index into _stateTable: Next at index 0 and Cancel at index 1.
        /// </summary>
        private enum Event
        {
            UserClickedNext,
            UserCancelled
        }

        /// <summary>
        /// Row index into _stateTable, so the order of these members must match the order of the
        /// table's rows.
        /// </summary>
        private enum State
        {
            WaitForFileSelectResponse,
            WaitForSidSelectResponse,
            WaitForTargetFileSelectResponse,
            WaitForConversion,
            WaitForEditSettings,
            WaitForUserFinishResponse,
            WaitForAddDefaultSettingsResponse,
        }

        private readonly Window _owner;
        private readonly FileSelectionViewModel _fileSelectionViewModel;
        private readonly ElementHost _fileSelectionViewWpfElementHost;

        /// <summary>
        /// Maps [state, event] to the handler to run; the table is filled in the constructor.
        /// </summary>
        private readonly Action[,] _stateTable;

        private readonly MessageViewModel _messageViewModel;
        private readonly ElementHost _messageViewWpfElementHost;

        private readonly SettingsConversionMessagesView _settingsConversionMessagesView;
        private readonly SettingsConversionMessagesViewModel _settingsConversionMessagesViewModel;
        private readonly ElementHost _settingsConvMsgWpfElementHost;

        private readonly AddDefaultValuesView _addDefaultValuesView;
        private readonly ElementHost _addDefaultValuesWpfElementHost;
        private readonly IServiceProvider _serviceProvider;
        private readonly SidPrompter _sidPrompter;
        /// <summary>
        /// Path of the file the converted settings are saved to, chosen in PromptForTargetSettings.
        /// </summary>
        private string _newFileName;
        private AddDefaultValuesViewModel _addDefaultValuesViewModel;
        private SettingsFile _originalSettings;
        /// <summary>
        /// Callback given by EditSettings, called once when the user moves past the edit panel.
        /// </summary>
        private Action _editSettingsFinished;
        private Obtanix.Settings.SettingsConversion _settingsConversion;
        private State _currentState;
        private IWizardUI _wizardUI;
        private ISidDocument _targetSidDocument;
        private ConvertSettingsProcedure _convertSettingsProcedure;

        public ReassociateSettings(IWizardUI wizardUI, IServiceProvider serviceProvider, Window owner)
        {
            _wizardUI = wizardUI;
            _serviceProvider = serviceProvider;
            _owner = owner;

            // Initialize view models and create our element hosts
            _messageViewModel = new MessageViewModel();
            _messageViewWpfElementHost = new ElementHost(new MessageView(), _messageViewModel);

            _fileSelectionViewModel = new FileSelectionViewModel();
            _fileSelectionViewWpfElementHost = new ElementHost(new FileSelectionView(), _fileSelectionViewModel);

            _settingsConversionMessagesView = new SettingsConversionMessagesView();
            _settingsConversionMessagesViewModel = new SettingsConversionMessagesViewModel();
            // Left empty until DisplayConversionMessages sets its child to the messages view.
            _settingsConvMsgWpfElementHost = new ElementHost();

            _addDefaultValuesView = new AddDefaultValuesView();
            _addDefaultValuesWpfElementHost = new ElementHost(_addDefaultValuesView);

            _sidPrompter = new SidPrompter(_serviceProvider, _wizardUI);

            _wizardUI.NextButtonClicked += _nextButton_Click;
            _wizardUI.CancelButtonClicked += _cancelButton_Click;

            // This table is used to find the right method to call based on
            // our current state and a key press by the user.
            _stateTable = new Action[,]
            {// Button Press =           Next Button                          Cancel Button                
/*State 0*/{ OpenOriginalSettings,                                    Close},
/*State 1*/{ SetSid,                                                  Close},
/*State 2*/{ SaveTargetFileName,                                      Close},
/*State 3*/{ DisplayConversionMessage,                                Cancel},
/*State 4*/{ NotifySettingsEditFinished,                              Cancel},
/*State 5*/{ Close,                                                   NoAction},
/*State 6*/{ FinishResolveSettingsAndSave,                            Cancel}
            };

            // The wizard starts at the first state, with the original-file panel showing.
            PromptForOriginalSettings();
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= _nextButton_Click;
            _wizardUI.CancelButtonClicked -= _cancelButton_Click;

            if (_settingsConversion != null)
            {
                _settingsConversion.Dispose();
                _settingsConversion = null;
            }

            _sidPrompter?.Dispose();
        }

        /// <summary>
        /// Next stays disabled until the file name changes; the FileNameChanged handler enables it.
        /// </summary>
        private void PromptForOriginalSettings()
        {
            _currentState = State.WaitForFileSelectResponse;

            _fileSelectionViewModel.DialogType = FileSelectionViewModel.FileDialogType.OpenFile;
            _fileSelectionViewModel.FileFilter = "Device Settings (*.wset)|*.wset";
            _fileSelectionViewModel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _wizardUI.SwitchPanel(_fileSelectionViewWpfElementHost, "Settings File Selection", "Select the settings file to reassociate.");
            _wizardUI.NextButtonEnabled = false;
            _fileSelectionViewModel.FileNameChanged += _fileSelectionViewModel_FileNameChanged;
        }

        /// <summary>
        /// If opening fails, the method returns in the same state with Next disabled and the
        /// file-name handler still attached, so the user can pick another file.
        /// </summary>
        private void OpenOriginalSettings()
        {
            _wizardUI.NextButtonEnabled = false;

            var settingsManagerService = (SettingsManagerService)_serviceProvider.GetService(typeof(SettingsManagerService));
            _originalSettings = settingsManagerService.OpenSettingsFile(_wizardUI as Form, _fileSelectionViewModel.FileName);
            if (_originalSettings == null)
            {
                return;
            }

            // Detached now so the same handler isn't attached twice when PromptForTargetSettings
            // subscribes again.
            _fileSelectionViewModel.FileNameChanged -= _fileSelectionViewModel_FileNameChanged;

            if (_fileSelectionViewModel.UseAsDefaultDirectory)
            {
                ApplicationProperties.Singleton.SettingsFileDirectory = System.IO.Path.GetDirectoryName(_fileSelectionViewModel.FileName);
            }

            PromptForSid();
        }

        private void PromptForSid()
        {
            _currentState = State.WaitForSidSelectResponse;
            // State 1 is entered before SelectSid, so the next Next press runs SetSid; SID
            // creation errors end the wizard through SidCreationError.
            _sidPrompter.SelectSid(SidCreationError);
        }

        private void SetSid()
        {
            _targetSidDocument = _sidPrompter.SelectedSid;

            // Re-targeting to the SID specification the file already uses ends the wizard with a
            // message instead of converting.
            if (_targetSidDocument.Specification.Equals(_originalSettings.SidSpecification))
            {
                NotifyUserExit(string.Format("{0} is already targeted for {1}.", Path.GetFileNameWithoutExtension(_originalSettings.FilePath), _targetSidDocument.ApplicationDescription));
            }
            else
            {
                PromptForTargetSettings();
            }
        }

        private void PromptForTargetSettings()
        {
            _currentState = State.WaitForTargetFileSelectResponse;

            // The same file-selection view is reused in save mode, with the earlier file name and
            // default-directory choice reset.
            _fileSelectionViewModel.DialogType = FileSelectionViewModel.FileDialogType.SaveFile;
            _fileSelectionViewModel.Message = "When associating a settings file to an application, you must specifiy a file to save to.\n\n" +
                                              "Click browse to select file.";
            _fileSelectionViewModel.FileFilter = "Device Settings (*.wset)|*.wset";
            _fileSelectionViewModel.FileName = null;
            _fileSelectionViewModel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _fileSelectionViewModel.UseAsDefaultDirectory = false;
            _wizardUI.SwitchPanel(_fileSelectionViewWpfElementHost, "New File Selection", "Select the settings file to save to.");
            _wizardUI.NextButtonEnabled = false;
            _fileSelectionViewModel.FileNameChanged += _fileSelectionViewModel_FileNameChanged;
        }

        private void SaveTargetFileName()
        {
            _wizardUI.NextButtonEnabled = false;

            // The chosen target path is read before the handler is detached, and conversion starts
            // right away.
            _newFileName = _fileSelectionViewModel.FileName;
            _fileSelectionViewModel.FileNameChanged -= _fileSelectionViewModel_FileNameChanged;

            if (_fileSelectionViewModel.UseAsDefaultDirectory)
            {
                ApplicationProperties.Singleton.SettingsFileDirectory = System.IO.Path.GetDirectoryName(_fileSelectionViewModel.FileName);
            }

            StartSettingsConversion();
        }

        private void DisplayConversionMessage()
        {
            // Reached by Next in the conversion state and after settings editing; it shows the
            // waiting message with Next disabled.
            _messageViewModel.MessageText = "Please wait while settings are being converted...";
            _currentState = State.WaitForConversion;
            _wizardUI.SwitchPanel(_messageViewWpfElementHost, "Converting Settings", string.Empty);
            _wizardUI.NextButtonEnabled = false;
        }

        private void NotifySettingsEditFinished()
        {
            // The callback is cleared after one call, so a later Next press can't call it again.
            if (_editSettingsFinished != null)
            {
                _editSettingsFinished();
                _editSettingsFinished = null;
            }

            DisplayConversionMessage();
        }

        private void StartSettingsConversion()
        {
            // This object is passed in, which makes its EditSettings available to the procedure
            // while it runs. The procedure calls back with AutoConversionFinished or
            // ConversionFailed.
            _convertSettingsProcedure = 
                new ConvertSettingsProcedure(
                    _originalSettings, 
                    ToolKitApplication.SettingsConversionDirectory, 
                    this, 
                    _targetSidDocument,
                    AutoConversionFinished, 
                    ConversionFailed, 
                    _wizardUI, 
                    _settingsConversionMessagesViewModel, 
                    _newFileName);
            _convertSettingsProcedure.Convert();
        }

        private void AutoConversionFinished(ConversionResult result)
        {
            // Missing target settings send the result through the resolution dialog; otherwise it
            // is saved directly.
            if (result.HasMissingTargetSettings)
            {
                ResolveSettingsDifferences(result);
            }
            else
            {
                SaveConvertedSettingsFile(result);
            }
        }

        private void SaveSettingsFinished()
        {
            // Any conversion messages collected are shown before finishing; with none, the success
            // message is shown.
            if (_settingsConversionMessagesViewModel.Messages.Count > 0)
            {
                DisplayConversionMessages();
            }
            else
            {
                PromptForFinish();
            }
        }

        /// <summary>
        /// Switches to the final state like NotifyUserExit does, but shows the collected conversion
        /// messages instead of a single text.
        /// </summary>
        private void DisplayConversionMessages()
        {
            _currentState = State.WaitForUserFinishResponse;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _settingsConversionMessagesView.DataContext = _settingsConversionMessagesViewModel;
            _settingsConvMsgWpfElementHost.Child = _settingsConversionMessagesView;
            _wizardUI.SwitchPanel(_settingsConvMsgWpfElementHost, "Conversion Information", string.Empty);
        }

        private void SaveSettingsFailed(string failure)
        {
            Trace.WriteLine("Error saving settings file: " + failure);
            NotifyUserExit("Settings file could not be saved. See the Diagnostic Log for more information.");
        }

        private void ConversionFailed(string failure)
        {
            // A failure reported after the wizard has reached its final screen is ignored, so that
            // screen is not replaced.
            if (_currentState == State.WaitForUserFinishResponse)
            {
                return;
            }

            Trace.WriteLine("Error converting settings file: " + failure);
            NotifyUserExit("Settings file could not be converted. See the Diagnostic Log for more information.");
        }

        private void ResolveSettingsDifferences(ConversionResult result)
        {
            try
            {
                var tool = new SettingsResolutionViewModel(
                    new SettingsResolutionView(), _wizardUI, 
                    result,
                    _targetSidDocument,
                    _settingsConversionMessagesViewModel);

                // A cancelled dialog ends the wizard. A conversion that completes with the mapped
                // settings is saved. Otherwise the user is asked whether to add default values.
                if (tool.ShowDialog().Canceled)
                {
                    Cancel();
                    return;
                }

                if (result.CompleteConversion(tool.MappedSettings, _targetSidDocument, _originalSettings.LoadMessage, _originalSettings.ShowLoadMessageAsWarning))
                {
                    SaveConvertedSettingsFile(result);
                }
                else
                {
                    PromptToUseDefaultValues(result);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error creating settings file from sid: " + ex.Message);
                NotifyUserExit("Settings File could not be created. See the Diagnostic Log for more information.");
            }
        }

        /// <summary>
        /// Cancel is made visible again and the Next text is reset, since an earlier ending screen
        /// may have hidden or renamed them. In this state, Next runs FinishResolveSettingsAndSave
        /// and Cancel ends the wizard.
        /// </summary>
        private void PromptToUseDefaultValues(ConversionResult result)
        {
            _currentState = State.WaitForAddDefaultSettingsResponse;
            _wizardUI.CancelButtonVisible = true;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Next";
            _wizardUI.NextButtonEnabled = true;

            _addDefaultValuesViewModel = new AddDefaultValuesViewModel(result);
            _addDefaultValuesView.DataContext = _addDefaultValuesViewModel;
            _wizardUI.SwitchPanel(_addDefaultValuesWpfElementHost, "Missing Settings", "The associated settings file is missing target application settings.");
        }

        private void FinishResolveSettingsAndSave()
        {
            // Missing settings are filled with initial values only when the user chose Add;
            // otherwise the result is saved as it is.
            if (_addDefaultValuesViewModel.AddMissingSettings == UseDefaultValuesSelection.Add)
            {
                _addDefaultValuesViewModel.Result.AddMissingSettingsWithInitialValues(
                    _originalSettings.LoadMessage,
                    _originalSettings.ShowLoadMessageAsWarning,
                    _targetSidDocument);
            }

            SaveConvertedSettingsFile(_addDefaultValuesViewModel.Result);
        }

        private void SaveConvertedSettingsFile(ConversionResult result)
        {
            // Skipped once the wizard is on its final screen, so a late call doesn't save or
            // switch panels.
            if (_currentState == State.WaitForUserFinishResponse)
            {
                return;
            }

            // Warnings and errors are written first, so the messages view shows them even when the
            // conversion can't be completed.
            result.WriteWarningsAndErrors(_settingsConversionMessagesViewModel);
            if (!result.CanCompleteConversion)
            {
                DisplayConversionMessages();
                return;
            }

            // Saves to the target file chosen earlier rather than to the original file's path.
            result.SettingsFile.FilePath = _newFileName;
            result.SettingsFile.Save(SaveSettingsFinished, SaveSettingsFailed, _wizardUI);
        }

        /// <summary>
        /// Used by Next on the final screen and by Cancel in the first three states; it disposes
        /// the whole wizard UI.
        /// </summary>
        private void Close()
        {
            _wizardUI.Dispose();
        }

        private void PromptForFinish()
        {
            _currentState = State.WaitForUserFinishResponse;
            NotifyUserExit("Settings reassociated successfully.");
        }

        private void UnexpectedAction()
        {
            Trace.WriteLine("UnexpectedAction called in Settings Reassociate state machine.", "Settings Reassociate");
            NotifyUserExit("An error occurred while reassociating the settings.");
        }

        private void Cancel()
        {
            NotifyUserExit("Settings reassociation cancelled.");
        }

        /// <summary>
        /// Cancel handler for the final state, where the Cancel button is hidden.
        /// </summary>
        private void NoAction()
        {
        }

        /// <summary>
        /// The enum values are used directly as table indices; the current state selects the row
        /// and the button selects the column.
        /// </summary>
        private void _nextButton_Click(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserClickedNext]);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserCancelled]);
        }

        private void _fileSelectionViewModel_FileNameChanged()
        {
            _wizardUI.NextButtonEnabled = true;
        }

        private void SidCreationError(string error)
        {
            NotifyUserExit(error);
        }

        /// <summary>
        /// Runs the handler and turns any exception into the exit screen with the exception's
        /// message. The finally block re-enables Cancel and restores the ready state after every
        /// handler, including ones that fail.
        /// </summary>
        private void DispatchEvent(Action methodDelegate)
        {
            try
            {
                methodDelegate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: " + methodDelegate.Method.Name, "Settings Reassociating");
                NotifyUserExit("An error occurred while reassociating settings.\n\n" + ex.Message);
            }
            finally
            {
                _wizardUI.CancelButtonEnabled = true;
                _wizardUI.ShowReadyState();
            }
        }

        /// <summary>
        /// Every ending goes through here. It sets the final state, so Next reads Close and runs
        /// Close while Cancel is hidden and does nothing.
        /// </summary>
        private void NotifyUserExit(string message)
        {
            if (_settingsConversion != null)
            {
                _settingsConversion.ClearListeners();
            }

            _currentState = State.WaitForUserFinishResponse;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _messageViewModel.MessageText = message;
            _messageViewModel.HideMessageButton();
            _messageViewModel.MessageImage = SystemIcons.Information;
            _wizardUI.SwitchPanel(_messageViewWpfElementHost, "Finished", string.Empty);
        }

        /// <summary>
        /// Called while conversion needs the user to edit settings. It shows the edit panel, and
        /// Next in this state runs NotifySettingsEditFinished, which calls the stored callback.
        /// </summary>
        public void EditSettings(
            Obtanix.Settings.SettingsFile settings, 
            System.Collections.Generic.IList<Obtanix.Sid.IParameterDescriptor> descriptors, 
            Action editSettingsFinished)
        {
            _editSettingsFinished = editSettingsFinished;
            _currentState = State.WaitForEditSettings;
            _wizardUI.SwitchPanel(
                new ElementHost(new SettingsInputView(), new SettingsInputViewModel(settings, descriptors, _wizardUI)),
                "Edit Settings",
                string.Empty);
            _wizardUI.NextButtonEnabled = true;
        }
    }
}
