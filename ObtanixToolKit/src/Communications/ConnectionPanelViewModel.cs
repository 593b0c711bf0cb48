/*
 * Wraps a NetworkSelectionViewModel built from the given networks. It records the last value that
 * view model reports through ConnectionAllowedChanged, and CanConnect returns that value. Connect
 * raises DeviceConnectionRequested with the currently selected network. UseDefaultPort reads and
 * writes the shared ApplicationProperties singleton, and only changes to that property are passed
 * on as PropertyChanged. Dispose detaches this instance from the singleton's event, which would
 * otherwise keep referencing it.
 */
namespace Obtanix.ToolKit.Communications
{
  using DataAccess;
  using System;
  using System.ComponentModel;
  using System.Linq.Expressions;
  using Obtanix.ToolKit.Tool;

  public class ConnectionPanelViewModel : IDisposable, INotifyPropertyChanged
  {
    /// <summary>
    /// Starts false, so CanConnect returns false until the selection view model first reports a
    /// change.
    /// </summary>
    private bool _connectionAllowed;

    private NetworkSelectionViewModel _networkSelectionViewModel;

    public event Action<INetwork> DeviceConnectionRequested;

    public event PropertyChangedEventHandler PropertyChanged;

    public ConnectionPanelViewModel(NetworkCollection networks)
    {
      NetworkSelectionViewModel = new NetworkSelectionViewModel(networks, false, true);
      NetworkSelectionViewModel.ConnectionAllowedChanged += NetworkSelectionViewModel_ConnectionAllowedChanged;
      ApplicationProperties.Singleton.PropertyChanged += ApplicationPropertyChanged;
    }

    public void Dispose()
    {
      // This runs on every call, so a second Dispose only removes a handler that is already gone.
      ApplicationProperties.Singleton.PropertyChanged -= ApplicationPropertyChanged;

      if (NetworkSelectionViewModel != null)
      {
        //unsubscribe from the connection allowed event
        NetworkSelectionViewModel.ConnectionAllowedChanged -= NetworkSelectionViewModel_ConnectionAllowedChanged;

        NetworkSelectionViewModel.Dispose();

        // Setting this to null raises PropertyChanged, and it makes a later Dispose skip this
        // block.
        NetworkSelectionViewModel = null;
      }
    }

    public NetworkSelectionViewModel NetworkSelectionViewModel
    {
      get
      {
        return _networkSelectionViewModel;
      }

      private set
      {
        _networkSelectionViewModel = value;
        SignalPropertyChanged(() => NetworkSelectionViewModel);
      }
    }

    public bool UseDefaultPort
    {
      get
      {
        return ApplicationProperties.Singleton.UseDefaultPort;
      }

      set
      {
        ApplicationProperties.Singleton.UseDefaultPort = value;
      }
    }

    public bool CanConnect()
    {
      return _connectionAllowed;
    }

    public void Connect()
    {
      if (DeviceConnectionRequested != null)
      {
        // Does nothing when no handler is attached.
        DeviceConnectionRequested(NetworkSelectionViewModel.SelectedNetwork);
      }
    }

    private void NetworkSelectionViewModel_ConnectionAllowedChanged(bool allowConnection)
    {
      _connectionAllowed = allowConnection;
    }

    private void ApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only changes to UseDefaultPort are forwarded; all other singleton properties are ignored.
      if (e.PropertyName.Equals("UseDefaultPort"))
      {
        SignalPropertyChanged(() => UseDefaultPort);
      }
    }

    private void SignalPropertyChanged(Expression<Func<object>> property)
    {
      // Without subscribers, no notification is raised.
      if (PropertyChanged != null)
      {
        PropertyChanged.Notify(property);
      }
    }
  }
}
