/*
 * Connects a NetworkSelectionPanel to a NetworkCollection. Nothing is built in the constructor;
 * when the view raises Load, the controller creates one properties panel and one icon per
 * supported network type, fills the list, and selects the entry named by the default com port
 * setting. On each selection change it looks up the panel by the selected network's runtime type,
 * swaps it into the view, and pushes the network's properties into it. It then raises
 * ConnectionAllowedChanged, and edits or device choices in the child panels raise that event
 * again. Dispose detaches the controller from the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;
using Obtanix.Tcp;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Communications
{
/// <summary>
/// Controller class for handling network selection panel UI events.
/// </summary>
internal class NetworkSelectionPanelController
{
    #region Public:
    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkSelectionPanelController(NetworkSelectionPanel networkSelectionPanel, NetworkCollection networks,
                                         bool loadingApplication)
    {
        this._networkSelectionPanel = networkSelectionPanel;
        // All setup waits for Load, so both dictionaries stay null until the view loads;
        // UpdateNetworkPanel checks for this.
        this._networkSelectionPanel.Load += this._networkSelectionPanel_Load; 

        this._loadingApplication = loadingApplication;
        this._networks = networks;
    }

    /// <summary>
    /// The argument is true when a connection may be started with the current selection and
    /// settings.
    /// </summary>
    public event Action<bool> ConnectionAllowedChanged;

    /// <summary>
    /// Dispose of the controller
    /// </summary>
    public void Dispose()
    {
        // The reference is cleared, so a second call does nothing.
        if (_networkSelectionPanel != null)
        {
            this._networkSelectionPanel.SelectedNetworkChanged -= this._networkSelectionPanel_SelectedNetworkChanged;
            this._networkSelectionPanel.Load -= this._networkSelectionPanel_Load;
            _networkSelectionPanel = null;
        }
    }

    /// <summary>
    /// Enables or disables the network properties panel and signals whether
    /// new connections are allowed.
    /// </summary>
    public bool AllowNewConnections
    {
        set
        {
            // The same value goes to the view and to listeners, whatever the selected network's
            // validity is.
            _networkSelectionPanel.NetworkPanelEnabled = value;
            SignalConnectionAllowedChanged(value);
        }
    }

    /// <summary>
    /// Enables or disables the network selection listview control.
    /// </summary>
    public bool NetworkSelectionEnabled
    {
            set { _networkSelectionPanel.NetworkSelectionEnabled = value; }
    }

    /// <summary>
    /// Gets the currently selected network or null if no network is selected.
    /// </summary>
    public INetwork SelectedNetwork
    {
        get
        {
            // Looks the network up by its display name, because the list items are the networks'
            // ToString() values.
            return _networkSelectionPanel.SelectedItem == null
                ? null
                : _networks[_networkSelectionPanel.SelectedItem];
        }
    }

    /// <summary>
    /// Tell the currently displayed network properties panel to update itself.
    /// </summary>
    public void UpdateNetworkPanel()
    {
        if (this._networkPanelMap == null || SelectedNetwork == null) return;

        // The lookup uses the exact runtime type, so only the four types registered in
        // InitializeNetworkPanels are found.
        INetworkPropertiesPanel panel = this._networkPanelMap[SelectedNetwork.GetType()];
        if (panel != null)
        {
            panel.UpdateNetworkProperties();
        }
    }
    #endregion

    #region Private:
    private void _networkSelectionPanel_Load(object sender, EventArgs e)
    {
        // Order matters: InitializeNetworkSelectionPanel reads the image map, and its selection
        // handler reads the panel map.
        InitializeNetworkPanels();
        InitializeNetworkImageMap();
        InitializeNetworkSelectionPanel();
    }

    private void InitializeNetworkSelectionPanel()
    {
        List<string> networkNames = new List<string>();
        ImageList networkIcons = new ImageList();
        networkIcons.ColorDepth = ColorDepth.Depth32Bit;

        foreach (INetwork network in this._networks)
        {
            // Icons are keyed by network name to match the item keys used by SetNetworkNames, and
            // a repeated name is not added twice.
            if (!networkIcons.Images.ContainsKey(network.ToString()))
            {
                networkIcons.Images.Add(network.ToString(), _networkImageMap[network.GetType()]);
            }

            networkNames.Add(network.ToString());
        }

        this._networkSelectionPanel.SetNetworkNames(networkNames, networkIcons);
        // The handler is subscribed after the list is filled, so the refill triggers nothing. It
        // is subscribed before the default is selected, so that first selection shows its panel
        // and signals.
        this._networkSelectionPanel.SelectedNetworkChanged += this._networkSelectionPanel_SelectedNetworkChanged;
        // The default com port setting is matched against network names. If nothing matches, no
        // entry is selected and no panel is shown.
        this._networkSelectionPanel.SelectDefaultNetwork(ApplicationProperties.Singleton.DefaultComPort);
    }

    private void InitializeNetworkImageMap()
    {
        // Keys are exact runtime types; a network of any other type makes the dictionary indexer
        // at the icon step throw.
        _networkImageMap = new Dictionary<Type, System.Drawing.Image>();
        _networkImageMap.Add(typeof(ServlinkSerialNetwork), Resources.Connect);
        _networkImageMap.Add(typeof(TcpNetwork), Resources.NetworkConnection);
        _networkImageMap.Add(typeof(TelephoneNetwork), Resources.Modem);
        _networkImageMap.Add(typeof(CanNetwork), Resources.CANOpenNetwork);
    }

    private void InitializeNetworkPanels()
    {
        // Only the TCP and CAN panels report device selection; the serial and telephone panels
        // report only property edits.
        MultiDeviceNetworkPanel tcpPanel = new MultiDeviceNetworkPanel();
        tcpPanel.DeviceSelectionChanged += new Action<System.Collections.Specialized.StringCollection>(NetworkPanel_DeviceSelectionChanged);
        tcpPanel.NetworkPropertyChanged += this.NetworkPanel_PropertyChanged;

        SerialNetworkPanel serialPanel = new SerialNetworkPanel();
        serialPanel.NetworkPropertyChanged += this.NetworkPanel_PropertyChanged;

        CanNetworkPanel canPanel = new CanNetworkPanel();
        canPanel.NetworkPropertyChanged += this.NetworkPanel_PropertyChanged;
        canPanel.DeviceSelectionChanged += new Action<System.Collections.Specialized.StringCollection>(NetworkPanel_DeviceSelectionChanged);

        TelephoneNetworkPanel telephonePanel = new TelephoneNetworkPanel();
        telephonePanel.NetworkPropertyChanged += this.NetworkPanel_PropertyChanged;

        this._networkPanelMap = new Dictionary<Type, INetworkPropertiesPanel>();
        this._networkPanelMap.Add(typeof(ServlinkSerialNetwork), serialPanel);
        this._networkPanelMap.Add(typeof(TcpNetwork), tcpPanel);
        this._networkPanelMap.Add(typeof(TelephoneNetwork), telephonePanel);
        this._networkPanelMap.Add(typeof(CanNetwork), canPanel);
    }

    void NetworkPanel_DeviceSelectionChanged(System.Collections.Specialized.StringCollection deviceIdsSelected)
    {
        // Connecting is allowed only with at least one device selected and a network that can
        // connect. For example, zero devices gives false even when the properties are valid, and
        // validity itself is not checked here.
        SignalConnectionAllowedChanged(deviceIdsSelected.Count > 0 && SelectedNetwork.CanConnect);
    }

    private void NetworkPanel_PropertyChanged()
    {
        // A property edit checks only validity; CanConnect is not part of this result.
        SignalConnectionAllowedChanged(SelectedNetwork.Properties.AreValid);
    }

    private void _networkSelectionPanel_SelectedNetworkChanged()
    {
        // The selection is null when the list is cleared, e.g. while SetNetworkNames refills it.
        if (SelectedNetwork == null)
        {
            this._networkSelectionPanel.SwitchNetworkPanel(null);
            SignalConnectionAllowedChanged(false);
            return;
        }

        INetworkPropertiesPanel networkPanel = this._networkPanelMap[SelectedNetwork.GetType()];

        // One panel instance serves every network of a type, so it is swapped only when the type
        // changes, while properties are pushed again on every change.
        if (networkPanel != this._networkSelectionPanel.NetworkPanel)
        {
            this._networkSelectionPanel.SwitchNetworkPanel((Control)networkPanel);
        }
        
        if(networkPanel != null)
        {
            // A network that cannot connect still has its properties shown, but its panel is
            // disabled.
            networkPanel.SetNetworkProperties(SelectedNetwork.Properties, _loadingApplication);
            ((Control)networkPanel).Enabled = SelectedNetwork.CanConnect;
        }

        bool allowConnection = SelectedNetwork.CanConnect && SelectedNetwork.Properties.AreValid;
        SignalConnectionAllowedChanged(allowConnection);
    }

    /// <summary>
    /// Listeners are called synchronously, and repeated equal values are not filtered out.
    /// </summary>
    private void SignalConnectionAllowedChanged(bool allowConnection)
    {
        if(ConnectionAllowedChanged != null)
        {
            ConnectionAllowedChanged(allowConnection);
        }
    }


    #region Fields

    private readonly NetworkCollection _networks;
    private NetworkSelectionPanel _networkSelectionPanel;
    /// <summary>
    /// Stays null until the view's Load; maps each network runtime type to the single panel shared
    /// by all networks of that type.
    /// </summary>
    private Dictionary<Type, INetworkPropertiesPanel> _networkPanelMap;
    private Dictionary<Type, System.Drawing.Image> _networkImageMap;
    /// <summary>
    /// Passed through unchanged to every SetNetworkProperties call.
    /// </summary>
    private bool _loadingApplication;
    #endregion
    #endregion
}
}
