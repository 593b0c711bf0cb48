/*
 * Draws the plots of a data log's parameter value logs over a window of _timeSpan that ends at
 * _newestTimeInView. It draws either a scrolling strip chart or a wrapping oscilloscope sweep with
 * a wiper line. Plot x coordinates are milliseconds since _baseTime, which UpdateViewTimes sets to
 * the newest time minus the span, and each paint pass maps them to pixels with a Graphics scale
 * and translate for each plot. SetDataLog must be called before plots are added, scrolled or
 * unfrozen, because those paths use the log directly. While the view is not frozen, OnPaint
 * follows the log's last update time; ScrollTo freezes the view and moves the window, and
 * SynchronizeWithDataLog passes the new base time and span to every plot.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ColorRepresentations;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Obtanix.Localize;
using System.Diagnostics;
using Obtanix.Utility;
using Obtanix.DataAccess;
using Obtanix.Sid.Builders;
using Obtanix.Sid.Descriptors;
using System.Drawing.Drawing2D;

namespace Obtanix.ToolKit.Tool.Trending
{
    internal class PlotView : Panel
    {
        /// <summary>
        /// Parses to 20 seconds, matching DefaultTimespanString and the DefaultValue attribute on
        /// TimeSpan.
        /// </summary>
        public static readonly TimeSpan DefaultTimespan = TimeSpan.Parse("0:0:20");
        public static readonly TimeSpan TimeSpanMin = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Upper bound used by AssertIsValidTimeSpan.
        /// </summary>
        public static readonly TimeSpan BasicTimeSpanMax = TimeSpan.FromDays(12);
        public static readonly TimeSpan AdvancedTimeSpanMax = TimeSpan.FromDays(365 * 50);
        private TimeSpan _timeSpan = PlotView.DefaultTimespan;
        private const int WiperWidth = 2;
        public const string DefaultTimespanString = "0:0:20";
        public const int SampleRateMin = 10;
        public const int SampleRateMax = 250;
        private const float GridLineWidth = 1;
        private const float TimeDivisionsCount = 10;
        private const float YDivisionCount = 10;
        private const int MaxParameterCount = 16;
      
        private readonly Color _wiperColor = Color.Gray;
        private readonly Color _backgroundColor = Color.Black;
        private readonly System.Collections.ObjectModel.ObservableCollection<Plot> _plots = new ObservableCollection<Plot>();
        /// <summary>
        /// Sixteen colors, one for each plot up to MaxParameterCount; GetNextColor hands out the
        /// first color that no plot is using.
        /// </summary>
        private readonly Color[] _penColors = new Color[] {
            Color.Red, Color.Green, Color.Blue, Color.Yellow,Color.Magenta,Color.Orange,
            Color.Cyan, Color.Lime,Color.Pink, Color.LightSkyBlue, Color.DarkMagenta,
            Color.Maroon,Color.DarkGoldenrod,Color.Navy,Color.White,Color.DarkCyan };
        /// <summary>
        /// Oscilloscope sweep origin, in milliseconds since _baseTime. It jumps forward by whole
        /// spans so the sweep wraps, and Clear and UpdateViewTimes reset it to zero.
        /// </summary>
        private double _leftEdgeTimeOscilloscope = 0;
        private DateTime _baseTime;
        /// <summary>
        /// Right edge of the view. It stays at DateTime.MaxValue until a data log is set, and while
        /// the view is not frozen OnPaint moves it to the log's last update time.
        /// </summary>
        private DateTime _newestTimeInView = DateTime.MaxValue;
        /// <summary>
        /// Pixels per millisecond, recomputed in each paint before either painting style runs.
        /// </summary>
        private float _pixelPerTimeUnit;
        private DataLog _dataLog;
        private bool _frozen;
        private System.ComponentModel.Container _components;

        public PlotView()
            : base()
        {
            this.InitializeComponent();
            this.BackColor = _backgroundColor;
            this.BorderStyle = BorderStyle.Fixed3D;
            // Double buffering with all painting done in WM_PAINT avoids flicker when the view is
            // invalidated on every update; ResizeRedraw repaints the grid and plots when the size
            // changes.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            // The handler attaches PlotChanged to each added plot, so a property change on any
            // plot repaints the view.
            _plots.CollectionChanged += new NotifyCollectionChangedEventHandler(_plots_ListChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed && disposing)
            {
                // Handlers are detached so the collection and the plots no longer reference this
                // control.
                this._plots.CollectionChanged -= new NotifyCollectionChangedEventHandler(_plots_ListChanged);

                foreach (Plot plot in _plots)
                {
                    plot.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.PlotChanged);
                }

                if (this._components != null)
                {
                    this._components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
        }

        public ObservableCollection<Plot> Plots
        {
            get { return this._plots; }
            // Adds the given plots to the existing collection rather than replacing it, then
            // aligns every plot with the current base time and span.
            set
            {
                foreach (Plot plot in value)
                {
                    _plots.Add(plot);
                }
                SynchronizeWithDataLog();
            }
        }

        [System.ComponentModel.DefaultValue("0:0:20")]
        public TimeSpan TimeSpan
        {
            get { return this._timeSpan; }
            set
            {
                if (value == this._timeSpan)
                { return; }
                this._timeSpan = value;
                // Without a data log, the new span only affects the next paint. With one, the base
                // time moves so the window still ends at _newestTimeInView, and every plot is
                // resynchronized.
                if (_dataLog != null)
                {
                    UpdateViewTimes();
                    SynchronizeWithDataLog();
                }
                Invalidate();
            }
        }

        public PlottingStyle PlottingStyle { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool Frozen
        {
            get { return this._frozen; }
            set
            {
                if (value == this._frozen)
                { return; }

                this._frozen = value;
                // Unfreezing jumps the view back to the log's latest time before the plots reload,
                // so _dataLog must already be set.
                if (!this._frozen)
                {
                    _newestTimeInView = _dataLog.LastUpdateTime;
                    UpdateViewTimes();
                }

                foreach (Plot plot in _plots)
                {
                    if (_frozen)
                    {
                        plot.Freeze();
                    }
                    else
                    {
                        plot.Unfreeze(_dataLog, _baseTime, this._timeSpan);
                    }
                }
            }
        }

        public event NotifyCollectionChangedEventHandler PlotListChanged
        {
            // Subscriptions go straight to the collection, so listeners see the same events that
            // _plots_ListChanged sees.
            add { _plots.CollectionChanged += value; }
            remove { _plots.CollectionChanged -= value; }
        }

        public void SetDataLog(DataLog dataLog)
        {
            this._dataLog = dataLog;
            // Resets the view to the log's latest data and resynchronizes all plots; dataLog must
            // not be null.
            this.DataLogDataChanged();
        }

        public Obtanix.Sid.Descriptors.ParameterName ParameterName
        {
            get { return null; }
        }

        internal DateTime LatestTimeInView
        {
            get { return this._newestTimeInView; }
        }


        public static void AssertIsValidSampleRate(int value)
        {
            // Bounds are inclusive: 10 and 250 pass, while 9 and 251 throw.
            if (value < SampleRateMin || value > SampleRateMax)
            {
                throw new ArgumentException("'" + value + "' is outside of the valid range.  Sample rate must be between " + SampleRateMin + " and " + SampleRateMax + ".");
            }
        }

        public static void AssertIsValidTimeSpan(TimeSpan value)
        {
            // Passes any span from one second to twelve days inclusive.
            if (value < TimeSpanMin || value > BasicTimeSpanMax)
            {
                throw new ArgumentException("'" + value + "' is outside of the valid range.  Time span must be between " + TimeSpanMin + " and " + BasicTimeSpanMax + ".");
            }
        }

        public void Clear()
        {
            // With the sweep origin at zero, the next oscilloscope paint recomputes it from
            // OldestTime.
            this._leftEdgeTimeOscilloscope = 0;
            foreach (Plot plot in _plots)
            {
                plot.Clear();
            }
        }

        private void PaintGrid(Graphics g)
        {
            using (Pen largePen = new Pen(Color.Gray, GridLineWidth))
            {
                largePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                // Ten divisions give nine interior lines; in a 500-pixel-wide client area they
                // fall every 50 pixels.
                float verticalSquareEdgeLength = (float)this.ClientSize.Width / TimeDivisionsCount;
                for (int i = 1; i < TimeDivisionsCount; i++)
                {
                    g.DrawLine(largePen, i * verticalSquareEdgeLength, this.ClientRectangle.Top,
                                                      i * verticalSquareEdgeLength, this.ClientRectangle.Bottom);
                }

                float horizontalSquareEdgeLength = (float)this.ClientSize.Height / YDivisionCount;
                for (int i = 1; i < YDivisionCount; i++)
                {
                    g.DrawLine(largePen, this.ClientRectangle.Left, i * horizontalSquareEdgeLength,
                                                      this.ClientRectangle.Right, i * horizontalSquareEdgeLength);
                }
            }
        }

        private void PaintStripChart(Graphics g)
        {
            foreach (Plot plot in _plots)
            {
                try
                {
                    plot.UpdateAutoScale();
                    // The transforms are rebuilt for each plot because each plot has its own
                    // vertical scale. Appending the scale and prepending the translate maps (t, v)
                    // to x = (t - OldestTime) * _pixelPerTimeUnit and y = (ScaleHigh - v) * height
                    // / (ScaleHigh - ScaleLow), so ScaleHigh lands on the top edge and ScaleLow on
                    // the bottom.
                    g.ScaleTransform(_pixelPerTimeUnit, -((float)this.ClientSize.Height) / (plot.ScaleHigh - plot.ScaleLow), MatrixOrder.Append);
                    g.TranslateTransform(-OldestTime, (float)-plot.ScaleHigh, MatrixOrder.Prepend);

                    plot.Paint(g, _dataLog);
                }
                catch (Exception ex)
                {
                    // A failing plot is traced and skipped so the rest still draw. ResetTransform
                    // below runs either way, so the next plot starts from the identity transform.
                    Trace.WriteLine("Error painting strip chart plot: " + plot.Label + " " + ex.ToString());
                }
                g.ResetTransform();
            }
        }

        private void PaintOscilloscope(Graphics g)
        {
            // Must run before the plots paint, so the translate below uses the current sweep
            // origin.
            this.UpdateOscilloscopeLeftEdgeTime();
            foreach (Plot plot in _plots)
            {
                plot.UpdateAutoScale();
                g.ScaleTransform(_pixelPerTimeUnit, -((float)this.ClientSize.Height) / (plot.ScaleHigh - plot.ScaleLow), MatrixOrder.Append);
                // Here x = (t - _leftEdgeTimeOscilloscope) * _pixelPerTimeUnit, so the current
                // sweep draws from the left edge up to the wiper.
                g.TranslateTransform((float)(-_leftEdgeTimeOscilloscope), (float)-plot.ScaleHigh, MatrixOrder.Prepend);

                plot.Paint(g, _dataLog);
                g.TranslateTransform((float)_timeSpan.TotalMilliseconds, 0, MatrixOrder.Prepend);  // Translate to right edge to paint the wiped section.
                // ClipBounds is in the world coordinates of the shifted transform, where x is
                // still a sample time. Moving the clip's left side to 99% of a span before the
                // newest time keeps this second pass to the previous sweep's samples right of the
                // wiper, with a small gap. Example: span 20000, newest 25000 ms gives a clip start
                // of 5200, against a wiper at 5000.
                RectangleF clip = g.ClipBounds;
                float originalLeft = clip.X;
                clip.X = (float)((_newestTimeInView - _baseTime).TotalMilliseconds - _timeSpan.TotalMilliseconds * .99);
                g.SetClip(clip);
                plot.Paint(g, _dataLog);
                // The original clip is restored so the next plot's first pass is not clipped.
                clip.X = originalLeft;
                g.SetClip(clip);

                g.ResetTransform();
            }

            PaintWiper(g);
        }

        private void UpdateOscilloscopeLeftEdgeTime()
        {
            double oldestTime = OldestTime;
            // Advances the origin by whole spans until it passes OldestTime. Example: span 20000
            // ms, origin 0 and OldestTime 5000 give Math.Ceiling(0.25) = 1, so the origin becomes
            // 20000. When OldestTime equals the origin, the ceiling is zero and nothing moves.
            if (_leftEdgeTimeOscilloscope <= oldestTime)
            {
                _leftEdgeTimeOscilloscope += _timeSpan.TotalMilliseconds * Math.Ceiling((oldestTime - _leftEdgeTimeOscilloscope) / _timeSpan.TotalMilliseconds);
            }
        }

        private void PaintWiper(Graphics g)
        {
            // Starts from the identity left by the last ResetTransform, so x = (t - origin) *
            // _pixelPerTimeUnit while y stays in pixels.
            g.TranslateTransform((float)(-_leftEdgeTimeOscilloscope), 0, MatrixOrder.Prepend);
            g.ScaleTransform(_pixelPerTimeUnit, 1, MatrixOrder.Append);

            using (Pen wiper = new Pen(_wiperColor, WiperWidth))
            {
                // Scaling the pen by the inverse of the world x scale keeps the wiper WiperWidth
                // pixels wide instead of stretching it with the time scale.
                wiper.ScaleTransform(1.0F / _pixelPerTimeUnit, 1);
                g.DrawLine(wiper, (float)(_newestTimeInView - _baseTime).TotalMilliseconds, this.ClientRectangle.Top,
                              (float)(_newestTimeInView - _baseTime).TotalMilliseconds, this.ClientRectangle.Bottom);
            }
        }

        public void UpdateDynamicDisplay()
        {
            // Only invalidates; OnPaint reads the newest log time when the repaint happens.
            this.Invalidate();
        }


        public Plot AddPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {
            // Returns null when MaxParameterCount plots already exist or the parameter is already
            // plotted, so callers must check for null.
            if (_plots.Count >= MaxParameterCount)
            { return null; }
            foreach (Plot existingPlot in _plots)
            {
                if (existingPlot.ToolParameterName.Equals(toolParameterName))
                {
                    return null;
                }
            }

            // Registers a new value log for the parameter in the data log and gives the plot the
            // current base time and span; a data log must be set first.
            Plot newPlot = new Plot(GetNextColor(), _dataLog.AddParameterValueLog(toolParameterName, label, units, paramDescriptor, enumeration), _baseTime, _timeSpan);
            _plots.Add(newPlot);
            return newPlot;
        }

        public void RemovePlot(Plot plot)
        {
            _plots.Remove(plot);
        }

        private void _plots_ListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of OldItems or NewItems is handled. Removing a plot also removes
            // its value log from the data log.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this._dataLog.Remove(((Plot)e.OldItems[0]).ParameterValueLog);
                ((Plot)e.OldItems[0]).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.PlotChanged);
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ((Plot)e.NewItems[0]).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.PlotChanged);
            }
        }

        private void PlotChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Invalidate();
        }

        private SerializableColor GetNextColor()
        {
            // Returns the first palette color that no plot has, compared as SerializableColor; if
            // every color is taken, the first one is reused.
            foreach (Color color in _penColors)
            {
                bool found = false;
                SerializableColor newColor = new SerializableColor(color);
                foreach (Plot plot in _plots)
                {
                    if (plot.Color.Equals(newColor))
                    { found = true; break; }
                }
                if (!found)
                {
                    return newColor;
                }
            }
            return new SerializableColor(_penColors[0]);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            // Following the log only when not frozen lets a scrolled or frozen view keep its
            // position while new data arrives.
            if (!this.Frozen && _dataLog != null && this._dataLog.HasData)
            {
                this._newestTimeInView = this._dataLog.LastUpdateTime;
            }
            PaintGrid(pe.Graphics);

            // Example: a 500-pixel-wide area and a 20-second span give 500 / 20000 = 0.025 pixels
            // per millisecond.
            _pixelPerTimeUnit = (float)(this.ClientSize.Width / this._timeSpan.TotalMilliseconds);
            pe.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            if (this.PlottingStyle == PlottingStyle.Oscilloscope)
            {
                PaintOscilloscope(pe.Graphics);
            }
            else
            {
                PaintStripChart(pe.Graphics);
            }
        }

        public void Export()
        {
            SaveFileDialog saveToDlg = new SaveFileDialog();
            FileStream stream = null;
            try
            {
                saveToDlg.Filter = "Web Page (*.htm)|*.htm";

                // A cancel returns through finally, which still restores the cursor and disposes
                // the dialog.
                if (saveToDlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                this.Cursor = Cursors.WaitCursor;
                stream = new FileStream(saveToDlg.FileName, FileMode.Create);
                // Exports exactly the visible window, starting one span before _newestTimeInView
                // and lasting one span.
                this._dataLog.WriteHTMLPlotData(stream, this._newestTimeInView - this._timeSpan, this._timeSpan);
            }
            catch (OutOfMemoryException)
            {
                // Running out of memory gets its own message asking for a narrower span; any other
                // failure shows the exception message.
                MessageBox.Show(this, @"Not enough memory to complete the operation. Narrow the timespan and try again.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, @"Error exporting to file." + "\n\n" + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                saveToDlg.Dispose();
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }

		/// <summary>
        /// Gets the time which draws at the left edge of the plotting area.
        /// </summary>
        private float OldestTime
        {
            // In milliseconds since _baseTime. It is zero right after UpdateViewTimes and grows as
            // OnPaint advances _newestTimeInView without moving _baseTime. Example: base 10:00:00,
            // span 20 s and newest 10:00:25 give 5000.
            get { return (float)(_newestTimeInView - _baseTime - this._timeSpan).TotalMilliseconds; }
        }

        private void UpdateViewTimes()
        {
            try
            {
                // The subtraction can leave the DateTime range; in that case the base clamps to
                // DateTime.MinValue.
                _baseTime = _newestTimeInView - this._timeSpan;
            }
            catch (ArgumentOutOfRangeException)
            {
                _baseTime = DateTime.MinValue;
            }
            // The oscilloscope restarts its wrap from the new base time.
            _leftEdgeTimeOscilloscope = 0;
        }

        private DateTime GetValidTargetTime(DateTime proposedTargetTime)
        {
            DateTime targetTime = proposedTargetTime;
            // Scrolling back is limited so the window's left edge does not pass the log's
            // OriginalStartTime. Example: with a 20 s span and a log started at 10:00:00, a target
            // of 10:00:05 becomes 10:00:20. If the log holds less than one span, the target
            // becomes the last update time instead.
            if ((proposedTargetTime < _newestTimeInView) && ((targetTime < _dataLog.OriginalStartTime + _timeSpan)))
            {
                if (_dataLog.CurrentTimeSpan < _timeSpan)
                {
                    targetTime = _dataLog.LastUpdateTime;
                }
                else
                {
                    targetTime = _dataLog.OriginalStartTime + _timeSpan;
                }
            }
            else if ((proposedTargetTime > _newestTimeInView) && ((targetTime > _dataLog.LastUpdateTime)))
            {
                targetTime = _dataLog.LastUpdateTime;
            }
            return targetTime;
        }

        public void ScrollTo(DateTime targetTime)
        {
            // Does nothing on an empty log or when the clamped target equals the current right
            // edge.
            if (!this._dataLog.HasData) { return; }

            targetTime = GetValidTargetTime(targetTime);

            if (_newestTimeInView == targetTime)
            {
                return;
            }
            else
            {
                // Freezing first stops OnPaint from overwriting the new _newestTimeInView with the
                // log's last update time. The base time and plots then move to the target, and
                // Refresh repaints at once instead of waiting for a paint message.
                this.Frozen = true;
                this._newestTimeInView = targetTime;
                this.UpdateViewTimes();
                this.SynchronizeWithDataLog();

                this.Refresh();
            }
        }

        public void ScrollBy(TimeSpan scrollAmount)
        {
            try
            {
                // If adding the amount throws OverflowException, the view scrolls to the log's
                // latest time instead.
                ScrollTo(_newestTimeInView + scrollAmount);
            }
            catch (OverflowException)
            {
                this.ScrollTo(_dataLog.LastUpdateTime);
            }
        }

        public void DataLogDataChanged()
        {
            // An empty log anchors the window at the current clock time.
            this._newestTimeInView = this._dataLog.HasData ? this._dataLog.LastUpdateTime : DateTime.Now;
            this.UpdateViewTimes();
            this.SynchronizeWithDataLog();
            Invalidate();
        }

        private void SynchronizeWithDataLog()
        {
            foreach (Plot plot in _plots)
            {
                // Each plot receives the log, base time and span that the paint transforms also
                // use.
                plot.Synchronize(_dataLog, _baseTime, this._timeSpan);
            }
        }

    }
}
