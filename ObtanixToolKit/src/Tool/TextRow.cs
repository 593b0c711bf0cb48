using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>A designer class for displaying a row of components that have a standard parameter row layout. </summary>
    [Designer(typeof(RowDesigner))]
    public class TextRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, IValuePositioner, IFormatable, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        private delegate Boolean ValueUpdateDelegate();

        private const Int32 VALUE_WIDTH = 90;
        private const Int32 COMPONENT_BUFFER_WIDTH = 5;

        private ContextMenu _contextMenu = new ContextMenu();
        private Boolean _valueHasChanged;
        private IBasicParameter _parameter;
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private Boolean _updateContinuously = true;
        private MenuItem _addToTrendMenuItem;
        private NumberFormat _numberFormat = new NumberFormat();
        
        private Boolean _isBooleanDataType;
        private Boolean _isReadOnly = true;
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        private OrientableLabel _identifierLabel;
        private OrientableLabel _unitsLabel;
        private OrientableLabel _valueLabel;
        private SpinEditTextBox _spinEditTextBox;
        private Label _iconLabel;
        private ToolTip _toolTip;

        private Int32 _valueComponentLeftEdge;

        private IContainer _components;
        private Boolean _isCopying;
        private Boolean _isCutting;
        private Boolean _isPasting;
        private Boolean _firstValidValueRecieved;
        private LocalizedString _identifier;
        private LocalizedString _units;
        private LocalizedString _displayedUnits;
        private IContainer components;

        /// <summary> Triggers when a content change which affects layout occurs. This causes the value alignment service to be requested. </summary>
        public event System.Action ValueAlignmentRequested;

        /// <summary> Default constructor. </summary>
        public TextRow()
        {
            InitializeComponent();

            this.ShowUpDownButtons = SpinEditTextBox.ShowButtons.None;
            this.ResizeRedraw = true;
            SetupContextMenu();
            SetControlEnabled(false);
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        /// <summary> Clean up any resources being used. </summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false. </param>
        protected override void Dispose(Boolean disposing)
        {
            if (!this.IsDisposed && disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }

                ValueAlignmentRequested = null;
                // Passes a null polling group so the parameter's handler and polling registration
                // are released when the row is disposed.
                this.ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }

            base.Dispose(disposing);
        }

        /// <summary> Required method for Designer support - set the properties and add components.</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._identifierLabel = new OrientableLabel();
            this._unitsLabel = new OrientableLabel();
            this._spinEditTextBox = new SpinEditTextBox();
            this._valueLabel = new OrientableLabel();
            this._iconLabel = new Label();
            this._toolTip = new ToolTip(this.components);
            this.SuspendLayout();

            // 
            // _identifierLabel
            // 
            this._identifierLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._identifierLabel.Location = new System.Drawing.Point(1, 0);
            this._identifierLabel.Name = "_identifierLabel";
            this._identifierLabel.Size = new System.Drawing.Size(220, 25);
            this._identifierLabel.TabIndex = 9;
            this._identifierLabel.Text = "Label";
            this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
            this._identifierLabel.UseMnemonic = false;
            // 
            // _unitsLabel
            // 
            this._unitsLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._unitsLabel.Location = new System.Drawing.Point(344, 1);
            this._unitsLabel.Name = "_unitsLabel";
            this._unitsLabel.Size = new System.Drawing.Size(60, 24);
            this._unitsLabel.TabIndex = 8;
            this._unitsLabel.Text = "Units";
            this._unitsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._unitsLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
            this._unitsLabel.UseMnemonic = false;
            // 
            // _spinEditTextBox
            // 
            this._spinEditTextBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._spinEditTextBox.AutoSize = true;
            this._spinEditTextBox.ButtonsEnabled = true;
            this._spinEditTextBox.FastUpdateIncrement = ((uint)(10u));
            this._spinEditTextBox.Location = new System.Drawing.Point(0, 3);
            this._spinEditTextBox.Name = "_spinEditTextBox";
            this._spinEditTextBox.ReadOnly = false;
            this._spinEditTextBox.SelectionLength = 0;
            this._spinEditTextBox.SelectionStart = 0;
            this._spinEditTextBox.ShowUpDownButtons = SpinEditTextBox.ShowButtons.None;
            this._spinEditTextBox.Size = new System.Drawing.Size(VALUE_WIDTH, 20);
            this._spinEditTextBox.SlowUpdateIncrement = ((uint)(1u));
            this._spinEditTextBox.TabIndex = 3;
            this._spinEditTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._spinEditTextBox.Visible = false;
            this._spinEditTextBox.ButtonClick += new SpinEditTextBox.ButtonClickDelegate(this._spinEditTextBox_ButtonClick);
            this._spinEditTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._spinEditTextBox_KeyPress);
            this._spinEditTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._spinEditTextBox_KeyDown);
            this._spinEditTextBox.Enter += new EventHandler(this._spinEditTextBox_Enter);
            this._spinEditTextBox.Leave += new EventHandler(this._spinEditTextBox_Leave);
            this._spinEditTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._spinEditTextBox_Validating);
            // 
            // _valueLabel
            // 
            this._valueLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._valueLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._valueLabel.Location = new System.Drawing.Point(248, 3);
            this._valueLabel.Name = "_valueLabel";
            this._valueLabel.Size = new System.Drawing.Size(VALUE_WIDTH, 20);
            this._valueLabel.TabIndex = 7;
            this._valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._valueLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            this._valueLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._valueLabel.UseMnemonic = false;
            // 
            // _iconLabel
            // 
            this._iconLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._iconLabel.Location = new System.Drawing.Point(228, 5);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(16, 16);
            this._iconLabel.TabIndex = 6;
            // 
            // _toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // TextRow
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this._iconLabel);
            this.Controls.Add(this._valueLabel);
            this.Controls.Add(this._spinEditTextBox);
            this.Controls.Add(this._unitsLabel);
            this.Controls.Add(this._identifierLabel);
            this.Margin = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.Name = "TextRow";
            this.Size = new System.Drawing.Size(402, 26);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.TextRow_Layout);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary> Overridden. Performs component layout. </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.SetComponentsLayout();
        }

        /// <summary> Triggered when the control's read-only value changes. </summary>
        public event EventHandler ReadOnlyChanged;

        /// <summary> Triggered when the data type has changed to and from boolean. </summary>
        public event EventHandler IsBooleanDataTypeChanged;

        /// <summary> Triggered when the spin button style changed. </summary>
        public event EventHandler NumberFormatChanged;

        /// <summary> Triggered when the coarse button increment has changed. </summary>
        public event EventHandler SlowIncrementPercentageChanged;

        /// <summary> Triggered when the fine button increment has changed. </summary>
        public event EventHandler FastIncrementPercentageChanged;

        /// <summary> Triggered when the number of spin buttons to display has changed. </summary>
        public event EventHandler ShowUpDownButtonsChanged;

        /// <summary> Triggered when the continuously update setting has changed. </summary>
        public event EventHandler UpdateContinuouslyChanged;

        /// <summary> Triggered when the end-user visible name changes. </summary>
        public event EventHandler IdentifierChanged;

        /// <summary> Triggered when the parameter's name has changed. </summary>
        public event EventHandler ParameterNameChanged;

        /// <summary> Triggered when the device name has changed </summary>
        public event EventHandler DeviceNameChanged;

        /// <summary> Gets or sets whether a boolean is read-only (uneditable). </summary>
        public Boolean ReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                // Read-only rows show the label and hide the editable box, and they are also
                // removed from tab order.
                _valueLabel.Visible = value;
                _spinEditTextBox.Visible = !value;
                this.TabStop = !value;
                if (ReadOnlyChanged != null)
                {
                    ReadOnlyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Gets or sets the address of the device which will provide data for the control. </summary>
        [DisplayName("Device"), Description("The name of the device that provides the parameter."), Category("Data"), Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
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

        /// <summary> Gets or sets the parameter name for the control. Parameter names are hierarchical with each part being separated by a colon (':'). </summary>
        [Category("Data"), DisplayName("Parameter Name"), Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor)), Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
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

        /// <summary> Gets or sets the LocalizedString containing the text identifying the parameter </summary>
        [Category("Appearance"), Description("A more descriptive name for the parameter.")]
        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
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

        /// <summary> Gets or sets the text displayed as units. </summary>
        public LocalizedString UnitsText
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                this.SetDisplayedUnits(value);
                // Layout and value alignment need a created control; before that OnCreateControl
                // runs the layout.
                if (this.Created)
                {
                    SetComponentsLayout();
                    if (this.ValueAlignmentRequested != null)
                    {
                        this.ValueAlignmentRequested();
                    }
                }
            }
        }
        /// <summary> Sets the displayed units. </summary>
        /// <param name="units"> The units. </param>
        private void SetDisplayedUnits(LocalizedString units)
        {
            _displayedUnits = units;
            _unitsLabel.Text = units.ToString();
        }

        /// <summary> Gets or sets whether the value updates continuously rather than being read only when the control is shown. </summary>
        [Category("Behavior"), Description("If set to True, causes the parameter value to be updated at a predefined rate."), DisplayName("Update Continuously")]
        public Boolean UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                {
                    UpdateContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Gets or sets the display appearance of the spin button </summary>
        [DefaultValue(SpinEditTextBox.ShowButtons.None), Category("Behavior"), Description("Defines which set of spin buttons are displayed, fast, slow, both, or none.")]
        public SpinEditTextBox.ShowButtons ShowUpDownButtons
        {
            get
            {
                return _spinEditTextBox.ShowUpDownButtons;
            }
            set
            {
                _spinEditTextBox.ShowUpDownButtons = value;
                if (ShowUpDownButtonsChanged != null)
                {
                    ShowUpDownButtonsChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Gets or sets the coarse button increment percentage </summary>
        [DefaultValue(10), Category("Behavior"), Description("Defines the speed that the fast spin button will increment/decrement the value, expressed as a percentage.")]
        public uint FastIncrementPercentage
        {
            get
            {
                return _spinEditTextBox.FastUpdateIncrement;
            }
            set
            {
                _spinEditTextBox.FastUpdateIncrement = value;
                if (FastIncrementPercentageChanged != null)
                {
                    FastIncrementPercentageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Gets or sets the fine button increment percentage </summary>
        [DefaultValue(1), Category("Behavior"), Description("Defines the speed that the slow spin button will increment/decrement the value, expressed as a percentage.")]
        public uint SlowIncrementPercentage
        {
            get
            {
                return _spinEditTextBox.SlowUpdateIncrement;
            }
            set
            {
                _spinEditTextBox.SlowUpdateIncrement = value;
                if (SlowIncrementPercentageChanged != null)
                {
                    SlowIncrementPercentageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Gets or sets the object that formats the number displayed in the control. </summary>
        [Category("Appearance"), Description("Number format for the parameter value.")]
        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFormat;
            }
            set
            {
                _numberFormat = value;
                // Redisplays the current value in the new format. ValueUpdated returns at once
                // when no parameter is bound.
                ValueUpdated(_parameter);
                if (NumberFormatChanged != null)
                {
                    NumberFormatChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> Returns a filter that chooses parameter descriptors based on the ParameterDataTypes which this component knows how to display. </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, Boolean> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(new Type[] { typeof(BooleanDescriptor), typeof(EnumerationDescriptor), typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor) });
            }
        }

        /// <summary> Gets the minimum width of the control based on its current layout. </summary>
        public Int32 MinimumWidth
        {
            get
            {
                return GetMinimumWidth();
            }
        }

        /// <summary> Gets the preferred width of the control based on its current layout. </summary>
        public Int32 PreferredWidth
        {
            get
            {
                SizeF idTextSize = this.CreateGraphics().MeasureString(_identifierLabel.Text, _identifierLabel.Font);
                // Sum of the identifier text width, 15 extra pixels, the icon, value and units
                // widths, and four buffers. For example, an 80-pixel identifier with 16, 90 and 40
                // pixel parts gives 5+80+15+16+5+90+5+40+5 = 261.
                return COMPONENT_BUFFER_WIDTH + (Int32)idTextSize.Width + 15 + _iconLabel.Width + COMPONENT_BUFFER_WIDTH + _valueLabel.Width + COMPONENT_BUFFER_WIDTH + _unitsLabel.Width + COMPONENT_BUFFER_WIDTH;
            }
        }

        /// <summary> Gets or sets the left edge of the region where the value components reside. </summary>
        public Int32 ValueComponentLeftEdge
        {
            get
            {
                return _valueComponentLeftEdge;
            }
            set
            {
                _valueComponentLeftEdge = value;
                if (this.Created)
                {
                    SetComponentsLayout();
                }
            }
        }

        /// <summary> Gets the ideal left edge of the region where the value components reside. This is the right edge minus width of the units and value, with 
        /// a small buffer in the middle and on the right. </summary>
        public Int32 PreferredValueComponentLeftEdge
        {
            get
            {
                // For example, a width of 402 with 60-pixel units and a 90-pixel value gives
                // 402-60-90-10 = 242.
                return this.Width - _unitsLabel.Width - _valueLabel.Width - 10; // 10 is the sum of the separator and buffer.
            }
        }

        /// <summary> Gets or sets whether the control is being used to display a boolean data type, causing a check-box. </summary>
        public Boolean IsBooleanDataType
        {
            get
            {
                return _isBooleanDataType;
            }
            set
            {
                _isBooleanDataType = value;
                if (IsBooleanDataTypeChanged != null)
                {
                    IsBooleanDataTypeChanged(this, new EventArgs());
                }
            }
        }

        /// <summary> This removes the ability to edit the text of the control (other than spinning). This is because if an enumeration exists they should use the enumeration to pick the different possible descriptor values.
        /// If the device is an older model the enumeration may not match up with the actual values in the descriptor. </summary>
        /// <param name="enumeration"> The enumeration to associate with the descriptor value.</param>
        internal void SetEnumeration(LocalizedEnumeration enumeration)
        {
            _enumeration = enumeration;
            
            // The enumeration is stored even when no value can be shown yet; ValueUpdated applies
            // it on the next value.
            if (_parameter == null || !_parameter.IsValued || _parameter.IsReadRestricted)
            {
                return;
            }

            try
            {
                // get the named enumeration, else ordinal enumeration, else value
                _spinEditTextBox.Text = _enumeration.GetDisplayString(_parameter.ValueAsString(_numberFormat.ToString(), CultureInfo.CurrentCulture));
            }
            catch (FormatException)
            {
                IndicateValueUnavailable();
            }

            _valueLabel.Text = _spinEditTextBox.Text;
        }

        /// <summary> Get the minimum width of the control. </summary>
        /// <returns> The the minimum width of the control. </returns>
        private Int32 GetMinimumWidth()
        {
            Int32 identifierWidth = 100;
            Int32 spaceBetweenComponents = 20;
            return identifierWidth + spaceBetweenComponents + _iconLabel.Width + _valueLabel.Width + _unitsLabel.Width;
        }

        /// <summary> Sets up the context menu.</summary>
        private void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem("Add to trend", new EventHandler(AddToTrendClicked));
            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
            _identifierLabel.ContextMenu = _contextMenu;
            _spinEditTextBox.ContextMenu = _contextMenu;
            _valueLabel.ContextMenu = _contextMenu;
        }

        /// <summary> Sets whether or not the control and all sub-controls are enabled. </summary>
        /// <param name="enabled">If true, controls are set to enabled. False disables them. </param>
        private void SetControlEnabled(Boolean enabled)
        {
            _identifierLabel.Enabled = enabled;
            _spinEditTextBox.Enabled = enabled;
            _valueLabel.Enabled = enabled;
            _unitsLabel.Enabled = enabled;
        }

        /// <summary> Defines what steps to take when registered parameters are available. </summary>
        /// <param name="paramDocument"> The parameter document that the parameters originate from. </param>
        /// <param name="pollingGroup"> A group of parameters to be updated simultaneously. </param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            SetControlEnabled(true);

            // Hidden parameters are treated as missing. SetInErrorState clears _parameter, so
            // later handlers see no parameter.
            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!this.ParameterIsCompatible)
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }

            // Units reported by the device replace the configured units unless they match the
            // default text. ParametersUnavailable restores the configured units.
            if (!string.IsNullOrEmpty(_parameter.Descriptor.Units) && !_parameter.Descriptor.Units.Equals(_units.DefaultText))
            {
                SetDisplayedUnits(new LocalizedString(_parameter.Descriptor.Units));
            }

            // The polling subscription and first read are left to SecurityLevelChanged, so a
            // read-restricted parameter is never polled.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary> Defines what steps to take when registered parameters become unavailable, such as if the device goes off line. </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            _spinEditTextBox.Text = String.Empty;
            _valueLabel.Text = string.Empty;
            this.SetDisplayedUnits(_units);
            _spinEditTextBox.ReadOnly = true;
            this.SetControlEnabled(false);
            _iconLabel.ImageIndex = -1;
            _firstValidValueRecieved = false;
        }

        /// <summary> Defines what steps to take when the security level changes. </summary>
        /// <param name="pollingGroup">A group of parameters to be updated simultaneously. </param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            // A read-restricted parameter is unsubscribed and removed from polling so no values
            // reach the display. The access-allowed branch subscribes again and resets first-value
            // tracking.
            _addToTrendMenuItem.Enabled = !_parameter.IsReadRestricted;
            if (_parameter.IsReadRestricted)
            {
                _spinEditTextBox.Text = "Not Authorized";
                _spinEditTextBox.ReadOnly = true;
                _iconLabel.ImageIndex = 1;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                _iconLabel.ImageIndex = -1;
                _spinEditTextBox.Text = String.Empty;
                _toolTip.SetToolTip(_iconLabel, String.Empty);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                _firstValidValueRecieved = false;
                // Continuous rows join the shared polling group; other rows read once now and are
                // not refreshed afterwards.
                if (_updateContinuously)
                {
                    _parameter.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }

            _valueLabel.Text = _spinEditTextBox.Text;
        }

        /// <summary> Registers this document user with the given registration service. </summary>
        /// <param name="registrationService"> The registration service to register with. </param>
        /// <param name="pollingGroupProvider"> A delegate able to provide a parameter polling group as needed. </param>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary> Unregisters this document user from the given registration service. </summary>
        /// <param name="registrationService"> The registration service to unregister with. </param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        /// <summary> This returns whether the parameter is compatible with this component. Is true if i) the parameter 
        /// descriptor's data type is compatible with this component, or ii) this component is read only. </summary>
        private Boolean ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor;
                // A read-only row accepts any data type. An editable row needs a writeable
                // parameter of boolean, float, integer or fixed-real type, and IsBooleanDataType
                // must match whether the descriptor is boolean. Enumeration descriptors pass only
                // when the row is read-only.
                return this.ReadOnly || (_parameter.IsWriteable && ((dataTypeDescriptor is BooleanDescriptor) == _isBooleanDataType) && (dataTypeDescriptor is BooleanDescriptor || dataTypeDescriptor is FloatDescriptor || dataTypeDescriptor is IntegerDescriptor || dataTypeDescriptor is FixedRealDescriptor));
            }
        }

        /// <summary> Puts the control in an error state (such as when the parameter is unavailable). </summary>
        /// <param name="error"> The error string to display. </param>
        private void SetInErrorState(String error)
        {
            _parameter = null;
            _spinEditTextBox.Text = "Error";
            _spinEditTextBox.ReadOnly = true;
            _valueLabel.Text = _spinEditTextBox.Text;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
            _addToTrendMenuItem.Enabled = false;
        }

        /// <summary> Updates the spin edit box with data from the parameter. </summary>
        /// <param name="parameter"> The parameter describing the value's format. </param>
        private void ValueUpdated(IUpdateValue parameter)
        {
            // writing display value also requires updating the display value because of the enum.
            if (_valueHasChanged || _parameter == null)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                IndicateValueUnavailable();
            }
            else if (!_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = -1; // this will clear the icon if an error had been displayed by a faulty write.
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                // The box only becomes editable once the first valid value arrives;
                // ParametersUnavailable and SecurityLevelChanged reset this flag so each new
                // session waits for real data again.
                if (!_firstValidValueRecieved)
                {
                    _spinEditTextBox.ReadOnly = false;
                    _firstValidValueRecieved = true;
                }

                try
                {
                    // get the named enumeration, else ordinal enumeration, else value
                    _spinEditTextBox.Text = _enumeration.GetDisplayString(_parameter.ValueAsString(_numberFormat.ToString(), CultureInfo.CurrentCulture));
                }
                catch (FormatException)
                {
                    IndicateValueUnavailable();
                }
            }

            _valueLabel.Text = _spinEditTextBox.Text;
        }

        /// <summary> Indicates that the value is unavailable (configuration mismatch or protocol error has occurred). </summary>
        private void IndicateValueUnavailable()
        {
            _spinEditTextBox.Text = "Error";
            _spinEditTextBox.ReadOnly = true;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
        }

        /// <summary> Tries to write the value in the spin edit text box to the parameter. This is the last method in the sequence of committing a text change of a parameter. </summary>
        /// <param name="value">The value to commit to the parameter, as a string. </param>
        /// <returns> True if the value being written is valid. </returns>
        private Boolean DoCommitAction(String value)
        {
            // Nothing to write when the text was not edited or the parameter has gone. Returning
            // true here lets Validating allow focus to leave.
            if (!_valueHasChanged || _parameter == null)
            {
                return true;
            }

            // The box is made read-only while the write is pending; WriteFinished turns it back
            // on. Clearing _valueHasChanged before checking the value means a rejected entry is
            // not committed again by the next Validating.
            _spinEditTextBox.ReadOnly = true;
            _spinEditTextBox.SelectAll();
            _valueHasChanged = false;

            // An empty entry always fails; Validating cancels, so focus stays in the box until the
            // value is fixed or undone.
            if (String.IsNullOrEmpty(value))
            {
                this.NotifyUserOfValueError(value);
                return false;
            }

            TextValue textValue = new TextValue(value, CultureInfo.CurrentCulture);
            if (!_parameter.IsValidValue(textValue))
            {
                this.NotifyUserOfValueError(value);
                return false;
            }
            
            // The accepted text is shown in the display format at once, before the device
            // confirms. If the write fails, WriteFinished calls ValueUpdated to restore the device
            // value.
            _spinEditTextBox.Text = _parameter is INumericParameter ? ((INumericParameter)_parameter).Format(textValue, _numberFormat.ToString(), CultureInfo.CurrentCulture) : textValue.AsString();
            try
            {
                _parameter.WriteValue(textValue, WriteFinished, null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                ResetSpinEditTextBoxOnError();
                return false;
            }

            return true;
        }

        /// <summary> User feedback about the actual and requested values, and the ranges, when there is an error involving the value.</summary>
        /// <param name="value"> The value that the user had input that made the action not valid.</param>
        private void NotifyUserOfValueError(String value)
        {
            MessageBox.Show(String.Format("The value {0} is either invalid, incomplete, or out of range. \n\nRange: {1}", value, _parameter.GetWriteConstraintString(_numberFormat.ToString(), CultureInfo.CurrentCulture)), "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            ResetSpinEditTextBoxOnError();
        }

        /// <summary> Resets the spin-edit text box on error. <summary/>
        private void ResetSpinEditTextBoxOnError()
        {
            _spinEditTextBox.SelectAll();
            _spinEditTextBox.Undo();
            _spinEditTextBox.ReadOnly = false;
        }

        /// <summary> Called after the parameter has been written. </summary>
        /// <param name="succeeded"> Whether the parameter could be written. </param>
        private void WriteFinished(Boolean succeeded)
        {
            // The write callback may arrive after the row has been disposed; touching the controls
            // then would throw.
            if (this.IsDisposed)
            {
                return;
            }

            _spinEditTextBox.ReadOnly = false;
            if (!succeeded)
            {
                ValueUpdated(_parameter);
            }
        }

        /// <summary>If the key is an allowable value, then it is sent to the control's text, else it is discarded. </summary>
        private void _spinEditTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (_spinEditTextBox.ReadOnly)
            {
                return;
            }

            // Ctrl+C, Ctrl+X and Ctrl+V are flagged in KeyDown; the character that follows is let
            // through unchecked. Cut and paste are counted as edits so the pasted text is
            // validated in full on commit.
            if (_isCopying)
            {
                _isCopying = false;
                return;
            }

            if (_isPasting || _isCutting)
            {
                // paste was ignored, ignore the next paste.
                _isPasting = false;
                _isCutting = false;
                _valueHasChanged = true;
                return;
            }

            // Spin buttons stay disabled once typing starts, so a step cannot be computed from the
            // device value while the box holds uncommitted text.
            _spinEditTextBox.ButtonsEnabled = false;
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                DoCommitAction(_spinEditTextBox.Text);
                return;
            }

            // Escape undoes the edit and re-enables the buttons, but control still falls through
            // to the partial check below with the escape character. Typing it is suppressed by
            // e.Handled above.
            if (e.KeyChar == '\x001B') // escape is pressed
            {
                e.Handled = true;
                _spinEditTextBox.Undo();
                _spinEditTextBox.ButtonsEnabled = true;
                _valueHasChanged = false;
            }
            
            // test the new string to see if it is valid
            String newSpinEditString = _spinEditTextBox.Text.Remove(_spinEditTextBox.SelectionStart, _spinEditTextBox.SelectionLength); // make the selection go away to account for any chance of replacement
            newSpinEditString = newSpinEditString.Insert(_spinEditTextBox.SelectionStart, e.KeyChar.ToString());

            // Backspace is always allowed so the user can delete back to an empty or incomplete
            // string.
            if (!_parameter.IsValidPartialValue(new TextValue(newSpinEditString, CultureInfo.CurrentCulture)) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
            else
            {
                _valueHasChanged = true;
            }
        }

        private void _spinEditTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !DoCommitAction(_spinEditTextBox.Text);
        }

        /// <summary> Increment or decrements a numeric parameter when a spin button is pushed. The fine and coarse buttons use different
        /// percentages of the gross value to make the changes. </summary>
        private void _spinEditTextBox_ButtonClick(object sender, SpinEditButtonClickEventArgs e)
        {
            // Spin buttons do nothing while the box is empty (cleared, not yet valued) or no
            // parameter is bound. The casts below assume a numeric parameter; a non-numeric one
            // throws InvalidCastException, which the catch only traces, so the click is dropped.
            if (String.IsNullOrEmpty(_spinEditTextBox.Text) || _parameter == null)
            {
                return;
            }

            string parameterString = null;
            try
            {
                if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp)
                {
                    // Steps are computed from the parameter's own value using a default
                    // NumberFormat rather than _numberFormat, so the commit string keeps full
                    // precision instead of the display rounding. The result then goes through
                    // DoCommitAction like typed text.
                    parameterString = ((INumericParameter)_parameter).GetIncrementedValue(new NumberFormat().ToString(), CultureInfo.CurrentCulture, _spinEditTextBox.FastUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown)
                {
                    parameterString = ((INumericParameter)_parameter).GetDecrementedValue(new NumberFormat().ToString(), CultureInfo.CurrentCulture, _spinEditTextBox.FastUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.FineUp)
                {
                    parameterString = ((INumericParameter)_parameter).GetIncrementedValue(new NumberFormat().ToString(), CultureInfo.CurrentCulture, _spinEditTextBox.SlowUpdateIncrement);
                }
                else if (e.ButtonClicked == SpinEditButtonClickEventArgs.SpinEditButtons.FineDown)
                {
                    parameterString = ((INumericParameter)_parameter).GetDecrementedValue(new NumberFormat().ToString(), CultureInfo.CurrentCulture, _spinEditTextBox.SlowUpdateIncrement);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "TextRow increment/decrement");
                return;
            }

            // DoCommitAction returns at once unless _valueHasChanged is set, so this flag must be
            // raised first or the stepped value is never written. If no button branch matched,
            // parameterString stays null and the commit reports an invalid value.
            _valueHasChanged = true;
            DoCommitAction(parameterString);
        }

        /// <summary> Cancels incoming edit operations if the delete key is pressed. </summary>
        private void _spinEditTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                _spinEditTextBox.ButtonsEnabled = false;
                _valueHasChanged = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.C)
            {
                _isCopying = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.X)
            {
                _isCutting = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.V)
            {
                _isPasting = true;
                return;
            }

            // Arrow keys only step the value when spin buttons are shown. The fine step is used
            // whenever the small buttons are visible, and the coarse step otherwise.
            if (this.ShowUpDownButtons.Equals(SpinEditTextBox.ShowButtons.None) || _spinEditTextBox.ReadOnly || !_spinEditTextBox.ButtonsEnabled)
            {
                return; // the user has elected to not show spin buttons, so if key spin feedback is ignored.
            }

            if (e.KeyCode == Keys.Down)
            {
                e.Handled = true;
                if (this.ShowUpDownButtons.Equals(SpinEditTextBox.ShowButtons.SmallInc) || this.ShowUpDownButtons.Equals(SpinEditTextBox.ShowButtons.Both))
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.FineDown));
                }
                else
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown));
                }
            }

            if (e.KeyCode == Keys.Up)
            {
                e.Handled = true;
                if (this.ShowUpDownButtons.Equals(SpinEditTextBox.ShowButtons.SmallInc) || this.ShowUpDownButtons.Equals(SpinEditTextBox.ShowButtons.Both))
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.FineUp));
                }
                else
                {
                    _spinEditTextBox_ButtonClick(sender, new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp));
                }
            }
        }

        /// <summary> Shows a callout with write constraint information. </summary>
        private void _spinEditTextBox_Enter(object sender, EventArgs e)
        {
            IWriteConstraintChangeService writeConstraintChangeService = (IWriteConstraintChangeService)this.GetService(typeof(IWriteConstraintChangeService));
            if (writeConstraintChangeService != null && _parameter != null)
            {
                writeConstraintChangeService.WriteConstraintChanged(_parameter.GetWriteConstraintString(_numberFormat.ToString(), CultureInfo.CurrentCulture));
            }
        }

        /// <summary> Hides the write constraint callout window when focus leaves this control. </summary>
        private void _spinEditTextBox_Leave(object sender, EventArgs e)
        {
            IWriteConstraintChangeService writeConstraintChangeService = (IWriteConstraintChangeService)this.GetService(typeof(IWriteConstraintChangeService));
            if (writeConstraintChangeService != null)
            {
                writeConstraintChangeService.WriteConstraintChanged(string.Empty);
            }
        }

        /// <summary> Adds to trend. </summary>
        /// <param name="sender">An object representing the current class. </param>
        /// <param name="e">An EventArgs instance. </param>
        private void AddToTrendClicked(object sender, EventArgs e)
        {
            ITrendService trendService = (ITrendService)this.GetService(typeof(ITrendService));
            if (trendService != null)
            {
                // _parameter is read without a check; the menu item is disabled in the error and
                // read-restricted states.
                trendService.Add(_toolParameterName, _parameter.Descriptor, this.Identifier, _displayedUnits, _enumeration);
            }
        }

        /// <summary> Gets the service object of the specified type. </summary>
        /// <param name="serviceType"> The service object to retrieve. </param>
        /// <returns> The specified service. </returns>
        public Object GetService(Type serviceType)
        {
            // Services are looked up only through a parent that is an IServiceProvider; a row with
            // no such parent gets null from every lookup.
            IServiceProvider serviceProvider = this.Parent as IServiceProvider;
            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }

        /// <summary> Performs the actual repositioning of the components in the control. </summary>
        private void SetComponentsLayout()
        {
            SizeF unitsSize;
            using (Graphics graphics = this.CreateGraphics())
            {
                unitsSize = graphics.MeasureString(_unitsLabel.Text, _unitsLabel.Font); // how to measure the units text
            }

            this.SuspendLayout();

            // Units text is measured so the label fits the current units exactly; the buffer keeps
            // left-aligned text from touching the edge.
            _unitsLabel.Width = (Int32)unitsSize.Width + COMPONENT_BUFFER_WIDTH; ////autosize property doesn't space right when left aligned.
            _unitsLabel.Left = _valueComponentLeftEdge + _valueLabel.Width + COMPONENT_BUFFER_WIDTH;
            // The value label is shifted left by the spin box's own offset so the text lines up
            // with the spin box text when the spin buttons take up space.
            _valueLabel.Left = _valueComponentLeftEdge - _spinEditTextBox.PreferredValueComponentLeftEdge;
            _spinEditTextBox.Left = _valueLabel.Left;
            _iconLabel.Left = _valueComponentLeftEdge - COMPONENT_BUFFER_WIDTH - _iconLabel.Width;
            // The identifier width leaves 10 pixels before the icon; a small left edge can make
            // this negative.
            _identifierLabel.Width = _iconLabel.Left - 10;

            this.ResumeLayout();
        }

        /// <summary> Event handler. Called by TextRow for layout events. </summary>
        private void TextRow_Layout(object sender, LayoutEventArgs e)
        {
            // Only size or position changes need recomputing, and only once created, since
            // measuring needs a handle.
            if (this.Created && e.AffectedProperty == "Bounds")
            {
                this.SetComponentsLayout();
            }
        }

        /// <summary> Gets the names of visible dynamic properties dependent on certain conditions. </summary>
        /// <value> The visible dynamic properties. </value>
        internal ICollection<String> VisibleDynamicProperties
        {
            get
            {
                List<String> properties = new List<string>();
                // Boolean rows hide the spin and format settings. Increments are shown only for
                // editable rows.
                if (!this.IsBooleanDataType)
                {
                    if (!this.ReadOnly)
                    {
                        properties.Add("ShowUpDownButtons");
                        properties.Add("FastIncrementPercentage");
                        properties.Add("SlowIncrementPercentage");
                    }

                    properties.Add("Units");
                    properties.Add("NumberFormat");
                }

                if (LocalizationProvider.AddInAssigned && _enumeration.CanLocalize)
                {
                    properties.Add("Enumeration");
                }

                return properties;
            }
        }
    }
}
