/*
 * The main ribbon window builds the application's view models and commands, then binds to itself
 * so the XAML can reach them. All connection-dependent view models share the Aux object of the
 * ConnectionsViewModel, the notification list and the cache manager. On load it reloads the cached
 * database and security library and then reapplies the saved user settings. On closing it
 * disconnects, caches the current files and writes the settings back, falling back to reset
 * defaults if anything throws. The record manager is kept as a single window and is reopened with
 * its saved settings.
 */
using LECMAuxKnockRTCDC.ViewModels;
using LECMAuxKnockRTCDC.Views;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.ViewModels;
using LECMAuxPlatform.Core.Views;
using ObdaFen.Common.Commands;
using ObdaFen.Core.CAN;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace LECMAuxKnockRTCDC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// Notification list shared with ConnectionsViewModel and DemoModeViewModel; OnLoaded also
        /// posts cache load results to it.
        /// </summary>
        private UserNotificationListViewModel mUserNotificationsListViewModel;

        /// <summary>
        /// Owns the Aux object that the background, overview, monitor and demo view models all
        /// receive, so it must be built before them.
        /// </summary>
        private ConnectionsViewModel mConnectionsViewModel;
        private OverviewViewModel mOverviewViewModel;
        private BackgroundViewModel mBackgroundViewModel;
        /// <summary>
        /// Holds the caching flag, cached file paths, the cache directory and the saved overview
        /// and monitor user views; it is shared by most view models here.
        /// </summary>
        private AppCacheManagerViewModel mAppCacheManagerViewModel;
        private AppOverlayManagerViewModel mAppOverlayManagerViewModel;
        private MonitorViewModel mMonitorViewModel;
        private DemoModeViewModel mDemoModeViewModel;
        /// <summary>
        /// Null whenever no record manager window is open; the window's Closed handler sets it back
        /// to null, which keeps at most one instance alive.
        /// </summary>
        private RecordManagerWindowView mRecordManagerView;

        /// <summary>
        /// Command backing fields are assigned once in the constructor and never replaced, so the
        /// getters raise no change notifications.
        /// </summary>
        private ICommand mExitCommand;
        private ICommand mSwitchToHomeViewCommand;
        private ICommand mSetUIThemeCommand;
        private ICommand mOpenRecordManagerCommand;

        #region Commands

        public ICommand ExitCommand
        {
            get { return mExitCommand; }
        }

        public ICommand SwitchToHomeViewCommand
        {
            get { return mSwitchToHomeViewCommand; }
        }

        /// <summary>
        /// The binding name is SetUITheme, not SetUIThemeCommand, so XAML must refer to it by this
        /// property name.
        /// </summary>
        public ICommand SetUITheme
        {
            get { return mSetUIThemeCommand; }
        }

        public ICommand OpenRecordManagerCommand
        {
            get { return mOpenRecordManagerCommand; }
        }

        #endregion Commands

        #region Properties

        public string WindowTitle
        {
            get { return string.Format("LECM Aux Knock RTCDC {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()); }
        }

        /// <summary>
        /// These view model properties have no change notification, so they are filled before
        /// DataContext is set and never replaced afterwards.
        /// </summary>
        public OverviewViewModel OverviewViewModel
        {
            get { return mOverviewViewModel; }
        }

        public ConnectionsViewModel ConnectionsViewModel
        {
            get { return mConnectionsViewModel; }
        }

        public BackgroundViewModel BackgroundViewModel
        {
            get { return mBackgroundViewModel; }
        }

        public UserNotificationListViewModel UserNotificationsListViewModel
        {
            get { return mUserNotificationsListViewModel; }
        }

        public AppCacheManagerViewModel AppCacheManagerViewModel
        {
            get { return mAppCacheManagerViewModel; }
        }

        public AppOverlayManagerViewModel AppOverlayManagerViewModel
        {
            get { return mAppOverlayManagerViewModel; }
        }

        public MonitorViewModel MonitorViewModel
        {
            get { return mMonitorViewModel; }
        }

        public DemoModeViewModel DemoModeViewModel
        {
            get { return mDemoModeViewModel; }
        }

        #endregion Properties

        /// <summary>
        /// The constructor.
        /// </summary>
        public MainWindow()
        {
            // Named XAML elements such as MainRibbon and MonitorSetViewRibbonGallery exist only
            // after this call.
            InitializeComponent();

            // No record manager window exists yet; ExecuteOpenRecordManagerCommand creates it on
            // first use.
            mRecordManagerView = null;

            // Create low level view models
            mUserNotificationsListViewModel = new UserNotificationListViewModel();
            // Low-level view models come first because the high-level constructors below take them
            // as arguments.
            mAppOverlayManagerViewModel = new AppOverlayManagerViewModel();
            // The caching flag comes from saved settings; OnClosing writes it back, or forces it
            // to false after an error.
            mAppCacheManagerViewModel = new AppCacheManagerViewModel(Properties.Settings.Default.IsCachingEnabled);

            // Create high level view models
            mConnectionsViewModel = new ConnectionsViewModel(this.mUserNotificationsListViewModel, mAppCacheManagerViewModel, mAppOverlayManagerViewModel);
            // Each of these dependents receives the same Aux instance, so connection changes made
            // through ConnectionsViewModel are visible to all of them.
            mBackgroundViewModel = new BackgroundViewModel(mConnectionsViewModel.Aux);
            mOverviewViewModel = new OverviewViewModel(mConnectionsViewModel.Aux, mAppCacheManagerViewModel);
            mMonitorViewModel = new MonitorViewModel(mConnectionsViewModel.Aux, mAppCacheManagerViewModel);
            mDemoModeViewModel = new DemoModeViewModel(mConnectionsViewModel.Aux, mUserNotificationsListViewModel, mAppCacheManagerViewModel);

            // Create Commands
            this.mExitCommand = new RelayCommand(ExecuteExit, CanExecuteExit);
            // Each RelayCommand pairs an execute handler with its can-execute predicate from the
            // Command Handlers region.
            this.mSwitchToHomeViewCommand = new RelayCommand(ExecuteSwitchToHomeViewCommand, CanExecuteSwitchToHomeViewCommand);
            this.mSetUIThemeCommand = new RelayCommand(ExecuteSetUIThemeCommand, CanExecuteSetUIThemeCommand);
            this.mOpenRecordManagerCommand = new RelayCommand(ExecuteOpenRecordManagerCommand, CanExecuteOpenRecordManagerCommand);

            // Set last, so bindings resolve only after every view model and command above exists.
            DataContext = this;
        }

        /// <summary>
        /// Restores state in a fixed order: cached database, then cached security library, then
        /// device, channel, connection and view settings. Each awaited load reports its own
        /// failure, so the later steps still run.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs only when caching is on and a cached database file is recorded.
            if (mAppCacheManagerViewModel.IsCachingEnabled &&
                mAppCacheManagerViewModel.HasCachedDatabaseFile)
            {
                // The continuation runs on the UI synchronization context, so notifications are
                // added on the UI thread. Because it checks IsFaulted instead of rethrowing, the
                // awaited continuation task completes normally even when the load fails.
                await mConnectionsViewModel
                    .LoadDatabase(mAppCacheManagerViewModel.CachedDatabaseFile)
                    .ContinueWith((tsk) => 
                    {
                        // GetBaseException unwraps the AggregateException so the innermost error
                        // message is shown to the user.
                        if (tsk.IsFaulted)
                        {
                            mUserNotificationsListViewModel.AddNotification(
                                new UserNotificationViewModel(new UserNotificationModel(
                                    LECMAuxPlatform.Core.Enumerations.UserNotificationType.Danger,
                                    "Database Cache Load Error",
                                    string.Format("Failed to load cached database '{0}.'\n{1}", Path.GetFileName(mAppCacheManagerViewModel.CachedDatabaseFile), tsk.Exception.GetBaseException().Message),
                                    true),
                                    mUserNotificationsListViewModel.RemoveNotification));
                        }
                        else
                        {
                            mUserNotificationsListViewModel.AddNotification(
                                new UserNotificationViewModel(new UserNotificationModel(
                                    LECMAuxPlatform.Core.Enumerations.UserNotificationType.Success,
                                    "Database Loaded From Cache",
                                    string.Format("Successfully loaded cached database '{0}.'", Path.GetFileName(mAppCacheManagerViewModel.CachedDatabaseFile)),
                                    true),
                                    mUserNotificationsListViewModel.RemoveNotification));
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // Restored before the check below, so a cached security library is loaded only when
            // saved settings do not select the default library.
            mConnectionsViewModel.UseDefaultSecurityLibrary = Properties.Settings.Default.UseDefaultSecurityLibrary;
            if (mAppCacheManagerViewModel.IsCachingEnabled &&
                mAppCacheManagerViewModel.HasCachedSecurityLibraryFile &&
                !mConnectionsViewModel.UseDefaultSecurityLibrary)
            {
                // Same pattern as the database load: the fault becomes a Danger notification, and
                // success becomes a Success notification.
                await mConnectionsViewModel
                    .LoadSecurityLibrary(mAppCacheManagerViewModel.CachedSecurityLibraryFile)
                    .ContinueWith((tsk) =>
                    {
                        if (tsk.IsFaulted)
                        {
                            mUserNotificationsListViewModel.AddNotification(
                                new UserNotificationViewModel(new UserNotificationModel(
                                    LECMAuxPlatform.Core.Enumerations.UserNotificationType.Danger,
                                    "Security Library Cache Load Error",
                                    string.Format("Failed to load cached security library '{0}.'\n{1}", Path.GetFileName(mAppCacheManagerViewModel.CachedSecurityLibraryFile), tsk.Exception.GetBaseException().Message),
                                    true),
                                    mUserNotificationsListViewModel.RemoveNotification));
                        }
                        else
                        {
                            mUserNotificationsListViewModel.AddNotification(
                                new UserNotificationViewModel(new UserNotificationModel(
                                    LECMAuxPlatform.Core.Enumerations.UserNotificationType.Success,
                                    "Security Library Loaded From Cache",
                                    string.Format("Successfully loaded cached security library '{0}.'", Path.GetFileName(mAppCacheManagerViewModel.CachedSecurityLibraryFile)),
                                    true),
                                    mUserNotificationsListViewModel.RemoveNotification));
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // A device is restored only when a name was saved and a device list exists; OnClosing
            // saves null when no device was selected.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SelectedDeviceName) &&
                ConnectionsViewModel.Aux.Devices != null)
            {
                // The comparison is case-sensitive and ordinal; if no device matches,
                // SetDeviceCommand is not run and the selection stays unchanged.
                if (ConnectionsViewModel.Aux.Devices.FirstOrDefault(x => x.Name.Equals(Properties.Settings.Default.SelectedDeviceName)) != null)
                {
                    ConnectionsViewModel.SetDeviceCommand.Execute(ConnectionsViewModel.Aux.Devices.First(x => x.Name.Equals(Properties.Settings.Default.SelectedDeviceName)));
                }
            }

            // select the last used kvaser channel only if it is currently available.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SelectedXCPKvaserChannel))
            {
                // The saved channel is applied only if it appears exactly in the current list;
                // otherwise Aux.Channel keeps its current value.
                foreach (string channelName in ConnectionsViewModel.Aux.AvailableChannels)
                {
                    if (channelName.Equals(Properties.Settings.Default.SelectedXCPKvaserChannel))
                    {
                        ConnectionsViewModel.Aux.Channel = channelName;
                        break;
                    }
                }
            }

            ConnectionsViewModel.Aux.InitializeAccess = Properties.Settings.Default.InitializeAccess;
            // The baud rate is stored as text produced by ToString in OnClosing; if parsing fails,
            // for example on an empty or unknown name, the current baud rate is kept.
            CANBaudRate baudRate;
            if (Enum.TryParse<CANBaudRate>(Properties.Settings.Default.BaudRate, out baudRate))
            {
                ConnectionsViewModel.Aux.BaudRate = baudRate;
            }
            
            // Each saved string is offered to every monitor connection: 2 strings and 3
            // connections give 6 restore attempts. TryRestoreSettingsFromConfigurationString
            // decides which attempts take effect.
            if (Properties.Settings.Default.MonitoredKvaserChannels != null)
            {
                foreach (string xcpKvaserConfigString in Properties.Settings.Default.MonitoredKvaserChannels)
                {
                    foreach (SharedMemoryRegionCANConnectionViewModel xcpkvaserConnection in ConnectionsViewModel.Aux.MonitorConnections)
                    {
                        xcpkvaserConnection.TryRestoreSettingsFromConfigurationString(xcpKvaserConfigString);
                    }
                }
            }

            // The password is restored only for a non-default security library; a null saved
            // password becomes an empty string.
            if (!mConnectionsViewModel.UseDefaultSecurityLibrary)
            {
                ConnectionsViewModel.Aux.Connection.SecurityPassword = Properties.Settings.Default.Password ?? string.Empty;
            }

            ConnectionsViewModel.AttemptReconnectOnLoss = Properties.Settings.Default.AttemptReconnectOnLoss;
            ConnectionsViewModel.UseDefaultCommunicationIdentifiers = Properties.Settings.Default.UseDefaultIdentifiers;
            // Custom identifiers are restored only when the view model provides these objects,
            // which mirrors the null checks in OnClosing.
            if (ConnectionsViewModel.CustomCommandIdentifier != null)
            {
                ConnectionsViewModel.CustomCommandIdentifier.IsExtended = Properties.Settings.Default.CustomCommandIdentifierIsExtended;
                ConnectionsViewModel.CustomCommandIdentifier.Identifier = Properties.Settings.Default.CustomCommandIdentifier;
            }
            if (ConnectionsViewModel.CustomResponseIdentifier != null)
            {
                ConnectionsViewModel.CustomResponseIdentifier.IsExtended = Properties.Settings.Default.CustomResponseIdentifierIsExtended;
                ConnectionsViewModel.CustomResponseIdentifier.Identifier = Properties.Settings.Default.CustomResponseIdentifier;
            }

            // Recorder capacities are restored here and saved back from the same recorders in
            // OnClosing.
            OverviewViewModel.RTCDCRecorder.Capacity = Properties.Settings.Default.OverviewRecorderCapacity;
            MonitorViewModel.Recorder.Capacity = Properties.Settings.Default.MonitorRecorderCapacity;

            // Select the last used Overview User View
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SelectedOverviewUserView))
            {
                // FirstOrDefault passes null to SetViewCommand when the saved name is not among
                // the cached overview views.
                OverviewViewModel.SetViewCommand.Execute(mAppCacheManagerViewModel.OverviewUserViews.FirstOrDefault(x => x.Name == Properties.Settings.Default.SelectedOverviewUserView));
            }

            // Select the last used Monitor User View
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SelectedMonitorUserView))
            {
                // The monitor view command receives null the same way if no view matches.
                MonitorViewModel.SetViewCommand.Execute(mAppCacheManagerViewModel.MonitorUserViews.FirstOrDefault(x => x.Name == Properties.Settings.Default.SelectedMonitorUserView));
                // The ribbon gallery selection is set separately, and only when a matching view
                // exists, so the gallery shows the restored monitor view.
                if (mAppCacheManagerViewModel.MonitorUserViews.Any(x => x.Name == Properties.Settings.Default.SelectedMonitorUserView) == true)
                {
                    MonitorSetViewRibbonGallery.SelectedItem = mAppCacheManagerViewModel.MonitorUserViews.First(x => x.Name == Properties.Settings.Default.SelectedMonitorUserView);
                }
            }
        }

        /// <summary>
        /// Never sets e.Cancel, so the window closes whatever happens here. It disconnects first,
        /// then caches the loaded files, then saves the settings that OnLoaded reads back.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                ConnectionsViewModel.Aux.Connection.Disconnect();

                if (mAppCacheManagerViewModel.IsCachingEnabled)
                {
                    // The database is cached under its path with the extension changed to .a2ls,
                    // so C:\data\engine.a2l becomes C:\data\engine.a2ls. CanExecute is checked
                    // with the same path before Execute runs.
                    if (ConnectionsViewModel.Database != null &&
                        mAppCacheManagerViewModel.CacheDatabaseCommand.CanExecute(System.IO.Path.ChangeExtension(ConnectionsViewModel.Database.FilePath, ".a2ls")))
                    {
                        mAppCacheManagerViewModel.CacheDatabaseCommand.Execute(System.IO.Path.ChangeExtension(ConnectionsViewModel.Database.FilePath, ".a2ls"));
                    }

                    // The security library is cached under its own unchanged file path, and only
                    // when one is loaded.
                    if (ConnectionsViewModel.SecurityLibrary != null &&
                        mAppCacheManagerViewModel.CacheSecurityLibraryCommand.CanExecute(ConnectionsViewModel.SecurityLibrary.FilePath))
                    {
                        mAppCacheManagerViewModel.CacheSecurityLibraryCommand.Execute(ConnectionsViewModel.SecurityLibrary.FilePath);
                    }
                }

                Properties.Settings.Default.IsCachingEnabled = mAppCacheManagerViewModel.IsCachingEnabled;
                Properties.Settings.Default.UseDefaultSecurityLibrary = ConnectionsViewModel.UseDefaultSecurityLibrary;
                Properties.Settings.Default.Password = ConnectionsViewModel.Aux.Connection.SecurityPassword;
                // A missing device is saved as null, which OnLoaded's IsNullOrEmpty check then
                // skips.
                Properties.Settings.Default.SelectedDeviceName = ConnectionsViewModel.Aux.Device == null ? null : ConnectionsViewModel.Aux.Device.Name;
                Properties.Settings.Default.UseDefaultIdentifiers = ConnectionsViewModel.UseDefaultCommunicationIdentifiers;
                Properties.Settings.Default.AttemptReconnectOnLoss = ConnectionsViewModel.AttemptReconnectOnLoss;
                if (ConnectionsViewModel.CustomCommandIdentifier != null)
                {
                    Properties.Settings.Default.CustomCommandIdentifier = ConnectionsViewModel.CustomCommandIdentifier.Identifier;
                    Properties.Settings.Default.CustomCommandIdentifierIsExtended = ConnectionsViewModel.CustomCommandIdentifier.IsExtended;
                }
                if (ConnectionsViewModel.CustomResponseIdentifier != null)
                {
                    Properties.Settings.Default.CustomResponseIdentifier = ConnectionsViewModel.CustomResponseIdentifier.Identifier;
                    Properties.Settings.Default.CustomResponseIdentifierIsExtended = ConnectionsViewModel.CustomResponseIdentifier.IsExtended;
                }

                Properties.Settings.Default.OverviewRecorderCapacity = OverviewViewModel.RTCDCRecorder.Capacity;
                Properties.Settings.Default.MonitorRecorderCapacity = MonitorViewModel.Recorder.Capacity;

                Properties.Settings.Default.SelectedXCPKvaserChannel = ConnectionsViewModel.Aux.Channel;
                Properties.Settings.Default.InitializeAccess = ConnectionsViewModel.Aux.InitializeAccess;
                Properties.Settings.Default.BaudRate = ConnectionsViewModel.Aux.BaudRate.ToString();
                // A new collection replaces the old one, so strings from connections that no
                // longer exist are dropped. It holds one string per monitor connection, in list
                // order.
                Properties.Settings.Default.MonitoredKvaserChannels = new StringCollection();
                foreach (SharedMemoryRegionCANConnectionViewModel xcpKvaserConnection in ConnectionsViewModel.Aux.MonitorConnections)
                {
                    Properties.Settings.Default.MonitoredKvaserChannels.Add(xcpKvaserConnection.SaveConfigurationsToString());
                }

                // Save last used Overview User View
                Properties.Settings.Default.SelectedOverviewUserView = OverviewViewModel.GetLastSelectedUserViewName();
                // Save last used Monitor User View
                Properties.Settings.Default.SelectedMonitorUserView = MonitorViewModel.GetLastSelectedUserViewName();

                // Nothing is persisted until this call, so an exception in any earlier step
                // discards all of the values assigned above.
                Properties.Settings.Default.Save();
            }
            catch
            {
                // Any exception in the try, including one from Disconnect, resets all settings to
                // defaults. Caching is then turned off so the next start does not load cached
                // files, and that state is saved.
                Properties.Settings.Default.Reset();
                Properties.Settings.Default.IsCachingEnabled = false;
                Properties.Settings.Default.Save();
            }
        }

        #region Command Handlers

        #region ExitCommand

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecuteExit(object parameter)
        {
            return true;
        }

        private void ExecuteExit(object parameter)
        {
            // Close raises Closing, so exiting through this command still runs OnClosing.
            Close();
        }

        #endregion ExitCommand

        #region SwitchToHomeViewCommand

        private bool CanExecuteSwitchToHomeViewCommand(object parameter)
        {
            return true;
        }

        private void ExecuteSwitchToHomeViewCommand(object parameter)
        {
            // Index 0 selects the first ribbon tab.
            this.MainRibbon.SelectedIndex = 0;
        }

        #endregion SwitchToHomeViewCommand

        #region SetUIThemeCommand

        private bool CanExecuteSetUIThemeCommand(object parameter)
        {
            // Enabled only when the parameter is an AppTheme, which also protects the cast in
            // ExecuteSetUIThemeCommand.
            if (parameter is LECMAuxPlatform.Core.Enumerations.AppTheme)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExecuteSetUIThemeCommand(object parameter)
        {
            ((App) App.Current).ChangeTheme((LECMAuxPlatform.Core.Enumerations.AppTheme) parameter);
        }

        #endregion SetUIThemeCommand

        #region HelpCommand

        /// <summary>
        /// Help uses routed command handlers instead of a RelayCommand and is enabled only while
        /// the help provider reports that help is available.
        /// </summary>
        private void CanExecuteHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Help.HelpProvider.HelpIsAvailable;
        }

        private void ExecuteHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Availability is checked again at execution time because it can change after
            // CanExecute last ran.
            if (Help.HelpProvider.HelpIsAvailable)
            {
                Help.HelpProvider.OpenHelp();
            }
        }

        #endregion HelpCommand

        #region OpenRecordManagerCommand

        private bool CanExecuteOpenRecordManagerCommand(object parameter)
        {
            return true;
        }

        private void ExecuteOpenRecordManagerCommand(object parameter)
        {
            // An open window is brought to the front instead of creating a second one; the early
            // return skips the Show call at the end.
            if (mRecordManagerView != null)
            {
                mRecordManagerView.Activate();
                return;
            }
            else
            {
                // Create the RecordManager
                string settingsFile = Path.Combine(mAppCacheManagerViewModel.AppCacheDirectory, "RecordManagerSettings.xml");
                // The manager receives the Aux model plus the overview RTCDC recorder, the
                // overview knock recorder and the monitor recorder, so it works on the same
                // recorders whose capacities are saved in OnClosing.
                this.mRecordManagerView = new RecordManagerWindowView(new RecordManagerWindowViewModel(new LECMAuxPlatform.Core.Models.RecordManager(mConnectionsViewModel.Aux.Model, mOverviewViewModel.RTCDCRecorder, mOverviewViewModel.KnockRecorder, mMonitorViewModel.Recorder)))
                {
                    // The window is owned by the main window and centered on it, but it still gets
                    // its own taskbar entry.
                    Owner = this,
                    ShowActivated = true,
                    ShowInTaskbar = true,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // Do cleanup of manager when it is closed
                mRecordManagerView.Closed += (s, e) => 
                {
                    ((mRecordManagerView.DataContext as RecordManagerWindowViewModel).Manager).GetSettings().Save(settingsFile);
                    // The manager's settings are saved to RecordManagerSettings.xml in the cache
                    // directory before the field is cleared. The next command therefore builds a
                    // new window and restores those settings into it.
                    mRecordManagerView = null;
                };
                // Attempt to apply saved settings.
                if (File.Exists(settingsFile))
                {
                    (mRecordManagerView.DataContext as RecordManagerWindowViewModel).Manager.Restore(new ObdaFen.Common.Settings.UserSettings(settingsFile));
                }
            }
            // Reached only for a newly created window. Show is modeless, so the main window stays
            // usable while the record manager is open.
            mRecordManagerView.Show();
        }

        #endregion OpenRecordManagerCommand

        #endregion Command Handlers
    }
}
