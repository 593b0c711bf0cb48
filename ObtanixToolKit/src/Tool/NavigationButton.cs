/*
 * Windows Forms button that shows and edits a navigation button through a view model. Its
 * designer-visible properties read and write the view model. The view model's PropertyChanged
 * events copy new values back onto the control's text, colours, font, image, bounds and enabled
 * state, so a change made through the control's properties reaches the display via the view model.
 * A click asks the view model to navigate, and in design mode moves and resizes are reported back
 * to it. Service requests are passed up to the parent control.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(NavigationButtonDesigner))]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This Windows Forms control handles many user aspects.")]
    public class NavigationButton : Button, IServiceProvider
    {
        /// <summary>
        /// Default-constructed size that ShouldSerializeFontSize compares against.
        /// </summary>
        private static readonly SerializableFontSize DefaultFontSize = new SerializableFontSize();

        private readonly WinFormsNavigationButtonViewModel _navigationButtonViewModel;
        private IContainer components;
        private Guid _pageGuid = Guid.Empty;

        /// <summary>
        /// Applies only the designer layout; the properties below all dereference the view model,
        /// which only the other constructor sets.
        /// </summary>
        public NavigationButton()
        {
            InitializeComponent();
        }

        public NavigationButton(WinFormsNavigationButtonViewModel navigationButtonViewModel) : this()
        {
            Name = "NavigationButton";
            _navigationButtonViewModel = navigationButtonViewModel;

            // Initial values are copied before subscribing, so the control starts in step with the
            // view model before any change event fires.
            SetInitialValues();

            _navigationButtonViewModel.PropertyChanged += NavigationButtonViewModelPropertyChanged;
        }

        private void SetInitialValues()
        {
            Text = _navigationButtonViewModel.ButtonText.ToString();
            ForeColor = _navigationButtonViewModel.TextColor.DrawingColor;
            BackColor = _navigationButtonViewModel.ButtonColor.DrawingColor;
            // Keeps the current font family and replaces only the point size.
            Font = new Font(Font.FontFamily, _navigationButtonViewModel.FontSize.AsPoints);
            // base.Image is the Button's own displayed image, which this class's Image property
            // hides.
            base.Image = _navigationButtonViewModel.Image;
            Location = _navigationButtonViewModel.Location;
            Size = _navigationButtonViewModel.Size;
            Enabled = _navigationButtonViewModel.Enabled;
        }

        /// <summary>
        /// Designer-facing alias of PageGuid; both read and write the same view-model value.
        /// </summary>
        [Category("Behavior")]
        [Description("The page navigated to when the button is selected.")]
        [TypeConverter(typeof(PageGuidConverter))]
        [Editor(typeof(PageEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Guid Page
        {
            get
            {
                return _navigationButtonViewModel.PageGuid;
            }
            set
            {
                _navigationButtonViewModel.PageGuid = value;
            }
        }

        [Category("Appearance")]
        [Description("Text for the button.")]
        [DisplayName("Button Text")]
        public LocalizedString ButtonText
        {
            get
            {
                return _navigationButtonViewModel.ButtonText;
            }
            set
            {
                _navigationButtonViewModel.ButtonText = value;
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
                return _navigationButtonViewModel.TextColor;
            }
            set
            {
                _navigationButtonViewModel.TextColor = value;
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
                return _navigationButtonViewModel.ButtonColor;
            }
            set
            {
                _navigationButtonViewModel.ButtonColor = value;
            }
        }

        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            get
            {
                return _navigationButtonViewModel.FontSize;
            }
            set
            {
                _navigationButtonViewModel.FontSize = value;
            }
        }

        /// <summary>
        /// Follows the Windows Forms ShouldSerialize convention, so FontSize is written to designer
        /// code only when it differs from the default size.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !_navigationButtonViewModel.FontSize.Equals(DefaultFontSize);
        }

        /// <summary>
        /// Hides Button.Image so the designer edits the view-model image through
        /// ImagePropertyEditor; the displayed image follows through the view model's Image change
        /// event.
        /// </summary>
        [Category("Appearance")]
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public new System.Drawing.Image Image
        {
            get
            {
                return _navigationButtonViewModel.Image;
            }
            set
            {
                _navigationButtonViewModel.Image = value;
            }
        }

        public Guid PageGuid
        {
            get
            {
                return _navigationButtonViewModel.PageGuid;
            }
            set
            {
                _navigationButtonViewModel.PageGuid = value;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Click handlers run first, and navigation follows.
            base.OnClick(e);
            _navigationButtonViewModel.Navigate();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // Bounds are pushed to the view model only in the designer; otherwise changes flow
            // from the view model to the control.
            if (DesignMode)
            {
                _navigationButtonViewModel.SignalLocationChanged(this, e);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (DesignMode)
            {
                _navigationButtonViewModel.SignalSizeChanged(this, e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Event handler method.")]
        private void NavigationButtonViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as strings, and a name not listed here leaves the control
            // unchanged.
            switch (e.PropertyName)
            {
                case "ButtonText":
                    Text = _navigationButtonViewModel.ButtonText.ToString();
                    break;

                case "TextColor":
                    ForeColor = _navigationButtonViewModel.TextColor.DrawingColor;
                    break;

                case "ButtonColor":
                    BackColor = _navigationButtonViewModel.ButtonColor.DrawingColor;
                    break;

                case "FontSize":
                    Font = new Font(Font.FontFamily, _navigationButtonViewModel.FontSize.AsPoints);
                    break;

                case "Image":
                    base.Image = _navigationButtonViewModel.Image;
                    break;

                case "Location":
                    Location = _navigationButtonViewModel.Location;
                    break;

                case "Size":
                    Size = _navigationButtonViewModel.Size;
                    break;

                case "Enabled":
                    Enabled = _navigationButtonViewModel.Enabled;
                    break;
            }
        }

        public object GetService(Type serviceType)
        {
            // The control offers no services itself, so a missing parent or one that is not a
            // service provider yields null.
            IServiceProvider serviceProvider = Parent as IServiceProvider;

            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Finalizer handled in base class.")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The view model is disposed regardless of the disposing flag, after any designer
            // components.
            if (_navigationButtonViewModel != null)
            {
                _navigationButtonViewModel.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Places the image at the left with the text after it.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            ResumeLayout(false);
        }

        #endregion
    }
}
