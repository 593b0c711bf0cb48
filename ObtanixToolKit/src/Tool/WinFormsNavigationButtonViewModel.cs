/*
 * A view model that mirrors a NavigationButtonDescriptor. It copies the descriptor's values at
 * construction, and each setter writes the new value to both its field and the descriptor before
 * raising PropertyChanged and, for most properties, a dedicated event. In design mode, a
 * BindingCollection links the listed properties between the descriptor and this object. Enabled is
 * derived from the PagesViewModel's availability of the target page and is recomputed whenever
 * availability changes. Navigate switches that view model's current page, and Dispose detaches the
 * bindings and the availability handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.WinFormsUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Associates the design-time designer with this type.
    /// </summary>
    [Designer(typeof(NavigationButtonDesigner))]
    public class WinFormsNavigationButtonViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The persisted model; every stored property setter writes through to it.
        /// </summary>
        private readonly NavigationButtonDescriptor _descriptor;
        private readonly PagesViewModel _pagesViewModel;
        /// <summary>
        /// Created only in design mode, so it is null at run time; Dispose checks for that.
        /// </summary>
        private BindingCollection _bindings;

        /// <summary>
        /// The setters raise these after PropertyChanged. LocationChanged and SizeChanged are
        /// raised only by SignalLocationChanged and SignalSizeChanged, not by the Location and Size
        /// setters.
        /// </summary>
        public event EventHandler PageGuidChanged;
        public event EventHandler ButtonTextChanged;
        public event EventHandler TextColorChanged;
        public event EventHandler ButtonColorChanged;
        public event EventHandler FontSizeChanged;
        public event EventHandler ImageChanged;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;


        /// <summary>
        /// This metod initalizes the proeprties of the NavigationButtonViewModel using its NavigationButtonDescriptor.
        /// </summary>
        private void InitializeValues()
        {
            // Assigns the backing fields directly, so construction neither writes back to the
            // descriptor nor raises any events.
            _buttonText = _descriptor.ButtonText;
            _location = _descriptor.Location;
            _size = _descriptor.Size;
            _pageGuid = _descriptor.PageGuid;
            _textColor = _descriptor.TextColor;
            _buttonColor = _descriptor.ButtonColor;
            _fontSize = _descriptor.FontSize;
            _image = _descriptor.Image;
        }


        /// <summary>
        /// Creates a view model to represent the specified descriptor including observing the
        /// parameter associated with front panel keys.
        /// </summary>
        /// <param name="descriptor">Represents a physical button that can navigate to another page in the Tool when clicked.</param>
        /// <param name="serviceProvider">Provides the pages view model.</param>
        /// <param name="isInDesignMode">Indicates whether or not the document is being designed.</param>
        public WinFormsNavigationButtonViewModel(NavigationButtonDescriptor descriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            _descriptor = descriptor;
            // Must run before PageAvailabilityChanged below, which reads PageGuid.
            InitializeValues();

            if (isInDesignMode)
            {
                // Lists the eight descriptor-backed properties. Enabled is absent because it is
                // runtime state and is not stored in the descriptor.
                _bindings = new BindingCollection(_descriptor, this,
                    "ButtonText",
                    "Location",
                    "Size",
                    "PageGuid",
                    "TextColor",
                    "ButtonColor",
                    "FontSize",
                    "Image");
            }

            // The service provider must supply a PagesViewModel; the cast and the subscription
            // below both depend on it.
            _pagesViewModel = (PagesViewModel)serviceProvider.GetService(typeof(PagesViewModel));
            _pagesViewModel.PageAvailabilityChanged += PageAvailabilityChanged;

            // Sets Enabled once now, rather than waiting for the first availability change.
            PageAvailabilityChanged();
        }

        public WinFormsNavigationButtonViewModel()
        {
            // used for data binding from XAML, should not be used otherwise
        }


        public void Dispose()
        {
            if (_bindings != null)
            {
                _bindings.Dispose();
            }

            // Unsubscribing stops the pages view model from calling this object after disposal and
            // from keeping it referenced.
            _pagesViewModel.PageAvailabilityChanged -= PageAvailabilityChanged;
        }

        private LocalizedString _buttonText;

        [Category("Appearance")]
        [Description("Text for the button.")]
        [DisplayName("Button Text")]
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                // The chained assignment stores the same value in both places. There is no
                // equality check, so setting an unchanged value still raises both notifications.
                _descriptor.ButtonText = _buttonText = value;
                SignalPropertyChanged(() => ButtonText);

                if (ButtonTextChanged != null)
                {
                    ButtonTextChanged(this, new EventArgs());
                }
            }
        }

        private SerializableColor _textColor;

        [Category("Appearance")]
        [Description("Color of the button text.")]
        [DisplayName("Text Color"), SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            get { return _textColor; }
            set
            {
                _descriptor.TextColor = _textColor = value;
                SignalPropertyChanged(() => TextColor);

                if (TextColorChanged != null)
                {
                    TextColorChanged(this, new EventArgs());
                }
            }
        }

        private SerializableColor _buttonColor;

        [Category("Appearance")]
        [Description("Color of the button.")]
        [DisplayName("Button Color"), SystemColorName(KnownColor.Control)]
        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                _descriptor.ButtonColor = _buttonColor = value;
                SignalPropertyChanged(() => ButtonColor);

                if (ButtonColorChanged != null)
                {
                    ButtonColorChanged(this, new EventArgs());
                }
            }
        }

        private SerializableFontSize _fontSize;

        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                _descriptor.FontSize = _fontSize = value;
                SignalPropertyChanged(() => FontSize);

                if (FontSizeChanged != null)
                {
                    FontSizeChanged(this, new EventArgs());
                }
            }
        }

        private Image _image;

        [Category("Appearance")]
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public Image Image
        {
            get { return _image; }
            set
            {
                _descriptor.Image = _image = value;
                SignalPropertyChanged(() => Image);

                if (ImageChanged != null)
                {
                    ImageChanged(this, new EventArgs());
                }
            }
        }

        public bool HasText
        {
            get
            {
                // Whitespace-only text counts as no text; for example, "  " gives false.
                return !String.IsNullOrWhiteSpace(ButtonText.ToString());
            }
        }

        public void Navigate()
        {
            // Guid.Empty means no target page, so clicking does nothing.
            if (PageGuid == Guid.Empty)
                return;

            // Resolves the target Guid to a page and makes it current in the shared pages view
            // model.
            _pagesViewModel.CurrentPage = _pagesViewModel.GetPage(PageGuid);
        }

        private Guid _pageGuid;

        /// <summary>
        /// This &lt;Guid&gt; is the Page that the NavigationButton will take the user to when clicked in RunMode.
        /// </summary>
        public Guid PageGuid
        {
            get
            {
                return _pageGuid;
            }
            set
            {
                _descriptor.PageGuid = _pageGuid = value;
                SignalPropertyChanged(() => PageGuid);

                if (PageGuidChanged != null)
                {
                    PageGuidChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Runtime only: it is not written to the descriptor and has no dedicated event.
        /// </summary>
        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                SignalPropertyChanged(() => Enabled);
            }
        }

        private Point _location;

        public Point Location
        {
            get { return _location; }
            set
            {
                // Like Size below, this writes through to the descriptor and raises
                // PropertyChanged only. The matching event is raised by SignalLocationChanged.
                _descriptor.Location = _location = value;
                SignalPropertyChanged(() => Location);
            }
        }

        private Size _size;

        public Size Size
        {
            get { return _size; }
            set
            {
                _descriptor.Size = _size = value;
                SignalPropertyChanged(() => Size);
            }
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            return null;
        }

        private void PageAvailabilityChanged()
        {
            // An empty Guid disables the button. Otherwise the pages view model decides, so a
            // hidden or unavailable target page disables it.
            Enabled = PageGuid == Guid.Empty ? false : _pagesViewModel.IsPageAvailable(PageGuid);
        }

        #region Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        public void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        /// <summary>
        /// Called when the hosted control moves. It copies the control's location into the
        /// property, which updates the descriptor and raises PropertyChanged, then forwards the
        /// event with the control as sender.
        /// </summary>
        internal void SignalLocationChanged(Control sender, EventArgs e)
        {
            Location = sender.Location;
            if (LocationChanged != null)
            {
                LocationChanged(sender, e);
            }
        }

        /// <summary>
        /// Same pattern as SignalLocationChanged, applied to the control's size.
        /// </summary>
        internal void SignalSizeChanged(Control sender, EventArgs e)
        {
            Size = sender.Size;
            if (SizeChanged != null)
            {
                SizeChanged(sender, e);
            }
        }

        #endregion
    }
}
