/*
 * Runs the network selection step of a wizard. The constructor creates the available networks,
 * shows a NetworkSelectionPanel driven by its controller, and keeps Next disabled until the
 * controller reports that a connection is allowed. A Next click hands the selected network to the
 * finished callback and then unsubscribes. Status changes of the selected network decide whether
 * the selection can still change and whether new connections are allowed. Dispose detaches every
 * handler and disposes the networks, the controller and the panel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Servlink.Serial;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKit.Wizard
{
    public class NetworkSelector : IDisposable
    {
        private IWizardUI _wizardUI;

        private NetworkSelectionPanel _networkSelectionPanel;
        private NetworkSelectionPanelController _networkSelectionPanelController;

        private readonly System.ComponentModel.ISynchronizeInvoke _synchronizer;

        /// <summary>
        /// Passed on to the panel controller when it is created.
        /// </summary>
        private bool _loadingApplication;
        private readonly IServiceProvider _serviceProvider;
        private NetworkCollection _networks;
        private Action<INetwork> _finished;
        private Action<string> _failed;

        /// <summary>
        /// Kept here so that a value set before the controller exists is applied when the
        /// controller is created.
        /// </summary>
        private bool _networkSelectionEnabled = true;

        public NetworkSelector(INetwork network, bool loadingApplication, IWizardUI wizardUI, bool provideParameters,
            IServiceProvider serviceProvider, Action<INetwork> finished, Action<string> failed,
            System.ComponentModel.ISynchronizeInvoke synchronizer)
        {
            _wizardUI = wizardUI;
            _loadingApplication = loadingApplication;
            _serviceProvider = serviceProvider;
            _finished = finished;
            _failed = failed;
            _synchronizer = synchronizer;

            // Subscribed before SelectNetwork switches to the panel, so no Next click on this page
            // can be missed.
            _wizardUI.NextButtonClicked += NextButtonClicked;

            SelectNetwork();
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;

            if (_networks != null)
            {
                // The handler is removed before each network is disposed, so any status event
                // raised during disposal is not handled here.
                foreach (INetwork network in _networks)
                {
                    network.StatusChanged -= NetworkStatusChanged;
                    network.Dispose();
                }
                // Setting these to null makes a repeated Dispose call skip the blocks it has
                // already handled.
                _networks = null;
            }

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

        private void ShowError(string message)
        {
            _wizardUI.ShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void NextButtonClicked(object sender, EventArgs e)
        {
            // Next is disabled and the handler removed before the callback runs, so a second click
            // cannot call _finished again.
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.NextButtonClicked -= NextButtonClicked;

            _finished(_networkSelectionPanelController.SelectedNetwork);
        }

        private void SelectNetwork()
        {
            // The shared serial client is fetched from the provider and cast to its type. A null
            // service passes through, while a service of another type throws InvalidCastException.
            _networks = NetworkCollection.CreateNetworks(_synchronizer,
                (SharedSerialClient)_serviceProvider.GetService(typeof(SharedSerialClient)),
                _serviceProvider);
            foreach (var network in _networks)
            {
                network.StatusChanged += NetworkStatusChanged;
            }

            // Next starts disabled, and only ConnectionAllowedChanged turns it on again.
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.CancelButtonEnabled = true;

            InitializeNetworkSelectionPanel();
            // The panel must be initialized first, because SwitchPanel shows that same instance.
            _wizardUI.SwitchPanel(_networkSelectionPanel, "Network Selection", "Select the network to connect with.");
            _wizardUI.ShowReadyState();
        }

        private void InitializeNetworkSelectionPanel()
        {
            _networkSelectionPanel = new NetworkSelectionPanel();
            _networkSelectionPanelController = new NetworkSelectionPanelController(_networkSelectionPanel, _networks,
                _loadingApplication);
            _networkSelectionPanelController.ConnectionAllowedChanged += _networkSelectionPanelController_ConnectionAllowedChanged;
            _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
        }

        private void _networkSelectionPanelController_ConnectionAllowedChanged(bool allowConnection)
        {
            // Events are ignored while another panel is shown, so this controller cannot toggle
            // Next on later wizard pages.
            if (_wizardUI.CurrentPanel == _networkSelectionPanel)
                _wizardUI.NextButtonEnabled = allowConnection;
        }

        private void NetworkStatusChanged(INetwork network)
        {
            // Only the selected network counts, and the null check skips events once the
            // controller has been released by Dispose.
            if (_networkSelectionPanelController != null && (network == _networkSelectionPanelController.SelectedNetwork))
            {
                // Selection is locked while the network cannot connect or has any session. For
                // example, CanConnect true with one open session disables selection but still
                // allows new connections.
                NetworkSelectionEnabled = network.CanConnect && network.Sessions.Length == 0;
                _networkSelectionPanelController.AllowNewConnections = network.CanConnect;
            }
        }

        private bool NetworkSelectionEnabled
        {
            get { return _networkSelectionEnabled; }
            set
            {
                // The value is stored even with no controller, and InitializeNetworkSelectionPanel
                // applies it later.
                _networkSelectionEnabled = value;
                if (_networkSelectionPanelController != null)
                {
                    _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
                }
            }
        }
    }
}
