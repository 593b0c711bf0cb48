using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKit.Menus

{
    /// <summary>
    /// Provides logic for the DeviceMenu.
    /// </summary>
    public class DeviceMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the Owner
        /// </summary>
        private readonly Window _owner;

        /// <summary>
        /// Backing field for the ServiceProvider
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes a new instance of the DeviceMenuViewModel class.
        /// </summary>
        /// <param name="owner">The owner of the toolkit form. This parameter is used to center various
        /// dialogs which are launched by the menu.</param>
        /// <param name="serviceProvider">The service provider to use to obtain services required by the view model.
        /// </param>
        public DeviceMenuViewModel( Window owner, IServiceProvider serviceProvider )
        {
            _owner = owner;
            _serviceProvider = serviceProvider;

            // The state service must be available at construction. Subscribing makes the service
            // hold a reference to this view model for as long as the handler stays attached.
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
        }

        /// <summary>
        /// Event indicating a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Indicates if the communication statistics panel is available.
        /// </summary>
        public bool CommunicationStatisticsAvailable
        {
            get
            {
                // Statistics are offered only while a connection is up; the value is read from the
                // service on every access.
                return ApplicationStateService.IsConnected;
            }
        }

        /// <summary>
        /// Shows the communication statistic dialog.
        /// </summary>
        public void ShowCommunicationStatistics()
        {
            // The dialog is modal and is bound directly to the network object from the network
            // provider.
            var view = new CommunicationStatisticsView();
            view.DataContext = NetworkProvider.Network;
            // Setting the owner lets the dialog center on the toolkit window and stay above it.
            view.Owner = _owner;
            view.ShowDialog();
        }

        /// <summary>
        /// Gets a value indicating if settings can be saved (installed into the device).
        /// </summary>
        public bool CanSaveValues
        {
            get
            {
                return ApplicationStateService.CanSaveValues;
            }
        }

        /// <summary>
        /// Provides access to the ApplicationStateService
        /// </summary>
        private IApplicationStateService ApplicationStateService
        {
            get
            {
                // The service is looked up on every access rather than cached, so each read
                // reflects what the provider currently returns.
                return (IApplicationStateService)_serviceProvider.GetService( typeof( IApplicationStateService ) );
            }
        }

        /// <summary>
        /// Provides access the INetworkProvider
        /// </summary>
        private INetworkProvider NetworkProvider
        {
            get
            {
                return (INetworkProvider)_serviceProvider.GetService( typeof( INetworkProvider ) );
            }
        }

        /// <summary>
        /// Method used to process an <see cref="ApplicationStateService.PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Specifies the information contained in the event.</param>
        private void ApplicationStateServicePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Service property names are mapped to this view model's names; only IsConnected and
            // CanSaveValues are forwarded, and everything else is ignored.
            if( e.PropertyName.Equals( "IsConnected" ) )
            {
                SignalPropertyChanged( "CommunicationStatisticsAvailable" );
            }

            if( e.PropertyName.Equals( "CanSaveValues" ) )
            {
                SignalPropertyChanged( "CanSaveValues" );
            }
        }

        /// <summary>
        /// Method used to signal a <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">The name of the property that has changed.</param>
        private void SignalPropertyChanged( String property )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
    }
}
