using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Panel that paints the grid and, while sampling, threshold lines, reference lines and bars,
    /// redrawing on a timer.
    /// </summary>
    internal class ChartView : Panel
    {
        private const float GridLineWidth = 1.0F; // This is 1 pixel in the point scale.

        private System.ComponentModel.Container _components;

        private float _maximumRange;
        private float _minimumRange;
        private float _majorGrid;


        private readonly Timer _displayUpdateTimer = new Timer();

        private ObservableCollection<Bar> _bars = new ObservableCollection<Bar>();
        private ObservableCollection<Threshold> _thresholds = new ObservableCollection<Threshold>();
        private ObservableCollection<Threshold> _referenceLines = new ObservableCollection<Threshold>();
        private SerializableColor _barColor;
        private bool _displayBarValue;
        private ChartOrientation _orientation;

        public ChartView()
        {
            InitializeComponent();

            BackColor = Color.Black;
            BorderStyle = BorderStyle.Fixed3D;

            // Painting is done entirely in OnPaint and double buffered so the frequent timer
            // redraws do not flicker.
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer,
                     true);

            // While sampling, the timer repaints four times a second; it stays stopped until
            // IsSampling is set.
            _displayUpdateTimer.Interval = 250;
            _displayUpdateTimer.Enabled = false;
            TimerEvent += UpdateDisplayTimerTicked;
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs once; the IsDisposed check keeps a second dispose from repeating it.
            if ((!IsDisposed) && (disposing))
            {
                if (_components != null)
                {
                    _components.Dispose();
                }

                // Just in case.
                TimerEvent -= UpdateDisplayTimerTicked;
                _displayUpdateTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
        }

        public ObservableCollection<Bar> Bars
        {
            get { return _bars; }
            set { _bars = value; }
        }

        public bool DisplayBarValue
        {
            get { return _displayBarValue; }
            set { _displayBarValue = value; }
        }

        public ObservableCollection<Threshold> Thresholds
        {
            get { return _thresholds; }
            set { _thresholds = value; }
        }

        public ObservableCollection<Threshold> ReferenceLines
        {
            get { return _referenceLines; }
            set { _referenceLines = value; }
        }

        /// <summary>
        /// Setting either end of the scale triggers a repaint, which the other settings do not.
        /// </summary>
        public float HighValue
        {
            get { return _maximumRange; }
            set
            {
                _maximumRange = value;
                Invalidate();
            }
        }

        public float LowValue
        {
            get { return _minimumRange; }
            set
            {
                _minimumRange = value;
                Invalidate();
            }
        }

        public float MajorGrid
        {
            get { return _majorGrid; }
            set { _majorGrid = value; }
        }

        public SerializableColor BarColor
        {
            get { return _barColor; }
            set { _barColor = value; }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool IsSampling
        {
            // Sampling is the timer's enabled state, so starting or stopping sampling starts or
            // stops the periodic repaint.
            get { return _displayUpdateTimer.Enabled; }
            set
            {
                _displayUpdateTimer.Enabled = value;
                Invalidate();
            }
        }

        public ChartOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            Invalidate();
        }

        public ParameterName ParameterName
        {
            get
            {
                //nothing...
                return null;
            }
        }

        /// <summary>
        /// Subscribers are attached directly to the timer Tick, so they run on every repaint
        /// interval.
        /// </summary>
        public event EventHandler TimerEvent
        {
            add { _displayUpdateTimer.Tick += value; }
            remove { _displayUpdateTimer.Tick -= value; }
        }

        private void UpdateDisplayTimerTicked(object sender, EventArgs args)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            //grid
            PaintGrid(pe.Graphics);

            // Bar and Thresholds and reference Lines
            if (IsSampling)
            {
                PaintThresholdsReferenceLines(pe.Graphics, _thresholds);
                PaintThresholdsReferenceLines(pe.Graphics, _referenceLines);
                PaintBars(pe.Graphics);
            }
        }

        /// <summary>
        /// Bar fill colour for a value: starts at the bar colour, and each threshold inside the
        /// scale may replace it in collection order, sharing the trigger level through the ref
        /// argument.
        /// </summary>
        private SerializableColor FindCurrentColor(float value)
        {
            var colorToUse = _barColor;

            // We really need an interleaved sorted list here.
            // Foreach of the thresholds is sorted with the below 0 values in an ascending order followed by the above 0
            // values in an ascending order.
            // Foreach of the references line thresholds is sorted the same way but not necessarily in the threshold order.
            // This algorithm assumes that if a threshold doesn't have a value displayed on the chart then the value
            // presently being checked will not be triggered by the last threshold value being checked IE checking to see
            // if any of the below 0 values have been triggered the check will stop at 0 because the range is suppose to
            // being at 0. Since the reference lines can be independent from the thresholds some thresholds might not be
            // checked.
            // The order being used to find the threshold color
            //   1- Foreach below 0 threshold
            //         Check to see if their value is below the currently level being check if so change colorToUse to that threshold's below color and record
            //         the trigger level.
            //   2- Foreach above 0 threshold
            //         Check to see if their value is above the currently level being check if so change colorToUse to that threshold's above color and record
            //         the trigger level.
            var nextTriggerLevel = _minimumRange;
            foreach (Threshold t in _thresholds)
            {
                // Thresholds lying outside LowValue..HighValue are ignored and cannot colour a
                // bar.
                if ((t.Value >= _minimumRange) && (t.Value <= _maximumRange))
                {
                    colorToUse = t.CheckThresholdColor(value, ref nextTriggerLevel, colorToUse);
                }
            }

            return colorToUse;
        }

        /// <summary>
        /// Same walk as FindCurrentColor, but uses each threshold's line colour rule.
        /// </summary>
        private SerializableColor FindCurrentLineColor(float value)
        {
            var colorToUse = _barColor;

            // We really need an interleaved sorted list here.
            // Foreach of the thresholds is sorted with the below 0 values in an ascending order followed by the above 0
            // values in an ascending order.
            // Foreach of the references line thresholds is sorted the same way but not necessarily in the threshold order.
            // This algorithm assumes that if a threshold doesn't have a value displayed on the chart then the value
            // presently being checked will not be triggered by the last threshold value being checked IE checking to see
            // if any of the below 0 values have been triggered the check will stop at 0 because the range is suppose to
            // being at 0. Since the reference lines can be independent from the thresholds some thresholds might not be
            // checked.
            // The order being used to find the threshold line color
            //   1- Foreach below 0 threshold
            //         Check to see if their value is below the current value if so change the line Color to that
            //         thresholds specified color and record the trigger level.
            //   2- Foreach above 0 threshold
            //         Check to see if their value is below the current value if so change the line Color to that
            //         thresholds specified color and record the trigger level.
            var nextTriggerLevel = _minimumRange;
            foreach (Threshold t in _thresholds)
            {
                if ((t.Value >= _minimumRange) && (t.Value <= _maximumRange))
                {
                    colorToUse = t.CheckThresholdLineColor(value, ref nextTriggerLevel, colorToUse);
                }
            }

            return colorToUse;
        }

        public int GetMaxThresholdNameWidth(Graphics graphics)
        {
            var maxWidth = 0;
            foreach (Threshold t in _thresholds)
            {
                var width = t.LableSize(graphics);
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }
            return maxWidth;
        }

        public int GetMaxReferenceLineNameWidth(Graphics graphics)
        {
            int maxWidth = 0;
            foreach (Threshold t in _referenceLines)
            {
                int width = t.LableSize(graphics);
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }
            return maxWidth;
        }

        public int GetMaxParameterNameWidth(Graphics graphics)
        {
            int maxWidth = 0;
            foreach (Bar b in _bars)
            {
                int width = b.BarNameSize(graphics);
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }
            return maxWidth;
        }

        private void PaintGrid(Graphics graphics)
        {
            // Needs at least one grid division and a scale that is not all zeros.
            if (_majorGrid > 0.0F)
            {
                if ((_maximumRange != 0.0f) ||
                    (_minimumRange != 0.0F))
                {
                    // 1 pixel in the point scale.
                    var pen = new Pen(Color.Gray, GridLineWidth) {DashStyle = DashStyle.Dot};

                    // Notice that we are starting at 1 instead of 0 which is what the microframe does.  The enumeration
                    // for the microframe is .5 based so it starts the line half way down. 
                    if (_orientation.Equals(ChartOrientation.Vertical))
                    {
                        // Example: Height 200 and MajorGrid 4 give spacing 50 and lines at 50, 100
                        // and 150; the edges get no line.
                        var spacing = Height/_majorGrid;
                        for (var i = 1; i < _majorGrid; i++)
                        {
                            graphics.DrawLine(pen, 0.0F, spacing*i, ClientRectangle.Width, spacing*i);
                        }
                    }
                    else
                    {
                        var spacing = Width/_majorGrid;
                        for (var i = 1; i < _majorGrid; i++)
                        {
                            graphics.DrawLine(pen, spacing*i, 0.0F, spacing*i, ClientRectangle.Height);
                        }
                    }

                    pen.Dispose();
                }
            }
        }

        private void PaintThresholdsReferenceLines(Graphics graphics, ObservableCollection<Threshold> thresholdCollection)
        {
            // An all-zero scale has nothing to map values onto, so nothing is drawn.
            if ((_maximumRange == 0.0f) && (_minimumRange == 0.0f))
            {
                return;
            }

            // We don't want to divide by 0.
            var range = _maximumRange - _minimumRange;
            // Guards against an overflowing or NaN range; a zero range is not caught here and
            // makes the scale infinite.
            if (float.IsInfinity(range) || float.IsNaN(range))
            {
                return;
            }

            if (_orientation.Equals(ChartOrientation.Vertical))
            {
                // We need to translate the graphics engine so all the subsequent calls can assume the positive Y axis
                // is above 0.  This will reverse the y coordinates so 0 is in the middle of the screen.
                var scale = Convert.ToSingle(Height)/range;
                // Prepended transforms map value v to y = (HighValue - v) * scale. Example: High
                // 100, Low -100, Height 200 give scale 1, so 100 lands at y 0 and 0 at y 100.
                graphics.TranslateTransform(0, _maximumRange*scale, MatrixOrder.Prepend);
                graphics.ScaleTransform(1.0F, scale, MatrixOrder.Prepend);

                // Need to iterate throught the collection twice so the reference line don't obstruct the threshold colors.

                foreach (Threshold t in thresholdCollection)
                {
                    // bounds checking.
                    if ((t.Value <= _maximumRange) &&
                        (t.Value >= _minimumRange))
                    {
                        // Lines marked AboveColor draw in a fixed colour; others work their colour
                        // out per value through FindCurrentLineColor.
                        if (t.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
                        {
                            t.DrawThresholdLine(graphics, _orientation, ClientRectangle, t.AboveColor);
                        }
                        else
                        {
                            t.DrawThresholdLine(graphics, _orientation, ClientRectangle, FindCurrentLineColor);
                        }
                    }
                }
            }
            else
            {
                // We need to negatively translate the graphics engine so all the subsequent calls can assume the positive
                // X axis is above 0.  This will move the 0 point to the middle of the screen.
                var scale = Convert.ToSingle(Width)/range;
                // Maps value v to x = Width - (HighValue - v) * scale, so HighValue sits at the
                // right edge and LowValue at the left.
                graphics.TranslateTransform(Width - (_maximumRange*scale), 0, MatrixOrder.Prepend);
                graphics.ScaleTransform(scale, 1.0F, MatrixOrder.Prepend);

                // Need to iterate throught the collection twice so the reference line don't obstruct the threshold colors.
                foreach (Threshold t in thresholdCollection)
                {
                    // bounds checking.
                    if ((t.Value <= _maximumRange) &&
                        (t.Value >= _minimumRange))
                    {
                        if (t.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
                        {
                            t.DrawThresholdLine(graphics, _orientation, ClientRectangle, t.AboveColor);
                        }
                        else
                        {
                            t.DrawThresholdLine(graphics, _orientation, ClientRectangle, FindCurrentLineColor);
                        }
                    }
                }
            }

            // Reset the graphics engin to its former self.
            graphics.ResetTransform();
        }

        private void PaintBars(Graphics graphics)
        {
            // We need a panel location because the bars are paintted on the main control area, opposed to just the panel.
            // This is done because on a horizontal small bar chart the correlating numbers can paint outside the panel because of the font.

            if (_bars.Count == 0)
            {
                return;
            }
            // Position and size in the parent's coordinates are passed on for bars whose labels
            // paint outside the panel.
            var parentLocation = new Rectangle(Location.X, Location.Y, Width, Height);

            int subSectionSize;
            if (_orientation.Equals(ChartOrientation.Vertical))
            {
                // Integer division: leftover pixels stay unused, e.g. Width 100 with 3 bars gives
                // 33 per bar.
                subSectionSize = Width/_bars.Count;
            }
            else
            {
                subSectionSize = Height/_bars.Count;
            }

            for (var i = 0; i < _bars.Count; i++)
            {
                _bars[i].PaintBar(graphics, i, 
                    _displayBarValue, _orientation, subSectionSize, _maximumRange, _minimumRange, ClientRectangle, parentLocation, FindCurrentColor);
            }
        }
    }
}
