using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Communications
{
  using DataAccess;
  using DataAccess.Security;
  using Servlink;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Windows.Input;
  using Tool;
  using Tcp;
  using ISession = Obtanix.DataAccess.ISession;

  /// <summary>
  /// Keeps one SessionListItem per open session across all networks, gives each its list of
  /// designed device applications to bind, and reports through CommunicationStatusChanged whether
  /// every session is connected and bound.
  /// </summary>
  public class CurrentCommunicationsPanelViewModel : INotifyPropertyChanged
  {
    public event Action<bool> CommunicationStatusChanged;

    public event Action<ISession[]> DeviceDisconnectionRequested;

    private List<DesignedDeviceApplication> _designedDeviceApplications;
    private OnlineView _onlineView;
    private BindingCache _bindingCache;
    private readonly ToolController _toolController;
    private readonly ISynchronizeInvoke _synchronizingObject;
    private readonly IServiceProvider _serviceProvider;
    private readonly IUserInteraction _userInteraction;
    private readonly NetworkCollection _networks;

    //This is used to hold Sessions who have already been prompted to enter login information, so that
    //they are not prompted multiple times.
    private List<ISession> _loginPromptedSessions = new List<ISession>();

    public CurrentCommunicationsPanelViewModel(
      NetworkCollection networks,
      BindingCache bindingCache,
      IServiceProvider serviceProvider,
      IUserInteraction userInteraction,
      ISynchronizeInvoke synchronizingObject,
      ToolController toolController)
    {
      //create a new SessionListItems collection
      SessionListItems = new ObservableCollection<SessionListItem>();

      _bindingCache = bindingCache;
      _networks = networks;
      _serviceProvider = serviceProvider;
      _userInteraction = userInteraction;
      this._synchronizingObject = synchronizingObject;
      this._toolController = toolController;

      //subscribe to the device binding event
      _toolController.DeviceBindingChanged += DeviceBindingChanged;

      //subscribe to the events that the network raises
      SubscribeNetworkEvents();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<SessionListItem> SessionListItems { get; private set; }

    public IList<SessionListItem> SelectedSessions
    {
      get
      {
        return this.SessionListItems.Where(sessionItem => sessionItem.IsSelected).ToList();
      }
    }

    public BindingCache BindingCache
    {
      set
      {
        _bindingCache = value;
      }
    }

    private ISession SelectedSession
    {
      get
      {
        // Needs at least one selected item or indexing throws. The Can checks and
        // ShowChangePassword test the count first, and the action methods rely on those gates.
        // Each read filters the whole list again.
        return SelectedSessions[0].Session;
      }
    }

    #region Change Password

    //This property is bound to the Change Password button's visibility.  Although the Change Password function is enabled or
    //disabled by the CanChangePassword function, the button shouldn't be shown if it is not available.  Returns true if there is
    //1 session selected, and the session, its security type, and the network are correct for changing the password.
    public bool ShowChangePassword
    {
      get
      {
        // The count check comes first, so SelectedSession is only read when exactly one item is
        // selected.
        return this.SelectedSessions.Count == 1 &&
          this.SelectedSession.Security is AccountBasedSecurity &&
          _networks.NetworkThatOwns(this.SelectedSession) is TcpNetwork;
      }
    }

    //Returns true if the SelectedSession is not null, and is both Logged In and has the correct security type and proper network
    //connection to allow a LoggedIn user to attempt to change his password.  If true, the Change Password button is activated.
    public bool CanChangePassword()
    {
      return this.SelectionAllowsLoginLogout &&
        this.SelectedSession.Security is AccountBasedSecurity &&
        this.SelectedSession.Security.IsLoggedInWithCredentials &&
        _networks.NetworkThatOwns(this.SelectedSession) is TcpNetwork;
    }

    //Change Password brings up the Change Password window.  Since the window itself is only
    //called in control, and proper diagnostics are difficult to perform, it will be left out of unit test coverage.
    public void ChangePassword()
    {
      // The cast holds only because CanChangePassword requires AccountBasedSecurity.
      var accountBasedSecurity = (AccountBasedSecurity)this.SelectedSession.Security;
      _toolController.ChangePassword(this.SelectedSession, accountBasedSecurity);
    }

    #endregion

    #region Disconnect

    //Disconnect currently connected sessions
    public void DisconnectSessions()
    {
      //if there aren't any session
      if (SessionListItems.Count == 0)
      {
        //nothing to do
        return;
      }

      //if there is an event handler registered for device disconnect
      if (DeviceDisconnectionRequested != null)
      {
        //signal the event with the list of sessions to disconnect
        DeviceDisconnectionRequested(SessionListItems.Select(item => item.Session).ToArray());
      }
    }

    //returns true if there are any sessions
    public bool CanDisconnectSessions()
    {
      return SessionListItems.Count > 0;
    }

    #endregion

    #region Login / Logout

    //This is called when the LogIn button is pressed, and calls the logical LogIn operation in the Tool Model.
    public void Login()
    {
      _toolController.SecurityLoginRequested(this.SelectedSession);

      // If the login results in the device becoming for write, this will reflect it in the button state...
      CommandManager.InvalidateRequerySuggested();
    }

    //This is used to enable or disable the LogIn Button.  This is a subset of the down-level logic, since it must also
    //include the conditions where the buttons are permanently disabled, such as if the target Device doesn't have the
    //Session and API level that supports the buttons, etc.  It enables the LogIn button under 5 temporary conditions:
    //
    //1. There is only one session selected.
    //2. The targeted Session supports login (i.e. security exists).
    //3. The targeted Session is connected.
    //4. The targeted Session has device names, which are necessary for connecting.
    //5. The targeted session's security tells us that it isn't currently logged in for Write.
    //
    //If all conditions are satisfied, the Login button will be enabled.
    public bool CanLogin()
    {
      if (!this.SelectionAllowsLoginLogout)
      {
        return false;
      }
      // Under the same gate, exactly one of Login and Logout is enabled.
      return !this.SelectedSession.IsLoggedInWithCredentials;
    }

    //This is used when the Logout button is pressed, and calls the logical logout operation in the Tool Model.
    public void Logout()
    {
      // Forgetting the session allows it to be prompted for login again later.
      _loginPromptedSessions.Remove(this.SelectedSession);
      // Both the success and the error callback requery the commands, so the buttons follow the
      // login state either way.
      _networks.NetworkThatOwns(this.SelectedSession).GetDevice(this.SelectedSession)
       .LogOut(CommandManager.InvalidateRequerySuggested, (error) =>
        {
          // If the login results in the device becoming for write, this will reflect it in the button state...
          CommandManager.InvalidateRequerySuggested();
        });
    }

    //This is used to enable or disable the Logout Button.  This is a subset of the down-level logic, since it must also
    //include the conditions where the buttons are permanently disabled, such as if the target Device doesn't have the
    //Session and API level that supports the buttons, etc.  It enables the Logout button under 5 temporary conditions:
    //
    //1. There is only one session selected.
    //2. The targeted Session supports login (i.e. security exists)
    //3. The targeted Session is connected
    //4. The targeted Session has device names, which are necessary for connecting.
    //5. The targeted Session's security tells us that it is currently logged in with write access
    //
    //If all conditions are satisfied, the Logout button will be enabled.
    public bool CanLogout()
    {
      if (!this.SelectionAllowsLoginLogout)
      {
        return false;
      }

      return this.SelectedSession.IsLoggedInWithCredentials;
    }

    #endregion

    #region Save Values

    public void SaveValues()
    {
      // Enable save values
      _toolController.SaveValues(this.SelectedSession);
    }

    public bool CanSaveValues()
    {
      // Same gate as login and logout, except the device's parameter document must support saving
      // values instead of security login.
      return this.SelectedSessions.Count == 1 &&
             this.SelectedSessionSupportsSaveValues &&
             this.SelectedSession.IsConnected &&
             !string.IsNullOrEmpty(_bindingCache.GetDesignedDeviceName(this.SelectedSession));
    }

    #endregion

    #region Other

    public void SessionSelected()
    {
      // Only ShowChangePassword is a bound property; the Can methods are not re-raised here.
      this.SignalPropertyChanged(() => this.ShowChangePassword);
    }

    private void AssignToolDevices(DeviceApplications deviceApplications)
    {
      // Rebuilt on every call with ToolDeviceNone as the first entry, so every session can be left
      // unbound.
      _designedDeviceApplications = new List<DesignedDeviceApplication>();
      _designedDeviceApplications.Add(ToolController.ToolDeviceNone);

      foreach (var item in SessionListItems)
      {
        // A disconnected session is offered only the None entry.
        item.ToolDevices = item.Session.IsConnected ? BuildAndFilterDeviceApplications(deviceApplications, item.BoundDevice) : _designedDeviceApplications;
      }
    }

    private IEnumerable<DesignedDeviceApplication> BuildAndFilterDeviceApplications(DeviceApplications deviceApplications, DesignedDeviceApplication currentDeviceApplication)
    {
      // Add all of the items that will always be displayed
      var designedDeviceApplications = _designedDeviceApplications.ToList();

      // Determine if any of the devices being binded are selected...
      designedDeviceApplications.AddRange(deviceApplications.Where(deviceApplication => 
        (currentDeviceApplication != null && currentDeviceApplication.Equals(deviceApplication) || 
         !SessionListItems.Any(session => session.BoundDevice != null && session.BoundDevice.Equals(deviceApplication)))));

      return designedDeviceApplications;
    }

    private bool SelectionAllowsLoginLogout
    {
      get
      {
        // Login and logout need one selected session that supports security login, is connected,
        // and has a designed device name in the binding cache.
        return this.SelectedSessions.Count == 1 &&
               this.SelectedSession.SupportsSecurityLogIn &&
               this.SelectedSession.IsConnected &&
               !string.IsNullOrEmpty(_bindingCache.GetDesignedDeviceName(this.SelectedSession));
      }
    }

    #region Delegate functions assigned to events

    private void DeviceSecurityLevelChanged(Device device)
    {
      //Check the state of the button availability whenever the security level changes.
      CommandManager.InvalidateRequerySuggested();
    }

    #endregion

    #endregion

    public void Refresh(OnlineView onlineView)
    {
      // Detach from the previous collection first, or its add, remove and rename events would keep
      // updating this list.
      if (_onlineView != null)
      {
        _onlineView.DeviceApplications.ToolDeviceAdded -= ToolDeviceAdded;
        _onlineView.DeviceApplications.ToolDeviceRemoved -= ToolDeviceRemoved;
        _onlineView.DeviceApplications.ToolDeviceRenamed -= ToolDeviceRenamed;
      }

      _onlineView = onlineView;
      if (_onlineView != null)
      {
        _onlineView.DeviceApplications.ToolDeviceAdded += ToolDeviceAdded;
        _onlineView.DeviceApplications.ToolDeviceRemoved += ToolDeviceRemoved;
        _onlineView.DeviceApplications.ToolDeviceRenamed += ToolDeviceRenamed;

        //let's subscribe to the session events of the networks
        SubscribeNetworkEvents();
      }

      // Without an online view, a DeviceApplications built from ToolDeviceNone is used, so every
      // item still gets a choice list.
      AssignToolDevices(_onlineView != null ? _onlineView.DeviceApplications : new DeviceApplications(ToolController.ToolDeviceNone));
    }

    private bool SelectedSessionSupportsSaveValues
    {
      get
      {
        // A session with no owning network, no device or no parameter document reports no
        // save-values support.
        var device = _networks.NetworkThatOwns(this.SelectedSession)?.GetDevice(this.SelectedSession);
        var parameterDocument = device?.ParameterDocument;
        return parameterDocument != null && parameterDocument.SupportsSaveValues;
      }
    }

    private void RemoveSession(ISession session)
    {
      //unsubscribe to the desired session events
      session.Connected -= SessionConnected;

      // Matched with Equals; a session that is not listed is ignored.
      var itemToBeRemoved = SessionListItems.FirstOrDefault(item => item.Session.Equals(session));
      if (itemToBeRemoved != null)
      {
        SessionListItems.Remove(itemToBeRemoved);
      }
    }

    private void DeviceBindingChanged()
    {
      UpdateCommunicationsView();

      //Device Bindings affect whether the Password button is enabled, so refresh.
      CommandManager.InvalidateRequerySuggested();
    }

    private void UpdateCommunicationsView()
    {
      //if the tool is subscribed to the CommunicationStatusChanged event
      if (this.CommunicationStatusChanged != null)
      {
        // Starts true, so having no sessions at all reports true. The loops stop at the first
        // session that is unconnected or unbound.
        var communicationStatus = true;

        foreach (var network in _networks)
        {
          foreach (var session in network.Sessions)
          {
            // If the Session is not connected or not bound to a device Design
            // the tool hasn't finished starting up yet...
            if (!session.IsConnected || _bindingCache.FindBinding(session) == null)
            {
              communicationStatus = false;
              break;
            }
          }

          if (!communicationStatus)
          {
            break;
          }
        }

        //signal the event
        this.CommunicationStatusChanged(communicationStatus);
      }

      this.UpdateSessionList();
    }

    private void UpdateSessionList()
    {
      AssignToolDevices(_onlineView != null ? _onlineView.DeviceApplications : new DeviceApplications(ToolController.ToolDeviceNone));

      //remove the sessions that are not opened any more
      for (var i = this.SessionListItems.Count - 1; i > -1; i--)
      {
        //if the array of opened sessions does not contain the SessionListItem session
        if (!Array.Exists(_networks.Sessions, session => SessionListItems[i].Session.Equals(session)))
        {
          this.RemoveSession(this.SessionListItems[i].Session);
        }
      }

      foreach (var session in _networks.Sessions)
      {
        // Add skips sessions that are already listed, so First always finds an item here, and
        // every open session is then updated from the binding cache.
        this.Add(session);
        SessionListItems.First(item => item.Session.Equals(session)).Update(session, _bindingCache);
      }
    }

    private void SubscribeNetworkEvents()
    {
      foreach (var network in _networks)
      {
        network.SessionCreated += SessionCreated;
      }
    }

    private void SessionCreated(ISession session)
    {
      //subscribe to the session events
      session.Disposed += SessionDisposed;
      session.Connected += SessionConnected;
      session.Reconnecting += SessionReconnecting;
      // The item is added now so that SessionConnected's First lookup finds it.
      this.Add(session);
    }

    private void SessionConnected(ISession session, bool isReconnecting)
    {
      // Find the session item and have it read the Device Density name...
      var item = SessionListItems.First(item_ => item_.Session.Equals(session));
      item.CheckForBoundDevice();

      // This in turn will eventually update the BindingCache...
      this.UpdateCommunicationsView();

      //Connecting will result in changes to button functionality.  Update the states.
      CommandManager.InvalidateRequerySuggested();
    }

    private void SessionReconnecting(ISession session)
    {
      //Reconnecting will result in changes to button functionality.  Update the states.
      CommandManager.InvalidateRequerySuggested();
    }

    private void SessionDeviceChanged(ISession session, DesignedDeviceApplication selectedToolDevice)
    {
      // The tool controller handles the change before the view and status are rebuilt.
      _toolController.SelectedDeviceChanged(session, selectedToolDevice);
      UpdateCommunicationsView();

      //Device Bindings affect state of buttons
      CommandManager.InvalidateRequerySuggested();
    }

    private void SessionDisposed(ISession session)
    {
      //unsubscribe from the events of the session
      session.Disposed -= SessionDisposed;
      session.Connected -= SessionConnected;

      this.RemoveSession(session);
      // The removed item no longer counts as holding its binding, so that application is offered
      // to the other sessions again.
      AssignToolDevices(_onlineView != null ? _onlineView.DeviceApplications : new DeviceApplications(ToolController.ToolDeviceNone));
    }

    private void Add(ISession newSession)
    {
      //if the newSession already exists, do not add it again
      if (SessionListItems.FirstOrDefault(item => item.Session.Equals(newSession)) != null)
      {
        return;
      }

      var sessionListItem = new SessionListItem(newSession, _designedDeviceApplications, _bindingCache);
      sessionListItem.SessionDeviceChanged += SessionDeviceChanged;

      SessionListItems.Add(sessionListItem);

      // Select the first item in the collection
      if (this.SessionListItems.Count == 1)
      {
        sessionListItem.IsSelected = true;
      }
    }

    private void ToolDeviceAdded(DesignedDeviceApplication toolDevice)
    {
      _designedDeviceApplications.Add(toolDevice);
      UpdateSessionList();
    }

    private void ToolDeviceRemoved(DesignedDeviceApplication toolDevice)
    {
      _designedDeviceApplications.Remove(toolDevice);
      UpdateSessionList();
    }

    private void ToolDeviceRenamed(DesignedDeviceApplication toolDevice, string oldName)
    {
      // Bindings recorded under oldName move to the renamed application and are saved before the
      // list is refreshed.
      _bindingCache.Rename(oldName, toolDevice);
      _bindingCache.Save();

      UpdateSessionList();
    }

    private void SignalPropertyChanged(Expression<Func<object>> property)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged.Notify(property);
      }
    }

    private void RemoveDeviceDelegates(Device device)
    {
      //unsubscribe from the device events
      device.Disposed -= RemoveDeviceDelegates;
      device.SecurityLevelChanged -= DeviceSecurityLevelChanged;
    }
  }
}
