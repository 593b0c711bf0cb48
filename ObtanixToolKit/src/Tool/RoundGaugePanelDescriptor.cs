/*
 * Holds the saved settings of a round gauge panel (bounds, identifier, number format, tool
 * parameter name, range, multiplier, units, colors, face fill, border flag, reference lines and
 * enumeration) and builds RoundGaugePanel controls from them. Every public setter records the old
 * and new value in an edit operation before assigning, then passes that operation to
 * SignalPropertyChanged. Controls created in design mode are kept in _bindings with a
 * BindingCollection, and the descriptor registers itself as the extender provider that supplies
 * Units and Enumeration to them. Changes of parameter descriptor go through
 * SetParameterDescriptor, which refreshes the enumeration, pushes it to bound gauges and may
 * overwrite the units. The serialization constructor accepts older document versions by checking
 * the version number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The two ProvideProperty attributes pair with GetUnits/SetUnits and GetEnumeration below, and
    /// CanExtend limits these extended properties to panels that have a binding to this descriptor.
    /// </summary>
    [Serializable]
    [ProvideProperty("Units", typeof(RoundGaugePanel))]
    [ProvideProperty("Enumeration", typeof(RoundGaugePanel))]
    public class RoundGaugePanelDescriptor : Node, IControlDescriptor, IExtenderProvider, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Range used by the public constructor when the parameter descriptor has no Minimum or no
        /// Maximum.
        /// </summary>
        private const float DefaultMinValue = 0f;
        private const float DefaultMaxValue = 100f;

        /// <summary>
        /// A new gauge starts at the origin, 160 wide and 180 high; deserialization and the copy
        /// constructor replace this value.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 160, 180); // Default for bounds

        private LocalizedString _identifier;
        private NumberFormat _numberFormat = new NumberFormat();
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Assigned only by SetParameterDescriptor and the copy constructor. It is neither written
        /// by GetObjectData nor read back, so after deserialization it stays null until
        /// SpecificationChanged supplies a descriptor; the Units setter skips its units check while
        /// it is null.
        /// </summary>
        private Obtanix.Sid.Descriptors.ParameterDescriptor _parameterDescriptor;
        private float _minimumValue;
        private float _maximumValue;
        private float _multiplier = 1.0f;
        private LocalizedString _units = new LocalizedString(string.Empty);
        /// <summary>
        /// Starts as the shared null enumeration object rather than null, so code that reads the
        /// enumeration before a descriptor is set still has an instance.
        /// </summary>
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        //Standard Gauge
        private SerializableColor _sweepColor = RoundGauge.SweepDefaultColor;
        private SerializableColor _needleColor = RoundGauge.NeedleDefaultColor;
        private SerializableColor _foregroundColor = RoundGauge.ForegroundDefaultColor;
        private SerializableGradient _faceFill = RoundGauge.GaugeFaceDefaultFill;
        private bool _showBorder = true;
        /// <summary>
        /// Lazily built cache of the reference-line children; AddChild and RemoveChild keep it in
        /// the same order as Children.
        /// </summary>
        private ObservableCollection<ReferenceLine.ReferenceLine> _referenceLines;
        
        /// <summary>
        /// One entry per design-mode control made by CreateControl. Removing the descriptor as
        /// extender provider in Dispose and in RoundGaugePanel_Disposed depends on this count.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Identifier, units and tool parameter name are wrapped in new instances, so setters such
        /// as ParameterName, which mutate _toolParameterName in place, do not reach the source.
        /// Bindings are not copied, so the copy starts with no bound controls.
        /// </summary>
        private RoundGaugePanelDescriptor(RoundGaugePanelDescriptor other)
        {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _numberFormat = other._numberFormat;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _minimumValue = other._minimumValue;
            _maximumValue = other._maximumValue;
            _multiplier = other._multiplier;
            _units = new LocalizedString(other._units);
            _sweepColor = other._sweepColor;
            _needleColor = other._needleColor;
            _foregroundColor = other._foregroundColor;
            _faceFill = other._faceFill;
            _showBorder = other._showBorder;

            _parameterDescriptor = other._parameterDescriptor;
            _enumeration = other._enumeration;

            // Iterates other.ReferenceLines rather than other.Children, so only reference-line
            // children are copied; AddChild also puts each copy into this descriptor's
            // ReferenceLines cache.
            foreach (ReferenceLine.ReferenceLine child in other.ReferenceLines)
            {
                this.AddChild(child.DeepCopy());
            }
        }

        /// <summary>
        /// SetParameterDescriptor must run before the range is read, because it is what assigns
        /// _parameterDescriptor. Example: a descriptor with neither Maximum nor Minimum gives a
        /// range of 0 to 100. The toolParameterName object is stored as given, not copied.
        /// </summary>
        public RoundGaugePanelDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
            _maximumValue = (_parameterDescriptor.Maximum == null) ? DefaultMaxValue : _parameterDescriptor.Maximum.ConstantValue.AsFloat();
            _minimumValue = (_parameterDescriptor.Minimum == null) ? DefaultMinValue : _parameterDescriptor.Minimum.ConstantValue.AsFloat();
        }

        protected RoundGaugePanelDescriptor(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            // documentContext is null when the context is not a DocumentSerializationContext; the
            // checks below then read the current format.
            var documentContext = context.Context as DocumentSerializationContext;

            // A null context counts as the newest format. Version 13 and earlier stored a
            // converter under "_format" instead of a NumberFormat.
            if (documentContext == null || documentContext.Version > 13)
            {
                NumberFormat = info.Get<NumberFormat>("_numberFormat");
            }
            else
            {
                var formatClassConverter = info.Get<Version13FormatClassConverter>("_format");
                // The converted format is assigned only when the whole document has finished
                // deserializing; until then NumberFormat keeps the new NumberFormat from the field
                // initializer.
                documentContext.DeserializationFinished += delegate { NumberFormat = formatClassConverter.NumberFormat; };
            }

            _bounds = info.Get<Rectangle>("Bounds");

            // Init the identifier to be empty or 
            // a specific default string if LabelText was serialized.
            if (documentContext == null || documentContext.Version > 30)
            {
                _identifier = info.Get<LocalizedString>("_identifier");
                _units = info.Get<LocalizedString>("_units");
            }
            else
            {
                // Version 30 and earlier saved plain label and units text, which are wrapped here
                // without a localization index.
                _identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
                _units      = new LocalizedString(info.GetString("_roundGauge.Units"));
            }
            
            // Newer documents hold a ToolParameterName; older ones hold only a ParameterName,
            // which is given a null device name.
            if (info.CanGetValue("_roundGauge.ParameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName)info.GetValue("_roundGauge.ParameterName", typeof(ToolParameterName));
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("_roundGauge.ParameterName", typeof(ParameterName)));
            }

            _maximumValue = info.GetSingle("_roundGauge.MaximumValue");
            _minimumValue = info.GetSingle("_roundGauge.MinimumValue");

            _multiplier = info.GetSingle("_roundGauge.Multiplier");

            #region Version 28 compat: identifier for reference lines now saved as part of PropertyNameContainer
            // For version 29 and later, and for a null context, this block reads nothing, so
            // reference lines are not built from these flat keys. Older documents keyed each line
            // by index, e.g. i = 2 gives "ReferenceLines[2].Type".
            if (documentContext != null && documentContext.Version < 29)
            {
                // A missing count leaves refLineCount at 0, so no reference lines are created.
                int refLineCount = 0;
                if (info.Exists("ReferenceLines.Count"))
                {
                    refLineCount = info.GetInt32("ReferenceLines.Count");
                }

                for (int i = 0; i < refLineCount; i++)
                {
                    ReferenceLine.ReferenceLine refLine;
                    refLine                  = new ReferenceLine.ReferenceLine();
                    refLine.Type             = (ReferenceLine.ReferenceLine.ReferenceLineType)info.GetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "Type"), typeof(ReferenceLine.ReferenceLine.ReferenceLineType));

                    // A constant line takes only its value; the other branch reads a parameter
                    // name and possibly an update flag.
                    if (refLine.Type.Equals(ReferenceLine.ReferenceLine.ReferenceLineType.Constant))
                    {
                        refLine.ConstantValue = info.GetSingle(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "Value"));
                    }
                    else
                    {
                        // Version 27 stored a whole ParameterDescriptor for each line, and only
                        // its Name is kept. UpdateContinuously is read below only for version 28
                        // non-constant lines.
                        if (documentContext != null && documentContext.Version < 28)
                        {
                            // Version 27 used a parameter descriptor to saved the property name
                            // Version 28 just saves the property name as a string
                            ParameterDescriptor descriptor = (ParameterDescriptor)info.GetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "ParameterDescriptor"), typeof(ParameterDescriptor));
                            // UpdateContinuously will not get serialized, so let its default value be used
                            refLine.ParameterName = descriptor.Name;
                        }
                        else
                        {
                            // Version 28 uses the tool parameter name.
                            // Version 29+ also uses the tool param, it's just serialized alone instead of as a container.

                            ToolParameterName toolParamName = null;
                            // Version 28 lines may hold either a full ToolParameterName or a bare
                            // ParameterName, which gets a null device name, as for the gauge's own
                            // parameter above.
                            if (info.CanGetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "ParameterName"), typeof(ToolParameterName)))
                            {
                                toolParamName = (ToolParameterName)info.GetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "ParameterName"), typeof(ToolParameterName));
                            }
                            else
                            {
                                toolParamName = new ToolParameterName(null, (ParameterName)info.GetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "ParameterName"), typeof(ParameterName)));
                            }

                            if (toolParamName != null)
                            {
                                refLine.ParameterName = toolParamName.ParameterName;
                                refLine.DeviceName = toolParamName.DeviceName;
                            }
                        }

                        // documentContext is never null here, because the enclosing block runs
                        // only for a non-null context below version 29. This check therefore
                        // matches version 28 alone.
                        if (documentContext.Version >= 28)
                        {
                            refLine.UpdateContinuously = info.GetBoolean(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "UpdateContinuously"));
                        }
                    }

                    var color = (Color)info.GetValue(string.Format("{0}[{1}].{2}", "ReferenceLines", i, "ThresholdColor"), typeof(Color));
                    // The stored Color is packed into its ARGB value, as SerializableColor expects
                    // a uint.
                    refLine.ReferenceLineColor = new SerializableColor((uint)color.ToArgb());

                    // AddChild both attaches the node and inserts it into the ReferenceLines
                    // cache.
                    AddChild(refLine);
                }
            }
            #endregion
            // Before version 36 no enumeration was saved, so the null enumeration stands in.
            if (documentContext == null || documentContext.Version >= 36)
            {
                // Before version 36 no enumeration was saved, so older documents keep the null
                // enumeration.
                _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            }
            else
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }
            // Subscribes only after _enumeration has its final value, so the handler is attached
            // to the instance the descriptor keeps.
            SubscribeEnumerationChanged();

            if (documentContext == null || documentContext.Version >= 43)
            {
                _faceFill    = (SerializableGradient)info.GetValue("_roundGauge.FaceFill", typeof(SerializableGradient));
                _needleColor = (SerializableColor)info.GetValue("_roundGauge.NeedleColor", typeof(SerializableColor));
                _sweepColor  = (SerializableColor)info.GetValue("_roundGauge.SweepColor", typeof(SerializableColor));
                // The key is spelled "ForegrondColor" both here and in GetObjectData; the two must
                // stay identical or the foreground color will not round-trip.
                _foregroundColor = (SerializableColor)info.GetValue("_roundGauge.ForegrondColor", typeof(SerializableColor));
                _showBorder  = info.GetBoolean("_showBorder");
            }
            else
            {
                //Version 42 used System.Drawing.Color, which is a reference type and causes problems when stored directly in a serializable class
                //using the SerializableColor type addresses this issue.
                Color color = (Color)info.GetValue("_roundGauge.NeedleColor", typeof(System.Drawing.Color));
                // Only needle and sweep colors exist in these older documents; face fill,
                // foreground color and border flag keep their field-initializer defaults.
                _needleColor = new SerializableColor((uint)color.ToArgb());
                color = (Color)info.GetValue("_roundGauge.SweepColor", typeof(System.Drawing.Color));
                _sweepColor = new SerializableColor((uint)color.ToArgb());
            }
        }

        /// <summary>
        /// Always writes the newest key set, matching the branches the constructor takes for a null
        /// context or a high version. Reference lines and the parameter descriptor are not written
        /// here; the first is left to base.GetObjectData.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_identifier", _identifier);

            info.AddValue("Bounds", _bounds);
            info.AddValue("_numberFormat", NumberFormat);
            info.AddValue("_roundGauge.ParameterName", _toolParameterName);
            info.AddValue("_roundGauge.MaximumValue", _maximumValue);
            info.AddValue("_roundGauge.MinimumValue", _minimumValue);
            info.AddValue("_roundGauge.Multiplier", _multiplier);
            info.AddValue("_units", _units);
            info.AddValue("_roundGauge.SweepColor", _sweepColor);
            info.AddValue("_roundGauge.NeedleColor", _needleColor);
            info.AddValue("_roundGauge.ForegrondColor", _foregroundColor);
            info.AddValue("_roundGauge.FaceFill", _faceFill);
            info.AddValue("_showBorder", _showBorder);
            info.AddValue("_enumeration", _enumeration);
        }

        public override void Dispose()
        {
            // Each control's Disposed handler is detached before its BindingCollection is
            // disposed, so a later disposal of the control does not call RemoveBindings on an
            // entry that has already been cleared.
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= RoundGaugePanel_Disposed;
                binding.Value.Dispose();
            }
            // The descriptor is unregistered only if AddBindings had registered it, which is the
            // case whenever any binding exists.
            if (_bindings.Count > 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();

            // Stops EnumerationChanged from being called by an enumeration that may outlive this
            // descriptor.
            UnsubscribeEnumerationChanged();

            base.Dispose();
        }

        #region IControlDescriptor Members

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // Built before the assignment so that it captures the old value; the same pattern
                // in the setters below is what gives SignalPropertyChanged the old and new values.
                EditOperation<LocalizedString> op =
                    new EditOperation<LocalizedString>(this, "Identifier", this._identifier, value);

                this._identifier = value;
                this.SignalPropertyChanged(op);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The edit operation records whole rectangles. Example: with bounds (0,0,160,180),
                // setting Location to (10,20) records new bounds (10,20,160,180) while the size is
                // kept.
                EditBoundsOperation op = new EditBoundsOperation(this, "Location", this._bounds, new Rectangle(value, this.Size));
                this._bounds.Location = value;
                this.SignalPropertyChanged(op);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                // Same as Location, but it keeps the current location and replaces only the size.
                EditBoundsOperation op = new EditBoundsOperation(this, "Size", this._bounds, new Rectangle(this.Location, value));
                this._bounds.Size = value;
                this.SignalPropertyChanged(op);
            }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set 
            {
                EditOperation<NumberFormat> op =
                    new EditOperation<NumberFormat>(this, "NumberFormat", this._numberFormat, value);
                this._numberFormat = value;
                this.SignalPropertyChanged(op);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name does nothing and produces no edit operation.
                if (this._toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                ToolParameterName toolParamName = new ToolParameterName(this._toolParameterName.DeviceName, value);

                // The new name is resolved against the current device. An unknown name throws
                // before any field changes; otherwise the descriptor, enumeration and possibly
                // units are updated, and the units change signals its own edit operation before
                // the name's.
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(toolParamName);
                if (parameterDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                SetParameterDescriptor(parameterDescriptor, deviceApplications);

                EditOperation<ParameterName> op = new EditOperation<ParameterName>(this, "ParameterName", this._toolParameterName.ParameterName, value);
                // Mutates the existing ToolParameterName object in place, so anyone still holding
                // the instance given to the public constructor sees the change.
                this._toolParameterName.ParameterName = value;
                this.SignalPropertyChanged(op);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, this setter does no equality check or descriptor lookup
                // and always signals an edit operation.
                EditOperation<DeviceName> op =
                    new EditOperation<DeviceName>(this, "DeviceName", this._toolParameterName.DeviceName, value);
                this._toolParameterName.DeviceName = value;
                this.SignalPropertyChanged(op);
            }
        }

        public float MinimumValue
        {
            get { return _minimumValue; }
            set
            {
                // Accepts any value without comparing it to MaximumValue; the same holds for
                // MaximumValue against MinimumValue.
                EditOperation<float> op =
                    new EditOperation<float>(this, "MinimumValue", this._minimumValue, value);
                this._minimumValue = value;
                this.SignalPropertyChanged(op);
            }
        }

        public float MaximumValue
        {
            get { return _maximumValue; }
            set
            {
                EditOperation<float> op =
                    new EditOperation<float>(this, "MaximumValue", this._maximumValue, value);
                this._maximumValue = value;
                this.SignalPropertyChanged(op);
            }
        }

        public float Multiplier
        {
            get { return _multiplier; }
            set
            {
                EditOperation<float> op =
                    new EditOperation<float>(this, "Multiplier", this._multiplier, value);
                this._multiplier = value;
                this.SignalPropertyChanged(op);
            }
        }

        public LocalizedString Units
        {
            get { return _units; }
            // Reached from SetParameterDescriptor, SetUnits and the localization methods. When the
            // descriptor defines units, only a value with the same default text is accepted: with
            // descriptor units "rpm", "rpm" passes and "Hz" throws.
            private set
            {
                if (this._parameterDescriptor != null && !string.IsNullOrEmpty(this._parameterDescriptor.Units) && !value.DefaultText.Equals(this._parameterDescriptor.Units))
                {
                    throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", _parameterDescriptor.Name.DisplayName));
                }
                EditOperation<LocalizedString> op =
                    new EditOperation<LocalizedString>(this, "Units", this._units, value);
                this._units = value;
                this.SignalPropertyChanged(op);
            }
        }

        public SerializableColor SweepColor
        {
            get { return _sweepColor; }
            set
            {
                EditOperation<SerializableColor> op =
                    new EditOperation<SerializableColor>(this, "SweepColor", this._sweepColor, value);
                this._sweepColor = value;
                this.SignalPropertyChanged(op);
            }
        }

        public SerializableColor NeedleColor
        {
            get { return _needleColor; }
            set
            {
                EditOperation<SerializableColor> op =
                    new EditOperation<SerializableColor>(this, "NeedleColor", this._needleColor, value);
                this._needleColor = value;
                this.SignalPropertyChanged(op);
            }
        }

        public SerializableColor ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                EditOperation<SerializableColor> op =
                    new EditOperation<SerializableColor>(this, "ForegroundColor", this._foregroundColor, value);
                this._foregroundColor = value;
                this.SignalPropertyChanged(op);
            }
        }

        public SerializableGradient FaceFill
        {
            get { return _faceFill; }
            set
            {
                // Face fill uses its own gradient edit operation type rather than the generic
                // EditOperation.
                EditGradientOperation op =
                    new EditGradientOperation(this, "FaceFill", this._faceFill, value);
                this._faceFill = value;
                this.SignalPropertyChanged(op);
            }
        }

        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                EditOperation<bool> op =
                    new EditOperation<bool>(this, "ShowBorder", this._showBorder, value);
                this._showBorder = value;
                this.SignalPropertyChanged(op);
            }
        }

        public ObservableCollection<ReferenceLine.ReferenceLine> ReferenceLines
        {
            get
            {
                // Built on first access from the reference-line nodes currently in Children; after
                // that only AddChild and RemoveChild change it.
                if (_referenceLines == null)
                {
                    _referenceLines = new ObservableCollection<ReferenceLine.ReferenceLine>(
                        Children.Where(node => node is ReferenceLine.ReferenceLine).Cast<ReferenceLine.ReferenceLine>());
                }

                return _referenceLines;
            }
        }

        /// <summary>
        /// Read-only to callers; it changes only through SetParameterDescriptor, deserialization or
        /// the enumeration's own Changed event.
        /// </summary>
        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
        }

        public IControlDescriptor DeepCopy()
        {
            return new RoundGaugePanelDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its binding is moved to the copy: this
        /// descriptor drops the control and the copy binds it, registering itself as extender
        /// provider.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            RoundGaugePanelDescriptor copy = new RoundGaugePanelDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as RoundGaugePanel);
                copy.AddBindings(control as RoundGaugePanel);
            }
            return copy;
        }
        #endregion

        #region ICompatibleTypesFilterProvider Members

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Only parameters with float, integer or fixed-real data types can be chosen for a
                // gauge.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                            typeof(FloatDescriptor),
                            typeof(IntegerDescriptor),
                            typeof(FixedRealDescriptor));
            }
        }
        #endregion

        #region IGraphNode Members
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            RoundGaugePanel roundGaugePanel = new RoundGaugePanel();

            // Tag points back to the descriptor, so code holding the control can reach its
            // settings.
            roundGaugePanel.Tag = this;
            roundGaugePanel.Bounds = _bounds;

            roundGaugePanel.Identifier = _identifier;
            roundGaugePanel.NumberFormat = _numberFormat;
            roundGaugePanel.ParameterName = _toolParameterName.ParameterName;
            roundGaugePanel.DeviceName = _toolParameterName.DeviceName;
            roundGaugePanel.MinimumValue = _minimumValue;
            roundGaugePanel.MaximumValue = _maximumValue;
            roundGaugePanel.Multiplier = _multiplier;

            roundGaugePanel.UnitsText = _units;

            roundGaugePanel.SweepColor = _sweepColor;
            roundGaugePanel.NeedleColor = _needleColor;
            roundGaugePanel.ForegroundColor = _foregroundColor;

            roundGaugePanel.FaceFill = _faceFill;
            roundGaugePanel.ShowBorder = _showBorder;

            // The panel is given the same collection object that AddChild and RemoveChild edit.
            roundGaugePanel.ReferenceLines = this.ReferenceLines;

            roundGaugePanel.SetEnumeration(_enumeration);
            
            // Only design-mode controls are tracked; runtime controls get no bindings and no
            // extender properties.
            if (isInDesignMode)
            {
                AddBindings(roundGaugePanel);
            }

            return roundGaugePanel;
        }

        private void AddBindings(RoundGaugePanel roundGaugePanel)
        {
            // Lets the binding entry be removed when the control is disposed elsewhere.
            roundGaugePanel.Disposed += RoundGaugePanel_Disposed;

            ExtenderProviderService.Singleton.AddExtenderProvider(this);

            // Dictionary.Add throws if the same control is bound twice. Units and Enumeration are
            // not in this list; they are offered through the extender provider instead.
            _bindings.Add(roundGaugePanel,
                new BindingCollection(this, roundGaugePanel, 
                    "Identifier",
                    "Location",
                    "Size",
                    "NumberFormat",
                    "ParameterName", 
                    "DeviceName",
                    "MinimumValue",
                    "MaximumValue",
                    "Multiplier",
                    "SweepColor",
                    "NeedleColor",
                    "ForegroundColor",
                    "FaceFill",
                    "ShowBorder",
                    "ReferenceLines"));
        }

        private void RemoveBindings(RoundGaugePanel roundGaugePanel)
        {
            roundGaugePanel.Disposed -= RoundGaugePanel_Disposed;

            // The indexer throws if the control has no entry, so this is called only for controls
            // bound by AddBindings.
            _bindings[roundGaugePanel].Dispose();
            _bindings.Remove(roundGaugePanel);
        }

        private void RoundGaugePanel_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as RoundGaugePanel);

            // The descriptor stops being an extender provider once its last bound control is gone.
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }
        #endregion

        private void SetParameterDescriptor(ParameterDescriptor descriptor, IDescriptorProvider descrPrvdr)
        {
            this._parameterDescriptor = descriptor;
            // The old enumeration is unsubscribed before SetEnumeration replaces it, so its
            // Changed event no longer reaches this descriptor.
            UnsubscribeEnumerationChanged();
            SetEnumeration(descrPrvdr);
            SubscribeEnumerationChanged();
            foreach (Control gauge in _bindings.Keys)
            {
                ((RoundGaugePanel)gauge).SetEnumeration(_enumeration);
            }
            // Units are overwritten only when the descriptor defines them; otherwise the current
            // units stay in place.
            if (!string.IsNullOrEmpty(this._parameterDescriptor.Units))
            {
                this.Units = new LocalizedString(this._parameterDescriptor.Units);
            }
        }

        private void SetEnumeration(IDescriptorProvider descrPrvdr)
        {
            ParameterDescriptor baseParamDescr = this._parameterDescriptor;
            // When the parameter is defined by an expression, the enumeration comes from the
            // parameter the expression names on the same device, provided that one can be found;
            // otherwise the gauge's own descriptor is used.
            ExpressionDescriptor exprDescr = this._parameterDescriptor.ExpressionDescriptor;
            if (exprDescr != null)
            {
                ToolParameterName toolParamName = new ToolParameterName(this._toolParameterName.DeviceName, exprDescr.ParameterName);
                ParameterDescriptor descr = descrPrvdr.ParameterDescriptor(toolParamName);
                if (descr != null) { baseParamDescr = descr; }
            }

            this._enumeration = LocalizedEnumeration.Get(this._enumeration, baseParamDescr);
        }
        
        #region ISpecificationChangeListener Members
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
            ParameterDescriptor parameterDescriptor = deviceApplications.ParameterDescriptor(this._toolParameterName);
            // A parameter that no longer resolves keeps the old descriptor. After deserialization
            // _parameterDescriptor is null, so the first resolved descriptor is always applied.
            if (parameterDescriptor != null && parameterDescriptor.Equals(this._parameterDescriptor) == false)
            {
                this.SetParameterDescriptor(parameterDescriptor, deviceApplications);
            }
        }
        #endregion

        #region ISearchableText Members
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> results = new List<SearchResultItem>();

            // Identifier and units are matched separately, each giving at most one result;
            // Regex.IsMatch throws ArgumentException for an invalid pattern.
            if (this.Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            if (this.Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Units.ToString()));
            }

            return results;
        }
        #endregion

        #region ILocalizable Members
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the identifier and units indices, then those of the enumeration.
            indices.Add(this.Identifier.LocalizationIndex);
            indices.Add(this.Units.LocalizationIndex);
            this._enumeration.AddLocalizationIndicesTo(indices);
        }

        public void AssignLocalizationIndices()
        {
            // Each index is derived from the parameter name and the default text. Both assignments
            // go through the setters, so each signals an edit operation, and the units one still
            // passes the descriptor check because its default text is unchanged.
            this.Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            this.Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            this._enumeration.AssignLocalizationIndices();
        }

        public void ClearLocalizationIndices()
        {
            // Rewraps the default texts without an index, again through the setters, so edit
            // operations are signalled.
            this.Identifier = new LocalizedString(this._identifier.DefaultText);
            this.Units = new LocalizedString(this.Units.DefaultText);
            this._enumeration.ClearLocalizationIndicies();
        }
        #endregion

        #region IExtenderProvider Members
        public bool CanExtend(object extendee)
        {
            // Limits the extended properties to panels this descriptor has bound, so other gauges'
            // descriptors answer for their own panels.
            return (extendee is RoundGaugePanel) && _bindings.ContainsKey(extendee as Control);
        }
        #endregion

        #region Extended Properties

        public void SetUnits(Control roundGaugePanel, LocalizedString value)
        {
            // The Units setter may throw on a units mismatch, in which case the panel is left
            // unchanged; otherwise the accepted value is pushed to the given control.
            this.Units = value;
            ((RoundGaugePanel)roundGaugePanel).UnitsText = this.Units;
        }

        [Category("Appearance")]
        [Description("Engineering units for the parameter.")]
        public LocalizedString GetUnits(Control roundGaugePanel)
        {
            // The control argument is not used; every bound panel shows the descriptor's single
            // units value.
            return this.Units;
        }

        [Category("Appearance")]
        [Description("Localization indices for the enumeration.")]
        public LocalizedEnumeration GetEnumeration(Control roundGaugePanel)
        {
            return this._enumeration;
        }

        #endregion

        public override void AddChild(Node child)
        {
            // The child is cast to ReferenceLine, so other node types throw. If this is the first
            // access to ReferenceLines, the cache is built from Children, which already include
            // the child, so Contains is true and nothing is inserted.
            base.AddChild(child);
            if (!ReferenceLines.Contains((ReferenceLine.ReferenceLine)child))
            {
                // The insert index is the child's position among reference-line children. Example:
                // Children holding lines A and B, then C added, gives index 2.
                ReferenceLines.Insert(Children.Where(node => node is ReferenceLine.ReferenceLine).ToList().IndexOf(child), (ReferenceLine.ReferenceLine)child);
            }
        }

        public override void RemoveChild(Node child)
        {
            // Removes from Children first; the cache entry is removed only if it is present.
            base.RemoveChild(child);

            if (ReferenceLines.Contains((ReferenceLine.ReferenceLine)child))
            {
                ReferenceLines.Remove((ReferenceLine.ReferenceLine)child);
            }
        }

        public override bool CanMoveChildDown(Node child)
        {
            // Reference lines cannot be reordered among the children.
            return false;
        }

        public override bool CanMoveChildUp(Node child)
        {
            return false;
        }

        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            // The same enumeration instance is pushed to every bound gauge, and the change is
            // signalled by property name rather than with an edit operation.
            foreach (Control gauge in _bindings.Keys)
            {
                ((RoundGaugePanel)gauge).SetEnumeration(_enumeration);
            }

            this.SignalPropertyChanged("Enumeration");
        }
        
        private void SubscribeEnumerationChanged()
        {
            // The null check lets these calls run before an enumeration is set; removing a new
            // delegate works because delegate removal compares target and method.
            if (this._enumeration != null)
            {
                this._enumeration.Changed += new Action<LocalizedEnumeration>(EnumerationChanged);
            }
        }
        private void UnsubscribeEnumerationChanged()
        {
            if (this._enumeration != null)
            {
                this._enumeration.Changed -= new Action<LocalizedEnumeration>(EnumerationChanged);
            }
        }

        public override void Specify(Obtanix.ToolKit.ToolGraph.IGraphRenderer formatter)
        {
            // Passes the parameter, text, range, multiplier, format, needle and sweep colors
            // converted to drawing colors, bounds and the base IsShared flag; face fill,
            // foreground color, border and reference lines are not passed to the renderer.
            formatter.RenderRoundGauge(
                _toolParameterName,
                Identifier,
                this.MinimumValue,
                this.MaximumValue,
                this.Multiplier,
                NumberFormat,
                Units,
                this.NeedleColor.DrawingColor,
                this.SweepColor.DrawingColor,
                this.Location,
                this.Size
                , IsShared
            );
        }
    }
}
