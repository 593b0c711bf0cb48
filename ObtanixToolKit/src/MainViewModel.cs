/*
 * Coordinates the toolkit's main window. It tracks the open tool document, a single device network
 * connection, and whether the tool is in run mode or design mode. The constructor registers this
 * object as several services, builds the menu, toolbar, page and status view models, and hooks
 * main-window events. Opening or creating a tool loads the document first, then
 * AssignToolDocumentDependencies wires the controller, communications panel, data log provider and
 * view-change handler, and CloseToolDocument tears these down again. Connections go through
 * MakeInitialConnection, which subscribes network events and creates the save-values view model;
 * the disconnect and dispose handlers undo that. GetService answers a fixed set of service types
 * directly and passes every other request to the shared service container.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Forms.Design;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Reporting;
using Obtanix.Servlink.Serial;
using Obtanix.Sid;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Menus;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.StatusBars;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PageDefinition;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolBars;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Wizard;
using Obtanix.ToolKit.WpfTaskProvider;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.Utility.IO;
using DataLog = Obtanix.ToolKit.Tool.Trending.DataLogging.DataLog;

namespace Obtanix.ToolKit
{
  /// <summary>
  /// Besides driving the main view, this object is the service provider handed to the tool document
  /// by SetToolDocumentServiceProvider. It is also what GetService returns for the tool document
  /// provider, network provider and connection view model requests.
  /// </summary>
  public abstract class MainViewModel : INotifyPropertyChanged, INetworkProvider, IDesignToolsWindowService,
                                                IToolDocumentProvider, IServiceProvider, ISettingsActionService,
                                                IApplicationStateService, IConnectionViewModel, IComponentSelectionService
  {
    /// <summary>
    /// Shown as the prompt of the SID specification selector in PromptUserForNewTool.
    /// </summary>
    protected const string SelectSpecificationForNewToolMessage = "Select the Service Interface Definition (SID) Specification to associate with the tool.";

    /// <summary>
    /// Shared container. The constructor registers services here, GetService falls back to it, and
    /// ApplicationProperties, SettingsManagerService, LicenseProvider and SharedSerialClient are
    /// all resolved through it on every access.
    /// </summary>
    private readonly IServiceContainer _serviceContainer;
    private SidDocumentAssigner _sidDocumentAssigner;
    /// <summary>
    /// The open tool. NewTool or CreateToolDocument sets it and CloseToolDocument clears it. Save,
    /// EnsureToolSaved and CloseToolDocument read it without a null check, so they need an open
    /// tool.
    /// </summary>
    private ToolDocument _toolDocument;
    /// <summary>
    /// Set only when the file opened as a sealed tool. Its inner ToolDocument becomes
    /// _toolDocument, and CloseToolDocument disposes the wrapper separately.
    /// </summary>
    private SealedToolDocument _sealedToolDocument;
    /// <summary>
    /// Created on the first tool open and then reused for later tools by swapping its ToolDocument
    /// and refreshing its binding cache, so its event subscriptions are made once.
    /// </summary>
    private ToolController _toolController;
    /// <summary>
    /// Supplied by subclasses through SetPageViewModel and released by DestroyPageView. Sharing
    /// updates and culture changes reload its page.
    /// </summary>
    private IPageViewModel _pageViewModel;
    /// <summary>
    /// Built lazily from the tool's file name by the BindingCache property. It is reset to null on
    /// close so the next tool gets its own cache file.
    /// </summary>
    private BindingCache _bindingCache;
    /// <summary>
    /// One provider per open tool. It is created in AssignToolDocumentDependencies, disposed on
    /// close, and handed to the trend window's view model.
    /// </summary>
    private DataLogProvider _dataLogProvider;
    /// <summary>
    /// The one network currently in use, or null when not connected. It is changed through the
    /// Network property so bindings are notified.
    /// </summary>
    private INetwork _network;
    /// <summary>
    /// Created on first access of Networks.
    /// </summary>
    private NetworkCollection _networks;
    /// <summary>
    /// At most one trend window exists at a time. GetService creates it and TrendViewClosed clears
    /// it.
    /// </summary>
    private TrendView _trendView;
    /// <summary>
    /// Backing delegate for the NetworkChanged event. NotifyNetworkChanged invokes it after the
    /// network is set up or cleared.
    /// </summary>
    private Action<INetwork> _networkChanged;
    private ConnectionPanelViewModel _connectionPanelViewModel;
    private SaveValuesViewModel _saveValuesViewModel;
    private CurrentCommunicationsPanelViewModel _currentCommunicationsPanelViewModel;
    private string _mainWindowTitle;
    /// <summary>
    /// Only part of CanConfigureConnection; the getter also requires a shared serial client.
    /// </summary>
    private bool _canConfigureConnection;
    private bool _isConnected;
    private bool _toolOpen;
    private bool _designing;
    private bool _configuringConnection;
    private bool _canConfigureCommunications;
    private bool _configuringCommunications;
    /// <summary>
    /// File passed at launch. OpenFileOnStartup opens it, either posted from the constructor or
    /// from SharedSerialHostActivationComplete.
    /// </summary>
    private string _startupFileName;
    private SearchViewFactory _searchViewFactory;

    public abstract void SelectComponent(Stack<Node> selectionStack, Node parent);
    public abstract void DeselectComponent(Stack<Node> selectionStack);

    public abstract bool IsUndoAvailable { get; }
    public abstract bool IsDesignEnvironmentLoaded { get; }

    /// <summary>
    /// Passed as method groups to SealedToolDocument.Open, ToolDocument.Open and the deployment
    /// dialog, which pick a binder and context by the file's format version.
    /// </summary>
    protected abstract SerializationBinder ConversionBinder(int formatVersion);
    protected abstract DocumentSerializationContext ContextProvider(int formatVersion);

    /// <summary>
    /// A user interaction object for use by the view model; shows error messages caused by commands.
    /// </summary>
    protected abstract IUserInteraction GetPageViewUserInteraction();

    public abstract DesignToolsViewModel CreateDesignToolsViewModel();
    public abstract void ShowDesignToolsWindow();

    /// <summary>
    /// Receives the sealed wrapper when the tool was sealed, otherwise the plain ToolDocument.
    /// </summary>
    public event Action<object> ToolDocumentOpened;
    public event Action ToolDocumentClosed;
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Order matters here. UserInteraction must exist before the menu view models that take it,
    /// PagesViewModel before the toolbar and history view models, and the ILicenseProvider and
    /// ApplicationProperties services must already be in the container because their getters
    /// dereference the lookup result.
    /// </summary>
    public MainViewModel(IServiceContainer serviceContainer, string productName, string startupFileName, Window mainWindow, Action<object> toolDocumentOpened,
                         Action toolDocumentClosed, ISynchronizeInvoke synchronizer)
    {
      _serviceContainer = serviceContainer;
      _startupFileName = startupFileName;
      PresentationFactory = new PresentationFactory(this);

      ProductName = productName;
      MainWindow = mainWindow;
      Synchronizer = synchronizer;

      _sidDocumentAssigner = new SidDocumentAssigner(_serviceContainer);

      // An empty name gives the bare product title before any tool opens.
      SetMainWindowTitle(string.Empty);

      // The start panel's create, open and settings actions are routed back into this view model's
      // own methods.
      StartViewModel = new StartViewModel(LicenseProvider, StartPanelCreateToolRequested, SaveSettingsFromDevice, OpenSettings, OpenSettingsFile, StartPanelOpenToolRequested);

      // Registered so other components can resolve settings actions, application state and the
      // design tools window from the shared container.
      _serviceContainer.AddService(typeof(ISettingsActionService), this);
      _serviceContainer.AddService(typeof(IApplicationStateService), this);
      _serviceContainer.AddService(typeof(IDesignToolsWindowService), this);

      // Culture and add-in folder are set before subscribing, so only later culture changes reach
      // LocalizationProvider_CurrentCultureChanged.
      LocalizationProvider.CurrentCulture = ApplicationProperties.Singleton.CurrentCulture;
      LocalizationProvider.LocalizationAddInFolderPath = ToolKitApplication.LocalizationAddInDirectory;
      LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
      WindowPositioner.Singleton.SetWindowPosition(MainWindow, ApplicationProperties.MainWindowPosition);

      ToolDocumentOpened += toolDocumentOpened;
      ToolDocumentClosed += toolDocumentClosed;
      // Mouse presses, resizes and moves of the main window each close the connection
      // configuration panel by setting ConfiguringConnection to false.
      MainWindow.PreviewMouseDown += MainView_PreviewMouseDown;
      MainWindow.SizeChanged += MainView_SizeChanged;
      MainWindow.LocationChanged += MainView_LocationChanged;
      MainWindow.Closing += MainWindow_Closing;
      MainWindow.Activated += MainWindow_Activated;

      _searchViewFactory = new SearchViewFactory(MainWindow);

      UserInteraction = new WpfUserInteraction(MainWindow, ProductName);

      _serviceContainer.AddService(typeof (WindowsManagerService), new WindowsManagerService(MainWindow));

      SettingsMenuViewModel = new SettingsMenuViewModel(MainWindow, UserInteraction, _serviceContainer);
      ToolsMenuViewModel = new ToolsMenuViewModel(MainWindow, this, UserInteraction, EnsureToolSaved);
      HelpMenuViewModel = new HelpMenuViewModel(MainWindow, UserInteraction, this);
      ViewMenuViewModel = new ViewMenuViewModel(MainWindow, this);
      DeviceMenuViewModel = new DeviceMenuViewModel(MainWindow, this);
      FileMenuViewModel = new FileMenuViewModel(this);
      PagesViewModel = new OnlinePagesViewModel(this, UserInteraction, 2u);
      MainToolBarViewModel = new MainViewToolBarViewModel(this, PagesViewModel);
      // Also registered in the container, although GetService answers PagesViewModel requests
      // directly.
      _serviceContainer.AddService(typeof (PagesViewModel), PagesViewModel);
      StatusBarViewModel = new MainViewStatusBarViewModel(this);

      PageHistoryViewModel = new PageHistoryViewModel(this, PagesViewModel);
      PageHistoryViewModel.HideAllHistoryRequested += HideAllHistory;

      // With a shared serial client already registered, the startup file is opened once the
      // constructor has returned, through the synchronizer. Otherwise
      // SharedSerialHostActivationComplete opens it later.
      if (_startupFileName != null && SharedSerialClient != null)
      {
        Synchronizer.BeginInvoke(new Action(OpenFileOnStartup), null);
      }
    }

    /// <summary>
    /// Looked up on every access and null when no shared serial host is registered. Connection
    /// configuration and saving settings from a device both depend on it.
    /// </summary>
    private SharedSerialClient SharedSerialClient { get { return (SharedSerialClient) _serviceContainer.GetService(typeof(SharedSerialClient)); } }
    private ISynchronizeInvoke Synchronizer { get; set; }
    private string ProductName { get; set; }
    public Window MainWindow { get; private set; }
    public StartViewModel StartViewModel { get; private set; }

    /// <summary>
    /// While the design environment is loaded, each activation re-points the UIService at this
    /// window's user interaction and owner. Only a service of the concrete UIService type is
    /// updated.
    /// </summary>
    protected virtual void MainWindow_Activated(object sender, EventArgs e)
    {
      if (IsDesignEnvironmentLoaded)
      {
        UIService uiService = GetService(typeof(IUIService)) as UIService;
        if (uiService != null)
        {
          uiService.UserInteraction = UserInteraction;
          uiService.OwnerWindow = new WindowWrapper(MainWindow);
        }
      }
    }

    /// <summary>
    /// Three checks run in order, and any refusal cancels shutdown: the save-values prompt before
    /// disconnecting, closing settings editors with a prompt, then closing the tool with a save
    /// prompt.
    /// </summary>
    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
      //If user decides not to continue on disconnect prompt, we can stop the shutdown here
      if (!PromptAndDisconnect())
      {
        e.Cancel = true;
        return;
      }

      if (!SettingsManagerService.CloseSettingsEditors(true))
      {
        e.Cancel = true;
        return;
      }

      if (_toolDocument != null)
      {
        if (!CloseToolDocument(true))
        {
          e.Cancel = true;
          return;
        }
      }
    }

    private void MainView_LocationChanged(object sender, EventArgs e)
    {
      ConfiguringConnection = false;
    }

    private void MainView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      ConfiguringConnection = false;
    }

    private void MainView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      ConfiguringConnection = false;
    }

    /// <summary>
    /// The extension match is case-sensitive, so "Pump.WTOOL" only produces a trace line. A .wprj
    /// file opens as a tool, and Save later forces Save As for it.
    /// </summary>
    private void OpenFileOnStartup()
    {
      string extension = Path.GetExtension(_startupFileName);
      if (extension.Equals(".wtool") || extension.Equals(".wstool") || extension.Equals(".wprj"))
      {
        OpenToolDocument(_startupFileName);
      }
      else if (extension.Equals(".wset"))
      {
        OpenSettingsFile(_startupFileName);
      }
      else
      {
        Trace.WriteLine("OpenFile() called with unsupported file type: " + _startupFileName + ".");
      }
    }

    public void Close()
    {
      MainWindow.Close();
    }

    /// <summary>
    /// The setter raises only PropertyChanged. NetworkChanged subscribers hear about the change
    /// when NotifyNetworkChanged is called.
    /// </summary>
    public INetwork Network
    {
      get { return _network; }
      private set
      {
        _network = value;
        if (PropertyChanged != null)
        {
          PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Network"));
        }
      }
    }

    /// <summary>
    /// A handler already in the invocation list is ignored. A new handler is called at once with
    /// the current Network, which may be null, so the subscriber starts in step.
    /// </summary>
    public event Action<INetwork> NetworkChanged
    {
      add
      {
        if (_networkChanged != null && Array.IndexOf(_networkChanged.GetInvocationList(), value) >= 0)
          return;

        _networkChanged += value;
        value(Network);
      }
      remove { _networkChanged -= value; }
    }

    public SettingsMenuViewModel SettingsMenuViewModel { get; private set; }
    public ToolsMenuViewModel ToolsMenuViewModel { get; private set; }
    public HelpMenuViewModel HelpMenuViewModel { get; private set; }
    public ViewMenuViewModel ViewMenuViewModel { get; private set; }
    public DeviceMenuViewModel DeviceMenuViewModel { get; private set; }
    public MainViewStatusBarViewModel StatusBarViewModel { get; private set; }
    public FileMenuViewModel FileMenuViewModel { get; private set; }
    public MainViewToolBarViewModel MainToolBarViewModel { get; private set; }
    public PagesViewModel PagesViewModel { get; private set; }
    public PageHistoryViewModel PageHistoryViewModel { get; private set; }
    public IUserInteraction UserInteraction { get; }

    private void NotifyNetworkChanged()
    {
      if (_networkChanged != null)
      {
        _networkChanged(Network);
      }
    }

    /// <summary>
    /// A canceled dialog leaves the current tool open. Closing it happens inside OpenToolDocument.
    /// </summary>
    public void OpenTool()
    {
      var fileDialog = new OpenFileDialog
      {
        InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory,
        Filter = "Tools (*.wtool; *.wstool)|*.wtool;*.wstool"
      };
      bool? dialogResult = fileDialog.ShowDialog();
      if (dialogResult == false)
        return;

      OpenToolDocument(fileDialog.FileName);
    }

    /// <summary>
    /// Runs in two passes. The first call starts the page view's wait indicator and queues itself
    /// through the synchronizer. The queued call then finds IsWaiting set and does the actual open.
    /// </summary>
    public void OpenToolDocument(object fileName)
    {
      IUserInteraction userInteraction = GetPageViewUserInteraction();
      if (!userInteraction.IsWaiting)
      {
        userInteraction.Wait();
        // The argument is packed as an object array for Action<string>, so fileName has to be a
        // string or null at runtime.
        Synchronizer.BeginInvoke(new Action<string>(OpenToolDocument), new[] { fileName });
        return;
      }

      string toolFileName = fileName as string;

      // An open tool is closed with a save prompt first. If the user cancels, the wait ends and
      // the current tool stays.
      if (_toolDocument != null)
      {
        if (!CloseToolDocument(true))
        {
          userInteraction.StopWaiting();
          return;
        }
      }

      Trace.WriteLine("Opening tool:  " + toolFileName);

      try
      {
        // The default tool name is the file name without its extension, so "Pump.wtool" gives
        // "Pump".
        CreateToolDocument(toolFileName, Path.GetFileNameWithoutExtension(toolFileName));

        AssignToolDocumentDependencies();

        // Loading always ends in run mode. Design mode is entered later through Designing.
        GoToRunMode();
        _toolDocument.SelectInitialOnlineView(false);
        ToolOpen = true;
        CanConfigureConnection = true;
        SetMainWindowTitle(toolFileName);
        UpdateToolsMruMenu(toolFileName);
        userInteraction.StopWaiting();
        PromptForLanguageSelection();
      }
      catch (Exception ex)
      {
        // On failure the open flags and the title are reset, and the user sees the exception
        // message.
        ToolOpen = false;
        CanConfigureConnection = false;
        SetMainWindowTitle(string.Empty);
        Trace.WriteLine(string.Format("Unable to open tool {0} : {1}", toolFileName, ex));
        UserInteraction.InformUser(null, "Unable to open file. " + ex.Message);
      }
      finally
      {
        userInteraction.StopWaiting();
      }
    }

    /// <summary>
    /// The first tool creates the controller and communications panel and subscribes to them. Later
    /// tools only retarget and refresh them, so no handler is added twice. Reading BindingCache
    /// here builds the cache from the tool's current file name.
    /// </summary>
    private void AssignToolDocumentDependencies()
    {
      if (_toolController == null)
      {
        _toolController = new ToolController(MainWindow, _toolDocument, BindingCache, Networks, Synchronizer, UserInteraction, _serviceContainer);
        _toolController.CommunicationStatusChanged += _networkUI_CommunicationStatusChanged;
        CurrentCommunicationsPanelViewModel = new CurrentCommunicationsPanelViewModel(Networks, BindingCache, this, UserInteraction, Synchronizer, _toolController);
        CurrentCommunicationsPanelViewModel.DeviceDisconnectionRequested += _networkUI_SessionDisconnectRequested;
      }
      else
      {
        _toolController.ToolDocument = _toolDocument;
        _toolController.Refresh(BindingCache);

        CurrentCommunicationsPanelViewModel.BindingCache = BindingCache;
      }

      // The settings manager and a new data log provider are tied to this document. The
      // view-change subscription is removed in CloseToolDocument.
      SetToolDocumentServiceProvider();
      SettingsManagerService.ToolDocument = _toolDocument;
      _dataLogProvider = new DataLogProvider(_toolDocument, _toolDocument, this, DataLoggingToFileChanged);
      _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
    }

    public CurrentCommunicationsPanelViewModel CurrentCommunicationsPanelViewModel
    {
      get { return _currentCommunicationsPanelViewModel; }
      private set
      {
        _currentCommunicationsPanelViewModel = value;
        SignalPropertyChanged("CurrentCommunicationsPanelViewModel");
      }
    }

    /// <summary>
    /// The current tool must close first. A null from the specification prompt means the user
    /// canceled; the finally block still ends the wait.
    /// </summary>
    public void NewTool()
    {
      if (_toolDocument != null)
      {
        if (!CloseToolDocument(true))
        {
          return;
        }
      }

      Trace.WriteLine("Creating a new tool.");
      try
      {
        UserInteraction.Wait();
        ToolDocument td = PromptUserForNewTool();
        if (td == null)
          return;

        _toolDocument = td;
        SignalToolOpened(_toolDocument);
        AssignToolDocumentDependencies();
        // Selects the first online view, so a new document needs at least one view.
        _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
        if (PagesViewModel.CanGotoNextPage())
          PagesViewModel.GotoNextPage();
        ToolOpen = true;
        CanConfigureConnection = true;
        // Setting Designing runs GoToDesignMode through the property setter.
        Designing = true;
        _toolDocument.SelectInitialOnlineView(true);
        PageHistoryViewModel.ResetHistory();
      }
      catch (Exception ex)
      {
        // If the document had already been assigned, it is closed without any prompt before the
        // error is reported.
        if (_toolDocument != null)
        {
          CloseToolDocument(false);
        }
        Trace.WriteLine(string.Format("Unable to create tool: {0}", ex));
        UserInteraction.InformUser(null, "Unable to create tool: " + ex.Message);
      }
      finally
      {
        UserInteraction.StopWaiting();
      }
    }

    public bool CanAlwaysExecute()
    {
      return true;
    }

    public void CloseTool()
    {
      CloseToolDocument(true);
    }

    /// <summary>
    /// The save prompt appears only for a changed tool under an authorized developer license. Any
    /// cancel, including a refused settings-editor close, returns false before teardown starts.
    /// Teardown then runs in order: leave design mode, remove the page view, trend window and
    /// subscriptions, dispose the documents, and reset flags and lists.
    /// </summary>
    private bool CloseToolDocument(bool promptUserToSaveChanges)
    {
      if (promptUserToSaveChanges && (_toolDocument.HasChanged && LicenseProvider.IsDeveloperLicenseAuthorized))
      {
        var result = MessageBox.Show(MainWindow, "Do you want to save changes to the current tool?", ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

        if (result == MessageBoxResult.Cancel)
          return false;

        // Save returns Cancel both when its dialog is canceled and when writing fails, and either
        // aborts the close.
        if (result == MessageBoxResult.Yes && Save() == MessageBoxResult.Cancel)
          return false;
      }

      if (promptUserToSaveChanges && !PromptAndDisconnect())
        return false;

      if (!SettingsManagerService.CloseSettingsEditors(false))
        return false;

      // This must run while _toolDocument is still set, because the Designing setter refreshes
      // from the document's current view when leaving design mode.
      if (Designing)
        Designing = false;

      if (_pageViewModel != null)
      {
        DestroyPageView();
      }

      if (_trendView != null)
        _trendView.Close();

      _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;

      if (_dataLogProvider != null)
      {
        _dataLogProvider.Dispose();
        _dataLogProvider = null;
      }

      _toolDocument.SharingUpdated -= ToolDocument_SharingUpdated;
      _toolDocument.Dispose();
      _toolDocument = null;

      if (_sealedToolDocument != null)
      {
        _sealedToolDocument.Dispose();
        _sealedToolDocument = null;
      }

      // Clears the language resources loaded for this tool in CreateToolDocument.
      LocalizationProvider.Clear();

      if (ToolDocumentClosed != null)
        ToolDocumentClosed();

      SettingsManagerService.ToolDocument = null;
      // The panel exists once any tool has gone through AssignToolDocumentDependencies.
      // Refresh(null) clears the view it shows.
      CurrentCommunicationsPanelViewModel.Refresh(null);


      ToolOpen = false;
      SignalPropertyChanged("ViewSelected");
      CanConfigureConnection = false;
      DataLoggingState = DataLog.LoggingState.NotLogging;
      SetMainWindowTitle(string.Empty);
      HideAllHistory();
      StartViewModel.PopulateFileLists();
      // Dropping the cache makes the next tool create its own from its own file name.
      _bindingCache = null;
      return true;
    }

    public bool CanCloseTool()
    {
      return _toolDocument != null;
    }

    /// <summary>
    /// An empty or null name means the file prompt was canceled.
    /// </summary>
    public void OpenSettings()
    {
      string settingsFileName = SettingsManagerService.PromptForSettingsFile(new WindowWrapper(MainWindow));

      if (string.IsNullOrEmpty(settingsFileName))
      {
        return;
      }

      OpenSettingsFile(settingsFileName);
    }

    /// <summary>
    /// Takes an object so it fits the start panel's callback. The file is pushed to the top of the
    /// settings MRU list, and the start panel lists are rebuilt.
    /// </summary>
    public void OpenSettingsFile(object settingFileName)
    {
      SettingsManagerService.EditSettingsFile(new WindowWrapper(MainWindow), MainWindow, settingFileName as string);
      UpdateSettingsMruMenu(settingFileName as string);
      StartViewModel.PopulateFileLists();
    }

    public bool CanCreateOrEditSettings()
    {
      return !Designing;
    }

    /// <summary>
    /// Reads false whenever no shared serial client is registered, whatever the stored flag says.
    /// </summary>
    public bool CanConfigureConnection
    {
      get { return SharedSerialClient != null && _canConfigureConnection; }
      set
      {
        _canConfigureConnection = value;
        SignalPropertyChanged("CanConfigureConnection");
      }
    }

    public bool CanConfigureCommunications
    {
      get { return _canConfigureCommunications; }
      private set
      {
        _canConfigureCommunications = value;
        // Losing the ability to configure communications also ends any configuring in progress.
        if (!_canConfigureCommunications)
          ConfiguringCommunications = false;
        SignalPropertyChanged("CanConfigureCommunications");
      }
    }

    public bool ConfiguringCommunications
    {
      get { return _configuringCommunications; }
      set
      {
        _configuringCommunications = value;
        SignalPropertyChanged("ConfiguringCommunications");
      }
    }

    public void Disconnect()
    {
      PromptAndDisconnect();
    }

    public bool CanDisconnect()
    {
      return IsConnected;
    }

    /// <summary>
    /// The save-values view model exists only between MakeInitialConnection and the network's
    /// disposal, which CanSaveValues reflects.
    /// </summary>
    public void SaveValues()
    {
      _saveValuesViewModel.SaveValues();
    }

    public bool CanSaveValues
    {
      get { return _saveValuesViewModel != null && _saveValuesViewModel.CanSaveValues; }
    }

    /// <summary>
    /// Undo needs a loaded design environment, a current page and a non-empty undo history. CanRedo
    /// checks the redo history the same way.
    /// </summary>
    public bool CanUndo()
    {
      return _pageViewModel != null && _pageViewModel.CurrentPage != null &&
             _pageViewModel.CurrentPage.ChangeHistory.UndoHistory.Length != 0 && IsDesignEnvironmentLoaded;
    }

    public void Undo()
    {
      _pageViewModel.CurrentPage.ChangeHistory.Undo();
    }

    public bool CanRedo()
    {
      return _pageViewModel != null && _pageViewModel.CurrentPage != null &&
             _pageViewModel.CurrentPage.ChangeHistory.RedoHistory.Length != 0 && IsDesignEnvironmentLoaded;
    }

    public void Redo()
    {
      _pageViewModel.CurrentPage.ChangeHistory.Redo();
    }

    /// <summary>
    /// Credentials are captured before anything is suspended. With no connected devices the network
    /// is disconnected and the updater runs without it; otherwise communications are suspended and
    /// the updater gets the network. Afterwards the credentials are restored, communications
    /// resume, and the network reconnects if no sessions survived.
    /// </summary>
    public void LoadApplication()
    {
      var wizardUI = new WizardUI("Load Application", Properties.Resources.LoadApplication_48x48);
      FirmwareUpdater updater;

      // For example, two sessions logged in with credentials give two entries, keyed by device ID
      // and specification. With none the result is null.
      var securityCredentials = CreateSecurityCredentials();

      if (_network != null)
      {
        if (_network.ConnectedDeviceCount == 0)
        {
          _network.Disconnect();
          updater = new FirmwareUpdater(wizardUI, Synchronizer, this);
        }
        else
        {
          _network.SuspendCommunications();
          updater = new FirmwareUpdater(wizardUI, _network, Synchronizer, this);
        }
      }
      else
      {
        updater = new FirmwareUpdater(wizardUI, Synchronizer, this);
      }
      // Fixes the status text while the wizard runs. RestoreCommunicationsUpdateListening at the
      // end resumes normal updates.
      StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates("Loading Application");
      updater.InitialDirectory = ApplicationProperties.Singleton.ApplicationFileDirectory;
      // The nested using blocks dispose the updater before the wizard UI, once the modal dialog
      // closes.
      using (wizardUI)
      {
        using (updater)
        {
          wizardUI.ShowDialog(new WindowWrapper(MainWindow));
        }
      }

      if (_network != null)
      {
        // A network can only be set up through MakeInitialConnection, whose binding cache needs an
        // open tool, so the controller already exists here.
        _toolController.RestoreCredentialsAfterApplicationLoad(securityCredentials);

        _network.RestoreCommunications();

        if (_network.Sessions.Length == 0)
        {
          // Connect failures are reported through _network_ConnectFailed.
          _network.Connect(true, _network_ConnectFailed);
        }
      }
      StatusBarViewModel.RestoreCommunicationsUpdateListening();
    }

    public bool SharedSerialHostActivated()
    {
      return SharedSerialClient != null;
    }

    public void ShowAllHistory()
    {
      AllHistoryShowing = true; 
    }

    public bool CanShowAllHistory()
    {
      return !AllHistoryShowing; 
    }

    /// <summary>
    /// The flag lives on PageHistoryViewModel. This property forwards it and raises its own change
    /// notification.
    /// </summary>
    public bool AllHistoryShowing
    {
      get { return PageHistoryViewModel.AllHistoryShowing; }
      private set
      {
        PageHistoryViewModel.AllHistoryShowing = value;
        SignalPropertyChanged("AllHistoryShowing");
      }
    }

    protected void HideAllHistory()
    {
      AllHistoryShowing = false;
    }

    /// <summary>
    /// Invalidating requery makes WPF re-evaluate command states that depend on an open tool, such
    /// as CanSaveTool.
    /// </summary>
    public bool ToolOpen
    {
      get { return _toolOpen; }
      private set
      {
        _toolOpen = value;
        SignalPropertyChanged("ToolOpen");
        CommandManager.InvalidateRequerySuggested();
      }
    }

    public bool ViewSelected
    {
      get { return _toolDocument != null && _toolDocument.CurrentOnlineView != null; }
    }

    /// <summary>
    /// The field is set before the mode switch. GoToDesignMode may set Designing back to false when
    /// settings editors refuse to close, which runs the run-mode branch in a nested call. Leaving
    /// design mode replays the current view so the controller and panels refresh.
    /// </summary>
    public bool Designing
    {
      get { return _designing; }
      set
      {
        _designing = value;
        try
        {
          UserInteraction.Wait();
          if (_designing)
          {
            GoToDesignMode();
          }
          else
          {
            GoToRunMode();
            CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
          }
        }
        finally
        {
          UserInteraction.StopWaiting();
          SignalPropertyChanged("Designing");
        }
      }
    }

    /// <summary>
    /// The help file sits next to the executable: a process at "Dir\ToolKit.exe" gives
    /// "Dir\ToolKit.chm".
    /// </summary>
    public string ApplicationHelpFileName
    {
      get { return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\ToolKit.chm"; }
    }

    public ToolDocument ToolDocument
    {
      get { return _toolDocument; }
    }

    /// <summary>
    /// Requires an open tool with a help file name, and that file must exist in the tool file's
    /// folder.
    /// </summary>
    public bool IsToolHelpAvailable
    {
      get
      {
        return _toolDocument != null && _toolDocument.HelpFileName != null && File.Exists(BuildToolHelpFileName());
      }
    }

    public string ToolHelpFilePath
    {
      get
      {
        if (IsToolHelpAvailable)
        {
          return BuildToolHelpFileName();
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// For a tool at "Tools\Pump.wtool" with help file "Pump.chm", this gives "Tools\Pump.chm".
    /// </summary>
    private string BuildToolHelpFileName()
    {
      return Path.GetDirectoryName(_toolDocument.FileName) + "\\" + _toolDocument.HelpFileName;
    }

    protected void SignalPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// The property name comes from the lambda through the Notify extension instead of a string
    /// literal.
    /// </summary>
    protected void SignalPropertyChanged(Expression<Func<object>> property)
    {
      if (PropertyChanged == null)
        return;

      PropertyChanged.Notify(property);
    }

    public bool IsConnected
    {
      get { return _isConnected; }
      private set
      {
        _isConnected = value;
        SignalPropertyChanged("IsConnected");
        CommandManager.InvalidateRequerySuggested();
      }
    }

    /// <summary>
    /// Turning this on with no network, the default-port option set and a known default port
    /// connects straight away instead of opening the panel; the flag itself stays unchanged and
    /// nothing is raised. Otherwise the designer gives up keyboard input while configuring, and
    /// gets it back when configuring ends in design mode.
    /// </summary>
    public bool ConfiguringConnection
    {
      get { return _configuringConnection; }
      set
      {
        if (value)
        {
          if (Network == null && ApplicationProperties.Singleton.UseDefaultPort && Networks.Contains(ApplicationProperties.Singleton.DefaultComPort))
          {
            ConfiguringCommunications = true;
            CanConfigureCommunications = true;
            MakeInitialConnection(Networks[ApplicationProperties.Singleton.DefaultComPort]);
            value = false;
            return;
          }
          else
          {
            SetDesignerHandlesKeyboardInput(false);
          }
        }
        else if (Designing)
        {
          SetDesignerHandlesKeyboardInput(true);
        }

        _configuringConnection = value;
        SignalPropertyChanged("ConfiguringConnection");
      }
    }

    public ConnectionPanelViewModel ConnectionPanelViewModel
    {
      get { return _connectionPanelViewModel; }
      set
      {
        _connectionPanelViewModel = value;
        SignalPropertyChanged("ConnectionPanelViewModel");
      }
    }

    public string MainWindowTitle
    {
      get { return _mainWindowTitle; }
      private set
      {
        _mainWindowTitle = value;
        SignalPropertyChanged("MainWindowTitle");
      }
    }

    protected ApplicationProperties ApplicationProperties
    {
      get { return (ApplicationProperties)GetService(typeof(ApplicationProperties)); }
    }

    /// <summary>
    /// The path is the tool file with its extension changed, so "Pump.wtool" gives "Pump.wbind". It
    /// is read while a tool is open because it uses _toolDocument.
    /// </summary>
    private BindingCache BindingCache
    {
      get
      {
        if (_bindingCache == null)
        {
          _bindingCache = new BindingCache(Path.ChangeExtension(_toolDocument.FileName, ".wbind"));
        }
        return _bindingCache;
      }
    }

    /// <summary>
    /// Created once, with the shared serial client present at first access.
    /// SharedSerialHostActivationComplete refreshes the serial ports later.
    /// </summary>
    public NetworkCollection Networks
    {
      get
      {
        if (_networks == null)
        {
          _networks = NetworkCollection.CreateNetworks(Synchronizer, SharedSerialClient, this);
        }
        return _networks;
      }
    }

    protected SettingsManagerService SettingsManagerService
    {
      get { return (SettingsManagerService)GetService(typeof(SettingsManagerService)); }
    }

    /// <summary>
    /// Updates the stored tool MRU list, then pushes the list and its visible count to the File
    /// menu.
    /// </summary>
    private void UpdateToolsMruMenu(string toolDocumentFileName)
    {
      UpdateMruList(toolDocumentFileName, ApplicationProperties.ToolMRUList, ApplicationProperties.ToolMruCount.Value);
      FileMenuViewModel.ToolMruMenuViewModel.MruList = ApplicationProperties.ToolMRUList;
      FileMenuViewModel.ToolMruMenuViewModel.DisplayableCount = ApplicationProperties.ToolMruCount.Value;
    }

    private void UpdateSettingsMruMenu(string settingsFileName)
    {
      UpdateMruList(settingsFileName, ApplicationProperties.SettingsMRUList, ApplicationProperties.SettingsMruCount.Value);
      SettingsMenuViewModel.SettingsMruMenuViewModel.MruList = ApplicationProperties.SettingsMRUList;
      SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = ApplicationProperties.SettingsMruCount.Value;
    }

    /// <summary>
    /// Moves the item to the front and trims the list to mruCount. With [A,B,C] and a count of 3,
    /// adding B gives [B,A,C], and adding D gives [D,B,A,C], trimmed to [D,B,A].
    /// </summary>
    private void UpdateMruList(string newMruItem, System.Collections.Specialized.StringCollection mruList, int mruCount)
    {
      if (mruList.Contains(newMruItem))
        mruList.Remove(newMruItem);

      mruList.Insert(0, newMruItem);
      while (mruList.Count > mruCount)
        mruList.RemoveAt(mruCount);
    }

    /// <summary>
    /// Tries the file as a sealed tool first. An ArgumentException falls back to opening it as a
    /// plain tool, and any other exception goes to the caller's handler.
    /// </summary>
    private void CreateToolDocument(string toolFileName, string defaultToolName)
    {
      ToolDocument toolDocument = null;
      try
      {
        _sealedToolDocument = SealedToolDocument.Open(
          toolFileName,
          defaultToolName,
          ConversionBinder,
          ContextProvider);

        toolDocument = _sealedToolDocument.ToolDocument;
      }
      catch (ArgumentException)
      {
        toolDocument = ToolDocument.Open(
          toolFileName,
          defaultToolName,
          ConversionBinder,
          ContextProvider);
      }

      _toolDocument = toolDocument;
      _toolDocument.FileName = toolFileName;

      // Listeners get the sealed wrapper when there is one, so they can tell a sealed tool from an
      // editable one.
      SignalToolOpened(_sealedToolDocument != null ? (object)_sealedToolDocument : _toolDocument);

      // Load the language resources into provider.
      LocalizationProvider.ResourcesFolder = new DirectoryInfo(toolFileName + ".Resources");
      // Resources come from a folder named after the tool file with ".Resources" appended, so
      // "Pump.wtool" uses "Pump.wtool.Resources".
      LocalizationProvider.UpdateResourceSet();
    }

    /// <summary>
    /// Both the open and new paths pass through here, which subscribes SharingUpdated once per
    /// document. CloseToolDocument removes the subscription.
    /// </summary>
    private void SignalToolOpened(object toolFile)
    {
      if (ToolDocumentOpened != null)
        ToolDocumentOpened(toolFile);
      _toolDocument.SharingUpdated += ToolDocument_SharingUpdated;
    }

    /// <summary>
    /// Reloads the page when the document reports a sharing update, so it needs a page view model
    /// to be set.
    /// </summary>
    private void ToolDocument_SharingUpdated()
    {
      _pageViewModel.ReloadPage();
    }

    private DataLog.LoggingState _dataLoggingState = DataLog.LoggingState.NotLogging;
    public DataLog.LoggingState DataLoggingState
    {
      get { return _dataLoggingState; }
      set
      {
        _dataLoggingState = value;
        SignalPropertyChanged("DataLoggingState");
      }
    }

    /// <summary>
    /// Callback given to DataLogProvider, which keeps DataLoggingState in step with file logging.
    /// </summary>
    private void DataLoggingToFileChanged(DataLog.LoggingState loggingState)
    {
      DataLoggingState = loggingState;
    }

    /// <summary>
    /// Null when not connected.
    /// </summary>
    private IApplicationProtocolFactory GetApplicationProtocolFactory()
    {
      if (_network == null)
        return null;

      return _network.ApplicationProtocolFactory;
    }

    /// <summary>
    /// Settings editors are closed without checking the result. The settings MRU count hidden by
    /// design mode is restored, and the SID directory subscription added in LoadDesignEnvironment
    /// is removed.
    /// </summary>
    protected virtual void GoToRunMode()
    {
      SetToolDocumentServiceProvider();
      SettingsManagerService.CloseSettingsEditors(false);
      StatusBarViewModel.IsDesigningChanged(false);
      UnloadDesignEnvironment();
      SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = ApplicationProperties.SettingsMruCount.Value;
      ApplicationProperties.Singleton.SidFileDirectoriesChanged -= SidFileDirectoriesChanged;
    }

    protected void SetToolDocumentServiceProvider()
    {
      _toolDocument.ServiceProvider = this;
    }

    /// <summary>
    /// Create a dictionary of security credentials, keyed by a new device ID and SID Specification combination.
    /// This is useful for associating logins with new devices after firmware updates or replacements.
    /// </summary>
    private Dictionary<DeviceIdAndSidSpecification, object> CreateSecurityCredentials()
    {
      // Returns null both when there is no network and when no session is logged in with
      // credentials.
      if (_network == null)
        return null;

      var securityCredentials = new Dictionary<DeviceIdAndSidSpecification, object>();
      foreach (ISession session in _network.Sessions)
      {
        if (session.IsLoggedInWithCredentials)
        {
          // Each session's device ID and specification pair must be unique, because Dictionary.Add
          // rejects a duplicate key.
          securityCredentials.Add(
            new DeviceIdAndSidSpecification(session.DeviceId, session.SidDocument.Specification),
            session.Security.LastLoginCredentials);
        }
      }

      return securityCredentials.Count <= 0 ? null : securityCredentials;
    }

    /// <summary>
    /// The saver is built with the current network, which may be null, and is disposed by
    /// RunSettingsAction once the wizard closes.
    /// </summary>
    public void RunSettingsSaveAction(string statusText, string procedureTitle, Image procedureImage)
    {
      RunSettingsAction(
        (wizardUI, syncObj) => new SettingsSaver(wizardUI, _network, this, Synchronizer),
        statusText,
        procedureTitle, 
        procedureImage);
    }

    public void RunSettingsLoadAction(string statusText, string procedureTitle, Image procedureImage)
    {
      RunSettingsAction(
        (wizardUI, syncObj) => new SettingsLoader(wizardUI, _network, this, Synchronizer),
        statusText, 
        procedureTitle, 
        procedureImage);
    }

    /// <summary>
    /// With a network, the user may first save pending values; canceling aborts before
    /// communications are suspended. After the modal wizard, communications are restored. If no
    /// sessions remain, the disconnect handler is called directly to clear Network and its
    /// subscriptions.
    /// </summary>
    private void RunSettingsAction(SettingsAction settingsAction, string statusText, string procedureTitle, Image procedureImage)
    {
      if (_network != null)
      {
        if (!_saveValuesViewModel.PromptToSaveValuesAndContinue())
          return;

        _network.SuspendCommunications();
      }

      StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates(statusText);
      using (var wizardUI = new WizardUI(procedureTitle, procedureImage))
      {
        // The action object is disposed when the wizard closes, before the wizard UI itself.
        using (settingsAction(wizardUI, Synchronizer))
        {
          wizardUI.ShowDialog(new WindowWrapper(MainWindow));
        }
      }

      if (_network != null)
      {
        _network.RestoreCommunications();

        if (_network.Sessions.Length == 0)
        {
          _network_Disconnected(_network);
        }
      }
      StatusBarViewModel.RestoreCommunicationsUpdateListening();
    }

    protected PresentationFactory PresentationFactory { get; }

    /// <summary>
    /// The page reloads whenever license authorization changes. DestroyPageView removes this
    /// subscription.
    /// </summary>
    protected void SetPageViewModel( IPageViewModel pageViewModel )
    {
      _pageViewModel = pageViewModel;
      LicenseProvider.LicenseAuthorizationChanged += _pageViewModel.ReloadPage;
    }

    /// <summary>
    /// If settings editors refuse to close, Designing is set back to false, which runs GoToRunMode.
    /// Design mode needs a current view, so the first online view is taken when none is selected.
    /// The settings MRU list is hidden by showing zero entries.
    /// </summary>
    private void GoToDesignMode()
    {
      try
      {
        UserInteraction.Wait();
        if (!SettingsManagerService.CloseSettingsEditors(false))
        {
          Designing = false;
          return;
        }

        PrepareToGoToDesignMode();

        if (_toolDocument.CurrentOnlineView == null)
        {
          _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
        }

        LoadDesignEnvironment();

        ShowDesignToolsWindow();
        StatusBarViewModel.IsDesigningChanged(true);
        SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = 0;
      }
      finally
      {
        UserInteraction.StopWaiting();
      }
    }

    protected virtual void PrepareToGoToDesignMode()
    {
      HideAllHistory();
    }

    /// <summary>
    /// When the design environment is loaded, the document's service provider is pointed back at
    /// this object for run mode. Subclasses extend this method.
    /// </summary>
    protected virtual void UnloadDesignEnvironment()
    {
      if (IsDesignEnvironmentLoaded)
        SetToolDocumentServiceProvider();
      HideAllHistory();
    }

    private ISidDocumentProvider SidDocumentProvider
    {
      get { return (ISidDocumentProvider)GetService(typeof(ISidDocumentProvider)); }
    }

    /// <summary>
    /// While designing, a change to the SID file directories reassigns SID documents. GoToRunMode
    /// removes the subscription.
    /// </summary>
    protected virtual void LoadDesignEnvironment()
    {
      ApplicationProperties.Singleton.SidFileDirectoriesChanged += SidFileDirectoriesChanged;
      _sidDocumentAssigner.AssignSidDocuments(MainWindow, UserInteraction, _toolDocument);
    }

    /// <summary>
    /// Produces "Pump.wtool - Obtanix &lt;product&gt;", or "Obtanix &lt;product&gt;" with no file.
    /// </summary>
    private void SetMainWindowTitle(string filename)
    {
      // The title is built in steps, and each assignment raises MainWindowTitle. Only the file
      // name part of the path is used.
      MainWindowTitle = string.Empty;
      if (!string.IsNullOrEmpty(filename))
      {
        MainWindowTitle = Path.GetFileName(filename) + " - ";
      }
      MainWindowTitle = MainWindowTitle + "Obtanix " + ProductName;
    }

    public bool IsToolOpen()
    {
      return _toolDocument != null;
    }

    /// <summary>
    /// Asks at most once per application settings. The prompted flag is set whether or not the user
    /// approves a language, and nothing happens when the tool has no localized resources.
    /// </summary>
    public void PromptForLanguageSelection()
    {
      if (!LocalizationProvider.ResourceLocalesAvailable)
        return;

      if (ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture == true)
        return;

      var languageSelectionViewModel = new LanguageSelectionViewModel(new LanguageSelectionView(), MainWindow);
      var result = languageSelectionViewModel.ShowDialog();
      if (result.Approved)
        languageSelectionViewModel.AssignSelectedLanguage();
      ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture = true;
    }

    #region ISaveViewModel Members

    public void SaveTool()
    {
      Save();
    }

    public bool CanSaveTool()
    {
      // Saving is blocked when the registered SID document provider is a sealed tool document.
      return ToolOpen && (!(_serviceContainer.GetService(typeof(ISidDocumentProvider)) is SealedToolDocument));
    }

    public void SaveToolAs()
    {
      SaveAs();
    }

    #endregion

    /// <summary>
    /// A tool with no file name, which is the case for a new tool, or a .wprj file goes through
    /// Save As. Callers treat Cancel as not saved.
    /// </summary>
    private MessageBoxResult Save()
    {
      if (_toolDocument.FileName == null || _toolDocument.FileName.EndsWith(".wprj"))
        return SaveAs();

      if (!SaveToolDocument(_toolDocument.FileName))
        return MessageBoxResult.Cancel;

      return MessageBoxResult.OK;
    }

    /// <summary>
    /// The title and the MRU list change only after a successful write.
    /// </summary>
    private MessageBoxResult SaveAs()
    {
      var fileDialog = new SaveFileDialog
      {
        Filter = "Tools (*.wtool)|*.wtool",
        Title = "Save"
      };

      if (_toolDocument.FileName != null)
      {
        if (_toolDocument.FileName.EndsWith(".wprj"))
        {
          // A project file is offered under the tool extension, so "Plant.wprj" is suggested as
          // "Plant.wtool".
          fileDialog.FileName = _toolDocument.FileName.Replace(".wprj", ".wtool");
        }
        else
        {
          fileDialog.FileName = _toolDocument.FileName;
        }
      }
      else
      {
        fileDialog.InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory;
      }

      bool? dialogResult = fileDialog.ShowDialog();
      if (dialogResult == false)
        return MessageBoxResult.Cancel;

      if (!SaveToolDocument(fileDialog.FileName))
        return MessageBoxResult.Cancel;
      SetMainWindowTitle(fileDialog.FileName);
      UpdateToolsMruMenu(fileDialog.FileName);
      return MessageBoxResult.OK;
    }

    /// <summary>
    /// Needs an open tool whose unsaved changes the user agrees to save first.
    /// </summary>
    public void CreateSealedTool()
    {
      if (_toolDocument == null)
      {
        return;
      }

      if (EnsureToolSaved("Create a sealed tool") == MessageBoxResult.Cancel)
      {
        return;
      }

      UserInteraction.Wait();
      try
      {
        new ToolDeploymentViewModel(new ToolDeploymentView(), MainWindow, _toolDocument, this, UserInteraction, ConversionBinder, ContextProvider).ShowDialog();
      }
      finally
      {
        UserInteraction.StopWaiting();
      }
    }

    /// <summary>
    /// A read-only target stops the save. Otherwise the existing file is backed up first; a failed
    /// write removes the partly written file and puts the backup back.
    /// </summary>
    private bool SaveToolDocument(string fileName)
    {
      if (WarnReadOnlyFile(fileName))
      {
        return false;
      }
      Trace.WriteLine("Saving tool:  " + fileName);
      var backupToolFile = new BackupFile(fileName);
      backupToolFile.Backup();
      try
      {
        WriteTool(fileName);
      }
      catch (Exception ex)
      {
        MessageBox.Show(MainWindow, "Error saving the file '" + Path.GetFileName(fileName) + "':\n\n" + ex.Message, ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        File.Delete(fileName);
        RestoreBackupFile(backupToolFile);
        return false;
      }
      return true;
    }

    private void WriteTool(string fileName)
    {
      Stream stream = null;
      UserInteraction.Wait();
      try
      {
        // FileMode.Create truncates an existing file, and FileShare.None keeps others out while
        // the page and settings editors are flushed into the document and it is written.
        stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
        if (_pageViewModel != null)
          _pageViewModel.Save();
        SettingsManagerService.SaveDesignedEditors();
        _toolDocument.SaveTo(fileName, stream);
      }
      finally
      {
        UserInteraction.StopWaiting();
        if (stream != null)
        {
          stream.Close();
        }
      }
    }

    /// <summary>
    /// True means the file exists and is read-only, the user has been told, and the save must stop.
    /// </summary>
    private bool WarnReadOnlyFile(string filePath)
    {
      if (File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
      {
        MessageBox.Show(MainWindow, "Cannot save the file '" + Path.GetFileName(filePath) + "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.", ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
        return true;
      }
      return false;
    }

    private void RestoreBackupFile(BackupFile backupToolFile)
    {
      try
      {
        backupToolFile.Restore();
      }
      catch (IOException ex)
      {
        // Only IOException from the restore is shown to the user; other exceptions propagate.
        MessageBox.Show(MainWindow, ex.Message, ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    public virtual void GotFocus()
    {
    }

    /// <summary>
    /// Page commands forward to PagesViewModel, and their Can methods mirror its state.
    /// </summary>
    public void GotoPreviousPage()
    {
      PagesViewModel.GotoPreviousPage();
    }

    public bool CanGotoPreviousPage()
    {
      return PagesViewModel.CanGotoPreviousPage();
    }

    public void GotoNextPage()
    {
      PagesViewModel.GotoNextPage();
    }

    public bool CanGotoNextPage()
    {
      return PagesViewModel.CanGotoNextPage();
    }

    public void InsertPageBefore()
    {
      PagesViewModel.InsertPageBefore();
    }

    public bool CanInsertPageBefore()
    {
      return PagesViewModel.CanInsertPageBefore();
    }

    public void InsertPageAfter()
    {
      PagesViewModel.InsertPageAfter();
    }

    public bool CanInsertPageAfter()
    {
      return PagesViewModel.CanInsertPageAfter();
    }

    public void DeletePage()
    {
      PagesViewModel.DeleteCurrentPage();
    }

    public bool CanDeletePage()
    {
      return PagesViewModel.CanDeleteCurrentPage();
    }

    public void PageNavigateBackward()
    {
      PageHistoryViewModel.BackwardNavigationRequested();
    }

    public bool CanPageNavigateBackward()
    {
      return PageHistoryViewModel.CanNavigateBackwards;
    }

    public void PageNavigateForward()
    {
      PageHistoryViewModel.ForwardNavigationRequested();
    }

    public bool CanPageNavigateForward()
    {
      return PageHistoryViewModel.CanNavigateForwards;
    }

    /// <summary>
    /// Search runs over the pages with a null parameter document.
    /// </summary>
    public void Search()
    {
      _searchViewFactory.BuildPageBasedSearchView( PagesViewModel, new NullParameterDocument(), false );
    }

    public bool CanSearch()
    {
      return ToolDocument != null && ToolDocument.CurrentOnlineView != null;
    }

    /// <summary>
    /// True when there is no network or the user chose to go on after the save-values prompt.
    /// Callers such as window closing and tool closing stop on false.
    /// </summary>
    private bool PromptAndDisconnect()
    {
      if (Network == null) 
        return true;

      if (!_saveValuesViewModel.PromptToSaveValuesAndContinue())
        return false;

      Network.Disconnect();
      return true;
    }

    /// <summary>
    /// The error box is posted through the synchronizer rather than shown inside the callback.
    /// </summary>
    private void _network_ConnectFailed(string deviceId)
    {
      Synchronizer.BeginInvoke(new Action(() => MessageBox.Show(MainWindow,
        string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", deviceId),
        ProductName, MessageBoxButton.OK, MessageBoxImage.Error)), null);
    }

    /// <summary>
    /// Clears the network, returns to the disconnected state, and releases the save-values view
    /// model created in MakeInitialConnection.
    /// </summary>
    private void _network_Disposed(INetwork network)
    {
      Network = null;
      NotifyNetworkChanged();
      GoToDisconnectedState();
      _saveValuesViewModel.PropertyChanged -= SaveValuesViewModelPropertyChanged;
      _saveValuesViewModel.Dispose();
      _saveValuesViewModel = null;
    }

    /// <summary>
    /// GoToDisconnectedState and the unsubscribes use Network, so Network is cleared, and
    /// NetworkChanged raised, last. The save-values view model is kept here and is only released
    /// in _network_Disposed.
    /// </summary>
    private void _network_Disconnected(INetwork network)
    {
      GoToDisconnectedState();
      Network.SessionCreated -= SessionCreated;
      Network.Disposed -= _network_Disposed;
      Network.Disconnected -= _network_Disconnected;
      Network = null;
      NotifyNetworkChanged();
    }

    /// <summary>
    /// In run mode with more than one online view, the current view is cleared so the next
    /// connection selects one again. A single view is kept.
    /// </summary>
    private void GoToDisconnectedState()
    {
      IsConnected = false;
      CanConfigureConnection = true;
      CanConfigureCommunications = false;

      if (!Designing && _toolDocument != null && _toolDocument.OnlineViews.Count > 1 && _toolDocument.CurrentOnlineView != null)
      {
        _toolDocument.CurrentOnlineView = null;
      }
    }

    /// <summary>
    /// Per-session subscriptions are removed in SessionDisposed.
    /// </summary>
    private void SessionCreated(ISession session)
    {
      session.Connected += SessionConnected;
      session.Disposed += SessionDisposed;
    }

    /// <summary>
    /// Marks the application as connected. View selection is skipped in design mode and when a view
    /// was already active on an existing connection. If no view gets selected, a disconnect is
    /// posted through the synchronizer.
    /// </summary>
    private void SessionConnected(ISession session, bool isReconnecting)
    {
      bool wasConnected = IsConnected;
      IsConnected = true;
      CanConfigureConnection = Network.CanConnect;

      if (IsDesignEnvironmentLoaded)
      {
        return;
      }

      if (wasConnected && _toolDocument.CurrentOnlineView != null)
      {
        return;
      }

      // With AlwaysPromptForViews set the user picks any view; otherwise the controller matches a
      // view to the session's SID specification.
      bool selectedView = false;
      if (ApplicationProperties.Singleton.AlwaysPromptForViews)
      {
        selectedView = _toolController.SelectView();
      }
      else
      {
        selectedView = _toolController.SelectView(session.SidDocument.Specification);
      }

      if (!selectedView)
      {
        Synchronizer.BeginInvoke(new Action(() =>
        {
          PromptAndDisconnect();
        }), null);
      }
    }

    private void SessionDisposed(ISession session)
    {
      session.Connected -= SessionConnected;
      session.Disposed -= SessionDisposed;
    }

    /// <summary>
    /// Network events are subscribed before NotifyNetworkChanged, so listeners see a fully wired
    /// network.
    /// </summary>
    private void InitializeNetworkOnConnection()
    {
      Network.SessionCreated += SessionCreated;
      Network.Disposed += _network_Disposed;
      Network.Disconnected += _network_Disconnected;
      IsConnected = true;
      NotifyNetworkChanged();
    }

    /// <summary>
    /// A null network just clears Network. Events are subscribed before Connect so sessions it
    /// creates are caught. A single-device network, or one that cannot connect further, turns off
    /// connection configuration. The save-values view model reads BindingCache, so a tool has to be
    /// open.
    /// </summary>
    private void MakeInitialConnection(INetwork network)
    {
      Network = network;
      if (Network == null)
        return;

      InitializeNetworkOnConnection();
      ConfiguringCommunications = true;
      Network.Connect(true, _network_ConnectFailed);
      if (Network.IsSingleDeviceNetwork || !Network.CanConnect)
        CanConfigureConnection = false;

      _saveValuesViewModel = new SaveValuesViewModel(Network, BindingCache, MainWindow, UserInteraction, Synchronizer);
      _saveValuesViewModel.PropertyChanged += SaveValuesViewModelPropertyChanged;
    }

    /// <summary>
    /// Only CanSaveValues is forwarded, so command bindings on this view model update.
    /// </summary>
    private void SaveValuesViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("CanSaveValues"))
      {
        SignalPropertyChanged("CanSaveValues");
      }
    }

    /// <summary>
    /// Runs entirely on the synchronizer. The connection panel is created only on the first
    /// activation, serial ports are refreshed, commands re-query, and then the startup file, if
    /// any, is opened.
    /// </summary>
    public void SharedSerialHostActivationComplete()
    {
      Synchronizer.BeginInvoke(new Action(() =>
      {
        StartViewModel.AllowSettingsCreationFromDevice = true;
        if (ConnectionPanelViewModel == null)
        {
          ConnectionPanelViewModel = new ConnectionPanelViewModel(Networks);
          ConnectionPanelViewModel.DeviceConnectionRequested += DeviceConnectionRequested;
        }
        Networks.RefreshSerialPorts(Synchronizer, SharedSerialClient);

        CommandManager.InvalidateRequerySuggested();
        SignalPropertyChanged("CanConfigureConnection");
        if (!string.IsNullOrEmpty(_startupFileName) && UserInteraction != null)
        {
          OpenFileOnStartup();
        }
      }), null);
    }
    /// <summary>
    /// Removes the license subscription added in SetPageViewModel before disposing the page view
    /// model.
    /// </summary>
    protected virtual void DestroyPageView()
    {
      LicenseProvider.LicenseAuthorizationChanged -= _pageViewModel.ReloadPage;
      _pageViewModel.Dispose();
      _pageViewModel = null;
    }

    public ILicenseProvider LicenseProvider
    {
      get { return (ILicenseProvider)GetService(typeof(ILicenseProvider)); }
    }

    /// <summary>
    /// Ignored when no tool is open. Otherwise SID documents are reassigned to the current tool.
    /// </summary>
    protected void SidFileDirectoriesChanged(List<string> directories)
    {
      if (_toolDocument == null)
      {
        return;
      }

      _sidDocumentAssigner.AssignSidDocuments(MainWindow, UserInteraction, _toolDocument);
    }

    /// <summary>
    /// Stored as the UseDefaultPort application property, which ConfiguringConnection uses to
    /// connect without showing the panel.
    /// </summary>
    public bool AlwaysConnectToLastSelectedNetwork
    {
      get { return ApplicationProperties.Singleton.UseDefaultPort; }
      set { ApplicationProperties.Singleton.UseDefaultPort = value; }
    }

    /// <summary>
    /// The chosen network's ToString() becomes the default port name that ConfiguringConnection
    /// later looks up in Networks. A request for a different network while one is in use is
    /// refused; a request for the same network reconnects it.
    /// </summary>
    public void DeviceConnectionRequested(object network)
    {
      ConfiguringConnection = false;
      ApplicationProperties.Singleton.UseDefaultPort = AlwaysConnectToLastSelectedNetwork;
      if (network != null)
        ApplicationProperties.Singleton.DefaultComPort = network.ToString();

      // The comparison is by reference, since network is typed as object.
      if (Network != null && network != Network)
      {
        MessageBox.Show(MainWindow, "Connection can be made with only one network at a time.", ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
      }

      CanConfigureCommunications = true;

      if (Network == null)
      {
        MakeInitialConnection((INetwork)network);
      }
      else
      {
        Network.Connect(true, _network_ConnectFailed);
      }
    }

    public bool CanConnect()
    {
      return true;
    }

    /// <summary>
    /// Ignored while there is no network or no session. Otherwise communications stay in
    /// configuring mode until every session is connected and bound.
    /// </summary>
    private void _networkUI_CommunicationStatusChanged(bool allSessionsConnectedAndBound)
    {
      if (Network == null || Network.Sessions.Length == 0)
        return;
      ConfiguringCommunications = !allSessionsConnectedAndBound;
    }

    private void _networkUI_SessionDisconnectRequested(ISession[] sessions)
    {
      if (Network != null)
        Network.Disconnect(sessions);
    }

    public void SaveSettingsFromDevice()
    {
      RunSettingsSaveAction("Saving Settings", "Save Settings from Device to File", Properties.Resources.ReadFromDevice_48x48);
    }

    public bool CanSaveSettingsFromDevice()
    {
      return SharedSerialClient != null;
    }

    /// <summary>
    /// A null file name comes from the start panel's browse action and shows the open dialog.
    /// </summary>
    private void StartPanelOpenToolRequested(string filename)
    {
      if (filename == null)
      {
        OpenTool();
        return;
      }

      OpenToolDocument(filename);
    }

    /// <summary>
    /// The returned object is disposed once the wizard dialog closes.
    /// </summary>
    private delegate IDisposable SettingsAction(WizardUI wizardUI, ISynchronizeInvoke syncObj);

    private void StartPanelCreateToolRequested()
    {
      NewTool();
    }
    /// <summary>
    /// Reads the view from the document rather than from the argument, so the Designing setter can
    /// call this directly. With connected devices, the controller also selects the devices for the
    /// new view.
    /// </summary>
    private void CurrentOnlineViewChanged(BaseView newView)
    {
      if (_toolController != null)
        _toolController.Refresh(_toolDocument.CurrentOnlineView);
      if (CurrentCommunicationsPanelViewModel != null)
        CurrentCommunicationsPanelViewModel.Refresh(_toolDocument.CurrentOnlineView);

      if (Network != null && Network.ConnectedDeviceCount > 0)
      {
        _toolController.SelectDevice(Network.Sessions, Network);
      }

      SignalPropertyChanged("ViewSelected");
    }

    /// <summary>
    /// Returns null when the user cancels the specification selector.
    /// </summary>
    protected ToolDocument PromptUserForNewTool()
    {
      var specViewModel = new SidSpecSelectorViewModel(new SidSpecSelectorView(), _serviceContainer, MainWindow)
      {
        Message = SelectSpecificationForNewToolMessage
      };

      if (specViewModel.ShowDialog().Canceled)
        return null;

      return new ToolDocument(specViewModel.SidDocument);
    }

    /// <summary>
    /// An ITrendService request also creates the trend window on first use and shows it each time,
    /// returning its view model.
    /// </summary>
    public virtual object GetService(Type serviceType)
    {
      if (serviceType == typeof(ITrendService))
      {
        if (_trendView == null)
        {
          _trendView = new TrendView();
          _trendView.DataContext = new TrendViewModel(_dataLogProvider, _trendView);
          _trendView.Closed += TrendViewClosed;
        }

        _trendView.Show();
        return _trendView.DataContext;
      }
      if (serviceType == typeof(IWriteConstraintChangeService))
      {
        return StatusBarViewModel;
      }
      if (serviceType == typeof(IToolDocumentProvider) || serviceType == typeof (INetworkProvider))
      {
        return this;
      }
      if (serviceType == typeof(ISettingsPagesService))
      {
        return _toolDocument;
      }
      if (serviceType == typeof(DataLogProvider))
      {
        return _dataLogProvider;
      }
      if (serviceType == typeof(IUserInteraction))
      {
        return UserInteraction;
      }
      if (serviceType == typeof(PagesViewModel))
      {
        return PagesViewModel;
      }
      if (serviceType == typeof(PageHistoryViewModel))
      {
        return PageHistoryViewModel;
      }
      // Device applications come from the current online view, or from the document's own service
      // lookup when no view is selected. With no tool, the request reaches the container.
      if (serviceType == typeof (DeviceApplications) && ToolDocument != null)
      {
        if (ToolDocument.CurrentOnlineView == null)
          return ToolDocument.GetService(serviceType);
        return ToolDocument.CurrentOnlineView.DeviceApplications;
      }
      if (serviceType == typeof (IConnectionViewModel))
      {
        return this;
      }
      return _serviceContainer.GetService(serviceType);
    }

    /// <summary>
    /// The view model is disposed with its window, so the next trend request builds a new pair.
    /// </summary>
    private void TrendViewClosed(object sender, EventArgs e)
    {
      ((TrendViewModel)_trendView.DataContext).Dispose();
      _trendView = null;
    }

    /// <summary>
    /// An unchanged tool returns OK. If the user declines to save, Cancel is returned; otherwise
    /// the result of Save is passed back.
    /// </summary>
    protected MessageBoxResult EnsureToolSaved(string action)
    {
      if (!_toolDocument.HasChanged)
        return MessageBoxResult.OK;

      if (MessageBox.Show(MainWindow, "You must save your tool before you can " + action + ".\n\nWould you like to save it now?",
                          ProductName, MessageBoxButton.YesNo, MessageBoxImage.Error)
          == MessageBoxResult.No)
        return MessageBoxResult.Cancel;

      return Save();
    }

    protected virtual void SetDesignerHandlesKeyboardInput(bool handleKeyboardInput)
    {
      // Allow subclasses to set keyboard focus here.
    }

    /// <summary>
    /// A culture change reloads the current page only while a tool is open.
    /// </summary>
    private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
    {
      if (_toolDocument == null)
      {
        return;
      }

      _pageViewModel.ReloadPage();
    }
  }
}
