/*
 * Describes an LED indicator tied to one boolean tool parameter and builds LedRow controls from
 * it. It holds the identifier, bounds, colors, reverse-logic and update flags. It writes and reads
 * them through custom serialization that handles several document versions. Every property setter
 * records an undoable edit before it signals the change. In design mode CreateControl ties each
 * new row to the descriptor through a BindingCollection kept in _bindings. That entry stays until
 * the row is disposed, the descriptor is disposed, or DeepCopy(Control) moves it to a copy.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Serialization;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;
    using Obtanix.ToolKit.ColorRepresentations;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.Tool.UndoRedo;
    using Obtanix.ToolKit.ToolGraph;

    [Serializable]
    public class LedViewDescriptor :
        Node,
        IControlDescriptor
    {
        public const int DefaultNonGroupedHeight = 19;

        public const int DefaultWidth = 400;

        private const int DefaultRowHeight = 26;

        private LocalizedString _identifier;

        private ToolParameterName _toolParameterName;

        /// <summary>
        /// New descriptors start at the origin, 400 wide and 26 high. The height comes from
        /// DefaultRowHeight, not from DefaultNonGroupedHeight.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, DefaultWidth, DefaultRowHeight);

        private bool _updateContinuously = true;

        private bool _reverseLogic;

        private ToolControlViewModelBase.IdentifierPosition _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Right;

        private SerializableColor _trueColor = new SerializableColor(Color.Red);

        /// <summary>
        /// The default false color uses the same components as the Red case of the _ledColor switch
        /// in the deserialization constructor.
        /// </summary>
        private SerializableColor _falseColor = new SerializableColor((byte)255, (byte)25, (byte)0, (byte)0);

        /// <summary>
        /// Maps each design-mode LedRow built by this descriptor to the BindingCollection that
        /// links it to this descriptor's properties. Every key is a LedRow added by AddBindings.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        #region Constructors

        /// <summary>
        /// Copy constructor used by both DeepCopy overloads. The identifier and the tool parameter
        /// name are rebuilt through their own constructors instead of reusing the source's
        /// references. _bindings is not copied, so the copy starts with no bound controls.
        /// </summary>
        private LedViewDescriptor(LedViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _identifier = new LocalizedString(descriptor._identifier);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _reverseLogic = descriptor._reverseLogic;
            _trueColor = descriptor._trueColor;
            _falseColor = descriptor._falseColor;
            _identifierPosition = descriptor._identifierPosition;
        }

        /// <summary>
        /// The identifier is looked up from ApplicationProperties for the given name. The name
        /// object is stored as passed, and the other fields keep their initializer values.
        /// </summary>
        public LedViewDescriptor(ToolParameterName toolParameterName)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
        }

        /// <summary>
        /// The stream context may carry a DocumentSerializationContext. Without one, every version
        /// check below reads the newest layout.
        /// </summary>
        protected LedViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentSerializationContext = context.Context as DocumentSerializationContext;

            // If _paramName can be read as a ToolParameterName it is used directly. Otherwise it
            // is read as the older parameter name type and paired with a null device name.
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
#pragma warning disable 618
                // This is the previous typeof(ParameterName), kept for serialization backward compatibility.
                _toolParameterName = new ToolParameterName(
                    (DeviceName)null,
                    info.Get<Sid.Descriptors.ParameterName>("_paramName"));
#pragma warning restore 618
            }

            // Read at every version. SerializationInfo.GetBoolean throws if the entry is missing.
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = info.Get<Rectangle>("Bounds");

            // Version 31 and later, or no context, hold a LocalizedString under _identifier.
            // Version 30 and earlier hold plain text under Identifier, so version 30 takes the
            // else branch.
            if (documentSerializationContext == null || documentSerializationContext.Version > 30)
            {
                _identifier = info.Get<LocalizedString>("_identifier");
            }
            else
            {
                _identifier = new LocalizedString(info.GetString("Identifier"));
            }

            if (documentSerializationContext == null || documentSerializationContext.Version >= 24)
            {
                // Read from version 24 on; earlier documents keep false. This goes through the
                // setter, so loading also builds an undo operation and signals a change, unlike
                // the fields set directly.
                ReverseLogic = info.GetBoolean("_reverseLogic");
            }

            // Colors come in three layouts. Version 44 and later, or no context, hold
            // SerializableColor. Versions 30 to 43 hold Color values converted through ToArgb.
            // Earlier versions hold one LedColor that selects a fixed pair. For example, version
            // 35 reads two Color entries and version 20 reads _ledColor.
            if (documentSerializationContext == null || documentSerializationContext.Version >= 44)
            {
                _trueColor = info.Get<SerializableColor>("_trueColor");
                _falseColor = info.Get<SerializableColor>("_falseColor");
            }
            else if (documentSerializationContext != null && documentSerializationContext.Version >= 30)
            {
                var color = info.Get<Color>("_trueColor");
                _trueColor = new SerializableColor((uint)color.ToArgb());

                color = info.Get<Color>("_falseColor");
                _falseColor = new SerializableColor((uint)color.ToArgb());
            }
            else
            {
                // A LedColor outside these three cases leaves both colors at their field defaults.
                switch (info.Get<LedRow.LedColor>("_ledColor"))
                {
                    case LedRow.LedColor.Green:
                        _trueColor = new SerializableColor((uint)Color.LimeGreen.ToArgb());
                        _falseColor = new SerializableColor((byte)255, (byte)0, (byte)25, (byte)0);
                        break;

                    case LedRow.LedColor.Red:
                        _trueColor = new SerializableColor((uint)Color.Red.ToArgb());
                        _falseColor = new SerializableColor((byte)255, (byte)25, (byte)0, (byte)0);
                        break;

                    case LedRow.LedColor.Yellow:
                        _trueColor = new SerializableColor((uint)Color.Yellow.ToArgb());
                        _falseColor = new SerializableColor((byte)255, (byte)25, (byte)25, (byte)0);
                        break;
                }
            }

            // Optional at every version; when it is absent the Right default remains.
            if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Writes only the newest layout, which the constructor reads when there is no context or
        /// the version is 44 or later.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("_trueColor", _trueColor);
            info.AddValue("_falseColor", _falseColor);
            info.AddValue("_identifierPosition", _identifierPosition);
        }
        #endregion

        /// <summary>
        /// Each row's Disposed handler is detached before its binding is disposed. Otherwise a
        /// later disposal of that row would call RemoveBindings on a cleared dictionary, and the
        /// indexer would throw KeyNotFoundException.
        /// </summary>
        public override void Dispose()
        {
            foreach (var pair in _bindings)
            {
                pair.Key.Disposed -= LedRow_Disposed;
                pair.Value.Dispose();
            }

            _bindings.Clear();

            base.Dispose();
        }

        #region Properties

        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }

            set
            {
                // Each setter follows the same order: capture the old and new values in an undo
                // operation, change the field, then pass the operation to SignalPropertyChanged.
                var undoOp = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public Point Location
        {
            get
            {
                return _bounds.Location;
            }

            set
            {
                // The undo operation records whole rectangles, with the new location combined with
                // the current Size.
                var undoOp = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public Size Size
        {
            get
            {
                return _bounds.Size;
            }

            set
            {
                // The new rectangle pairs the current Location with the new size.
                var undoOp = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }

            set
            {
                // Setting an equal name returns without an undo entry or change signal.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                var toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // The new name, paired with the current device name, is checked against the
                // DeviceApplications service. An unknown parameter throws before any state
                // changes.
                var deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));

                if (deviceApplications.ParameterDescriptor(toolParameterName) == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                var undoOp = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                // Changes the stored ToolParameterName object in place instead of replacing it.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }

            set
            {
                // Unlike ParameterName, a new device name is neither compared with the old one nor
                // validated.
                var undoOp = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public bool ReverseLogic
        {
            get
            {
                return _reverseLogic;
            }

            set
            {
                var undoOp = new EditOperation<bool>(this, "ReverseLogic", _reverseLogic, value);
                _reverseLogic = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public SerializableColor TrueColor
        {
            get { return _trueColor; }
            set
            {
                var undoOp = new EditOperation<SerializableColor>(this, "TrueColor", _trueColor, value);
                _trueColor = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public SerializableColor FalseColor
        {
            get { return _falseColor; }
            set
            {
                var undoOp = new EditOperation<SerializableColor>(this, "FalseColor", _falseColor, value);
                _falseColor = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }

            set
            {
                var undoOp = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(undoOp);
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set
            {
                var undoOp = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(undoOp);
            }
        }
        #endregion

        #region ICompatibleTypesFilterProvider

        /// <summary>
        /// Restricts the parameters offered for this LED to those whose data type descriptor is
        /// BooleanDescriptor.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(BooleanDescriptor));
            }
        }
        #endregion

        #region IControlDescriptor implementation

        public IControlDescriptor DeepCopy()
        {
            return new LedViewDescriptor(this);
        }

        /// <summary>
        /// If the control is bound here, its binding moves to the copy. It is removed here, which
        /// also detaches Disposed, and then registered on the copy. Keys of _bindings are always
        /// LedRows, so the casts succeed for any control found there.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var deepCopy = new LedViewDescriptor(this);

            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as LedRow);
                deepCopy.AddBindings(control as LedRow);
            }

            return deepCopy;
        }

        public Control CreateControl(
            bool isInDesignMode,
            IServiceProvider serviceProvider,
            PresentationFactory presentationFactory)
        {
            // The row gets its initial values from the fields, and Tag points back at this
            // descriptor.
            var ledRow = new LedRow
                {
                    Tag = this,
                    Bounds = _bounds,
                    Identifier = _identifier,
                    UpdateContinuously = _updateContinuously,
                    ReverseLogic = _reverseLogic,
                    ParameterName = _toolParameterName.ParameterName,
                    DeviceName = _toolParameterName.DeviceName,
                    TrueColor = _trueColor,
                    FalseColor = _falseColor
                };

            // Only design-mode rows are registered in _bindings and linked to the descriptor's
            // properties.
            if (isInDesignMode)
            {
                AddBindings(ledRow);
            }

            return ledRow;
        }

        public void Export(
            IParameterDocument paramDoc,
            ParameterName hierarchicalName,
            IExportFormatter formatter,
            CultureInfo cultureInfo)
        {
            // The parameter is found by parameter name alone. Missing or read-restricted
            // parameters are skipped. Otherwise the identifier text becomes a subordinate of
            // hierarchicalName, and the value, formatted with cultureInfo, is rendered under it.
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);

            if (parameter != null && !parameter.IsReadRestricted)
            {
                hierarchicalName.AddSubordinate(Identifier.ToString());
                formatter.RenderBasicParameter(hierarchicalName, parameter.ValueAsString(null, cultureInfo));
            }
        }

        private void AddBindings(LedRow ledRow)
        {
            // Subscribing to Disposed lets the entry remove itself when the row goes away.
            // Dictionary.Add throws if the same row is registered twice.
            ledRow.Disposed += LedRow_Disposed;

            // These are the property names the BindingCollection links between this descriptor and
            // the row.
            _bindings.Add(
                ledRow,
                new BindingCollection(
                    this,
                    ledRow,
                    "Identifier",
                    "Location",
                    "Size",
                    "ParameterName",
                    "DeviceName",
                    "ReverseLogic",
                    "TrueColor",
                    "FalseColor",
                    "UpdateContinuously"));
        }

        private void RemoveBindings(LedRow ledRow)
        {
            // The row must be registered, because the indexer throws KeyNotFoundException
            // otherwise. The handler is detached first so the row can't trigger a second removal.
            ledRow.Disposed -= LedRow_Disposed;
            _bindings[ledRow].Dispose();
            _bindings.Remove(ledRow);
        }

        private void LedRow_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as LedRow);
        }
        #endregion IControlDescriptor

        #region ISpecificationChangeListener implementation

        /// <summary>
        /// Has an empty body, so specification changes don't alter this descriptor.
        /// </summary>
        public void SpecificationChanged(
            DeviceApplications deviceApplications,
            IUserMessages specificationChangedReport,
            ISynchronizeInvoke synchronizingObject)
        {
        }
        #endregion

        #region ISearchable

        public List<SearchResultItem> SearchText(
            string searchExpression,
            RegexOptions options,
            ISearchableParameterDocument parameterDocument)
        {
            var result = new List<SearchResultItem>();

            // Only the identifier is searched, using the caller's regex options, and an invalid
            // expression makes Regex.IsMatch throw. For example, "^Pump" on the identifier "Pump
            // running" yields one item holding that text.
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                result.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            return result;
        }
        #endregion ISearchable

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds exactly one entry, the identifier's localization index, to the caller's
            // collection.
            indices.Add(Identifier.LocalizationIndex);
        }

        /// <summary>
        /// Assigning through the Identifier setter makes this undoable. The index is computed from
        /// the parameter name as an array plus the identifier's default text.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Identifier = new LocalizedString(
                _identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds the identifier from its default text without an index, again through the
            // undoable setter.
            Identifier = new LocalizedString(_identifier.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // The full tool parameter name, device included, is passed along with IsShared from
            // Node. The colors are converted through DrawingColor.
            formatter.RenderLedRow(
                _toolParameterName,
                Identifier,
                ReverseLogic,
                TrueColor.DrawingColor,
                FalseColor.DrawingColor,
                UpdateContinuously,
                Location,
                Size,
                IsShared);
        }
    }
}
