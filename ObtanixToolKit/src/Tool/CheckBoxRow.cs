/*
 * Shows a writable boolean device parameter as a check box and writes the user's changes back to
 * the device. ParametersAvailable looks up the parameter and checks it. If the parameter is
 * missing, hidden, not boolean or read-only, the row goes into an error state. Otherwise
 * SecurityLevelChanged subscribes ValueUpdated and either polls the parameter or asks for one
 * value. ValueUpdated maps the value through ReverseLogic onto the check mark. A click disables
 * the box, writes the mapped value, and WriteFinished enables it again. ParametersUnavailable,
 * also called from Dispose, unsubscribes and leaves the row inert.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(RowDesigner))]
    public class CheckBoxRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IParameterGroupRow
    {
        #region Fields

        /// <summary>
        /// Set by ParametersAvailable and cleared by ParametersUnavailable and SetInErrorState.
        /// Every path that clears it also turns AutoCheck off, which is what keeps the click
        /// handler from using it.
        /// </summary>
        private IBasicParameter _parameter;
        private ContextMenu _contextMenu = new ContextMenu();
        private MenuItem _addToTrendMenuItem;
        /// <summary>
        /// The parameter name is looked up in ParametersAvailable, and the device and parameter
        /// names are passed together to the trend service.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private bool _updateContinuously = true;
        /// <summary>
        /// When true, the check mark is the inverse of the parameter value, both when displaying
        /// and when writing.
        /// </summary>
        private bool _reverseLogic;
        private LocalizedString _identifier;
        private CheckBox _checkBox;
        private Label _iconLabel;
        private ToolTip _toolTip;
        private IContainer _components;

        #endregion

        #region Construction

        public CheckBoxRow()
        {
            InitializeComponent();
            ResizeRedraw = true;
            SetupContextMenu();
            // Every row shares one image list, so the ComponentImageList.Images values assigned to
            // ImageIndex below pick the icons.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps the detach step from running twice. The detach runs only
            // for explicit disposal, not from a finalizer.
            if (!IsDisposed && disposing)
            {
                if (_components != null)
                    _components.Dispose();

                // Unsubscribes from the parameter before disposal. The shared null polling group
                // is passed because the control keeps no polling group of its own.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _components = new Container();
            _checkBox = new CheckBox();
            _iconLabel = new Label();
            _toolTip = new ToolTip(_components);
            SuspendLayout();

            // _checkBox
            _checkBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _checkBox.Location = new Point(0, 0);
            _checkBox.Margin = new Padding(3, 0, 3, 0);
            _checkBox.Name = "_checkBox";
            _checkBox.Size = new Size(392, 26);
            _checkBox.TabIndex = 0;
            _checkBox.UseMnemonic = false;
            _checkBox.Click += new EventHandler(_checkBox_Click);

            // _iconLabel
            _iconLabel.BackColor = Color.Transparent;
            _iconLabel.Location = new Point(0, 7);
            _iconLabel.Name = "_iconLabel";
            _iconLabel.Size = new Size(16, 16);
            _iconLabel.TabIndex = 0;
            _iconLabel.Visible = false;

            // _toolTip
            _toolTip.ShowAlways = true;

            // CheckBoxRow
            BackColor = SystemColors.Control;
            Controls.Add(_iconLabel);
            Controls.Add(_checkBox);
            Margin = new Padding(5, 2, 5, 2);
            Name = "CheckBoxRow";
            Size = new Size(392, 26);
            ResumeLayout(false);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Leaves the right margin clear. For example, a width of 392 and a right margin of 5
            // give a check box 387 wide.
            _checkBox.Width = Width - Margin.Right;
        }

        #endregion

        #region Properties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                    DeviceNameChanged(this, new EventArgs());
            }
        }

        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                if (ParameterNameChanged != null)
                    ParameterNameChanged(this, new EventArgs());
            }
        }


        [Category("Appearance")]
        [Description("A more descriptive name for the parameter.")]
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                // The localized identifier doubles as the check box caption, so it also drives
                // PreferredWidth.
                _checkBox.Text = _identifier.ToString();
                if (IdentifierChanged != null)
                    IdentifierChanged(this, new EventArgs());
            }
        }

        [Category("Behavior")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [DisplayName("Update Continuously")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                    UpdateContinuouslyChanged(this, new EventArgs());
            }
        }

        [Category("Behavior")]
        [Description("If set to True, checked means false and unchecked means true.")]
        [DefaultValue(false)]
        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set 
            {
                // Returning early on an unchanged value avoids a needless refresh and event.
                if (value == _reverseLogic)
                    return;

                _reverseLogic = value;
                // Requests a fresh value so the check mark can be redrawn with the new mapping.
                if (_parameter != null)
                    _parameter.UpdateValue();

                if (ReverseLogicChanged != null)
                    ReverseLogicChanged(this, new EventArgs());
            }
        }

        public event EventHandler IdentifierChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler ReverseLogicChanged;


        /// <summary>
        /// Converts the visible check state to the parameter value. Checked with ReverseLogic off
        /// gives true, and checked with ReverseLogic on gives false.
        /// </summary>
        private bool IsValueTrue
        {
            get
            {
                if (_checkBox.Checked)
                    return !_reverseLogic;
                else
                    return _reverseLogic;
            }
        }
        #endregion

        #region ISpacingAndMargins Members
        [Browsable(false)]
        public int MinimumWidth
        {
            get { return PreferredWidth; }
        }

        /// <summary>
        /// Measures the caption and adds 20 for the check glyph and gap. For example, a caption
        /// measuring 100.6 pixels truncates to 100 and gives 120.
        /// </summary>
        [Browsable(false)]
        public int PreferredWidth
        {
            // +20 allow for space between text and check
            get { return (int)(CreateGraphics().MeasureString(_checkBox.Text, _checkBox.Font).Width) + 20; }
        }

        [Browsable(false)]
        public int ValueComponentLeftEdge
        {
            // The row has no separate value component, so the edge always follows Width and the
            // setter discards whatever it is given.
            get { return this.Width; }
            set { }
        }

        [Browsable(false)]
        public int PreferredValueComponentLeftEdge { get { return this.Width; } }
        #endregion

        #region Compatible Descriptors
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Limits the designer's parameter picker to parameters whose data type is boolean,
            // matching the check done in ParametersAvailable.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor)); }
        }
        #endregion

        #region Methods

        private void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem("Add to trend", new EventHandler(AddToTrendClicked));
            // Inserting at index 0 keeps this item first in the menu.
            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
            _checkBox.ContextMenu = _contextMenu;
        }

        #endregion

        #region IParameterDocumentUser Members

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // The error paths below return with the box still enabled but with AutoCheck off, so
            // clicks neither toggle it nor write.
            _checkBox.Enabled = true;

            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!(_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor))
            {
                SetInErrorState("The data type of the parameter cannot be displayed in this component.");
                return;
            }

            if (!_parameter.IsWriteable)
            {
                SetInErrorState("This parameter is read-only.");
                return;
            }

            // Only a parameter that passed every check reaches the subscription and polling logic.
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            _checkBox.Enabled = false;
            // With AutoCheck off, clicks do not toggle the box and the click handler returns
            // early.
            _checkBox.AutoCheck = false;
            _iconLabel.Visible = false;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
                return;

            // With read access denied, the row shows a lock icon and stops receiving values. A
            // later call with a lower restriction takes the other branch and subscribes again.
            if (_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = (int)ComponentImageList.Images.CheckedRestricted;
                _iconLabel.Visible = true;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
                _addToTrendMenuItem.Enabled = false;
                _checkBox.AutoCheck = false;

                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                _iconLabel.Visible = false;
                _iconLabel.ImageIndex = (int)ComponentImageList.Images.NoImage;
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                _addToTrendMenuItem.Enabled = true;

                // Removing before adding keeps a single subscription when this method runs more
                // than once for the same parameter.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;

                // Continuous rows join the polling group. Other rows ask for a single value.
                if (_updateContinuously)
                    _parameter.AddToPollingGroup(pollingGroup, this);
                else
                    _parameter.UpdateValue();
            }
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }
        #endregion

        #region ParameterGroupRow functions
        public event Action ValueAlignmentRequested;
        #endregion

        #region Private Methods

        // This is a fatal error
        private void SetInErrorState(string error)
        {
            // insures that nothing functional happens in this control
            _parameter = null;
            
            // set image type to error state. The index of the 
            // checkbox's error image comes from ComponentImageList
            _iconLabel.ImageIndex = (int)ComponentImageList.Images.CheckedError;

            // disable the check since there is not parameter value workign
            _checkBox.AutoCheck = false;

            // show the error icon, which appears just left of the checkbox
            _iconLabel.Visible = true;
            _toolTip.SetToolTip(_iconLabel, error);     //show user what the error is

            // The trend handler reads _parameter.Descriptor, and _parameter has just been cleared.
            _addToTrendMenuItem.Enabled = false;
        }

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates that arrive during a write are ignored, so they cannot overwrite the state
            // the user just clicked.
            if (_parameter == null || _parameter.IsWriting)
                return;

            if (!_parameter.IsValued)
            {
                DisplayValueUnavailable();
                return;
            }

            // The user may toggle the box only when both reading and writing are allowed.
            _checkBox.AutoCheck = !_parameter.IsReadRestricted && !_parameter.IsWriteRestricted;

            bool value = _parameter.TextValue.AsBoolean();
            // With ReverseLogic on, a device value of true shows as unchecked.
            _checkBox.Checked = _reverseLogic ? !value : value;

            _iconLabel.Visible = false;
            _iconLabel.ImageIndex = (int)ComponentImageList.Images.NoImage;
            _toolTip.SetToolTip(_iconLabel, string.Empty);
        }

        private void DisplayValueUnavailable()
        {
            _iconLabel.ImageIndex = (int)ComponentImageList.Images.CheckedError;
            _checkBox.AutoCheck = false;
            _iconLabel.Visible = true;
            _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
        }


        private void AddToTrendClicked(object sender, EventArgs e)
        {
            ITrendService trendService = GetService(typeof(ITrendService)) as ITrendService;
            if (trendService == null)
                return;

            // The parameter's identifier becomes the trend label, and an empty string and the null
            // enumeration fill the remaining arguments.
            trendService.Add(_toolParameterName, _parameter.Descriptor, Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }
        #endregion

        #region IServiceProvider methods

        public object GetService(Type serviceType)
        {
            // Services are found by asking the parent, so the control sees no services until it is
            // placed in a container that provides them.
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
                return null;

            return serviceProvider.GetService(serviceType);
        }
        #endregion

        private void _checkBox_Click(object sender, EventArgs e)
        {
            // A WinForms CheckBox with AutoCheck on has already flipped Checked before Click is
            // raised, so IsValueTrue below reads the new state.
            if (!_checkBox.AutoCheck)
                return;

            // Disabling the box blocks a second click until WriteFinished runs.
            _checkBox.Enabled = false;

            try
            {
                // The value is written as boolean text in the current culture, and WriteFinished
                // is the completion callback.
                _parameter.WriteValue(new TextValue(IsValueTrue.ToString(), CultureInfo.CurrentCulture), WriteFinished, null);
            }
            catch (Exception exp)
            {
                MessageBox.Show(ParentForm, exp.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // A write that throws at once never reaches WriteFinished, so the box is enabled
                // again here.
                _checkBox.Enabled = true;
            }
        }

        public void WriteFinished(bool succeeded)
        {
            // The write can finish after the row has been disposed, and touching controls then
            // must be avoided.
            if (IsDisposed)
                return;

            _checkBox.Enabled = true;
            // On failure the display is rebuilt from the parameter, undoing the check mark the
            // user set.
            if (!succeeded)
                ValueUpdated(_parameter);
        }
    }
}
