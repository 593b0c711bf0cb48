/*
 * Describes a momentary button placed on a tool and builds MomentaryButton controls from it. It
 * stores the button's text, colors, font size, image and bounds, plus the device function the
 * button triggers. Each property setter builds an undo operation holding the old and new values
 * before it changes the field, then signals the change. Controls created in design mode are
 * tracked with their bindings until the control or the descriptor is disposed, and DeepCopy can
 * move a control's bindings onto the copy. Serialization writes fixed keys, and the deserializing
 * constructor converts older document layouts by version number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class MomentaryButtonDescriptor : Node, IControlDescriptor, ISpecificationChangeListener, ISearchable, IParameterAssociate, IDeviceAssociate, ILocalizable, ICompatibleTypesFilterProvider
    {
        private LocalizedString _buttonText;
        private ToolParameterName _toolFunctionName;
        /// <summary>
        /// Colors and font size start from the RunButton defaults, so a new momentary button
        /// matches a run button until it is edited.
        /// </summary>
        private SerializableColor _buttonColor = RunButton.BackColorDefault;
        private SerializableColor _textColor = RunButton.ForeColorDefault;
        private SerializableFontSize _fontSize = RunButton.DefaultFontSize;
        private Image _image;
        /// <summary>
        /// A new button sits at (0, 0) and is 113 by 23. The Location and Size setters change this
        /// rectangle in place.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 113, 23);
        /// <summary>
        /// Maps each control that CreateControl made in design mode to the bindings that link it to
        /// this descriptor. An entry leaves the map when its control is disposed, when DeepCopy
        /// moves it, or when this descriptor is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor used by both DeepCopy overloads. The text and tool function name are
        /// constructed anew from the source's values, and the remaining fields are assigned
        /// directly. The copy's binding map starts empty.
        /// </summary>
        private MomentaryButtonDescriptor(MomentaryButtonDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _buttonText = new LocalizedString(descriptor._buttonText);
            _textColor = descriptor._textColor;
            _buttonColor = descriptor._buttonColor;
            _fontSize = descriptor._fontSize;
            _toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
            _image = descriptor._image;
        }

        public MomentaryButtonDescriptor(ToolParameterName toolFunctionName)
        {
            _toolFunctionName = toolFunctionName;
            // The button text starts as the application's default identifier for the given
            // function name, and the other fields keep their initializers.
            _buttonText = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolFunctionName);
        }

        protected MomentaryButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This is null when the stream was not written through a document context. Every
            // version check below then takes the current-format path.
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;

            // Documents may hold "_functionName" either as a full ToolParameterName or as a bare
            // ParameterName. A bare name is given a null device name.
            if (info.CanGetValue("_functionName", typeof(ToolParameterName)))
            {
                _toolFunctionName = info.Get<ToolParameterName>("_functionName");
            }
            else
            {
                _toolFunctionName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_functionName"));
            }
            _bounds = info.Get<Rectangle>("Bounds");

            // Before version 58 the font size was stored as a float in GDI units, and here it is
            // wrapped in a SerializableFontSize. If that read fails, _fontSize keeps its RunButton
            // default from the field initializer.
            if (serializationContext != null && serializationContext.Version < 58)
            {
                try
                {
                    var fontSizeAsFloat = info.GetSingle("FontSize");
                    _fontSize = new SerializableFontSize(fontSizeAsFloat, SerializableFontSize.Units.GdiFontSize);
                }
// ReSharper disable once EmptyGeneralCatchClause
                catch { }
            }
            else
            {
                _fontSize = info.Get<SerializableFontSize>("FontSize");
            }

            // At version 30 or earlier the text was a plain string. It is wrapped with the
            // one-argument LocalizedString constructor, the same one ClearLocalizationIndices
            // uses.
            if (serializationContext != null && serializationContext.Version <= 30)
            {
                _buttonText = new LocalizedString(info.GetString("_buttonText"));
            }
            else
            {
                _buttonText = info.Get<LocalizedString>("_buttonText");
            }
            if (serializationContext == null || serializationContext.Version >= 43)
            {
                _textColor = info.Get<SerializableColor>("_textColor");
                _buttonColor = info.Get<SerializableColor>("_buttonColor");
            }
            else
            {
                // Before version 43 both colors were stored as plain Color values. An empty button
                // color becomes SystemColors.Control, so the loaded button still gets a concrete
                // background.
                var color = info.Get<Color>("_textColor");
                _textColor = new SerializableColor(color);
                color = info.Get<Color>("_buttonColor");
                if (color == Color.Empty)
                    color = SystemColors.Control;
                _buttonColor = new SerializableColor(color);
            }
            if (serializationContext != null)
            {
                // The color adjustment in DeserializationFinished has to wait until the whole
                // document has been read, so it is hooked to the context's event here. Without a
                // context, no handler is attached.
                serializationContext.DeserializationFinished += DeserializationFinished;
            }
            // The image is read through ImageRepository under the "Image" key, mirroring
            // SerializeImage in GetObjectData.
            _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
        }

        /// <summary>
        /// Writes the keys that the constructor reads on its current-format path, so renaming a key
        /// here needs the same change there. The constructor also still reads "_functionName" and
        /// "_buttonText" from old documents.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_functionName", _toolFunctionName);
            info.AddValue("_buttonText", _buttonText);
            info.AddValue("_textColor", _textColor);
            info.AddValue("_buttonColor", _buttonColor);
            info.AddValue("Bounds", _bounds);
            info.AddValue("FontSize", _fontSize);
            ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
        }

        /// <summary>
        /// Applies only to documents from version 43 up to, but not including, 46. A loaded color
        /// whose ARGB value equals the RunButton default is replaced by that default object. For
        /// example, at version 44 a text color with ForeColorDefault's ARGB becomes
        /// RunButton.ForeColorDefault itself, while any other color keeps the loaded value.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            if (context.Version >= 43 && context.Version < 46)
            {
                if (_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
                {
                    _textColor = RunButton.ForeColorDefault;
                }
                if (_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
                {
                    _buttonColor = RunButton.BackColorDefault;
                }
            }
        }

        public override void Dispose()
        {
            // Detaches each control's Disposed handler, so a later disposal of that control no
            // longer calls RemoveBindings on this descriptor. The map is cleared only after the
            // loop.
            foreach (var binding in _bindings)
            {
                binding.Key.Disposed -= MomentaryButton_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public ParameterName ParameterName
        {
            get { return _toolFunctionName.ParameterName; }
            set
            {
                // Assigning the current name does nothing and records no undo entry. The new name
                // is checked against the current device: if DeviceApplications has no function
                // descriptor for it, ArgumentException is thrown and the field is left unchanged.
                if (_toolFunctionName.ParameterName.Equals(value))
                    return;
                var prepostToolParameterName = new ToolParameterName(_toolFunctionName.DeviceName, value);
                var deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                if (deviceApplications.FunctionDescriptor(prepostToolParameterName) == null)
                    throw new ArgumentException("Invalid ParameterName");
                // The undo operation is built before the field changes, so it captures the old
                // name.
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolFunctionName.ParameterName, value);
                _toolFunctionName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolFunctionName.DeviceName; }
            set
            {
                // Unlike ParameterName, a new device name is not validated against
                // DeviceApplications.
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolFunctionName.DeviceName, value);
                _toolFunctionName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
                _buttonText = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor TextColor
        {
            get { return _textColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
                _textColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
                _buttonColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
            set
            {
                var operation = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
                _fontSize = value;
                SignalPropertyChanged(operation);
            }
        }

        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public Image Image
        {
            get { return _image; }
            set
            {
                var operation = new EditImageOperation(this, "Image", _image, value);
                _image = value;
                SignalPropertyChanged(operation);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The undo record holds the whole old rectangle and a new one that keeps the
                // current Size. For example, moving the default bounds to (10, 5) records
                // (0,0,113,23) becoming (10,5,113,23).
                var operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Restricts the parameter choices for this button to descriptors whose data type is
            // MomentaryFunctionDescriptor.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(MomentaryFunctionDescriptor)); }
        }

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new MomentaryButtonDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its bindings and Disposed handler move to
        /// the copy. An unbound control is left alone, and the copy then has no bindings.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var momentaryButtonDescriptor = new MomentaryButtonDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as MomentaryButton);
                momentaryButtonDescriptor.AddBindings(control as MomentaryButton);
            }
            return momentaryButtonDescriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // Every stored setting is copied onto a new MomentaryButton, and its Tag points back
            // to this descriptor.
            MomentaryButton mt = new MomentaryButton();
            mt.Tag = this;
            mt.Bounds = _bounds;
            mt.ButtonText = _buttonText;
            mt.TextColor = _textColor;
            mt.ButtonColor = _buttonColor;
            mt.FontSize = _fontSize;
            mt.ParameterName = _toolFunctionName.ParameterName;
            mt.DeviceName = _toolFunctionName.DeviceName;
            mt.Image = _image;
            // Only controls created in design mode are bound and tracked in _bindings.
            if (isInDesignMode)
            {
                AddBindings(mt);
            }
            return mt;
        }

        #endregion

        #region Bindings

        private void AddBindings(MomentaryButton momentaryButton)
        {
            momentaryButton.Disposed += MomentaryButton_Disposed;
            // Dictionary.Add throws ArgumentException if the same control is bound twice.
            _bindings.Add(momentaryButton, new BindingCollection(this, momentaryButton,
                "Location", "Size", "ParameterName", "DeviceName", "ButtonText", "TextColor", "ButtonColor", "FontSize", "Image"));
        }

        /// <summary>
        /// The control must already be in _bindings; otherwise the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void RemoveBindings(MomentaryButton momentaryButton)
        {
            momentaryButton.Disposed -= MomentaryButton_Disposed;
            _bindings[momentaryButton].Dispose();
            _bindings.Remove(momentaryButton);
        }

        private void MomentaryButton_Disposed(object sender, EventArgs e)
        {
            // Drops the disposed control's bindings, so the map holds no disposed controls.
            RemoveBindings(sender as MomentaryButton);
        }

        #endregion

        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
        }

        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            indices.Add(ButtonText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the ButtonText setter, so the change is undoable and signalled. The
            // index is looked up from the parameter name's path and the default text.
            ButtonText = new LocalizedString(ButtonText.DefaultText, 
                LocalizationProvider.GetLocalizationIndex(_toolFunctionName.ParameterName.AsArray, ButtonText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default text, and also goes through the setter.
            ButtonText = new LocalizedString(ButtonText.DefaultText);
        }

        public System.Collections.Generic.List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            System.Collections.Generic.List<SearchResultItem> result = new System.Collections.Generic.List<SearchResultItem>();
            // Returns at most one item: the button text, when it matches the pattern.
            // Regex.IsMatch throws ArgumentException on an invalid pattern.
            if (ButtonText != null)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
                {
                    result.Add(new SearchResultItem(false, ButtonText.ToString()));
                }
            }

            return result;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer gets the font size in pixels and both colors as System.Drawing colors.
            formatter.RenderMomentaryButton(_toolFunctionName, ButtonText, ButtonColor.DrawingColor, TextColor.DrawingColor,
                Image, FontSize.AsPixels, Location, Size, IsShared);
        }
    }
}
