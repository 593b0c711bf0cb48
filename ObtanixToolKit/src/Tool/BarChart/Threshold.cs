/*
 * Models one bar-chart threshold: a level that is either a fixed constant or read from a device
 * parameter, with a label, a color for bar values above it and a line-color mode. Property setters
 * record an EditOperation and then raise ThresholdChanged, and the serialization pair writes and
 * reads the same settings, converting older document layouts. For parameter thresholds,
 * ParametersAvailable resolves and checks the parameter, and SecurityLevelChanged then subscribes
 * ValueUpdated and either polls or requests one update. ValueUpdated parses each value into
 * _value. The chart's drawing and color-check calls read Value together with the validity flags
 * those steps set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid.Serialization;
using Obtanix.Tool.FilteredTreeViewEditor;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand a threshold in place to show its own
    /// properties.
    /// </summary>
    [Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
    public class Threshold : Node, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISerializable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ILocalizable, INotifyPropertyChanged, ICompatibleTypesFilterProvider
    {
        private LocalizedString _label;
        private IBasicParameter _parameter;
        private ToolParameterName _toolParameterName;
        private SerializableColor _aboveColor = new SerializableColor(Color.White);
        /// <summary>
        /// Last value parsed from the parameter; only read when Type is Parameter, and 0 until the
        /// first successful parse.
        /// </summary>
        private float _value;
        private float _constantValue;
        /// <summary>
        /// Set by ParametersAvailable when the parameter is missing, hidden or not numeric; cleared
        /// by ParametersUnavailable.
        /// </summary>
        private bool _parameterDoesNotExist;
        private bool _parameterReadRestricted;
        private ThresholdType _thresholdType;
        /// <summary>
        /// Becomes true once the parameter first reports a value, so ThresholdChanged fires only on
        /// that first valued update; ParametersUnavailable resets it.
        /// </summary>
        private bool _previousParameterValueState;
        private bool _updateContinuously;
        /// <summary>
        /// Device position of the error icon, stored by DrawThresholdText and read back by
        /// GetImagePosition.
        /// </summary>
        private PointF _realWorlImagePoint;
        private ThresholdLineColor _thresholdLineColor;
        private ThresholdDisplayType _displayType;

        #region Constructors

        /// <summary>
        /// Every other setting keeps its default: Type is Constant (the enum's zero member), the
        /// constant is 0, AboveColor is white and LineColor is AboveColor.
        /// </summary>
        internal Threshold(string label, ThresholdDisplayType displayType)
        {
            _label = new LocalizedString(label);
            _displayType = displayType;
        }

        /// <summary>
        /// Copies only the configuration. The resolved parameter, the last value and the state
        /// flags start fresh, and the name and label are copied into new instances while the color
        /// is assigned as is.
        /// </summary>
        private Threshold(Threshold threshold)
        {
            _toolParameterName = threshold._toolParameterName == null ? null : new ToolParameterName(threshold._toolParameterName);
            _label = new LocalizedString(threshold._label);
            _constantValue = threshold._constantValue;
            _thresholdType = threshold._thresholdType;
            _aboveColor = threshold._aboveColor;
            _updateContinuously = threshold._updateContinuously;
            _thresholdLineColor = threshold._thresholdLineColor;
            _displayType = threshold._displayType;
        }

        public Threshold DeepCopy()
        {
            return new Threshold(this);
        }

        /// <summary>
        /// The constant is written only for Constant thresholds, while the parameter name and
        /// UpdateContinuously are written for both types.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ParameterName", _toolParameterName);
            info.AddValue("Label", Label);
            if (Type.Equals(ThresholdType.Constant))
            {
                info.AddValue("Value", ConstantValue); 
            }
            info.AddValue("Type", Type);
            info.AddValue("AboveColor", AboveColor);
            info.AddValue("UpdateContinuously", UpdateContinuously);
            info.AddValue("LineColor", LineColor);
            info.AddValue("DisplayType", DisplayType);
        }

        /// <summary>
        /// Type must be read before the type-dependent fields, because it chooses whether "Value"
        /// or the parameter entries are present. The assignments go through the public setters, so
        /// each one builds an EditOperation.
        /// </summary>
        protected Threshold(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
            // Documents of version 30 or lower stored the label as a plain string, and a stream
            // without a document context is treated as current.
            if (documentContext == null || documentContext.Version > 30)
            {
                Label = info.Get<LocalizedString>("Label");
            }
            else
            {
                Label = new LocalizedString(info.GetString("Label"));
            }

            Type = info.Get<ThresholdType>("Type");
            DisplayType = info.Get<ThresholdDisplayType>("DisplayType");
            if (Type.Equals(ThresholdType.Constant))
            {
                ConstantValue = info.GetSingle("Value"); 
            }
            else
            {
                if (info.CanGetValue("ParameterName", typeof(ToolParameterName)))
                {
                    _toolParameterName = info.Get<ToolParameterName>("ParameterName");
                }
                else
                {
                    // Older streams stored a bare ParameterName, which is wrapped here with no
                    // device name.
                    _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("ParameterName"));
                }
                UpdateContinuously = info.GetBoolean("UpdateContinuously");
            }

            LineColor = info.Get<ThresholdLineColor>("LineColor"); 
            // Before version 43 the color was stored as a System.Drawing.Color under
            // "ThresholdColor".
            if (documentContext == null || documentContext.Version >= 43)
            {
                AboveColor = info.Get<SerializableColor>("AboveColor");
            }
            else
            {
                var color = info.Get<Color>("ThresholdColor");
                AboveColor = new SerializableColor(color);
            }
        }

        #endregion Constructors

        #region Public Properties

        [Browsable(false)]
        public ThresholdDisplayType DisplayType
        {
            get
            {
                return _displayType;
            }
            set
            {
                _displayType = value; 
            }
        }

        /// <summary>
        /// The getter returns null unless Type is Constant. The setter stores value.Value, so
        /// assigning null throws InvalidOperationException, and the value is kept even while the
        /// type is Parameter.
        /// </summary>
        [DefaultValue(0d)]
        [Description("If the type of the threshold is constant then this value is used to define the threshold, otherwise it is ignored.")]
        [Category("Data")]
        public float? ConstantValue
        {
            get
            {
                if (!Type.Equals(ThresholdType.Constant))
                {
                    return null;
                }

                return _constantValue;
            }

            set
            {
                var operation = new EditOperation<float?>(this, "ConstantValue", _constantValue, value);
                _constantValue = value.Value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// This is the level used for drawing and color checks: the constant, or the last parsed
        /// parameter value.
        /// </summary>
        [Browsable(false)]
        public float Value
        {
            get
            {
                if (_thresholdType.Equals(ThresholdType.Constant))
                {
                    return _constantValue;
                }
                return _value;
            }
        }

        [DefaultValue(ThresholdType.Constant)]
        [DisplayName("Type")]
        [Description("What type of a value is used, either a parameter driven value, or a constant value.")]
        [Category("Data")]
        public ThresholdType Type
        {
            get
            {
                return _thresholdType;
            }
            set
            {
                var operation = new EditOperation<ThresholdType>(this, "Type", _thresholdType, value);
                _thresholdType = value;
                SignalPropertyChanged(operation);
            }
        }

        [Description("Text that describes the threshold.")]
        [Category("Appearance")]
        public LocalizedString Label
        {
            get
            {
                return _label;
            }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "Label", _label, value);
                _label = value;
                SignalPropertyChanged(operation);
            }
        }

        [DefaultValue(ThresholdLineColor.AboveColor)]
        [DisplayName("Line Color")]
        [Description("\"AboveColor\":  line color is the above color, \"BelowColor\": threshold line color is the color of the next lowest threshold or the default bar color.")]
        [Category("Appearance")]
        public ThresholdLineColor LineColor
        {
            get
            {
                return _thresholdLineColor;
            }
            set
            {
                var operation = new EditOperation<ThresholdLineColor>(this, "LineColor", _thresholdLineColor, value);
                _thresholdLineColor = value;
                SignalPropertyChanged(operation);
            }
        }

        [DisplayName("Update Continuously")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        [Category("Behavior")]
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        [DisplayName("Above Color")]
        [Description("The color of the bar when it goes above this threshold.")]
        [Category("Appearance")]
        public SerializableColor AboveColor
        {
            get
            {
                return _aboveColor;
            }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "AboveColor", _aboveColor, value);
                _aboveColor = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// A constant is always valued; a parameter threshold is valued only while a resolved
        /// parameter reports a value.
        /// </summary>
        [Browsable(false)]
        public bool IsValued
        {
            get
            {
                return Type.Equals(ThresholdType.Constant) || _parameter != null && _parameter.IsValued;
            }
        }

        /// <summary>
        /// Always false for constants, so a stale flag from an earlier parameter setting cannot
        /// mark a constant threshold as broken.
        /// </summary>
        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            get
            {
                if (Type.Equals(ThresholdType.Constant))
                {
                    return false;
                }
                return _parameterDoesNotExist;
            }
        }

        [Browsable(false)]
        public bool ParameterReadRestricted
        {
            get
            {
                return _parameterReadRestricted; 
            }
        }

        [DisplayName("Parameter Name")]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        [Category("Data")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        public ParameterName ParameterName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.ParameterName;
                }
                return null;    
            }

            // An unchanged name returns early with no edit recorded. When no ToolParameterName
            // exists yet, one is created holding NullParameterName, and that becomes the old value
            // recorded in the operation.
            set
            {
                if (_toolParameterName != null && _toolParameterName.ParameterName != null && _toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                if (_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.DeviceName;
                }
                return null;
            }
            // Same pattern as ParameterName: an unchanged device is ignored, and the holder object
            // is created on demand.
            set
            {
                if (_toolParameterName != null && _toolParameterName.DeviceName != null &&
                    _toolParameterName.DeviceName.Equals(value))
                {
                    return;
                }

                if (_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with ties to even, so 12.5 becomes 12; the
        /// size is that of the error image.
        /// </summary>
        [Browsable(false)]
        public Rectangle GetImagePosition
        {
            get
            {
                return new Rectangle(Convert.ToInt32(_realWorlImagePoint.X), Convert.ToInt32(_realWorlImagePoint.Y),
                    Resources.Error.Width, Resources.Error.Height);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Offers the same three numeric descriptor types that ParameterIsCompatible accepts, so
        /// the editor lists only parameters this class will accept.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor));
            }
        }

        /// <summary>
        /// Requires _toolParameterName to be set. The flag is computed before _parameter is
        /// cleared; the compatibility check runs only after the null test, because it dereferences
        /// _parameter. Only a usable parameter goes on to subscription.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

            _parameterDoesNotExist = _parameter == null || !ParameterIsCompatible || _parameter.IsHidden;
            if (_parameter == null || _parameter.IsHidden)
            {
                _parameter = null;
                return;
            }
            
            if (!ParameterIsCompatible)
            {
                _parameter = null;
                return;
            }

            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Clears every runtime piece, so the next ParametersAvailable starts clean and
        /// ThresholdChanged fires again on the next first value.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
            _previousParameterValueState = false;
            _parameterDoesNotExist = false;
            _parameterReadRestricted = false;
        }

        /// <summary>
        /// Does nothing when no usable parameter was resolved.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            // A read-restricted parameter is unsubscribed and unpolled but kept, so a later call
            // can subscribe it again once reading is allowed.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameterReadRestricted = true;
                return;
            }

            // The handler is removed first, so if this runs again while the parameter is still
            // readable, it stays subscribed only once.
            _parameter.ValueUpdated -= ValueUpdated;
            _parameter.ValueUpdated += ValueUpdated;
            // Continuous updates use the polling group; otherwise a single value update is
            // requested.
            if (_updateContinuously)
            {
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
            else
            {
                _parameter.UpdateValue();
            }

            _parameterReadRestricted = false;
        }

        /// <summary>
        /// Only parameter thresholds register, so ParametersAvailable and the related calls never
        /// reach constant thresholds.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            if (Type.Equals(ThresholdType.Parameter))
            {
                registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            if (Type.Equals(ThresholdType.Parameter))
            {
                registrationService.UnregisterParameterDocumentUser(this);
            }
        }

        /// <summary>
        /// Requires a non-null _parameter.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor type = _parameter.Descriptor.DataTypeDescriptor;
                return type is FloatDescriptor || type is IntegerDescriptor || type is FixedRealDescriptor;
            }
        }

        /// <summary>
        /// The points are in chart value units, and the caller's transform maps them to pixels. The
        /// vertical case uses -Value because screen y grows downward.
        /// </summary>
        public void DrawThresholdLine(Graphics graphics, ChartOrientation orientation, Rectangle rect, SerializableColor color)
        {
            if (ParameterDoesNotExist || !IsValued)
            {
                return;
            }

            PointF pointOne, pointTwo;
            if (orientation.Equals(ChartOrientation.Vertical))
            {
                 pointOne = new PointF(rect.Left, -Value);
                 pointTwo = new PointF(rect.Width, -Value);
            }
            else
            {
                pointOne = new PointF(Value, rect.Top);
                pointTwo = new PointF(Value, rect.Height);
            }
            
            var pen = new Pen(color.DrawingColor, 1);
            pen.ScaleTransform(1 / graphics.Transform.Elements[0], 1 / graphics.Transform.Elements[3]);
            graphics.DrawLine(pen, pointOne, pointTwo);
            pen.Dispose();
        }

        /// <summary>
        /// The color comes from the delegate, evaluated at this threshold's own level.
        /// </summary>
        public void DrawThresholdLine(Graphics graphics, ChartOrientation orientation, Rectangle rect, FindCurrentLineColorDelegate findCurrentLineColor)
        {
            DrawThresholdLine(graphics, orientation, rect, findCurrentLineColor(Value));
        }

        public void DrawThresholdText(Graphics graphics, ChartOrientation orientation, SerializableColor color, float increment, float x, float y, int width)
        {
            // Draws when the threshold has a value, or when it is missing or restricted, so that
            // the error or lock icon still appears.
            if (!IsValued && !ParameterDoesNotExist && !ParameterReadRestricted)
            {
                return;
            }

            var previousMeasure = graphics.MeasureString(Label.ToString(), SystemFonts.DefaultFont);

            RectangleF textLocation;
            PointF imageLocation;

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                // Worked example: with y 200, text height 14, Value 10 and increment 3, the text
                // box top is 200-7-30 = 163, which centers the text on 170, the line's screen
                // position. The icon sits one text height above the text.
                _realWorlImagePoint = new PointF(x + Resources.Error.Width, y - previousMeasure.Height / 2 - Value * increment - previousMeasure.Height);
                graphics.TranslateTransform(x, y - previousMeasure.Height / 2);
                textLocation = new RectangleF(0, -Value * increment, width, previousMeasure.Height);
                imageLocation = new PointF(0, -(Value * increment) - previousMeasure.Height);
            }
            else
            {
                // After the -90 degree rotation the rotated y axis runs along screen x, so
                // Value*increment moves the text sideways and the label reads bottom to top.
                _realWorlImagePoint = new PointF(x - previousMeasure.Height / 2 + Resources.Error.Width, y - Resources.Error.Height);
                graphics.TranslateTransform(x - previousMeasure.Height / 2, y, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                graphics.RotateTransform(-90, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                textLocation = new RectangleF(0, Value * increment, width, previousMeasure.Height);
                imageLocation = new PointF(0, Value * increment - previousMeasure.Height);
            }
            graphics.DrawString(Label.ToString(), SystemFonts.DefaultFont, new SolidBrush(color.DrawingColor), textLocation);
            
            if (ParameterDoesNotExist)
            {
                graphics.DrawImage(Resources.Error, imageLocation);
            }
            else if (ParameterReadRestricted)
            {
                graphics.DrawImage(Resources.Lock, imageLocation);
            }

            // Clears every transform on the graphics, including any the caller had set, so callers
            // must reapply their own transform afterwards.
            graphics.ResetTransform();
        }

        public void DrawThresholdText(Graphics graphics, ChartOrientation orientation, FindCurrentLineColorDelegate findCurrentLineColor, float increment, float x, float y, int width)
        {
            DrawThresholdText(graphics, orientation, findCurrentLineColor(Value), increment, x, y, width);
        }

        public delegate SerializableColor FindCurrentLineColorDelegate(float value);

        /// <summary>
        /// Meant to be called once per threshold, passing the same previousThresholdValue through
        /// each call. It returns this threshold's color when the bar value reaches it and it is not
        /// below the highest match so far. With thresholds 10 (red) and 20 (yellow), a value of 25
        /// ends yellow in either order, and 15 ends red.
        /// </summary>
        public SerializableColor CheckThresholdColor(float value, ref float previousThresholdValue, SerializableColor previousThresholdColor)
        {
            if (IsValued && !ParameterDoesNotExist && value >= Value && Value >= previousThresholdValue)
            {
                previousThresholdValue = Value;
                return _aboveColor;
            }
            return previousThresholdColor;
        }

        /// <summary>
        /// Same as CheckThresholdColor but with a strict comparison, so a line drawn at exactly a
        /// threshold's level takes the color from below it rather than this threshold's color.
        /// </summary>
        public SerializableColor CheckThresholdLineColor(float value, ref float previousThresholdValue, SerializableColor previousThresholdColor)
        {
            if (IsValued && !ParameterDoesNotExist && value > Value && Value >= previousThresholdValue)
            {
                previousThresholdValue = Value;
                return _aboveColor;
            }
            return previousThresholdColor;
        }

        public enum ThresholdDisplayType
        {
            ReferenceLine,
            ThresholdLine,
        }

        public enum ThresholdType
        {
            Constant,
            Parameter,
        }

        public enum ThresholdLineColor
        {
            AboveColor,
            BelowColor,
        }

        /// <summary>
        /// Label width in pixels with the default font, rounded to an integer.
        /// </summary>
        public int LableSize(Graphics graphics)
        {
            return Convert.ToInt32(graphics.MeasureString(Label.ToString(), SystemFonts.DefaultFont).Width);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Ignores updates that arrive after the parameter was dropped.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null)
            {
                return;
            }
            // The event is raised before this call parses _value.
            if (!_previousParameterValueState && _parameter.IsValued)
            {
                ThresholdChanged?.Invoke(this);
                _previousParameterValueState = true;
            }
            
            try
            {
                if(_parameter.IsValued)
                {
                    // Formatting and parsing both use the current culture, so the decimal
                    // separator matches. On a FormatException _value keeps its previous value.
                    string data = _parameter.ValueAsString(null, CultureInfo.CurrentCulture);
                    _value = float.Parse(data, NumberFormatInfo.CurrentInfo);
                }
            }
            catch (FormatException)
            {
                //No valid floating point value exists
            }
        }

        #endregion Private Methods

        #region ISpecificationChangeListener Members
        
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
        }

        #endregion ISpecificationChangeListener Members

        #region ILocalizable Members

        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            indices.Add(Label.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The index is derived from the parameter name parts and the default text, or from a
            // null name when no name is set. It is assigned through the Label setter, so it is
            // recorded as an edit.
            Label = new LocalizedString(Label.DefaultText, Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName == null ? null : _toolParameterName.ParameterName.AsArray, Label.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the text but drops the localization index.
            Label = new LocalizedString(Label.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // ConstantValue is null here for parameter thresholds.
            formatter.RenderThreshold(_toolParameterName, ConstantValue, DisplayType, Type, Label, LineColor, AboveColor.DrawingColor, UpdateContinuously);
        }
        #endregion

        /// <summary>
        /// The base notification runs first and ThresholdChanged second.
        /// </summary>
        private void SignalPropertyChanged<T>(EditOperation<T> operation)
        {
            base.SignalPropertyChanged(operation);

            ThresholdChanged?.Invoke(this);
        }

        /// <summary>
        /// Raised on every property edit and when the parameter first reports a value.
        /// </summary>
        public event Action<Threshold> ThresholdChanged;
    }
}
