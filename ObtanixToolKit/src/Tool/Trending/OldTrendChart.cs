/*
 * A Windows Forms control that draws trend plots of tool parameters in a PlotView, with a plot
 * list, scale and units labels, and buttons to start or stop logging, open a properties dialog and
 * export. The PlotView's plot collection is shared with the list box; adding, removing or
 * replacing plots hooks or unhooks each plot's PropertyChanged handler and raises PlotsChanged.
 * SetDataLog must attach a DataLog before SampleRate or the trending state are used, because the
 * DataLog's LoggingEnabled flag is the trending state. While trending runs, a timer refreshes the
 * PlotView's dynamic display. TrendChartDesigner, in the same file, limits the properties the
 * designer shows, offers smart-tag actions, and accepts dropped toolbox items whose parameters are
 * numeric or boolean.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Serialization;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using System.Diagnostics.CodeAnalysis;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Its IServiceProvider implementation only forwards lookups to the parent; the ITrendChart
    /// members (Add, TimeSpan, SampleRate, PlottingStyle, Invalidate) are what the designer and its
    /// action list call.
    /// </summary>
    [Designer(typeof(OldTrendChartDesigner))]
    public class OldTrendChart : UserControl, IServiceProvider, ITrendService, ITrendChart
    {
        /// <summary>
        /// The parameterless constructor leaves _userInteraction null, and _propertiesButton_Click
        /// passes that value to the properties dialog as it is.
        /// </summary>
        internal OldTrendChart( IUserInteraction userInteraction )
            : this()
        {
            _userInteraction = userInteraction;
        }

        /// <summary>
        /// Drives UpdateTimerTicked; it is enabled only while trending is on, and
        /// UpdateDisplayUpdateRate sets its interval.
        /// </summary>
        private readonly Timer _updateTimer = new Timer();

        /// <summary>
        /// Initializes a new instance of the OldTrendChart class.
        /// </summary>
        internal OldTrendChart()
        {
            // Must run first, because the lines below use _plotView and _plotListBox, which it
            // creates.
            InitializeComponent();

            // convenience, slash we don't (yet) have an elegant way
            // to maintain sync between this list and the list of plots
            // in the _plotView.
            _plotListBox.Items = _plotView.Plots;
            // This subscription lets plot removals raise PlotsChanged; Dispose detaches it.
            _plotView.PlotListChanged += PlotCollectionChanged;
            _plotView.PlottingStyle = PlottingStyle.Oscilloscope;
            AllowDrop = true;
            // Both calls read the PlotView's current TimeSpan, so the label and the timer interval
            // start in step with it.
            RefreshTimeSpanLabel();
            UpdateDisplayUpdateRate();
            // The timer stays off until TrendingEnabled is set true; no DataLog is attached yet at
            // this point.
            _updateTimer.Enabled = false;
            _updateTimer.Tick += UpdateTimerTicked;
        }

        /// <summary>
        /// Limit the dispose of the components to when the dispose boolean is true
        /// </summary>
        /// <param name="disposing">flag to limit the components to dispose of</param>
        protected override void Dispose( Boolean disposing)
        {
            // The IsDisposed check keeps a second Dispose(true) from detaching and disposing
            // again; detaching the handlers drops the references that the DataLog and the plots
            // hold to this control.
            if( ( !IsDisposed ) && ( disposing ) )
            {
                if( _components != null )
                {
                    _components.Dispose();
                }
                // _dataLog stays null until SetDataLog is called.
                if(_dataLog != null)
                {
                    _dataLog.ConnectionStatusChanged -= ConnectionStatusChanged;
                }
                foreach(Plot plot in _plotView.Plots)
                {
                    plot.PropertyChanged -= PlotChanged;
                }
                // The timer is stopped before the PlotView is disposed, so no Tick reaches
                // UpdateDynamicDisplay on a disposed view.
                _updateTimer.Stop();
                _updateTimer.Tick -= UpdateTimerTicked;
                _updateTimer.Dispose();
                _plotView.PlotListChanged -= PlotCollectionChanged;
                _plotView.Dispose();
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Method Called from the Constructor
        /// </summary>
        private void InitializeComponent()
        {
            this._listBoxContextMenu = new ContextMenu();
            this._removeMenuItem = new MenuItem();
            this._startStopButton = new System.Windows.Forms.Button();
            this._propertiesButton = new System.Windows.Forms.Button();
            this._exportButton = new System.Windows.Forms.Button();
            this._unitsOrientableLabel = new OrientableLabel();
            this._plotListBox = new PlotListBox();
            this._timeSpanLabel = new OrientableLabel();
            this._scaleLowLabel = new OrientableLabel();
            this._scaleHighLabel = new OrientableLabel();
            this._plotView = new PlotView();
            this.SuspendLayout();

            this._listBoxContextMenu.MenuItems.AddRange(
                new MenuItem[] {
                    this._removeMenuItem});

            // _removeMenuItem
            this._removeMenuItem.Enabled = false;
            this._removeMenuItem.Index = 0;
            this._removeMenuItem.Text = "&Remove Plot";
            this._removeMenuItem.Click += new System.EventHandler(this._removeMenuItem_Click);


            // _startStopButton
            //
            this._startStopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._startStopButton.Enabled = false;
            this._startStopButton.Location = new System.Drawing.Point(544, 264);
            this._startStopButton.Name = "_startStopButton";
            this._startStopButton.Size = new System.Drawing.Size(75, 23);
            this._startStopButton.TabIndex = 5;
            this._startStopButton.Text = "Start";
            this._startStopButton.Click += new System.EventHandler(this._startStopButton_Click);
            //
            // _propertiesButton
            //
            this._propertiesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._propertiesButton.Location = new System.Drawing.Point(544, 304);
            this._propertiesButton.Name = "_propertiesButton";
            this._propertiesButton.Size = new System.Drawing.Size(75, 23);
            this._propertiesButton.TabIndex = 6;
            this._propertiesButton.Text = "Properties...";
            this._propertiesButton.Click += new System.EventHandler(this._propertiesButton_Click);
            //
            // _exportButton
            //
            this._exportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._exportButton.Enabled = false;
            this._exportButton.Location = new System.Drawing.Point(544, 344);
            this._exportButton.Name = "_exportButton";
            this._exportButton.Size = new System.Drawing.Size(75, 23);
            this._exportButton.TabIndex = 7;
            this._exportButton.Text = "Export...";
            this._exportButton.Click += new System.EventHandler(this._exportButton_Click);
            //
            // _unitsOrientableLabel
            //
            this._unitsOrientableLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this._unitsOrientableLabel.Location = new System.Drawing.Point(40, 56);
            this._unitsOrientableLabel.Name = "_unitsOrientableLabel";
            this._unitsOrientableLabel.Size = new System.Drawing.Size(24, 296);
            this._unitsOrientableLabel.TabIndex = 9;
            this._unitsOrientableLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._unitsOrientableLabel.TextDirection = ToolLabelDescriptor.TextDir.Left;
            this._unitsOrientableLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            this._unitsOrientableLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._unitsOrientableLabel.UseMnemonic = false;
            //
            // _plotListBox
            //
            this._plotListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._plotListBox.BackColor = System.Drawing.SystemColors.Control;
            this._plotListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._plotListBox.ContextMenu = this._listBoxContextMenu;
            this._plotListBox.Location = new System.Drawing.Point(504, 32);
            this._plotListBox.Name = "_plotListBox";
            this._plotListBox.SelectedItem = null;
            this._plotListBox.Size = new System.Drawing.Size(152, 210);
            this._plotListBox.TabIndex = 4;
            this._plotListBox.SelectedIndexChanged += new System.EventHandler(this._plotListBox_SelectedIndexChanged);
            //
            // _timeSpanLabel
            //
            this._timeSpanLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this._timeSpanLabel.Location = new System.Drawing.Point(176, 386);
            this._timeSpanLabel.Name = "_timeSpanLabel";
            this._timeSpanLabel.Size = new System.Drawing.Size(216, 16);
            this._timeSpanLabel.TabIndex = 10;
            this._timeSpanLabel.Text = "Time Span";
            this._timeSpanLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._timeSpanLabel.UseMnemonic = false;
            //
            // _scaleLowLabel
            //
            this._scaleLowLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._scaleLowLabel.Location = new System.Drawing.Point(1, 360);
            this._scaleLowLabel.Name = "_scaleLowLabel";
            this._scaleLowLabel.Size = new System.Drawing.Size(68, 16);
            this._scaleLowLabel.TabIndex = 11;
            this._scaleLowLabel.Text = "Low";
            this._scaleLowLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._scaleLowLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            this._scaleLowLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._scaleLowLabel.UseMnemonic = false;
            //
            // _scaleHighLabel
            //
            this._scaleHighLabel.Location = new System.Drawing.Point(1, 32);
            this._scaleHighLabel.Name = "_scaleHighLabel";
            this._scaleHighLabel.Size = new System.Drawing.Size(68, 16);
            this._scaleHighLabel.TabIndex = 12;
            this._scaleHighLabel.Text = "High";
            this._scaleHighLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._scaleHighLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            this._scaleHighLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            this._scaleHighLabel.UseMnemonic = false;
            //
            // _plotView
            //
            this._plotView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._plotView.BackColor = System.Drawing.Color.Black;
            this._plotView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._plotView.Location = new System.Drawing.Point(72, 32);
            this._plotView.Name = "_plotView";
            this._plotView.Size = new System.Drawing.Size(424, 344);
            this._plotView.TabIndex = 0;

            this.Controls.Add(this._unitsOrientableLabel);
            this.Controls.Add(this._exportButton);
            this.Controls.Add(this._propertiesButton);
            this.Controls.Add(this._plotListBox);
            this.Controls.Add(this._startStopButton);
            this.Controls.Add(this._timeSpanLabel);
            this.Controls.Add(this._scaleLowLabel);
            this.Controls.Add(this._scaleHighLabel);
            this.Controls.Add(this._plotView);
            this.Name = "TrendChart";
            this.Size = new System.Drawing.Size(664, 408);
            this.ResumeLayout(false);
        }

        #region Public Interface

        /// <summary>
        /// A handler already in the invocation list is not added twice, and each add immediately
        /// calls the delegate with the current TrendingEnabled value so the new handler starts in
        /// sync.
        /// </summary>
        public event Action<bool> TrendingEnabledChanged
        {
            add
            {
                if( ( _trendingEnabledChanged != null ) && ( Array.IndexOf( _trendingEnabledChanged.GetInvocationList(), value ) >= 0 ) )
                    return;

                _trendingEnabledChanged += value;

                // This invokes the whole delegate, so every earlier subscriber also receives the
                // current state again.
                _trendingEnabledChanged( TrendingEnabled );
            }

            remove
            {
                _trendingEnabledChanged -= value;
            }
        }

        /// <summary>
        /// Raised when Plots is replaced, when Add creates a plot, in RemovePlot, and on collection
        /// Remove notifications.
        /// </summary>
        public event EventHandler PlotsChanged;
        public event EventHandler TimeSpanChanged;
        public event EventHandler SampleRateChanged;

        // Operations

        public ObservableCollection<Plot> Plots
        {
            // The same collection object that the constructor handed to the list box.
            get
            {
                return _plotView.Plots;
            }

            set
            {
                // if they change us, we change them and us
                var removablePlots = new List<Plot>();

                // The old plots are copied first because RemovePlot changes _plotView.Plots, and
                // changing an ObservableCollection while enumerating it throws.
                foreach(Plot item in _plotView.Plots)
                {
                    removablePlots.Add( item );
                }

                // Each removal detaches PlotChanged and raises PlotsChanged, so replacing three
                // plots raises it three times here and once more below.
                foreach(Plot item in removablePlots)
                {
                    RemovePlot( item );
                }

                // initial the plots
                foreach(Plot item in value)
                {
                    // New plots are hooked before being handed to the view, so their later state
                    // changes re-evaluate which controls are enabled.
                    InitializePlot( item );
                }

                _plotView.Plots = value;
                // Unlike ConnectionStatusChanged, this enabling ignores the connection state.
                SetComponentEnabled( AnyPlotsEnabled );

                // notify us that the plots changed ...
                if(PlotsChanged != null)
                    PlotsChanged( this, new EventArgs() );
            }
        }

        [Description( "The amount of time displayed by the chart.  Enter a time in the form <number> <units> where <units> is seconds, minutes, hours or days." )]
        [Category( "Data" )]
        [TypeConverter( typeof( TimeSpanConverter ) )]
        public TimeSpan TimeSpan
        {
            get
            {
                return _plotView.TimeSpan;
            }

            set
            {
                // Validated before anything changes, so a value that PlotView rejects leaves the
                // view, label and timer as they were.
                PlotView.AssertIsValidTimeSpan( value );
                _plotView.TimeSpan = value;
                RefreshTimeSpanLabel();
                UpdateDisplayUpdateRate();

                // notify us that the TimeSpan changed ...
                if(TimeSpanChanged != null)
                    TimeSpanChanged( this, new EventArgs() );
            }
        }

        [ReadOnly( true )]
        public string DataLogFileName
        {
            get
            {
                // Returns an empty name, and its setter throws; ReadOnly keeps the property grid
                // from offering an edit.
                return String.Empty; // old trending tool does not support data logging
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        [Description( "The time, in milliseconds, between data samples" )]
        [Category( "Data" )]
        [DefaultValue( DataLog.DefaultSampleRate )]
        public int SampleRate
        {
            get
            {
                // Requires SetDataLog to have been called; _dataLog is null until then.
                return _dataLog.SampleRate;
            }

            set
            {
                // Validated before the DataLog changes; this needs an attached DataLog just like
                // the getter.
                PlotView.AssertIsValidSampleRate( value );
                _dataLog.SampleRate = value;

                if(SampleRateChanged != null)
                    SampleRateChanged( this, new EventArgs() );
            }
        }

        [ReadOnly( true )]
        public PlottingStyle PlottingStyle
        {
            get
            {
                // Always Oscilloscope, matching the style the constructor forces; the setter
                // discards its value, so designer actions that set it change nothing.
                return PlottingStyle.Oscilloscope;
            }

            set
            {
            }
        }

        // Operations
        internal void SetDataLog( DataLog dataLog )
        {
            // Logging is switched off on attach, so trending starts only through the start/stop
            // button; the same DataLog is then shared with the PlotView.
            _dataLog = dataLog;
            _dataLog.LoggingEnabled = false;
            _dataLog.ConnectionStatusChanged += ConnectionStatusChanged;
            _plotView.SetDataLog( dataLog );
        }
        #endregion

        #region Private Interface

        private void PlotCollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            // we assume remove = user deletion, and fire even. added = setting plot, contextmenu, etc,
            // and do no fire, because the add is associate with man actions (we fire the button clicked event here)
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if(PlotsChanged != null)
                    PlotsChanged( this, new EventArgs() );
            }
        }

        private bool AnyPlotsEnabled
        {
            get
            {
                // True when at least one plot is in the Enabled state, and false for an empty
                // collection.
                return ( _plotView.Plots.FirstOrDefault( plot => plot.State == ParameterValueLog.ParameterValueLogState.Enabled ) != null );
            }
        }

        public ParameterName ParameterName
        {
            get
            {
                // This chart reports no parameter name.
                return null;
            }
        }

        private void ConnectionStatusChanged( bool connected )
        {
            // Switching trending off first stops the timer, relabels the button and notifies
            // subscribers; the controls then stay enabled only if connected and some plot is
            // enabled.
            if(!connected)
                TrendingEnabled = false;

            SetComponentEnabled( connected && AnyPlotsEnabled );
        }

        private void SetComponentEnabled( bool enabled )
        {
            // Controlled the enabled state as a group, but retain our ability to touch
            // any of the controls independently as we see fit
            _exportButton.Enabled = ( ( !TrendingEnabled ) && ( _dataLog != null ) && _dataLog.ExportAllowed );
            _startStopButton.Enabled = enabled;
            _timeSpanLabel.Enabled = enabled;
            _scaleLowLabel.Enabled = enabled;
            _scaleHighLabel.Enabled = enabled;
            _unitsOrientableLabel.Enabled = enabled;
        }

        private Plot Add( ToolParameterName toolParameterName, LocalizedString label, LocalizedString units,
            ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration )
        {
            // PlotView may return null; then nothing is hooked and PlotsChanged is not raised.
            Plot plot = _plotView.AddPlot( toolParameterName, label, units, paramDescriptor, enumeration );

            if(plot == null)
                return null;

            InitializePlot( plot );

            if(PlotsChanged != null)
                PlotsChanged( this, new EventArgs() );

            return plot;
        }

        private void InitializePlot( Plot plot )
        {
            // Every plot in the view carries this handler; RemovePlot and Dispose detach it.
            plot.PropertyChanged += PlotChanged;
        }

        private void PlotChanged( object sender, PropertyChangedEventArgs e )
        {
            // Any plot property change re-evaluates which controls are enabled.
            SetComponentEnabled( AnyPlotsEnabled );
        }
        #endregion

        public void Add( ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedEnumeration enumeration )
        {
            // The label defaults to the application's default identifier for the parameter, and
            // the units come from the descriptor.
            Add(
                toolParameterName,
                descriptor,
                ApplicationProperties.Singleton.DefaultParameterIdentifier( toolParameterName ),
                new LocalizedString( descriptor.Units ),
                enumeration );
        }

        private void RemovePlot( Plot plot )
        {
            _plotView.RemovePlot( plot );
            // The handler is detached after removal, so the removed plot no longer affects which
            // controls are enabled.
            plot.PropertyChanged -= PlotChanged;

            // notify us that the plots changed ...
            if(PlotsChanged != null)
                PlotsChanged( this, new EventArgs() );
        }

        public void Add( ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label,
            LocalizedString units, LocalizedEnumeration enumeration )
        {
            Plot newPlot = Add( toolParameterName, label, units, descriptor, enumeration );

            // Without both limits, or when no plot was created, the plot keeps its own scaling.
            if(null == descriptor.Minimum || null == descriptor.Maximum || null == newPlot)
                return;

            float min;
            float max;

            // Any exception from AsFloat leaves autoscale on. For example, Minimum 0 and Maximum
            // 100 give a fixed scale from 0 to 100 with AutoScale off.
            try
            {
                min = descriptor.Minimum.ConstantValue.AsFloat();
                max = descriptor.Maximum.ConstantValue.AsFloat();
            }

            catch
            {
                return;
            }

            newPlot.ScaleLow = min;
            newPlot.ScaleHigh = max;
            newPlot.AutoScale = false;
        }

        private void RefreshTimeSpanLabel()
        {
            // A 90-second span, or one of 1.5 minutes, shows "90 sec"; fractional spans print with
            // decimals.
            _timeSpanLabel.Text = _plotView.TimeSpan.TotalSeconds + " sec";
        }

        private bool TrendingEnabled
        {
            get
            {
                // False while no DataLog is attached.
                return ( _dataLog != null ) && ( _dataLog.LoggingEnabled );
            }

            set
            {
                // coming trending enabled => clear existing plot samples
                if((!TrendingEnabled) && ( value ))
                    _plotView.Clear();

                // Requires an attached DataLog.
                _dataLog.LoggingEnabled = value;
                // The display refresh timer runs exactly while logging runs.
                _updateTimer.Enabled = value;
                _startStopButton.Text = ( value ) ? "Stop" : "Start";
                _exportButton.Enabled = ( ( !value ) && ( _dataLog != null ) && _dataLog.ExportAllowed );

                // Raised on every set, even when the value does not change.
                if(_trendingEnabledChanged != null)
                    _trendingEnabledChanged( value );
            }
        }

        private void _plotListBox_SelectedIndexChanged( object sender, EventArgs e )
        {
            Plot selectedPlot;

            // The scale handler is detached from every plot before it is attached to the new
            // selection, so at most one plot updates the scale labels.
            foreach(Plot plot in _plotView.Plots)
            {
                plot.ScaleChanged -= SelectedPlot_ScaleChanged;
            }

            selectedPlot = ( (PlotListBox)sender ).SelectedItem;

            // With no selection, the scale labels are hidden, Remove is disabled and the units
            // text is cleared.
            if(selectedPlot == null)
            {
                _scaleHighLabel.Visible = false;
                _scaleLowLabel.Visible = false;
                _removeMenuItem.Enabled = false;
                _unitsOrientableLabel.Text = String.Empty;
                return;
            }

            _removeMenuItem.Enabled = true;
            _scaleHighLabel.Visible = true;
            _scaleHighLabel.Text = selectedPlot.ScaleHigh.ToString();
            _scaleLowLabel.Visible = true;
            _scaleLowLabel.Text = selectedPlot.ScaleLow.ToString();
            // When the plot has no units, the label text is set to null.
            _unitsOrientableLabel.Text = ( selectedPlot.Units != null ) ? selectedPlot.Units.ToString() : null;
            selectedPlot.ScaleChanged += SelectedPlot_ScaleChanged;
        }

        private void _startStopButton_Click( object sender, EventArgs e )
        {
            // Each click flips the state, with all the side effects of the TrendingEnabled setter.
            TrendingEnabled = !TrendingEnabled;
        }

        private void _propertiesButton_Click( object sender, EventArgs e )
        {
            // Passes this chart so the dialog can read and change its settings.
            TrendPropertiesViewModel propertyControlModel = new TrendPropertiesViewModel( new TrendPropertiesView(), _userInteraction, this );
            propertyControlModel.ShowDialog();
        }

        private void _exportButton_Click( object sender, EventArgs e )
        {
            _plotView.Export();
        }

        private void SelectedPlot_ScaleChanged( object sender, EventArgs e )
        {
            // This handler is attached only to the selected plot, so sender is that plot.
            Plot plot = sender as Plot;
            _scaleHighLabel.Text = plot.ScaleHigh.ToString();
            _scaleLowLabel.Text = plot.ScaleLow.ToString();
        }

        private void UpdateTimerTicked( object sender, EventArgs args )
        {
            _plotView.UpdateDynamicDisplay();
        }

        private void UpdateDisplayUpdateRate()
        {
            // One hundredth of the span, clamped to 50–1000 ms: a 10 s span gives 100 ms, a 2 s
            // span gives 20 and so 50 ms, and a 5 min span gives 3000 and so 1000 ms.
            _updateTimer.Interval = Math.Min( Math.Max( (int)( TimeSpan.TotalMilliseconds / 100 ), DisplayRateMin ), DisplayRateMax );
        }

        protected override void OnLayout( LayoutEventArgs levent )
        {
            // Only bounds changes enforce the 400×240 minimum; layout is suspended while both
            // sizes are raised, then done once.
            if( ( levent.AffectedProperty != null ) && ( levent.AffectedProperty.Equals( "Bounds" ) ) )
            {
                SuspendLayout();
                Width = Math.Max( Width, MinimumWidth );
                Height = Math.Max( Height, MinimumHeight );
                ResumeLayout( true );
            }

            base.OnLayout( levent );
        }

        private void _removeMenuItem_Click( object sender, EventArgs e )
        {
            // With no selection there is nothing to remove.
            if(_plotListBox.SelectedItem == null)
                return;

            RemovePlot( _plotListBox.SelectedItem );
        }

        #region IServiceProvider/ISite Members

        // this implementation maintains the chain of service provides, bat has no service s of its own at this time
        public object GetService( Type serviceType )
        {
            // This control has no services of its own; lookups go to the parent if it is a service
            // provider, and otherwise return null.
            var sp = Parent as IServiceProvider;

            if(sp == null)
                return null;

            return sp.GetService( serviceType );
        }

        #endregion

        #region ITrendChart Members

        void ITrendChart.Invalidate()
        {
            // Calls Control.Invalidate so the chart repaints.
            Invalidate();
        }

        #endregion

        /// <summary>
        /// Lower and upper bounds for the timer interval in UpdateDisplayUpdateRate.
        /// </summary>
        private const int DisplayRateMin = 50; // msec
        private const int DisplayRateMax = 1000; // msec

        /// <summary>
        /// Enforced in OnLayout when the bounds change.
        /// </summary>
        private const int MinimumWidth = 400;
        private const int MinimumHeight = 240;

        // UI Controls
        private PlotView _plotView;
        private OrientableLabel _scaleHighLabel;
        private OrientableLabel _scaleLowLabel;
        private OrientableLabel _timeSpanLabel;
        private PlotListBox _plotListBox;
        private Button _startStopButton;
        private Button _propertiesButton;
        private Button _exportButton;
        private OrientableLabel _unitsOrientableLabel;
        private ContextMenu _listBoxContextMenu;
        private MenuItem _removeMenuItem;

        private IContainer _components;
        private DataLog _dataLog;
        /// <summary>
        /// Backing delegate for TrendingEnabledChanged, managed through its custom add and remove
        /// accessors.
        /// </summary>
        private Action<bool> _trendingEnabledChanged;
        private IUserInteraction _userInteraction;
    }

    /// <summary>
    /// Designer for the TrendChart class.  Removes some of the properties.
    /// </summary>
    class TrendChartDesigner : ShareableControlDesigner
    {
        public TrendChartDesigner()
            : base()
        {
        }

        public override void Initialize( System.ComponentModel.IComponent component )
        {
            base.Initialize( component );
            // Drag-drop stays on for the designer's lifetime and is turned off again in Dispose.
            EnableDragDrop( true );
        }

        protected override void Dispose( bool disposing )
        {
            EnableDragDrop( false );
            base.Dispose( disposing );
        }

        protected override void OnDragEnter( DragEventArgs de )
        {
            base.OnDragEnter( de );
            // A drag is accepted only when it carries a toolbox item with a descriptor map in
            // which each value is a ParameterDescriptor of numeric or boolean type.
            if( de.Data.GetDataPresent( typeof( ToolKitToolboxItem ) ) )
            {
                ToolKitToolboxItem toolboxItem = de.Data.GetData( typeof( ToolKitToolboxItem ) ) as ToolKitToolboxItem;
                if( toolboxItem == null || toolboxItem.ParameterDescriptors == null )
                {
                    de.Effect = DragDropEffects.None;
                    return;
                }
                foreach( KeyValuePair<ToolParameterName, IParameterDescriptor> nameDescrPair in toolboxItem.ParameterDescriptors )
                {
                    ParameterDescriptor pd = nameDescrPair.Value as ParameterDescriptor;
                    // Read as pd == null || (not numeric && not boolean), because && binds tighter
                    // than ||.
                    if( pd == null || !( pd.DataTypeDescriptor is INumericDescriptor ) && !( pd.DataTypeDescriptor is BooleanDescriptor ) )
                    {
                        de.Effect = DragDropEffects.None;
                        return;
                    }
                }
                // An empty descriptor map passes the loop, and the drag is accepted.
                de.Effect = de.AllowedEffect;
            }
            else
            {
                de.Effect = DragDropEffects.None;
            }
        }

        protected override void OnDragDrop( DragEventArgs de )
        {
            base.OnDragDrop( de );
            // The change notifications bracket the additions so the designer host records them as
            // one component change.
            RaiseComponentChanging( null );
            // The direct cast relies on OnDragEnter having refused other payloads.
            ToolKitToolboxItem toolboxItem = (ToolKitToolboxItem)de.Data.GetData( typeof( ToolKitToolboxItem ) );
            foreach( KeyValuePair<ToolParameterName, IParameterDescriptor> nameDescrPair in toolboxItem.ParameterDescriptors )
            {
                // The exact type check skips subclasses of ParameterDescriptor, although
                // OnDragEnter accepts them.
                if( nameDescrPair.Value != null && nameDescrPair.Value.GetType() == typeof( ParameterDescriptor ) )
                {
                    ((ITrendChart)Control).Add( nameDescrPair.Key, (ParameterDescriptor)nameDescrPair.Value,
                        GetLocalizedEnumeration( toolboxItem.DescriptorProvider, nameDescrPair ) );
                }
            }
            RaiseComponentChanged( null, null, null );
        }

        /// <summary>
        /// Filter the properties container to control the properties the designer makes visible.
        /// Here we keep only the listed properties.
        /// </summary>
        protected override void PostFilterProperties( System.Collections.IDictionary properties )
        {
            // Only these names survive; their descriptors are looked up before Clear, which would
            // discard them.
            string[] toBeEnabled = { "Size", "Location", "Height", "Width", "Top", "Bottom",
                "TimeSpan", "SampleRate", "LegendHeight", "DataLogFileName", "PlottingStyle"};
            System.ComponentModel.PropertyDescriptor[] propertyDescriptors = new System.ComponentModel.PropertyDescriptor[toBeEnabled.Length];

            for( int i = 0; i < toBeEnabled.Length; ++i )
            {
                propertyDescriptors[i] =
                    (System.ComponentModel.PropertyDescriptor)properties[toBeEnabled[i]];
            }

            properties.Clear();

            for( int i = 0; i < toBeEnabled.Length; ++i )
            {
                properties[toBeEnabled[i]] = propertyDescriptors[i];
            }

            base.PostFilterProperties( properties );
        }

        #region DesignerActions

        public override System.ComponentModel.Design.DesignerActionListCollection ActionLists
        {
            get
            {
                // Built on first read and reused for this designer.
                if( _actionLists == null )
                {
                    _actionLists = new System.ComponentModel.Design.DesignerActionListCollection();
                    _actionLists.Add( new FunctionActionList( this.Component ) );
                }
                return _actionLists;
            }
        }

        private System.ComponentModel.Design.DesignerActionListCollection _actionLists;

        private class FunctionActionList : ShareableDesignerActionList
        {
            public FunctionActionList( IComponent component )
                : base( component )
            {
                // Null when the component is not an ITrendChart, and the property accessors below
                // then throw.
                _trendChart = component as ITrendChart;
            }

            public override System.ComponentModel.Design.DesignerActionItemCollection GetSortedActionItems()
            {
                // The three property items bind by name to the properties below; the method item
                // calls ShareControl.
                return new System.ComponentModel.Design.DesignerActionItemCollection
                {
                    new System.ComponentModel.Design.DesignerActionPropertyItem("PlottingStyle", "PlottingStyle", "Appearance" ),
                    new System.ComponentModel.Design.DesignerActionPropertyItem("TimeSpan", "Time Span", "Data" ),
                    new System.ComponentModel.Design.DesignerActionPropertyItem("SampleRate", "Sample Rate", "Data" ),
                    new System.ComponentModel.Design.DesignerActionMethodItem( this, "ShareControl", "Sharing...")
                };
            }

            #region Action Properties

            public int SampleRate
            {
                get
                {
                    return _trendChart.SampleRate;
                }

                set
                {
                    _trendChart.SampleRate = value;
                }
            }

            public TimeSpan TimeSpan
            {
                get
                {
                    return _trendChart.TimeSpan;
                }

                set
                {
                    _trendChart.TimeSpan = value;
                }
            }

            public PlottingStyle PlottingStyle
            {
                get
                {
                    return _trendChart.PlottingStyle;
                }

                set
                {
                    _trendChart.PlottingStyle = value;
                }
            }

            #endregion

            private ITrendChart _trendChart;
        }

        #endregion

        private LocalizedEnumeration GetLocalizedEnumeration( IDescriptorProvider descrPrvdr,
            KeyValuePair<ToolParameterName, IParameterDescriptor> nameDescrPair )
        {
            // Use tool descriptor provider to obtain the full descriptor which includes
            // limits and enumerations
            ParameterDescriptor pd = (ParameterDescriptor)nameDescrPair.Value;
            // When the descriptor refers to an expression, the provider's descriptor for that
            // parameter on the same device replaces it, and the dropped descriptor stays if the
            // provider has none.
            ExpressionDescriptor ed = pd.ExpressionDescriptor;
            if( ed != null )
            {
                ToolParameterName tpn = new ToolParameterName( nameDescrPair.Key.DeviceName, ed.ParameterName );
                ParameterDescriptor serverDescr = descrPrvdr.ParameterDescriptor( tpn );
                if( serverDescr != null )
                {
                    pd = serverDescr;
                }
            }
            return LocalizedEnumeration.Get( pd );
        }
    }

}
