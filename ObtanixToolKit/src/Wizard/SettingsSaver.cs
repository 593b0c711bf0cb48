/*
 * Runs a wizard that saves a device's settings to a .wset file: the user picks a file, then a
 * device through DeviceSelector, then SaveSettingsProcedure reads the settings, pausing for group
 * selection through SettingsSelector and for notes, and a closing message step ends the flow.
 * Steps are chained by callbacks and events, not by a loop. The wizard's Next and Cancel buttons
 * go through the _nextAction and _cancelAction delegates, which each step replaces. _currentState
 * tells SaveFailed whether to cancel the running procedure and tells NotifyConnectionLost when to
 * stay silent. Dispose unhooks the button handlers and session events, releases the helpers and
 * disposes the wizard form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Wizard
{
	public class SettingsSaver : System.IDisposable
	{
		private SettingsFile _settingsFile;
		private INetwork _network;
		private ISession _session;
		private IParameterDocument _parameterDocument;
		private readonly FileSelectionViewModel _fileSelectionViewModel;
		private readonly ElementHost _fileSelectionViewWpfElementHost;
		private readonly ProgressViewModel _progressViewModel;
		private readonly ElementHost _progressViewWpfElementHost;
		private readonly SettingsFileNotesViewModel _settingsFileNotesViewModel;
		private readonly ElementHost _settingsFileNotesViewWpfElementHost;
		private readonly ElementHost _messageViewWpfElementHost;
		private readonly MessageViewModel _messageViewModel;
		/// <summary>
		/// Set at the start of each step; read only by NotifyConnectionLost and SaveFailed.
		/// </summary>
		private State _currentState;
		private SettingsSelector _groupSelector;
		private SaveSettingsProcedure _saveSettingsProcedure;
		private IWizardUI _wizardUI;
		private DeviceSelector _deviceSelector;
		private readonly ISynchronizeInvoke _synchronizer;
		private readonly IServiceProvider _serviceProvider;
		/// <summary>
		/// What the wizard's Next and Cancel buttons do right now; a null value makes the click do
		/// nothing.
		/// </summary>
		private Action _nextAction;
		private Action _cancelAction;

		public SettingsSaver(IWizardUI wizardUI, INetwork network,
			IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
		{
			_messageViewModel = new MessageViewModel();
			_messageViewWpfElementHost = new ElementHost(new MessageView(), _messageViewModel);

			_fileSelectionViewModel = new FileSelectionViewModel();
			_fileSelectionViewWpfElementHost = new ElementHost(new FileSelectionView(), _fileSelectionViewModel);

			_progressViewModel = new ProgressViewModel();
			_progressViewWpfElementHost = new ElementHost(new ProgressView(), _progressViewModel);

			_settingsFileNotesViewModel = new SettingsFileNotesViewModel();
			_settingsFileNotesViewWpfElementHost = new ElementHost(new SettingsFileNotesView(), _settingsFileNotesViewModel);

			_wizardUI = wizardUI;
			_network = network;
			_serviceProvider = serviceProvider;
			_synchronizer = synchronizer;
			// The handlers are attached before PromptForFile runs, because the first step relies
			// on them.
			_wizardUI.NextButtonClicked += NextButtonClick;
			_wizardUI.CancelButtonClicked += CancelButtonClick;
			// Until saving starts, Cancel simply closes the wizard.
			_cancelAction = Close;

			// Building the object already shows the first step, so callers get a live wizard back.
			PromptForFile();
		}

		public void Dispose()
		{
			if (_saveSettingsProcedure != null)
			{
				_saveSettingsProcedure.Dispose();
				_saveSettingsProcedure = null;
			}

			// Only the reference is dropped here; the network object itself is not disposed.
			if (_network != null)
			{
				_network = null;
			}

			if (_session != null)
			{
				// Removes the handlers that DeviceSelectionFinished attached, so a later session
				// event cannot reach a disposed saver.
				_session.Aborted -= SessionAborted;
				_session.Reconnecting -= DeviceReconnecting;
				_session = null;
			}

			if (_deviceSelector != null)
			{
				_deviceSelector.Dispose();
				_deviceSelector = null;
			}

			_wizardUI.NextButtonClicked -= NextButtonClick;
			_wizardUI.CancelButtonClicked -= CancelButtonClick;

			if (_groupSelector != null)
			{
				_groupSelector.Dispose();
				_groupSelector = null;
			}

			// Disposing the form is the last step, after every handler on its buttons has been
			// removed.
			_wizardUI.Dispose();
		}

		/// <summary>
		/// The constructor has already filled this from ApplicationProperties; setting it
		/// afterwards overwrites that value in the view model.
		/// </summary>
		public string InitialDirectory
		{
			get { return _fileSelectionViewModel.InitialDirectory; }
			set { _fileSelectionViewModel.InitialDirectory = value; }
		}

		private void DeviceReconnecting(ISession session)
		{
			NotifyConnectionLost();
		}

		private void SessionAborted(ISession session)
		{
			NotifyConnectionLost();
		}

		private void NotifyConnectionLost()
		{
			// Connection events are ignored during device selection and once the finished step is
			// shown; failures in device selection arrive through the SaveFailed callback given to
			// DeviceSelector.
			if (_currentState != State.WaitForDeviceSelectResponse &&
				_currentState != State.WaitForUserFinishResponse)
			{
				SaveFailed(
					"Connection with the device was lost.  The device settings were not saved.");
			}
		}

		private void Close()
		{
			Dispose();
		}

		private void PromptForFile()
		{
			_currentState = State.WaitForFileSelectResponse;
			_fileSelectionViewModel.DialogType = FileSelectionViewModel.FileDialogType.SaveFile;
			// The dialog lists only .wset files, matching the extension that CreateFile adds.
			_fileSelectionViewModel.FileFilter = "Device Settings (*.wset)|*.wset";
			_fileSelectionViewModel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
			_fileSelectionViewModel.Message = "Click 'Browse' to select or create the file.";
			_wizardUI.SwitchPanel(_fileSelectionViewWpfElementHost, "Settings File Selection", "Select or create the settings file to save the settings to.");
			// Next stays disabled until FileSelectionPanelFileNameChanged reports a file name that
			// is not empty.
			_wizardUI.NextButtonEnabled = false;
			_nextAction = CreateFile;
			_fileSelectionViewModel.FileNameChanged += FileSelectionPanelFileNameChanged;
		}

		private void FileSelectionPanelFileNameChanged()
		{
			// An empty name, for example after the user clears the field, disables Next again.
			_wizardUI.NextButtonEnabled = _fileSelectionViewModel.FileName.Length > 0;
		}

		private void CreateFile()
		{
			// _nextAction is cleared first, so a second click cannot create the file twice; it
			// stays null during device and group selection, so the saver's Next handler does
			// nothing while the selectors use the button.
			_nextAction = null;
			_wizardUI.NextButtonEnabled = false;
			var fileName = _fileSelectionViewModel.FileName;
			// For example, "backup" becomes "backup.wset", while "backup.wset" is kept as it is.
			if (!fileName.EndsWith(".wset"))
			{
				fileName += ".wset";
			}

			_settingsFile = new SettingsFile(fileName);

			// This handler is no longer needed once the file is chosen, so it is removed to stop
			// it changing Next on later steps.
			_fileSelectionViewModel.FileNameChanged -= FileSelectionPanelFileNameChanged;

			if (_fileSelectionViewModel.UseAsDefaultDirectory)
			{
				// The unextended name is used here, but it has the same directory as the name used
				// for the file.
				ApplicationProperties.Singleton.SettingsFileDirectory = Path.GetDirectoryName(_fileSelectionViewModel.FileName);
			}

			SelectDevice();
		}

		private void SelectDevice()
		{
			_currentState = State.WaitForDeviceSelectResponse;
			// Success comes back through DeviceSelectionFinished and failure through SaveFailed
			// while the state is WaitForDeviceSelectResponse, so a failure here shows the finished
			// step directly.
			_deviceSelector = new DeviceSelector(_network, false, _wizardUI, _progressViewModel, _progressViewWpfElementHost,
												 true, _serviceProvider, null, DeviceSelectionFinished, SaveFailed,
												 _synchronizer);
		}

		private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
		{
			// The network passed back by the selector replaces the one given to the constructor.
			_network = network;
			_session = session;
			// From here on, losing the connection ends the save through NotifyConnectionLost.
			_session.Reconnecting += DeviceReconnecting;
			_session.Aborted += SessionAborted;
			_parameterDocument = parameterDocument;
			SaveSettings();
		}

		private void SaveSettings()
		{
			_wizardUI.NextButtonEnabled = false;
			_currentState = State.WaitForSaveReply;
			_wizardUI.SwitchPanel(_progressViewWpfElementHost, "Saving Settings", "Please wait");

			_saveSettingsProcedure = new SaveSettingsProcedure(_parameterDocument, _settingsFile,
				true, false, SaveSettingsFinished, SaveFailed);

			// From here on, Cancel goes through SaveFailed, which cancels the procedure instead of
			// closing the form.
			_cancelAction = Cancel;

			// The handlers are attached before Start, so they are in place for anything Start
			// raises.
			_saveSettingsProcedure.ReadyForGroups += SelectGroup;
			_saveSettingsProcedure.SaveStarted += SaveStarted;
			_saveSettingsProcedure.SettingRead += SettingRead;
			_saveSettingsProcedure.ReadyForNotes += PromptForNotes;
			_saveSettingsProcedure.Start();
		}

		private void SelectGroup(IParameterDocument parameterDocument)
		{
			// The selector attaches its own Next and Cancel handlers to the same wizard; the
			// saver's handlers stay attached alongside them.
			_groupSelector = new SettingsSelector(_wizardUI, parameterDocument, GroupSelectionFinished);
			_groupSelector.SelectGroups();
		}

		private void GroupSelectionFinished()
		{
			// When the document has no groups, SelectedGroups is an empty collection.
			_saveSettingsProcedure.ContinueSaveWithGroups(_groupSelector.SelectedGroups);
		}

		private void SaveStarted(long numberOfSettings)
		{
			_progressViewModel.MinValue = 0;
			_progressViewModel.MaxValue = numberOfSettings;
			_progressViewModel.Message = "Saving Settings...";
			// The progress panel is shown again here because group selection may have replaced it.
			_wizardUI.SwitchPanel(_progressViewWpfElementHost, "Saving Settings", "Please wait");
		}

		private void SettingRead(long saveCount)
		{
			// For example, with MaxValue 10 and saveCount 3 the message reads "Saving 4 of 10
			// settings." and Progress is 3; with saveCount 12 the message is left as it was and
			// Progress is capped at 10.
			if (saveCount < _progressViewModel.MaxValue)
			{
				_progressViewModel.Message = "Saving Settings...\n\nSaving " +
					(saveCount + 1) + " of " + _progressViewModel.MaxValue + " settings.";
			}
			_progressViewModel.Progress = Math.Min(saveCount, _progressViewModel.MaxValue);
		}

		private void PromptForNotes()
		{
			_wizardUI.SwitchPanel(_settingsFileNotesViewWpfElementHost, "Settings File Notes",
								   "Enter optional notes for this settings file and press Next.");
			_wizardUI.NextButtonEnabled = true;
			// Until this point Next had no action during saving; now it sends the notes.
			_nextAction = AssignNotes;
		}
		private void AssignNotes()
		{
			// Disabling Next and clearing the action stops a second click from sending the notes
			// twice.
			_wizardUI.NextButtonEnabled = false;
			_nextAction = null;
			_saveSettingsProcedure.ContinueSaveWithNotes(_settingsFileNotesViewModel.SettingsFileNotesText, _wizardUI);
		}

		private void SaveSettingsFinished()
		{
			// The state changes before the panel is shown, so a connection loss after a successful
			// save is ignored.
			_currentState = State.WaitForUserFinishResponse;
			DisplayFinishedStep("Device settings saved successfully.", true);
		}

		private void SaveSettingsFailed(string failure)
		{
			Trace.WriteLine("Save settings failed: " + failure, "Settings Saver");
			SaveFailed("An error occurred while saving the settings.  See the diagnostics log for more information.");
		}

		private void UnexpectedAction()
		{
			Trace.WriteLine("UnexpectedAction called in Settings Saver state machine.", "Settings Saver");
			SaveFailed("An error occurred while saving the settings.");
		}

		private void Cancel()
		{
			SaveFailed("Settings saving cancelled.");
		}

		private void NoAction()
		{}

		private void NextButtonClick(object sender, System.EventArgs e)
		{
			// A null action means the current step ignores Next.
			if (_nextAction != null) _nextAction();
		}

		private void CancelButtonClick(object sender, System.EventArgs e)
		{
			if (_cancelAction != null) _cancelAction();
		}

		private void SaveFailed(string message)
		{
			// While the procedure is running, the message goes to its Cancel method instead of
			// being shown here.
			if (_currentState == State.WaitForSaveReply)
			{
                // The state changes in both branches, so later connection losses are muted after
                // the first failure.
                _currentState = State.WaitForUserFinishResponse;
				_saveSettingsProcedure.Cancel(message);
			}
			else
			{
                // When no procedure is running yet, as during device selection, the failure
                // message is shown at once.
                _currentState = State.WaitForUserFinishResponse;
				DisplayFinishedStep(message, false);
			}
		}
		private void DisplayFinishedStep(string message, bool succeeded)
		{
			// On the finished step, both buttons close the wizard, and the Cancel button is hidden
			// so Next, relabelled Close, is the visible way out.
			_cancelAction = Close;
			_nextAction = Close;
			_wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
			// Resets the cursor in case an earlier step left the busy cursor showing.
			_wizardUI.ShowReadyState();
			_wizardUI.NextButtonText = "&Close";
			_wizardUI.NextButtonEnabled = true;
			_messageViewModel.MessageText = message;
			_messageViewModel.MessageImage = succeeded ? SystemIcons.Information : SystemIcons.Warning;
			_wizardUI.SwitchPanel(_messageViewWpfElementHost, "Finished", string.Empty);
		}

		/// <summary>
		/// WaitForSaveReply decides whether SaveFailed cancels the procedure;
		/// WaitForDeviceSelectResponse and WaitForUserFinishResponse mute lost-connection reports.
		/// </summary>
		private enum State
		{
			WaitForFileSelectResponse,
			WaitForDeviceSelectResponse,
			WaitForSaveReply,
			WaitForUserFinishResponse
		}
	}
}
