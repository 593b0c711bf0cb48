/*
 * Maps a DateTime range onto an inner track bar whose units run from 0 to int.MaxValue, using a
 * single scale factor of ticks per unit. Minimum and Maximum recompute that factor, and Value,
 * LargeChange and SmallChange convert through it in both directions. Each change of the inner
 * track bar raises Scroll with the old and new times, moves the time label drawn under the thumb
 * and enables or disables the two end buttons. Pressing a button takes one SmallChange step, then
 * a timer repeats the step while the left button stays held over it.
 */
using System;
using System.Drawing;

namespace Obtanix.ToolKit.Tool.Trending
{
    public partial class HistoricalTrackBar : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Pixels at each end of the inner track bar that the thumb centre cannot reach;
        /// DrawTimeIndicator subtracts it twice from the width and adds it back to the thumb
        /// offset.
        /// </summary>
        private const int ThumbPadding = 6;
        private DateTime _minimum = DateTime.MinValue;
        private DateTime _maximum = DateTime.MaxValue;
        /// <summary>
        /// Track bar value seen at the last ValueChanged, reported as OldValue in the next Scroll
        /// event.
        /// </summary>
        private int _currentTrackBarValue;
        /// <summary>
        /// Ticks of DateTime per track bar unit. It stays 0 until Minimum or Maximum is first
        /// assigned, and while it is 0 every DateTime or TimeSpan maps to unit 0.
        /// </summary>
        private double _scaleFactor;
        private bool _isMouseDown = false;
        private bool _isBackButtonPressed = false;
        /// <summary>
        /// Area of the last drawn time label, filled with the control colour before the next label
        /// is drawn so the old text does not remain.
        /// </summary>
        private Rectangle _previousTimeDrawingBounds;
        /// <summary>
        /// Time the label shows: the track bar time minus half of LargeChange.
        /// </summary>
        private DateTime _timeAtCenterPoint;
        private Rectangle _timeIndicatorRegion;

        public event TrackBarEventHandler Scroll;

        public HistoricalTrackBar()
        {
            InitializeComponent();
            // Strip below the inner track bar where the time label is drawn; range and LargeChange
            // changes invalidate only this area.
            _timeIndicatorRegion = new Rectangle(Left, _trackBar.Bottom, Width, Height - _trackBar.Height);
        }

        public DateTime Minimum
        {
            get
            {
                return _minimum;
            }

            set
            {
                if (value != _minimum)
                {
                    _minimum = value;
                    // The factor is recomputed first so the label time is derived with the new
                    // range.
                    CalculateScaleFactor();
                    this.SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                }
            }
        }

        public DateTime Maximum
        {
            get
            {
                return _maximum;
            }

            set
            {
                if (value != _maximum)
                {
                    _maximum = value;
                    CalculateScaleFactor();
                    this.SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                }
            }
        }

        public TimeSpan LargeChange
        {
            get
            {
                return GetScaledTimeSpan(_trackBar.LargeChange);
            }

            set
            {
                if (value.TotalMilliseconds > 0)
                {
                    try
                    {
                        // Converts the span to units with a checked cast. With a one-day range,
                        // each unit is 864,000,000,000 / 2,147,483,647 ≈ 402.3 ticks, so one hour
                        // becomes 89,478,485 units. A span too large for an int throws
                        // OverflowException, and the step becomes the whole range.
                        _trackBar.LargeChange = GetScaledValue(value);
                    }
                    catch (OverflowException)
                    {
                        _trackBar.LargeChange = (_trackBar.Maximum - _trackBar.Minimum);
                    }

                    SetTimeIndicatorTime(GetScaledValue(_trackBar.Value));
                    Invalidate(_timeIndicatorRegion);
                }
            }
        }

        public TimeSpan SmallChange
        {
            get
            {
                return GetScaledTimeSpan(_trackBar.SmallChange);
            }

            set
            {
                if (value.TotalMilliseconds > 0)
                {
                    try
                    {
                        // Same conversion and overflow rule as LargeChange; the label does not
                        // depend on SmallChange, so nothing is redrawn.
                        _trackBar.SmallChange = GetScaledValue(value);
                    }
                    catch (OverflowException)
                    {
                        _trackBar.SmallChange = (_trackBar.Maximum - _trackBar.Minimum);
                    }
                }
            }
        }

        public DateTime Value
        {
            get
            {
                return GetScaledValue(_trackBar.Value);
            }

            set
            {
                _trackBar.Value = GetScaledValue(value);
            }
        }

        private void CalculateScaleFactor()
        {
            // Ticks in the DateTime range divided by the unit range; each unit is a fixed slice of
            // time.
            _scaleFactor = (double)((_maximum - _minimum).Ticks) / (_trackBar.Maximum - _trackBar.Minimum);
        }

        private int GetScaledValue(TimeSpan value)
        {
            if (_scaleFactor == 0)
            {
                return 0;
            }

            // Checked, so a span that does not fit in an int throws instead of wrapping; the
            // LargeChange and SmallChange setters catch this.
            return checked((int)(value.Ticks / _scaleFactor));
        }

        private TimeSpan GetScaledTimeSpan(int value)
        {
            return TimeSpan.FromTicks((long)(value * _scaleFactor));
        }

        private int GetScaledValue(DateTime value)
        {
            if (_scaleFactor == 0)
            {
                return 0;
            }

            // Offset from Minimum divided by the factor, truncated toward zero.
            return (int)((value - _minimum).Ticks / _scaleFactor);
        }

        private DateTime GetScaledValue(int value)
        {
            TimeSpan span = TimeSpan.FromTicks((long)(value * _scaleFactor));
            // Adds in long ticks first, so a time past DateTime.MaxValue comes back as MaxValue
            // instead of making the DateTime addition throw.
            long totalTicks = _minimum.Ticks + span.Ticks;
            if (totalTicks > DateTime.MaxValue.Ticks)
            {
                return DateTime.MaxValue;
            }

            return _minimum + span;
        }

        private void ScrollSmall()
        {
            if (_isBackButtonPressed)
            {
                // Back steps clamp at Minimum.
                _trackBar.Value = Math.Max(_trackBar.Minimum, _trackBar.Value - _trackBar.SmallChange);
            }
            else
            {
                try
                {
                    // Forward steps use checked addition because Maximum is int.MaxValue; a sum
                    // that overflows lands on Maximum instead.
                    _trackBar.Value = checked(_trackBar.Value + _trackBar.SmallChange);
                }
                catch (OverflowException)
                {
                    _trackBar.Value = _trackBar.Maximum;
                    // Runs the change handler directly, so Scroll, the label and the buttons
                    // update even when the assignment raised no ValueChanged because the value was
                    // already Maximum.
                    _trackBar_ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        private void SetTimeIndicatorTime(DateTime value)
        {
            try
            {
                // If the subtraction would go before DateTime.MinValue, the exception is swallowed
                // and the previous centre time stays.
                _timeAtCenterPoint = value - new TimeSpan(LargeChange.Ticks / 2);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        private void DrawTimeIndicator(Graphics graphics)
        {
            string timeString;
            // LargeChange spans of one day or more show a date; shorter ones show a time of day.
            if (LargeChange.Days > 0)
            {
                timeString = _timeAtCenterPoint.ToString("d-MMM-yyyy");
            }
            else
            {
                timeString = _timeAtCenterPoint.ToString("h:mm:ss tt");
            }

            Size textSize = graphics.MeasureString(timeString, this.Font).ToSize();
            // Units per pixel over the width minus the padding at both ends. With width 444, that
            // is 2,147,483,647 / 432 = 4,971,026, so the middle value 1,073,741,823 sits 216
            // pixels in.
            int ticksPerPixel = (_trackBar.Maximum - _trackBar.Minimum) / (_trackBar.Width - 2 * ThumbPadding);
            int valueOffset = _trackBar.Value / ticksPerPixel;
            // Centres the label under the thumb, then clamps it so it starts no further left than
            // the track bar and ends no further right.
            int x = Math.Min(_trackBar.Right - textSize.Width, Math.Max(_trackBar.Left, valueOffset + ThumbPadding - textSize.Width / 2 + _trackBar.Left));
            int y = _trackBar.Bottom + _trackBar.Margin.Bottom;
            Point location = new Point(x, y);
            graphics.FillRectangle(SystemBrushes.Control, _previousTimeDrawingBounds);
            _previousTimeDrawingBounds = new Rectangle(location, textSize);
            graphics.DrawString(timeString, this.Font, SystemBrushes.ControlText, location);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            DrawTimeIndicator(e.Graphics);
            base.OnPaint(e);
        }

        private void SetButtonsEnable()
        {
            _backButton.Enabled = !(_trackBar.Value == _trackBar.Minimum);
            _forwardButton.Enabled = !(_trackBar.Value == _trackBar.Maximum);
            // If the button being held has just been disabled at its end, auto-repeat stops;
            // _isBackButtonPressed tells which button is held.
            if (!_backButton.Enabled && _isBackButtonPressed)
            {
                ResetMouseDownState();
            }

            if (!_forwardButton.Enabled && !_isBackButtonPressed)
            {
                ResetMouseDownState();
            }
        }

        private void ResetMouseDownState()
        {
            _isMouseDown = false;
            _buttonTimer.Enabled = false;
        }

        private void _trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (_trackBar.Value <= _trackBar.Maximum)
            {
                DateTime scaledValue = GetScaledValue(_trackBar.Value);
                if (Scroll != null)
                {
                    // The old time comes from _currentTrackBarValue, so Scroll reports the change
                    // since the previous ValueChanged before that value is moved forward.
                    Scroll(this, new TrackBarScrollEventArgs(GetScaledValue(_currentTrackBarValue), scaledValue));
                }

                _currentTrackBarValue = _trackBar.Value;
                SetTimeIndicatorTime(scaledValue);
                // Draws at once on a new Graphics instead of waiting for a paint.
                DrawTimeIndicator(CreateGraphics());
                SetButtonsEnable();
            }
        }

        private void Button_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _isBackButtonPressed = sender == _backButton;
            _isMouseDown = true;
            // One step at press; the timer then repeats after 500 ms, and only for the left
            // button.
            ScrollSmall();
            _buttonTimer.Interval = 500;
            _buttonTimer.Enabled = e.Button == System.Windows.Forms.MouseButtons.Left;
        }

        private void Button_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ResetMouseDownState();
        }

        private void Button_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // While the button is held, repeating pauses when the pointer leaves the button and
            // resumes when it returns.
            _buttonTimer.Enabled = _isMouseDown && ((System.Windows.Forms.Button)sender).ClientRectangle.Contains(((System.Windows.Forms.Button)sender).PointToClient(System.Windows.Forms.Control.MousePosition));
        }

        private void _buttonTimer_Tick(object sender, EventArgs e)
        {
            if (_buttonTimer.Enabled)
            {
                ScrollSmall();
                // After the first tick, repeats come every 200 ms.
                _buttonTimer.Interval = 200;
            }
        }
    }

    /// <summary>
    /// Carries the DateTime before and after a track bar change for the Scroll event.
    /// </summary>
    public class TrackBarScrollEventArgs : EventArgs
    {
        private DateTime _oldValue;
        private DateTime _newValue;

		public TrackBarScrollEventArgs(DateTime oldValue, DateTime newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public DateTime NewValue
        {
            get
            {
                return _newValue;
            }
        }

        public DateTime OldValue
        {
            get
            {
                return _oldValue;
            }
        }
    }
}
