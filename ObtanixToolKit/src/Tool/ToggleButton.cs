/*
 * Hosts a WinForms check box drawn as a push button and keeps it in step with a
 * WinFormsToggleButtonViewModel. The designer-facing properties only forward to the view model,
 * and the control stores none of their values itself. Changes come back through the view model's
 * PropertyChanged event, which updates the check box's text, colors, image, font, tooltip, enabled
 * state and checked state. A click writes the new checked state to the view model. In design mode,
 * moving or resizing the control is reported to the view model, and the view model passed in is
 * unsubscribed and disposed along with the control.
 */
using System;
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

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(ToggleButtonDesigner))]
    internal class ToggleButton : UserControl, IServiceProvider, ICompatibleTypesFilterProvider, IDeviceAssociate, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// Reference point for ShouldSerializeFontSize: a default-constructed size, shared by all
        /// instances.
        /// </summary>
        private static readonly SerializableFontSize DefaultFontSize = new SerializableFontSize();

        /// <summary>
        /// Source and sink for every displayed property and state. It is set only by the view-model
        /// constructor, so a control built with the parameterless constructor has none.
        /// </summary>
        private readonly WinFormsToggleButtonViewModel _toggleButtonViewModel;

        /// <summary>
        /// Container that owns the tooltip, so disposing it in Dispose also releases the tooltip.
        /// </summary>
        private IContainer _components;
        private ToolTip _toolTip;
        private CheckBox _checkBox;

        /// <summary>
        /// Used alone, this builds the child check box and tooltip but binds no view model.
        /// </summary>
        public ToggleButton()
        {
            InitializeComponent();
            InitializeSecurityComponents();
        }

        /// <summary>
        /// Chaining to this() first creates _checkBox and _toolTip, which SetInitialValues and the
        /// change handler both write to.
        /// </summary>
        public ToggleButton(WinFormsToggleButtonViewModel toggleButtonViewModel)
            : this()
        {
            _toggleButtonViewModel = toggleButtonViewModel;
            // Current values are pulled once here because changes made before the subscription
            // below raise no event that this control receives.
            SetInitialValues();
            _toggleButtonViewModel.PropertyChanged += ToggleButtonViewModelPropertyChanged;
        }

        /// <summary>
        /// Copies the view model's current state onto the control and check box, using the same
        /// conversions as the matching cases in ToggleButtonViewModelPropertyChanged. Enabled
        /// state, checked state and tooltip text are not copied here; they wait for their change
        /// events.
        /// </summary>
        private void SetInitialValues()
        {
            SetImageAlignment();
            Location = _toggleButtonViewModel.Location;
            Size = _toggleButtonViewModel.Size;
            // Only the family of the existing font is kept, and the size comes from the view model
            // in points: AsPoints 12 gives a 12 pt font.
            _checkBox.Font = new Font(_checkBox.Font.FontFamily, _toggleButtonViewModel.FontSize.AsPoints);
            _checkBox.Text = _toggleButtonViewModel.ButtonText == null ? null : _toggleButtonViewModel.ButtonText.ToString();
            _checkBox.ForeColor = _toggleButtonViewModel.CurrentTextColor.DrawingColor;
            _checkBox.BackColor = _toggleButtonViewModel.CurrentButtonColor.DrawingColor;
            _checkBox.Image = _toggleButtonViewModel.CurrentImage;
            // Must run after BackColor is assigned, because it inspects that color.
            VerifyButtonColor();
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a repeated Dispose from unsubscribing and disposing the
            // view model a second time; managed cleanup is skipped when disposing is false.
            if (!IsDisposed && disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }

                // Unsubscribing before disposing the view model keeps any event it raises while
                // being disposed from reaching this control.
                _toggleButtonViewModel.PropertyChanged -= ToggleButtonViewModelPropertyChanged;
                _toggleButtonViewModel.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the single child check box, docked to fill the control. Button appearance makes
        /// it look like a push button that stays pressed while checked. It starts disabled until
        /// the view model reports IsEnabled, and UseMnemonic is off so an ampersand in the caption
        /// is shown as is rather than taken as an access key.
        /// </summary>
        private void InitializeComponent()
        {
            _checkBox = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            // _checkBox
            _checkBox.Appearance = System.Windows.Forms.Appearance.Button;
            _checkBox.AutoEllipsis = true;
            _checkBox.Dock = System.Windows.Forms.DockStyle.Fill;
            _checkBox.Enabled = false;
            _checkBox.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
            _checkBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            _checkBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            _checkBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            _checkBox.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _checkBox.Location = new System.Drawing.Point(0, 0);
            _checkBox.Name = "_checkBox";
            _checkBox.Size = new System.Drawing.Size(113, 23);
            _checkBox.TabIndex = 0;
            _checkBox.Text = "Toggle";
            _checkBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _checkBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            _checkBox.UseMnemonic = false;
            _checkBox.Click += new System.EventHandler(_checkBox_Click);
            // ToggleButton
            Controls.Add(_checkBox);
            Name = "ToggleButton";
            Size = new System.Drawing.Size(113, 23);
            ResumeLayout(false);
        }
        #region Properties

        /// <summary>
        /// Hidden from the property grid; it only exposes the view model's filter for
        /// ICompatibleTypesFilterProvider.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get { return _toggleButtonViewModel.CompatibleDescriptorFilter; }
        }

        /// <summary>
        /// Every property from here to UpdateContinuously holds no state of its own: each getter
        /// and setter forwards to the view model, and the attributes only shape how the designer's
        /// property grid shows it.
        /// </summary>
        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toggleButtonViewModel.DeviceName; }
            set { _toggleButtonViewModel.DeviceName = value; }
        }

        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toggleButtonViewModel.ParameterName; }
            set { _toggleButtonViewModel.ParameterName = value; }
        }

        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            get { return _toggleButtonViewModel.FontSize; }
            set { _toggleButtonViewModel.FontSize = value; }
        }

        /// <summary>
        /// Found by name through the designer's ShouldSerialize convention: FontSize is written out
        /// only when it differs from DefaultFontSize.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !_toggleButtonViewModel.FontSize.Equals(DefaultFontSize);
        }

        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is true.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [DisplayName("True Image")]
        public Image TrueImage
        {
            get { return _toggleButtonViewModel.TrueImage; }
            set { _toggleButtonViewModel.TrueImage = value; }
        }

        [Category("Appearance")]
        [Description("Text for the button when the underlying value is true.")]
        [DisplayName("True Text")]
        public LocalizedString TrueText
        {
            get { return _toggleButtonViewModel.TrueText; }
            set { _toggleButtonViewModel.TrueText = value; }
        }

        [Category("Appearance")]
        [Description("Color of the button text when the underlying value is true.")]
        [DisplayName("True Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TrueTextColor
        {
            get { return _toggleButtonViewModel.TrueTextColor; }
            set { _toggleButtonViewModel.TrueTextColor = value; }
        }

        [Category("Appearance")]
        [Description("Color of the button when the underlying value is true.")]
        [DisplayName("True Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor TrueButtonColor
        {
            get { return _toggleButtonViewModel.TrueButtonColor; }
            set { _toggleButtonViewModel.TrueButtonColor = value; }
        }

        [Category("Appearance")]
        [Description("The image to display on the button when the underlying value is false.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [DisplayName("False Image")]
        public Image FalseImage
        {
            get { return _toggleButtonViewModel.FalseImage; }
            set { _toggleButtonViewModel.FalseImage = value; }
        }

        [Category("Appearance")]
        [Description("Text for the button when the underlying value is false.")]
        [DisplayName("False Text")]
        public LocalizedString FalseText
        {
            get { return _toggleButtonViewModel.FalseText; }
            set { _toggleButtonViewModel.FalseText = value; }
        }

        [Category("Appearance")]
        [Description("Color of the button text when the underlying value is false.")]
        [DisplayName("False Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor FalseTextColor
        {
            get { return _toggleButtonViewModel.FalseTextColor; }
            set { _toggleButtonViewModel.FalseTextColor = value; }
        }

        [Category("Appearance")]
        [Description("Color of the button when the underlying value is false.")]
        [DisplayName("False Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor FalseButtonColor
        {
            get { return _toggleButtonViewModel.FalseButtonColor; }
            set { _toggleButtonViewModel.FalseButtonColor = value; }
        }

        /// <summary>
        /// Unlike the appearance properties, this one and UpdateContinuously declare
        /// DefaultValue(false), so the designer treats false as the unchanged value.
        /// </summary>
        [Category("Behavior")]
        [Description("If set to True, pressed means false and normal means true.")]
        [DefaultValue(false)]
        [DisplayName("Reverse Logic")]
        public bool ReverseLogic
        {
            get { return _toggleButtonViewModel.ReverseLogic; }
            set { _toggleButtonViewModel.ReverseLogic = value; }
        }

        [Category("Behavior")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [DefaultValue(false)]
        [DisplayName("Update Continuously")]
        public bool UpdateContinuously
        {
            get { return _toggleButtonViewModel.UpdateContinuously; }
            set { _toggleButtonViewModel.UpdateContinuously = value; }
        }

        #endregion Properties

        /// <summary>
        /// Registration with the parameter registry is done entirely by the view model; the control
        /// only passes the registry and polling-group provider through.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _toggleButtonViewModel.Register(registry, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            _toggleButtonViewModel.Unregister(registry);
        }

        /// <summary>
        /// Runs after InitializeComponent. It creates the container if none exists and gives it the
        /// tooltip, with ShowAlways on until the view model reports ToolTipEnabled.
        /// </summary>
        private void InitializeSecurityComponents()
        {
            if (_components == null)
            {
                _components = new Container();
            }
            _toolTip = new ToolTip(_components) { ShowAlways = true };
        }

        /// <summary>
        /// With the default AutoCheck, a check box has already flipped Checked by the time Click is
        /// raised, so this sends the new state. If the view model then raises "Value", the matching
        /// case below writes its value back onto the check box.
        /// </summary>
        private void _checkBox_Click(object sender, EventArgs e)
        {
            _toggleButtonViewModel.Value = _checkBox.Checked;
        }
        
        private void ToggleButtonViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names not listed here are ignored. Each case copies only the one view-model property
            // that changed, so the view model must raise exactly these names for the control to
            // update.
            switch (e.PropertyName)
            {
                case "Location":
                    Location = _toggleButtonViewModel.Location;
                    break;
                case "Size":
                    Size = _toggleButtonViewModel.Size;
                    break;
                case "Height":
                    Height = _toggleButtonViewModel.Height;
                    break;
                case "Width":
                    Width = _toggleButtonViewModel.Width;
                    break;
                case "Top":
                    Top = _toggleButtonViewModel.Top;
                    break;
                case "Left":
                    Left = _toggleButtonViewModel.Left;
                    break;
                case "IsEnabled":
                    // The check box and the host control both take the same enabled state.
                    _checkBox.Enabled = Enabled = _toggleButtonViewModel.IsEnabled;
                    break;
                case "Value":
                    _checkBox.Checked = _toggleButtonViewModel.Value;
                    break;
                case "CurrentImage":
                    _checkBox.Image = _toggleButtonViewModel.CurrentImage;
                    break;
                case "ButtonText":
                    // As in SetInitialValues, a null ButtonText gives an empty caption.
                    _checkBox.Text = _toggleButtonViewModel.ButtonText == null ? null : _toggleButtonViewModel.ButtonText.ToString();
                    // The image alignment depends on whether there is any text, so it is
                    // recomputed each time the caption changes.
                    SetImageAlignment();
                    break;
                case "CurrentToolTipText":
                    _toolTip.SetToolTip(_checkBox, _toggleButtonViewModel.CurrentToolTipText);
                    break;
                case "ToolTipEnabled":
                    // ShowAlways lets the tooltip appear even when its form is not active; the
                    // view model controls this through ToolTipEnabled.
                    _toolTip.ShowAlways = _toggleButtonViewModel.ToolTipEnabled;
                    break;
                case "CurrentTextColor":
                    _checkBox.ForeColor = _toggleButtonViewModel.CurrentTextColor.DrawingColor;
                    break;
                case "CurrentButtonColor":
                    _checkBox.BackColor = _toggleButtonViewModel.CurrentButtonColor.DrawingColor;
                    // The new color may be Control or empty, and in that case the themed
                    // background is switched on.
                    VerifyButtonColor();
                    break;
                case "FontSize":
                    _checkBox.Font = new Font(_checkBox.Font.FontFamily, _toggleButtonViewModel.FontSize.AsPoints);
                    break;
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Moving the control feeds back to the view model only in the designer; at run time
            // the position only follows the view model.
            if (DesignMode)
            {
                _toggleButtonViewModel.SignalLocationChanged(this, e);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (DesignMode)
            {
                _toggleButtonViewModel.SignalSizeChanged(this, e);
            }
        }

        /// <summary>
        /// With visible text, the image sits to the left of it. With null, empty or whitespace-only
        /// text the image is centered, so a caption of two spaces gives MiddleCenter.
        /// </summary>
        private void SetImageAlignment()
        {
            _checkBox.ImageAlign = _toggleButtonViewModel.ButtonText != null && !string.IsNullOrWhiteSpace(_toggleButtonViewModel.ButtonText.ToString())
                ? ContentAlignment.MiddleLeft
                : ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// An empty or Control back color means no custom color, so the check box is told to draw
        /// its visual-style background instead of a flat fill. This method only ever sets the flag
        /// to true.
        /// </summary>
        private void VerifyButtonColor()
        {
            if (_checkBox.BackColor.Equals(Color.Empty) || _checkBox.BackColor.Equals(SystemColors.Control))
            {
                _checkBox.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// Services come from the parent control when it implements IServiceProvider. With no
        /// parent, or a parent that does not implement it, the result is null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            var serviceProvider = Parent as IServiceProvider;
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }
    }
}
