/*
 * Drives the device-connection part of a wizard by answering the requests a DeviceBuilder raises
 * and showing the matching wizard panel for each. The builder asks in turn for a network, a SID
 * document, a device choice, a security login or connection credentials. Each handler shows a
 * panel and later feeds the user's answer back through the builder's ContinueWith methods. The
 * Next button handler decides what to continue with by checking which panel is current. Network
 * status events keep the network-selection panel's enabled state in step with the selected
 * network.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.WpfUtility;
using ISession = Obtanix.DataAccess.ISession;

namespace Obtanix.ToolKit.Wizard
{
    public class DeviceSelector :
        IDisposable
    {
        /// <summary>
        /// Progress view shown while connecting, reused for the first connection and for
        /// reconnects.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        private ElementHost _progressViewWpfElementHost;
        private IWizardUI _wizardUI;
        /// <summary>
        /// Built anew by InitializeDeviceSelectionView; NextButtonClicked and RequestToSelectDevice
        /// compare the current wizard panel against it by reference.
        /// </summary>
        private ElementHost _deviceSelectionViewWpfElementHost;
        private SidNotFoundViewModel _sidNotFoundViewModel;
        private NetworkSelectionPanel _networkSelectionPanel;
        private NetworkSelectionPanelController _networkSelectionPanelController;

        private readonly ISynchronizeInvoke _synchronizer;
        private readonly bool _loadingApplication;
        private readonly DeviceBuilder _deviceBuilder;
        private readonly IServiceProvider _serviceProvider;
        private readonly System.Collections.ObjectModel.ObservableCollection<DeviceViewModel> _deviceViewModels;
        private readonly Func<AccountBasedSecurityCredentials> _securityCredentialsProvider;
        /// <summary>
        /// Networks handed over by the builder's network-selection request; this object subscribes
        /// to their status events and disposes them in Dispose.
        /// </summary>
        private NetworkCollection _networks;
        /// <summary>
        /// Remembers the one secure device whose credentials were requested, so a second, different
        /// secure device can be refused.
        /// </summary>
        private PreconnectionSecurityLogin _preconnectionSecurityLogin;
        private Action<string> _failed;
        /// <summary>
        /// Cached so that a network-selection controller created later starts with the latest
        /// value.
        /// </summary>
        private bool _networkSelectionEnabled = true;

        public DeviceSelector(
            INetwork network,
            bool loadingApplication,
            IWizardUI wizardUI,
            ProgressViewModel progressViewModel,
            ElementHost elementHost,
            bool provideParameters,
            System.IServiceProvider serviceProvider,
            Func<AccountBasedSecurityCredentials> securityCredentialsProvider,
            DeviceBuilder.DeviceBuilderFinishedDelegate finished,
            Action<string> failed,
            ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _progressViewModel = progressViewModel;
            _progressViewWpfElementHost = elementHost;

            _loadingApplication = loadingApplication;
            _serviceProvider = serviceProvider;
            _securityCredentialsProvider = securityCredentialsProvider;
            _failed = failed;
            _synchronizer = synchronizer;

            // Subscribed before the builder exists, so every Next press reaches NextButtonClicked,
            // which checks the current panel itself.
            _wizardUI.NextButtonClicked += NextButtonClicked;

            _deviceBuilder = new DeviceBuilder(
                network,
                provideParameters,
                finished,
                failed,
                _serviceProvider,
                synchronizer);
            _deviceViewModels = new System.Collections.ObjectModel.ObservableCollection<DeviceViewModel>();

            // All request handlers are attached before Build is called, so any request the builder
            // raises, even during Build, already has a handler.
            _deviceBuilder.RequestForNetworkSelection += RequestForNetworkSelection;
            _deviceBuilder.RequestForSidDocument += RequestForSidDocument;
            _deviceBuilder.RequestToSelectDevice += RequestToSelectDevice;
            _deviceBuilder.DeviceReconnecting += DeviceReconnecting;
            _deviceBuilder.RequestForSecurityLogin += RequestForSecurityLogin;
            _deviceBuilder.CredentialsRequested += GetConnectionCredentials;
            _deviceBuilder.Build();
        }
        
        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;

            // Networks are unsubscribed before they are disposed, so a status change raised while
            // disposing doesn't reach this object.
            if (_networks != null)
            {
                foreach (INetwork network in _networks)
                {
                    network.StatusChanged -= NetworkStatusChanged;
                    network.Dispose();
                }
                _networks = null;
            }

            _deviceBuilder.Dispose();

            // Device view models are disposed along with the builder whose sessions they show.
            ClearDeviceViewModels();
            _deviceSelectionViewWpfElementHost = null;

            if (_networkSelectionPanelController != null)
            {
                _networkSelectionPanelController.ConnectionAllowedChanged -= _networkSelectionPanelController_ConnectionAllowedChanged;
                _networkSelectionPanelController.Dispose();
                _networkSelectionPanelController = null;
            }

            if (_networkSelectionPanel != null)
            {
                _networkSelectionPanel.Dispose();
                _networkSelectionPanel = null;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<DeviceViewModel> DeviceViewModels { get { return _deviceViewModels; } }

        /// <summary>
        /// Clears the remembered network id, which NextButtonClicked sets when a device is chosen.
        /// </summary>
        public void ClearPreviouslyUsedDeviceNetworkId()
        {
            _deviceBuilder.PreviouslyUsedDeviceNetworkId = null;
        }

        private void ShowError(string message)
        {
            _wizardUI.ShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void NextButtonClicked(object sender, EventArgs e)
        {
            // Decides the action by which panel is on screen: on the network panel, Next starts a
            // connection on the chosen network; on the device panel, it continues with the chosen
            // device.
            if (ReferenceEquals(_wizardUI.CurrentPanel, _networkSelectionPanel))
            {
                // Network selected.
                _wizardUI.NextButtonEnabled = false;
                _progressViewModel.HeaderMessage = "Connecting on " + _networkSelectionPanelController.SelectedNetwork + ".";
                _wizardUI.SwitchPanel(_progressViewWpfElementHost, "Connecting", "Connecting to device.");
                _progressViewModel.Message = "Connecting...";
                _deviceBuilder.ContinueWithNetwork(_networkSelectionPanelController.SelectedNetwork);
            }
            else if (ReferenceEquals(_wizardUI.CurrentPanel, _deviceSelectionViewWpfElementHost))
            {
                var session = GetSelectedDeviceSession();
                // Store the network used to connect to the device in case we are reconnecting.
                _deviceBuilder.PreviouslyUsedDeviceNetworkId = session.DeviceNetworkId;
                DeviceSelected(new DeviceBinding(session, null));
            }
        }

        /// <summary>
        /// Shows the network-selection panel with Next disabled; Next is enabled later through
        /// ConnectionAllowedChanged once the controller allows a connection.
        /// </summary>
        private void RequestForNetworkSelection(NetworkCollection networks)
        {
            _networks = networks;

            foreach (INetwork network in _networks)
            {
                network.StatusChanged += NetworkStatusChanged;
            }

            _wizardUI.NextButtonEnabled = false;
            _wizardUI.CancelButtonEnabled = true;
            InitializeNetworkSelectionPanel();
            _wizardUI.SwitchPanel(_networkSelectionPanel, "Network Selection", "Select the network to connect with.");
            _wizardUI.ShowReadyState();
        }

        private void InitializeNetworkSelectionPanel()
        {
            _networkSelectionPanel = new NetworkSelectionPanel();
            // A new panel and controller are built on every request, and the cached
            // NetworkSelectionEnabled value is applied to them.
            _networkSelectionPanelController = new NetworkSelectionPanelController(_networkSelectionPanel, _networks, _loadingApplication);
            _networkSelectionPanelController.ConnectionAllowedChanged += _networkSelectionPanelController_ConnectionAllowedChanged;
            _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
        }

        /// <summary>
        /// Ignored unless the network panel is on screen, so a late event can't enable Next on
        /// another panel.
        /// </summary>
        private void _networkSelectionPanelController_ConnectionAllowedChanged(bool allowConnection)
        {
            if (ReferenceEquals(_wizardUI.CurrentPanel, _networkSelectionPanel))
                _wizardUI.NextButtonEnabled = allowConnection;
        }

        /// <summary>
        /// Only one secure device may be logged into per run. A second request for the same session
        /// identifier prompts again with a new login. A request for a different identifier calls
        /// the failure callback instead of prompting.
        /// </summary>
        private void GetConnectionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialSupplied)
        {
            if (_preconnectionSecurityLogin != null && 
                _preconnectionSecurityLogin.DeviceId != session.Identifier)
            {
                _failed("Cannot connect to multiple secure devices. Try again and only select one device to connect to.");
            }
            else
            {
                _preconnectionSecurityLogin = new PreconnectionSecurityLogin(session.Identifier, _wizardUI, credentialSupplied);
                _preconnectionSecurityLogin.PromptForCredentials();
            }
        }

        private void RequestForSidDocument(ISession session)
        {
            // The view model calls SidSelectionPanelSidSelected once a SID document is chosen,
            // which hands it back to the builder.
            _sidNotFoundViewModel = new SidNotFoundViewModel(session.ApplicationId, _serviceProvider, SidSelectionPanelSidSelected);
            _wizardUI.SwitchPanel(
                new ElementHost(new SidSelectionView(), _sidNotFoundViewModel),
                "SID File Selection", "Select the SID file to use.");
            // Next stays disabled here, because moving on happens through the view model's
            // callback rather than through the Next button.
            _wizardUI.NextButtonEnabled = false;
        }

        private void SidSelectionPanelSidSelected()
        {
            _deviceBuilder.ContinueWithSidDocument(_sidNotFoundViewModel.SidDocument);
        }

        private void RequestToSelectDevice(INetwork network)
        {
            // If the device panel is already showing, new sessions are merged in place; otherwise
            // the list is rebuilt and the panel is switched to.
            if (ReferenceEquals(_wizardUI.CurrentPanel, _deviceSelectionViewWpfElementHost))
            {
                UpdateDevices(network.Sessions);
            }
            else
            {
                InitializeDeviceSelectionView(network.Sessions, DeviceSelectionChanged, DeviceDoubleClicked);
                _wizardUI.SwitchPanel(_deviceSelectionViewWpfElementHost, "Select Device", "Select the device to work with and press Next.");
            }
        }

        /// <summary>
        /// Adds only the sessions that are not already listed, matched by reference, and removes
        /// none. For example, with A and B listed and sessions A, B, C passed in, only C is added.
        /// </summary>
        private void UpdateDevices(ISession[] sessions)
        {
            foreach (var session in sessions)
            {
                if (DeviceViewModels.FirstOrDefault(viewModel => ReferenceEquals(viewModel.Session, session)) == null)
                {
                    DeviceViewModels.Add(new DeviceViewModel(session, DeviceSelectionChanged, DeviceDoubleClicked));
                }
            }
        }

        private void DeviceSelectionChanged()
        {
            var selectedSession = GetSelectedDeviceSession();
            // Next is allowed only for a selected session that is connected; with nothing selected
            // it is disabled.
            _wizardUI.NextButtonEnabled = selectedSession != null && selectedSession.IsConnected;
        }

        /// <summary>
        /// A double click acts as a Next press, so it follows the same panel check in
        /// NextButtonClicked.
        /// </summary>
        private void DeviceDoubleClicked()
        {
            _wizardUI.NextButtonPerformClick();
        }

        private void DeviceSelected(DeviceBinding binding)
        {
            _deviceBuilder.ContinueWithDevice(binding);
        }

        /// <summary>
        /// Returns the first selected view model's session, or null when none is selected.
        /// </summary>
        private ISession GetSelectedDeviceSession()
        {
            var selectedViewModel = DeviceViewModels.FirstOrDefault(viewModel => viewModel.IsSelected);

            if (selectedViewModel == null)
            {
                return null;
            }

            return selectedViewModel.Session;
        }

        /// <summary>
        /// Shows the same progress panel as a user-started connection, with the network's text in
        /// the header.
        /// </summary>
        private void DeviceReconnecting(INetwork network)
        {
            _progressViewModel.HeaderMessage = "Connecting on " + network + ".";
            _wizardUI.SwitchPanel(_progressViewWpfElementHost, "Connecting", "Connecting to device.");
            _progressViewModel.Message = "Connecting...";
        }

        private void RequestForSecurityLogin(Device device)
        {
            // Logs in automatically only when a credentials provider was given, the session uses
            // account-based security and the provider returns credentials. In any other case the
            // interactive login is shown. Both paths continue through ContinueWithSecurity.
            if (_securityCredentialsProvider != null &&
                device.Session.Security is AccountBasedSecurity)
            {
                var credentials = _securityCredentialsProvider();
                if (credentials != null)
                {
                    device.Security.LogIn(new AccountBasedSecurityLoginOperation(device.Session, credentials), _deviceBuilder.ContinueWithSecurity, _failed);
                    return;
                }
            }
            var login = new SecurityLogin(device, _wizardUI, _deviceBuilder.ContinueWithSecurity);
            login.BeginLogIn();
        }

        private void NetworkStatusChanged(INetwork network)
        {
            // Reacts only to the network currently selected in the panel. Selection stays enabled
            // only while that network can connect and has no sessions. For example, a connectable
            // network with two sessions disables selection but still allows new connections.
            if (_networkSelectionPanelController != null && ReferenceEquals(network, _networkSelectionPanelController.SelectedNetwork)) 
            {
                NetworkSelectionEnabled = network.CanConnect && network.Sessions.Length == 0;
                _networkSelectionPanelController.AllowNewConnections = network.CanConnect;
            }
        }

        private bool NetworkSelectionEnabled
        {
            get { return _networkSelectionEnabled; }
            // Stores the value even when no controller exists yet, so
            // InitializeNetworkSelectionPanel can apply it later.
            set
            {
                _networkSelectionEnabled = value;
                if (_networkSelectionPanelController != null)
                {
                    _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
                }
            }
        }

        /// <summary>
        /// Each view model is disposed before the list is emptied.
        /// </summary>
        private void ClearDeviceViewModels()
        {
            foreach (DeviceViewModel deviceViewModel in DeviceViewModels)
            {
                deviceViewModel.Dispose();
            }
            DeviceViewModels.Clear();
        }

        /// <summary>
        /// Replaces the whole list and selects the first device, if there is one, so a choice is
        /// already made when the panel opens.
        /// </summary>
        private void InitializeDeviceSelectionView(ISession[] sessions, Action deviceSelected, Action deviceDoubleClicked)
        {
            ClearDeviceViewModels();

            foreach (var session in sessions)
            {
                DeviceViewModels.Add(new DeviceViewModel(session, deviceSelected, deviceDoubleClicked));
            }

            if (DeviceViewModels.Count > 0)
            {
                DeviceViewModels[0].IsSelected = true;
            }

            // The view is bound to this object, which makes DeviceViewModels visible to it.
            _deviceSelectionViewWpfElementHost = new ElementHost(new DeviceSelectionView(), this);
        }
    }
}
