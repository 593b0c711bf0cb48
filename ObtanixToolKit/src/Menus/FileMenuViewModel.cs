using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.Sid;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Provides logic for the FileMenu
    /// </summary>
    public class FileMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the ServiceProvider
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the FileMenuViewModel class
        /// </summary>
        /// <param name="serviceProvider">The service provider to use to obtain services required by the view model.
        /// </param>
        public FileMenuViewModel( IServiceProvider serviceProvider )
        {
            _serviceProvider = serviceProvider;

            // Both providers must be available at construction; the handlers keep this view model
            // referenced by those services.
            LicenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;

            // The MRU list and its display count are read once, here; a later change to the count
            // setting is not picked up by this view model.
            ToolMruMenuViewModel = new MruMenuViewModel( ApplicationProperties.ToolMRUList, ApplicationProperties.ToolMruCount );
        }

        /// <summary>
        /// Event indicating a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a value indicating if the developer license is authorized.
        /// </summary>
        public bool DeveloperLicenseAuthorized
        {
            get
            {
                return LicenseProvider.IsDeveloperLicenseAuthorized;
            }
        }

        /// <summary>
        /// Gets a value indicating if a tool may be created. Only developers are permitted to create tools.
        /// </summary>
        public bool CanCreateSealedTool
        {
            get
            {
                // Both conditions must hold: a developer license and the application being in the
                // designing state.
                return DeveloperLicenseAuthorized && ApplicationStateService.Designing;
            }
        }

        /// <summary>
        /// Gets the view model for the most recently used tool files
        /// </summary>
        public MruMenuViewModel ToolMruMenuViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Provides access to the LicenseProvider
        /// </summary>
        private ILicenseProvider LicenseProvider
        {
            get
            {
                // The provider is looked up again on every access instead of being kept in a
                // field.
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
        /// Provides access to the ApplicationProperties
        /// </summary>
        private ApplicationProperties ApplicationProperties
        {
            get
            {
                return (ApplicationProperties)_serviceProvider.GetService( typeof( ApplicationProperties ) );
            }
        }

        /// <summary>
        /// Event handler for LicenseProvider.LicenseAuthorizationChanged.
        /// </summary>
        private void LicenseAuthorizationChanged()
        {
            // Only DeveloperLicenseAuthorized is announced here.
            SignalPropertyChanged( "DeveloperLicenseAuthorized" );
        }

        /// <summary>
        /// Method used to process an <see cref="ApplicationStateService.PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Specifies the information contained in the event.</param>
        private void ApplicationStateServicePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only a change to Designing refreshes CanCreateSealedTool; other state-service
            // properties are ignored.
            if( e.PropertyName.Equals( "Designing" ) )
            {
                SignalPropertyChanged( "CanCreateSealedTool" );
            }
        }

        /// <summary>
        /// Method used to signal a <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">The name of the property that has changed.</param>
        private void SignalPropertyChanged( String property )
        {
            // The handler is copied by neither caller, so the null check and the call read the
            // same event field.
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
    }
}
