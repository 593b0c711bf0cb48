/*
 * A binding view model that exposes a CAN network's offered protocols, selected protocol and baud
 * rate. Its getters and setters read and write the shared NetworkProperties directly, so
 * SetNetworkProperties must run before any of them. A map keyed by type supplies a child view
 * model for the selected protocol. Only CANopen has one, and its property changes are relayed as
 * NetworkPropertyChanged. Changing the selected protocol loads the new protocol into that child
 * before PropertyChanged is raised for SelectedProtocol and ProtocolViewModel.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Collections.Generic;

using Obtanix.Can;
using static Obtanix.Can.CanNetwork;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Properties;

using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
    public class CanNetworkPropertiesViewModel : INotifyPropertyChanged, INetworkPropertiesViewModel
    {
        #region Fields

        private NetworkProperties _networkProperties;
        private bool _loadingApplication;
        private IProtocolProperties[] _protocols;
        /// <summary>
        /// Keyed by the runtime type of the protocol properties; filled once in the constructor.
        /// </summary>
        private Dictionary<Type, IProtocolPropertiesViewModel> _protocolPropertiesViewModelMap;

        #endregion

        #region Properties

        public IProtocolProperties SelectedProtocol
        {
            get { return _networkProperties.CurrentProtocol; }
            set { _networkProperties.CurrentProtocol = value; SignalSelectedProtocolChanged(); }
        }

        public IProtocolProperties[] Protocols
        {
            get { return _protocols; }
            // Filtering happens in this setter, so _loadingApplication must be set before
            // Protocols is assigned.
            set { _protocols = _loadingApplication ? value.Where(protocol => protocol.SupportsLoadingApplication).ToArray() : value;
                  SignalPropertyChanged(() => Protocols); }
        }

        public BaudRateMode SelectedBaudRate
        {
            get { return _networkProperties.BaudRate; }
            set { _networkProperties.BaudRate = value; SignalPropertyChanged(() => SelectedBaudRate); }
        }

        /// <summary>
        /// Null when no protocol is selected or its type has no entry, for example an XCP protocol.
        /// </summary>
        public IProtocolPropertiesViewModel ProtocolViewModel
        {
            get
            {
                IProtocolPropertiesViewModel viewModel = null;
                if( SelectedProtocol != null )
                {
                    _protocolPropertiesViewModelMap.TryGetValue(SelectedProtocol.GetType(), out viewModel);
                }
                return viewModel;
            }
        }

        public bool ArePropertiesValid
        {
            // Without a protocol view model only the network properties are checked.
            get { var viewModel = ProtocolViewModel; return _networkProperties.AreValid && (viewModel == null || viewModel.ArePropertiesValid); }
        }

        #endregion

        #region Events

        public event Action NetworkPropertyChanged;

        #endregion

        #region Constructor

        public CanNetworkPropertiesViewModel()
        {
            InitializeProtocolViewModels();
        }

        #endregion

        #region Private Methods

        private void InitializeProtocolViewModels()
        {
            _protocolPropertiesViewModelMap = new Dictionary<Type, IProtocolPropertiesViewModel>();

            var canOpenPropertiesViewModel = new CanOpenPropertiesViewModel();
            canOpenPropertiesViewModel.PropertyChanged += protocolPropertiesViewModel_PropertyChanged;
            _protocolPropertiesViewModelMap.Add(typeof(CanOpenProtocolProperties), canOpenPropertiesViewModel);
        }

        private void protocolPropertiesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (NetworkPropertyChanged != null)
            {
                NetworkPropertyChanged();
            }
        }

        #endregion

        #region Method - Public

        /// <summary>
        /// The cast requires NetworkProperties. The flag is stored before Protocols is assigned
        /// because the setter filters on it. The child view model is loaded directly, without
        /// raising the SelectedProtocol notifications.
        /// </summary>
        public void SetNetworkProperties(INetwork network, bool loadingApplication)
        {
            _networkProperties = (NetworkProperties) network.Properties;
            _loadingApplication = loadingApplication;

            Protocols = _networkProperties.Protocols;

            if( ProtocolViewModel != null )
            {
                ProtocolViewModel.SetProtocolProperties(SelectedProtocol);
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The lambda names the property passed to Notify.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if( PropertyChanged != null )
            {
                PropertyChanged.Notify(property);
            }
        }

        /// <summary>
        /// The child is loaded first, so bindings that re-read ProtocolViewModel on the second
        /// notification see it already holding the new protocol.
        /// </summary>
        private void SignalSelectedProtocolChanged()
        {
            if( ProtocolViewModel != null )
            {
                ProtocolViewModel.SetProtocolProperties(SelectedProtocol);
            }

            SignalPropertyChanged(() => SelectedProtocol);
			SignalPropertyChanged(() => ProtocolViewModel);
		}

		#endregion
    }
}
