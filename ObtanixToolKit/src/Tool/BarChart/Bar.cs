using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;


namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Represents a Bar.
    /// </summary>
    [Serializable, TypeConverter(typeof(BarConverter))]
    public class Bar : Node, IParameterDocumentUser, 
        IParameterDocumentUserRegistryUser, ISerializable, ISpecificationChangeListener, 
        IParameterAssociate, IDeviceAssociate, ILocalizable, ICompatibleTypesFilterProvider
    {
        private const int ValueTextPadding = 2;
        private LocalizedString _label;
        private IBasicParameter _parameter;
        private readonly ToolParameterName _toolParameterName;       
        private ParameterDescriptor _descriptor;
        private float _value;
        private bool _parameterDoesNotExist;
        private bool _parameterReadRestricted;
        private string _namedValue = string.Empty;
        private NumberFormat _numberFormat;
        private PointF _realWorldImagePoint = new PointF();
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        private object _tag;

        public event Action<Bar> BarChanged;

        #region Construction

        internal Bar(ToolParameterName toolParameterName)
            : this(toolParameterName, null, null, toolParameterName.ToString())
        {
        }

        internal Bar(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            IDescriptorProvider descrPrvdr, string label)
        {
            _toolParameterName = toolParameterName;
            _label = new LocalizedString(label);
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
        }

        private Bar(Bar bar)
        {
            // The name and the label are copied, so the copy can change its device or its label on
            // its own. The descriptor and the enumeration are shared by reference. Runtime state,
            // such as the parameter, the value, the tag and the number format, is not copied.
            _toolParameterName = new ToolParameterName(bar._toolParameterName);
            _label = new LocalizedString(bar._label);
            _descriptor = bar._descriptor;
            _enumeration = bar._enumeration;
        }

        /// <summary>
        /// Does a deep copy of the object. All objects that are not readonly will be
        /// deep copied.
        /// </summary>
        /// <returns></returns>
        public Bar DeepCopy()
        {
            return new Bar(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ParameterName", _toolParameterName);
            info.AddValue("Label", Label);
            info.AddValue("Descriptor", Descriptor);
            info.AddValue("_enumeration", _enumeration);
        }

        protected Bar(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // If the context is not a document context, the newest format is assumed and every
            // field is read.
            DocumentSerializationContext docSerCtx = context.Context as DocumentSerializationContext;
            // Check if descriptor was serialized. (In version 34 a descriptor was first included)
            if (docSerCtx == null || 34 <= docSerCtx.Version)
            {
                // This goes through the setter, so BarChanged and the property-changed signal fire
                // while the object is still being built.
                Descriptor = info.Get<ParameterDescriptor>("Descriptor");
            }
            // Check for backward compatibility up to version 30 where a string representing the label was serialized. (Now it is a LocalizedString)
            if (docSerCtx == null || 30 < docSerCtx.Version)
            {
                Label = info.Get<LocalizedString>("Label");
            }
            else
            {
                Label = new LocalizedString(info.GetString("Label"));
            }

            // Check that the toolparametername is serialized, or just the parametername (uses the DeviceName from the graph)
            if (info.CanGetValue("ParameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("ParameterName");
            }
            else
            {
                // It could be a serialized parametername that has to use the DeviceName from the Graph.
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("ParameterName"));
            }
            
            // Version 36 is the first format that stores the enumeration. Older data falls back to
            // the null enumeration, which is never null itself.
            if (docSerCtx == null || 36 <= docSerCtx.Version)
            {
                _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            }
            else
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }

        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the ParameterDescriptor describing the underlying parameter
        /// </summary>
        [Browsable(false)]
        public ParameterDescriptor Descriptor
        {
            get { return _descriptor; }
            private set
            {
                _descriptor = value;
                if (BarChanged != null)
                {
                    BarChanged(this);
                }
                SignalPropertyChanged("Descriptor");
            }
        }

        /// <summary>
        /// Gets / Sets the tag related to the bar
        /// </summary>
        [Browsable(false)]
        public object Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                if (BarChanged != null)
                {
                    BarChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets the value of the bar
        /// </summary>
        [Browsable(false)]
        public float Value
        {
            get { return _value; }
        }

        /// <summary>
        /// The string format for the value of the bar
        /// </summary>
        [Browsable(false)]
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;
                if (BarChanged != null)
                {
                    BarChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the label displayed for the Bar.
        /// </summary>
        [Category("Appearance"),
        Description("Text that describes the bar.")]        
        public LocalizedString Label
        {
            get
            {
                return _label;
            }
            set
            {
                // A reference comparison skips assigning the same instance, so no undo operation
                // is recorded for it. An equal but distinct instance still creates an edit.
                if ((object)_label == (object)value)
                {
                    return;
                }
                // The edit operation captures the old value before assignment so that undo can
                // restore it.
                var editOp = new EditOperation<LocalizedString>(this, "Label", _label, value);
                _label = value;
                if (BarChanged != null)
                {
                    BarChanged(this);
                }
                this.SignalPropertyChanged(editOp);
            }
        }

        /// <summary>
        /// Gets the parameter name that this bar is associated with.
        /// </summary>
        /// 
        [Category("Data"), 
        DisplayName("Parameter Name"),
        Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor)),
        Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]        
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // The parameter is fixed when the bar is built. This setter exists only for the
                // property editor and always throws.
                throw new NotSupportedException("A bar cannot be changed to work with a different parameter.");
            }
        }

        /// <summary>
        /// Gets the device name that this bar is associated with.
        /// </summary>
        [DisplayName("Device"), Description("The name of the device that provides the parameter."),
        Category("Data"),
        Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]        
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                var editOp = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                // This changes the shared ToolParameterName in place. A bar built through DeepCopy
                // holds its own copy, so the change does not reach it.
                _toolParameterName.DeviceName = value;
                if (BarChanged != null)
                {
                    BarChanged(this);
                }
                this.SignalPropertyChanged(editOp);
            }
        }

        /// <summary>
        /// Gets the localization indicies for the enumeration.  Available if the parameter
        /// is Enumerated Integer or the parameter is a computed parameter, based on Enumerated Integer
        /// </summary>
        [ReadOnly(true), Category("Appearance"),
        Description("Localization indices for the enumeration. Available if the parameter is Enumerated Integeror the parameter is a computed parameter, based on Enumerated Integer")]
        public LocalizedEnumeration Enumeration
        {
            get
            {
                return _enumeration;
            }
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(FloatDescriptor),
                    typeof(IntegerDescriptor),
                    typeof(FixedRealDescriptor));
            }
        }

        /// <summary>
        /// Gets the ToolParameterName of this bar.
        /// </summary>
        [Browsable(false)]
        internal ToolParameterName ToolParameterName
        {
            get
            {
                return _toolParameterName;
            }
        }

        /// <summary>
        /// Gets a value indicating if the parameter does not exist. Also returns true if the parameter
        /// is hidden or the data type is incompatible.
        /// </summary>
        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            get
            {
                return _parameterDoesNotExist;
            }
        }

        /// <summary>
        /// Gets a value indicating if the parameter cannot be read through InstrumentConnect
        /// </summary>
        [Browsable(false)]
        public bool ParameterReadRestricted
        {
            get
            {
                return _parameterReadRestricted;
            }
        }

        /// <summary>
        /// Gets a boolean indicating that the Parameter has been assigned a valid value.
        /// </summary>
        [Browsable(false)]
        public bool IsValued
        {
            get
            {
                return _parameter != null && _parameter.IsValued;
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Gets the position of the image
        /// </summary>
        [Browsable(false)]
        public Rectangle GetImagePosition 
        {
            get
            {
                // This is the area of the error or lock icon, in chart coordinates, as recorded by
                // the last call to PaintBarLabel. It is (0,0) until the label has been painted.
                return new Rectangle(Convert.ToInt32(_realWorldImagePoint.X), Convert.ToInt32(_realWorldImagePoint.Y), Resources.Error.Width, Resources.Error.Height);
            }
        }

        /// <summary>
        /// Gets invoked be the registration service when parameters are ready.
        /// </summary>
        /// <param name="paramDocument"></param>
        /// <param name="pollingGroup"></param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // This flag combines three conditions: missing, incompatible data type and hidden. The
            // compatibility check runs only when _parameter is non-null, because || short-circuits
            // and ParameterIsCompatible dereferences _parameter.
            _parameterDoesNotExist = _parameter == null || !this.ParameterIsCompatible || _parameter.IsHidden;
            // If the parameter does not exist, or the parameter is hidden.
            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState();
                return;
            }

            // If the parameter data type descriptor does not match
            if (!ParameterIsCompatible) 
            {
                SetInErrorState();
                return;
            }
            
            // This reuses the security check to subscribe the bar to updates and to polling, or to
            // mark it read-restricted.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Gets invoked be the registration service when parameters are no
        /// longer available.
        /// </summary>
        /// <param name="pollingGroup"></param>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // The bar unsubscribes in the reverse of the order used when it subscribed. Both flags
            // are reset so that no error or lock icon is drawn while the parameters are
            // unavailable.
            if(_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }

            _parameterDoesNotExist = false;
            _parameterReadRestricted = false;
        }
        /// <summary>
        /// Gets invoked by the registration service when a security according 
        /// to password has taken place.
        /// </summary>
        /// <param name="pollingGroup"></param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            // Should only happen if parameters are available and then a new password is entered.
            if (_parameter == null)
            {
                return;
            }
            
            // A read restricted parameter is not associated to the polling group.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameterReadRestricted = true;
            } 
            else
            {
                // The handler is removed first, so repeated calls without a restriction in
                // between subscribe ValueUpdated only once.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                _parameter.AddToPollingGroup(pollingGroup, this);
                _parameterReadRestricted = false;
            }
        }

        public void Register(ParameterDocumentUserRegistry registrationService, 
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        private void SetParameterDescriptor(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            _descriptor = paramDescriptor;
            if (_descriptor != null)
            {
                SetEnumeration(descrPrvdr);
            }
        }

        private void SetEnumeration(IDescriptorProvider descrPrvdr)
        {
            var paramDescr = _descriptor;
            // For a computed parameter, the enumeration is taken from the descriptor of the
            // parameter the expression refers to, on the same device. If that descriptor is not
            // found, the bar's own descriptor is used.
            var expDescr = _descriptor.ExpressionDescriptor;
            if(expDescr != null)
            {
                var currentParamName = new ToolParameterName(_toolParameterName.DeviceName, expDescr.ParameterName);
                var xItemDescr = descrPrvdr.ParameterDescriptor(currentParamName);
                if(xItemDescr != null)
                {
                    paramDescr = xItemDescr;
                }
            }

            // The current enumeration is passed in so that the existing localization data can be
            // carried over into the new one.
            _enumeration = LocalizedEnumeration.Get(_enumeration, paramDescr);
        }

        /// <summary>
        /// Gets a value indicating if the parameter data type is compatibile 
        /// with this bar type.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                var dataType = _parameter.Descriptor.DataTypeDescriptor;
                return dataType is FloatDescriptor ||
                    dataType is IntegerDescriptor ||
                    dataType is FixedRealDescriptor;
            }

        }

        private void SetInErrorState()
        {
            _parameter = null;
        }

        public delegate SerializableColor FindCurrentColorDelegate(float value);

        public void PaintBar(Graphics graphics, int barIndex, bool displayBarValue, ChartOrientation orientation,
            int maxBarWidth, double maximumRange, double minimumRange, Rectangle rect, Rectangle windowRect, FindCurrentColorDelegate findCurrentColor)
        {
            // Nothing is drawn until a valid value has arrived, or when the parameter is in an
            // error state.
            if (ParameterDoesNotExist || !IsValued)
            {
                return;
            }
            var gradientRectangle = new Rectangle(0,0,0,0);
            // Both widths use integer division, so the bar fills the middle half of its slot.
            // Example: maxBarWidth 40 gives barHalfWidth 10, barPosition 30, a start offset of
            // barIndex*40+10 and a drawn width of 20.
            var barHalfWidth = maxBarWidth / 2 / 2;
            var barPosition = (maxBarWidth / 2 + barHalfWidth);
            var barValuePositionWithinBar = barIndex * maxBarWidth + maxBarWidth / 2 - barHalfWidth;
            var barValueWidthWithinBar = barPosition - barHalfWidth;
            var value = Value;
            // The range is narrowed to float. If maximumRange - minimumRange overflows float, the
            // result is infinity and nothing is drawn. A zero range gives an infinite increment,
            // which this check does not catch.
            var range = Convert.ToSingle((maximumRange - minimumRange));
            // Return if the range is not a finite number
            if (float.IsInfinity(range) || float.IsNaN(range))
            {
                return;
            }
            if (orientation.Equals(ChartOrientation.Vertical))
            {
                // The increment of the grid and the height of the control.
                var verticalSizeIncrement = Convert.ToSingle(windowRect.Height) / range;
                // The point where the increment starts, in pixels.
                var ZeroGridPoint = Convert.ToSingle(windowRect.Height - (Convert.ToSingle(maximumRange) * verticalSizeIncrement));
                // A value above maximumRange is clamped to a full-height bar. A value at or below
                // minimumRange leaves gradientRectangle empty, and no bar is filled.
                if(Value > maximumRange)
                {
                    gradientRectangle = new Rectangle(barValuePositionWithinBar, 0, barValueWidthWithinBar, windowRect.Height);
                }
                else if (Value > minimumRange)
                {
                    // Y is measured from the top, so the height of the value is subtracted from
                    // windowRect.Height. The height is set to the full window height and the part
                    // below the window is clipped by the drawing surface.
                    gradientRectangle = new Rectangle(barValuePositionWithinBar,
                        windowRect.Height - Convert.ToInt32((ZeroGridPoint + (value * verticalSizeIncrement))),
                        barValueWidthWithinBar,
                        windowRect.Height);
                }
                if (displayBarValue)
                {
                    this.PaintBarValues(graphics, orientation, value, ZeroGridPoint, verticalSizeIncrement, barValuePositionWithinBar, barValueWidthWithinBar, windowRect);
                }
            }
            else
            {
                var horizontalSizeIncrement = Convert.ToSingle(windowRect.Width) / range;
                var ZeroGridPoint = Convert.ToSingle((windowRect.Width - Convert.ToSingle(maximumRange) * horizontalSizeIncrement));
               
                if(value > maximumRange)
                {
                    gradientRectangle = new Rectangle(0, barValuePositionWithinBar, windowRect.Width, barValueWidthWithinBar);
                }
                else if (value > minimumRange)
                {
                    gradientRectangle = new Rectangle(0, barValuePositionWithinBar, Convert.ToInt32(ZeroGridPoint + (value * horizontalSizeIncrement)), barValueWidthWithinBar);
                }
               
                if (displayBarValue)
                {
                    this.PaintBarValues(graphics, orientation, value, ZeroGridPoint, horizontalSizeIncrement, barValuePositionWithinBar, barValueWidthWithinBar, windowRect);
                }
            }
            // Nothing is filled when the rectangle is empty, because the LinearGradientBrush
            // constructor throws on a zero-width or zero-height rectangle. The same happens when
            // the computed top lies below the window.
            if (gradientRectangle.Height <=0 || gradientRectangle.Width <= 0)
            {
                return;
            }
            var color = findCurrentColor(value);
            // The gradient runs from alpha 100 to alpha 200 in the chart direction and reuses only
            // the RGB of the colour picked for the current value.
            var linGrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
               gradientRectangle,
               new SerializableColor(100, color.R, color.G, color.B).DrawingColor,
               new SerializableColor(200, color.R, color.G, color.B).DrawingColor,
               orientation.Equals(ChartOrientation.Vertical) ? 
               System.Drawing.Drawing2D.LinearGradientMode.Vertical : System.Drawing.Drawing2D.LinearGradientMode.Horizontal);

            graphics.FillRectangle(linGrBrush, gradientRectangle);
        }

        private void PaintBarValues(Graphics graphics, ChartOrientation orientation, float value,
            float zeroGridPoint, float increment, float position, float width, Rectangle windowRect)
        {
            var sb = new SolidBrush(Color.White);
            SizeF valueTextSize;
            if (!string.IsNullOrEmpty(_namedValue))
            {
                valueTextSize = graphics.MeasureString(_namedValue, SystemFonts.DefaultFont);
            }
            else
            {
                // _numberFormat is used here as a format string and is dereferenced without a
                // check, so NumberFormat must be set before values are painted.
                valueTextSize = graphics.MeasureString(value.ToString(_numberFormat.ToString()), SystemFonts.DefaultFont);
            }

            float x, y;
            
            if (orientation.Equals(ChartOrientation.Vertical))
            {
                var barEnd = (zeroGridPoint + (value * increment));
                // center the text across the bar
                x = position + width / 2 - valueTextSize.Width / 2;
                // The text is pinned near the top when the bar end leaves no room for it above.
                // When the value is below the visible range, the text is placed just above the
                // bottom edge with ValueTextPadding of space.
                if (barEnd > windowRect.Height - valueTextSize.Height)
                {
                    y = 0 + valueTextSize.Height / 2;
                }
                else if (barEnd < 0)
                {
                    y = windowRect.Height - valueTextSize.Height - ValueTextPadding;
                }
                else
                {
                    y = windowRect.Height - barEnd - valueTextSize.Height;

                }
            }
            else
            {

                var barEnd = zeroGridPoint + (value * increment);
                // In horizontal mode the text is clamped to the right edge when it would overflow,
                // to the left edge when the bar end is left of the window, and otherwise starts at
                // the bar end. It is always centred vertically on the bar.
                if (barEnd >= windowRect.Width - valueTextSize.Width)
                {
                    x = windowRect.Width - valueTextSize.Width;
                    y = position + width / 2 - valueTextSize.Height / 2;
                }
                else if (barEnd < 0)
                {
                    x = 0;
                    y = position + width / 2 - valueTextSize.Height / 2;
                }
                else
                {
                    x = barEnd;
                    y = position + width / 2 - valueTextSize.Height / 2;

                }
            }

            if (!string.IsNullOrEmpty(_namedValue))
            { 
                graphics.DrawString(_namedValue, SystemFonts.DefaultFont, sb, x, y);
            } 
            else
            {
                graphics.DrawString(value.ToString(_numberFormat.ToString()), SystemFonts.DefaultFont, sb, x, y);
            }

            sb.Dispose();
        }


        /// <summary>
        /// Paints the label of the Bar.
        /// </summary>
        /// <param name="graphics">Graphic object used for drawing</param>
        /// <param name="barIndex">The index of the bar to be drawn.</param>
        /// <param name="orientation">ChartOrientation of the parent control.</param>
        /// <param name="currentBrush">The brush used for the label text.</param>
        /// <param name="maxBarWidth">The width where one bar object gets painted.</param>
        /// <param name="rect">The boundary of the complete chart, including labels and title</param>
        /// <param name="titleHeight">The height of the chart title.</param>
        public void PaintBarLabel(Graphics graphics, int barIndex, ChartOrientation orientation,
            Brush currentBrush, int maxBarWidth, Rectangle rect, float titleHeight)
        {
            var labelSize = graphics.MeasureString(Label.ToString(), SystemFonts.DefaultFont);
            PointF imagePoint;
            RectangleF labelRectangle = new RectangleF(0, 0, rect.Height, labelSize.Height);
            if (orientation.Equals(ChartOrientation.Vertical))
            { 
                float position = barIndex * maxBarWidth + maxBarWidth / 2 + rect.X;
                float labelPosition;
                // The label is placed at its own length down from the top, so that after the -90
                // degree rotation it reads upward to the top edge. If it does not fit beside the
                // title, it is placed below the chart.
                if (labelSize.Width < rect.Height - titleHeight)
                {
                    labelPosition = labelSize.Width + rect.Y;
                }
                else
                {
                    labelPosition = rect.Y + rect.Height + titleHeight;
                }
                // This is the icon position in untransformed coordinates, recorded before the
                // transforms are applied so that GetImagePosition can be hit-tested.
                _realWorldImagePoint = new PointF(position - labelSize.Height / 2 - Resources.Error.Width , labelPosition - Resources.Error.Height);
                graphics.TranslateTransform(
                    position - labelSize.Height / 2,
                    labelPosition,
                    System.Drawing.Drawing2D.MatrixOrder.Prepend);
                // Prepend order means rotation happens first in local space, then translation.
                // Text drawn at (0,0) runs upward from the translated point.
                graphics.RotateTransform(-90, System.Drawing.Drawing2D.MatrixOrder.Prepend);

                imagePoint = new PointF(0, -Resources.Error.Width);
                labelRectangle = new RectangleF(0, 0, rect.Height, labelSize.Height);
            }
            else
            {
                var position = barIndex * maxBarWidth + maxBarWidth / 2 + rect.Y;
                float labelPosition;
                if (labelSize.Width < rect.Width - titleHeight)
                {
                    
                    labelPosition = rect.X + rect.Width - labelSize.Width;
                }
                else
                {
                    labelPosition = rect.X + titleHeight;
                    
                }
                _realWorldImagePoint = new PointF(labelPosition, position - labelSize.Height / 2 - Resources.Error.Height); 
                graphics.TranslateTransform(labelPosition, position - labelSize.Height /2, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                imagePoint = new PointF(0, -titleHeight);
                labelRectangle = new RectangleF(0, 0, rect.Width, labelSize.Height);
            }
            graphics.DrawString(Label.ToString(), SystemFonts.DefaultFont, currentBrush,
                labelRectangle);
            if (ParameterDoesNotExist)
            {
                graphics.DrawImage(Resources.Error, imagePoint);
            }
            else if (ParameterReadRestricted)
            {
                graphics.DrawImage(Resources.Lock, imagePoint);
            }
           
            // The translation and rotation are reset so that they do not affect later drawing. Any
            // transform the caller had set before is also discarded.
            graphics.ResetTransform();
        }
        /// <summary>
        /// Gets the width of the bar label, to be able
        /// to calculate how much area the chart needs for displaying everything.
        /// </summary>
        /// <param name="graphics"></param>
        /// <returns></returns>
        public int BarNameSize(Graphics graphics)
        {
           
            // One pixel is added so that rounding down the measured width never clips the label.
            return Convert.ToInt32(graphics.MeasureString(Label.ToString(), SystemFonts.DefaultFont).Width + 1);
        }

        /// <summary>
        /// Invoked if the parameter value updates..
        /// </summary>
        /// <param name="parameter"></param>
        private void ValueUpdated(IUpdateValue parameter)
        {
            // Updates can still arrive after the error state or unavailability cleared _parameter,
            // and they are ignored.
            if(_parameter == null)
            {
                return;
            }
            // if the paramater is valued.
            if(_parameter.IsValued)
            {
                if(_parameter.TextValue.IsNumeric)
                {
                    _value = _parameter.TextValue.AsFloat();
                    _namedValue = string.Empty;
                } 
                else
                {
                    // For a non-numeric value, float.MinValue keeps the bar at or below
                    // minimumRange, so PaintBar leaves the gradient rectangle empty and only the
                    // named value text is shown.
                    _value = float.MinValue;
                    // _namedValue is only cleared by a numeric update, and while it is non-empty
                    // PaintBarValues shows it instead of the number.
                    _namedValue = _enumeration.GetDisplayString(_parameter.ValueAsString(null, CultureInfo.CurrentCulture));
                }
            }
        }
        #endregion

        #region Interface ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ILocalizable

        /// <summary>
        /// An interface used to notify the bar that the specification has changed.
        /// The bar will then take over the new descriptor of its associated parameter, if one is found.
        /// </summary>
        /// <param name="deviceApplications"></param>
        /// <param name="specificationChangedReport"></param>
        /// <param name="synchronizingObject"></param>
        public void SpecificationChanged(DeviceApplications deviceApplications,
            IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
            var newDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
           
            // The descriptor is replaced only when it has actually changed. This also recomputes
            // the enumeration. BarChanged does not fire, because the field is set directly.
            if (newDescriptor != null && !newDescriptor.Equals(Descriptor))
            {
                SetParameterDescriptor(newDescriptor, deviceApplications);
            }
        }

        /// <summary>
        /// Populates a collection with localization indices
        /// </summary>
        /// <param name="indices">Collection to be populated with indices</param>
        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            indices.Add(this.Label.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        /// <summary>
        /// Assigns new indices based on the enclosed string and the context in which it appears.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // The new localization index comes from the parameter name path and the default text,
            // so the same parameter and text give the same index.
            this.Label = new LocalizedString(Label.DefaultText,
                LocalizationProvider.GetLocalizationIndex(this._toolParameterName.ParameterName.AsArray, Label.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }
        /// <summary>
        /// Clears the localization index and the localized text
        /// </summary>
        public void ClearLocalizationIndices()
        {
            this.Label = new LocalizedString(Label.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }

        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderBar(_toolParameterName, Label);
        }
    }
}
