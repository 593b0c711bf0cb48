using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// View model for the settings menu.
    /// </summary>
    public class SettingsMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the ParentForm
        /// </summary>
        private readonly WindowWrapper _parentForm;

        /// <summary>
        /// Backing field for the UserInteraction
        /// </summary>
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Backing field for the ServiceProvider
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Backing field for the ParentWindow
        /// </summary>
        private readonly Window _parentWindow;
        
        /// <summary>
        /// Event indicating a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the SettingsMenuViewModel class.
        /// </summary>
        /// <param name="parentWindow"> window for the tool.</param>
        /// <param name="userInteraction">IUserInteraction</param>
        /// <param name="serviceProvider">The service provider to use to obtain services required by the view model.
        /// </param>
        public SettingsMenuViewModel( Window parentWindow, IUserInteraction userInteraction,
            IServiceProvider serviceProvider )
        {
            _parentWindow = parentWindow;
            // The wrapper and the window are both passed on to the settings manager, which takes
            // each form of owner.
            _parentForm = new WindowWrapper( parentWindow );
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;

            // The license provider and ApplicationProperties must be available here, or
            // construction throws.
            LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;

            // The settings MRU list and its count are read once, at construction.
            SettingsMruMenuViewModel = new MruMenuViewModel( ApplicationProperties.SettingsMRUList, ApplicationProperties.SettingsMruCount );
        }

        /// <summary>
        /// Provides access to the SettingsActionService
        /// </summary>
        private ISettingsActionService SettingsActionService
        {
            get
            {
                // This may return null when the service is not registered; CanLoadOrSaveSettings
                // checks for that.
                return (ISettingsActionService)_serviceProvider.GetService( typeof( ISettingsActionService ) );
            }
        }

        /// <summary>
        /// Provides access to the settings management service.
        /// </summary>
        private SettingsManagerService SettingsManagementService
        {
            get 
            {
                // This may return null; CanExecute reports whether it is present.
                return (SettingsManagerService)_serviceProvider.GetService( typeof( SettingsManagerService ) );
            }
        }

        /// <summary>
        /// Provides access to the SerialHostActivationService
        /// </summary>
        private ISerialHostActivationService SerialHostActivationService
        {
            get
            {
                return (ISerialHostActivationService)_serviceProvider.GetService( typeof( ISerialHostActivationService ) );
            }
        }

        /// <summary>
        /// Provides access the ApplicationProperties
        /// </summary>
        private ApplicationProperties ApplicationProperties
        {
            get
            {
                return (ApplicationProperties)_serviceProvider.GetService( typeof( ApplicationProperties ) );
            }
        }

        /// <summary>
        /// Provides access to the LicenseProvider
        /// </summary>
        private ILicenseProvider LicenseProvider
        {
            get
            {
                return (ILicenseProvider)_serviceProvider.GetService( typeof( ILicenseProvider ) );
            }
        }

        /// <summary>
        /// Provides access to the ApplicationStateService
        /// </summary>
        private IApplicationStateService ApplicationStateService
        {
            get
            {
                return (IApplicationStateService)_serviceProvider.GetService( typeof( IApplicationStateService ) );
            }
        }

        /// <summary>
        /// Gets the view model for the settings MRU
        /// </summary>
        public MruMenuViewModel SettingsMruMenuViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates whether the developer license is authorized
        /// </summary>
        public Boolean DeveloperLicenseAuthorized
        {
            get
            {
                return LicenseProvider.IsDeveloperLicenseAuthorized;
            }
        }

        /// <summary>
        /// Creates a new settings document on disk from an SID file on disk.
        /// </summary>
        public void CreateNewFromSID()
        {
            SettingsManagementService.CreateNewFromSID( _parentForm, _parentWindow );
        }

        /// <summary>
        /// Loads Settings to the device from disk
        /// </summary>
        public void LoadToDevice()
        {
            // The title, description and icon are passed on for the load action's display.
            SettingsActionService.RunSettingsLoadAction( "Loading Settings", "Load Settings File to Device", Properties.Resources.LoadToDevice_48x48 );
        }

        /// <summary>
        /// Associates this tool with an SID file, given the following constraints:
        /// 1. the Settings file may contain no values
        /// 2. the Settings file may contain default values.
        /// 3. the Settings file may already contain user-set values
        /// The two main uses of this menu command are:
        /// * The user has an SID file and wants to create the first settings file
        ///   -or-
        /// * The second user to use this tool needs to associate it with the current SID file (from a network location, say)
        /// </summary>
        public void AssociateWithApplication()
        {
            SettingsManagementService.ReassociateSettingsFile( _parentForm, _parentWindow );
        }

        /// <summary>
        /// Compares model (i.e. working directory) with settings file from disk. Uses the same browsing UI as
        /// FileMenu->Import, allowing users to select from .zip, SID, or settings folder.
        /// Comparison is performed at the session layer, since "diffing" a settings file contains many
        /// of the same services as "dumping" (iterate through the parameter documents for each page,
        /// obtain the name ouf the document and the base parameter, and then obtain the property value
        /// for the saved value and the value in the working directory).
        /// </summary>
        public void CompareSettingsFiles()
        {
            SettingsManagementService.CompareSettingsFiles( _parentForm, _parentWindow );
        }

        /// <summary>
        /// Determines if creating or editing settings is permitted.  This will be the case when no
        /// devices are activated and no devices are uploading or downloading.
        /// </summary>
        /// <returns></returns>
        public Boolean CanCreateOrEditSettings()
        {
            // False when the state service is absent, and also while the application is designing.
            return ( ApplicationStateService != null && ApplicationStateService.Designing == false );
        }

        /// <summary>
        /// Determines if settings actions are permitted.  This will be the case when the host is activatd
        /// and no devices are uploading or downloading
        /// </summary>
        /// <returns></returns>
        public Boolean CanLoadOrSaveSettings()
        {
            // All three must hold: both services present and the host activated.
            return ( SettingsActionService != null && SerialHostActivationService != null && SerialHostActivationService.HostActivated );
        }

        /// <summary>
        /// Determines if settings operations are permitted.  This will be the case when the settings
        /// management service is available.
        /// </summary>
        /// <returns></returns>
        public Boolean CanExecute()
        {
            return SettingsManagementService != null;
        }

        /// <summary>
        /// Event handler for LicenseProvider.LicenseAuthorizationChanged.
        /// </summary>
        private void LicenseAuthorizationChanged()
        {
            // Only DeveloperLicenseAuthorized is announced; the Can methods are not properties and
            // raise no change events.
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( "DeveloperLicenseAuthorized" ) );
            }
        }
    }
}
