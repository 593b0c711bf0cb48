/*
 * Hosts a Windows Forms ConnectionPanel inside WPF and exposes a bindable Networks property.
 * Assigning Networks builds a NetworkSelectionPanelController over the panel's network selection
 * area. That controller's ConnectionAllowedChanged event turns the panel's connect button on or
 * off. When the panel raises a connection request, the routed Command runs with the controller's
 * selected network. NetworkSelectionEnabled is stored in a field, so it can be set either before
 * or after Networks.
 */
namespace Obtanix.ToolKit.Communications
{
  using DataAccess;
  using System.Windows;
  using System.Windows.Forms;
  using System.Windows.Input;
  using Obtanix.ToolKit.WpfUtility;

  public class ConnectionPanelAdapter : FixedWindowsFormsHost
  {
    /// <summary>
    /// Every change to Networks, including one made through a binding, runs
    /// NetworksPropertyChanged, which builds a new controller.
    /// </summary>
    public static readonly DependencyProperty NetworksProperty = DependencyProperty.Register(
      "Networks",
      typeof(NetworkCollection),
      typeof(ConnectionPanelAdapter),
      new PropertyMetadata(NetworksPropertyChanged));

    private readonly ConnectionPanel _connectionPanel;

    /// <summary>
    /// Defaults to true. The stored value is copied into the controller when that controller is
    /// created, so a setting made before Networks is assigned is not lost.
    /// </summary>
    private bool _networkSelectionEnabled = true;

    private NetworkSelectionPanelController _networkSelectionPanelController;

    public ConnectionPanelAdapter()
    {
      _connectionPanel = new ConnectionPanel();

      //subscribe to the connection requested event
      _connectionPanel.DeviceConnectionRequested += DeviceConnectionRequested;

      Loaded += ConnectionPanelAdapter_Loaded;

      //set the hosted item in the host
      this.Child = _connectionPanel;

      //set the designed width/height
      this.Width = _connectionPanel.Width;
      this.Height = _connectionPanel.Height;
      // Width and Height come from the hosted panel's designed size.
      this.Padding = new Thickness(5);
    }

    private void ConnectionPanelAdapter_Loaded(object sender, RoutedEventArgs e)
    {
      // The controller exists only after Networks has been set, so loading before then skips the
      // panel refresh.
      if (_networkSelectionPanelController != null)
      {
        //changing the visibility of the panel and switching the selected network
        _networkSelectionPanelController.UpdateNetworkPanel();
      }
    }

    public RoutedCommand Command { get; set; }

    public bool NetworkSelectionEnabled
    {
      get
      {
        return _networkSelectionEnabled;
      }
      set
      {
        _networkSelectionEnabled = value;

        //show/hide the network panel if the controller exists
        if (_networkSelectionPanelController != null)
        {
          _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
        }
      }
    }

    private static void NetworksPropertyChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      var controlAdapter = (ConnectionPanelAdapter)d;

      controlAdapter.CreateNetworkSelectioncontroller((NetworkCollection)e.NewValue);
    }

    //this is acts like a normal property, but is also a dependency property (and can be bound to, e.g. using
    //MVVM without any code behind)
    public NetworkCollection Networks
    {
      get { return (NetworkCollection)GetValue(NetworksProperty); }
      set { SetValue(NetworksProperty, value); }
    }

    private void CreateNetworkSelectioncontroller(NetworkCollection networks)
    {
      _networkSelectionPanelController = new NetworkSelectionPanelController(
        _connectionPanel.NetworkSelectionPanel,
        networks,
        false);

      _networkSelectionPanelController.ConnectionAllowedChanged += _networkSelectionPanelController_ConnectionAllowedChanged;

      // Applies any NetworkSelectionEnabled value that was set before this controller existed.
      _networkSelectionPanelController.NetworkSelectionEnabled = _networkSelectionEnabled;
    }

    private void DeviceConnectionRequested()
    {
      if (Command != null)
      {
        // The command parameter is the network selected when the request arrives. This relies on
        // Networks having been set, because the controller is created only then.
        Command.Execute(_networkSelectionPanelController.SelectedNetwork, this);
      }
    }

    private void _networkSelectionPanelController_ConnectionAllowedChanged(bool allowConnection)
    {
      // Skips the update once the hosted panel has been disposed, since the controller can still
      // raise this event afterwards.
      if (_connectionPanel != null && (!_connectionPanel.IsDisposed))
      {
        _connectionPanel.ConnectButtonEnabled = allowConnection;
      }
    }
  }
}
