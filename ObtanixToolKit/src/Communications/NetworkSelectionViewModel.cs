/*
 * A view model that keeps the selected network, one properties view model per serial, telephone or
 * CAN network type, and panel sizes that are optionally persisted in ApplicationProperties. The
 * constructor builds the map, subscribes to the collection and to each network's status, restores
 * sizes, and then selects the default network. Setting SelectedNetwork pushes the network into its
 * properties view model, raises ConnectionAllowedChanged, and notifies SelectedNetwork and
 * NetworkViewModel. Status changes of the selected network, property edits and collection resets
 * repeat these signals. Dispose only removes the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using System.IO.Ports;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
    #region ‘tool’ branch of toolkit
    /// <summary>
    /// View Model handling network panels
    /// </summary>
    public class NetworkSelectionViewModel : IDisposable, INotifyPropertyChanged
    {
        #region Public:
        /// <summary>
        /// Constructor for NetworkSelectionViewModel. Panels' size is not kept.
        /// </summary>
        public NetworkSelectionViewModel(NetworkCollection networks, bool loadingApplication) : this(networks, loadingApplication, false)
        {
        }

        /// <summary>
        /// Constructor for NetworkSelectionViewModel. 
        /// </summary>
        /// <param name="networks"></param>
        /// <param name="loadingApplication"></param>
        /// <param name="keepPanelsSize">Save and keep the size of the panels.</param>
        public NetworkSelectionViewModel(NetworkCollection networks, bool loadingApplication, bool keepPanelsSize)
        {
            // This must be set before SetInitialPanelsSize, because the PanelsSize setter persists
            // sizes only when they are kept.
            _isPanelsSizeKept = keepPanelsSize;

            _networkPropertiesViewModelMap = new Dictionary<Type, INetworkPropertiesViewModel>();
            // The map has to exist before the default selection at the end of the constructor,
            // which asks it for the selected network's view model.
            InitializeNetworkPropertiesMap();            

            Networks = networks;
            Networks.CollectionChanged += Networks_CollectionChanged;
            // Set before the default selection, which passes this flag to the properties view
            // model.
            _loadingApplication = loadingApplication;
            foreach (INetwork network in Networks)
            {
                network.StatusChanged += Network_NetworkStatusChanged;
            }

            SetInitialPanelsSize();
            // Networks must hold at least one network; if the name matches nothing, First() is
            // used, and it throws on an empty collection.
            SelectDefaultNetwork(ApplicationProperties.Singleton.DefaultComPort);
        }

        /// <summary>
        /// There is no entry for TCP networks, so NetworkViewModel returns null while one is
        /// selected.
        /// </summary>
        private void InitializeNetworkPropertiesMap()
        {
            SerialNetworkPropertiesViewModel serialVm = new SerialNetworkPropertiesViewModel();
            serialVm.NetworkPropertyChanged += NetworkViewModel_PropertyChanged;
            this._networkPropertiesViewModelMap.Add(typeof(Servlink.Serial.ServlinkSerialNetwork),
                                                    serialVm);

            TelephoneNetworkPropertiesViewModel telephoneVm = new TelephoneNetworkPropertiesViewModel();
            telephoneVm.NetworkPropertyChanged += NetworkViewModel_PropertyChanged;
            this._networkPropertiesViewModelMap.Add(typeof(Servlink.Serial.TelephoneNetwork),
                                                    telephoneVm);

            CanNetworkPropertiesViewModel canVm = new CanNetworkPropertiesViewModel();
            canVm.NetworkPropertyChanged += NetworkViewModel_PropertyChanged;
            this._networkPropertiesViewModelMap.Add(typeof(Can.CanNetwork),
                                                    canVm);
        }

        /// <summary>
        /// Clean up event handlers. 
        /// </summary>
        public void Dispose()
        {
            // Only handlers are removed; the selection and the map stay as they are.
            if (Networks != null)
            {
                foreach (INetwork network in Networks)
                {
                    network.StatusChanged -= Network_NetworkStatusChanged;
                }
                Networks.CollectionChanged -= Networks_CollectionChanged;
            }

            if (_networkPropertiesViewModelMap != null)
            {
                foreach (INetworkPropertiesViewModel vmProperties in _networkPropertiesViewModelMap.Values)
                {
                    vmProperties.NetworkPropertyChanged -= NetworkViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Event for connection allowed changed
        /// </summary>
        public event Action<bool> ConnectionAllowedChanged;

        /// <summary>
        /// Provide networks to the view
        /// </summary>
        public NetworkCollection Networks { get; private set; }

        /// <summary>
        /// Current Network selected
        /// </summary>
        public INetwork SelectedNetwork
        {
            get
            {
                return _selectedNetwork;
            }
            set
            {
                // There is no equality check, so assigning the same network pushes and notifies
                // again.
                _selectedNetwork = value;
                SignalSelectedNetworkChanged();
            }
        }

        /// <summary>
        /// Provide the sizes of the grids Network panels.
        /// </summary>
        public string[] PanelsSize
        {
            // Null until set; at construction it is restored only when sizes are kept and the
            // stored array is non-empty.
            get { return _panelsSize; }
            set
            {
                _panelsSize = value;
                // Persisted before the notification is raised; when sizes are not kept, the value
                // lives only in this instance.
                SaveSizingProperties(value);
                SignalPropertyChanged(() => PanelsSize);
            }
        }

        /// <summary>
        /// Provide a ViewModel per NetworkType
        /// </summary>
        public INetworkPropertiesViewModel NetworkViewModel
        {
            get
            {
                INetworkPropertiesViewModel viewModel = null;
                if (SelectedNetwork != null)
                {
                    // TryGetValue leaves the result null for any unmapped type, such as a TCP
                    // network.
                    this._networkPropertiesViewModelMap.TryGetValue(SelectedNetwork.GetType(), out viewModel);
                }
                return viewModel;
            }
        }

        /// <summary>
        /// Force the property changes to be notified in WPF. 
        /// </summary>
        public void RefreshProperties()
        {
            // Pushes the current network's properties again and repeats all selection
            // notifications.
            SignalSelectedNetworkChanged();
        }
        #endregion

        #region Private:
        private void Networks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NetworkCollection raises only Reset, which carries no items, so every network is
            // attached again; removing first keeps one handler per network.
            foreach (INetwork network in Networks)
            {
                network.StatusChanged -= Network_NetworkStatusChanged;
                network.StatusChanged += Network_NetworkStatusChanged;
            }
            SignalPropertyChanged(() => Networks);
            // Reselects the same network by name after a reset, or the first one if it is gone;
            // SelectedNetwork is non-null here because the constructor always selects one.
            SelectDefaultNetwork(SelectedNetwork.ToString());
        }

        private void SaveSizingProperties(string[] sizes)
        {
            if(_isPanelsSizeKept)
            {
                ApplicationProperties.Singleton.NetworkSelectionPanelsSize = sizes;
            }
        }

        private void SetInitialPanelsSize()
        {
            if(_isPanelsSizeKept && ApplicationProperties.Singleton.NetworkSelectionPanelsSize != null
                && ApplicationProperties.Singleton.NetworkSelectionPanelsSize.Length > 0)
            {
                PanelsSize = ApplicationProperties.Singleton.NetworkSelectionPanelsSize;
            }
        }

        private void SelectDefaultNetwork(string networkName)
        {
            // Names are compared with an exact string ==, so a null name matches nothing.
            SelectedNetwork = Networks.FirstOrDefault(network => network.ToString() == networkName);
            if (SelectedNetwork == null)
            {
                // On this fallback the setter has already run once with null, so listeners first
                // see a null selection and then the first network.
                SelectedNetwork = Networks.First();
            }
        }

        private void NetworkViewModel_PropertyChanged()
        {
            SignalPropertyChanged(() => NetworkViewModel);
            // Uses the properties view model's ArePropertiesValid, while the other paths use the
            // network's Properties.AreValid.
            SignalConnectionAllowedChanged(SelectedNetwork.CanConnect && NetworkViewModel.ArePropertiesValid);
        }

        void Network_NetworkStatusChanged(INetwork network)
        {
            // Reference comparison: status changes of networks that are not selected are ignored.
            if (network == SelectedNetwork)
            {
                SignalPropertyChanged(() => NetworkViewModel);
                SignalConnectionAllowedChanged(SelectedNetwork.CanConnect && SelectedNetwork.Properties.AreValid);
            }
        }

        #region Property changed events

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }
        #endregion

        private void SignalConnectionAllowedChanged(bool allowConnection)
        {
            if (ConnectionAllowedChanged != null)
            {
                ConnectionAllowedChanged(allowConnection);
            }
        }

        private void SignalSelectedNetworkChanged()
        {
            // For an unmapped type there is no push and no ConnectionAllowedChanged, so listeners
            // keep the last value they received.
            if (SelectedNetwork != null && NetworkViewModel != null)
            {
                NetworkViewModel.SetNetworkProperties(SelectedNetwork, _loadingApplication);
                SignalConnectionAllowedChanged(SelectedNetwork.CanConnect && SelectedNetwork.Properties.AreValid);
            }

            // These two notifications are raised in every case, including when the selection is
            // null.
            SignalPropertyChanged(() => SelectedNetwork);
            SignalPropertyChanged(() => NetworkViewModel);
        }
        #endregion

        #region Fields
        private INetwork _selectedNetwork;
        private readonly Dictionary<Type, INetworkPropertiesViewModel> _networkPropertiesViewModelMap;
        /// <summary>
        /// Captured once in the constructor and forwarded to every SetNetworkProperties call.
        /// </summary>
        private bool _loadingApplication;
        private bool _isPanelsSizeKept;
        private string[] _panelsSize;
        #endregion
    }
    #endregion

}
