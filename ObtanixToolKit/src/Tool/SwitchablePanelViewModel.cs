using System;
using System.Linq.Expressions;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.Tool
{
    public class SwitchablePanelViewModel : SingleParameterComponentViewModel, IContainerViewModel
    {
        private const string ElseString = "Else";

        private readonly SwitchablePanelViewDescriptor _descriptor;
        private ToolGraph.Node _activePanel;
        private bool _isDesigning;

        private event Action<IControlDescriptor> _childAdded;
        private event Action<ToolGraph.Node> _containerNodeChanged;

        public event Action<IControlDescriptor> ChildRemoved;

        /// <summary>
        /// ContainerNode starts as null, so a non-null ActivePanel on the descriptor is loaded here
        /// before Initialize runs.
        /// </summary>
        public SwitchablePanelViewModel(SwitchablePanelViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, bool isDesigning)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            _isDesigning = isDesigning;
            ParameterDocumentUserRegistry = registry;
            PollingGroupProvider = pollingGroupProvider;

            ContainerNode = descriptor.ActivePanel;

            Initialize();
        }

        #region WindowsDevice Properties

        public virtual ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }

        public virtual ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        /// <summary>
        /// A new subscriber is called at once with the current node, which may be null, so it never
        /// has to wait for the next switch.
        /// </summary>
        public event Action<ToolGraph.Node> ContainerNodeChanged
        {
            add
            {
                _containerNodeChanged += value;
                value(ContainerNode);
            }
            remove
            {
                _containerNodeChanged -= value;
            }
        }

        /// <summary>
        /// Only the new handler is called for the children already on the current panel; earlier
        /// subscribers are not called again.
        /// </summary>
        public event Action<IControlDescriptor> ChildAdded
        {
            add
            {
                _childAdded += value;
                if (ContainerNode != null)
                    foreach (var child in ContainerNode.Children)
                        value((IControlDescriptor) child);
            }
            remove
            {
                _childAdded -= value;
            }
        }

        public ToolGraph.Node ContainerNode
        {
            get { return _activePanel; }
            set
            {
                // Don't do anything if the active panel is the provided panel - it is already loaded.
                if (_activePanel == value)
                    return;

                // Unload the current active panel, and load the new one.
                UnloadActivePanel();
                // Unloading raises ContainerNodeChanged with null, and loading raises it again
                // with the new node only when that node is non-null.
                LoadActivePanel(value);
            }
        }

        public bool IsDesigning
        {
            get { return _isDesigning; }
            set
            {
                _isDesigning = value;
                
                // If the tool is not designing, attempt to load the current parameter value into the switchable panel.
                // This ensures that that the panel is loaded to the correct configuration when the tool is loaded.
                if (!_isDesigning && Parameter != null && Parameter.IsValued)
                    SetValue(Parameter);
                // This runs after SetValue, so a panel just chosen from the value is still hidden
                // when the status is an error state.
                if (!IsDesigning)
                    SetActivePanelVisibility();
                else if (ContainerNode == null)
                    LoadActivePanel(_descriptor.DefaultPanel);

                SignalPropertyChanged(() => IsDesigning);
            }
        }

        #endregion

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(() => ParameterValue);
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // The base value is updated even in design mode; only the panel switch is skipped.
            SetValue(ValueAsString(parameter));

            // Don't change the panel while in Customization Mode.
            if (IsDesigning)
                return;

            // Show the mapped panel if there is one, else the "Else" panel.
            var value = Parameter.TextValue.ToString();
            // Keys are the parameter's text values. Any value with no mapping falls back to the
            // Else entry, so the mapping must contain Else or the indexer throws.
            ContainerNode = _descriptor.PanelMapping.ContainsKey(value) ? _descriptor.PanelMapping[value] : _descriptor.PanelMapping[ElseString];
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only boolean and enumerated integer values have a fixed set of text values that
            // panel mapping keys can match.
            return parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor || parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor;
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);

            if (!IsDesigning)
                SetActivePanelVisibility();

            SignalPropertyChanged(() => ParameterValue);
        }

        // Hides the currently active panel if the status of the parameter change is one of a few select states.
        private void SetActivePanelVisibility()
        {
            // All other statuses leave the current panel as it is.
            switch (Status)
            {
                case ParameterStatus.Disconnected:
                case ParameterStatus.ParameterUnsupported:
                case ParameterStatus.ReadRestricted:
                case ParameterStatus.HardwareFailure:
                    HideActivePanel();
                    break;
            }
        }

        // Hides the active panel, allowing hosting tools to display a "not available" type graphic.
        private void HideActivePanel()
        {
            UnloadActivePanel();
            LoadActivePanel(null);
        }

        protected override void DescriptorPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Follow the descriptor's active panel when it changes.
            if (e.PropertyName.Equals("ActivePanel"))
            {
                ContainerNode = _descriptor.ActivePanel;
            }
            else
            {
                base.DescriptorPropertyChanged(e);
            }
        }

        #region Private Methods

        private void LoadActivePanel(ToolGraph.Node panel)
        {
            _activePanel = panel;

            // The panel must be a SwitchablePanel or null, or this cast throws. If this assignment
            // comes back through DescriptorPropertyChanged, the equality check in ContainerNode
            // stops a second load.
            _descriptor.ActivePanel = (SwitchablePanel.SwitchablePanel)_activePanel;

            // if the active panel is empty, there is nothing more to configure
            if (_activePanel == null)
                return;

            // Existing children are replayed before subscribing, so each child is reported once.
            foreach (var node in _activePanel.Children)
                ActivePanelChildAdded(node);

            _activePanel.ChildAdded += ActivePanelChildAdded;
            _activePanel.ChildRemoved += ActivePanelChildRemoved;

            // This is raised last, so listeners see the new panel only after its children have
            // been added.
            _containerNodeChanged?.Invoke(_activePanel);
        }

        private void UnloadActivePanel()
        {
            // Don't do anything if there is not panel loaded.
            if (_activePanel == null)
                return;

            // Unsubscribing first means later edits to the old panel no longer reach listeners.
            // _activePanel is not cleared here; every caller follows with LoadActivePanel, which
            // replaces it.
            _activePanel.ChildAdded -= ActivePanelChildAdded;
            _activePanel.ChildRemoved -= ActivePanelChildRemoved;

            foreach (var node in _activePanel.Children)
                ActivePanelChildRemoved(node);

            _containerNodeChanged?.Invoke(null);
        }

        private void ActivePanelChildAdded(ToolGraph.Node node)
        {
            // Every child of the active panel must implement IControlDescriptor.
            var control = (IControlDescriptor) node;
            _childAdded?.Invoke(control);
        }

        private void ActivePanelChildRemoved(ToolGraph.Node node)
        {
            ChildRemoved?.Invoke((IControlDescriptor) node);
        }

        #endregion
    }
}
