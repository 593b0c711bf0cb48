/*
 * Draws a round dial that shows one numeric parameter from a parameter document as a needle over a
 * 270-degree scale. The scale runs clockwise from the lower left through the top to the lower
 * right. The document calls ParametersAvailable, ParametersUnavailable and SecurityLevelChanged;
 * those calls bind the gauge to a parameter, join or leave its polling group, and subscribe
 * ValueUpdated, which repaints the control. OnPaintBackground draws the face, ticks, sweep,
 * reference-line bands and labels, and OnPaint then draws the needle on top. Every drawing step
 * reads the geometry that ResizeEventProcessor stores and the value-to-angle mapping in
 * AngleAtValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Acts as a parameter document user and a device associate, and passes service requests on to
    /// its parent control.
    /// </summary>
    public class RoundGauge : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate, IServiceProvider
    {
        #region Constructor

        /// <summary>
        /// InitializeComponent sets the 180x180 size before SetupDrawing subscribes to Resize, so
        /// the geometry for that first size is computed by the direct call that follows.
        /// </summary>
        public RoundGauge()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Setup initial drawing
            SetupDrawing();
            // Computes the needle origin and gauge rectangle for the current size; without this
            // call both stay empty until the first resize.
            ResizeEventProcessor(this, EventArgs.Empty);
            ReferenceLines = new ObservableCollection<ReferenceLine.ReferenceLine>();
        }
        #endregion

        #region Reserved Space

        /// <summary>
        /// Degrees of the scale; AngleAtValue and DrawSweep both use it, so the ticks and the sweep
        /// stay on the same arc.
        /// </summary>
        private const int ArcSweepAngle = 270;
        /// <summary>
        /// Shared by the tick and units labels and disposed in Dispose.
        /// </summary>
        private readonly Font _textFont = new Font("Microsoft Sans Serif", 8.25f);
        #endregion

        #region Fields

        private IContainer _components;
        private float _maxValue = 100;
        private float _minValue;
        /// <summary>
        /// Tick labels are divided by this, and the units text gets " x " and this value appended
        /// whenever it is not 1.
        /// </summary>
        private float _multiplier = 1;
        private string _units = "?";
        /// <summary>
        /// Pixel depth of the tick band inward from the rim; the sweep arc and the tick labels are
        /// placed relative to it.
        /// </summary>
        private int _majorTickLength = 8;
        private int _sweepWidth = 5;
        /// <summary>
        /// Ticks are drawn for i = 0 to this count inclusive, so 10 gives 11 ticks and labels.
        /// </summary>
        private int _numMajorTicks = 10;
        /// <summary>
        /// Radius of the filled hub at the needle origin; the hub is drawn with twice this as its
        /// diameter.
        /// </summary>
        private int _needleCenterWidth = 5;
        /// <summary>
        /// Centre of the client area; the needle pivots here and the labels are placed from here.
        /// </summary>
        private Point _needleOrigin;
        /// <summary>
        /// Client rectangle inset by 2 pixels on each side; the face, rim, sweep and every value
        /// coordinate are measured from it.
        /// </summary>
        private Rectangle _gaugeRec;
        /// <summary>
        /// Holds the device and parameter names behind the DeviceName and ParameterName properties;
        /// ParametersAvailable looks the parameter up by this name.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName(null, Obtanix.Sid.Descriptors.ParameterName.NullParameterName);
        private SerializableColor _sweepColor = SweepDefaultColor;
        private SerializableColor _needleColor = NeedleDefaultColor;
        private SerializableGradient _faceFill = GaugeFaceDefaultFill;
        private SerializableColor _foregroundColor = ForegroundDefaultColor;
        private int _decimalPlaces = 1;
        private bool _isSecurityLocked;
        /// <summary>
        /// Parameter shown by the needle; null while no document is available or the bound
        /// parameter was rejected.
        /// </summary>
        private IBasicParameter _parameter;

        #endregion

        #region Companion Objects

        public static readonly SerializableColor NeedleDefaultColor = new SerializableColor(Color.Red);

        public static readonly SerializableColor ForegroundDefaultColor = new SerializableColor(Color.Black);

        private static readonly SerializableColor GaugeFaceDefaultColor = new SerializableColor(Color.White);

        /// <summary>
        /// Both gradient stops are the same color, so the default face paints as a uniform white
        /// fill.
        /// </summary>
        public static readonly SerializableGradient GaugeFaceDefaultFill =
            new SerializableLinearGradient(new System.Windows.Point(1, 1), new System.Windows.Point(2, 2),
                                           GaugeFaceDefaultColor, GaugeFaceDefaultColor);

        public static readonly SerializableColor SweepDefaultColor = new SerializableColor(Color.SteelBlue);

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // RoundGauge
            // 
            BackColor = SystemColors.Control;
            Name = "NeedleGauge";
            Size = new Size(180, 180);
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only on an explicit dispose of a live control; in that case the gauge
            // also unsubscribes from its parameter and leaves the polling group.
            if (!IsDisposed & disposing)
            {
                _textFont.Dispose();
                if (_components != null)
                {
                    _components.Dispose();
                }

                // detach the gauge from its polling group
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
            base.Dispose(disposing);
        }

        #region Public Properties

        public DeviceName DeviceName
        {
            set { _toolParameterName.DeviceName = value; }
            get { return _toolParameterName.DeviceName; }
        }
        public ParameterName ParameterName 
        { 
            set { _toolParameterName.ParameterName = value; }
            get { return _toolParameterName.ParameterName; }
        }

        public ObservableCollection<ReferenceLine.ReferenceLine> ReferenceLines { get; set; }

        /// <summary>
        /// Assigning a value equal to the current minimum is ignored so that the range AngleAtValue
        /// divides by does not become zero; Invalidate runs in both cases.
        /// </summary>
        public float MaximumValue
        {
            get { return _maxValue; }
            set
            {
                if (value != _minValue)
                {
                    _maxValue = value;
                }
                Invalidate();
            }
        }
        /// <summary>
        /// Mirrors MaximumValue: a value equal to the current maximum is ignored.
        /// </summary>
        public float MinimumValue
        {
            get { return _minValue; }
            set
            {
                if (value != _maxValue)
                {
                    _minValue = value;
                }
                Invalidate();
            }
        }
        /// <summary>
        /// Only the labels use this; the needle and ticks stay in raw units, so with multiplier
        /// 1000 a tick at 5000 is labelled 5.
        /// </summary>
        public float Multiplier
        {
            get { return _multiplier; }
            set
            {
                _multiplier = value;
                Invalidate();
            }
        }
        public string Units
        {
            get { return _units; }
            set
            {
                _units = value; 
                Invalidate();
            }
        }
        public SerializableColor SweepColor
        {
            get
            {
                return _sweepColor;
            }
            set
            {
                _sweepColor = value;
                Invalidate();
            }
        }
        public SerializableColor NeedleColor
        {
            get
            {
                return _needleColor;
            }
            set
            {
                _needleColor = value;
                Invalidate();
            }
        }
        public SerializableColor ForegroundColor
        {
            get
            {
                return _foregroundColor;
            }
            set
            {
                _foregroundColor = value; 
                Invalidate();
            }
        }
        public SerializableGradient FaceFill
        {
            get
            {
                return _faceFill;
            }
            set
            {
                _faceFill = value; 
                Invalidate();
            }
        }
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set 
            { 
                // The stored value is the value assigned, so setting 1 makes
                // DecimalPlaces read back as 1. That stored count is passed to Math.Round for the
                // tick labels. Math.Round throws if it is outside 0 to 15.
                _decimalPlaces = value; 
                Invalidate(); 
            }
        }
        /// <summary>
        /// Handlers attach to the collection held at subscription time; assigning a new collection
        /// through the ReferenceLines setter leaves them on the old one.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ReferenceLineListChanged
        {
            add { ReferenceLines.CollectionChanged += value;}
            remove {ReferenceLines.CollectionChanged -= value;}
        }
        #endregion

        #region Event Handlers
        // Recalculate the gauge geometry whenever the control is resized
        private void ResizeEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // For the default 180x180 size this gives origin (90, 90) and a gauge rectangle of (2,
            // 2, 176, 176).
            _needleOrigin = new Point(ClientRectangle.Width / 2, ClientRectangle.Height / 2);
            _gaugeRec = new Rectangle(2, 2, ClientRectangle.Width - 4, ClientRectangle.Height - 4);
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Method to handle all setup necessary for gauge control double
        /// buffering and other event registration
        /// </summary>
        private void SetupDrawing()
        {
            // Flags all drawing operatons as happening within the WM_PAINT msg.
            // Double buffering is performed by default when the control isn't
            // doing its own drawing, eg. totally custom drawing=false.
            // Therefore, only AllPaintingInWmPaint and UserPaint
            // are set to true. http://msdn2.microsoft.com/en-us/library/system.windows.forms.control.doublebuffered.aspx
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Keep the gauge geometry in step with the control size.
            Resize += ResizeEventProcessor;
        }

        /// <summary>
        /// Method handles calling the background paint event, 
        /// and draws the needle
        /// </summary>
        /// <param name="pe">PaintEventArgs for this object</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // performs anti-aliasing
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // The pen's starting color is not used: DrawNeedle sets the color and width before
            // drawing.
            Pen drawingPen = new Pen(SystemColors.Control);

            // Drawn in OnPaint, after OnPaintBackground has drawn the face, so the needle and hub
            // lie on top of the sweep and labels.
            DrawNeedle(pe.Graphics, drawingPen);

            drawingPen.Dispose();

            // Calling the base class OnPaint
            base.OnPaint(pe);
        }

        /// <summary>
        /// Draws the gauge's object outline, major ticks, and sweep.
        /// </summary>
        /// <param name="pe">PaintEventArgs for this object</param>
        protected override void OnPaintBackground(PaintEventArgs pe)
        {
            // make sure the control has the proper back color before all drawing operations
            BackColor = SystemColors.Control;

            // Fills the control with BackColor first; the corners outside the round face keep this
            // color.
            base.OnPaintBackground(pe);

            // performs anti-aliasing
            pe.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen drawingPen = new Pen(SystemColors.Control);

            // The label brush is the foreground color when enabled and a dimmed system color when
            // disabled.
            SolidBrush drawingBrush = Enabled ? new SolidBrush(_foregroundColor.DrawingColor) : new SolidBrush(ControlPaint.ContrastControlDark);

            //Draw outline of circle
            DrawCircle(pe.Graphics, drawingPen);

            //Draw Major Ticks
            DrawMajorTicks(pe.Graphics, drawingPen);

            //Draw Sweep
            DrawSweep(pe.Graphics, drawingPen);

            //Draw Text
            if (!_isSecurityLocked)
            {
                // Labels are left off while the parameter is read-restricted, so a locked gauge
                // shows neither the scale values nor the units.
                DrawTickText(pe.Graphics, drawingBrush);
                DrawUnitsText(pe.Graphics, drawingBrush);
            }

            drawingPen.Dispose();
        }
        private void DrawCircle(Graphics graphics, Pen drawingPen)
        {
            Rectangle bounds = new Rectangle(_gaugeRec.Left, _gaugeRec.Top, _gaugeRec.Width, _gaugeRec.Height);
            // A disabled gauge gets a plain control-colored face in place of the configured fill.
            graphics.FillEllipse(Enabled ? _faceFill.GetDrawingBrush(bounds) : SystemBrushes.Control, bounds);

            drawingPen.Width = 1;
            drawingPen.Color = Enabled ? Color.Black : ControlPaint.ContrastControlDark;
            graphics.DrawEllipse(drawingPen, _gaugeRec.Left, _gaugeRec.Top, _gaugeRec.Width, _gaugeRec.Height);
        }

        private void DrawSweep(Graphics graphics, Pen drawingPen)
        {
            // Places the centre line of the sweep stroke just inside the tick band, half the pen
            // width further in, so the whole stroke lies inside the ticks.
            int circleWidth = _majorTickLength + _sweepWidth / 2;

            drawingPen.Width = _sweepWidth;
            drawingPen.Color = Enabled ? _sweepColor.DrawingColor : ControlPaint.ContrastControlDark;

            // In GDI+ angles, 135 degrees is the lower left and 135 + 270 ends at 45 degrees, the
            // lower right, matching where AngleAtValue puts the minimum and maximum.
            graphics.DrawArc(drawingPen,
                             _gaugeRec.Left + circleWidth,
                             _gaugeRec.Top + circleWidth,
                             _gaugeRec.Width - circleWidth * 2,
                             _gaugeRec.Height - circleWidth * 2,
                             135,
                             ArcSweepAngle);

            // Uses the same pen width and circle inset, so the colored bands overlay the sweep
            // exactly.
            DrawReferenceLineSegements(graphics, drawingPen, circleWidth);
        }

        private void DrawReferenceLineSegements(Graphics graphics, Pen drawingPen, int circleWidth)
        {
            // Bands are drawn only when enabled and at least one reference line exists; otherwise
            // the plain sweep remains.
            if (!Enabled || ReferenceLines.Count == 0)
            {
                return;
            }
            //a SortedList will only contain the unique values of the keys and will be ordered ascending
            //we use this ordering to make sure the arcs get drawn in the proper direction.
            //even if the values of the reference lines are out of order, this will still work for drawing the correct colors.
            SortedList<float, SerializableColor> referenceLinesSortedMap = new SortedList<float, SerializableColor>();
            foreach (ReferenceLine.ReferenceLine referenceLine in ReferenceLines)
            {
                // Lines whose Value lies outside the scale are skipped; for constant lines the key
                // added below is ConstantValue.Value.
                if (referenceLine.Value >= _minValue && referenceLine.Value <= _maxValue)
                {
                    if (referenceLine.Type.Equals(ReferenceLine.ReferenceLine.ReferenceLineType.Constant))
                    {
                        // When two lines share a value, the first one in the collection keeps its
                        // color.
                        if (!referenceLinesSortedMap.ContainsKey(referenceLine.ConstantValue.Value))
                        {
                            referenceLinesSortedMap.Add(referenceLine.ConstantValue.Value, referenceLine.ReferenceLineColor);
                        }
                    }
                    else
                    {
                        //if the parameter is valued and doesn't exist there is no point in including it.
                        if (!referenceLine.ParameterDoesNotExist && referenceLine.IsValued && !referenceLinesSortedMap.ContainsKey(referenceLine.Value))
                        {
                            referenceLinesSortedMap.Add(referenceLine.Value, referenceLine.ReferenceLineColor);
                        }
                    }
                }
            }
            // Keys come out in ascending order, and each arc runs from its key to the maximum.
            // Each higher arc is drawn over the lower ones. With a 0 to 100 scale, yellow at 60
            // and red at 80 give yellow from 60 to 80 and red from 80 to 100.
            IEnumerator<KeyValuePair<float, SerializableColor>> enumerator = referenceLinesSortedMap.GetEnumerator();
            // Every band ends at the angle of the maximum value.
            float EndAngle = Convert.ToSingle(AngleInDegrees(_maxValue));
            while (enumerator.MoveNext())
            {
                // Converts to degrees in the same frame as AngleAtValue; adding 180 below turns
                // that into the GDI+ angle, so the minimum's -45 becomes 135.
                float StartAngle = Convert.ToSingle(AngleInDegrees(enumerator.Current.Key));
                drawingPen.Color = enumerator.Current.Value.DrawingColor;
                // Skips bands of 0.1 degree or less, such as a reference line placed exactly at
                // the maximum.
                if ((EndAngle - StartAngle) > 0.1)
                {
                    graphics.DrawArc(drawingPen,
                        _gaugeRec.Left + circleWidth,
                        _gaugeRec.Top + circleWidth,
                        _gaugeRec.Width - circleWidth * 2,
                        _gaugeRec.Height - circleWidth * 2,
                         StartAngle+180,
                         (EndAngle - StartAngle));
                }
                
            }
           
        }

        private void DrawNeedle(Graphics graphics, Pen drawingPen)
        {
            drawingPen.Color = Enabled ? _needleColor.DrawingColor : ControlPaint.ContrastControlDark;
            drawingPen.Width = 2;

            // Pulls the needle tip 12 pixels in from the rim, so it ends inside the tick band.
            int needleRadialOffset = 12;
            //If value isn't valued or is security locked don't draw
            if (_parameter != null && _parameter.IsValued && !_isSecurityLocked && _parameter.TextValue.IsNumeric)
            {
                float value = _parameter.TextValue.AsFloat();

                // NaN or infinite readings draw nothing at all, not even the hub.
                if (float.IsNaN(value) || float.IsInfinity(value))
                {
                    return;
                }

                // Readings outside the scale are clamped, so the needle rests at the minimum or
                // maximum end instead of leaving the arc.
                if (value < _minValue)
                {
                    value = _minValue;
                }
                else if (value > _maxValue)
                {
                    value = _maxValue;
                }

                Point drawAtPoint = CoordinateAtValue(value, needleRadialOffset);

                //Draw Needle
                graphics.DrawLine(drawingPen, drawAtPoint.X, drawAtPoint.Y, _needleOrigin.X, _needleOrigin.Y);
            }

            // The hub is drawn whether or not a needle was drawn, so an unbound gauge still shows
            // its centre.
            SolidBrush drawingBrush = Enabled ? new SolidBrush(_needleColor.DrawingColor) : new SolidBrush(ControlPaint.ContrastControlDark);

            //Draw Gauge Center Outline
            graphics.FillEllipse(drawingBrush, _needleOrigin.X - _needleCenterWidth, _needleOrigin.Y - _needleCenterWidth, _needleCenterWidth * 2, _needleCenterWidth * 2);
        }
        private void DrawMajorTicks(Graphics graphics, Pen drawingPen)
        {
            //Draw Major Ticks
            drawingPen.Color = Enabled ? _foregroundColor.DrawingColor : ControlPaint.ContrastControlDark;

            drawingPen.Width = 1;

            Point start;
            Point end;
            // Range 0 to 100 with 10 ticks gives a step of 10 and ticks at 0, 10, and so on up to
            // 100.
            float majorIncrement = (_maxValue - _minValue) / _numMajorTicks;
            for (int i = 0; i <= _numMajorTicks; i++)
            {
                start = CoordinateAtValue((i * majorIncrement) + _minValue, 0);
                // Each tick runs from the rim inward by the tick length plus three quarters of the
                // sweep width, so it reaches into the sweep; the defaults give 8 + 3.75, truncated
                // to 11 pixels.
                end = CoordinateAtValue((i * majorIncrement) + _minValue, (int)(_majorTickLength + _sweepWidth * .75));
                graphics.DrawLine(drawingPen, start.X, start.Y, end.X, end.Y);
            }
        }
        private void DrawTickText(Graphics graphics, Brush drawingBrush)
        {
            // Uses the same step as DrawMajorTicks, so each label sits at a tick.
            float majorIncrement = (_maxValue - _minValue) / _numMajorTicks;
            string drawText = string.Empty;
            for (int i = 0; i <= _numMajorTicks; i++)
            {
                // Rounding to DecimalPlaces removes float noise such as 29.999998 from the labels,
                // and the label is also positioned at this rounded value.
                float value = (float)Math.Round(( i * majorIncrement) + _minValue, _decimalPlaces);
                //if the multiplier isn't 1 then adjust the value for those tick text displayed
                drawText = (_multiplier != 1) ? (value / _multiplier).ToString() : value.ToString();
                // The offset of 0 places labels just inside the tick and sweep bands.
                Point drawAtPoint = TextCoordinateAtValue(graphics, value, drawText, 0);
                graphics.DrawString(drawText, _textFont, drawingBrush, drawAtPoint);
            }
        }
        private void DrawUnitsText(Graphics graphics, Brush drawingBrush)
        {
            // With units "psi" and multiplier 1000 this reads "psi x 1000".
            string units = (_multiplier != 1) ? (_units + " x " + _multiplier) : _units;

            SizeF unitsSize = graphics.MeasureString(units, _textFont);

            // Centred horizontally under the needle origin; a 13-pixel text height and the default
            // hub radius of 5 put it (13 + 5) * 2 = 36 pixels below centre.
            Point drawAtPoint = new Point((int)(_needleOrigin.X - (unitsSize.Width / 2)),
                                          (int)(_needleOrigin.Y + ((unitsSize.Height + _needleCenterWidth) * 2)));

            graphics.DrawString(units, _textFont, drawingBrush, drawAtPoint);
        }

        private Point CoordinateAtValue(float value, int radialOffset)
        {
            // Both x and y use the rectangle's width for the radius; a radial offset moves the
            // point that many pixels in from the rim.
            double radius = (_gaugeRec.Width / 2) - radialOffset;

            double radians = AngleAtValue(value);

            // Subtracting cos and sin from the centre makes 0 radians point left and positive
            // angles run clockwise up through the top, since screen y grows downward.
            double offsetX = radius - (Math.Cos(radians) * radius);
            double offsetY = radius - (Math.Sin(radians) * radius);

            int x = (int)offsetX + _gaugeRec.Left + radialOffset;
            int y = (int)offsetY + _gaugeRec.Top + radialOffset;

            return new Point(x, y);
        }

        private double AngleAtValue(float value)
        {
            float range = _maxValue - _minValue;
            // Maps the minimum to -45 degrees, which is the lower left in CoordinateAtValue's
            // frame, and the maximum to 225 degrees, the lower right. The midpoint maps to 90
            // degrees, the top; on a 0 to 100 scale, 50 gives 0.5 * 270 - 45 = 90.
            return ((value - _minValue) / range) * (ArcSweepAngle * Math.PI / 180) - (Math.PI / 4); //ArcSweepAngle*Pi/180 (in radians) - 45 degrees (in radians) 
        }

        private double AngleInDegrees(float value)
        {
            // Returns the same angle in degrees; DrawReferenceLineSegements adds 180 to convert it
            // to the GDI+ arc frame.
            return (180 / Math.PI) * AngleAtValue(value); // convert to degrees
        }

        private Point TextCoordinateAtValue(Graphics graphics, float value, string text, int coordinateOffset)
        {
            // The label's measured size decides how far inward it is pulled.
            SizeF textSize = graphics.MeasureString(text, _textFont);
            double angle = AngleAtValue(value);

            //This angle is relative to a flat horizontal line plus the height of the text. So a larger text requires a smaller angle calc than a smaller text
            double x1 =  Math.Abs( Math.Cos(angle) * (textSize.Width / 2));
            double y1 =  Math.Abs( Math.Sin(angle) * (textSize.Height / 2));
            // x1 and y1 are the parts of the label's half-size that face the rim. The label centre
            // moves in by that amount plus the tick band, so at the top (90 degrees) it moves in
            // by half the text height, and at the sides by half the width.
            double angleForCoordinateCalc = ((_gaugeRec.Width / 2) - coordinateOffset - x1-y1) - (_majorTickLength + _sweepWidth);

            // Steps from the needle origin toward the value's angle, using the same sign
            // convention as CoordinateAtValue, and then shifts by half the text size to get the
            // top-left corner for DrawString.
            int x = (int)(_needleOrigin.X - (angleForCoordinateCalc * Math.Cos(angle)) - (textSize.Width / 2));
            int y = (int)(_needleOrigin.Y - (angleForCoordinateCalc * Math.Sin(angle)) - (textSize.Height / 2));

            return new Point(x, y);
        }
        #endregion

        #region IParameterDocumentUser Members

        /// <summary>
        /// Called when a parameter document becomes available; the gauge is enabled first, so a
        /// missing, hidden or non-numeric parameter leaves an enabled gauge with no needle.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Looks the parameter up by name only; the device part of the tool parameter name is
            // not used here.
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            Enabled = true;
            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState();
                return;
            }

            // Checked after the null test, because ParameterIsCompatible reads the parameter's
            // descriptor.
            if (!ParameterIsCompatible)
            {
                SetInErrorState();
                return;
            }

            // Replaces the configured units with the parameter's own units when it has any.
            if (_parameter.Units != null)
            {
                Units = _parameter.Units;
            }

            // Subscription to updates and polling is left to SecurityLevelChanged, so it honours
            // the read restriction from the first call.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Undoes ParametersAvailable: unsubscribes and leaves the polling group when a parameter
        /// is bound, then disables the gauge and clears the lock so labels are not suppressed.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            Enabled = false;
            _isSecurityLocked = false;
        }

        /// <summary>
        /// Also runs at the end of ParametersAvailable; with no bound parameter it does nothing.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null) return;

            // When read access is restricted, the gauge unsubscribes and leaves the polling group.
            // When it is allowed, the gauge subscribes again, only once however often this is
            // called while unlocked.
            _isSecurityLocked = _parameter.IsReadRestricted;
            if (_isSecurityLocked)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else 
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                _parameter.AddToPollingGroup(pollingGroup, this);
            }

        }

        /// <summary>
        /// Registers the reference lines with the same registry and polling group provider, so
        /// their values come from the same documents as the gauge.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            foreach (ReferenceLine.ReferenceLine referenceLine in ReferenceLines)
            {
                referenceLine.Register(registrationService, pollingGroupProvider);
            }
        }

        /// <summary>
        /// Mirrors Register, unregistering the gauge and then each reference line currently in the
        /// collection.
        /// </summary>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
            foreach (ReferenceLine.ReferenceLine referenceLine in ReferenceLines)
            {
                referenceLine.Unregister(registrationService);
            }
        }

        /// <summary>
        /// Accepts float, integer and fixed-real data types; any other type sends the gauge into
        /// the error state.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor;
                return dataTypeDescriptor is FloatDescriptor || dataTypeDescriptor is IntegerDescriptor || dataTypeDescriptor is FixedRealDescriptor;
            }
        }

        /// <summary>
        /// Dropping the parameter stops the needle from drawing, and clearing the lock lets the
        /// labels show again.
        /// </summary>
        private void SetInErrorState()
        {
            _parameter = null;
            _isSecurityLocked = false;
        }

        #endregion
   
        #region ParameterDocument event handlers

        // These handlers are used to update the widget once the parameter document is updated
        private void ValueUpdated(IUpdateValue parameter)
        {
            // Any value update repaints the whole control, which redraws the needle at the new
            // reading.
            Invalidate();
        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Forwards the request to the parent when the parent is a service provider, and returns
        /// null when there is no such parent.
        /// </summary>
        public object GetService(Type serviceType)
        {
            IServiceProvider parentAsProvider = Parent as IServiceProvider;
            if (parentAsProvider == null) return null;
            return parentAsProvider.GetService(serviceType);
            
        }
        #endregion
    }
}
