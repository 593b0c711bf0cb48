/*
 * Implements a Windows Forms button that opens an offline settings editor for the descriptor that
 * built it and for the parameter document it currently holds. Each public property setter writes
 * to the underlying Button state (text, colors, font, image) or to a private field, then raises
 * the matching ...Changed event. The button stays disabled until a parameter document arrives
 * through ParametersAvailable and Pages holds at least one page. ParametersUnavailable disables it
 * again. A click resolves SettingsManagerService through the parent control, so the button must be
 * hosted by a parent that implements IServiceProvider and supplies that service.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Design-time behavior comes from OfflineEditorButtonDesigner; the interfaces let a
    /// ParameterDocumentUserRegistry hand it parameter documents and let it forward service
    /// requests to its parent control.
    /// </summary>
    [Designer(typeof(OfflineEditorButtonDesigner))]
    public class OfflineEditorButton : Button, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate, IServiceProvider
    {
        #region Fields

        private readonly PresentationFactory _presentationFactory;
        private LocalizedString _buttonText;
        private LocalizedString _editorTitle;
        private PageCollection _pages;
        /// <summary>
        /// Null while no parameters are available; only ParametersAvailable and
        /// ParametersUnavailable change it, and OnClick passes its current value to the settings
        /// editor.
        /// </summary>
        private IParameterDocument _parameterDocument;
        private DeviceName _deviceName;
        private bool _executeLockIOAndReset;
        private bool _executeSaveValues;
        private IContainer components;
        #endregion
        #region Events

        public event EventHandler ButtonTextChanged;
        public event EventHandler PagesChanged;
        public event EventHandler EditorTitleChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler TextColorChanged;
        public event EventHandler ButtonColorChanged;
        public event EventHandler FontSizeChanged;
        public event EventHandler ImageChanged;
        public event EventHandler ExecuteSaveValuesChanged;
        public event EventHandler ExecuteLockIOAndResetChanged;
        #endregion

        #region Construction

        public OfflineEditorButton(PresentationFactory presentationFactory, OfflineEditorButtonDescriptor descriptor)
        {
            _presentationFactory = presentationFactory;
            Descriptor = descriptor;

            InitializeComponent();
            // At this point _parameterDocument is still null, so SetEnablement disables the button
            // without reading Pages, which has not been assigned yet either.
            SetEnablement();

            // Name is assigned after InitializeComponent, which has already set the default text,
            // the alignments and the ImageBeforeText layout.
            Name = "OfflineEditorButton";
        }

        #endregion

        #region Properties

        [Category("Appearance")]
        [DisplayName("Button Text")]
        [Description("Text for the button.")]
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                // An empty text centers the image; any text moves the image left so it sits before
                // the text. For example, "" gives MiddleCenter and "Edit" gives MiddleLeft.
                if(string.IsNullOrEmpty(_buttonText.ToString()))
                {
                    ImageAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    ImageAlign = ContentAlignment.MiddleLeft;
                }
                Text = _buttonText.ToString();
                // Each setter in this class raises its event only after the new value is in place,
                // so handlers read the updated property.
                ButtonTextChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Appearance")]
        [Description("Title for the editor.")]
        public LocalizedString EditorTitle
        {
            get { return _editorTitle; }
            set
            {
                _editorTitle = value;
                EditorTitleChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Data")]
        [DisplayName("Device")]
        [Description("Device the editor will read/write values to/from.")]
        [Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                DeviceNameChanged?.Invoke(this, new EventArgs());
            }
        }
        public PageCollection Pages
        {
            get { return _pages; }
            set
            {
                _pages = value;
                // Enablement is re-evaluated because a replaced or empty page collection can
                // change whether the button may be clicked.
                SetEnablement();
                PagesChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Data")]
        [DisplayName("Execute Save Values")]
        [Description("Determines if the Save Values command will be called when loading the settings.")]
        public bool ExecuteSaveValues
        {
            get { return _executeSaveValues; }
            set
            {
                _executeSaveValues = value;
                ExecuteSaveValuesChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Data")]
        [DisplayName("Execute Lock I/O and Reset")]
        [Description("Determines if the Lock I/O and Reset commands will be called when loading the settings.")]
        public bool ExecuteLockIOAndReset
        {
            get { return _executeLockIOAndReset; }
            set
            {
                _executeLockIOAndReset = value;
                ExecuteLockIOAndResetChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Appearance")]
        [Description("Color of the button text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            // TextColor and ButtonColor have no fields of their own; they wrap ForeColor and
            // BackColor, so every get builds a new SerializableColor.
            get { return new SerializableColor(ForeColor); }
            set
            {
                ForeColor = value.DrawingColor;
                TextColorChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Appearance")]
        [Description("Color of the button.")]
        [DisplayName("Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor ButtonColor
        {
            get { return new SerializableColor(BackColor); }
            set
            {
                BackColor = value.DrawingColor;
                ButtonColorChanged?.Invoke(this, new EventArgs());
            }
        }
        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            get
            {
                // Font.Size is tagged as a GdiFontSize; the setter converts back through AsPoints
                // and builds a new Font in the same family, because a Font's size cannot be
                // changed in place.
                return new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize);
            }
            set
            {
                Font = new Font(Font.FontFamily, value.AsPoints);
                FontSizeChanged?.Invoke(this, new EventArgs());
            }
        }

        private static readonly SerializableFontSize DefaultFontSize = new SerializableFontSize();

        /// <summary>
        /// Windows Forms designer serialization finds this method by its name; it returns false
        /// only when the current size equals a default-constructed SerializableFontSize, so a
        /// default size is not written out.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize).Equals(DefaultFontSize);
        }

        [Category("Appearance")]
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                base.Image = value;
                ImageChanged?.Invoke(this, new EventArgs());
            }
        }

        public OfflineEditorButtonDescriptor Descriptor { get; private set; }
        #endregion

        #region Methods

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // GetService forwards to the parent control, so the settings manager comes from
            // whatever hosts this button; the editor receives the document held at the moment of
            // the click.
            SettingsManagerService settingsManagerService = (SettingsManagerService)GetService(typeof(SettingsManagerService));

            settingsManagerService.ActivateOfflineSettingsEditor(Descriptor, _parameterDocument);
        }

        private ISettingsPagesService GetPagesService(object parent)
        {
            // Unlike GetService, this queries the object passed in rather than Parent, and returns
            // null when that object is not a service provider.
            IServiceProvider provider = parent as IServiceProvider;
            if (provider == null)
                return null;

            return (ISettingsPagesService)provider.GetService(typeof(ISettingsPagesService));
        }
        /// <summary>
        /// Set this property control's enablement based on the availability of the parameter set.
        /// </summary>
        void SetEnablement()
        {
            // Pages is read only when a document is present, because && stops at the first false
            // operand; a document with zero pages still leaves the button disabled.
            Enabled = _parameterDocument != null && Pages.PageCount > 0;
        }

        #region IParameterDocumentUser Implementation

        /// <summary>
        /// The polling group is not kept; only the document is stored before enablement is
        /// recalculated.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameterDocument = paramDocument;
            SetEnablement();
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _parameterDocument = null;
            SetEnablement();
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        { }

        #endregion

        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Register and Unregister both pass this button instance itself, so the registry
            // tracks the user by this control.
            registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            registry.UnregisterParameterDocumentUser(this);
        }

        public object GetService(Type serviceType)
        {
            // Returns null when there is no parent or the parent offers no services; this control
            // never answers a request itself.
            IServiceProvider parent = Parent as IServiceProvider;
            if (parent == null)
                return null;

            return parent.GetService(serviceType);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent and is disposed only on the managed
            // path, when disposing is true.
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.Text = "Offline Editor";
        }
        #endregion
    }
}
