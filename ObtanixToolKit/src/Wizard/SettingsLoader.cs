/*
 * Runs the settings-load wizard as a small state machine: pick a settings file, select a device,
 * run the load through LoadSettings, then show a finished page. Next clicks, Cancel clicks and the
 * device-selection reply are each mapped through _stateTable, indexed by current state and event,
 * to a handler, which DispatchEvent runs with exceptions turned into a failed finish. The
 * constructor shows the file page at once. Session abort or reconnect events end the load with a
 * connection-lost message, unless the device is being reset as part of the load. Every outcome
 * ends on the same finished page, whose Next button closes and disposes the wizard.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    public class SettingsLoader : IDisposable
    {
        /// <summary>
        /// The order must match the rows of _stateTable, because the state is cast to int as the
        /// row index.
        /// </summary>
        private enum State
        {
            WaitForFileSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForLoadReply,
            WaitForUserFinishResponse
        }

        /// <summary>
        /// The order must match the columns of _stateTable, because the event is cast to int as the
        /// column index.
        /// </summary>
        private enum Event
        {
            UserClickedNext,
            UserCancelled,
            SlMessageReply
        }

        private SettingsFile _settingsFile;
        private INetwork _network;
        private ISession _session;
        private IParameterDocument _parameterDocument;
        private readonly ProgressViewModel _progressViewModel;
        private readonly FileSelectionViewModel _fileSelectionViewModel;
        private readonly ElementHost _fileSelectionViewWpfElementHost;
        private readonly ElementHost _progressViewWpfElementHost;
        private readonly Action[,] _stateTable;
        private readonly ElementHost _messageViewWpfElementHost;
        private readonly MessageViewModel _messageViewModel;
        private State _currentState;
        private LoadSettings _loadSettings;
        private IWizardUI _wizardUI;
        private DeviceSelector _deviceSelector;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly IServiceProvider _serviceProvider;

        public SettingsLoader(IWizardUI wizardUI, INetwork network, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _messageViewModel = new MessageViewModel();
            _messageViewWpfElementHost = new ElementHost(new MessageView(), _messageViewModel);

            _progressViewModel = new ProgressViewModel();
            _progressViewWpfElementHost = new ElementHost(new ProgressView(), _progressViewModel);

            _fileSelectionViewModel = new FileSelectionViewModel();
            _fileSelectionViewWpfElementHost = new ElementHost(new FileSelectionView(), _fileSelectionViewModel);

            _wizardUI = wizardUI;
            _network = network;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;
            _wizardUI.NextButtonClicked += _nextButton_Click;
            _wizardUI.CancelButtonClicked += _cancelButton_Click;

            // Rows follow State and columns follow Event. For example, Next while choosing a file
            // runs CreateFile, the device reply while waiting for device selection runs
            // LoadSettings, Cancel during the load runs Cancel, and Next on the finished page runs
            // Close.
            _stateTable = new Action[,]
            {
                {CreateFile, Close, NoAction},
                {NoAction, Close, LoadSettings},
                {NoAction, Cancel, NoAction},
                {Close, NoAction, NoAction},
            };

            PromptForFile();
        }

        #region IDisposable Members

        public void Dispose()
        {
            DisposeLoadSettings();
            DisposeNetwork();
            if (_deviceSelector != null)
            {
                _deviceSelector.Dispose();
                _deviceSelector = null;
            }

            _wizardUI.NextButtonClicked -= _nextButton_Click;
            _wizardUI.CancelButtonClicked -= _cancelButton_Click;
            // The wizard UI is disposed here too, so Close ends the whole wizard.
            _wizardUI.Dispose();
        }

        private void DisposeNetwork()
        {
            if (_network != null)
            {
                _network = null;
            }

            if (_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= DeviceReconnecting;
                _session = null;
            }
        }

        private void DisposeLoadSettings()
        {
            if (_loadSettings != null)
            {
                _loadSettings.Dispose();
                _loadSettings = null;
            }
        }

        #endregion

        /// <summary>
        /// A reconnect is expected while LoadSettings is resetting the device, so it is ignored
        /// only in that case. The state test comes first, so _loadSettings is read only while a
        /// load is running.
        /// </summary>
        private void DeviceReconnecting(ISession session)
        {
            if (_currentState != State.WaitForLoadReply || !_loadSettings.IsResetting)
            {
                NotifyConnectionLost();
            }
        }

        private void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        private void NotifyConnectionLost()
        {
            DisposeNetwork();
            LoadFailed("Connection with the device was lost.  The device settings may need to be reloaded.");
        }

        /// <summary>
        /// The device-selection reply is dispatched through the table; only
        /// WaitForDeviceSelectResponse maps it to LoadSettings.
        /// </summary>
        private void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _network = network;
            _session = session;
            _session.Aborted += SessionAborted;
            _session.Reconnecting += DeviceReconnecting;
            _parameterDocument = parameterDocument;
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.SlMessageReply]);
        }

        private void PromptForFile()
        {
            _currentState = State.WaitForFileSelectResponse;
            _fileSelectionViewModel.FileFilter = "Device Settings (*.wset)|*.wset";
            _fileSelectionViewModel.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            _wizardUI.SwitchPanel(_fileSelectionViewWpfElementHost, "Settings File Selection", "Select the settings file to load.");
            _wizardUI.NextButtonEnabled = false;
            _fileSelectionViewModel.FileNameChanged += _fileSelectionViewModel_FileNameChanged;
        }

        /// <summary>
        /// When OpenSettingsFile returns null, the wizard stays on the file page with Next
        /// disabled. The FileNameChanged handler stays attached, so choosing another name enables
        /// Next again; it is detached only after a file opens.
        /// </summary>
        private void CreateFile()
        {
            _wizardUI.NextButtonEnabled = false;
            SettingsManagerService settingsManagerService = (SettingsManagerService)_serviceProvider.GetService(typeof(SettingsManagerService));
            _settingsFile = settingsManagerService.OpenSettingsFile(_wizardUI as Form, _fileSelectionViewModel.FileName);
            if (_settingsFile == null)
            {
                return;
            }
            _fileSelectionViewModel.FileNameChanged -= _fileSelectionViewModel_FileNameChanged;
            if (_fileSelectionViewModel.UseAsDefaultDirectory)
            {
                ApplicationProperties.Singleton.SettingsFileDirectory = Path.GetDirectoryName(_fileSelectionViewModel.FileName);
            }
            SelectDevice();
        }

        private void SelectDevice()
        {
            _currentState = State.WaitForDeviceSelectResponse;
            _deviceSelector = new DeviceSelector(_network, false, _wizardUI, _progressViewModel, _progressViewWpfElementHost, true, _serviceProvider, null, DeviceSelectionFinished, LoadFailed, _synchronizer);
        }

        private void Close()
        {
            Dispose();
        }

        private void LoadSettings()
        {
            _wizardUI.NextButtonEnabled = false;
            _currentState = State.WaitForLoadReply;
            _progressViewModel.Message = "Reading settings file...";
            _wizardUI.SwitchPanel(_progressViewWpfElementHost, "Loading Settings", "Please wait");
            _loadSettings = new LoadSettings(_settingsFile, _parameterDocument, _wizardUI, PromptForFinish, LoadFailed);
            _loadSettings.Start();
        }

        private void PromptForFinish()
        {
            DisplayFinishedStep("Device settings loaded successfully.", true);
        }

        /// <summary>
        /// LoadingStarted becomes true after the first setting is written, and in that case the
        /// message warns that the device may be only partly loaded.
        /// </summary>
        private void Cancel()
        {
            var message = "Settings loading cancelled.";
            if (_loadSettings.LoadingStarted)
            {
                message += "  The device settings were partially loaded and may not have been saved.";    
            }

            LoadFailed(message);
        }

        private void NoAction()
        {
        }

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

        /// <summary>
        /// The finally block re-enables Cancel and shows the ready state after every dispatch,
        /// including NoAction and failures; an exception becomes a failed finish page.
        /// </summary>
        private void DispatchEvent(Action methodDelegate)
        {
            try
            {
                methodDelegate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: " + methodDelegate.Method.Name, "Settings Loader");
                LoadFailed("An error occurred while loading settings.  The device settings may need to be reloaded.\n\n" + ex.Message);
            }
            finally
            {
                _wizardUI.CancelButtonEnabled = true;
                _wizardUI.ShowReadyState();
            }
        }

        private void LoadFailed(string message)
        {
            DisplayFinishedStep(message, false);
        }

        /// <summary>
        /// Moves to the last state and releases the load and the session. It then turns Next into a
        /// visible Close button and hides Cancel, so the only way out is Close through the state
        /// table.
        /// </summary>
        private void DisplayFinishedStep(string message, bool succeeded)
        {
            _currentState = State.WaitForUserFinishResponse;
            DisposeLoadSettings();
            DisposeNetwork();
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;
            _messageViewModel.MessageText = message;
            _messageViewModel.HideMessageButton();
            _messageViewModel.MessageImage = succeeded ? SystemIcons.Information : SystemIcons.Warning;
            _wizardUI.SwitchPanel(_messageViewWpfElementHost, "Finished", String.Empty);
        }
    }
}
