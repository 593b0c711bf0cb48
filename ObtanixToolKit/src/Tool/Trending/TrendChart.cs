using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Trend chart over a data log: a plot view above a legend and the Start/Stop and Export buttons,
    /// redrawn from the log twice a second. Each bindable property raises its XxxChanged event.
    /// </summary>
    public class TrendChart : UserControl
    {
        private readonly PlotView _plotView = new PlotView();
        private readonly Legend _legend = new Legend();
        private readonly Timer _refreshTimer = new Timer { Interval = 500 };
        private readonly Button _startStopButton = new Button { Text = "Start", Enabled = false };
        private readonly Button _exportButton = new Button { Text = "Export...", Enabled = false };
        private DataLog _dataLog;
        private readonly IUserInteraction _userInteraction;
        private TimeSpan _timeSpan = PlotView.DefaultTimespan;
        private int _sampleRate = DataLog.DefaultSampleRate;

        public event EventHandler TimeSpanChanged;
        public event EventHandler ZoomTimeSpanChanged;
        public event EventHandler SampleRateChanged;
        public event EventHandler PlotsChanged;
        public event EventHandler LegendHeightChanged;
        public event EventHandler PlottingStyleChanged;

        public TrendChart(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
            SuspendLayout();
            _plotView.Dock = DockStyle.Fill;
            _legend.Dock = DockStyle.Bottom;
            Controls.Add(_plotView);
            Controls.Add(_legend);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { _startStopButton, _exportButton });
            Controls.Add(buttons);
            _startStopButton.Click += (sender, e) => TrendingEnabled = !TrendingEnabled;
            _exportButton.Click += (sender, e) => _plotView.Export();
            BorderStyle = BorderStyle.FixedSingle;
            ResumeLayout(false);
            _legend.SetPlots(_plotView.Plots);
            _refreshTimer.Tick += RefreshTimer_Tick;
            _refreshTimer.Start();
        }

        public TrendChart(DataLog dataLog, Rectangle bounds, TimeSpan zoomTimeSpan, int legendHeight, PlottingStyle plottingStyle,
            ObservableCollection<Plot> plots, IUserInteraction userInteraction)
            : this(userInteraction)
        {
            Bounds = bounds;
            _legend.Height = legendHeight;
            _plotView.PlottingStyle = plottingStyle;
            SetDataLog(dataLog);
            _sampleRate = dataLog.SampleRate;
            _plotView.TimeSpan = zoomTimeSpan;
            _plotView.Plots = plots;
        }

        public bool ShowBorder
        {
            get { return BorderStyle != BorderStyle.None; }
            set { BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                _timeSpan = value;
                TimeSpanChanged?.Invoke(this, EventArgs.Empty);
                ZoomTimeSpan = value;
            }
        }

        /// <summary>
        /// The span shown at once; the user zooms within TimeSpan.
        /// </summary>
        public TimeSpan ZoomTimeSpan
        {
            get { return _plotView.TimeSpan; }
            set
            {
                _plotView.TimeSpan = value;
                ZoomTimeSpanChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SampleRate
        {
            get { return _sampleRate; }
            set
            {
                PlotView.AssertIsValidSampleRate(value);
                _sampleRate = value;
                SampleRateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ObservableCollection<Plot> Plots
        {
            get { return _plotView.Plots; }
            set
            {
                if (!ReferenceEquals(value, _plotView.Plots))
                {
                    _plotView.Plots.Clear();
                    _plotView.Plots = value;
                }
                PlotsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int LegendHeight
        {
            get { return _legend.Height; }
            set
            {
                _legend.Height = value;
                LegendHeightChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PlottingStyle PlottingStyle
        {
            get { return _plotView.PlottingStyle; }
            set
            {
                _plotView.PlottingStyle = value;
                _plotView.Invalidate();
                PlottingStyleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetDataLog(DataLog dataLog)
        {
            _plotView.SetDataLog(dataLog);
            _dataLog = dataLog;
            _dataLog.ConnectionStatusChanged += ConnectionStatusChanged;
        }

        /// <summary>
        /// Start is offered only while the log is connected; losing the device stops logging.
        /// </summary>
        private void ConnectionStatusChanged(bool connected)
        {
            _startStopButton.Enabled = connected;
            TrendingEnabled = connected && TrendingEnabled;
        }

        /// <summary>
        /// Starting clears the plots; export is offered only while stopped with data to export.
        /// </summary>
        private bool TrendingEnabled
        {
            get { return _dataLog != null && _dataLog.LoggingEnabled; }
            set
            {
                if (!TrendingEnabled && value)
                    _plotView.Clear();
                _dataLog.LoggingEnabled = value;
                _startStopButton.Text = value ? "Stop" : "Start";
                _exportButton.Enabled = !value && _dataLog.ExportAllowed;
            }
        }

        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration enumeration)
        {
            _plotView.AddPlot(toolParameterName, label, units, descriptor, enumeration);
            PlotsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTimer.Stop();
                _refreshTimer.Dispose();
                if (_dataLog != null)
                    _dataLog.ConnectionStatusChanged -= ConnectionStatusChanged;
            }
            base.Dispose(disposing);
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            _plotView.UpdateDynamicDisplay();
            _legend.UpdateDynamicDisplay();
        }
    }
}
