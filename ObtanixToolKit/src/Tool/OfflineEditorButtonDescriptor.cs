/*
 * Stores the configuration of an offline editor button and turns it into live OfflineEditorButton
 * controls. The pages to edit are child nodes of the SettingsView base. Each property setter
 * records an edit operation holding the old and new values before it calls SignalPropertyChanged.
 * CreateControl copies the stored values onto a new button; in design mode it also links the two
 * through a BindingCollection, which is kept in _bindings until the control is disposed.
 * GetObjectData writes the current formats. The deserialization constructor and
 * DeserializationFinished convert older document versions, including turning stored page GUIDs
 * into child pages once the context raises DeserializationFinished.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class OfflineEditorButtonDescriptor : SettingsView, IControlDescriptor, ISearchable, ISpecificationChangeListener
    {
        #region Fields

        /// <summary>
        /// Serves as the SettingsView name passed to every base constructor and as the default
        /// button text.
        /// </summary>
        private const string EditorButtonName = "OfflineEditorButton";
        /// <summary>
        /// Maps each design-mode control created by CreateControl, or handed over by DeepCopy, to
        /// the bindings that keep it in step with this descriptor; a control can appear only once
        /// because Dictionary.Add rejects a duplicate key.
        /// </summary>
        readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Cache page GUIDs for backward compatibility.
        /// After Version 52, this feature was traded for the VisibiltiyVariable of each Node.
        /// Deserialize version prior file version of 53.
        /// </summary>
        private List<Guid> _deserializedPageGuids;
        
        /// <summary>
        /// Cache default page GUIDs for backward compatibility.
        /// After Version 52, this feature was traded for the VisibiltiyVariable of each Node.
        /// Deserialize version prior file version of 53.
        /// </summary>
        private Guid _deserializedDefaultPageGuid;
        /// <summary>
        /// The button starts at 75 by 23 at the origin. The initializers here remain in effect
        /// whenever a constructor does not overwrite the field, for example the Execute flags when
        /// a stream lacks them.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 75, 23);
        private LocalizedString _buttonText;
        private SerializableFontSize _fontSize = RunButton.DefaultFontSize;
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private Image _image;
        private LocalizedString _editorTitle;
        private DeviceName _deviceName;
        private bool _executeLockIOAndReset = true;
        private bool _executeSaveValues = true;
        #endregion

        #region Construction

        /// <summary>
        /// Copy constructor behind both DeepCopy overloads, which pass true; with false, each page
        /// is copied with ShallowCopy instead. Text and title get new LocalizedString instances,
        /// while the image, colors, font size and device name are assigned as they are.
        /// </summary>
        private OfflineEditorButtonDescriptor(OfflineEditorButtonDescriptor descriptor, bool isDeepCopy)
            : base(EditorButtonName)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _image = descriptor._image;
            _editorTitle = new LocalizedString(descriptor._editorTitle);
            _deviceName = descriptor._deviceName;
            _executeLockIOAndReset = descriptor._executeLockIOAndReset;
            _executeSaveValues = descriptor._executeSaveValues;
            // Pages is cleared first so that the copy holds exactly the source's pages, each added
            // as a copied child.
            Pages.Clear();
            foreach(Page page in descriptor.Pages)
            {
                if (isDeepCopy)
                    AddChild(page.DeepCopy());
                else
                    AddChild(page.ShallowCopy());
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OfflineEditorButtonDescriptor(DeviceName deviceName) : base(EditorButtonName)
        {
            _buttonText = new LocalizedString(EditorButtonName);
            _editorTitle = new LocalizedString("Offline Settings Editor");
            _deviceName = deviceName;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        protected OfflineEditorButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // docContext is null when the stream context is not a DocumentSerializationContext;
            // each version check below then takes the branch for the current format.
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;
            _buttonText = info.Get<LocalizedString>("_buttonText");
            _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
            _editorTitle = info.Get<LocalizedString>("_editorTitle");
            _bounds = info.Get<Rectangle>("Bounds");

            // Get page guids for backward compatibility.
            // After Version 52, this feature was traded for the VisibiltiyVariable of each Node.
            if ((docContext != null) && (docContext.Version < 53))
            {
                _deserializedPageGuids = info.Get<List<Guid>>("_pageGuids");
                _deserializedDefaultPageGuid = info.Get<Guid>("_defaultPageGuid");
                // Only pre-53 streams overwrite Name and Specification with the button text; newer
                // streams leave them as the base constructor set them.
                Name = new LocalizedString(_buttonText);
                Specification = _buttonText.ToString();
            }

            _deviceName = info.Get<DeviceName>("_deviceName");
            // The Execute flags are optional in the stream. When a key is missing, the field keeps
            // its initializer of true, so older documents get both flags set.
            if (info.CanGetValue("_executeLockIOAndReset", typeof(bool)))
            {
                _executeLockIOAndReset = info.GetBoolean("_executeLockIOAndReset");
            }
            if (info.CanGetValue("_executeSaveValues", typeof(bool)))
            {
                _executeSaveValues = info.GetBoolean("_executeSaveValues");
            }

            // For example, a version 40 stream stores plain Color values, which are read and
            // wrapped here; version 43 and later, or no document context, store SerializableColor
            // directly.
            if ((docContext == null) || (docContext.Version >= 43))
            {
                _textColor = info.Get<SerializableColor>("_textColor");
                _buttonColor = info.Get<SerializableColor>("_buttonColor");
            }
            else
            {
                Color color = info.Get<Color>("_textColor");
                _textColor = new SerializableColor(color);
                color = info.Get<Color>("_buttonColor");
                _buttonColor = new SerializableColor(color);
            }

            // Before version 55 the size is a bare float in GDI units; from 55 on, and with no
            // document context, it is a SerializableFontSize. A version 50 stream therefore takes
            // the new color branch but this old font branch.
            if ((docContext != null) && (docContext.Version < 55))
            {
                float fontSize = info.GetSingle("FontSize");
                _fontSize = new SerializableFontSize(fontSize, SerializableFontSize.Units.GdiFontSize);
            }
            else
            {
                _fontSize = info.Get<SerializableFontSize>("FontSize");
            }
            if (docContext != null)
            {
                // Page lookup and the color adjustment need more than this object's own data, so
                // they are deferred to this handler.
                docContext.DeserializationFinished += DeserializationFinished;
            }
        }

        void DeserializationFinished(DocumentSerializationContext context)
        {
            // Fix up the colors that were set to their default values before we
            // started using the serializable colors.
            if (context.Version >= 43 && context.Version < 46)
            {
                // Applies to versions 43 to 45 only: a color whose ARGB value equals a RunButton
                // default is replaced by the default object itself, because
                // ShouldSerializeTextColor and ShouldSerializeButtonColor compare with Equals
                // rather than by ARGB value alone.
                if(_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _textColor = RunButton.ForeColorDefault;
                }
                if(_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _buttonColor = RunButton.BackColorDefault;
                }
            }
            
            // Get the page guids for backward compatibility.
            // After Version 52, this feature was traded for the VisibiltiyVariable of each Node.
            if (context.Version < 53)
            {
                // The service comes from the serialization context, not from a parent control.
                // This branch depends on that service being present, and on
                // _deserializedPageGuids, which the constructor filled under the same version
                // test.
                ISettingsPagesService service = (ISettingsPagesService)context.GetService(typeof(ISettingsPagesService));

                PageCollection pages;

                Page defaultPage = service.GetSettingsPage(_deserializedDefaultPageGuid);
                // The default page is added before all other pages, so it becomes the first page
                // child; a GUID with no matching page adds nothing.
                if (defaultPage != null)
                {
                    AddChild(defaultPage);
                }

                // The stored GUID list may also contain the default page's GUID, which is why the
                // loop compares each page with defaultPage by reference.
                pages = service.GetSettingsPages(_deserializedPageGuids.ToArray());

                // Converting from old to new.
                // switch to PagesVisibilityConfigurations
                foreach(Page page in pages)
                {
                    // The default page is already added
                    if (page != defaultPage)
                    {
                        AddChild(page);
                    }
                }
                // From the matching settings view, only visibility configurations that configure
                // at least one resolved page are copied; a configuration for a page outside
                // _deserializedPageGuids is left out.
                SettingsView settingsView = service.GetSettingsView(_deserializedPageGuids.ToArray());
                if (settingsView != null)
                {
                    foreach (PagesVisibilityConfiguration config in settingsView.PagesVisibilityConfigurations.Where(config => pages.Any(page => config.ConfiguresPage(page.Guid))))
                    {
                        Children.Add(config);
                    }
                }
            }
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names written here must match those the deserialization constructor reads.
            // Colors and font size are always written in their current serializable forms, and no
            // page GUIDs are written.
            base.GetObjectData(info, context);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("FontSize", _fontSize);
            ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
            info.AddValue("_editorTitle", _editorTitle);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_deviceName", _deviceName);
            info.AddValue("_executeLockIOAndReset", _executeLockIOAndReset);
            info.AddValue("_executeSaveValues", _executeSaveValues);
        }

        #endregion

        public override void Dispose()
        {
            // The Disposed handler is unhooked before each BindingCollection is disposed, so a
            // bound control disposed later does not call back into this descriptor. The dictionary
            // is cleared only after the loop, because removing entries while enumerating it would
            // throw.
            foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
            {
                pair.Key.Disposed -= OfflineEditorButton_Disposed;
                pair.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }
        #region Properties
        #region Properties.General
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                // The edit operation is built before the field changes, so it captures the old
                // value. Every setter below follows this order and hands the operation to
                // SignalPropertyChanged.
                IEditOperation<LocalizedString> operation = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
                _buttonText = value;
                SignalPropertyChanged(operation);
            }
        }
        public SerializableColor TextColor
        {
            get { return _textColor; }
            set
            {
                IEditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
                _textColor = value;
                SignalPropertyChanged(operation);
            }
        }
        private bool ShouldSerializeTextColor()
        {
            // The name matches TextColor, so designer serialization skips a value equal to
            // RunButton's default; the ShouldSerialize methods for ButtonColor and FontSize work
            // the same way.
            return !_textColor.Equals(RunButton.ForeColorDefault);
        }

        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                IEditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
                _buttonColor = value;
                SignalPropertyChanged(operation);
            }
        }
        private bool ShouldSerializeButtonColor()
        {
            return !_buttonColor.Equals(RunButton.BackColorDefault);
        }
        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                IEditOperation<SerializableFontSize> operation = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
                _fontSize = value;
                SignalPropertyChanged(operation);
            }
        }

        private bool ShouldSerializeFontSize()
        {
            return !_fontSize.Equals(RunButton.DefaultFontSize);
        }
        public Image Image
        {
            get { return _image; }
            set
            {
                // Image changes are recorded with EditImageOperation instead of the generic
                // EditOperation.
                IEditOperation<Image> operation = new EditImageOperation(this, "Image", _image, value);
                _image = value;
                SignalPropertyChanged(operation);
            }
        }
        public LocalizedString EditorTitle
        {
            get { return _editorTitle; }
            set
            {
                IEditOperation<LocalizedString> operation = new EditOperation<LocalizedString>(this, "EditorTitle", _editorTitle, value);
                _editorTitle = value;
                SignalPropertyChanged(operation);
            }
        }
        public DeviceName DeviceName
        {
            get { return _deviceName; }
            set
            {
                IEditOperation<DeviceName> operation = new EditOperation<DeviceName>(this, "DeviceName", _deviceName, value);
                _deviceName = value;
                SignalPropertyChanged(operation);
            }
        }
        public bool ExecuteLockIOAndReset
        {
            get { return _executeLockIOAndReset; }
            set
            {
                IEditOperation<bool> operation = new EditOperation<bool>(this, "ExecuteLockIOAndReset", _executeLockIOAndReset, value);
                _executeLockIOAndReset = value;
                SignalPropertyChanged(operation);
            }
        }
        public bool ExecuteSaveValues
        {
            get { return _executeSaveValues; }
            set
            {
                IEditOperation<bool> operation = new EditOperation<bool>(this, "ExecuteSaveValues", _executeSaveValues, value);
                _executeSaveValues = value;
                SignalPropertyChanged(operation);
            }
        }
        #endregion

        #region Properties.Layout
        public Point Location
        {
            get { return _bounds.Location; }
            set
                {
                    // Location and Size both edit one Rectangle: the operation records the whole
                    // old bounds and a new rectangle that combines the new value with the
                    // unchanged part. Example: bounds (0,0,75,23) with Location set to (10,5) give
                    // old (0,0,75,23) and new (10,5,75,23).
                    IEditOperation<Rectangle> operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                    // Rectangle is a value type, so this updates the field in place while the
                    // operation keeps its own copy of the old bounds.
                    _bounds.Location = value;
                    SignalPropertyChanged(operation);
                }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
                {
                    IEditOperation<Rectangle> operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                    _bounds.Size = value; 
                    SignalPropertyChanged(operation);
                }
        }
        #endregion

        #endregion

        #region Methods

        public IControlDescriptor DeepCopy()
        {
            return new OfflineEditorButtonDescriptor(this, true);
        }
        public IControlDescriptor DeepCopy(Control control)
        {
            // If the given control is bound to this descriptor, its bindings move to the copy, so
            // from then on the control tracks the copy instead of this descriptor.
            OfflineEditorButtonDescriptor copy = new OfflineEditorButtonDescriptor(this, true);

            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as OfflineEditorButton);
                copy.AddBindings(control as OfflineEditorButton);
            }

            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // Both Tag and the button's Descriptor point back to this descriptor.
            OfflineEditorButton navigationButton = new OfflineEditorButton(presentationFactory, this);

            navigationButton.Tag = this;
            navigationButton.Bounds = _bounds;
            navigationButton.ButtonText = _buttonText;
            navigationButton.TextColor = _textColor;
            navigationButton.ButtonColor = _buttonColor;
            navigationButton.FontSize = _fontSize;
            navigationButton.Image = _image;
            navigationButton.EditorTitle = _editorTitle;
            navigationButton.DeviceName = _deviceName;
            // Setting Pages runs SetEnablement while the button has no parameter document, so the
            // button starts disabled.
            navigationButton.Pages = Pages;
            navigationButton.ExecuteLockIOAndReset = _executeLockIOAndReset;
            navigationButton.ExecuteSaveValues = _executeSaveValues;

            // Only design-mode controls are bound; a runtime button keeps the values copied above.
            if (isInDesignMode)
            {
                AddBindings(navigationButton);
            }

            return navigationButton;
        }

        private void AddBindings(OfflineEditorButton offlineEditorButton)
        {
            offlineEditorButton.Disposed += OfflineEditorButton_Disposed;
            // All twelve names exist as properties on both this descriptor and the button. Binding
            // a control already in _bindings throws ArgumentException.
            _bindings.Add(offlineEditorButton, new BindingCollection(this, offlineEditorButton, "ButtonText", "EditorTitle", "Location", "Size", "TextColor", "ButtonColor", "FontSize", "Image", "DeviceName", "Pages", "ExecuteLockIOAndReset", "ExecuteSaveValues"));
        }

        private void RemoveBindings(OfflineEditorButton offlineEditorButton)
        {
            offlineEditorButton.Disposed -= OfflineEditorButton_Disposed;
            // The indexer throws KeyNotFoundException for a control that is not bound to this
            // descriptor.
            _bindings[offlineEditorButton].Dispose();
            _bindings.Remove(offlineEditorButton);
        }

        void OfflineEditorButton_Disposed(object sender, EventArgs e)
        {
            // Runs when a bound button is disposed, so its bindings are released without an
            // explicit call from the owner of the control.
            RemoveBindings(sender as OfflineEditorButton);
        }
        #region ISearchable Implementation

        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResultItems = new List<SearchResultItem>();

            // The pattern goes to Regex.IsMatch, so an invalid expression throws
            // ArgumentException. A matching button text yields one result, and each searchable
            // child then adds its own results.
            if (ButtonText != null && Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
            {
                searchResultItems.Add(new SearchResultItem(false, ButtonText.ToString()));
            }

            foreach (Node child in Children)
            {
                if (child is ISearchable)
                {
                    searchResultItems.AddRange(((ISearchable)child).SearchText(searchExpression, options, parameterDocument));
                }
            }

            return searchResultItems;
        }

        #endregion

        #region ILocalizable Implementation

        public override void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only ButtonText and EditorTitle take part in localization.
            indices.Add(ButtonText.LocalizationIndex);
            indices.Add(EditorTitle.LocalizationIndex);
        }

        public override void AssignLocalizationIndices()
        {
            // Assigning through the properties rather than the fields means each change is
            // recorded as an edit operation and signalled; the provider looks up the index from
            // the default text.
            ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
            EditorTitle = new LocalizedString(EditorTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, EditorTitle.DefaultText));
        }

        public override void ClearLocalizationIndices()
        {
            // Rebuilding from DefaultText alone drops the localization index but keeps the text.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
            EditorTitle = new LocalizedString(EditorTitle.DefaultText);
        }

        #endregion

        #region ISpecifiable Implmentation

        public override void Specify(IGraphRenderer formatter)
        {
            // The font size is passed in points, and the colors as System.Drawing colors.
            formatter.RenderOfflineEditorButton(ButtonText, DeviceName, ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize.AsPoints, Location, Size, IsShared, EditorTitle);
        }

        public override bool CanCreateSharedCopy
        {
            get { return false; }
        }

        #endregion

        #region ISpecificationChangeListener Implementation

        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            // Specification change listiners need to pass the change on to their children too!
            foreach (Node child in Children)
            {
                if (child is ISpecificationChangeListener)
                {
                    ((ISpecificationChangeListener)child).SpecificationChanged(deviceApplications, specificationChangedReport, synchronizingObject);
                }
            }
        }

        #endregion

        #endregion
    }
}
