/*
 * Abstract view model for a design panel that lists the devices of a BaseView, shows a searchable
 * parameter tree for the selected device and a list of static components. Whatever the user picks
 * is handed to the design toolbox service as the selected toolbox item. Assigning View moves the
 * ToolDeviceAdded and ToolDeviceRemoved subscriptions to the new view and selects its first
 * device. Assigning SelectedDevice moves the SpecificationChanged subscription to that device and
 * rebuilds the tree, which is rebuilt again whenever that device's specification changes.
 * Subclasses supply the component list, the tree node factories and the resource dictionary
 * holding the data templates.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree;
using static Obtanix.ToolKit.Design.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design
{
    public abstract class ComponentsPanelViewModel : INotifyPropertyChanged, IDisposable
    {
        //
        // Fields
        //

        private BaseView _view;
        /// <summary>
        /// The one device whose SpecificationChanged event this object is subscribed to; the
        /// SelectedDevice setter and Dispose remove that subscription.
        /// </summary>
        private DesignedDeviceApplication _selectedDeviceApp;
        private SearchableParameterTreeViewModel _searchableParameterTreeViewModel;
        private ComponentListItemViewModel _selectedComponent;

        //
        // Constructors
        //

        public ComponentsPanelViewModel(ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            // Both are assigned before InitializeComponents so an override can use them; derived
            // constructor bodies have not run yet at that point.
            ToolDocument = toolDocument;
            ServiceProvider = serviceProvider;

            InitializeComponents();
        }

        //
        // Methods
        //

        public void Dispose()
        {
            // Undoes each subscription this object made, then disposes the current tree. Clearing
            // ParameterTreeViewModel goes through its setter, so listeners get a PropertyChanged
            // for it.
            RemoveDeviceListeners();

            if (_selectedDeviceApp != null)
            {
                _selectedDeviceApp.SpecificationChanged -= SelectedDeviceSpecificationChanged;
            }

            if (ParameterTreeViewModel != null)
            {
                ParameterTreeViewModel.Dispose();
                ParameterTreeViewModel = null;
            }
        }

        //
        // Properties
        //

        public BaseView View
        {
            get { return _view; }
            set
            {
                if (_view == value)
                {
                    return;
                }

                // The old view's events are detached while _view still refers to it; detaching
                // after the assignment would leave the old view holding these handlers.
                RemoveDeviceListeners();
                _view = value;
                AddDeviceListeners();

                // The first device is selected; a null view or one without devices keeps the
                // current selection, as when the last device is removed.
                if (Devices.Count > 0)
                {
                    SelectedDevice = Devices[0];
                }
                SignalPropertyChanged(() => Devices);
            }
        }

        public DesignedDeviceApplication SelectedDevice
        {
            get { return _selectedDeviceApp; }
            set
            {
                // The old device is unsubscribed before the new one is subscribed, so selecting
                // the same device again still leaves exactly one handler. value is dereferenced at
                // once, so this setter needs a non-null device.
                if (_selectedDeviceApp != null)
                {
                    _selectedDeviceApp.SpecificationChanged -= SelectedDeviceSpecificationChanged;
                }

                _selectedDeviceApp = value;
                _selectedDeviceApp.SpecificationChanged += SelectedDeviceSpecificationChanged;
                // The tree is rebuilt on every assignment, including reassigning the current
                // device.
                PopulateTreeView();

                SignalPropertyChanged(() => SelectedDevice);
            }
        }

        public List<DesignedDeviceApplication> Devices
        {
            get
            {
                // A fresh list is built on each read. Items that are not DesignedDeviceApplication
                // become null entries through the as cast, and with no view the list is empty.
                List<DesignedDeviceApplication> availableDevices = new List<DesignedDeviceApplication>();

                if (_view != null)
                {
                    foreach (object device in _view.DeviceApplications)
                    {
                        DesignedDeviceApplication designedDeviceApp = device as DesignedDeviceApplication;
                        availableDevices.Add(designedDeviceApp);
                    }
                }

                return availableDevices;
            }
        }

        public SearchableParameterTreeViewModel ParameterTreeViewModel
        {
            get { return _searchableParameterTreeViewModel; }
            private set
            {
                _searchableParameterTreeViewModel = value;
                SignalPropertyChanged(() => ParameterTreeViewModel);
            }
        }

        public ICollection<ComponentListItemViewModel> Components { get; protected set; }

        /// <summary>
        /// The chosen static component; like a chosen parameter, it becomes the page designer's selected toolbox item.
        /// </summary>
        public ComponentListItemViewModel SelectedComponent
        {
            get { return _selectedComponent; }
            // The field is set before the toolbox call. A component that is not an ITreeNode, or
            // null, clears the toolbox selection.
            set { _selectedComponent = value; SelectToolboxItem(value as ITreeNode); }
        }

        public DataTemplateSelector StaticComponentDataTemplateSelector
        {
            get
            {
                // A new selector wrapping the StaticComponentTemplate resource is created on every
                // read.
                return new DefaultDataTemplateSelector((DataTemplate)DataTemplatesDictionary["StaticComponentTemplate"]);
            }
        }

        protected ToolDocument ToolDocument { get; private set; }
        protected IServiceProvider ServiceProvider { get; private set; }

        protected abstract void InitializeComponents();
        protected abstract IParameterTreeNodeFactory ComponentBuildingFolderTreeNodeFactory { get; }
        protected abstract Func<IParameterDescriptor, IParameterTreeNodeFactory> CreateLeafFactoryDelegate();

                protected abstract ResourceDictionary DataTemplatesDictionary { get; }

        private void AddDeviceListeners()
        {
            if (_view == null ||
                _view.IsDisposed)
            {
                return;
            }

            _view.DeviceApplications.ToolDeviceAdded += DeviceApplications_ToolDeviceAdded;
            _view.DeviceApplications.ToolDeviceRemoved += DeviceApplications_ToolDeviceRemoved;
        }

        private void RemoveDeviceListeners()
        {
            if (_view == null ||
                _view.IsDisposed)
            {
                return;
            }

            _view.DeviceApplications.ToolDeviceAdded -= DeviceApplications_ToolDeviceAdded;
            _view.DeviceApplications.ToolDeviceRemoved -= DeviceApplications_ToolDeviceRemoved;
        }

        private void PopulateTreeView()
        {
            // Without a SidDocument the method returns before touching ParameterTreeViewModel, so
            // the previous device's tree stays shown.
            if (SelectedDevice.SidDocument == null)
            {
                return;
            }

            // Initialize all static component data templates.
            ParameterTreeViewModel = new SearchableParameterTreeViewModel(
                SelectedDevice.VisibleParameters,
                this.ComponentBuildingFolderTreeNodeFactory,
                this.CreateLeafFactoryDelegate(),
                this.ComponentsTreeViewDataTemplateSelector);
            // The tree is copied to a local so the lambda stays bound to this tree; reading the
            // property inside it would follow later replacements.
            var parameterTreeViewModel = ParameterTreeViewModel;
            parameterTreeViewModel.SelectedItemChanged += () => SelectToolboxItem(parameterTreeViewModel.SelectedItem as ITreeNode);
        }

        private void SelectToolboxItem(ITreeNode node)
        {
            // The service is fetched on each call; without one, selection changes do not reach the
            // toolbox. A null node clears the toolbox selection.
            var toolboxService = (System.Drawing.Design.IToolboxService)ServiceProvider.GetService(typeof(System.Drawing.Design.IToolboxService));
            if (toolboxService != null)
                toolboxService.SetSelectedToolboxItem(node == null ? null : node.CreateDefaultToolboxItem(ToolDocument, View, ServiceProvider));
        }

        private DataTemplateSelector ComponentsTreeViewDataTemplateSelector
        {
            get
            {
                DataTemplate folderItemDataTemplate = (DataTemplate)DataTemplatesDictionary["TreeViewBranchItemTemplate"];
                DataTemplate leafItemDataTemplate = (DataTemplate)DataTemplatesDictionary["TreeViewLeafItemTemplate"];
                return new ComponentsTreeViewDataTemplateSelector(folderItemDataTemplate, leafItemDataTemplate);
            }
        }

        /// <summary>
        /// The same object stays selected, but SelectedDevice is announced again so bindings
        /// re-read it after the rebuild.
        /// </summary>
        private void SelectedDeviceSpecificationChanged()
        {
            PopulateTreeView();
            SignalPropertyChanged(() => SelectedDevice);
        }

        private void DeviceApplications_ToolDeviceRemoved(DesignedDeviceApplication deviceApp)
        {
            // The selection moves to the first remaining device, if there is one.
            if (deviceApp.Equals(SelectedDevice) && Devices.Count > 0)
            {
                SelectedDevice = Devices[0];
            }

            SignalPropertyChanged(() => Devices);
        }

        private void DeviceApplications_ToolDeviceAdded(DesignedDeviceApplication deviceApp)
        {
            // Devices is recomputed on each read, so announcing it is enough for bindings to pick
            // up the new entry.
            SignalPropertyChanged(() => Devices);
        }

        //
        // INotifyPropertyChanged implementation
        //

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify is an extension method, so it is invoked even when PropertyChanged has no
        /// subscribers and the field is null.
        /// </summary>
        void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
    }
}
