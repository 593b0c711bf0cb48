/*
 * Describes a serializable toggle button bound to a tool parameter, holding separate text, colors
 * and image for the true and false states plus font size and bounds. Each property setter builds
 * an edit operation from the old and new value, stores the new value, then passes the operation to
 * SignalPropertyChanged. The deserialization constructor reads older document layouts by branching
 * on the document version and converting legacy values. It also registers DeserializationFinished
 * to normalize colors once the whole document is loaded. GetObjectData always writes the newest
 * layout, and Specify, Export and CreateControl hand the stored values to a renderer, an export
 * formatter or a presentation factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.TestEnv;
using Obtanix.ToolKit.Tool.TypeConverters;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Descriptor of one toggle button on a tool surface; the paired true and false fields give its
    /// appearance in each state.
    /// </summary>
    [Serializable]
    public class ToggleButtonDescriptor : Node, IControlDescriptor
    {
        private bool _updateContinuously;
        private bool _reverseLogic;
        private ToolParameterName _toolParameterName;
        private LocalizedString _trueText;
        private LocalizedString _falseText;
        /// <summary>
        /// Default placement is 113 by 23 at the origin; Location and Size read and change parts of
        /// this one rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 113, 23);
        /// <summary>
        /// These RunButton defaults are also what the ShouldSerialize methods and
        /// DeserializationFinished compare against.
        /// </summary>
        private SerializableFontSize _fontSize = RunButton.DefaultFontSize;
        private SerializableColor _trueButtonColor = RunButton.BackColorDefault;
        private SerializableColor _falseButtonColor = RunButton.BackColorDefault;
        private SerializableColor _trueTextColor = RunButton.ForeColorDefault;
        private SerializableColor _falseTextColor = RunButton.ForeColorDefault;
        private Image _trueImage;
        private Image _falseImage;

        #region Constructors

        /// <summary>
        /// Copy constructor that does a deep copy.
        /// </summary>
        private ToggleButtonDescriptor(ToggleButtonDescriptor descriptor)
        {
            // The parameter name and both texts are rebuilt from the source, while the other
            // fields are assigned directly. The ParameterName and DeviceName setters change
            // _toolParameterName in place, so a shared instance would carry edits on the copy back
            // to the original.
            _bounds = descriptor._bounds;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _fontSize = descriptor._fontSize;
            _reverseLogic = descriptor._reverseLogic;
            _trueText = new LocalizedString(descriptor._trueText);
            _falseText = new LocalizedString(descriptor._falseText);
            _trueTextColor = descriptor._trueTextColor;
            _falseTextColor = descriptor._falseTextColor;
            _trueButtonColor = descriptor._trueButtonColor;
            _falseButtonColor = descriptor._falseButtonColor;
            _trueImage = descriptor._trueImage;
            _falseImage = descriptor._falseImage;
        }

        public ToggleButtonDescriptor(ToolParameterName toolParameterName)
        {
            // The given instance is stored without copying, so later in-place edits through
            // ParameterName or DeviceName also reach the caller's object. Fields not set here keep
            // their initializer defaults.
            this._toolParameterName = toolParameterName;
            _trueText = new LocalizedString("True");
            _falseText = new LocalizedString("False");
        }

        // deserialization constructor
        protected ToggleButtonDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // docContext is null when the streaming context carries no
            // DocumentSerializationContext. Every version check below then takes the newest-format
            // branch, and no finish handler is registered.
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;

            // Newer documents store a full ToolParameterName under this key; older ones store a
            // bare ParameterName, which is wrapped with a null device name.
            if (info.CanGetValue("_parameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_parameterName");
            }
            else
            { // For document versions prior to SpecChange 34.
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_parameterName"));
            }
            _updateContinuously = info.GetBoolean("_updateContinuously");

            _bounds = info.Get<Rectangle>("Bounds");

            // Font size has three layouts. Before version 51 it is a float in GDI units, from 51
            // to 54 a float in DIP units, and from 55 on, or with no context, a
            // SerializableFontSize. For example, version 52 with 9.0 gives SerializableFontSize(9,
            // DipFontSize). If the float cannot be read, _fontSize keeps RunButton.DefaultFontSize
            // from the field initializer.
            if (docContext != null && docContext.Version < 51)
            {
                try
                {
                    float legacyFontSizeValue = info.GetSingle("FontSize");
                    _fontSize = new SerializableFontSize(legacyFontSizeValue, SerializableFontSize.Units.GdiFontSize);
                }
                catch
                {
                    //do nothing if this value was unset
                }
            }
            else if (docContext != null && docContext.Version < 55)
            {
                try
                {
                    float legacyFontSizeValue = info.GetSingle("FontSize");
                    _fontSize = new SerializableFontSize(legacyFontSizeValue, SerializableFontSize.Units.DipFontSize);
                }
                catch
                {
                    //do nothing if this value was unset
                }
            }
            else
            {
                _fontSize = info.Get<SerializableFontSize>("FontSize");
            }

            _reverseLogic = info.GetBoolean("_reverseLogic");
            // Documents up to version 30 stored the texts as plain strings, which are wrapped here
            // in LocalizedString values without a localization index.
            if ((docContext == null) || (docContext.Version > 30))
            {
                _trueText = info.Get<LocalizedString>("_trueButtonText");
                _falseText = info.Get<LocalizedString>("_falseButtonText");
            }
            else
            {
                _trueText = new LocalizedString(info.GetString("_trueButtonText"));
                _falseText = new LocalizedString(info.GetString("_falseButtonText"));
            }
            // From version 43 the colors are SerializableColor values. Older documents stored
            // Color values: an empty button color becomes SystemColors.Control, but an empty text
            // color is kept as is.
            if ((docContext == null) || (docContext.Version >= 43))
            {
                _trueTextColor = info.Get<SerializableColor>("_trueTextColor");
                _trueButtonColor = info.Get<SerializableColor>("_trueButtonColor");
                _falseTextColor = info.Get<SerializableColor>("_falseTextColor");
                _falseButtonColor = info.Get<SerializableColor>("_falseButtonColor");
            }
            else
            {
                Color color;
                color = info.Get<Color>("_trueTextColor");
                _trueTextColor = new SerializableColor(color);
                color = info.Get<Color>("_trueButtonColor");
                if (color == Color.Empty)
                {
                    color = SystemColors.Control;
                }
                _trueButtonColor = new SerializableColor(color);
                color = info.Get<Color>("_falseTextColor");
                _falseTextColor = new SerializableColor(color);
                color = info.Get<Color>("_falseButtonColor");
                if (color == Color.Empty)
                {
                    color = SystemColors.Control;
                }
                _falseButtonColor = new SerializableColor(color);
            }

            // Postpones the color normalization in DeserializationFinished until the whole
            // document has been read.
            if (docContext != null)
            {
                docContext.DeserializationFinished += DeserializationFinished;
            }

            // Image keys must match those used by SerializeImage in GetObjectData.
            _trueImage = ImageRepository.Singleton.DeserializeImage("TrueImage", info, context);
            _falseImage = ImageRepository.Singleton.DeserializeImage("FalseImage", info, context);
        }

        #endregion Constructors

        #region Serialization support
        /// <summary>
        /// Always writes the newest layout: a ToolParameterName, LocalizedString texts,
        /// SerializableColor colors and a SerializableFontSize. These are the branches the
        /// deserialization constructor takes for a current version. Key names must stay identical
        /// to the ones read there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_parameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_trueButtonText", _trueText);
            info.AddValue("_trueTextColor", _trueTextColor);
            info.AddValue("_trueButtonColor", _trueButtonColor);
            info.AddValue("_falseButtonText", _falseText);
            info.AddValue("_falseTextColor", _falseTextColor);
            info.AddValue("_falseButtonColor", _falseButtonColor);

            info.AddValue("Bounds", _bounds);
            info.AddValue("FontSize", _fontSize);

            ImageRepository.Singleton.SerializeImage(_trueImage, "TrueImage", info, context);
            ImageRepository.Singleton.SerializeImage(_falseImage, "FalseImage", info, context);
        }

        /// <summary>
        /// Only documents from versions 43 to 45 are touched. A color whose ARGB value equals the
        /// RunButton default is replaced by the default instance itself. Equals comparisons against
        /// those defaults, such as in the ShouldSerialize methods, then treat it as the default.
        /// </summary>
        void DeserializationFinished(DocumentSerializationContext context)
        {
            if (context.Version >= 43 && context.Version < 46)
            {
                if (_trueTextColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue) { _trueTextColor = RunButton.ForeColorDefault; }
                if (_trueButtonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue) { _trueButtonColor = RunButton.BackColorDefault; }
                if (_falseTextColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue) { _falseTextColor = RunButton.ForeColorDefault; }
                if (_falseButtonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue) { _falseButtonColor = RunButton.BackColorDefault; }
            }
        }
        #endregion Serialization Support

        #region Description Properties
        /// <summary>
        /// Like the other plain setters, this one does not compare old and new values, so assigning
        /// the same value still creates an operation and signals a change.
        /// </summary>
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool ReverseLogic
        {
            get { return _reverseLogic; }
            set
            {
                var operation = new EditOperation<bool>(this, "ReverseLogic", _reverseLogic, value);
                _reverseLogic = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one returns early on an equal value. It also validates
        /// before changing anything: the current device plus the new parameter must resolve to a
        /// parameter descriptor in the DeviceApplications service, otherwise an ArgumentException
        /// leaves the state unchanged.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                if (_toolParameterName.ParameterName.Equals(value))
                    return;

                // Check if ParameterName is corrects
                var tpn = new ToolParameterName(_toolParameterName.DeviceName, value);
                if (((DeviceApplications)GetService(typeof(DeviceApplications))).ParameterDescriptor(tpn) == null)
                    throw new ArgumentException("Invalid ParameterName");

                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                // Mutates the shared ToolParameterName rather than replacing it.
                _toolParameterName.ParameterName = value;

                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// No validation here, unlike ParameterName; the device name is changed in place on the
        /// same ToolParameterName.
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString TrueText
        {
            get { return _trueText; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "TrueText", _trueText, value);
                _trueText = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString FalseText
        {
            get { return _falseText; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "FalseText", _falseText, value);
                _falseText = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor TrueTextColor
        {
            get { return _trueTextColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "TrueTextColor", _trueTextColor, value);
                _trueTextColor = value;
                SignalPropertyChanged(operation);
            }
        }
        /// <summary>
        /// Follows the ComponentModel ShouldSerialize naming pattern: false means the value equals
        /// the RunButton default, so designers and property grids treat it as unchanged.
        /// </summary>
        private bool ShouldSerializeTrueTextColor()
        {
            return !_trueTextColor.Equals(RunButton.ForeColorDefault);
        }

        public SerializableColor FalseTextColor
        {
            get { return _falseTextColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "FalseTextColor", _falseTextColor, value);
                _falseTextColor = value;
                SignalPropertyChanged(operation);
            }
        }
        private bool ShouldSerializeFalseTextColor()
        {
            return !_falseTextColor.Equals(RunButton.ForeColorDefault);
        }

        public SerializableColor FalseButtonColor
        {
            get { return _falseButtonColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "FalseButtonColor", _falseButtonColor, value);
                _falseButtonColor = value;
                SignalPropertyChanged(operation);
            }
        }
        private bool ShouldSerializeFalseButtonColor()
        {
            return !_falseButtonColor.Equals(RunButton.BackColorDefault);
        }

        public SerializableColor TrueButtonColor
        {
            get { return _trueButtonColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "TrueButtonColor", _trueButtonColor, value);
                _trueButtonColor = value;
                SignalPropertyChanged(operation);
            }
        }
        private bool ShouldSerializeTrueButtonColor()
        {
            return !_trueButtonColor.Equals(RunButton.BackColorDefault);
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
        /// <summary>
        /// Same default test as for the colors, against RunButton.DefaultFontSize.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !_fontSize.Equals(RunButton.DefaultFontSize);
        }

        public Image TrueImage
        {
            get { return _trueImage; }
            set
            {
                // Images use EditImageOperation instead of the generic EditOperation used by the
                // other setters.
                var operation = new EditImageOperation(this, "TrueImage", _trueImage, value);
                _trueImage = value;
                SignalPropertyChanged(operation);
            }
        }

        public Image FalseImage
        {
            get { return _falseImage; }
            set
            {
                var operation = new EditImageOperation(this, "FalseImage", _falseImage, value);
                _falseImage = value;
                SignalPropertyChanged(operation);
            }
        }

        #endregion

        #region Hidden Descriptor Properties
        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records the whole rectangle before and after. For example, with
                // bounds (0,0,113,23), setting Location to (10,5) records (0,0,113,23) to
                // (10,5,113,23).
                var operation = new EditBoundsOperation(this, "Location", _bounds,
                                                          new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                // Mirrors Location: the new rectangle keeps the current Location, and only the
                // size part of _bounds changes.
                var operation = new EditBoundsOperation(this, "Size", _bounds,
                                                         new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }
        #endregion Hidden Descriptor Properties

        #region IControlDescriptor Members

        /// <summary>
        /// Hidden from property browsers. The filter comes from FilterOnDataTypeDescriptor with
        /// BooleanDescriptor, which limits the parameters this control can be bound to.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Func<IParameterDescriptor, Boolean> CompatibleDescriptorFilter
        {
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor)); }
        }

        public IControlDescriptor DeepCopy()
        {
            // Goes through the private copy constructor, so the parameter name and texts are fresh
            // instances.
            return new ToggleButtonDescriptor(this);
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The factory builds the actual control from this descriptor; the descriptor itself
            // holds no control.
            return presentationFactory.BuildView(this, serviceProvider, isInDesignMode);
        }

        #endregion

        #region IExportable Members

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, Obtanix.DataAccess.IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // The lookup uses only the parameter name, not the device name. Nothing is exported
            // when the parameter is missing or read-restricted.
            var param = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (param != null && !param.IsReadRestricted)
            {
                // Appends to the caller's hierarchical name before rendering the value string in
                // the given culture.
                hierarchicalName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);
                formatter.RenderBasicParameter(hierarchicalName, param.ValueAsString(null, cultureInfo));
            }
        }

        #endregion // IExportable

        /// <summary>
        /// Intentionally empty body: a specification change leaves this descriptor unchanged.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
        }

        /// <summary>
        /// Implementing ISearchable
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            // The true and false texts are matched separately, so one search can return zero, one
            // or two items. A null text is skipped instead of matched.
            List<SearchResultItem> searchResults = new List<SearchResultItem>();

            if ((TrueText != null) && Regex.IsMatch(TrueText.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, TrueText.ToString()));
            }
            if ((FalseText != null) && Regex.IsMatch(FalseText.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, FalseText.ToString()));
            }

            return searchResults;
        }

        #region ILocalizable Members
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the true-text index first, then the false-text index.
            indices.Add(TrueText.LocalizationIndex);
            indices.Add(FalseText.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the property setters, so each new text creates an edit operation and a
            // change signal. The index is taken from the parameter name path together with the
            // text's default text.
            TrueText = new LocalizedString(TrueText.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, TrueText.DefaultText));
            FalseText = new LocalizedString(FalseText.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, FalseText.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds each text from its default text alone, dropping the index; like
            // AssignLocalizationIndices, this signals a change per text.
            TrueText = new LocalizedString(TrueText.DefaultText);
            FalseText = new LocalizedString(FalseText.DefaultText);
        }
        #endregion ILocalizable Members

        public override void Specify(IGraphRenderer formatter)
        {
            // Argument order puts each false-state value before its true-state value. Colors are
            // passed as drawing colors and the font size in pixels, and IsShared comes from the
            // base Node.
            formatter.RenderToggleButton(
                _toolParameterName,
                ReverseLogic,
                FalseText,
                TrueText,
                FalseTextColor.DrawingColor,
                TrueTextColor.DrawingColor,
                FalseButtonColor.DrawingColor,
                TrueButtonColor.DrawingColor,
                FalseImage,
                TrueImage,
                FontSize.AsPixels,
                UpdateContinuously,
                Location,
                Size,
                IsShared);
        }
    }
}
