/*
 * Describes a tool-graph node that shows one of several child SwitchablePanel nodes, chosen by the
 * value of a bound boolean or enumerated-integer parameter. It keeps a mapping from value names
 * ("True"/"False" or the enumeration's element names) plus an "Else" fallback key to those child
 * panels. When the parameter's descriptor changes, the mapping is rebuilt, keeping the panels of
 * keys that still exist. It creates SwitchablePanelView controls and, in design mode, binds their
 * properties back to this node. Its property setters pass edit operations to
 * SignalPropertyChanged, and deserialization copes with several older document layouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    [Serializable]
    public class SwitchablePanelViewDescriptor : Node, IControlDescriptor, IDisposable, System.ComponentModel.INotifyPropertyChanged, ISerializable, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, IContainerControlDescriptor, ICompatibleTypesFilterProvider, ISwitchablePanelsProvider
    {
        #region Member Fields

        /// <summary>
        /// Shared with copies made by the copy constructor only through a fresh ToolParameterName,
        /// so renaming a copy's parameter does not touch this node.
        /// </summary>
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Null means the parameter is boolean; otherwise it holds the enumeration whose element
        /// names become mapping keys.
        /// </summary>
        private EnumerationDescriptor _enumeration;
        private SwitchablePanel _defaultPanel;
        /// <summary>
        /// Not serialized; on construction and deserialization it is set to the default panel.
        /// </summary>
        private SwitchablePanel _activePanel;
        private bool _updateContinuously;
        /// <summary>
        /// While true, RemoveChild skips its check that a panel is not used in the mapping.
        /// </summary>
        private bool _disposing;
        /// <summary>
        /// Built lazily from Children by the Panels getter, then kept in step by AddChild and
        /// RemoveChild.
        /// </summary>
        private List<SwitchablePanel> _panels;
        /// <summary>
        /// A new node starts at the origin, 254 by 150.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 254, 150);
        private Dictionary<string, SwitchablePanel> _panelMapping = new Dictionary<string, SwitchablePanel>();
        /// <summary>
        /// One binding set per design-mode control created from this node, keyed by that control.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// The mapping is copied first and then repointed: each value that refers to an original
        /// panel is replaced with that panel's copy. For example, {True: A, False: A, Else: B} with
        /// copies A' and B' becomes {True: A', False: A', Else: B'}. The default panel is repointed
        /// the same way, so the copy refers only to its own children. The enumeration object is
        /// shared with the source.
        /// </summary>
        private SwitchablePanelViewDescriptor(SwitchablePanelViewDescriptor descriptor, bool isDeepCopy)
        {
            _bounds = descriptor._bounds;
            _updateContinuously = descriptor._updateContinuously;
            _panelMapping = new Dictionary<string, SwitchablePanel>(descriptor._panelMapping);
            _defaultPanel = descriptor._defaultPanel;

            foreach (var panel in descriptor.Panels)
            {
                // AddChild also appends the copy to this node's Panels list.
                var panelCopy = isDeepCopy ? panel.DeepCopy() : (SwitchablePanel)panel.ShallowCopy();
                AddChild(panelCopy);

                // Copy panel mapping
                foreach (var valuePanelPair in descriptor._panelMapping)
                {
                    if (valuePanelPair.Value == panel)
                    {
                        _panelMapping[valuePanelPair.Key] = panelCopy;
                    }
                }
                // Copy default panel
                if (_defaultPanel == panel)
                {
                    _defaultPanel = panelCopy;
                }
            }
            ActivePanel = _defaultPanel;

            _enumeration = descriptor._enumeration;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
        }

        /// <summary>
        /// The enumeration must be set before InitializePanels, since it decides which keys and
        /// panels are created; an unsupported parameter type throws here before any panel exists.
        /// </summary>
        public SwitchablePanelViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _enumeration = EnumerationFromParameter(parameterDescriptor);
            _toolParameterName = toolParameterName;
            InitializePanels();
        }

        /// <summary>
        /// The panels themselves are not written here; only the mapping and the default panel
        /// reference them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_panelMapping", _panelMapping);
            info.AddValue("_defaultPanel", _defaultPanel);
            info.AddValue("_enumeration", _enumeration);

            info.AddValue("_parameterName", _toolParameterName);
        }

        protected SwitchablePanelViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var ctx = context.Context as DocumentSerializationContext;
            _bounds = info.Get<Rectangle>("Bounds");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            // A null context is treated as a current-format document, so only the version check
            // guards the old list format.
            if (ctx != null && ctx.Version < 29)
            {
                // If the version is less than 29 'SwitchablePanels' were serialized in a list, otherwise children of the node are already deserialized
                var panels = info.Get<List<SwitchablePanel>>("_panels");
                // The Childen are serialized independently, hence the child nodeds do not have a reference to their own children at this point
                ctx.DeserializationFinished += _ =>
                {
                    // Adding is deferred to DeserializationFinished so the panels are complete
                    // before AddChild reaches them.
                    foreach(var node in panels)
                        AddChild(node);
                };
            }
            _panelMapping = info.Get<Dictionary<string, SwitchablePanel>>("_panelMapping");
            _defaultPanel = info.Get<SwitchablePanel>("_defaultPanel");
            ActivePanel = _defaultPanel;
            // A missing _enumeration entry marks an older document; the raw parameter descriptor
            // is stored on the context under this instance and name, for Deserialized to read.
            if (!info.TryGet("_enumeration", ref _enumeration))
            {
                // For documents of version < 57, _enumeration was a ExtendedEnumeration serialized from the parameter descriptor. Update method Deserialized() handles those cases
                var descriptor = info.Get<ParameterDescriptor>("_descriptor");
                ctx.StoreTemporary(descriptor, this, "_descriptor");
            } 
            // The older form stored a bare ParameterName, so the device name is left null.
            if (!info.TryGet("_parameterName", ref _toolParameterName))
            {
                // For documents of version <= 81.
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_parameterName"));
            }
        }

        /// <summary>
        /// Runs after the object graph is deserialized. For pre-57 documents it takes the
        /// enumeration from the stored descriptor if it is an enumerated integer; for a boolean
        /// descriptor _enumeration stays null, which the panel-building code treats as the
        /// True/False case.
        /// </summary>
        [OnDeserialized]
        void Deserialized(StreamingContext context)
        {
            var ctx = context.Context as DocumentSerializationContext;
            if (ctx != null && ctx.Version < 57)
            {
                var descriptor = ctx.RemoveTemporary<ParameterDescriptor>(this, "_descriptor");

                if (descriptor != null && descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                    _enumeration = ((EnumeratedIntegerDescriptor) descriptor.DataTypeDescriptor).Enumeration;
            }
        }

        /// <summary>
        /// Returns null for a boolean parameter and the enumeration for an enumerated integer; any
        /// other data type throws ArgumentException.
        /// </summary>
        private EnumerationDescriptor EnumerationFromParameter(ParameterDescriptor parameterDescriptor)
        {
            if (!IsSupportedDataType(parameterDescriptor))
            {
                throw new ArgumentException("Invalid data type for SwitchablePanel");
            }
            return (parameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor)?.Enumeration;
        }

        public override void Dispose()
        {
            _disposing = true;
            // Each Disposed handler is removed before its bindings are disposed, so a control
            // disposed later does not call RemoveBindings on the cleared dictionary, where the
            // indexer would throw KeyNotFoundException.
            foreach(var binding in _bindings)
            {
                binding.Key.Disposed -= SwitchablePanelView_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();
            // _disposing is true during base.Dispose, so RemoveChild skips its mapping check for
            // any removals made there.
            base.Dispose();
            _disposing = false;
        }

        /// <summary>
        /// Creates one panel per key, named after its key; for an enumeration with elements Low and
        /// High the keys are Low, High and Else. The Else panel becomes both the default and the
        /// active panel. Keys must be distinct, so an element named "Else" or two equal names make
        /// Add throw ArgumentException.
        /// </summary>
        private void InitializePanels()
        {
            SwitchablePanel elseSwitchablePanel;
            if (_enumeration != null)
            {
                foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements)
                {
                    _panelMapping.Add(element.Name, new SwitchablePanel(element.Name));
                }
            }
            else
            {
                _panelMapping.Add(bool.TrueString, new SwitchablePanel(bool.TrueString));
                _panelMapping.Add(bool.FalseString, new SwitchablePanel(bool.FalseString));
            }
            elseSwitchablePanel = new SwitchablePanel(ElseString);
            _panelMapping.Add(ElseString, elseSwitchablePanel);
            _defaultPanel = elseSwitchablePanel;
            ActivePanel = _defaultPanel;
            
            foreach (SwitchablePanel panel in _panelMapping.Values)
            {
                AddChild(panel);
            }
        }
        #endregion Constructors

        #region Properties

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                // The operation is built before the field changes, so it captures the old value
                // and the new one.
                EditOperation<bool> operation = new EditOperation<bool>(this,
                    nameof(UpdateContinuously), _updateContinuously, value);
                _updateContinuously = value;

                this.SignalPropertyChanged(operation);
            }
        }
        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records the whole old rectangle and the new one; for bounds
                // (0,0,254,150) and a new location (10,20), the new rectangle is (10,20,254,150).
                EditBoundsOperation operation = new EditBoundsOperation(this, nameof(Location),
                    _bounds, new Rectangle(value, Size));
                // _bounds is a field, so setting its Location changes the stored struct in place.
                _bounds.Location = value;

                this.SignalPropertyChanged(operation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                EditBoundsOperation operation = new EditBoundsOperation(this, nameof(Size),
                    _bounds, new Rectangle(Location, value));
                _bounds.Size = value;

                this.SignalPropertyChanged(operation);
            }
        }


        public List<SwitchablePanel> Panels
        {
            get
            {
                // NOTE: Needs to be a method with a backing field because of serialization. When the children of this
                // node are deserialized, children of the children haven't been deserialized and has not been added
                // yet. Meaning we cannot serialize the children as a child in the graph.
                if (_panels == null)
                {
                    _panels = new List<SwitchablePanel>();
                    foreach (var panel in Children)
                        _panels.Add((SwitchablePanel) panel);
                }

                // The same list instance is returned each time, and CreateControl hands it to the
                // view.
                return _panels;
            }
        }

        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            // Callers get a copy, so changing the returned dictionary does not change this node.
            get { return new Dictionary<string, SwitchablePanel>(_panelMapping); }
            set
            {
                NoValueMsgEditOperation<Dictionary<string, SwitchablePanel>> operation =
                    new NoValueMsgEditOperation<Dictionary<string, SwitchablePanel>>(this, nameof(PanelMapping),
                        _panelMapping, value);
                // The field is replaced rather than changed in place, so the old dictionary held
                // by the operation keeps its previous contents.
                _panelMapping = new Dictionary<string, SwitchablePanel>(value);

                this.SignalPropertyChanged(operation);
            }
        }

        public SwitchablePanel DefaultPanel
        {
            get { return _defaultPanel; }
            set
            {
                EditOperation<SwitchablePanel> operation = new EditOperation<SwitchablePanel>(this,
                    nameof(DefaultPanel), _defaultPanel, value);
                _defaultPanel = value;

                this.SignalPropertyChanged(operation);
            }

        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name returns before any lookup or notification.
                if (_toolParameterName.ParameterName.Equals(value)) return;
                ToolParameterName tpn = new ToolParameterName(_toolParameterName.DeviceName, value);
                // The descriptor is looked up under the current device name and the new parameter
                // name; an unknown or unsupported parameter throws before anything changes.
                ParameterDescriptor pardesc = ((DeviceApplications)GetService(typeof(DeviceApplications))).ParameterDescriptor(tpn);
                if (pardesc == null || !IsSupportedDataType(pardesc))
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The mapping may be rebuilt here, with its own PanelMapping edit operation,
                // before the ParameterName operation is recorded.
                SetParameterDescriptor(pardesc);
                EditOperation<ParameterName> operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, the device name is not checked and does not rebuild the
                // mapping.
                EditOperation<DeviceName> operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public SwitchablePanel ActivePanel
        {
            get { return _activePanel; }
            set
            {
                // Assigning the panel already active raises no notification; this property records
                // no edit operation, only a change by name.
                if (_activePanel == value)
                    return;
                _activePanel = value;
                SignalPropertyChanged(nameof(ActivePanel));
            }
        }

        public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Admits the same two data types that IsSupportedDataType accepts.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor),
                    typeof(EnumeratedIntegerDescriptor));
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Only the direct children of each panel are checked, not nodes nested deeper inside them.
        /// </summary>
        public bool Contains(Node node)
        {
            foreach (SwitchablePanel panel in Panels)
            {
                if (panel.Children.Contains(node))
                    return true;
            }
            return false;
        }

        public IControlDescriptor DeepCopy()
        {
            return new SwitchablePanelViewDescriptor(this, true);
        }

        /// <summary>
        /// If the control is bound to this node, its bindings move to the copy, leaving this node
        /// without them.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            SwitchablePanelViewDescriptor copyDescriptor = new SwitchablePanelViewDescriptor(this, true);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as SwitchablePanelView);
                copyDescriptor.AddBindings(control as SwitchablePanelView);
            }

            return copyDescriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider,
            PresentationFactory presentationFactory)
        {
            SwitchablePanelView switchablePanelView = new SwitchablePanelView(presentationFactory, serviceProvider);
            switchablePanelView.Tag = this;
            switchablePanelView.Bounds = _bounds;
            switchablePanelView.UpdateContinuously = _updateContinuously;
            // Panels passes the live list, while PanelMapping passes a copy of the mapping.
            switchablePanelView.DefaultPanel = _defaultPanel;
            switchablePanelView.Panels = Panels;
            switchablePanelView.PanelMapping = PanelMapping;
            switchablePanelView.ParameterName = _toolParameterName.ParameterName;
            switchablePanelView.DeviceName = _toolParameterName.DeviceName;

            // Only design-mode controls are bound back to this node.
            if (isInDesignMode)
                AddBindings(switchablePanelView);
            
            return switchablePanelView;
        }

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            IBasicParameter parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            // Nothing is exported for a missing, read-restricted or unvalued parameter.
            if (parameter == null || parameter.IsReadRestricted || !parameter.IsValued) return;

            // The Else panel is the fallback; for example, a value "High" that is a mapping key
            // picks its own panel, while an unmapped "Medium" uses the Else panel.
            SwitchablePanel switchablePanel = _panelMapping[ElseString];
            if (_panelMapping.ContainsKey(parameter.ValueAsString(null, cultureInfo)))
                switchablePanel = _panelMapping[parameter.ValueAsString(null, cultureInfo)];

            // Create a list of the exportable children, sorted by location
            List<IControlDescriptor> childList = new List<IControlDescriptor>();
            foreach (IControlDescriptor child in switchablePanel.Children)
            {
                if (child is IExportable)
                {
                    childList.Add(child);
                }
            }
            // Children are exported in an order set by their location, through
            // ControlDescriptorLocationComparer.
            childList.Sort(new ControlDescriptorLocationComparer());

            foreach (IControlDescriptor child in childList)
                ((IExportable)child).Export(paramDoc, hierarchicalName, formatter, cultureInfo);
        }

        #region Overrides
        public override void AddChild(Node child)
        {
            base.AddChild(child);
            // If Panels is first built here, it already contains the new child from base.AddChild,
            // so the Contains check stops it from being added twice. The cast throws for anything
            // other than a SwitchablePanel, which CanParent rejects.
            if (!Panels.Contains((SwitchablePanel)child))
            {
                Panels.Add((SwitchablePanel)child);
                SignalPropertyChanged("Panels");
            }
        }

        public override void RemoveChild(Node child)
        {
            // A panel used as a value in the mapping cannot be removed unless the node is
            // disposing.
            if(!_disposing && !CanRemoveChild(child))
                throw new InvalidOperationException("The panel cannot be deleted because it is currently being used in a panel mapping.");
            base.RemoveChild(child);
            if (Panels.Contains((SwitchablePanel)child))
            {
                Panels.Remove((SwitchablePanel)child);
                SignalPropertyChanged("Panels");
            }
        }

        /// <summary>
        /// Panels cannot be moved among their siblings in either direction.
        /// </summary>
        public override bool CanMoveChildDown(Node child)
        {
            return false;
        }

        public override bool CanMoveChildUp(Node child)
        {
            return false;
        }

        public override bool CanRemoveChild(Node child)
        {
            // Checks the mapping's values only, through a copy of the mapping.
            return !PanelMapping.ContainsValue((SwitchablePanel)child);
        }

        public override bool CanRemoveChildren(Node[] children)
        {
            // True only when every given child is removable; an empty array yields true.
            return !children.Any(child => !CanRemoveChild(child));
        }
        #endregion Overrides

        #region Private

        private void AddBindings(SwitchablePanelView switchablePanelView)
        {
            // The Disposed handler drops this control's bindings when it is disposed. Binding the
            // same control twice makes Dictionary.Add throw.
            switchablePanelView.Disposed += SwitchablePanelView_Disposed;
            _bindings.Add(switchablePanelView, new BindingCollection(this, switchablePanelView,
                nameof(Location), nameof(Size),
                nameof(UpdateContinuously), nameof(PanelMapping),
                nameof(DefaultPanel), nameof(ActivePanel),
                nameof(ParameterName), nameof(DeviceName)));
        }

        private void RemoveBindings(SwitchablePanelView switchablePanelView)
        {
            switchablePanelView.Disposed -= SwitchablePanelView_Disposed;
            // The indexer throws KeyNotFoundException for a control that is not bound, which is
            // why DeepCopy(Control) checks ContainsKey first.
            _bindings[switchablePanelView].Dispose();
            _bindings.Remove(switchablePanelView);
        }

        private void SwitchablePanelView_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as SwitchablePanelView);
        }

        #endregion

        #endregion Methods

        public override bool ChildrenCanBeMoved
        {
            get { return true; }
        }


        private void SetParameterDescriptor(ParameterDescriptor descriptor)
        {
            EnumerationDescriptor enumeration = _enumeration;
            // Callers check the data type first, since EnumerationFromParameter throws on
            // unsupported types.
            _enumeration = EnumerationFromParameter(descriptor);

            // Switching from boolean (null) to an enumeration, or between enumerations that are
            // not equal, rebuilds the mapping; an equal enumeration keeps it as is.
            if (!Equals(_enumeration, enumeration))
            {
                UpdatePanelMapping();
            }
            
        }

        /// <summary>
        /// A missing or unsupported descriptor is ignored and keeps the current mapping, whereas
        /// the ParameterName setter throws in those cases.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            ParameterDescriptor descriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (descriptor == null)
            {
                return;
            }
            if (!IsSupportedDataType(descriptor))
            {
                return;
            }
            SetParameterDescriptor(descriptor);
        }

        private bool IsSupportedDataType(ParameterDescriptor descriptor)
        {
            return descriptor.DataTypeDescriptor is BooleanDescriptor || descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor;
        }

        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var searchResultItems = new List<SearchResultItem>();
            foreach (var panel in Panels)
            {
                var panelSearchResults = panel.SearchText(searchExpression, options, parameterDocument);
                if (panelSearchResults.Count <= 0) continue;

                foreach (var searchResultItem in panelSearchResults)
                {
                    // Every hit inside a panel is flagged, since a panel's content may not be the
                    // one on display.
                    searchResultItem.MayNotBeVisible = true;
                }

                searchResultItems.AddRange(panelSearchResults);
            }

            return searchResultItems;
        }

        /// <summary>
        /// Serves both as the fallback mapping key and as the name of the fallback panel, and is
        /// passed to Specify as such.
        /// </summary>
        const string ElseString = "Else";

        /// <summary>
        /// Rebuilds the keys from the current enumeration, keeping the existing panel for each
        /// surviving key. For example, old keys {A: P1, B: P2, Else: P3} with a new enumeration {B,
        /// C} give {B: P2, C: new panel "C", Else: P3}. P1 stays a child but is no longer mapped,
        /// so it becomes removable. The default panel is kept if it is still mapped, and otherwise
        /// becomes the Else panel without an edit operation.
        /// </summary>
        private void UpdatePanelMapping()
        {
            Dictionary<string, SwitchablePanel> panelMapping = new Dictionary<string, SwitchablePanel>();
            List<SwitchablePanel> panelList = new List<SwitchablePanel>();
            SwitchablePanel elseSwitchablePanel;
            if (_enumeration != null)
            {
                foreach (EnumerationDescriptor.EnumerationElement element in _enumeration.Elements)
                {
                    AddPanelContent(element.Name, panelList, panelMapping);
                }
            }
            else
            {
                AddPanelContent(bool.TrueString, panelList, panelMapping);
                AddPanelContent(bool.FalseString, panelList, panelMapping);
            }
            elseSwitchablePanel = AddPanelContent(ElseString, panelList, panelMapping);

            if (_defaultPanel == null || !panelList.Contains(_defaultPanel))
                _defaultPanel = elseSwitchablePanel;
            // The setter records the mapping change and replaces _panelMapping only after every
            // key has been resolved against the old mapping.
            PanelMapping = panelMapping;

            foreach (SwitchablePanel panel in panelList)
            {
                // Only newly created panels are added; reused panels are already children.
                if (!Children.Contains(panel))
                    AddChild(panel);
            }

            SignalPropertyChanged("Panels");
        }

        private SwitchablePanel AddPanelContent(string key, List<SwitchablePanel> panelContentList, Dictionary<string, SwitchablePanel> panelMapping)
        {
            // Looks up the key in the mapping as it was before the rebuild; a key seen again makes
            // Add throw. A panel shared by several keys goes into the list once.
            SwitchablePanel panel = _panelMapping.ContainsKey(key) ? _panelMapping[key] : new SwitchablePanel(key);
            if(!panelContentList.Contains(panel))
                panelContentList.Add(panel);
            panelMapping.Add(key, panel);
            return panel;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Hands the renderer a copy of the mapping along with the default panel's name;
            // DefaultPanel must not be null here.
            formatter.RenderSwitchablePanelView(_toolParameterName, PanelMapping, DefaultPanel.Name, ElseString,
                UpdateContinuously, this.Location, this.Size, IsShared);
        }

        public Node ShallowCopy()
        {
            // Same as DeepCopy except that each panel is copied with ShallowCopy.
            return new SwitchablePanelViewDescriptor(this, false);
        }

        public bool CanParent(Node node)
        {
            // Only SwitchablePanel nodes may be children, which the casts in AddChild, RemoveChild
            // and CanRemoveChild rely on.
            return (node is SwitchablePanel);
        }

        public string DisplayName
        {
            get { return "Switchable Panel: " + ParameterName.DisplayName; }
        }
    }
}
