/*
 * Shows one device date/time parameter as a row: an identifier label, a status icon and a WPF
 * date/time picker hosted in a Windows Forms ElementHost. A parameter document binds the row
 * through ParametersAvailable, which rejects missing, hidden or non-WgTimeDescriptor parameters,
 * then hands off to SecurityLevelChanged. SecurityLevelChanged either blanks the picker when read
 * access is restricted, or subscribes ValueUpdated and then polls or reads once. ValueUpdated
 * pushes device values into the picker, and a user's pick flows back through WriteValueOnUserEdit
 * and WriteFinished, which restores the device value when the write fails. ParametersUnavailable
 * detaches everything, and LayoutComponents places the picker at ValueComponentLeftEdge with the
 * icon and label fitted to its left.
 */
using System;
using Obtanix.ToolKit.WpfUtility.DateTimeSelector;
using Obtanix.DataAccess;
using System.Windows;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Localize;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Obtanix.Sid;
using System.Drawing;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// User control that displays and allows input for a single parameter with a date/time data type.
    /// </summary>
    [Designer(typeof(RowDesigner))]
    public class DateTimeRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, ParameterGroup.IValuePositioner, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        #region Private Declarations and Constructors

        /// <summary>
        /// Starts with a null device and the null parameter name, so the row refers to no parameter
        /// until ParameterName and DeviceName are set.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        /// <summary>
        /// While true, SecurityLevelChanged adds a readable parameter to the polling group instead
        /// of reading it once.
        /// </summary>
        private bool _updateContinuously = true;

        /// <summary>
        /// Assigned only by ParametersAvailable after both compatibility checks pass; the handlers
        /// below return early while it is null.
        /// </summary>
        private IBasicParameter _parameter;
        private bool _isReadOnly = true;

        private OrientableLabel _identifierLabel;
        private LocalizedString _identifier;

        private Label _iconLabel;
        private ToolTip _toolTip;

        private System.ComponentModel.IContainer components;

        private Obtanix.ToolKit.WpfUtility.DateTimeSelector.DateTimeComboBox _dateTimePicker;
        private global::System.Windows.Forms.Integration.ElementHost _elementHost;

        private string _dateFormat;
        private string _timeFormat;
        /// <summary>
        /// X position for the hosted picker's left edge, which LayoutComponents uses to place the
        /// icon and label.
        /// </summary>
        private int _valueComponentLeftEdge;

        /// <summary>
        /// Raised from OnCreateControl after layout has run, and cleared on dispose.
        /// </summary>
        public event Action ValueAlignmentRequested;

        public DateTimeRow()
        {
            InitializeComponent();
            // The picker is created here because InitializeComponent leaves ElementHost.Child
            // null; its handlers are wired before it is hosted.
            _dateTimePicker = new Obtanix.ToolKit.WpfUtility.DateTimeSelector.DateTimeComboBox();
            _dateTimePicker.DateTimeSelected += WriteValueOnUserEdit;
            _dateTimePicker.DropDownOpenChanged += _dateTimePicker_DropDownOpenChanged;
            _elementHost.Child = _dateTimePicker;
            // Seeds the edge with the designer position of the host (269), so the picker stays put
            // until ValueComponentLeftEdge is set.
            _valueComponentLeftEdge = _elementHost.Left;
            ResizeRedraw = true;
            // The ImageIndex values used below (0 for error, 1 for not authorized, -1 for no icon)
            // index into this shared list.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        /// <summary>
        /// The descriptor is used only for its Name.
        /// </summary>
        public DateTimeRow(ParameterDescriptor paramDescriptor, Obtanix.Localize.LocalizedString identifier, bool updateContinously, bool readOnly)
            : this()
        {
            // The readOnly argument is applied through the ReadOnly property.
            ParameterName = paramDescriptor.Name;
            ReadOnly = readOnly;
            Identifier = identifier;
            UpdateContinuously = updateContinously;
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only on explicit disposal and only once.
            if (!IsDisposed && disposing)
            {
                ValueAlignmentRequested = null;

                // Passing the null polling group detaches ValueUpdated and removes the parameter
                // from polling before the control goes away.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this._iconLabel = new System.Windows.Forms.Label();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._elementHost = new System.Windows.Forms.Integration.ElementHost();
            this._identifierLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this.SuspendLayout();
            // 
            // iconLabel
            // 
            this._iconLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this._iconLabel.Location = new System.Drawing.Point(251, 5);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(16, 16);
            this._iconLabel.TabIndex = 6;
            // 
            // toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // dateTimePickerHost
            // 
            this._elementHost.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this._elementHost.Enabled = false;
            this._elementHost.Location = new System.Drawing.Point(269, 3);
            this._elementHost.Name = "_elementHost";
            this._elementHost.Size = new System.Drawing.Size(200, 21);
            this._elementHost.TabIndex = 12;
            this._elementHost.Child = null;
            // 
            // identifierLabel
            // 
            this._identifierLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this._identifierLabel.Location = new System.Drawing.Point(1, 0);
            this._identifierLabel.Name = "_identifierLabel";
            this._identifierLabel.Size = new System.Drawing.Size(225, 25);
            this._identifierLabel.TabIndex = 7;
            this._identifierLabel.Text = "Label";
            this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._identifierLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoClip;
            this._identifierLabel.UseMnemonic = false;
            // 
            // DateTimeRow
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._elementHost);
            this.Controls.Add(this._iconLabel);
            this.Controls.Add(this._identifierLabel);
            this.Margin = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.Name = "DateTimeRow";
            this.Size = new System.Drawing.Size(482, 26);
            this.ResumeLayout(false);

        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Lays out first, so that positions are current when listeners are asked to align
            // values.
            LayoutComponents();
            if (ValueAlignmentRequested != null)
            {
                ValueAlignmentRequested();
            }
        }

        #endregion Private Declarations and Constructors

        #region Public Properties and Methods

        #region Properties

        [Category("Data")]
        [DisplayName(@"Device")]
        [Description(@"The name of the device that provides the parameter.")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // DeviceNameChanged is raised on every set, even when the value is unchanged.
                _toolParameterName.DeviceName = value;
                // Copying the handler to a local keeps the null check and the call on the same
                // delegate.
                var h = DeviceNameChanged;
                if (h != null)
                {
                    h(this, new EventArgs());
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This code was locked down in 2016 and was already part of source control at that time.")]
        [Category("Data")]
        [DisplayName(@"Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description(@"The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                var h = ParameterNameChanged;
                if (h != null)
                {
                    h(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                // The label always shows the identifier's current text.
                _identifierLabel.Text = _identifier.ToString();
                if (IdentifierChanged != null)
                {
                    IdentifierChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// This is a string that is passed, after the date format, to the DateTime.ToString() method to convert the value to text.
        /// </summary>
        [Category("Appearance")]
        [DisplayName(@"Time Format")]
        [Description(@"The format of the time component of the Date/Time value")]
        [TypeConverter(typeof(TimeFormatConverter))]
        public string TimeFormat
        {
            get { return _timeFormat; }
            set
            {
                _timeFormat = value;
                // The picker gets the time format directly; both formats are also joined with a
                // space in ValueUpdated and in the write-constraint text.
                _dateTimePicker.TimeFormat = _timeFormat;
                if (TimeFormatChanged != null)
                {
                    TimeFormatChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// This is a string that is passed, before the time format, to the DateTime.ToString() method to convert the value to text.
        /// </summary>
        [Category("Appearance")]
        [DisplayName(@"Date Format")]
        [Description(@"The format of the date component of the Date/Time value")]
        [TypeConverter(typeof(DateFormatConverter))]
        public string DateFormat
        {
            get { return _dateFormat; }
            set
            {
                // Read only when text is formatted in ValueUpdated and when the drop-down
                // publishes the write constraint.
                _dateFormat = value;
                if (DateFormatChanged != null)
                {
                    DateFormatChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        [Description(@"If set to True, causes the parameter value to be updated at a predefined rate.")]
        [DisplayName(@"Update Continuously")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                // Takes effect the next time SecurityLevelChanged runs; setting it does not add
                // the parameter to polling or remove it.
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                {
                    UpdateContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly")] // Use this idiom to be consistent with the .NET framework
        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Also affects IsParameterIsCompatible: a read-only row accepts a parameter that
                // is not writeable.
                _isReadOnly = value;
                _dateTimePicker.IsEditable = !value;
                // A read-only row is also left out of the tab order.
                TabStop = !value;
                if (ReadOnlyChanged != null)
                {
                    ReadOnlyChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler IdentifierChanged;

        public event EventHandler ParameterNameChanged;

        public event EventHandler DeviceNameChanged;

        public event EventHandler UpdateContinuouslyChanged;

        public event EventHandler ReadOnlyChanged;

        public event EventHandler TimeFormatChanged;

        public event EventHandler DateFormatChanged;

        #endregion Properties

        #region IParameterGroupRow implementation

        public int MinimumWidth
        {
            get { return GetMinimumWidth(); }
        }

        public int PreferredWidth
        {
            get
            {
                // The widths plus fixed gaps; with the designer sizes (label 225, icon 16, host
                // 200) this is 5+225+15+16+5+200+5 = 471.
                return 5 + _identifierLabel.Width + 15 + _iconLabel.Width + 5 + _elementHost.Width + 5;
            }
        }

        public int ValueComponentLeftEdge
        {
            get { return _valueComponentLeftEdge; }
            set
            {
                _valueComponentLeftEdge = value;
                // Before the handle exists the edge is only stored; OnCreateControl applies it
                // later.
                if (Created)
                {
                    LayoutComponents();
                }
            }
        }
        public int PreferredValueComponentLeftEdge
        {
            // Leaves a 10 px right margin; at the designer width 482 with a 200 px host, this
            // gives 272.
            get { return Width - _elementHost.Width - 10; }
        }

        #endregion IParameterGroupRow implementation

        #region IParameterDocumentUser implementation

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Looks up by parameter name only; the device part of the name is not used here.
            IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // The row is enabled even when an error state follows, so the error text and icon are
            // shown enabled.
            SetControlEnabled(true);
            // A hidden parameter is treated the same as a missing one.
            if ((parameter == null) || parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }
            if (!IsParameterIsCompatible(parameter))
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }
            _parameter = parameter;
            // Subscription and the first read happen in SecurityLevelChanged, so initial binding
            // and later security changes share one path.
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                // Unsubscribes and leaves polling before the reference is dropped, so no further
                // updates reach the picker.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            _dateTimePicker.SelectedDateTime = null;
            _dateTimePicker.Text = null;
            SetControlEnabled(false);
            // -1 clears any error or authorization icon.
            _iconLabel.ImageIndex = -1;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            // With read access restricted, the picker shows "Not Authorized", is locked, and gets
            // icon 1 with an explanatory tooltip.
            if (_parameter.IsReadRestricted)
            {
                _dateTimePicker.SelectedDateTime = null;
                _dateTimePicker.Text = "Not Authorized";
                _dateTimePicker.ReadOnly = true;
                _iconLabel.ImageIndex = 1;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");

                // Updates stop entirely while reading is not allowed; a later call with access
                // restored subscribes again through the else branch.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                _dateTimePicker.ReadOnly = false;
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, string.Empty);

                // The handler is removed first, so if this method runs again for the same
                // parameter, ValueUpdated stays attached only once.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                SetControlEnabled(true);
                // Continuous updating joins the polling group; otherwise UpdateValue is called
                // once.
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

        #endregion IParameterDocumentUser implementation

        #region IParameterDocumentUser Registration methods

        public void Register(ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Registration is delegated to the registry together with the provider of the polling
            // group.
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion IParameterDocumentUser Registration methods

        #region IServiceProvider Implementation

        public object GetService(Type serviceType)
        {
            // Services come from the parent chain; a parent that is not an IServiceProvider yields
            // null.
            var serviceProvider = Parent as IServiceProvider;
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }

        #endregion IServiceProvider Implementation

        #endregion Public Properties and Methods

        #region Private Implementations and Helpers

        private int GetMinimumWidth()
        {
            const int identifierLabelMinimumWidth = 100;
            const int valueCapacityWidth = 20;

            // With the designer sizes this is 100 + 20 + 16 + 200 = 336.
            return identifierLabelMinimumWidth + valueCapacityWidth + _iconLabel.Width + _elementHost.Width;
        }

        private void SetControlEnabled(bool enabled)
        {
            _identifierLabel.Enabled = enabled;
            _elementHost.Enabled = enabled;
        }

        private bool IsParameterIsCompatible(IBasicParameter parameter)
        {
            // Only WgTimeDescriptor data types are accepted; WriteValueOnUserEdit relies on this
            // for its cast.
            if (!(parameter.Descriptor.DataTypeDescriptor is WgTimeDescriptor)) return false;

            // Writeable parameters always pass; a non-writeable one passes only when the row is
            // ReadOnly, so an editable row never binds to a parameter it cannot write.
            if (ReadOnly || parameter.IsWriteable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows "Error" with icon 0 and the message as tooltip; it neither disables the row nor
        /// changes _parameter.
        /// </summary>
        private void SetInErrorState(string error)
        {
            _dateTimePicker.SelectedDateTime = null;
            _dateTimePicker.Text = "Error";
            _dateTimePicker.ReadOnly = true;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Incoming values are ignored while the drop-down is open, so they do not replace what
            // the user is choosing, and while a write is pending.
            if ((_parameter == null) || _dateTimePicker.IsDropDownOpen || _parameter.IsWriting)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                // A later valued update clears this state by resetting the icon and tooltip.
                SetInErrorState("Value Unavailable");
            }
            else
            {
                // Values that arrive while reading is restricted leave the "Not Authorized"
                // display unchanged.
                if (!_parameter.IsReadRestricted)
                {
                    _iconLabel.ImageIndex = -1;
                    _toolTip.SetToolTip(_iconLabel, string.Empty);
                    DateTime value = _parameter.TextValue.AsDateTime();
                    _dateTimePicker.SelectedDateTime = value;
                    // The format is DateFormat, a space, then TimeFormat; for example "yyyy-MM-dd"
                    // and "HH:mm" give "yyyy-MM-dd HH:mm", applied with the current culture.
                    _dateTimePicker.Text = value.ToString(string.Concat(DateFormat, " ", TimeFormat), System.Globalization.CultureInfo.CurrentCulture);
                }
            }
        }

        private void WriteValueOnUserEdit(object sender, RoutedEventArgs e)
        {
            // User picks are dropped when no parameter is bound, reading is restricted, or a write
            // is still in progress.
            if ((_parameter == null) || _parameter.IsReadRestricted || _parameter.IsWriting)
            {
                return;
            }
            // The selected DateTime becomes a TextValue through the parameter's own
            // WgTimeDescriptor; the cast holds because only that descriptor type is bound.
            TextValue value = ((WgTimeDescriptor)_parameter.Descriptor.DataTypeDescriptor).CreateValue(_dateTimePicker.SelectedDateTime.Value);
            try
            {
                // The result arrives later through WriteFinished.
                _parameter.WriteValue(value, WriteFinished, null);
            }
            catch (Exception ex)
            {
                // An exception is handled like a failed write, so the picker shows the device
                // value again before the message appears.
                WriteFinished(false);
                System.Windows.Forms.MessageBox.Show(ParentForm, ex.Message,
                    "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public void WriteFinished(bool succeeded)
        {
            // The callback may come after disposal; at that point the picker is no longer touched.
            if (IsDisposed)
            {
                return;
            }
            if (!succeeded)
            {
                // On failure the picker is refreshed from the parameter, discarding the rejected
                // pick; success leaves the display as the user chose.
                ValueUpdated(_parameter);
            }
        }

        private void LayoutComponents()
        {
            this.CreateGraphics();
            SuspendLayout();

            _elementHost.Left = _valueComponentLeftEdge;
            // The icon sits 5 px left of the picker, and the label ends 10 px before the icon. For
            // example, edge 269 with a 16 px icon gives icon left 248 and label width 238.
            _iconLabel.Left = _elementHost.Left - 5 - _iconLabel.Width;
            _identifierLabel.Width = _iconLabel.Left - 10;

            ResumeLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (Created)
            {
                // Only bounds changes trigger a relayout; other layout passes leave the positions
                // as they are.
                if (levent.AffectedProperty == "Bounds")
                {
                    LayoutComponents();
                }
            }
        }

        #endregion

        private void _dateTimePicker_DropDownOpenChanged(object sender, RoutedEventArgs e)
        {
            // The service may be absent from the parent chain, in which case nothing is published.
            var writeConstraintChangeService = (IWriteConstraintChangeService)GetService(typeof(IWriteConstraintChangeService));
            if (writeConstraintChangeService != null && _parameter != null)
            {
                if (_dateTimePicker.IsDropDownOpen)
                {
                    // On open, the parameter's write constraint is published using the same date
                    // and time pattern as the display; on close, an empty string clears it.
                    writeConstraintChangeService.WriteConstraintChanged(_parameter.GetWriteConstraintString(DateFormat + " " + TimeFormat, System.Globalization.CultureInfo.CurrentCulture));
                }
                else
                {
                    writeConstraintChangeService.WriteConstraintChanged("");
                }
            }
        }

        /// <summary>
        /// Hidden from the property grid; the designer's parameter editor uses it so that only
        /// WgTimeDescriptor parameters are offered.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(new Type[] { 
                    typeof(WgTimeDescriptor) });

            }
        }
    }
}
