/*
 * Presents one boolean device parameter as a two-state toggle button and mirrors every edited
 * setting into a ToggleButtonDescriptor. The hosting data layer calls ParametersAvailable,
 * SecurityLevelChanged and ParametersUnavailable to attach or detach the parameter, and
 * ValueUpdated turns each reading into the Value, ButtonText, CurrentImage and colour properties a
 * view binds to. A user click goes through the Value setter, which writes to the parameter,
 * disables the button and waits for WriteFinished. The shared _images dictionary and the
 * _isSelectionAvailable flag decide what is shown and whether clicks are accepted.
 * CanSetProperties also switches the button into its error or restricted look.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Two kinds of notification are used: the display-only properties raise PropertyChanged, while
    /// most designer-editable properties raise their own XxxChanged event, and FontSize raises
    /// both.
    /// </summary>
    [Designer(typeof(ToggleButtonDesigner))]
    internal class WinFormsToggleButtonViewModel : INotifyPropertyChanged, DataAccess.IParameterDocumentUser,
        DataAccess.IParameterDocumentUserRegistryUser, DataAccess.IDeviceAssociate, IServiceProvider,
        ICompatibleTypesFilterProvider, IDisposable
    {
        /// <summary>
        /// Keys into _images. The True and False entries hold the user's images and can be absent,
        /// while the Error and Restricted entries are added at construction so that SetInErrorState
        /// can index them directly.
        /// </summary>
        private const string TrueImageKey = "TrueImage";
        private const string FalseImageKey = "FalseImage";
        private const string ErrorImageKey = "ErrorImage";
        private const string RestrictedImageKey = "RestrictedImage";
        private readonly ToggleButtonDescriptor _descriptor;
        private readonly BindingCollection _bindings;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// The Error and Restricted keys are present from construction onward in the
        /// descriptor-based constructor. The True and False keys exist only while a non-null image
        /// is assigned.
        /// </summary>
        private readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();
        private bool _isEnabled;
        /// <summary>
        /// Stores the pressed state, not the parameter value: with ReverseLogic on, it holds the
        /// parameter value inverted, and IsValueTrue inverts it back.
        /// </summary>
        private bool _value;
        /// <summary>
        /// Gates the Value setter. It is set only in ValueUpdated, from the parameter's read and
        /// write restrictions, and cleared by every error state and by ParametersUnavailable.
        /// </summary>
        private bool _isSelectionAvailable;
        private bool _toolTipEnabled;
        /// <summary>
        /// Set first in Dispose so that write callbacks arriving afterwards, and the
        /// ParametersUnavailable call made there, leave the display state alone.
        /// </summary>
        private bool _disposed;
        private string _currentToolTipText;
        private Localize.LocalizedString _buttonText;
        private ColorRepresentations.SerializableColor _currentTextColor;
        private ColorRepresentations.SerializableColor _currentButtonColor;
        private Image _currentImage;
        private DataAccess.IBasicParameter _parameter;
        private DataAccess.IParameterDocument _parameterDocument;
        private Size _size;
        private Point _location;
        private int _height;
        private int _width;
        private int _top;
        private int _left;
        private Sid.Descriptors.ParameterName _parameterName;
        private DataAccess.DeviceName _deviceName;
        private Localize.LocalizedString _trueText;
        private Localize.LocalizedString _falseText;
        private ColorRepresentations.SerializableColor _trueTextColor;
        private ColorRepresentations.SerializableColor _falseTextColor;
        private ColorRepresentations.SerializableColor _trueButtonColor;
        private ColorRepresentations.SerializableColor _falseButtonColor;
        private Fonts.SerializableFontSize _fontSize;
        private bool _reverseLogic;
        private bool _updateContinuously;

        public event EventHandler TrueTextChanged;
        public event EventHandler FalseTextChanged;
        public event EventHandler TrueTextColorChanged;
        public event EventHandler FalseTextColorChanged;
        public event EventHandler TrueButtonColorChanged;
        public event EventHandler FalseButtonColorChanged;
        public event EventHandler FontSizeChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler TrueImageChanged;
        public event EventHandler FalseImageChanged;
        public event EventHandler ReverseLogicChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;
        public event EventHandler HeightChanged;
        public event EventHandler WidthChanged;
        public event EventHandler TopChanged;
        public event EventHandler LeftChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fills the image dictionary, the fields and the displayed state from the descriptor in a
        /// fixed order. In design mode it also builds the bindings and starts disabled.
        /// </summary>
        public WinFormsToggleButtonViewModel(ToggleButtonDescriptor descriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            _descriptor = descriptor;
            _serviceProvider = serviceProvider;
            _userInteraction = (IUserInteraction)_serviceProvider.GetService(typeof(IUserInteraction));
            // Must run before SetButtonProperties, because CanSetProperties may call
            // SetInErrorState, which indexes _images[ErrorImageKey] and would throw if the entry
            // were missing.
            InitializeSecurityComponents();

            if (isInDesignMode)
            {
                // The list mixes property names with the two image keys, TrueImageKey and
                // FalseImageKey, which are not property names.
                _bindings = new BindingCollection(
                    _descriptor, this,
                    new[]
                    {
                        nameof(Location), nameof(Size), nameof(ParameterName), nameof(DeviceName),
                        nameof(TrueText), nameof(FalseText),
                        nameof(TrueTextColor), nameof(FalseTextColor), nameof(TrueButtonColor), nameof(FalseButtonColor),
                        nameof(FontSize), TrueImageKey, FalseImageKey,
                        nameof(ReverseLogic), nameof(UpdateContinuously)
                    }
                );

                // With IsEnabled false, CanSetProperties does not report a missing parameter as an
                // error. The designer therefore shows the configured true/false appearance without
                // any device connection.
                IsEnabled = false;
            }

            // Fields are filled directly rather than through the setters. This writes nothing back
            // to the descriptor, and the TrueText, colour and image settings are in place before
            // SetButtonProperties reads them.
            SetInitialValues();
            InitializeImageList();
            SetButtonProperties();
        }

        /// <summary>
        /// Leaves _descriptor, _serviceProvider and the status images unset. Nothing in this class
        /// supplies them afterwards.
        /// </summary>
        public WinFormsToggleButtonViewModel()
        {
        }

        public void Dispose()
        {
            _disposed = true;

            if (_bindings != null)
                _bindings.Dispose();
            // Passing the shared null polling group lets ParametersUnavailable unsubscribe from
            // and release the current parameter. Because _disposed is already true, it skips the
            // UI reset.
            ParametersUnavailable(DataAccess.NullParameterPollingGroup.Singleton);
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                _isEnabled = value;
                SignalPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Setting Value is a user edit that is sent to the device. Readings from the device go
        /// through SetValue instead, so they do not trigger a write.
        /// </summary>
        public bool Value
        {
            get { return _value; }
            set
            {
                // Ignores clicks while no writable, readable value has been received, and also
                // ignores them after any error state.
                if (!_isSelectionAvailable)
                    return;

                _value = value;
                // The button stays disabled until WriteFinished reports back.
                IsEnabled = false;

                try
                {
                    // Writes the parameter-level value, not the pressed state. For example, with
                    // ReverseLogic on, setting Value to true makes IsValueTrue false, so the text
                    // "False" is written.
                    _parameter.WriteValue(new Sid.TextValue(IsValueTrue.ToString(), System.Globalization.CultureInfo.CurrentCulture), WriteFinished, null);

                    SetButtonProperties();

                    SignalPropertyChanged(() => Value);
                }
                catch (Exception e)
                {
                    // A synchronous failure re-enables the button at once, because WriteFinished
                    // will not arrive for this attempt. _value keeps the new state until the next
                    // reading.
                    _userInteraction.InformUser("Edit failed", e.Message);
                    IsEnabled = true;
                }
            }
        }
        public Image CurrentImage
        {
            get { return _currentImage; }
            private set
            {
                _currentImage = value;
                SignalPropertyChanged(() => CurrentImage);
            }
        }

        public Localize.LocalizedString ButtonText
        {
            get { return _buttonText; }
            private set
            {
                _buttonText = value;
                SignalPropertyChanged(() => ButtonText);
            }
        }

        public string CurrentToolTipText
        {
            get { return _currentToolTipText; }
            private set
            {
                _currentToolTipText = value;
                SignalPropertyChanged(() => CurrentToolTipText);
            }
        }

        public bool ToolTipEnabled
        {
            get
            {
                return _toolTipEnabled;
            }
            set
            {
                _toolTipEnabled = value;
                SignalPropertyChanged(() => ToolTipEnabled);
            }
        }
        public ColorRepresentations.SerializableColor CurrentTextColor
        {
            get { return _currentTextColor; }
            private set
            {
                _currentTextColor = value;
                SignalPropertyChanged(() => CurrentTextColor);
            }
        }

        public ColorRepresentations.SerializableColor CurrentButtonColor
        {
            get { return _currentButtonColor; }
            private set
            {
                _currentButtonColor = value;
                SignalPropertyChanged(() => CurrentButtonColor);
            }
        }

        public Size Size
        {
            get { return _size; }
            set
            {
                // Updates the descriptor and the local copy together, so the saved layout follows
                // the control.
                _descriptor.Size = _size = value;
                SignalPropertyChanged(() => Size);
            }
        }

        public Point Location
        {
            get { return _location; }
            set
            {
                _descriptor.Location = _location = value;
                SignalPropertyChanged(() => Location);
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                // Size is a struct, so it is read, changed and assigned back. Changing the
                // returned copy alone would not reach the descriptor. Only the descriptor's Size
                // changes here; _size does not.
                var size = _descriptor.Size;
                size.Height = value;
                _descriptor.Size = size;
                SignalPropertyChanged(() => Height);
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                var size = _descriptor.Size;
                size.Width = value;
                _descriptor.Size = size;
                SignalPropertyChanged(() => Width);
            }
        }

        public int Top
        {
            get { return _top; }
            set
            {
                _top = value;
                // Same copy, change and reassign pattern as Height, applied to the descriptor's
                // Point.
                var point = _descriptor.Location;
                point.Y = value;
                _descriptor.Location = point;
                SignalPropertyChanged(() => Top);
            }
        }

        public int Left
        {
            get { return _left; }
            set
            {
                _left = value;
                var point = _descriptor.Location;
                point.X = value;
                _descriptor.Location = point;
                SignalPropertyChanged(() => Left);
            }
        }

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DataAccess.DeviceNameEditor), typeof(UITypeEditor))]
        public DataAccess.DeviceName DeviceName
        {
            get { return _deviceName; }
            set
            {
                // Stored in both places but raises only DeviceNameChanged, not PropertyChanged.
                _descriptor.DeviceName = _deviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter associated with this component. " +
                     "The name is hiearchical and the parts of the name are separated with a period ('.').  " +
                     "Periods within a name are represented with two periods ('..'). " +
                     "Parameter names are defined by the device application.")]
        public Sid.Descriptors.ParameterName ParameterName
        {
            get { return _parameterName; }
            set
            {
                _descriptor.ParameterName = _parameterName = value;
                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public Fonts.SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                _descriptor.FontSize = _fontSize = value;
                SignalPropertyChanged(() => FontSize);
                FontSizeChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is true.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [DisplayName("True Image")]
        public Image TrueImage
        {
            get
            {
                Image image;
                _images.TryGetValue(TrueImageKey, out image);
                return image;
            }
            set
            {
                // Remove any existing image
                if (_images.ContainsKey(TrueImageKey))
                {
                    _images.Remove(TrueImageKey);
                }

                // Add the new one if it isn't null
                if (value != null)
                {
                    // Dictionary.Add throws on a duplicate key, which the removal above prevents.
                    // A null value leaves the key absent, so the getter returns null and SetImage
                    // shows no image for this state.
                    _images.Add(TrueImageKey, value);
                }

                _descriptor.TrueImage = value;

                // Redraws at once in case the button is currently showing this state's image.
                SetImage();

                if (TrueImageChanged != null)
                {
                    TrueImageChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Text for the button when the underlying value is true.")]
        [DisplayName("True Text")]
        public Localize.LocalizedString TrueText
        {
            get { return _trueText; }
            set
            {
                _descriptor.TrueText = _trueText = value;
                SetButtonProperties();

                if (TrueTextChanged != null)
                {
                    TrueTextChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button text when the underlying value is true.")]
        [DisplayName("True Text Color")]
        [ColorRepresentations.SystemColorName(KnownColor.ControlText)]
        public ColorRepresentations.SerializableColor TrueTextColor
        {
            get
            {
                // An unset colour reads as the RunButton default, so SetButtonProperties always
                // receives a colour here even when the descriptor holds null.
                return (_trueTextColor != null) ? _trueTextColor : RunButton.ForeColorDefault;
            }
            set
            {
                _descriptor.TrueTextColor = _trueTextColor = value;
                SetButtonProperties();

                if (TrueTextColorChanged != null)
                {
                    TrueTextColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button when the underlying value is true.")]
        [DisplayName("True Button Color")]
        [ColorRepresentations.SystemColorName(KnownColor.Control)]
        public ColorRepresentations.SerializableColor TrueButtonColor
        {
            get
            {
                return (_trueButtonColor != null) ? _trueButtonColor : RunButton.BackColorDefault;
            }
            set
            {
                _descriptor.TrueButtonColor = _trueButtonColor = value;
                SetButtonProperties();

                if (TrueButtonColorChanged != null)
                {
                    TrueButtonColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is false.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [DisplayName("False Image")]
        public Image FalseImage
        {
            get
            {
                Image image;
                _images.TryGetValue(FalseImageKey, out image);
                return image;
            }
            set
            {
                // Remove any existing image
                if (_images.ContainsKey(FalseImageKey))
                {
                    _images.Remove(FalseImageKey);
                }

                // Add the new one if it isn't null
                if (value != null)
                {
                    _images.Add(FalseImageKey, value);
                }

                _descriptor.FalseImage = value;

                SetImage();

                if (FalseImageChanged != null)
                {
                    FalseImageChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Text for the button when the underlying value is false.")]
        [DisplayName("False Text")]
        public Localize.LocalizedString FalseText
        {
            get { return _falseText; }
            set
            {
                _descriptor.FalseText = _falseText = value;
                SetButtonProperties();

                if (FalseTextChanged != null)
                {
                    FalseTextChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button text when the underlying value is false.")]
        [DisplayName("False Text Color")]
        [ColorRepresentations.SystemColorName(KnownColor.ControlText)]
        public ColorRepresentations.SerializableColor FalseTextColor
        {
            get
            {
                return (_falseTextColor != null) ? _falseTextColor : RunButton.ForeColorDefault;
            }
            set
            {
                _descriptor.FalseTextColor = _falseTextColor = value;
                SetButtonProperties();

                if (FalseTextColorChanged != null)
                {
                    FalseTextColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button when the underlying value is false.")]
        [DisplayName("False Button Color")]
        [ColorRepresentations.SystemColorName(KnownColor.Control)]
        public ColorRepresentations.SerializableColor FalseButtonColor
        {
            get
            {
                return (_falseButtonColor != null) ? _falseButtonColor : RunButton.BackColorDefault;
            }
            set
            {
                _descriptor.FalseButtonColor = _falseButtonColor = value;
                SetButtonProperties();

                if (FalseButtonColorChanged != null)
                {
                    FalseButtonColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        [Description("If set to True, pressed means false and normal means true.")]
        [DefaultValue(false)]
        [DisplayName("Reverse Logic")]
        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set
            {
                // Compares against the descriptor rather than _reverseLogic, so assigning the
                // saved value again does nothing.
                if (value == _descriptor.ReverseLogic)
                    return;

                _descriptor.ReverseLogic = _reverseLogic = value;
                if (_parameter != null)
                {
                    // Asks the parameter to refresh itself, so the next reading passes through
                    // SetValue and is inverted by the new setting.
                    _parameter.UpdateValue();
                }
                else
                {
                    // The Value setter returns early unless selection is available. The following
                    // SetButtonProperties call redraws using the new setting either way.
                    Value = !(IsValueTrue);
                    SetButtonProperties();
                }

                if (ReverseLogicChanged != null)
                {
                    ReverseLogicChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [DefaultValue(false)]
        [DisplayName("Update Continuously")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _descriptor.UpdateContinuously = _updateContinuously = value;
                if (UpdateContinuouslyChanged != null)
                {
                    UpdateContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        [Browsable(false)]
        public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Limits the parameter editor to parameters whose data type is boolean, the same type
            // ParameterIsCompatible checks at run time.
            get
            {
                return CompatibleParameterDescriptorsProvider
                    .FilterOnDataTypeDescriptor(typeof(Sid.Descriptors.BooleanDescriptor));
            }
        }

        /// <summary>
        /// Maps the pressed state back to the parameter's logical value. For example, ReverseLogic
        /// true with Value false gives true, so the True text, colours and image are shown.
        /// </summary>
        public bool IsValueTrue
        {
            get { return ReverseLogic ? !Value : Value; }
        }

        /// <summary>
        /// This getter has side effects. On returning false it has already switched the button into
        /// the error or read-restricted look, and callers simply stop.
        /// </summary>
        public bool CanSetProperties
        {
            get
            {
                // Only an enabled button reports a missing parameter. Before any parameter has
                // been offered, as in design mode or after ParametersUnavailable, the normal
                // appearance is drawn instead.
                if (_parameter == null && IsEnabled)
                {
                    SetInErrorState("Error", "This parameter could not be found.", ErrorImageKey);
                    return false;
                }

                if (_parameter != null && _parameter.IsReadRestricted)
                {
                    SetReadRestrictedState();
                    return false;
                }

                return true;
            }
        }

        private bool ParameterIsCompatible
        {
            get
            {
                // Dereferences _parameter without a check, so callers must test for null first, as
                // ParametersAvailable does.
                return _parameter.Descriptor.DataTypeDescriptor is Sid.Descriptors.BooleanDescriptor &&
                       _parameter.IsWriteable;
            }
        }

        /// <summary>
        /// Called by the data layer when a parameter document is ready. It looks up the parameter
        /// by the descriptor's name and rejects missing, hidden or unsuitable parameters before
        /// subscribing.
        /// </summary>
        public void ParametersAvailable(DataAccess.IParameterDocument paramDocument, DataAccess.IParameterPollingGroup pollingGroup)
        {
            // Enabled first, so that later calls to CanSetProperties treat a missing parameter as
            // an error rather than as design-time state.
            IsEnabled = true;
            _parameterDocument = paramDocument;

            _parameter = paramDocument.Parameter(_descriptor.ParameterName);

            if (_parameter == null || _parameter.IsHidden)
            {
                // Hidden parameters are handled like missing ones, so the button never reveals
                // them.
                ParameterAcquisitionFailed("The parameter is not available from the device's application program.");
                return;
            }

            if (!ParameterIsCompatible)
            {
                ParameterAcquisitionFailed("The parameter is not compatible with this component.");
                return;
            }

            if (!_parameter.IsWriteable)
            {
                ParameterAcquisitionFailed("This parameter is read-only.");
                return;
            }

            // Subscription is delegated so that the same code path also handles a later change of
            // security level.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Dropping the reference makes later calls to SecurityLevelChanged and ValueUpdated return
        /// early, and keeps CanSetProperties in the error branch.
        /// </summary>
        private void ParameterAcquisitionFailed(string error)
        {
            _parameter = null;
            SetInErrorState("Error", error, ErrorImageKey);
        }

        /// <summary>
        /// Undoes the subscription and polling made by SecurityLevelChanged and resets the look. It
        /// is also called from Dispose, where the reset is skipped.
        /// </summary>
        public void ParametersUnavailable(DataAccess.IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            if (!_disposed)
            {
                _isSelectionAvailable = false;
                IsEnabled = false;
                SetNormalState();
            }
        }

        /// <summary>
        /// Re-evaluates read access each time. A restricted parameter is unsubscribed and removed
        /// from polling, while a readable one is subscribed again and either polled or read once.
        /// </summary>
        public void SecurityLevelChanged(DataAccess.IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
                return;

            if (_parameter.IsReadRestricted)
            {
                SetReadRestrictedState();
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                return;
            }

            SetNormalState();
            // Removing the handler before adding it prevents a second subscription when this
            // method runs again for the same parameter.
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.ValueUpdated += ValueUpdated;
            // Continuous updates rely on the polling group for repeated readings. Otherwise a
            // single UpdateValue call fetches the current value.
            if (UpdateContinuously)
            {
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }
        }

        public void Register(DataAccess.ParameterDocumentUserRegistry registrationService,
                             DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(DataAccess.ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        /// <summary>
        /// Handles each reading from the parameter and on every valued reading recomputes whether
        /// clicks are allowed.
        /// </summary>
        private void ValueUpdated(DataAccess.IUpdateValue parameter)
        {
            // Readings are ignored during a write, so an older value does not overwrite the state
            // the user just chose.
            if (_parameter == null || _parameter.IsWriting)
            {
                return;
            }

            if (!_parameter.IsValued)
            {
                SetInErrorState("Error", "Value Unavailable", ErrorImageKey);
                return;
            }

            _isSelectionAvailable = !_parameter.IsReadRestricted && !_parameter.IsWriteRestricted;
            // For example, a reading of true with ReverseLogic on stores false in _value;
            // IsValueTrue then gives true again, so the True appearance is shown.
            SetValue(_parameter.TextValue.AsBoolean());
            SetNormalState();
        }

        private void SetValue(bool value)
        {
            _value = ReverseLogic ? !value : value;
            SignalPropertyChanged(() => Value);
        }

        /// <summary>
        /// Clears the tooltip that any error state set, then redraws from IsValueTrue. If
        /// CanSetProperties fails, the error look is kept.
        /// </summary>
        private void SetNormalState()
        {
            ToolTipEnabled = false;
            CurrentToolTipText = string.Empty;
            SetButtonProperties();
        }

        private void SetReadRestrictedState()
        {
            SetInErrorState("Not Authorized",
                            "The current security level does not allow read access to this value.",
                            RestrictedImageKey);
        }

        /// <summary>
        /// Changes only the text, tooltip and image, so the colours from the last normal state stay
        /// as they were. It also blocks clicks until a later ValueUpdated allows them again.
        /// </summary>
        private void SetInErrorState(string buttonText, string tooltipText, string imageKey)
        {
            ButtonText = new Localize.LocalizedString(buttonText);
            _isSelectionAvailable = false;
            CurrentToolTipText = tooltipText;
            // Throws KeyNotFoundException if the key is missing, which is why the status images
            // are added first in the constructor.
            CurrentImage = _images[imageKey];
        }

        private void InitializeSecurityComponents()
        {
            _images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
            _images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);
        }

        /// <summary>
        /// Picks the True or False text and colours by IsValueTrue, then the matching image. Both
        /// steps re-check CanSetProperties, so the error look is never overwritten.
        /// </summary>
        private void SetButtonProperties()
        {
            if (!CanSetProperties)
                return;

            if (IsValueTrue)
            {
                ButtonText = (TrueText != null) ? TrueText : null;
                CurrentTextColor = TrueTextColor;
                CurrentButtonColor = TrueButtonColor;
            }
            else
            {
                ButtonText = (FalseText != null) ? FalseText : null;
                CurrentTextColor = FalseTextColor;
                CurrentButtonColor = FalseButtonColor;
            }

            SetImage();
        }

        private void SetImage()
        {
            if (!CanSetProperties)
                return;

            Image image = null;
            if (IsValueTrue)
            {
                if (_images.ContainsKey(TrueImageKey))
                {
                    image = _images[TrueImageKey];
                }
            }
            else if (_images.ContainsKey(FalseImageKey))
            {
                image = _images[FalseImageKey];
            }

            // A missing image for the current state gives null, so the button shows no image
            // rather than the other state's image.
            CurrentImage = image;
        }

        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            // The ?. skips Notify when no handler is attached to PropertyChanged.
            PropertyChanged?.Notify(property);
        }

        /// <summary>
        /// Completion callback passed to WriteValue. It re-enables the button unless the object has
        /// been disposed in the meantime.
        /// </summary>
        private void WriteFinished(bool succeeded)
        {
            if (_disposed)
            {
                return;
            }

            IsEnabled = true;
            if (!succeeded)
            {
                // After a failed write, the parameter is read back through ValueUpdated, so the
                // button returns to the device's actual value.
                ValueUpdated(_parameter);
            }
        }

        /// <summary>
        /// Runs after InitializeSecurityComponents. The True and False keys are not yet present, so
        /// Add cannot collide, and null images are left out to keep the absent-key rule.
        /// </summary>
        private void InitializeImageList()
        {
            if (_descriptor.TrueImage != null)
            {
                _images.Add(TrueImageKey, _descriptor.TrueImage);
            }

            if (_descriptor.FalseImage != null)
            {
                _images.Add(FalseImageKey, _descriptor.FalseImage);
            }
        }

        public object GetService(Type serviceType)
        {
            // Forwards to the provider given at construction, so designer editors opened on this
            // object can reach the host's services.
            return _serviceProvider.GetService(serviceType);
        }

        internal void SignalLocationChanged(UserControl sender, EventArgs e)
        {
            // Goes through the Location setter to update the descriptor. The three events pass the
            // control, not this object, as sender.
            Location = sender.Location;
            if (LocationChanged != null)
            {
                LocationChanged(sender, e);
            }
            if (TopChanged != null)
            {
                TopChanged(sender, e);
            }
            if (LeftChanged != null)
            {
                LeftChanged(sender, e);
            }
        }

        internal void SignalSizeChanged(UserControl sender, EventArgs e)
        {
            // Same pattern as SignalLocationChanged: the Size setter saves to the descriptor, and
            // the control is passed as sender to all three events.
            Size = sender.Size;
            if (SizeChanged != null)
            {
                SizeChanged(sender, e);
            }
            if (HeightChanged != null)
            {
                HeightChanged(sender, e);
            }
            if (WidthChanged != null)
            {
                WidthChanged(sender, e);
            }
        }

        private void SetInitialValues()
        {
            _location = _descriptor.Location;
            _size = _descriptor.Size;
            _parameterName = _descriptor.ParameterName;
            _deviceName = _descriptor.DeviceName;
            _trueText = _descriptor.TrueText;
            _falseText = _descriptor.FalseText;
            _trueTextColor = _descriptor.TrueTextColor;
            _falseTextColor = _descriptor.FalseTextColor;
            _trueButtonColor = _descriptor.TrueButtonColor;
            _falseButtonColor = _descriptor.FalseButtonColor;
            _fontSize = _descriptor.FontSize;
            _reverseLogic = _descriptor.ReverseLogic;
            _updateContinuously = _descriptor.UpdateContinuously;
        }
    }
}
