/*
 * WinForms control wrapping a button that invokes a device function through a parameter document.
 * ParametersAvailable resolves the function descriptor and its invoke parameter from the
 * configured device and parameter name, and puts the control in an error state if either is
 * missing, hidden or not writeable. SecurityLevelChanged then shows the restricted state or
 * subscribes to value updates and the polling group. ValueUpdated enables the button only while
 * the invoke parameter's integer value is zero or below. A click can ask for confirmation and then
 * creates a FunctionWrite whose callbacks re-enable the button. ParametersUnavailable, which
 * Dispose also calls, detaches everything and disables the button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// ICompatibleTypesFilterProvider lets FilteredParameterDescriptorEditor list only
    /// integer-typed descriptors for Function Name; the IServiceProvider members forward to the
    /// parent control.
    /// </summary>
    [Designer(typeof(FunctionButtonDesigner))]
    public class FunctionButton : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate, IServiceProvider, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Each event is raised by its matching property setter after the new value has been
        /// applied.
        /// </summary>
        public event EventHandler ButtonTextChanged;
        public event EventHandler TextColorChanged;
        public event EventHandler ButtonColorChanged;
        public event EventHandler ConfirmationMessageChanged;

        public event EventHandler FontSizeChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;    
        public event EventHandler ImageChanged;

        #region Private Variables

        /// <summary>
        /// Keys into _images: the error and restricted images are added once at construction, and
        /// the user's Image is stored under ImageKey only while it is set.
        /// </summary>
        private const string ImageKey      = "Image";
        private const string ErrorImageKey = "ErrorImage";
        private const string RestrictedImageKey = "RestrictedImage";

        private LocalizedString _buttonText                    = new LocalizedString("Button");
        private LocalizedFunctionConfirmationMessage _confirmationMessage;
        /// <summary>
        /// Uses the same default colours as RunButton, so both controls start with the same look.
        /// </summary>
        private SerializableColor _buttonColor                 = RunButton.BackColorDefault;   
        private SerializableColor _textColor                   = RunButton.ForeColorDefault;
        private IBasicParameter _invokeParameter;
        private Dictionary<string, Image> _images              = new Dictionary<string, Image>();
        private FunctionDescriptor _functionDescriptor;
        private IParameterDocument _parameterDocument;
        /// <summary>
        /// Holds the device and function names; it starts with no device and the null parameter
        /// name until the designer sets them.
        /// </summary>
        private ToolParameterName _toolFunctionName            = new ToolParameterName(null,
                                                                                    ParameterName.NullParameterName);      
        private Button _button;
        private ToolTip _toolTip;
        private IContainer _components;
        #endregion        

        #region Constructors And Destructor

        public FunctionButton()
        {            
            InitializeComponent();

            // _components is still null at this point, so a new Container is created; the tooltip
            // belongs to it and is released when Dispose disposes _components.
            InitializeSecurityComponents();
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard keeps the cleanup from running twice.
            if (!IsDisposed && disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }

                // Detaches from the invoke parameter and clears the document reference, passing
                // the shared null polling-group instance because no real group is known at
                // disposal.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer Components

        /// <summary>
        /// The button starts disabled and fills the control; UseMnemonic false keeps any '&amp;' in
        /// the user's text as a literal character.
        /// </summary>
        private void InitializeComponent()
        {
            _button = new Button();
            SuspendLayout();
            // 
            // _button
            // 
            _button.AutoEllipsis                        = true;
            _button.Dock                                = DockStyle.Fill;
            _button.Enabled                             = false;
            _button.FlatAppearance.BorderColor          = SystemColors.ButtonShadow;
            _button.FlatAppearance.MouseDownBackColor   = SystemColors.Control;
            _button.FlatAppearance.MouseOverBackColor   = SystemColors.Control;
            _button.ImageAlign                          = ContentAlignment.MiddleLeft;
            _button.Location                            = new Point(0, 0);
            _button.Name                                = "_button";
            _button.Size                                = new Size(113, 23);
            _button.TabIndex                            = 0;
            _button.Text                                = "Function";
            _button.TextImageRelation                   = TextImageRelation.ImageBeforeText;
            _button.UseMnemonic                         = false;
            Controls.Add(_button);
            Name                                        = "FunctionButton";
            Size                                        = new Size(113, 23);
            ResumeLayout(false);
        }

        #endregion
        
        #region IParameterDocumentUser Members

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Enabled is set before the checks, so after a failed check the button stays enabled
            // but has no Click handler. CanSetProperties then keeps reporting an error on later
            // property changes because _invokeParameter is null.
            _button.Enabled       = true;            
            // The cast gives null when the descriptor is not a FunctionDescriptor, and that case
            // is handled like a missing function.
            _functionDescriptor   = paramDocument.FunctionDescriptor(_toolFunctionName.ParameterName) as FunctionDescriptor;
            if (_functionDescriptor == null)
            {
                SetInErrorState("The function is not available from the device's application program.");
                return;
            }

            // The invoke parameter is looked up by the function's name together with the invoke
            // descriptor's own name.
            _invokeParameter   = paramDocument.FunctionParameter(_toolFunctionName.ParameterName, 
                                                                            _functionDescriptor.InvokeParameterDescriptor.Name);
            // Stored only after the descriptor is found; _button_Click passes this document to
            // FunctionWrite.
            _parameterDocument = paramDocument;

            // A hidden invoke parameter is treated the same as a missing one.
            if (_invokeParameter == null
                || _invokeParameter.IsHidden)
            {
                SetInErrorState("The function's invocation parameter is not available from the device's application program.");
                return;
            }

            if (!_invokeParameter.IsWriteable)
            {
                SetInErrorState("The function's invocation parameter is not compatible with this component.");
                return;
            }

            // Reuses the security path, which either shows the restricted state or subscribes to
            // updates and joins the polling group.
            SecurityLevelChanged(pollingGroup);
        }       

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Only a resolved parameter is detached; the error paths have already set the field to
            // null before any subscription was made.
            if (_invokeParameter != null)
            {                
                _invokeParameter.ValueUpdated -= ValueUpdated;
                _invokeParameter.RemoveFromPollingGroup(pollingGroup, this);
                _invokeParameter = null;
            }
            _parameterDocument = null;
            // With the button disabled and no parameter, CanSetProperties returns true again, so
            // later appearance edits are applied directly.
            _button.Enabled    = false;

            SetNormalState();
        }

        #endregion

        #region Private Methods

        private bool CanSetProperties
        {
            get
            {
                // This getter has side effects: in the two failing cases it switches the control
                // to its error or restricted look before returning false.
                if (_invokeParameter == null && _button.Enabled)
                {
                    SetInErrorState("This parameter could not be found.");
                    return false;
                }

                // Only read restriction is checked here; SecurityLevelChanged handles write
                // restriction as well.
                if (_invokeParameter != null && _invokeParameter.IsReadRestricted)
                {
                    SetRestrictedState();
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Public Properties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                return _toolFunctionName.DeviceName;
            }
            set
            {
                // The setter does not look up the parameter again; that lookup happens only in
                // ParametersAvailable.
                _toolFunctionName.DeviceName = value;                
                SetButtonProperties();

                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Data")]
        [DisplayName("Function Name")]                
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]      
        [Description("The name of the parameter associated with this component."+
                     " The name is hiearchical and the parts of the name are separated with a period ('.')." + 
                     "  Periods within a name are represented with two periods ('..')."+
                     " Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get
            {
                return _toolFunctionName.ParameterName;
            }
            set
            {
                _toolFunctionName.ParameterName = value;
                SetButtonProperties();

                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance"),
        Description("The font point size for the text on the button."),
        DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            get
            {
                // Reports the current font size in GDI units.
                return new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize);
            }
            set
            {
                // The Font(FontFamily, float) constructor uses regular style, so bold or italic on
                // the previous font is not carried over.
                Font = new System.Drawing.Font(Font.FontFamily, value.AsPoints);
                if (FontSizeChanged != null)
                {                    
                    FontSizeChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The WinForms designer writes FontSize only when it differs from RunButton's default
        /// size.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return  !(new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize).Equals(RunButton.DefaultFontSize));
        }

        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is true.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public Image Image
        {
            get
            {
                Image image;
                if (_images.TryGetValue(ImageKey, out image))
                {
                    return image;
                }

                return null;
            }
            set
            {
                // Removing first means that setting null clears the image and setting a new image
                // replaces the old one without a duplicate-key error.
                if (_images.ContainsKey(ImageKey))
                {
                    _images.Remove(ImageKey);
                }

                if (value != null)
                {
                    _images.Add(ImageKey, value);
                }

                // SetImage can be skipped by CanSetProperties; the image stays stored and
                // SetButtonProperties applies it later.
                SetImage();

                if (ImageChanged != null)
                {
                    ImageChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Text for the button.")]
        [DisplayName("Button Text")]
        public LocalizedString ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = value;
                SetButtonProperties();

                if (ButtonTextChanged != null)
                {
                    ButtonTextChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                SetButtonProperties();

                if (TextColorChanged != null)
                {
                    TextColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the button.")]
        [DisplayName("Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor ButtonColor
        {
            get
            {
                return _buttonColor;
            }
            set
            {
                _buttonColor = value;
                SetButtonProperties();

                if (ButtonColorChanged != null)
                {
                    ButtonColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("The confirmation message to be displayed to the user after pressing the button.")]
        [DisplayName("Confirmation Message")]
        public LocalizedFunctionConfirmationMessage ConfirmationMessage
        {
            get
            {
                return _confirmationMessage;
            }
            set
            {
                // Not applied to the button; the message is read only when the button is clicked.
                _confirmationMessage = value;

                if (ConfirmationMessageChanged != null)
                {
                    ConfirmationMessageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Limits the Function Name editor to integer descriptors, which matches IsFunctionReady
        /// reading the value as an integer.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter => CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(IntegerDescriptor));       

        #endregion

        #region Private Methods

        private void InitializeSecurityComponents()
        {
            if (_components == null)
            {
                _components = new Container();
            }
            _toolTip                    = new ToolTip(_components);
            // ShowAlways lets the tooltip appear even when the form is not the active window.
            _toolTip.ShowAlways         = true;

            // The error and restricted images are taken by position from the shared image list and
            // share one dictionary with the user's image under separate keys.
            _images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
            _images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);
        }

        //Use this method to set the default non-error state of the button.
        private void SetNormalState()
        {
            // Clears only the tooltip and flat style; text, colours and image are restored
            // separately by SetButtonProperties.
            _toolTip.SetToolTip(_button, string.Empty);
            _button.FlatStyle     = FlatStyle.Standard;
        }

        private void SetInaccessibleState(string buttonText, string toolTipText, string imageKey)
        {
            // Gives the flat look with system colours for both inaccessible states; removing the
            // Click handler makes the button do nothing when pressed.
            _button.FlatStyle      = FlatStyle.Flat;
            _button.ImageAlign     = ContentAlignment.MiddleLeft;
            _button.Image          = _images[imageKey];
            _button.Text           = buttonText;
            _button.BackColor      = SystemColors.Control;
            _button.ForeColor      = SystemColors.ControlText;
            _button.UseVisualStyleBackColor = true;
            _toolTip.SetToolTip(_button, toolTipText);
            _button.Click -= _button_Click;
        }

        //Use this method to put the gui in an Error state. This would typically
        //arise when the IBasicParameter's descritor is incompatible, for example.
        private void SetInErrorState(string error)
        {
            // Clearing both fields leaves the control with no function to run, and
            // CanSetProperties keeps reporting the error while the button is enabled.
            _functionDescriptor = null;
            _invokeParameter    = null;
            SetInaccessibleState("Error", error, ErrorImageKey);                        
        }

        //Use this method to put the gui in an restricted state. 
        private void SetRestrictedState()
        {
            SetInaccessibleState("Not Authorized",
                                "The current security level does not allow access to this function.",
                                RestrictedImageKey);
        }

        private void SetButtonProperties()
        {
            if (!CanSetProperties)
            {
                return;
            }

            // With empty text only the image is drawn, so it is centred instead of left-aligned.
            if (LocalizedString.IsNullOrEmpty(_buttonText))
            {
                // No need to try and draw a null or -- string, just display the image.
                _button.ImageAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                _button.ImageAlign = ContentAlignment.MiddleLeft;
            }            

            _button.Text       = _buttonText.ToString();
            _button.BackColor  = _buttonColor.DrawingColor;
            _button.ForeColor  = _textColor.DrawingColor;

            // ToKnownColor gives 0 for colours that are not named, so only the named system
            // Control colour matches; a custom RGB value of the same grey does not switch to
            // visual styles.
            if (_button.BackColor.ToKnownColor() == SystemColors.Control.ToKnownColor())
            {
                _button.UseVisualStyleBackColor = true;
            }

            SetImage();
        }

        private void SetImage()
        {
            if (!CanSetProperties)
            {
                return;
            }

            // With no user image the button's image is set to null, which also removes an error or
            // restricted image left from an earlier state.
            Image image = null;
            if (_images.ContainsKey(ImageKey))
            {
                image = _images[ImageKey];
            }

            _button.Image = image;
        }
        #endregion
        #region Overrides

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        #endregion

        #region Event Handling

        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates that arrive after the parameter has been dropped are ignored.
            if (_invokeParameter == null)
            {
                return;
            }

            // The parameter is not cleared here, so a later update that carries a value restores
            // the normal state.
            if (!_invokeParameter.IsValued)
            {
                SetInaccessibleState("Error", "Value Unavailable", ErrorImageKey);
                return;
            }

            SetNormalState();
            // Removing before adding attaches the handler exactly once, whatever state the control
            // was in before.
            _button.Click -= _button_Click;
            _button.Click += _button_Click;
            SetButtonProperties();
            _button.Enabled = IsFunctionReady();
        }

        private bool IsFunctionReady()
        {
            // The button is ready when the value is zero or below: "0" or "-1" enables it and "1"
            // disables it.
            return _invokeParameter.TextValue.AsInt() <= 0;
        }

        #endregion         

        #region Function Button Execution

        private void _button_Click(object sender, EventArgs e)
        {
            // Disabled at once so that a second click cannot start another write while the
            // confirmation or the write is pending.
            _button.Enabled = false;
            // Confirmation is asked only when the descriptor requires it, and No is the default
            // button.
            if(_functionDescriptor.RequiresConfirmation)
            {
                string confirmationText = LocalizedFunctionConfirmationMessage.Get(_confirmationMessage, _functionDescriptor).ToString();
                if (MessageBox.Show(ParentForm,
                                    confirmationText,
                                    _buttonText.ToString(),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    // Declining re-enables the button through the same path as a finished write.
                    WriteFinished();
                    return;
                }
            }            
            // The instance is not kept, so re-enabling the button depends on FunctionWrite calling
            // one of the two callbacks passed here.
            new FunctionWrite(_functionDescriptor,
                              null,
                              WriteFinished,
                              WriteFailed,
                              _parameterDocument,
                              this,
                              null);
        }

        private void WriteFinished()
        {
            // If the parameters became unavailable during the write, the button stays disabled.
            if (_invokeParameter == null)
            {
                return;
            }

            _button.Enabled = true;
        }

        private void WriteFailed(string error)
        {
            // The error is shown before the check, so the user sees the failure even when the
            // parameters are already gone.
            MessageBox.Show(ParentForm,
                            error,
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            if (_invokeParameter == null)
            {
                return;
            }
            _button.Enabled = true;
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// Called from ParametersAvailable and again whenever the security level changes, so every
        /// step must tolerate being repeated.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_invokeParameter == null)
            {
                return;
            }

            // Either kind of restriction leaves the polling group, so no value update can
            // re-enable the button while access is restricted.
            if (_invokeParameter.IsReadRestricted ||
                _invokeParameter.IsWriteRestricted)
            {                
                SetRestrictedState();                
                _invokeParameter.ValueUpdated -= ValueUpdated;
                _invokeParameter.RemoveFromPollingGroup(pollingGroup, this);
                return;
            }

            SetNormalState();
            // Each remove-then-add pair keeps exactly one subscription when this method runs
            // repeatedly.
            _button.Click  -= _button_Click;
            _button.Click  += _button_Click;
            _invokeParameter.ValueUpdated -= ValueUpdated;
            _invokeParameter.ValueUpdated += ValueUpdated;
            // From here on, ValueUpdated drives the button's enabled state.
            _invokeParameter.AddToPollingGroup(pollingGroup, this);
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

        /// <summary>
        /// Returns null when the parent is not a service provider; otherwise the request is passed
        /// to the parent unchanged.
        /// </summary>
        public object GetService(Type serviceType)
        {
            var provider = Parent as IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(serviceType);
        }
    }
}
