/*
 * A WinForms user control that shows one of several switchable panels, chosen by the live value of
 * a Boolean or enumerated-integer device parameter. PanelMapping maps the parameter's text value
 * to a panel, with an "Else" entry as the fallback. Each value update sets ActivePanel, whose
 * setter clears all child controls and rebuilds them from the panel through the presentation
 * factory. The view and the active panel graph are kept in step both ways: OnControlAdded and
 * OnControlRemoved push changes into the panel, and panel events trigger a reload when a change
 * did not come from this view. In the designer it adds controls to the designer host and restores
 * selection. At run time it registers child controls with the parameter document registry and
 * shows an icon panel with a tooltip for errors, restricted access or missing values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;
using System.Windows;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    [Designer(typeof(SwitchablePanelViewDesigner))]
    public class SwitchablePanelView : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ICompatibleTypesFilterProvider, IDeviceAssociate, ISwitchablePanelsProvider, IServiceProvider, IControlCollectionService
    {
        private const string ElseString = "Else";

        /// <summary>
        /// Holds the device name and parameter name together; it starts with a null device and the
        /// null parameter name.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);

        private IBasicParameter _parameter;

        /// <summary>
        /// A built-in panel shown instead of the mapped panels when the parameter is in error,
        /// read-restricted or unvalued. OnControlAdded never records controls into it, so its icon
        /// label never becomes panel content.
        /// </summary>
        private SwitchablePanel _iconPanel = new SwitchablePanel("Icon Panel");
        private SwitchablePanel _defaultPanel;
        private SwitchablePanel _activePanel;
        private List<SwitchablePanel> _panels = new List<SwitchablePanel>();
        private Dictionary<string, SwitchablePanel> _panelMapping = new Dictionary<string, SwitchablePanel>();

        private bool _updateContinuously = true;
        /// <summary>
        /// _isClearing stops OnControlRemoved from deleting panel nodes while Clear empties
        /// Controls. _contentLoaded and _contentLoading let the ActivePanel setter rebuild the same
        /// panel while its content is not loaded. _controlBeingRemoved marks a removal this view
        /// started, so the panel events it causes do not trigger a reload.
        /// </summary>
        private bool _isClearing;
        private bool _contentLoaded;
        private bool _contentLoading;
        /// <summary>
        /// Set once any child control registers with the registry. Register skips re-registering
        /// children while it is true, and Unregister resets it.
        /// </summary>
        private bool _componentsRegistered;
        private Control _controlBeingRemoved;
        private Label _iconLabel;

        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        /// <summary>
        /// Starts as the null polling group provider, is replaced on Register and is reset on
        /// Unregister.
        /// </summary>
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
        private PresentationFactory _presentationFactory;
        private IServiceProvider _serviceProvider;

        private IContainer components;
        private ToolTip _toolTip;

        /// <summary>
        /// Without the factory overload, _presentationFactory and _serviceProvider stay null and
        /// are passed as null to GetContents.
        /// </summary>
        public SwitchablePanelView()
        {
            _pollingGroupProviderDelegate = GetNullParameterPollingGroup;
            InitializeComponent();
        }

        public SwitchablePanelView(PresentationFactory presentationFactory, IServiceProvider serviceProvider)
            : this()
        {
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
        }

        #region Public Events

        public event EventHandler PanelsChanged;

        public event EventHandler DefaultPanelChanged;

        public event EventHandler PanelMappingChanged;

        public event EventHandler UpdateContinuouslyChanged;

        public event EventHandler ParameterNameChanged;

        public event EventHandler DeviceNameChanged;

        public event EventHandler ActivePanelChanged;

        #endregion Public Events

        #region Public Properties

        [DisplayName("Device"), Description("The name of the device that provides the parameter."), Category("Data"), Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }
        [Category("Data"), DisplayName("Parameter Name"), Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor)), Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                _toolParameterName.ParameterName = value;

                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Keys are parameter text values. ValueUpdated looks up the exact text and otherwise the
        /// "Else" key, so a mapping used at run time needs that key or the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        [Editor(typeof(SwitchablePanelMappingEditor), typeof(UITypeEditor)), Category("Data"), Description("The enumeration to panel mappings.")]
        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            get { return _panelMapping; }
            set 
            { 
                _panelMapping = value;
                if (PanelMappingChanged != null)
                {
                    PanelMappingChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Assigning a list also repairs the default and active panels. If the default is not in
        /// the new list, the first entry becomes the default, so an empty list then throws. An
        /// active panel outside the list is then replaced by that new default, which reloads the
        /// content. The designer action UI is refreshed so smart-tag lists show the new panels.
        /// </summary>
        public List<SwitchablePanel> Panels
        {
            get { return _panels; }
            set 
            {
                _panels = value;
                if (!_panels.Contains(_defaultPanel))
                {
                    DefaultPanel = _panels[0];
                }

                if (!_panels.Contains(_activePanel))
                {
                    ActivePanel = _defaultPanel;
                }

                DesignerActionUIService svc = GetService(typeof(DesignerActionUIService)) as DesignerActionUIService;
                if (svc != null)
                {
                    svc.Refresh(this);
                }

                if (PanelsChanged != null)
                {
                    PanelsChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The setter runs for a different panel, or for the same panel while its content is
        /// neither loaded nor loading, which is how OnLoad, OnParentChanged and ReloadPanel force a
        /// build. Setting the current panel while it is loaded or loading does nothing.
        /// </summary>
        [Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor)), Category("Behavior"), Description("The panel that is currently active.")]
        public SwitchablePanel ActivePanel
        {
            get { return _activePanel; }
            set
            {
                if (value != _activePanel || (!_contentLoaded && !_contentLoading))
                {
                    bool isSelected = false;
                    ISelectionService svc = null;
                    // Whether this view is the primary selection is captured before Clear, because
                    // Clear resets the designer selection; the selection is restored further down.
                    if (IsInDesignMode)
                    {
                        svc = GetService(typeof(ISelectionService)) as ISelectionService;
                        isSelected = svc != null && svc.PrimarySelection == this;

                        if (_activePanel != null)
                        {
                            // Only ChildRemoved is detached here, since Clear detaches
                            // ControlAdded and ControlRemoved itself; all three are attached again
                            // below for the new panel.
                            _activePanel.ChildRemoved -= PanelGraphNodeRemoved;
                        }
                    }

                    // Clear disposes every current child control before the new panel's content is
                    // built.
                    Clear();
                    _activePanel = value;
                    if (_activePanel != null)
                    {
                        // LoadContent builds nothing while the view has no Parent; OnParentChanged
                        // later sets the panel again so it loads.
                        LoadContent();
                    }

                    if (!IsInDesignMode)
                    {
                        // At run time the icon panel also gets the icon label. It is added without
                        // a designer host, and OnControlAdded does not record it into the icon
                        // panel.
                        if (_activePanel == _iconPanel)
                        {
                            AddControl(null, _iconLabel);
                        }
                    }

                    if (IsInDesignMode)
                    {
                        if (_activePanel != null)
                        {
                            // In design mode these handlers reload the view when the panel graph
                            // changes by a route other than this view's own Controls.
                            _activePanel.ControlAdded += ControlAddedToPanel;
                            _activePanel.ControlRemoved += ControlRemovedFromPanel;
                            _activePanel.ChildRemoved += PanelGraphNodeRemoved;
                        }

                        if (svc != null & isSelected)
                        {
                            svc.SetSelectedComponents(new Control[] { this });
                        }
                    }
                    if(ActivePanelChanged != null)
                    {
                        ActivePanelChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the value. The default is shown by OnLoad, by the Panels setter when the
        /// active panel drops out, and by ParametersUnavailable when leaving the icon panel.
        /// </summary>
        [Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor)), Category("Behavior"), Description("The panel that will be displayed until the first connection.")]
        public SwitchablePanel DefaultPanel
        {
            get { return _defaultPanel; }
            set 
            { 
                _defaultPanel = value;
                if (DefaultPanelChanged != null)
                {
                    DefaultPanelChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior"), DisplayName("Update Continuously"), Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set 
            {
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                {
                    UpdateContinuouslyChanged(this, new EventArgs());
                }
            }
        }
        #endregion Public Properties

        #region ICompatibleTypesFilterProvider Members

        /// <summary>
        /// Limits parameter pickers to the same two data types that ParameterIsCompatible accepts
        /// at run time.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(new Type[] { typeof(BooleanDescriptor), typeof(EnumeratedIntegerDescriptor) });
            }
        }


        #endregion

        #region IParameterDocumentUser members

        /// <summary>
        /// Does nothing in design mode. A missing, hidden or incompatible parameter switches to the
        /// icon panel with an error tooltip and drops the reference; otherwise SecurityLevelChanged
        /// decides how to subscribe.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            if (IsInDesignMode)
                return;

            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!ParameterIsCompatible)
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }

            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Undoes the subscription and polling for the current parameter. The icon panel is
        /// replaced by the default panel, but a mapped panel that is showing stays.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {

            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;

                if (ActivePanel == _iconPanel)
                {
                    ActivePanel = _defaultPanel;
                }
            }
        }

        /// <summary>
        /// Read-restricted parameters show the restricted icon and stop polling. Others are
        /// subscribed and either join the polling group with continuous updates or request a single
        /// UpdateValue.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null || IsInDesignMode)
            {
                return;
            }

            if (_parameter.IsReadRestricted)
            {
                SetInRestrictedState(pollingGroup);
            }
            else
            {
                // Removing the handler before adding it keeps exactly one subscription when this
                // runs repeatedly.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                if (_updateContinuously)
                {
                    _parameter.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }
        }

        /// <summary>
        /// Registers this view, then each current child that has a registry user, unless a child
        /// has already registered. Controls added later register themselves through OnControlAdded.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _parameterDocumentUserRegistry = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;
            _parameterDocumentUserRegistry.RegisterParameterDocumentUser(this, _pollingGroupProviderDelegate);

            if (!_componentsRegistered) 
            {
                foreach (Control control in Controls)
                {
                    RegisterControl(control);
                }
            }
        }

        /// <summary>
        /// Unregisters this view and every child registry user, then falls back to the null polling
        /// group provider, so controls registered after this get the null group.
        /// </summary>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);

            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser registryUser = GetRegistryUser(control);
                if (registryUser != null)
                {
                    registryUser.Unregister(registrationService);
                }
            }

            _componentsRegistered = false;
            _pollingGroupProviderDelegate = GetNullParameterPollingGroup;
        }

        /// <summary>
        /// Dereferences _parameter.Descriptor, so it is only read after the null check in
        /// ParametersAvailable.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                Obtanix.Sid.Descriptors.IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor;

                return dataTypeDescriptor is BooleanDescriptor || dataTypeDescriptor is EnumeratedIntegerDescriptor;
            }
        }

        #endregion

        /// <summary>
        /// Clear sets _contentLoaded to false, so assigning the same panel passes the setter's
        /// guard and rebuilds the controls from the panel graph.
        /// </summary>
        private void ReloadPanel()
        {
            SwitchablePanel panel = _activePanel;
            Clear();
            ActivePanel = panel;
        }

        /// <summary>
        /// _isClearing keeps OnControlRemoved from deleting the panel's nodes while the view's own
        /// controls go. Designer registrations are removed first. The controls are copied to an
        /// array because Controls.Clear empties the collection that is then walked to dispose them.
        /// </summary>
        public void Clear()
        {
            _isClearing = true;
            DestroyDesigners();
            SuspendLayout();
            var controls = new Control[Controls.Count];
            Controls.CopyTo(controls, 0);
            Controls.Clear();
            foreach (var control in controls)
            {
                control.Dispose();
            }
            if(_activePanel != null)
            {
                _activePanel.ControlAdded -= ControlAddedToPanel;
                _activePanel.ControlRemoved -= ControlRemovedFromPanel;
            }

            _contentLoaded = false;
            ResumeLayout(false);
            _isClearing = false;
        }

        /// <summary>
        /// Delegates to the parent when it is a service provider and otherwise returns null.
        /// IsInDesignMode depends on this, so a view without such a parent counts as run time.
        /// </summary>
        public object GetService(Type serviceType)
        {
            IServiceProvider parentProvider = Parent as IServiceProvider;
            return parentProvider == null ? null : parentProvider.GetService(serviceType);
        }

        #region Private Functions

        /// <summary>
        /// The presence of an IDesignerHost tells the factory whether it is in design mode.
        /// OnControlAdded fires for each control, but the panel's AddControl skips nodes that are
        /// already its children.
        /// </summary>
        private void LoadContent()
        {
            if (Parent == null)
            {
                return;
            }

            _contentLoading = true;
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;

            SuspendLayout();
            Control[] contents = _activePanel.GetContents(host != null, _serviceProvider, _presentationFactory);
            foreach (Control control in contents)
            {
                AddControl(host, control);
            }
            _contentLoaded = true;
            _contentLoading = false;
            ResumeLayout();
        }

        /// <summary>
        /// In design mode the control joins the designer container before the Controls collection,
        /// so it is sited for the designer.
        /// </summary>
        private void AddControl(IDesignerHost host, Control control)
        {
            if (host != null)
            {
                host.Container.Add(control);
            }
            Controls.Add(control);
            control.Show();
        }
        
        private void DestroyDesigners()
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null)
            {
                return;
            }
            DestroyDesigners(host, Controls);
        }

        /// <summary>
        /// Works depth-first, so nested controls leave the designer container before their parent,
        /// after the selection is cleared.
        /// </summary>
        private void DestroyDesigners(IDesignerHost host, Control.ControlCollection controls)
        {
            ClearSelection();
            for (int i = 0; i < controls.Count; i++)
            {
                Control control = controls[i];
                if (control.Controls.Count > 0)
                {
                    DestroyDesigners(host, control.Controls);
                }
                host.Container.Remove(control);
            }
        }

        private void ClearSelection()
        {
            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
            if (selectionService != null)
            {
                selectionService.SetSelectedComponents(null);
            }
        }

        /// <summary>
        /// A "ChildIndex" layout means a child was reordered in Controls; its new index is copied
        /// into the active panel's node order.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            if ("ChildIndex" == e.AffectedProperty)
            {
                _activePanel.MoveChild(e.AffectedControl.Tag as Node, Controls.GetChildIndex(e.AffectedControl));
            }
            base.OnLayout(e);
        }

        /// <summary>
        /// Every added control is registered with the parameter registry. It is also recorded in
        /// the active panel unless the icon panel is showing.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            RegisterControl(e.Control);

            if (_activePanel != null && _activePanel != _iconPanel)
            {
                _activePanel.AddControl(e.Control);
            }
        }

        /// <summary>
        /// _controlBeingRemoved is set while the panel removes the node, so ControlRemovedFromPanel
        /// and PanelGraphNodeRemoved see that this view made the change. During Clear the panel is
        /// left untouched, and unregistering happens only once components are registered.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            _controlBeingRemoved = e.Control;
            var registryUser = GetRegistryUser(e.Control);
            if (registryUser != null && _parameterDocumentUserRegistry != null && _componentsRegistered)
            {
                registryUser.Unregister(_parameterDocumentUserRegistry);
            }
            if (_activePanel != null && !_isClearing)
            {
                _activePanel.RemoveControl(e.Control);
            }

            _controlBeingRemoved = null;
        }

        /// <summary>
        /// A control added through this view is already in Controls when the panel raises this
        /// event. Any other added control is missing, so the view is rebuilt.
        /// </summary>
        private void ControlAddedToPanel(Control control)
        {
            if (!Controls.Contains(control))
            {
                ReloadPanel();
            }
        }

        /// <summary>
        /// Reloads unless this is the removal that OnControlRemoved is currently handling.
        /// </summary>
        private void ControlRemovedFromPanel(Control control)
        {
            if (_controlBeingRemoved == null || _controlBeingRemoved != control)
            {
                ReloadPanel();
            }
        }

        private void RegisterControl(Control control)
        {
            var registryUser = GetRegistryUser(control);

            if (registryUser != null && _parameterDocumentUserRegistry != null)
            {
                registryUser.Register(_parameterDocumentUserRegistry, _pollingGroupProviderDelegate);
                _componentsRegistered = true;
            }
        }

        /// <summary>
        /// The registry user is either the control itself or, for a hosted WPF element, the
        /// DataContext of the ElementHost's child, cast to FrameworkElement and IComponent on the
        /// way.
        /// </summary>
        private IParameterDocumentUserRegistryUser GetRegistryUser(Control control)
        {
            IParameterDocumentUserRegistryUser registryUser = null;
            if (control is IParameterDocumentUserRegistryUser)
            {
                registryUser = (IParameterDocumentUserRegistryUser)control;
            }
            else if (control is ElementHost)
            {
                IComponent component = (IComponent)((FrameworkElement)((ElementHost)control).Child).DataContext;
                if(component is IParameterDocumentUserRegistryUser)
                {
                    registryUser = (IParameterDocumentUserRegistryUser)component;
                }
            }

            return registryUser;
        }

        /// <summary>
        /// Reuses the panel already mapped to key in the view's own _panelMapping, or creates one
        /// named after the key. It then adds the panel once to the given list and maps the key in
        /// the given dictionary, where Dictionary.Add throws on a duplicate key.
        /// </summary>
        private SwitchablePanel AddPanelContent(string key, List<SwitchablePanel> panelContentList, Dictionary<string, SwitchablePanel> panelMapping)
        {
            SwitchablePanel panel = _panelMapping.ContainsKey(key) ? _panelMapping[key] : new SwitchablePanel(key);
            if (!panelContentList.Contains(panel))
            {
                panelContentList.Add(panel);
            }
            panelMapping.Add(key, panel);

            return panel;
        }

        /// <summary>
        /// Shows the default panel when nothing is loaded yet; a panel that is already built keeps
        /// showing.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (_activePanel == null || !_contentLoaded)
            {
                ActivePanel = _defaultPanel;
            }
        }

        /// <summary>
        /// Uses image index 1 with a restricted-access tooltip; the parameter stays referenced but
        /// stops receiving updates.
        /// </summary>
        private void SetInRestrictedState(IParameterPollingGroup pollingGroup)
        {
            ShowIconPanel(1, "The current security level does not allow read access to this value.");
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.RemoveFromPollingGroup(pollingGroup, this);
        }

        /// <summary>
        /// Dropping _parameter makes later ValueUpdated, SecurityLevelChanged and
        /// ParametersUnavailable calls do nothing until parameters are available again.
        /// </summary>
        private void SetInErrorState(string error)
        {
            _parameter = null;
            ShowIconPanel(0, error);
        }

        private void ShowIconPanel(int imageIndex, string toolTip)
        {
            // The label is reused only while the icon panel is shown and loaded; otherwise
            // setting the panel below clears the view, which disposes the old label.
            if (_iconLabel == null || _iconLabel.IsDisposed || ActivePanel != _iconPanel || !_contentLoaded)
            {
                _iconLabel = new Label();
                _iconLabel.Name = "_iconLabel";
                _iconLabel.Size = new System.Drawing.Size(16, 16);
                // Centring subtracts half the label size: with Width 254 and the 16-pixel label,
                // Left = (254 - 8) / 2 = 123.
                _iconLabel.Left = (Width - _iconLabel.Width / 2) / 2;
                _iconLabel.Top = (Height - _iconLabel.Height / 2) / 2;
                _iconLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                _iconLabel.ImageList = ComponentImageList.Singleton;
            }
            _iconLabel.ImageIndex = imageIndex;
            _toolTip.SetToolTip(_iconLabel, toolTip);
            // If the icon panel is already loaded, the setter's guard skips it, and only the image
            // and tooltip change.
            ActivePanel = _iconPanel;
        }

        /// <summary>
        /// True for any streaming state other than File.
        /// </summary>
        private bool IsClipboardSerialization(System.Runtime.Serialization.StreamingContext context)
        {
            return context.State != System.Runtime.Serialization.StreamingContextStates.File;
        }

        /// <summary>
        /// A value that is missing shows the icon panel with image 0. A readable value selects the
        /// panel mapped to its text, or else the "Else" panel; for example, the text "True" with no
        /// "True" key falls to "Else".
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                ShowIconPanel(0, "Value Unavailable");
                return;
            }

            if (!_parameter.IsReadRestricted)
            {
                string value = _parameter.TextValue.ToString();
                if (_panelMapping.ContainsKey(value))
                {
                    ActivePanel = _panelMapping[value];
                }
                else
                {
                    ActivePanel = _panelMapping[ElseString];
                }
                // Asks WPF to re-evaluate command CanExecute states after the shown content
                // changes.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        /// <summary>
        /// A new parent can supply the designer host and services; clearing _contentLoaded makes
        /// the setter rebuild the current panel under it.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                _contentLoaded = false;
                ActivePanel = _activePanel;
            }
        }

        /// <summary>
        /// Design mode is detected only by an IDesignerHost reachable through the parent's
        /// GetService.
        /// </summary>
        private bool IsInDesignMode
        {
            get
            {
                return GetService(typeof(IDesignerHost)) != null;
            }
        }

        private IParameterPollingGroup GetNullParameterPollingGroup()
        {
            return NullParameterPollingGroup.Singleton;
        }

        /// <summary>
        /// Selects the sibling after the primary selection and wraps from the last to the first;
        /// with 3 siblings, index 2 moves to 0.
        /// </summary>
        public void SelectNextControl(ISelectionService selectionService)
        {
            Control control = selectionService.PrimarySelection as Control;
            int index = control.Parent.Controls.IndexOf(control);
            index = index == control.Parent.Controls.Count - 1 ? 0 : index + 1;
            List<Control> selectedComponents = new List<Control>();
            selectedComponents.Add(control.Parent.Controls[index]);
            selectionService.SetSelectedComponents(selectedComponents);
        }

        public void BringToFront(Control selection)
        {
            selection.BringToFront();
        }

        public void SendToBack(Control selection)
        {
            selection.SendToBack();
        }

        /// <summary>
        /// Compares the removed node with the Tag of the control this view is removing, so only
        /// removals made elsewhere reload.
        /// </summary>
        void PanelGraphNodeRemoved(Node node)
        {
            if (_controlBeingRemoved == null || _controlBeingRemoved.Tag != node)
            {
                ReloadPanel();
            }
        }

        /// <summary>
        /// Clear runs for both disposing and non-disposing calls, disposing child controls before
        /// the component container is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Clear();
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tooltip is owned by components, so Dispose releases it, and ShowAlways shows it even
        /// when the form is inactive.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _toolTip = new ToolTip(components);
            SuspendLayout();
            _toolTip.ShowAlways = true;
            AutoScaleMode = AutoScaleMode.Inherit;
            Name = "SwitchablePanelView";
            Size = new System.Drawing.Size(254, 150);
            ResumeLayout(false);
        }
    }
}
