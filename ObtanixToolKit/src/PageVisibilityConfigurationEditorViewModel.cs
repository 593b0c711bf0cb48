/*
 * Backs the page visibility dialog for the page the PagesViewModel service reports as current. If
 * that page already has a configuration, the constructor loads its device, parameter, value map
 * and UpdateContinuously flag. Otherwise it selects the first device and waits for a parameter.
 * Choosing a device rebuilds a tree of boolean and enumerated-integer parameters. Picking a
 * parameter builds a fresh value map, and each key becomes a PageVisibilityValueViewModel row that
 * reads and writes one entry of that map. Reading PagesVisibilityConfiguration assembles a new
 * configuration from the selected device, parameter, map entries and flag.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// View model of PageVisibilityConfigurationEditorView
    /// </summary>
    public class PageVisibilityConfigurationEditorViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region types

        /// <summary>
        /// A page visibility value viewmodel
        /// </summary>
        public class PageVisibilityValueViewModel
        {
            /// <summary>
            /// The same map instance held by the outer view model at the time this row was built,
            /// so toggling a row edits the map that PagesVisibilityConfiguration copies from.
            /// </summary>
            private readonly PageVisibilityMap _pageVisibilityMap;
            private readonly string _key;

            /// <summary>
            /// A page visibile value view model
            /// </summary>
            /// <param name="pageVisibilityMap">
            /// A visibility map
            /// </param>
            /// <param name="key">
            /// A key to the map.
            /// </param>
            public PageVisibilityValueViewModel(PageVisibilityMap pageVisibilityMap, string key)
            {
                _pageVisibilityMap = pageVisibilityMap;
                _key = key;
            }

            /// <summary>
            /// Gets the value
            /// </summary>
            public string Value
            {
                get { return _key; }
            }

            /// <summary>
            /// Gets or sets the visibility
            /// </summary>
            public bool IsVisible
            {
                // Reads and writes the map entry directly; the row keeps no value of its own.
                get { return _pageVisibilityMap.ValueMap[_key]; }
                set { _pageVisibilityMap.ValueMap[_key] = value; }
            }
        }

        #endregion

        /// <summary>
        /// Must supply PagesViewModel and IDeviceApplicationsProvider; the constructor and
        /// DeviceNames cast and use both results without null checks.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly Page _page;
        /// <summary>
        /// Replaced with a fresh PageVisibilityMap each time the user picks a different parameter,
        /// which discards the visibility choices made for the previous one.
        /// </summary>
        private PageVisibilityMap _pageVisibilityMap;
        private DesignedDeviceApplication _selectedDevice;
        private SearchableParameterTreeViewModel _searchableParameterTreeViewModel;

        /// <summary>
        /// A view model for the page visibily editor
        /// </summary>
        /// <param name="view">
        /// The view
        /// </param>
        /// <param name="owner">
        /// The owner of the view.
        /// </param>
        /// <param name="serviceProvider">
        /// The service provider
        /// </param>
        public PageVisibilityConfigurationEditorViewModel(Window view, Window owner, IServiceProvider serviceProvider)
            :
            base(view, owner)
        {
            _serviceProvider = serviceProvider;
            // The page and its existing configuration are read once here; a later page change does
            // not update this dialog.
            var pagesViewModel = (PagesViewModel)_serviceProvider.GetService(typeof(PagesViewModel));
            _page = pagesViewModel.CurrentPage;
            PageVisibilityValues = new ObservableCollection<PageVisibilityValueViewModel>();
            var pageVisibilityConfiguration = pagesViewModel.CurrentView.GetPagesVisibilityConfiguration(_page);
            if (pageVisibilityConfiguration != null)
            {
                ReplacingExistingMap = true;
                // For an existing configuration, the rows edit the map returned for this page's
                // Guid.
                _pageVisibilityMap = pageVisibilityConfiguration.GetPageVisibilityMapCopy(_page.Guid);

                // The stored configuration names its device by string, which selects the matching
                // DeviceNames entry.
                _selectedDevice = DeviceNames[pageVisibilityConfiguration.ToolParameterName.DeviceName];
                PopulateParamaterTree();
                // The stored parameter is selected before SetParameterDescriptor is subscribed, so
                // restoring it does not replace the loaded map with an empty one built for the
                // same parameter.
                SearchableParameterTreeViewModel.SetSelectedItem(pageVisibilityConfiguration.ParameterDescriptor);
                SearchableParameterTreeViewModel.SelectedItemChanged += SetParameterDescriptor;
                BuildPageVisibilityValues();
                UpdateContinuously = pageVisibilityConfiguration.UpdateContinuously;
                // ParameterAvailable now depends on the restored selection, so bound controls must
                // be told.
                SignalPropertyChanged(() => ParameterAvailable);
            }
            else
            {
                // Goes through the setter, which builds the tree and subscribes
                // SetParameterDescriptor; _pageVisibilityMap stays null until a parameter is
                // picked.
                SelectedDevice = DeviceNames[0];
            }

            // The base constructor gave the view its data context before these were set.
            SignalPropertyChanged(() => PageVisibilityValues);
            SignalPropertyChanged(() => DeviceNames);
            SignalPropertyChanged(() => SelectedDevice);
            SignalPropertyChanged(() => UpdateContinuously);
            SignalPropertyChanged(() => ReplacingExistingMap);
        }

        /// <summary>
        /// Gets the PagesVisibilityConfiguration
        /// </summary>
        public PagesVisibilityConfiguration PagesVisibilityConfiguration
        {
            get
            {
                // No parameter means no configuration, for example after DeleteConfiguration drops
                // the tree.
                if (SelectedParameterDescriptor == null)
                {
                    return null;
                }

                // A new object is built on every read, pairing the selected device name with the
                // parameter name; the cast relies on the tree offering only ParameterDescriptor
                // instances.
                var pagesVisibilityConfiguration = new PagesVisibilityConfiguration((ParameterDescriptor)SelectedParameterDescriptor, new ToolParameterName(SelectedDevice.Name, SelectedParameterDescriptor.Name), _page);

                // Copies each entry of the edited map into the new configuration's map for this
                // page, so the result matches the rows as they stand now.
                foreach (var key in _pageVisibilityMap.ValueMap.Keys)
                {
                    pagesVisibilityConfiguration.PageVisibilityMappings[_page.Guid].ValueMap[key] =
                        _pageVisibilityMap.ValueMap[key];
                }

                pagesVisibilityConfiguration.UpdateContinuously = this.UpdateContinuously;

                return pagesVisibilityConfiguration;
            }
        }

        /// <summary>
        /// Gets the device panel names
        /// </summary>
        public DeviceApplications DeviceNames
        {
            get
            {
                // Queried from the service on every read rather than cached.
                return ((IDeviceApplicationsProvider)_serviceProvider.GetService(typeof(IDeviceApplicationsProvider))).DeviceApplications;
            }
        }

        /// <summary>
        /// Get or set the selected device
        /// </summary>
        public DesignedDeviceApplication SelectedDevice
        {
            get { return _selectedDevice; }
            set 
            { 
                _selectedDevice = value;
                // Rebuilding the tree drops the previous tree's selection, so the parameter must
                // be chosen again for the new device.
                PopulateParamaterTree();
                SearchableParameterTreeViewModel.SelectedItemChanged += SetParameterDescriptor;
            }
        }

        /// <summary>
        /// Plain backing field; changing it raises no property change.
        /// </summary>
        private bool updateContinuously;
        /// <summary>
        /// Gets or sets the value which determines if this page is visible while connected
        /// </summary>
        public bool UpdateContinuously 
        { 
            get { return updateContinuously;}
            set { updateContinuously = value; }
        }


        /// <summary>
        /// Gets the parameter tree model
        /// </summary>
        public SearchableParameterTreeViewModel SearchableParameterTreeViewModel
        {
            get { return _searchableParameterTreeViewModel; }
            private set
            {
                _searchableParameterTreeViewModel = value;
                SignalPropertyChanged(() => SearchableParameterTreeViewModel);
            }
        }

        /// <summary>
        /// Gets the selected parameter
        /// </summary>
        public IParameterDescriptor SelectedParameterDescriptor 
        {
            get
            {
                // Null while no tree exists, which also makes ParameterAvailable false.
                return SearchableParameterTreeViewModel == null ? null : SearchableParameterTreeViewModel.SelectedParameterDescriptor;
            }
        }

        /// <summary>
        /// Gets the page visibility values
        /// </summary>
        public ObservableCollection<PageVisibilityValueViewModel> PageVisibilityValues { get; private set; }

        /// <summary>
        /// Gets the parameter availability
        /// </summary>
        public bool ParameterAvailable
        {
            get { return SelectedParameterDescriptor != null; }
        }

        /// <summary>
        /// Gets a value indicating whether the replacing exiting map
        /// </summary>
        public bool ReplacingExistingMap { get; private set; }


        /// <summary>
        /// Deletes the configuration.
        /// </summary>
        public bool  DeleteConfiguration()
         {
             // With the tree gone, SelectedParameterDescriptor is null, so
             // PagesVisibilityConfiguration returns null; the method always reports true.
             SearchableParameterTreeViewModel = null;

             return true;

         }

        /// <summary>
        /// Forwards the property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void PopulateParamaterTree()
        {
            // The old tree is unsubscribed before being dropped so its events no longer reach this
            // view model; SelectedDevice and the constructor subscribe the new tree afterwards.
            if (SearchableParameterTreeViewModel != null)
            {
                SearchableParameterTreeViewModel.SelectedItemChanged -= SetParameterDescriptor;
                SearchableParameterTreeViewModel = null;
            }

            // Reads SelectedDevice, so the constructor assigns _selectedDevice before calling
            // here; only boolean and enumerated-integer descriptors are offered.
            SearchableParameterTreeViewModel =
                new SearchableParameterTreeViewModel(CompatibleParameterDescriptorsProvider.GetCompatibleParameterDescriptors(
                                                            SelectedDevice,
                                                            new Type[] { typeof(BooleanDescriptor),
                                                                         typeof(EnumeratedIntegerDescriptor)}));
        }

        private void SetParameterDescriptor()
        {
            // A lost device or parameter leaves no rows, though the previous map object stays in
            // _pageVisibilityMap.
            if (SelectedDevice == null || SelectedParameterDescriptor == null)
            {
                PageVisibilityValues.Clear();
            }
            else
            {
                if (SelectedParameterDescriptor != null)
                {
                    PageVisibilityValues.Clear();
                    // A new map for the picked parameter; its keys determine which rows appear.
                    _pageVisibilityMap = new PageVisibilityMap((ParameterDescriptor)SelectedParameterDescriptor);
                    BuildPageVisibilityValues();
                }   
            }
            // Raised on both branches so bound controls follow whether a parameter is selected.
            SignalPropertyChanged(() => ParameterAvailable);
        }


        private void BuildPageVisibilityValues()
        {
            // Rows are rebuilt from scratch, one per map key, in the map's key order.
            PageVisibilityValues.Clear();
            foreach (var key in _pageVisibilityMap.ValueMap.Keys)
            {
                PageVisibilityValues.Add(new PageVisibilityValueViewModel(_pageVisibilityMap, key));
            }
        }

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            // With no subscribers there is nothing to notify.
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }
    }
}
