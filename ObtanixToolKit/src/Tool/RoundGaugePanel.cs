/*
 * A WinForms user control that shows one device parameter on a round gauge. Below the gauge a
 * value label shows the parameter as formatted text, mapped through an optional enumeration, and
 * an icon label with a tooltip shows error or authorization state. Most designer properties pass
 * straight to the inner RoundGauge and then raise a matching change event. The host drives the
 * data path: Register adds the gauge and this panel to a registry, ParametersAvailable looks up
 * and checks the parameter, and SecurityLevelChanged either subscribes to value updates and joins
 * the polling group or shows "Not Authorized". ParametersUnavailable undoes the subscription, and
 * a context menu sends the parameter to a trend service found through the parent.
 */
using Obtanix.DataAccess;
using Obtanix.Localize;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// _parameter is set only after ParametersAvailable finds a visible, compatible parameter, and
    /// it is cleared again by ParametersUnavailable or SetInErrorState, so every value-handling
    /// method checks it for null first.
    /// </summary>
    [DesignerAttribute(typeof(RoundGaugePanelDesigner))]
    [Serializable]
    public class RoundGaugePanel : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        #region Fields

        private RoundGauge _roundGauge;
        private OrientableLabel _valueLabel;
        private OrientableLabel _identifierLabel;
        private Label _iconLabel;
        private IContainer _components;
        /// <summary>
        /// Current parameter taken from the document; while it is null, ValueUpdated,
        /// SecurityLevelChanged, SetEnumeration and the trend menu handler do nothing.
        /// </summary>
        private IBasicParameter _parameter;
        /// <summary>
        /// Its Precision sets the gauge's decimal places, and its ToString() result is the format
        /// string passed to ValueAsString.
        /// </summary>
        private NumberFormat _numberFormat = new NumberFormat();

        private MenuItem _addToTrendMenuItem;
        ContextMenu _contextMenu = new ContextMenu();
        private ToolTip _toolTip;

        /// <summary>
        /// User-set units; ParametersUnavailable falls back to these, and the trend entry uses
        /// them.
        /// </summary>
        private LocalizedString _units;
        /// <summary>
        /// Units currently shown on the gauge: either _units, or the device's own units adopted in
        /// ParametersAvailable.
        /// </summary>
        private LocalizedString _displayedUnits;

        private LocalizedString _identifier;
        /// <summary>
        /// Starts as the null enumeration object so GetDisplayString can always be called without a
        /// null check.
        /// </summary>
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        private bool _showBorder = true;

        #endregion


        #region Construction & Destruction

        public RoundGaugePanel()
        {
            // InitializeComponent must run before SetupContextMenu, because that method assigns
            // the menu to labels created here.
            InitializeComponent();
            // Makes the control repaint on resize, so the border outline tracks the new client
            // size.
            ResizeRedraw = true;
            SetupContextMenu();

            // Icon indices used below: 0 shows the error icon, 1 shows the not-authorized icon,
            // and -1 shows no icon.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check stops the cleanup from running twice when Dispose is called
            // again.
            if (!IsDisposed && disposing)
            {
                if (_roundGauge != null)
                {
                    _roundGauge.ReferenceLineListChanged -= _referenceLines_ListChanged;
                }
                if (_components != null)
                {
                    _components.Dispose();
                }
                // Passes the null polling-group singleton so the panel can drop its ValueUpdated
                // subscription and clear its labels without a live polling group.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Component Designer generated code

        /// <summary>
        /// Lays the panel out at a default size of 160x180. The gauge is anchored to the bottom,
        /// left and right, so it stretches with the panel's width.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new Container();
            _identifierLabel = new OrientableLabel();
            _roundGauge = new RoundGauge();
            _valueLabel = new OrientableLabel();
            _iconLabel = new Label();
            _toolTip = new ToolTip(_components);
            SuspendLayout();
            // 
            // _identifierLabel
            // 
            _identifierLabel.Location = new Point(5, 4);
            _identifierLabel.Size = new Size(150, 20);
            _identifierLabel.Name = "_identifierLabel";
            _identifierLabel.TextAlign = ContentAlignment.MiddleCenter;
            _identifierLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _identifierLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            // 
            // _roundGauge
            // 
            _roundGauge.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _roundGauge.BackColor = SystemColors.Control;
            _roundGauge.Location = new Point(15, 22);
            _roundGauge.MaximumValue = 100f;
            _roundGauge.MinimumValue = 0f;
            _roundGauge.Multiplier = 1f;
            _roundGauge.Name = "_roundGauge";
            _roundGauge.Size = new Size(130, 130);
            _roundGauge.TabIndex = 2;
            _roundGauge.Units = "?";
            // 
            // _valueLabel
            // 
            _valueLabel.Location = new Point(40, 155);
            _valueLabel.BackColor = SystemColors.ControlLightLight;
            _valueLabel.Name = "_valueLabel";
            _valueLabel.Size = new Size(80, 20);
            _valueLabel.TextAlign = ContentAlignment.MiddleCenter;
            _valueLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _valueLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            // 
            // _iconLabel
            // 
            _iconLabel.Location = new Point(20, 157);
            _iconLabel.Name = "_iconLabel";
            _iconLabel.Size = new Size(16, 16);
            _iconLabel.TabIndex = 3;
            // 
            // _toolTip
            // 
            _toolTip.ShowAlways = true;
            // 
            // RoundGaugePanel
            // 
            BackColor = SystemColors.Control;
            Controls.Add(_iconLabel);
            Controls.Add(_valueLabel);
            Controls.Add(_roundGauge);
            Controls.Add(_identifierLabel);
            Name = "RoundGaugePanel";
            Size = new Size(160, 180);
            ResumeLayout(false);
        }

        #endregion


        #region Events

        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler IdentifierChanged;
        public event EventHandler NumberFormatChanged;
        public event EventHandler MinimumValueChanged;
        public event EventHandler MaximumValueChanged;
        public event EventHandler MultiplierChanged;
        public event EventHandler SweepColorChanged;
        public event EventHandler NeedleColorChanged;
        public event EventHandler ForegroundColorChanged;
        public event EventHandler FaceFillChanged;
        public event EventHandler ShowBorderChanged;
        public event EventHandler ReferenceLinesChanged;

        #endregion


        #region Properties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [EditorAttribute(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            // The panel keeps no copy of the device name; the gauge holds it.
            get { return _roundGauge.DeviceName; }
            set
            {
                _roundGauge.DeviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Data"), DisplayName("Parameter Name")]
        [EditorAttribute(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _roundGauge.ParameterName; }
            set
            {
                _roundGauge.ParameterName = value;
                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The displayed name.
        /// </summary>
        [Category("Appearance"), Description("The name displayed on the gauge.")]
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                _identifierLabel.Text = _identifier.ToString();
                if (IdentifierChanged != null)
                {
                    IdentifierChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Number format to use.
        /// </summary>
        [Category("Appearance")]
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;
                // Precision is cast to int because the gauge takes a whole number of decimal
                // places.
                _roundGauge.DecimalPlaces = (int)_numberFormat.Precision;
                // Re-renders the current value so the label uses the new format at once; with no
                // parameter this returns straight away.
                ValueUpdated(_parameter);
                if (NumberFormatChanged != null)
                {
                    NumberFormatChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Maximum displayed value.
        /// </summary>
        [Category("Data"), Description("The maximum displayed value."), DefaultValue(1000)]
        public float MaximumValue
        {
            get { return _roundGauge.MaximumValue; }
            set
            {
                _roundGauge.MaximumValue = value;
                if (MaximumValueChanged != null)
                {
                    MaximumValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Minimum displayed value.
        /// </summary>
        [Category("Data"), Description("The minimum displayed value."), DefaultValue(0)]
        public float MinimumValue
        {
            get { return _roundGauge.MinimumValue; }
            set
            {
                _roundGauge.MinimumValue = value;
                if (MinimumValueChanged != null)
                {
                    MinimumValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Multiplier
        /// </summary>
        [Category("Data"), Description("The multiplier used in the gauge."), DefaultValue(1)]
        public float Multiplier
        {
            get { return _roundGauge.Multiplier; }
            set
            {
                _roundGauge.Multiplier = value;
                if (MultiplierChanged != null)
                {
                    MultiplierChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Units displayed alongside the value.
        /// </summary>
        public LocalizedString UnitsText
        {
            get { return _units; }
            set 
            {
                // Shows the new units right away, replacing any device units until the next
                // ParametersAvailable compares them again.
                _units = value;
                SetDisplayedUnits(_units);
            }
        }

        void SetDisplayedUnits(LocalizedString units)
        {
            _displayedUnits = units;
            _roundGauge.Units = units.ToString();
        }

        /// <summary>
        /// Gauge sweep color.
        /// </summary>
        [Category("Appearance"), Description("The color of the sweep."), DisplayName("Sweep Color")]
        public SerializableColor SweepColor
        {
            get { return _roundGauge.SweepColor; }
            set
            {
                _roundGauge.SweepColor = value;
                if (SweepColorChanged != null)
                {
                    SweepColorChanged(this, new EventArgs());
                }
            }
        }
        
        /// <summary>
        /// Gauge needle color.
        /// </summary>
        [Category("Appearance"), Description("The color of the needle."), DisplayName("Needle Color")]
        public SerializableColor NeedleColor
        {
            get { return _roundGauge.NeedleColor; }
            set
            {
                _roundGauge.NeedleColor = value;
                if (NeedleColorChanged != null)
                {
                    NeedleColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Guage's foreground color.
        /// </summary>
        [Category("Appearance"), Description("The color of the tick marks, graduation text, and units."), DisplayName("Foreground Color")]
        public SerializableColor ForegroundColor
        {
            get { return _roundGauge.ForegroundColor; }
            set
            {
                _roundGauge.ForegroundColor = value;
                if (ForegroundColorChanged != null)
                {
                    ForegroundColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The fill style of the gauge's face.
        /// </summary>
        [Category("Appearance"), Description("The fill style of the gauge face."), DisplayName("Face Fill")]
        public SerializableGradient FaceFill
        {
            get { return _roundGauge.FaceFill; }
            set
            {
                _roundGauge.FaceFill = value;
                if (FaceFillChanged != null)
                {
                    FaceFillChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Determines if the border is drawn around the entire component.
        /// </summary>
        [Category("Appearance"), Description("Determines if the border is drawn around the entire component."), DisplayName("Show Border"), DefaultValue(true)]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                _showBorder = value;
                if (ShowBorderChanged != null)
                {
                    ShowBorderChanged(this, new EventArgs());
                }

                // The border is drawn in OnPaint, so a repaint is needed to add or remove it.
                Invalidate();
            }
        }

        [Browsable(false)]
        public ObservableCollection<ReferenceLine.ReferenceLine> ReferenceLines
        {
            get { return _roundGauge.ReferenceLines; }
            set 
            {
                // The handler is removed before the list is swapped and added again after, so it
                // is never attached twice. It is only attached once this setter has run.
                _roundGauge.ReferenceLineListChanged -= _referenceLines_ListChanged;
                _roundGauge.ReferenceLines = value;
                _roundGauge.ReferenceLineListChanged += _referenceLines_ListChanged;
                if (ReferenceLinesChanged != null)
                {                    
                    ReferenceLinesChanged(this, new EventArgs());
                }
            }
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Accepts the same three data-type descriptors as ParameterIsCompatible; change
                // both together, or the editor could offer parameters that then go into the error
                // state.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor));
            }
        }

        #endregion


        #region Methods

        public void SetEnumeration(LocalizedEnumeration enumeration)
        {
            _enumeration = enumeration;
            // The enumeration is stored before this check, so ValueUpdated uses it later even if
            // no parameter is present now.
            if (_parameter == null) return;

            try
            {
                // The raw value is formatted with the number format and the current culture, then
                // the enumeration maps that string to its display text.
                _valueLabel.Text = _enumeration.GetDisplayString(_parameter.ValueAsString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
            }
            catch (FormatException)
            {
                // A value that cannot be formatted shows the same "Error" indicator as a missing
                // value.
                IndicateValueUnavailable();
            }
        }

        void SetControlEnabled(bool enabled)
        {
            _identifierLabel.Enabled = enabled;
            _valueLabel.Enabled = enabled;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The pen's starting color is never drawn with, because DrawOutline sets its color
            // before each rectangle; the using block disposes the pen.
            using (Pen drawingPen = new Pen(SystemColors.Control))
            {
                if (_showBorder)
                {
                    DrawOutline(pe.Graphics, drawingPen);
                }
                // The outline is drawn before the base paint, so handlers of the Paint event draw
                // over it.
                base.OnPaint(pe);
            }
        }

        /// <summary>
        /// Draws the outline around the perimeter of the control.
        /// </summary>
        /// <param name="graphics">Drawing surface.</param>
        /// <param name="drawingPen">Pen to draw with.</param>
        void DrawOutline(Graphics graphics, Pen drawingPen)
        {
            drawingPen.Color = SystemColors.ControlLightLight;
            // Two rectangles of the same size, one pixel apart, give an etched edge. For a 160x180
            // client each is 155x175: the dark one spans x 2 to 157 and the light one x 3 to 158.
            graphics.DrawRectangle(drawingPen, 3, 3, ClientRectangle.Width - 4 - 1, ClientRectangle.Height - 4 - 1);
            drawingPen.Color = ControlPaint.ContrastControlDark;
            graphics.DrawRectangle(drawingPen, 2, 2, ClientRectangle.Width - 4 - 1, ClientRectangle.Height - 4 - 1);
        }

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Replaces any earlier parameter reference without unsubscribing it; the host is
            // expected to call ParametersUnavailable between sessions.
            _parameter = paramDocument.Parameter(ParameterName);

            // Labels are enabled before validation, so the "Error" text in the failure states is
            // not shown greyed out.
            SetControlEnabled(true);

            // The null and hidden check must come first, because ParameterIsCompatible reads
            // _parameter.Descriptor.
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

            // Device units win only when they are non-empty and differ from the user's default
            // text. For example, user "mm" and device "in" shows "in", while an empty device unit
            // keeps "mm".
            if (!string.IsNullOrEmpty(_parameter.Descriptor.Units) && !_parameter.Descriptor.Units.Equals(_units.DefaultText))
            {
                SetDisplayedUnits(new LocalizedString(_parameter.Descriptor.Units));
            }

            // Subscription and polling-group membership are decided by the security check, so they
            // are not repeated here.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Called when parameters become unavailable (e.g. device becomes offline.)
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Unsubscribes and leaves the polling group before dropping the reference, so no later
            // update reaches this panel.
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            _valueLabel.Text = string.Empty;
            // Restores the user-set units in place of any device units adopted earlier.
            SetDisplayedUnits(_units);
            SetControlEnabled(false);
            _iconLabel.ImageIndex = -1; //No icon index.
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Does nothing after an error state, because SetInErrorState cleared the parameter.
            if (_parameter == null) return;

            //Disable the Add to Trend menu item if read rights are restricted.
            _addToTrendMenuItem.Enabled = !_parameter.IsReadRestricted;

            // A restricted parameter keeps its _parameter reference, so a later call with restored
            // rights can subscribe again.
            if (_parameter.IsReadRestricted)
            {
                _valueLabel.Text = "Not Authorized";
                _iconLabel.ImageIndex = 1;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                return;
            }

            _iconLabel.ImageIndex = -1;
            _toolTip.SetToolTip(_iconLabel, string.Empty);
            // Removing the handler before adding it keeps exactly one subscription when this
            // method is called repeatedly.
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.ValueUpdated += ValueUpdated;
            SetControlEnabled(true);
            _parameter.AddToPollingGroup(pollingGroup, this);
        }

        /// <summary>
        /// Registers necessary children.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The child gauge is registered first, then the panel itself under the same
            // polling-group provider.
            _roundGauge.Register(registrationService, pollingGroupProvider);
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary>
        /// Unregisters necessary children.
        /// </summary>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            _roundGauge.Unregister(registrationService);
            registrationService.UnregisterParameterDocumentUser(this);
        }

        /// <summary>
        /// Precondition: _parameter is non-null; only ParametersAvailable calls this, after its
        /// null check.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor;
                return (dataTypeDescriptor is FloatDescriptor) || (dataTypeDescriptor is IntegerDescriptor) || (dataTypeDescriptor is FixedRealDescriptor);
            }
        }

        void SetInErrorState(string error)
        {
            // Clearing the parameter turns value updates, security changes and trend requests into
            // no-ops. It is reached only from ParametersAvailable, before any subscription on the
            // new parameter.
            _parameter = null;

            _valueLabel.Text = "Error";
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
            _addToTrendMenuItem.Enabled = false;
        }

        /// <summary>
        /// Any change to the gauge's reference-line collection repaints the panel and is re-raised
        /// as ReferenceLinesChanged for the host.
        /// </summary>
        void _referenceLines_ListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Invalidate();
            if (ReferenceLinesChanged != null)
            {
                ReferenceLinesChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called when the parameter's value is updated. Causes the value to be redisplayed in the 
        /// value label.
        /// </summary>
        /// <param name="parameter">Updated parameter.</param>
        void ValueUpdated(IUpdateValue parameter)
        {
            // The argument is ignored; the stored parameter is read instead, so calls from the
            // NumberFormat setter behave the same as real updates.
            if (_parameter == null) return;

            if (!_parameter.IsValued)
            {
                IndicateValueUnavailable();
                return;
            }

            // When reading is restricted the label is left alone, so the "Not Authorized" text set
            // by SecurityLevelChanged stays visible.
            if (!_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                try
                {
                    _valueLabel.Text = _enumeration.GetDisplayString(_parameter.ValueAsString(_numberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
                }
                catch (FormatException)
                {
                    IndicateValueUnavailable();
                }
            }
        }

        /// <summary>
        /// Shared by the not-valued case and formatting failures; it differs from SetInErrorState
        /// in keeping the parameter, so a later valid update clears the icon again.
        /// </summary>
        void IndicateValueUnavailable()
        {
            _valueLabel.Text = "Error";
            _iconLabel.ImageIndex = 0; //Error icon.
            _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
        }

        /// <summary>
        /// One ContextMenu instance is shared by the identifier label, the gauge and the value
        /// label; the icon label and the panel background do not get it.
        /// </summary>
        void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);
            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);

            _identifierLabel.ContextMenu = _contextMenu;
            _roundGauge.ContextMenu = _contextMenu;
            _valueLabel.ContextMenu = _contextMenu;
        }

        void AddToTrendClicked(object sender, EventArgs e)
        {            
            // The service is found through the parent chain; without a host service or a current
            // parameter the click does nothing.
            ITrendService trendSvc = (ITrendService)GetService(typeof(ITrendService));
            if (trendSvc == null || _parameter == null) return;

            // Sends the user-set UnitsText rather than any device units shown on the gauge.
            trendSvc.Add(
                new ToolParameterName(DeviceName, ParameterName),
                _parameter.Descriptor,
                Identifier,
                new LocalizedString(UnitsText),
                _enumeration);
        }

        public object GetService(Type serviceType)
        {
            // Asks only the direct parent and returns null when it is not a service provider; any
            // further lookup is left to the parent.
            IServiceProvider sp = Parent as IServiceProvider;
            if (sp == null) return null;

            return sp.GetService(serviceType);
        }

        internal bool HasDynamicProperty
        {
            get
            {
                // True only when a localization add-in is assigned and the current enumeration
                // supports localization.
                return LocalizationProvider.AddInAssigned && _enumeration.CanLocalize;
            }
        }

        #endregion
    }
}
