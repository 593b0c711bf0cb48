/*
 * Supplies the main view's status bar with the communications status, the write-constraint text,
 * the data-logging state and image, the communications-configuration state and the name of the
 * view being designed. Services are looked up from the IServiceProvider on every access rather
 * than cached. The constructor subscribes to localization, network, application-state and pages
 * events, which the handlers turn into property-change notifications. The write-constraint text is
 * set through WriteConstraintChanged and cleared when the design mode, the connection or the
 * current page changes. IsDesigningChanged attaches to, or detaches from, view changes on the
 * current tool document.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.StatusBars
{
    /// <summary>
    /// ViewModel for main view status bar. Holds UI-specific bindings for that status bar.
    /// </summary>
    public class MainViewStatusBarViewModel : INotifyPropertyChanged, IWriteConstraintChangeService
    {
        private readonly IServiceProvider _serviceProvider;
        private string _writeConstraintText;

        ///<summary>
        /// Constructor
        ///</summary>
        ///<param name="serviceProvider"></param>
        [SuppressMessage("Microsoft.Mobility", "CA1601:DoNotUseTimersThatPreventPowerStateChanges")]
        public MainViewStatusBarViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // Both images use relative URIs; the normal logging image is also the starting image
            // source.
            _dataLoggingImage = new BitmapImage(new Uri("../Images/DataLogging.png", UriKind.RelativeOrAbsolute));
            DataLoggingImageSource = _dataLoggingImage;
            _dataLoggingErrorImage = new BitmapImage(new Uri("../Images/DataLoggingError.png", UriKind.RelativeOrAbsolute));
            // These subscriptions use the service properties, so the matching services must
            // already be registered with the provider when the constructor runs.
            LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
            NetworkProvider.NetworkChanged += NetworkChanged;
            ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
            PagesViewModel.PropertyChanged += PagesViewModelChanged;
        }

        #region Bindings

        #region Communications
        private readonly CommunicationsStatusTextViewModel _commStatusTextViewModel = new CommunicationsStatusTextViewModel();
        public CommunicationsStatusTextViewModel CommStatusTextViewModel
        {
            get { return _commStatusTextViewModel; }
        }

        /// <summary>
        /// This method and RestoreCommunicationsUpdateListening only forward to the communications
        /// text view model.
        /// </summary>
        public void SetCommunicationsTextAndIgnoreUpdates(string statusText)
        {
            _commStatusTextViewModel.SetTextAndIgnoreUpdates(statusText);
        }

        public void RestoreCommunicationsUpdateListening()
        {
            _commStatusTextViewModel.RestoreUpdateListening();
        }
        #endregion

        #region Write constraints
        /// <summary>
        /// IWriteConstraintChangeService entry point; the text stays until it is replaced, or
        /// cleared by a design, connection or page change.
        /// </summary>
        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            WriteConstraintText = displayableWriteConstraint;
        }

        public string WriteConstraintText
        {
            get { return _writeConstraintText; }
            set
            {
                _writeConstraintText = value;
                SignalPropertyChanged(() => WriteConstraintText);
            }
        }
        #endregion

        #region Data logging

        private bool _dataLogging;
        private readonly BitmapImage _dataLoggingImage;
        private readonly BitmapImage _dataLoggingErrorImage;
        private BitmapImage _dataLoggingImageSource;

        public bool DataLogging
        {
            get { return _dataLogging; }
            private set
            {
                _dataLogging = value;
                SignalPropertyChanged(() => DataLogging);
            }
        }

        /// <summary>
        /// Maps the logging state to the indicator: InMemory and NotLogging set DataLogging to
        /// false and keep the last image; ToFile selects the normal image and Error the error
        /// image, both with DataLogging true. The image is set before DataLogging, so anything
        /// reacting to DataLogging sees the matching image. Any other state changes nothing.
        /// </summary>
        private void DataLoggingChanged()
        {
            var state = ApplicationStateService.DataLoggingState;
            switch (state)
            {
                case DataLog.LoggingState.InMemory:
                case DataLog.LoggingState.NotLogging:
                    DataLogging = false;
                    break;

                case DataLog.LoggingState.ToFile:
                    DataLoggingImageSource = _dataLoggingImage;
                    DataLogging = true;
                    break;

                case DataLog.LoggingState.Error:
                    DataLoggingImageSource = _dataLoggingErrorImage;
                    DataLogging = true;
                    break;
            }
        }

        public BitmapImage DataLoggingImageSource
        {
            get { return _dataLoggingImageSource; }
            private set
            {
                _dataLoggingImageSource = value;
                SignalPropertyChanged(() => DataLoggingImageSource);
            }
        }
        #endregion

        #region ConfigureCommunications

        /// <summary>
        /// The value lives in the application state service, not here;
        /// ApplicationStateServicePropertyChanged also signals this property when the service
        /// reports the change.
        /// </summary>
        public bool ConfiguringCommunications
        {
            get { return ApplicationStateService.ConfiguringCommunications; }
            set
            {
                ApplicationStateService.ConfiguringCommunications = value;
                SignalPropertyChanged(() => ConfiguringCommunications);
            }
        }

        public bool CanConfigureCommunications
        {
            get { return ApplicationStateService.CanConfigureCommunications; }
        }
        #endregion

        #region Designing

        /// <summary>
        /// Non-null only while designing; IsDesigning and DesigningView are both derived from it.
        /// </summary>
        private ToolDocument _toolDocument;

        public bool IsDesigning
        {
            get { return (_toolDocument != null); }
        }

        public string DesigningView
        {
            get
            {
                // Empty when not designing; otherwise the name of the document's current online
                // view.
                return _toolDocument != null ? _toolDocument.CurrentOnlineView.Name.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// When true, it fetches the current tool document from the IToolDocumentProvider service
        /// and subscribes to its view changes. When false, it unsubscribes, so the old document no
        /// longer calls back. Both paths then notify IsDesigning and DesigningView.
        /// </summary>
        public void IsDesigningChanged(bool isDesigning)
        {
            if (isDesigning)
            {
                _toolDocument = ((IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider))).ToolDocument;
                _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
            }
            else
            {
                if (_toolDocument != null)
                {
                    _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;
                    _toolDocument = null;
                }
                _toolDocument = null;
            }
            SignalPropertyChanged(() => IsDesigning);
            SignalPropertyChanged(() => DesigningView);
        }

        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Looked up from the provider on every access.
        /// </summary>
        private INetworkProvider NetworkProvider
        {
            get { return (INetworkProvider)_serviceProvider.GetService(typeof(INetworkProvider)); }
        }

        private IApplicationStateService ApplicationStateService
        {
            get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); }
        }

        private PagesViewModel PagesViewModel
        {
            get { return (PagesViewModel)_serviceProvider.GetService(typeof(PagesViewModel)); }
        }

        private void NetworkChanged(INetwork network)
        {
            _commStatusTextViewModel.Network = network;
        }


        /// <summary>
        /// Maps property names from the application state service to local updates; several names
        /// can be handled by one event only if they are equal, since each check is independent.
        /// </summary>
        private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DataLoggingState"))
            {
                DataLoggingChanged();    
            }
            if (e.PropertyName.Equals("CanConfigureCommunications"))
            {
                SignalPropertyChanged(() => CanConfigureCommunications);
            }
            if (e.PropertyName.Equals("ConfiguringCommunications"))
            {
                SignalPropertyChanged(() => ConfiguringCommunications);
            }
            if (e.PropertyName.Equals("Designing") || e.PropertyName.Equals("IsConnected"))
            {
                // clear the write constraint text
                WriteConstraintText = string.Empty;
            }
        }

        private void PagesViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentPage"))
            {
                //clear the write constraint text
                WriteConstraintText = string.Empty;
            }
        }

        /// <summary>
        /// View, culture and add-in changes only raise DesigningView again, because its text is
        /// computed each time it is read.
        /// </summary>
        private void CurrentOnlineViewChanged(BaseView view)
        {
            SignalPropertyChanged(() => DesigningView);
        }


        private void CurrentCultureChanged(System.Globalization.CultureInfo obj)
        {
             SignalPropertyChanged(() => DesigningView); 
        }

        private void LocalizationAddInChanged(bool changed)
        {
            SignalPropertyChanged(() => DesigningView);
        }

        #endregion

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            var handler = PropertyChanged;
            if (handler != null) handler.Notify(property);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
