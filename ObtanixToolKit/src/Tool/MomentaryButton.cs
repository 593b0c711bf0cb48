/*
 * Wraps a button that drives a device function for as long as the left mouse button or the space
 * key is held. Pressing writes the function's invoke value to its invocation parameter, a timer
 * re-writes it before the device timeout runs out, and releasing writes the default value. Mouse,
 * key, timer and write-completion events all pass through DispatchEvent into a table indexed by
 * the current State and the Event, and each cell moves the machine on. ParametersAvailable
 * resolves the descriptor and parameter, SecurityLevelChanged attaches the input handlers, and the
 * error and restricted states detach them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using FontSize = Obtanix.ToolKit.Fonts.SerializableFontSize;

namespace Obtanix.ToolKit.Tool
{
    /// <inheritdoc cref="System.Windows.Forms.UserControl" />
    [Designer(typeof(MomentaryButtonDesigner))]
    public class MomentaryButton : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate, IServiceProvider, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Keys into _images: the user's image, plus two stock images that are added at
        /// construction.
        /// </summary>
        private const string ImageKey = "Image";
        private const string ErrorImageKey = "ErrorImage";
        private const string RestrictedImageKey = "RestrictedImage";
        /// <summary>
        /// Left while the left button or space is held and None after release; InvokeFunction reads
        /// it before writing.
        /// </summary>
        private MouseButtons _currentMouseButton;
        /// <summary>
        /// Null before parameters are available, after they become unavailable, and after any error
        /// state is entered; CanSetProperties uses this to tell an error apart from design time.
        /// </summary>
        private IBasicParameter _invokeParameter;
        private MomentaryFunctionDescriptor _functionDescriptor;
        /// <summary>
        /// Rows follow the State enum and columns follow the Event enum, so the two enums' order
        /// must match the table.
        /// </summary>
        private readonly Action[,] _stateTable;
        private State _currentState;
        private IContainer _components;
        private ToolTip _toolTip;
        private Button _button;

        /// <summary>Occurs when the <see cref="ButtonText"/> property changes.</summary>
        public event EventHandler ButtonTextChanged;

        /// <summary>Occurs when the <see cref="TextColor"/> property changes.</summary>
        public event EventHandler TextColorChanged;

        /// <summary>Occurs when the <see cref="ButtonColor"/> property changes.</summary>
        public event EventHandler ButtonColorChanged;

        /// <summary>Occurs when the <see cref="FontSize"/> property changes.</summary>
        public event EventHandler FontSizeChanged;

        /// <summary>Occurs when the <see cref="ParameterName"/> property changes.</summary>
        public event EventHandler ParameterNameChanged;

        /// <summary>Occurs when the <see cref="DeviceName"/> property changes.</summary>
        public event EventHandler DeviceNameChanged;

        /// <summary>Occurs when the <see cref="Image"/> property changes.</summary>
        public event EventHandler ImageChanged;
        private LocalizedString _buttonText = new LocalizedString("Button");
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        /// <summary>
        /// ErrorImageKey and RestrictedImageKey are always present; ImageKey exists only while a
        /// non-null Image is set.
        /// </summary>
        private readonly Dictionary<String, Image> _images = new Dictionary<string, Image>();
        /// <summary>
        /// Starts with no device and the null parameter name; the DeviceName and ParameterName
        /// properties write through to this object.
        /// </summary>
        private ToolParameterName _toolFunctionName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);

        /// <summary>
        /// Invoking means an invoke write is pending; Stopping means a default-value write is
        /// pending. The suffixed states record that the user released or pressed again while that
        /// write was still outstanding.
        /// </summary>
        private enum State {  WaitForUserInvoked, Invoking, FunctionActive, Invoking_UserStopped, Stopping, Stopping_UserInvoked }
        /// <summary>
        /// The ordinals are column indices into _stateTable.
        /// </summary>
        private enum Event {  UserInvoke, UserStop, TimerElapsed, ValueWritten}
        /// <summary>
        /// Runs only in FunctionActive; InvokeFunction and StopFunction stop it before each write
        /// so no tick arrives while a write is pending.
        /// </summary>
        private readonly Timer _pulseTimer = new Timer();

        /// <summary>
        /// Initializes the components in the proper order.
        /// </summary>
        public MomentaryButton()
        {
            InitializeComponent();
            InitializeSecurityComponents();

            // Ticks feed the TimerElapsed column, which only FunctionActive acts on.
            _pulseTimer.Tick += _pulseTimer_Tick;

            // The first cell is an explicit Action so the implicitly typed array gets a delegate
            // element type; method groups alone have no type. Trace: press → Invoking; write done
            // → FunctionActive and timer starts; tick → InvokeFunction → Invoking; release in
            // FunctionActive → StopFunction → Stopping; write done → WaitForUserInvoked. A release
            // while the invoke write is pending goes to Invoking_UserStopped, and its completion
            // then writes the default value.
            _stateTable = new[,]
            {
                //UserInvoke                    UserStop                 TimerElapsed               ValueWritten                 
                {new Action(InvokeFunction),    NoAction,                  NoAction,                  NoAction,                   }, //WaitForUserInvoked
                {NoAction,                      GoToInvoking_UserStopped,  NoAction,                  GoToFunctionActive,         }, //Invoking
                {NoAction,                      StopFunction,              InvokeFunction,            NoAction,                   }, //FunctionActive
                {GoToInvoking,                  NoAction,                  NoAction,                  StopFunction,               }, //Invoking_UserStopped
                {GoToStopping_UserInvoked,      NoAction,                  NoAction,                  GoToWaitForUserInvoked,     }, //Stopping
                {NoAction,                      GoToStopping,              NoAction,                  InvokeFunction,             }, //Stopping_UserInvoked
            };
        }

        /// <summary>
        /// Dispose of the component components.
        /// </summary>
        /// <param name="disposing">True to dispose resources, false to not dispose resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard stops a second Dispose call from aborting and resetting again.
            if (!IsDisposed && disposing)
            {
                _components?.Dispose();
                // Runs the same teardown as a lost connection: it aborts any pending write and
                // disables the button.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _button
            // 
            this._button.AutoEllipsis = true;
            this._button.Dock = System.Windows.Forms.DockStyle.Fill;
            this._button.Enabled = false;
            this._button.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
            this._button.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this._button.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this._button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._button.Location = new System.Drawing.Point(0, 0);
            this._button.Name = "_button";
            this._button.Size = new System.Drawing.Size(113, 23);
            this._button.TabIndex = 0;
            this._button.Text = "Momentary";
            this._button.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._button.UseMnemonic = false;
            // 
            // MomentaryButton
            // 
            this.Controls.Add(this._button);
            this.Name = "MomentaryButton";
            this.Size = new System.Drawing.Size(113, 23);
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Not a plain query: it can switch the button into the error or restricted state as a side
        /// effect. A missing parameter counts as an error only while the button is enabled, so
        /// before ParametersAvailable property edits still apply.
        /// </summary>
        private bool CanSetProperties
        {
            get
            {
                if (_invokeParameter == null && _button.Enabled)
                {
                    // This generic message replaces whatever tooltip an earlier error state set,
                    // whenever a property is changed afterwards.
                    SetInErrorState("This parameter could not be found.");
                    return false;
                }
                if (_invokeParameter != null && _invokeParameter.IsWriteRestricted)
                {
                    SetRestrictedState();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the name of the device that provides a diagnostic parameter.
        /// </summary>
        /// <value>The name of the device.</value>
        [Category("Data")]
        [Description("The name of the device that provides the parameter.")]
        [DisplayName("Device")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolFunctionName.DeviceName; }
            set
            {
                // Each identity or appearance change re-runs SetButtonProperties, which may show
                // an error or restricted state instead of the new values.
                _toolFunctionName.DeviceName = value;
                SetButtonProperties();
                DeviceNameChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The name of the parameter associated with the control.
        /// </summary>
        /// <value>The name of the parameter.</value>
        [Category("Data")]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        [DisplayName("Function Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        public ParameterName ParameterName
        {
            get { return _toolFunctionName.ParameterName; }
           set
            {
                _toolFunctionName.ParameterName = value;
                SetButtonProperties();
                ParameterNameChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the size of the font use to display the textual
        /// representation of the parameter's value.
        /// </summary>
        /// <value>The size of the font.</value>
        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public FontSize FontSize
        {
            // Reads the live font size back from the inner button, so the value reflects whatever
            // font it currently has.
            get { return new FontSize(_button.Font.Size, FontSize.Units.GdiFontSize); }
            set
            {
                // Keeps the font family and replaces only the size, converted to points.
                _button.Font = new System.Drawing.Font(_button.Font.FontFamily, value.AsPoints);
                FontSizeChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the image the image the component displays.
        /// </summary>
        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is true.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public Image Image
        {
            get
            {
                Image image;
                _images.TryGetValue(ImageKey, out image);
                return image;
            }
            set 
            {
                // Removing first lets the same key be re-added; a null value simply leaves the
                // entry absent.
                if (_images.ContainsKey(ImageKey))
                {
                    _images.Remove(ImageKey);
                }
                if (value != null)
                {
                    _images.Add(ImageKey, value);
                }
                // SetImage is skipped when CanSetProperties is false, so an error or restricted
                // image stays on screen.
                SetImage();
                ImageChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the value that is displayed on the control.
        /// </summary>
        /// <value>The button text.</value>
        [Category("Appearance")]
        [Description("Text for the button.")]
        [DisplayName("Button Text")]
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                SetButtonProperties();
                ButtonTextChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the control color.
        /// </summary>
        /// <value>The color of the control.</value>
        [Category("Appearance")]
        [Description("Color of the button text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                SetButtonProperties();
                TextColorChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the background color for the control's display region.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the button.")]
        [DisplayName("Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                _buttonColor = value;
                SetButtonProperties();
                ButtonColorChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// A <see cref="ICompatibleTypesFilterProvider"/> implementation.
        /// </summary>
        /// <value>The compatible descriptor filter.</value>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Limits the descriptor editor to descriptors matching MomentaryFunctionDescriptor,
            // the type that ParametersAvailable later requires.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(MomentaryFunctionDescriptor)); }
        }

        private void InitializeSecurityComponents()
        {
            if (_components == null)
            {
                _components = new System.ComponentModel.Container();
            }
            // Owned by _components, so disposing the control disposes the tooltip. ShowAlways
            // keeps it visible even when the form is not active.
            _toolTip = new ToolTip(_components) { ShowAlways = true };
            // Image list index 0 serves as the error image and index 1 as the restricted image.
            _images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
            _images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);
        }

        /// <summary>
        /// Notifies the receiver that the parameters specified by
        /// the polling group are available.
        /// </summary>
        /// <param name="paramDocument">The parameter document that contains the parameters.</param>
        /// <param name="pollingGroup">The polling group that manages notifications related to the parameters in this object's scope.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Enabled is set first so that, if resolution fails below, later CanSetProperties
            // calls treat the missing parameter as an error rather than as design time.
            this._button.Enabled = true;
            // The cast yields null for a descriptor of another type, and this is reported the same
            // way as a missing function.
            _functionDescriptor = paramDocument.FunctionDescriptor(_toolFunctionName.ParameterName) as MomentaryFunctionDescriptor;
            if (_functionDescriptor == null)
            {
                SetInErrorState("The function is not available from the device's application program.");
                return;
            }
            _invokeParameter = paramDocument.FunctionParameter(_toolFunctionName.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name);
            // Each pulse fires at 90% of the device timeout so the function is re-invoked before
            // it expires; a 2 second timeout gives a 1800 ms interval. A zero timeout is raised to
            // 1 ms, the smallest interval Timer.Interval accepts.
            _pulseTimer.Interval = Math.Max(1, (int) ((_functionDescriptor.TimeoutTime * 1000) * 0.9));
            // The interval above was already set even if this check fails, but the timer only
            // starts in GoToFunctionActive.
            if (_invokeParameter == null || _invokeParameter.IsHidden)
            {
                SetInErrorState("The function's invocation parameter is not available from the device's application program.");
                return;
            }
            if (!ParameterIsCompatible)
            {
                SetInErrorState("The function's invocation parameter is not compatible with this component.");
                return;
            }
            // Hands off to SecurityLevelChanged, which decides between the restricted state and
            // attaching the input handlers.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Notifies the receiver that a monitor operation will no longer continue.        
        /// </summary>
        /// <param name="pollingGroup">The polling group that manages notifications related to the parameters in this object's scope.</param>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_invokeParameter != null)
            {
                // Aborting before dropping the reference means no write started by this control is
                // left running against the device.
                _invokeParameter.AbortWriteRequest();
                _invokeParameter = null;
            }
            _button.Enabled = false;
            // Puts the machine back to WaitForUserInvoked, so the next availability starts from
            // idle.
            SetNormalState();
        }

        /// <summary>
        /// Called when the security level has stepped up or stepped down.
        /// </summary>
        /// <param name="pollingGroup">The polling group that manages notifications related to the parameters in this object's scope.</param>        
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Returns early after an error, because SetInErrorState cleared the parameter.
            if (_invokeParameter == null) { return; }
            if (_invokeParameter.IsWriteRestricted)
            {
                SetRestrictedState();
                return;
            }
            SetNormalState();
            // Each handler is detached before it is attached, so repeated security changes never
            // subscribe twice and one click never dispatches two events.
            _button.MouseDown -= _button_MouseDown;
            _button.MouseUp -= _button_MouseUp;
            _button.MouseDown += _button_MouseDown;
            _button.MouseUp += _button_MouseUp;
            _button.KeyDown -= _button_KeyDown;
            _button.KeyUp -= _button_KeyUp;
            _button.KeyDown += _button_KeyDown;
            _button.KeyUp += _button_KeyUp;
            // Re-applies text, colors and image, because the error or restricted state overwrote
            // them.
            SetButtonProperties();            
        }

        /// <summary>
        /// Registers the object to receive parameter polling notifications.
        /// </summary>
        /// <param name="registrationService">The authority that registers control objects.</param>
        /// <param name="pollingGroupProvider">A method that returns a polling group for the requested device.</param>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary>
        /// Removes the object from the authority that provides parameter polling notifications..
        /// </summary>
        /// <param name="registrationService">The authority that provides parameter polling notifications to control objects.</param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        private bool ParameterIsCompatible
        {
            get
            {
                // Only called after _invokeParameter is known to be non-null. The device must
                // accept writes of a Boolean or integer value.
                IDataTypeDescriptor dataTypeDescriptor = _invokeParameter.Descriptor.DataTypeDescriptor;
                return _invokeParameter.IsWriteable &&
                    (dataTypeDescriptor is BooleanDescriptor || dataTypeDescriptor is IntegerDescriptor);
            }
        }

        /// <summary>
        /// Fills the cells for events that a state ignores, such as repeated presses while a write
        /// is pending.
        /// </summary>
        private void NoAction()
        {
        }

        private void InvokeFunction()
        {
            // Stopping first keeps a tick from re-entering while this write is outstanding;
            // GoToFunctionActive restarts it once the write completes.
            _pulseTimer.Stop();
            // If the button is no longer held, nothing is written and the state is left unchanged.
            if (_currentMouseButton != MouseButtons.Left) { return; }
            WriteValue(_functionDescriptor.InvokeValue);
            // The state changes only after WriteValue returns; if WriteValue throws, DispatchEvent
            // resets the machine to idle instead.
            _currentState = State.Invoking;
        }

        private void StopFunction()
        {
            _pulseTimer.Stop();
            // Cancels an invoke write that may still be pending, so the default value is not
            // queued behind it.
            _invokeParameter.AbortWriteRequest();
            WriteValue(_functionDescriptor.DefaultValue);
            _currentState = State.Stopping;
        }

        private void WriteValue(string value)
        {
            try
            {
                // Completion is reported asynchronously through InvokeParameterWriteFinished,
                // which raises the ValueWritten event.
                _invokeParameter.WriteValue(new TextValue(value), InvokeParameterWriteFinished, null);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Error occurred while writing function invoke value for " + _invokeParameter.Name + "\n" + err.ToString());
                // The write is rethrown, so the caller does not set the next state and DispatchEvent
                // returns the machine to idle; no completion callback arrives for it.
                MessageBox.Show(ParentForm, "Another write is pending.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Completing an invoke write starts the pulse, so the timer counts from the last
        /// successful write.
        /// </summary>
        private void GoToFunctionActive() { _currentState = State.FunctionActive; _pulseTimer.Start(); }
        private void GoToInvoking_UserStopped() { _currentState = State.Invoking_UserStopped; }
        private void GoToInvoking() { _currentState = State.Invoking; }
        private void GoToStopping_UserInvoked() { _currentState = State.Stopping_UserInvoked; }
        private void GoToStopping() { _currentState = State.Stopping; }
        private void GoToWaitForUserInvoked() { _currentState = State.WaitForUserInvoked; }

        private void _button_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button drives the machine; right and middle clicks are ignored
            // entirely.
            if (e.Button != MouseButtons.Left) { return;  }
            // Recorded before dispatch because InvokeFunction checks it.
            _currentMouseButton = MouseButtons.Left;
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserInvoke]);
        }

        private void _button_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) { return; }
            // Cleared before dispatch, so a tick racing with this release cannot re-invoke the
            // function.
            _currentMouseButton = MouseButtons.None;
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserStop]);
        }

        private void _button_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Space) { return; }
            // Space is turned into a synthetic left-button press so keyboard use follows the same
            // state machine. Auto-repeated KeyDown events land on NoAction cells in Invoking and
            // FunctionActive.
            _button_MouseDown(sender, new MouseEventArgs(MouseButtons.Left, 1, _button.Left, _button.Top, 0));
        }

        private void _button_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Space) { return; }
            _button_MouseUp(sender, new MouseEventArgs(MouseButtons.Left, 1, _button.Left, _button.Top, 0));
        }

        private void InvokeParameterWriteFinished(bool succeeded)
        {
            // A write can complete after the control is gone; in that case it is ignored.
            if (IsDisposed) { return; }
            if (!succeeded)
            {
                MessageBox.Show(ParentForm, "Value could not be written to the device.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Failure returns straight to idle without dispatching; the timer was already
                // stopped before the write began.
                _currentState = State.WaitForUserInvoked;
                return;
            }
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.ValueWritten]);
        }

        private void _pulseTimer_Tick(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.TimerElapsed]);
        }

        private void DispatchEvent(Action methodDelegate)
        {
            try
            {
                // Any exception from a transition, including the rethrow in WriteValue, is caught
                // here, so no input event escapes with an exception.
                methodDelegate();
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.ToString());
                MessageBox.Show(ParentForm, "An error occurred while executing this function.  See the diagnostic log for more information.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Falling back to idle means the next press starts a fresh invoke.
                _currentState = State.WaitForUserInvoked;
            }
        }

        private void SetNormalState()
        {
            // Resetting the state here also discards any pending transition; callers rely on this
            // after errors and reconnection.
            _currentState = State.WaitForUserInvoked;
            _toolTip.SetToolTip(this._button, string.Empty);
            // Undoes the Flat style that SetInaccessibleState applies.
            _button.FlatStyle = FlatStyle.Standard;
        }

        private void SetInaccessibleState(String buttonText, String toolTipText, String imageKey)
        {
            _button.FlatStyle = FlatStyle.Flat;
            _button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // The key must be ErrorImageKey or RestrictedImageKey, which are always present, so
            // the indexer does not throw.
            _button.Image = _images[imageKey];
            _button.Text = buttonText;
            _button.BackColor = SystemColors.Control;
            _button.ForeColor = SystemColors.ControlText;
            _button.UseVisualStyleBackColor = true;
            _toolTip.SetToolTip(_button, toolTipText);
            // Detaching all four handlers makes the button inert without disabling it;
            // SecurityLevelChanged attaches them again.
            _button.MouseDown -= _button_MouseDown;
            _button.MouseUp -= _button_MouseUp;
            _button.KeyDown -= _button_KeyDown;
            _button.KeyUp -= _button_KeyUp;
        }

        private void SetInErrorState(String error)
        {
            // Clearing the parameter makes CanSetProperties keep reporting an error while the
            // button stays enabled.
            _invokeParameter = null;
            SetInaccessibleState("Error", error, ErrorImageKey);
        }

        private void SetRestrictedState()
        {
            SetInaccessibleState("Not Authorized", "The current security level does not allow access to this function.", RestrictedImageKey);
        }

        private void SetButtonProperties()
        {
            if (!CanSetProperties) { return; }
            // With no text, the image is centered; otherwise it sits to the left of the text,
            // matching ImageBeforeText.
            if (string.IsNullOrEmpty(_buttonText.ToString()))
            {
                _button.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            }
            else
            {
                _button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            }
            _button.Text = _buttonText.ToString();
            _button.BackColor = _buttonColor.DrawingColor;
            _button.ForeColor = _textColor.DrawingColor;
            // ToKnownColor matches only a color that carries a known-color identity; in that case
            // the themed background is turned back on.
            if (_button.BackColor.ToKnownColor() == KnownColor.Control) { _button.UseVisualStyleBackColor = true; }
            SetImage();
        }

        private void SetImage()
        {
            // SetButtonProperties already checked this, but the Image setter calls SetImage
            // directly.
            if (!CanSetProperties) { return; }
            Image buttonImage = null;
            if (_images.ContainsKey(ImageKey))
            {
                buttonImage = _images[ImageKey];
            }
            // Assigning null removes any image the button was showing.
            _button.Image = buttonImage;
        }

        /// <summary>
        ///A <see cref="IServiceProvider"/> implementation.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // Service requests go to the parent container; with no parent that provides services,
            // the result is null.
            var serviceProvider = Parent as IServiceProvider;
            return serviceProvider?.GetService(serviceType);
        }
    }
}
