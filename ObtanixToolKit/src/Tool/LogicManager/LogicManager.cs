/*
 * A Windows Forms control that shows a logic-manager parameter as a logic expression text plus
 * delay-on and delay-off values with units, and lets the user edit it. The parameter registry
 * calls ParametersAvailable, which looks the parameter up by name, merges input enumerations and
 * hands over to SecurityLevelChanged. SecurityLevelChanged subscribes ValueUpdated and either
 * joins the polling group or asks for one read. ValueUpdated fills the labels, and
 * UpdateStatusPresentation sets enabled states, status icons and tooltips. The Edit button opens
 * LogicManagerForm and writes the result back; _isEditing keeps incoming updates off the labels
 * until WriteFinished or a cancel. ParametersUnavailable unsubscribes and resets everything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// The Designer attribute attaches LogicManagerDesigner for design-time behaviour.
    /// </summary>
    [Designer( typeof (LogicManagerDesigner) )]
    public class LogicManager : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Delays are shown with two decimals in the current culture, so a delay of 1.5 displays as
        /// "1.50" (or "1,50" where the comma is the decimal separator).
        /// </summary>
        private const string DELAY_NUMBER_FORMAT = "F2";
        /// <summary>
        /// Holds the designer size (264 x 160), captured right after InitializeComponent; OnResize
        /// never lets the control shrink below it.
        /// </summary>
        private readonly Size _minimumSize;
        /// <summary>
        /// Null when no parameter is bound, or when the lookup failed or found a hidden one; the
        /// handlers and setters test it before use.
        /// </summary>
        private ILogicManagerParameter _parameter;

        /// <summary>
        /// Starts with no device and the null parameter name until the descriptor constructor or
        /// the DeviceName and ParameterName setters fill it in.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName( null, ParameterName.NullParameterName );
        /// <summary>
        /// Decides in SecurityLevelChanged between joining the polling group and a single
        /// UpdateValue call.
        /// </summary>
        private bool _updateContinuously = true;
        /// <summary>
        /// True from an Edit click until the dialog is cancelled or the write finishes; while it is
        /// true, ValueUpdated leaves the labels alone.
        /// </summary>
        private bool _isEditing;
        private LocalizedString _title;
        /// <summary>
        /// A null-object group, so RemoveFromPollingGroup calls made before any real group arrives
        /// still have a target.
        /// </summary>
        private IParameterPollingGroup _pollingGroup = NullParameterPollingGroup.Singleton;
        /// <summary>
        /// One enumeration per input, three in all, used by the value's ToString to name the
        /// inputs; null until SetInputEnumerations runs.
        /// </summary>
        private LocalizedEnumeration[] _inputEnumerations;

        private OrientableLabel _delayOnValueLabel;
        private OrientableLabel _delayOffValueLabel;
        private Button _editButton;
        private OrientableLabel _delayOffLabel;
        private OrientableLabel _delayOnLabel;
        private OrientableLabel _delayOnUnitsLabel;
        private OrientableLabel _delayOffUnitsLabel;
        private OrientableLabel _logicLabel;
        private Separator _topSeparator;
        private Separator _rightSeparator;
        private ToolTip _toolTip;
        private Label _iconLabel;
        private Label _editButtonIconLabel;
        private IContainer _components;

        public LogicManager ( )
        {
            InitializeComponent();
            _minimumSize = Size;
            // An ImageIndex of -1 shows no image until UpdateStatusPresentation picks a status
            // icon.
            _iconLabel.ImageList = ComponentImageList.Singleton;
            _iconLabel.ImageIndex = -1;
            _editButtonIconLabel.ImageList = ComponentImageList.Singleton;
            _editButtonIconLabel.ImageIndex = -1;
            // Repaints the whole control on every resize.
            ResizeRedraw = true;
        }

        /// <summary>
        /// Builds a control from a descriptor, copying its escaped name, delay captions, units and
        /// display name into the labels.
        /// </summary>
        internal LogicManager ( LogicManagerDescriptor descriptor ) : this()
        {
            _toolParameterName = new ToolParameterName( descriptor.Name.EscapedName );
            _delayOffLabel.Text = descriptor.DelayOffText;
            _delayOnLabel.Text = descriptor.DelayOnText;
            _delayOffUnitsLabel.Text = descriptor.DelayUnits;
            _delayOnUnitsLabel.Text = descriptor.DelayUnits;
            _topSeparator.Text = descriptor.Name.DisplayName;
            // Only stores the converted enumerations here, because no parameter is bound yet;
            // ParametersAvailable later merges them with the device's own.
            SetInputEnumerations( Array.ConvertAll(descriptor.InputEnumerations, enumDescr => LocalizedEnumeration.Get(enumDescr)) );
        }

        protected override void Dispose( bool disposing )
        {
            if( !IsDisposed & disposing && _components != null )
            {
                // The container owns the tooltip, so disposing it releases the tooltip as well.
                _components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            _components = new Container();
            _delayOnValueLabel = new OrientableLabel();
            _delayOffValueLabel = new OrientableLabel();
            _editButton = new Button();
            _delayOffLabel = new OrientableLabel();
            _delayOnLabel = new OrientableLabel();
            _delayOnUnitsLabel = new OrientableLabel();
            _delayOffUnitsLabel = new OrientableLabel();
            _logicLabel = new OrientableLabel();
            _topSeparator = new Separator();
            _rightSeparator = new Separator();
            _iconLabel = new Label();
            _toolTip = new ToolTip( _components );
            _editButtonIconLabel = new Label();
            SuspendLayout();
            //
            // _delayOnValueLabel
            //
            _delayOnValueLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _delayOnValueLabel.BackColor = SystemColors.ControlLightLight;
            _delayOnValueLabel.Enabled = false;
            _delayOnValueLabel.Location = new Point( 112, 58 );
            _delayOnValueLabel.Name = "_delayOnValueLabel";
            _delayOnValueLabel.Size = new Size( 80, 20 );
            _delayOnValueLabel.TabIndex = 18;
            _delayOnValueLabel.TextAlign = ContentAlignment.MiddleRight;
            _delayOnValueLabel.UseMnemonic = false;
            //
            // _delayOffValueLabel
            //
            _delayOffValueLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _delayOffValueLabel.BackColor = SystemColors.ControlLightLight;
            _delayOffValueLabel.Enabled = false;
            _delayOffValueLabel.Location = new Point( 112, 89 );
            _delayOffValueLabel.Name = "_delayOffValueLabel";
            _delayOffValueLabel.Size = new Size( 80, 20 );
            _delayOffValueLabel.TabIndex = 17;
            _delayOffValueLabel.TextAlign = ContentAlignment.MiddleRight;
            _delayOffValueLabel.UseMnemonic = false;
            //
            // _editButton
            //
            _editButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _editButton.Enabled = false;
            _editButton.Location = new Point( 168, 128 );
            _editButton.Name = "_editButton";
            _editButton.Size = new Size( 75, 23 );
            _editButton.TabIndex = 19;
            _editButton.Text = "&Edit...";
            _editButton.Click += _editButton_Click;
            //
            // _delayOffLabel
            //
            _delayOffLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _delayOffLabel.Enabled = false;
            _delayOffLabel.Location = new Point( 8, 88 );
            _delayOffLabel.Name = "_delayOffLabel";
            _delayOffLabel.Size = new Size( 96, 25 );
            _delayOffLabel.TabIndex = 20;
            _delayOffLabel.Text = "Delay Off:";
            _delayOffLabel.TextAlign = ContentAlignment.MiddleLeft;
            _delayOffLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _delayOffLabel.UseMnemonic = false;
            //
            // _delayOnLabel
            //
            _delayOnLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _delayOnLabel.Enabled = false;
            _delayOnLabel.Location = new Point( 8, 56 );
            _delayOnLabel.Name = "_delayOnLabel";
            _delayOnLabel.Size = new Size( 96, 25 );
            _delayOnLabel.TabIndex = 21;
            _delayOnLabel.Text = "Delay On:";
            _delayOnLabel.TextAlign = ContentAlignment.MiddleLeft;
            _delayOnLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _delayOnLabel.UseMnemonic = false;
            //
            // _delayOnUnitsLabel
            //
            _delayOnUnitsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _delayOnUnitsLabel.Enabled = false;
            _delayOnUnitsLabel.Location = new Point( 200, 56 );
            _delayOnUnitsLabel.Name = "_delayOnUnitsLabel";
            _delayOnUnitsLabel.Size = new Size( 48, 25 );
            _delayOnUnitsLabel.TabIndex = 22;
            _delayOnUnitsLabel.Text = "sec";
            _delayOnUnitsLabel.TextAlign = ContentAlignment.MiddleLeft;
            _delayOnUnitsLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _delayOnUnitsLabel.UseMnemonic = false;
            //
            // _delayOffUnitsLabel
            //
            _delayOffUnitsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _delayOffUnitsLabel.Enabled = false;
            _delayOffUnitsLabel.Location = new Point( 200, 88 );
            _delayOffUnitsLabel.Name = "_delayOffUnitsLabel";
            _delayOffUnitsLabel.Size = new Size( 48, 25 );
            _delayOffUnitsLabel.TabIndex = 23;
            _delayOffUnitsLabel.Text = "sec";
            _delayOffUnitsLabel.TextAlign = ContentAlignment.MiddleLeft;
            _delayOffUnitsLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _delayOffUnitsLabel.TextTrimming = StringTrimming.EllipsisCharacter;
            _delayOffUnitsLabel.UseMnemonic = false;
            //
            // _logicLabel
            //
            _logicLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _logicLabel.BackColor = SystemColors.ControlLightLight;
            _logicLabel.Enabled = false;
            _logicLabel.Location = new Point( 8, 27 );
            _logicLabel.Name = "_logicLabel";
            _logicLabel.Size = new Size( 240, 25 );
            _logicLabel.TabIndex = 24;
            _logicLabel.TextAlign = ContentAlignment.MiddleLeft;
            _logicLabel.UseMnemonic = false;
            //
            // _topSeparator
            //
            _topSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _topSeparator.LineColor = SystemColors.ControlDark;
            _topSeparator.Location = new Point( 0, 0 );
            _topSeparator.Name = "_topSeparator";
            _topSeparator.Size = new Size( 255, 14 );
            _topSeparator.TabIndex = 25;
            _topSeparator.TabStop = false;
            _topSeparator.Text = "Param Logic";
            //
            // _rightSeparator
            //
            _rightSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            _rightSeparator.LineColor = SystemColors.ControlDark;
            _rightSeparator.Location = new Point( 260, 25 );
            _rightSeparator.Name = "_rightSeparator";
            _rightSeparator.Orientation = Separator.Directions.Vertical;
            _rightSeparator.Size = new Size( 2, 130 );
            _rightSeparator.TabIndex = 26;
            _rightSeparator.TabStop = false;
            _rightSeparator.Visible = false;
            //
            // _iconLabel
            //
            _iconLabel.BackColor = SystemColors.ControlLightLight;
            _iconLabel.Location = new Point( 8, 32 );
            _iconLabel.Name = "_iconLabel";
            _iconLabel.Size = new Size( 16, 16 );
            _iconLabel.TabIndex = 27;
            _iconLabel.Visible = false;
            //
            // _toolTip
            //
            _toolTip.ShowAlways = true;
            //
            // _editButtonIconLabel
            //
            _editButtonIconLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _editButtonIconLabel.BackColor = SystemColors.Control;
            _editButtonIconLabel.Location = new Point( 170, 131 );
            _editButtonIconLabel.Name = "_editButtonIconLabel";
            _editButtonIconLabel.Size = new Size( 16, 16 );
            _editButtonIconLabel.TabIndex = 28;
            _editButtonIconLabel.Visible = false;
            //
            // LogicManager
            //
            Controls.Add( _editButtonIconLabel );
            Controls.Add( _iconLabel );
            Controls.Add( _rightSeparator );
            Controls.Add( _topSeparator );
            Controls.Add( _delayOnValueLabel );
            Controls.Add( _delayOffValueLabel );
            Controls.Add( _editButton );
            Controls.Add( _delayOffLabel );
            Controls.Add( _delayOnLabel );
            Controls.Add( _delayOnUnitsLabel );
            Controls.Add( _delayOffUnitsLabel );
            Controls.Add( _logicLabel );
            Name = "LogicManager";
            Size = new Size( 264, 160 );
            ResumeLayout( false );
        }

        #endregion

        #region Events

        /// <summary>
        /// Each property setter raises its matching event after storing the new value.
        /// </summary>
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler TitleChanged;
        public event EventHandler ShowRightSeparatorChanged;

        #endregion Events

        #region Properties

        [Category( "Appearance" )]
        [Description( "The text that describes the component." )]
        public LocalizedString Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
                // The title replaces the descriptor's display name as the top separator's caption.
                _topSeparator.Text = value.ToString();
                if( TitleChanged != null )
                {
                    TitleChanged( this, new EventArgs() );
                }
            }
        }

        [Category( "Appearance" )]
        [Description( "Show a separator line on right side of the component." )]
        [DefaultValue( false )]
        public bool ShowRightSeparator
        {
            get
            {
                // The separator's own visibility is the stored state; it starts hidden.
                return _rightSeparator.Visible;
            }

            set
            {
                _rightSeparator.Visible = value;
                if( ShowRightSeparatorChanged != null )
                {
                    ShowRightSeparatorChanged( this, new EventArgs() );
                }
            }
        }

        [DisplayName( "Device" )]
        [Description( "The name of the device that provides the parameter." )]
        [Category( "Data" )]
        [Editor( typeof (DeviceNameEditor), typeof (UITypeEditor) )]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }

            set
            {
                // Stored inside _toolParameterName.
                _toolParameterName.DeviceName = value;
                if( DeviceNameChanged != null )
                {
                    DeviceNameChanged( this, new EventArgs() );
                }
            }
        }

        [Category( "Data" )]
        [DisplayName( "Parameter Name" )]
        [Editor( typeof (FilteredParameterDescriptorEditor), typeof (UITypeEditor) )]
        [Description( "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application." )]
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }

            set
            {
                // Only read at the next ParametersAvailable call; changing it does not rebind a
                // parameter that is already bound.
                _toolParameterName.ParameterName = value;
                if( ParameterNameChanged != null )
                {
                    ParameterNameChanged( this, new EventArgs() );
                }
            }
        }

        [Category( "Behavior" )]
        [Description( "If set to True, causes the parameter value to be updated at a predefined rate." )]
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }

            set
            {
                _updateContinuously = value;
                // Without a bound parameter, the flag is just stored for SecurityLevelChanged to
                // use later.
                if (_parameter == null)
                    return;

                // With a bound parameter, polling starts or stops at once.
                if (_updateContinuously)
                {
                    _parameter.AddToPollingGroup(_pollingGroup, this);
                }
                else
                {
                    _parameter.RemoveFromPollingGroup(_pollingGroup, this);
                }

                if( UpdateContinuouslyChanged != null )
                {
                    UpdateContinuouslyChanged( this, new EventArgs() );
                }
            }
        }

        /// <exclude/>
        [Browsable( false )]
        public string DelayOffDisplayText
        {
            get
            {
                return _delayOffLabel.Text;
            }

            set
            {
                _delayOffLabel.Text = value;
            }
        }

        /// <exclude/>
        [Browsable( false )]
        public string DelayOnDisplayText
        {
            get
            {
                return _delayOnLabel.Text;
            }

            set
            {
                _delayOnLabel.Text = value;
            }
        }

        /// <exclude/>
        [Browsable( false )]
        public string DelayOffDisplayUnits
        {
            get
            {
                return _delayOffUnitsLabel.Text;
            }

            set
            {
                _delayOffUnitsLabel.Text = value;
            }
        }

        /// <exclude/>
        [Browsable( false )]
        public string DelayOnDisplayUnits
        {
            get
            {
                return _delayOnUnitsLabel.Text;
            }

            set
            {
                _delayOnUnitsLabel.Text = value;
            }
        }

        /// <exclude />
        [Browsable( false )]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Restricts the designer's parameter picker to descriptors whose data type is
                // LogicManagerDescriptor.
                return CompatibleParameterDescriptorsProvider.FilterOnDataType( typeof(LogicManagerDescriptor) );
            }
        }

        #endregion Properties

        protected override void OnResize( EventArgs e )
        {
            //
            //ensure component never gets smaller than the size it was created as
            //
            if( Width < _minimumSize.Width )
            {
                // Setting Width or Height here raises another resize. On that pass the size is
                // already at least the minimum, so nothing changes and the recursion ends.
                Width = _minimumSize.Width;
            }
            if( Height < _minimumSize.Height )
            {
                Height = _minimumSize.Height;
            }
            base.OnResize( e );
        }

        #region Parameter Interaction

        /// <exclude/>
        public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup )
        {
            // The lookup uses only the parameter name.
            _parameter = paramDocument.GetLogicManagerParameter( _toolParameterName.ParameterName );
            // A hidden parameter is handled like a missing one. Clearing _parameter makes the
            // later handlers and setters return early.
            if( _parameter == null || _parameter.IsHidden )
            {
                _parameter = null;
                SetLabelText( "Error" );
                UpdateStatusPresentation( ParameterStatus.Error );
                return;
            }

            // Merges each of the three inputs. If descriptor enumerations were given, Get combines
            // them with the device's; otherwise only the device's are used. Both arrays need at
            // least three entries.
            var inputEnumerations = new LocalizedEnumeration[3];
            for (var i = 0; i < 3; i++)
            {
                inputEnumerations[i] = _inputEnumerations == null
                    ? LocalizedEnumeration.Get(_parameter.Descriptor.InputEnumerations[i])
                    : LocalizedEnumeration.Get(_inputEnumerations[i], _parameter.Descriptor.InputEnumerations[i]);
            }

            SetInputEnumerations( inputEnumerations );
            // The subscription, polling and first read all happen there, under the current access
            // rights.
            SecurityLevelChanged( pollingGroup );
        }

        /// <exclude/>
        public void ParametersUnavailable( IParameterPollingGroup pollingGroup )
        {
            if( _parameter != null )
            {
                // Unsubscribing first stops late updates from writing to the labels once the
                // parameter is gone.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup( _pollingGroup, this );
                _parameter = null;
            }
            // Reset so that a later Remove call does not reach a group that is no longer valid.
            _pollingGroup = NullParameterPollingGroup.Singleton;
            SetLabelText( string.Empty );
            // With Unavailable, UpdateStatusPresentation disables all labels and the Edit button.
            UpdateStatusPresentation( ParameterStatus.Unavailable );
        }

        /// <exclude/>
        public void SecurityLevelChanged( IParameterPollingGroup pollingGroup )
        {
            if( _parameter == null )
            {
                return;
            }
            // Stored so that later Remove calls, from the UpdateContinuously setter or
            // ParametersUnavailable, use the same group the parameter was added to.
            _pollingGroup = pollingGroup;

            // When read access is denied, updates and polling stop and the labels show "Not
            // Authorized".
            if( _parameter.IsReadRestricted )
            {
                SetLabelText( "Not Authorized" );
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup( _pollingGroup, this );
                UpdateStatusPresentation( ParameterStatus.ReadAccessDenied );
            }
            else
            {
                UpdateStatusPresentation( _parameter.IsWriteRestricted ? ParameterStatus.WriteAccessDenied : ParameterStatus.Normal );
                // The handler is removed first, so repeated allowed calls in a row subscribe it
                // only once.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                // When polling is on, values arrive on the group's schedule; otherwise one read is
                // requested, and its result comes back through ValueUpdated.
                if( _updateContinuously )
                {
                    _parameter.AddToPollingGroup( _pollingGroup, this );
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }
        }

        /// <exclude />
        public void Register( ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider )
        {
            // The registry hands this control the parameter document and polling group, and calls
            // it back through the interface methods.
            registrationService.RegisterParameterDocumentUser( this, pollingGroupProvider );
        }

        /// <exclude />
        public void Unregister( ParameterDocumentUserRegistry registrationService )
        {
            registrationService.UnregisterParameterDocumentUser( this );
        }
        /// <summary>
        /// The six leading spaces move the logic text clear of the 16-pixel status icon, which sits
        /// at the label's left edge.
        /// </summary>
        private void SetLabelText( string message )
        {
            _logicLabel.Text = "      " + message;
            _delayOffValueLabel.Text = message;
            _delayOnValueLabel.Text = message;
        }
        /// <summary>
        /// Stores the enumerations and, when a readable value is already present, redraws the logic
        /// text with them.
        /// </summary>
        internal void SetInputEnumerations ( LocalizedEnumeration[] inputEnumerations )
        {
            _inputEnumerations = inputEnumerations;
            if (_parameter != null && _parameter.IsValued && !_parameter.IsReadRestricted)
            {
                _logicLabel.Text = _parameter.Value.ToString( _inputEnumerations );
            }
        }
        /// <summary>
        /// Handles each value update. A readable value refreshes the status and all three value
        /// labels. A missing value shows "Error". A value present but read-restricted changes
        /// nothing, because SecurityLevelChanged already showed "Not Authorized".
        /// </summary>
        private void ValueUpdated( IUpdateValue parameter )
        {
            if( _parameter == null || _isEditing )
            {
                return;
            }

            if( _parameter.IsValued && !_parameter.IsReadRestricted )
            {
                UpdateStatusPresentation( _parameter.IsWriteRestricted ? ParameterStatus.WriteAccessDenied : ParameterStatus.Normal );
                var value = _parameter.Value;
                _logicLabel.Text = value.ToString( _inputEnumerations );
                _delayOnValueLabel.Text = value.DelayOnAsString( DELAY_NUMBER_FORMAT, CultureInfo.CurrentCulture );
                _delayOffValueLabel.Text = value.DelayOffAsString( DELAY_NUMBER_FORMAT, CultureInfo.CurrentCulture );
            }
            //
            //an error in the update mechanism
            //
            else if( !_parameter.IsValued )
            {
                SetLabelText( "Error" );
                UpdateStatusPresentation( ParameterStatus.ParseOrDataError );
            }
        }

        //
        //method is invoked when the parameter write has completed
        //
        private void WriteFinished ( bool succeeded )
        {
            //
            //if write was successful, value update event will be fired and will update the label
            //
            _editButton.Enabled = true;
            _isEditing = false;
            // A failed write raises no value update, so the labels are redrawn here from the
            // parameter's current value, which also undoes anything the dialog suggested.
            if( succeeded == false )
            {
                ValueUpdated( _parameter );
            }
        }

        /// <summary>
        /// Maps a status onto the controls. Unavailable disables the labels and shows no icons.
        /// ReadAccessDenied, Error and ParseOrDataError show the icon next to the label and on the
        /// button. WriteAccessDenied shows only the button icon and disables Edit. Normal shows no
        /// icons and enables Edit when a value is present.
        /// </summary>
        private void UpdateStatusPresentation( ParameterStatus status )
        {
            //labels
            var isStaticState = status != ParameterStatus.Unavailable;

            //
            //labels: enabled/disabled depending on static state
            //
            _logicLabel.Enabled = isStaticState;
            _delayOffValueLabel.Enabled = isStaticState;
            _delayOnValueLabel.Enabled = isStaticState;
            _delayOnLabel.Enabled = isStaticState;
            _delayOnUnitsLabel.Enabled = isStaticState;
            _delayOffLabel.Enabled = isStaticState;
            _delayOffUnitsLabel.Enabled = isStaticState;

            var showIcon = status == ParameterStatus.ReadAccessDenied ||
                       status == ParameterStatus.Error ||
                       status == ParameterStatus.ParseOrDataError;

            _iconLabel.Visible = showIcon;
            if (!showIcon)
            {
                // The hidden icon still gets Normal's image, so it starts from that image when it
                // is shown next.
                _iconLabel.ImageIndex = ParameterStatusTextImageMap.GetImageIndex(ParameterStatus.Normal);
            }
            else
            {
                _iconLabel.ImageIndex = ParameterStatusTextImageMap.GetImageIndex(status);
            }
            _toolTip.SetToolTip(_iconLabel, ParameterStatusTextImageMap.GetText(status));

            var showButtonIcon = showIcon || status == ParameterStatus.WriteAccessDenied;
            _editButtonIconLabel.Visible = showButtonIcon;
            _editButtonIconLabel.ImageIndex = ParameterStatusTextImageMap.GetImageIndex(status);
            // The && order matters. For Unavailable and the error states, evaluation stops before
            // _parameter.IsValued, which matters because _parameter is null on those paths.
            _editButton.Enabled = !showButtonIcon && status != ParameterStatus.Unavailable && _parameter.IsValued;
            _toolTip.SetToolTip(_editButtonIconLabel, ParameterStatusTextImageMap.GetText(status));

            // The tooltip is active only when one of the two icons is showing.
            _toolTip.Active = (showIcon | showButtonIcon);
        }

        #endregion Parameter Interaction

        #region Event Handlers

        /// <summary>
        /// Opens the edit dialog on the bound parameter and writes the accepted value.
        /// </summary>
        private void _editButton_Click( object sender, EventArgs e )
        {
            if( _parameter == null )
            {
                return;
            }

            // Set before the dialog opens, so polling updates cannot change the labels while the
            // user edits.
            _isEditing = true;
            _editButton.Enabled = false;
            // The dialog caption is the Title if one is set, otherwise the parameter's display
            // name; the captions and units come from the labels.
            var dialog = new LogicManagerForm( _parameter, _inputEnumerations, _title != null ? _title.ToString() : _toolParameterName.ParameterName.DisplayName, _delayOnLabel.Text, _delayOffLabel.Text, _delayOnUnitsLabel.Text, _delayOffUnitsLabel.Text );
            if( dialog.ShowDialog() == DialogResult.OK )
            {
                // The write completes through WriteFinished, which re-enables the button and
                // clears _isEditing.
                _parameter.WriteValue( dialog.Value, WriteFinished );
            }
            else
            {
                // When the dialog is cancelled, nothing is written, so the editing state is undone
                // here.
                _isEditing = false;
                _editButton.Enabled = true;
            }
        }

        #endregion  Event Handlers

        #region IServiceProvider Members

        /// <exclude />
        public object GetService( Type serviceType )
        {
            // Service requests are passed up to the parent; with no parent, or a parent that is
            // not a provider, the result is null.
            var serviceProvider = Parent as IServiceProvider;
            if( serviceProvider == null )
            {
                return null;
            }

            return serviceProvider.GetService( serviceType );
        }
        #endregion
    }
}
