namespace Obtanix.ToolKit.Tool.BarChart
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Windows.Forms;
    using DataAccess;
    using ToolKit.ColorRepresentations;
    using Localize;
    using Sid.Descriptors;

    /// <summary>
    /// Provides a bar chart UI element.
    /// </summary>
    [Serializable]
    [Designer(typeof(BarChartDesigner))]
    public partial class BarChart : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider
    {
        /// <summary>
        /// Occurs when a title of the chart is changed.
        /// </summary>
        public event EventHandler ChartTitleChanged;

        /// <summary>
        /// Occurs when a value to be displayed under the bar is changed. 
        /// </summary>
        public event EventHandler DisplayChartValuesChanged;

        /// <summary>
        /// Occurs when the orientation of the bar chart is changed.
        /// </summary>
        public event EventHandler OrientationChanged;

        /// <summary>
        /// Occurs when the grid axis title of the bar chart is changed.
        /// </summary>
        public event EventHandler GridAxisTitleChanged;

        /// <summary>
        /// Occurs when the parameter name axis of the bar chart is changed.
        /// </summary>
        public event EventHandler ParameterNameAxisTitleChanged;

        /// <summary>
        /// Occurs when the high value of the bar graph is changed.
        /// </summary>
        public event EventHandler HighValueChanged;

        /// <summary>
        /// Occurs when the low value of the bar graph is changed.
        /// </summary>
        public event EventHandler LowValueChanged;
        
        /// <summary>
        /// Occurs when the color of a bar is changed. 
        /// </summary>
        public event EventHandler BarColorChanged;

        /// <summary>
        /// Occurs when the number format of a chart is changed. 
        /// </summary>
        public event EventHandler NumberFormatChanged;

        /// <summary>
        /// Occurs when the number of major grids is changed. 
        /// </summary>
        public event EventHandler MajorGridChanged;

        /// <summary>
        /// Occurs when the number of minor grid is changed. 
        /// </summary>
        public event EventHandler MinorGridChanged;

        // Tooltip to catch a mouse hover event
        private readonly ToolTip _toolTip = new ToolTip();

        // The distance between the right outside edge of the chart and the right inside edge of the control.
        private readonly int _distanceFromChartToWindowRightEdge;

        private DataAccess.ParameterDocumentUserRegistry _parameterDocumentRegistrationService;

        // PollingGroupProvider used to register and unregister for parameter polling.
        private DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;

        // Manager used to render and update the title's axis.
        private TitleAxisPaint _titleAxisPaint;

        // Manager used to render and update the grid's axis.
        private GridAxisPaint _gridAxisPaint;

        // Number format for parameter values on all bars.
        private NumberFormat _numberFormat = new NumberFormat();

        // Satisfies condition that the bars would display one by one.
        private ObservableCollection<Bar> _bars = new ObservableCollection<Bar>();

        // Orientation for the charts.
        private ChartOrientation _orientation;

        // Mouse x and y position to display bar image descriptors.
        private Point _currentMousePoint;

        // Localized object that represents the title of the chart.
        private LocalizedString _chartTitle;

        // Localized object that represents the title of the grid axis of the chart.
        private LocalizedString _gridAxisTitle;

        // Localized object that represents the title of the parameter name axis of the chart.
        private LocalizedString _parameterNameAxisTitle;

        // All the thresholds.
        private ObservableCollection<Threshold> _thresholds = new ObservableCollection<Threshold>();

        // All the reference lines.
        private ObservableCollection<Threshold> _referenceLines = new ObservableCollection<Threshold>();

        // Last known contents of the watched collections, since a Reset does not list the cleared items.
        private List<Bar> _trackedBars = new List<Bar>();
        private List<Threshold> _trackedThresholds = new List<Threshold>();
        private List<Threshold> _trackedReferenceLines = new List<Threshold>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BarChart"/> class.
        /// </summary>
        public BarChart()
        {
            InitializeComponent();
            // Double buffering with all painting in WM_PAINT keeps the axes from flickering on the
            // frequent timer-driven invalidations. ResizeRedraw repaints the whole control on each
            // resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,  true);
            
            AllowDrop = true;

            // Bars is the chart view's collection, not _bars. Thresholds and ReferenceLines are
            // null here while the chart has no bars, so the paint handler sets them again before
            // drawing.
            _titleAxisPaint = new TitleAxisPaint(Bars);
            _gridAxisPaint = new GridAxisPaint(Thresholds, ReferenceLines);           

            BarColor = new SerializableColor(Color.LightBlue);

            _gridAxisPaint.DefaultBarColor = BarColor;

            // Overrides the designer default of false, so values are shown under the bars unless
            // turned off.
            DisplayChartValues = true;

            _chartView.TimerEvent += EventTimer;

            // Horizontal gap between the chart view's right edge and the control's right edge,
            // taken once from the designer layout. With the designer sizes it is 396 - (340 + 42)
            // = 14. CalculateBarChartSize keeps this gap on every resize.
            _distanceFromChartToWindowRightEdge = ClientRectangle.Width - (_chartView.Width + _chartView.Location.X);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing only on the first disposing call keeps a second Dispose from touching
            // disposed painters.
            if (!IsDisposed && disposing)
            {
                _bars.CollectionChanged -= BarsListChanged;
                _thresholds.CollectionChanged -= ThresholdsListChanged;
                _referenceLines.CollectionChanged -= ThresholdsListChanged;
                _chartView.TimerEvent -= EventTimer;
                _titleAxisPaint.Dispose();
                _gridAxisPaint.Dispose();

                // Detaching per-item handlers drops the references the bars and thresholds hold to
                // this control.
                UnsubscribeFromBarChanges();
                UnsubscribeFromThresholdChanges(_thresholds);
                UnsubscribeFromThresholdChanges(_referenceLines);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the title of the chart.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">The chart title must be set to a non-null value.</exception>
        [Description("Chart title.")]
        [Category("Apperance")]
        [DisplayName("Chart title")]
        public LocalizedString ChartTitle
        {
            get
            {
                return _chartTitle;
            }

            set
            {
                _chartTitle = value;
                lbTitle.Text = _chartTitle.ToString();

                if (ChartTitleChanged != null)
                {
                    ChartTitleChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets a bool that determines whether to display the value under the bar for each parameter.
        /// </summary>
        [Description("Display value for charted parameters.")]
        [Category("Apperance")]
        [DisplayName("Display Chart Values")]
        public bool DisplayChartValues
        {
            get
            {
                return _chartView.DisplayBarValue;
            }

            set
            {
                _chartView.DisplayBarValue = value;
                
                if (DisplayChartValuesChanged != null)
                {
                    DisplayChartValuesChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the chart orientation of the bar chart.
        /// </summary>
        [Description("Chart orientation.")]
        [Category("Layout")]
        [DisplayName("Chart Orientation")]
        public ChartOrientation Orientation
        {
            get
            {
                return _orientation;
            }

            set
            {
                _orientation = value;
                _chartView.Orientation = value;
                _chartView.Invalidate();
                Invalidate();

                if (OrientationChanged != null)
                {
                    OrientationChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the grid axis.
        /// </summary>
        [Description("Grid Axis Title.")]
        [Category("Axis Title")]
        [DisplayName("Grid Axis Title")]
        public LocalizedString GridAxisTitle
        {
            get
            {
                return _gridAxisTitle;
            }

            set
            {
                if (Bars.Count > 0)
                {
                    var descriptor = Bars[0].Descriptor;
                    // While the first bar's descriptor gives units, the grid title must match them
                    // exactly. Only the internal units update may bypass this. A null value skips
                    // the check.
                    if (!ParameterUnitsUpdate && descriptor != null && descriptor.Units != null && value != null && !value.DefaultText.Equals(descriptor.Units))
                    {
                        throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", descriptor.Name.DisplayName));
                    }
                }

                // Setting an equal title returns early, so no repaint and no GridAxisTitleChanged
                // event follow.
                if (_gridAxisTitle != null && _gridAxisTitle.Equals(value))
                {
                    return;
                }

                _gridAxisTitle = value;
                // A null value that gets past the equality check throws here on ToString.
                _gridAxisPaint.Title = _gridAxisTitle.ToString();
                Invalidate();

                // Titles set from device units raise no change event, so listeners only hear about
                // user edits.
                if (!ParameterUnitsUpdate && GridAxisTitleChanged != null)
                {
                    GridAxisTitleChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the parameter name axis.
        /// </summary>
        [Description("Parameter Name Axis Title.")]
        [Category("Axis Title")]
        [DisplayName("Parameter Name Axis Title")]
        public LocalizedString ParameterNameAxisTitle
        {
            get
            {
                return _parameterNameAxisTitle;
            }

            set
            {
                _parameterNameAxisTitle = value;
                _titleAxisPaint.Title = _parameterNameAxisTitle.ToString();
                Invalidate();

                if (ParameterNameAxisTitleChanged != null)
                {
                    ParameterNameAxisTitleChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the high value of the bar graph.
        /// </summary>
        /// <value>The high value. It should be a float value.</value>
        /// <exception cref="System.ArgumentException">The value cannot be less than the low value setting.</exception>
        [Description("Set the high value of the bar graph.")]
        [DisplayName("High Value")]
        [Category("Scale")]
        public float HighValue
        {
            get
            {
                return _chartView.HighValue;
            }

            set
            {
                // The new high value is checked against the current low value. An equal pair is
                // allowed, giving a zero-width range.
                AssertIsValidRange(LowValue, value);

                _chartView.HighValue = value;
                _gridAxisPaint.MaximumRange = value;
                Invalidate();
                if (HighValueChanged != null)
                {
                    HighValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the low value of the bar graph.
        /// </summary>
        /// <value>The low value. It should be a float value.</value>
        /// <exception cref="System.ArgumentException">The value cannot be greater than the high value setting.</exception>
        [Description("Set the low value of the bar graph.")]
        [DisplayName("Low Value")]
        [Category("Scale")]
        public float LowValue
        {
            get
            {
                return _chartView.LowValue;
            }

            set
            {
                // The new low value is checked against the current high value. Raising both limits
                // means setting HighValue first.
                AssertIsValidRange(value, HighValue);

                _chartView.LowValue = value;
                _gridAxisPaint.MinimumRange = value;
                Invalidate();
                if (LowValueChanged != null)
                {
                    LowValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the default bar color.
        /// </summary>
        [Description("Default bar color.")]
        [DisplayName("Bar Color")]
        [Category("Apperance")]
        public SerializableColor BarColor
        {
            get
            {
                return _chartView.BarColor;
            }

            set
            {
                _chartView.BarColor = value;
                _gridAxisPaint.DefaultBarColor = value;

                if (BarColorChanged != null)
                {
                    BarColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the number format for the parameter value.
        /// This will also be the default number format for a Bar that doesn't have a specified number format.
        /// </summary>
        /// <value>The number format.</value>
        [Category("Apperance")]
        [Description("Number format for the parameter value.")]
        [DisplayName("Number Format")]
        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFormat;
            }

            set
            {
                _numberFormat = value;

                // Assigning a chart format overwrites every existing bar's own format.
                foreach (Bar bar in Bars)
                {
                    bar.NumberFormat = value;
                }

                if (NumberFormatChanged != null)
                {
                    NumberFormatChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of major grid marks.
        /// It's calculated this way:
        /// for example, the range is from 0 to 100, if majorgrid is 3, which means divide the whole range to 3,
        /// and the gap between the grid marks are 33.3.
        /// </summary>
        /// <value>The major grid.</value>
        /// <exception cref="System.ArgumentException">The major grid cannot be negative.</exception>
        [Description("Grid Axis major grid mark count.")]
        [DisplayName("Major Grid")]
        [Category("Scale")]
        public int MajorGrid
        {
            get
            {
                return _gridAxisPaint.MajorGrid;
            }

            set
            {
                // Zero is accepted. Only negative counts throw.
                AssertIsGridNotNegative(value);

                _gridAxisPaint.MajorGrid = value;
                // Only the major grid goes to the chart view as well. The minor grid is drawn by
                // the grid axis painter alone.
                _chartView.MajorGrid = value;

                _chartView.Invalidate();
                Invalidate();

                if (MajorGridChanged != null)
                {
                    MajorGridChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of minor grid marks.
        /// </summary>
        /// <value>The minor grid.</value>
        /// <exception cref="System.ArgumentException">The minor grid cannot be negative.</exception>
        [Description("Grid Axis minor grid mark count.")]
        [DisplayName("Minor Grid")]
        [Category("Scale")]
        public int MinorGrid
        {
            get
            {
                return _gridAxisPaint.MinorGrid;
            }

            set
            {
                AssertIsGridNotNegative(value);

                // The chart view is not invalidated here, because the minor grid is painted only
                // on this control.
                _gridAxisPaint.MinorGrid = value;
                Invalidate();

                if (MinorGridChanged != null)
                {
                    MinorGridChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the collections of all the bars.
        /// </summary>
        public ObservableCollection<Bar> Bars
        {
            get
            {
                return _chartView.Bars;
            }

            set
            {
                // The old collection is detached before the swap, so its bars stop driving
                // repaints of this chart.
                _bars.CollectionChanged -= BarsListChanged;
                UnsubscribeFromBarChanges();

                // The chart view and this control must hold the same collection. Add and Remove
                // handling acts on _bars, while drawing reads the chart view's list.
                _chartView.Bars = value;
                _bars = value;

                _bars.CollectionChanged += BarsListChanged;
                SubscribeToBarChanges();
                _trackedBars = new List<Bar>(_bars);

                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the collections of all the thresholds.
        /// </summary>
        public ObservableCollection<Threshold> Thresholds
        {
            get
            {
                // Returning null while there are no bars hides thresholds from the axis painter
                // and the hover tooltip. Callers have to handle null here even though the backing
                // collection always exists.
                if (_chartView.Bars.Count == 0)
                {
                    return null;
                }
                
                return _thresholds;
            }

            set
            {
                // Detach from the previous collection first so its items no longer invalidate this
                // chart.
                _thresholds.CollectionChanged -= ThresholdsListChanged;
                UnsubscribeFromThresholdChanges(_thresholds);

                // The chart view draws from the same instance this control watches.
                _chartView.Thresholds = value;
                _thresholds = value;

                _thresholds.CollectionChanged += ThresholdsListChanged;
                SubscribeToThresholdChanges(_thresholds);
                _trackedThresholds = new List<Threshold>(_thresholds);
            }
        }

        /// <summary>
        /// Gets or sets the collections of all the reference lines.
        /// </summary>
        public ObservableCollection<Threshold> ReferenceLines
        {
            get 
            {
                // Same rule as Thresholds: null while no bars are charted.
                if (_chartView.Bars.Count == 0)
                {
                    return null;
                }
                
                return _referenceLines;
            }

            set
            {
                _referenceLines.CollectionChanged -= ThresholdsListChanged;
                UnsubscribeFromThresholdChanges(_referenceLines);

                // Reference lines use the same change handler as thresholds. A change in either
                // list is handled the same way.
                _chartView.ReferenceLines = value;
                _referenceLines = value;

                _referenceLines.CollectionChanged += ThresholdsListChanged;
                SubscribeToThresholdChanges(_referenceLines);
                _trackedReferenceLines = new List<Threshold>(_referenceLines);
            }
        }
        
        private bool ParameterUnitsUpdate { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public DataAccess.DeviceName DeviceName
        {
            get
            {
                // The device name is not stored. Reading it always returns null and setting it has
                // no effect.
                return null;
            }

            set
            {
            }
        }

        #region IServiceProvider interface
        #region Public methods
        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>A service object of type <paramref name="serviceType"/>.
        ///  -or- nulla reference (Nothing in Visual Basic) if there is no service object of type <paramref name="serviceType"/>.</returns>
        public object GetService(Type serviceType)
        {
            // Services come from the parent. The control returns null while it has no parent, for
            // example before it is added to a form.
            var serviceProvider = Parent as IServiceProvider;

            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }
        #endregion // Public methods.
        #endregion // IServiceProvider interface

        #region IParameterDocumentUser interface
        #region Public methods
        /// <summary>
        /// Indicates that the IParameterDocument object is now available.
        /// </summary>
        /// <param name="paramDocument">
        /// IParameterDocument object the object may register with.
        /// </param>
        /// <param name="pollingGroup"> Polling group the object may register with.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Sampling enables live drawing in the chart view. It also makes the grid painter show
            // thresholds.
            _chartView.IsSampling = true;
            _gridAxisPaint.DisplayThresholds = true;

            foreach (var bar in Bars)
            {
                var parameter = paramDocument.Parameter(bar.ParameterName);

                if (parameter != null && parameter.Units != null)
                {
                    // The flag lets the units overwrite the title without the SID-units check and
                    // without raising GridAxisTitleChanged. It must be cleared again before any
                    // user assignment.
                    ParameterUnitsUpdate = true;
                    GridAxisTitle = parameter.Units == null ? GridAxisTitle : new LocalizedString(parameter.Units);
                    ParameterUnitsUpdate = false;
                    // Only the first bar whose parameter reports units sets the grid title. Later
                    // bars are assumed to share the axis.
                    break;
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Indicates that the IParameterDocument object is now unavailable.
        /// </summary>
        /// <param name="pollingGroup">
        /// Polling group the object may be registered with.
        /// </param>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Undoes ParametersAvailable so the chart draws its inactive, greyed state.
            _chartView.IsSampling = false;
            _gridAxisPaint.DisplayThresholds = false;
            Invalidate();
        }

        /// <summary>
        /// Called when the security level changes. 
        /// </summary>
        /// <param name="pollingGroup">The PollingGroup of the security level that was changed.</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            Invalidate();
        }
        #endregion // Public methods 

        #region IParameterDocumentUserRegistery interface
        /// <summary>
        /// Register should be used to register the class with an ParameterDocumentUserRegistry.
        /// </summary>
        /// <param name="registrationService">Service doing the registration.</param>
        /// <param name="pollingGroupProvider">
        /// Parameter Polling Group or null if group is
        /// determined by another method.
        /// </param>
        public void Register(
            ParameterDocumentUserRegistry registrationService,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _pollingGroupProviderDelegate = pollingGroupProvider;
            _parameterDocumentRegistrationService = registrationService;

            // Registers itself for polling first which causes it to be available to do reads.
            _parameterDocumentRegistrationService.RegisterIndependentParameterDocumentUser(
                this,
                _pollingGroupProviderDelegate);

            // Then register it's bars. Otherwise the bars will complain that the polling isn't available.
            foreach (Bar _bar in _bars)
            {
                _bar.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
            }

            // Thresholds and reference lines register after the chart for the same reason as the
            // bars.
            foreach (Threshold _threshold in _thresholds)
            {
                _threshold.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
            }

            foreach (Threshold _referenceLine in _referenceLines)
            {
                _referenceLine.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
            }
        }

        /// <summary>
        /// Unregister should always be called if the class was previously registered.
        /// It's also important to unregister before closing to avoid errors or memory problems
        /// caused by polling recieving a result from an object that no longer exists.
        /// </summary>
        /// <param name="registrationService">Service doing the un-registration.</param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Unregistering uses the service stored by Register, not the argument. Without an
            // earlier Register, or on a second call, nothing happens.
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            // The chart leaves polling before its bars and lines are unregistered, the reverse of
            // the order in Register.
            _parameterDocumentRegistrationService.UnregisterIndependentParameterDocumentUser(this);
            foreach (Bar _bar in _bars)
            {
                _bar.Unregister(_parameterDocumentRegistrationService);
            }

            foreach (Threshold _threshold in _thresholds)
            {
                _threshold.Unregister(_parameterDocumentRegistrationService);
            }

            foreach (Threshold _referenceLine in _referenceLines)
            {
                _referenceLine.Unregister(_parameterDocumentRegistrationService);
            }

            // Clearing the service marks the chart as unregistered for the early return above.
            _parameterDocumentRegistrationService = null;
        }
        #endregion
        #endregion // IParameterDocumentUser interface

        /// <summary>
        /// Asserts whether the range is valid or not.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <exception cref="System.ArgumentException">The maximum cannot be less than the minimum.</exception>
        private static void AssertIsValidRange(float min, float max)
        {
            if (max < min)
            {
                throw new ArgumentException("The maximum cannot be less than the minimum.");
            }
        }

        /// <summary>
        /// Asserts whether the grid is negative.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <exception cref="System.ArgumentException">The minor grid cannot be negative.</exception>
        private static void AssertIsGridNotNegative(int grid)
        {
            if (grid < 0)
            {
                throw new ArgumentException("Grid values can not be negative.");
            }
        }

        /// <summary>
        /// Adjusts the bar chart when the bounds changes.
        /// </summary>
        /// <param name="levent">The <see cref="System.Windows.Forms.LayoutEventArgs" /> instance containing the event data.</param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Only bounds changes clamp the size, so the control can never be smaller than 150 by
            // 150.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                SuspendLayout();

                // Changing Width and Height inside layout can start a new layout pass. Suspending
                // layout keeps it to one pass when ResumeLayout runs.
                Width = Math.Max(Width, 150);
                Height = Math.Max(Height, 150);

                ResumeLayout(true);
            }

            base.OnLayout(levent);
        }

        /// <summary>
        /// Updates the chart.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EventTimer(Object sender, EventArgs args)
        {
            // Thresholds returns null while the chart has no bars, so this check also skips the
            // work for an empty chart.
            if (Thresholds != null)
            {
                foreach (var threshold in Thresholds)
                {
                    if (threshold.Type.Equals(Threshold.ThresholdType.Parameter)
                        && threshold.IsValued && threshold.UpdateContinuously)
                    {
                        // One continuously updated, valued parameter threshold is enough to
                        // repaint, so the loop stops at the first match. Only the grid-axis strip
                        // is invalidated, which keeps the rest of the control from redrawing on
                        // every tick. CalculateGridRect also recomputes and applies the chart
                        // view's size and location.
                        using (var graphics = CreateGraphics())
                        {
                            Invalidate(CalculateGridRect(graphics));
                        }

                        return;
                    }
                }
            }

            // Reference lines are checked only when no threshold has already asked for a repaint
            // on this tick.
            if (ReferenceLines != null)
            {
                foreach (var referenceLine in ReferenceLines)
                {
                    if (referenceLine.Type.Equals(Threshold.ThresholdType.Parameter) 
                        && referenceLine.IsValued && referenceLine.UpdateContinuously)
                    {
                        using (var graphics = CreateGraphics())
                        {
                            Invalidate(CalculateGridRect(graphics));
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to all the threshold changes.
        /// </summary>
        /// <param name="thresholds">The thresholds.</param>
        private void SubscribeToThresholdChanges(ICollection<Threshold> thresholds)
        {
            foreach (var threshold in thresholds)
            {
                // Removing before adding keeps one handler per threshold when the same collection
                // is subscribed twice.
                threshold.ThresholdChanged -= ThresholdChanged;
                threshold.ThresholdChanged += ThresholdChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from all the threshold changes.
        /// </summary>
        /// <param name="thresholds">The thresholds.</param>
        private void UnsubscribeFromThresholdChanges(ICollection<Threshold> thresholds)
        {
            foreach (var threshold in thresholds)
            {
                threshold.ThresholdChanged -= ThresholdChanged;
            }
        }

        /// <summary>
        /// Subscribes to all bar changes.
        /// </summary>
        private void SubscribeToBarChanges()
        {
            foreach (var bar in _bars)
            {
                // There is no removal before adding here, so calling this twice without
                // unsubscribing would double each BarChanged handler.
                bar.BarChanged += BarChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from all bar changes.
        /// </summary>
        private void UnsubscribeFromBarChanges()
        {
            foreach (var bar in _bars)
            {
                bar.BarChanged -= BarChanged;
            }
        }

        /// <summary>
        /// Displays the changes in the thresholds.
        /// </summary>
        /// <param name="threshold">A Threshold object.</param>
        private void ThresholdChanged(Threshold threshold)
        {
            Invalidate();
        }

        /// <summary>
        /// Changes the displayed bar, which includes changing the bar color.
        /// </summary>
        /// <param name="bar">A Bar object.</param>
        private void BarChanged(Bar bar)
        {
            Invalidate();
        }

        /// <summary>
        /// Updates the bars.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Maintainability", 
                         "CA1502:AvoidExcessiveComplexity",
                         Justification = "This is a moderately complex method.")]
        private void BarsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first added item is handled, so bars must be added one at a time to be
                // registered and subscribed.
                var bar = e.NewItems[0] as Bar;
                if (bar != null)
                {
                    // New bars take the chart-wide number format and lose any format they were
                    // created with.
                    bar.NumberFormat = _numberFormat;
                    bar.BarChanged += BarChanged;
                    // If the chart is not registered yet, the stored service and delegate are
                    // still null when passed here.
                    bar.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);    
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // As with Add, only the first removed item is unregistered and unsubscribed.
                var bar = e.OldItems[0] as Bar;
                if (bar != null)
                {
                    bar.Unregister(_parameterDocumentRegistrationService);
                    bar.BarChanged -= BarChanged;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var bar in _trackedBars)
                {
                    bar.Unregister(_parameterDocumentRegistrationService);
                    bar.BarChanged -= BarChanged;
                }

                foreach (var bar in _bars)
                {
                    bar.NumberFormat = _numberFormat;
                    bar.BarChanged += BarChanged;
                    bar.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                }
            }

            _trackedBars = new List<Bar>(_bars);

            Invalidate();
        }

        /// <summary>
        /// Updates the thresholds.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Maintainability", 
                         "CA1502:AvoidExcessiveComplexity",
                         Justification = "This is a moderately complex method.")]
        private void ThresholdsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first item of an Add is processed. Adding several thresholds at once
                // leaves the rest unsubscribed.
                var threshold = e.NewItems[0] as Threshold;
                if (threshold != null)
                {
                    threshold.ThresholdChanged += ThresholdChanged;
                    threshold.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first removed threshold or reference line is detached.
                var threshold = e.OldItems[0] as Threshold;
                if (threshold != null)
                {
                    threshold.ThresholdChanged -= ThresholdChanged;
                    threshold.Unregister(_parameterDocumentRegistrationService);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var threshold in sender == _thresholds ? _trackedThresholds : _trackedReferenceLines)
                {
                    threshold.ThresholdChanged -= ThresholdChanged;
                    threshold.Unregister(_parameterDocumentRegistrationService);
                }

                var current = sender == _thresholds ? _thresholds : _referenceLines;
                SubscribeToThresholdChanges(current);
                foreach (var threshold in current)
                {
                    threshold.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                }
            }

            if (sender == _thresholds)
            {
                _trackedThresholds = new List<Threshold>(_thresholds);
            }
            else
            {
                _trackedReferenceLines = new List<Threshold>(_referenceLines);
            }

            Invalidate();
        }

        /// <summary>
        /// Calculates the grid rectangle.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        /// <returns>The size of the grid rectangle.</returns>
        private Rectangle CalculateGridRect(Graphics graphic)
        {
            CalculateBarChartSize(graphic);

            if (_chartView.Orientation.Equals(ChartOrientation.Vertical))
            {
                return CalculateVerticalRect();
            }

            return CalculateHorizontalRect();
        }

        /// <summary>
        /// Calculates the title rectangle.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        /// <returns>The size of the title rectangle.</returns>
        private Rectangle CalculateTitleRect(Graphics graphic)
        {
            CalculateBarChartSize(graphic);

            // Vertical charts put parameter names below the chart, so they use the horizontal
            // strip. Horizontal charts put them in the left strip.
            if (Orientation.Equals(ChartOrientation.Vertical))
            {
                return CalculateHorizontalRect();
            }

            return CalculateVerticalRect();
        }

        /// <summary>
        /// Calculate the vertical rectangle depend on the current layout.
        /// </summary>
        /// <returns>The vertical rectangle.</returns>
        private Rectangle CalculateVerticalRect()
        {
            // Strip left of the chart view: from the client's left edge up to the chart's left
            // edge, as tall as the chart.
            return new Rectangle(
                ClientRectangle.Left,
                _chartView.Location.Y,
                _chartView.Location.X,
                _chartView.Height);
        }

        /// <summary>
        /// Calculates the horizontal rectangle depend on the current layout.
        /// </summary>
        /// <returns>The horizontal rectangle.</returns>
        private Rectangle CalculateHorizontalRect()
        {
            // Strip below the chart view, as wide as the chart and reaching to the bottom of the
            // client area.
            return new Rectangle(
                _chartView.Location.X,
                _chartView.Height + _chartView.Location.Y,
                _chartView.Width,
                ClientRectangle.Height - (_chartView.Height + _chartView.Location.Y));
        }

        /// <summary>
        /// Calculates the bar graph's legal size.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        private void CalculateBarChartSize(Graphics graphics)
        {
            // Threshold and reference-line names share one margin, so the wider of the two sets
            // the reserved space.
            var maxThresholdNameWidth = Math.Max(
                _chartView.GetMaxThresholdNameWidth(graphics),
                _chartView.GetMaxReferenceLineNameWidth(graphics));

            var axisValueWidth = _gridAxisPaint.GetMaxGridValueSize(graphics, _orientation);

            var axisTitleWidth = _gridAxisPaint.GetGridTitleSize(graphics);

            var titleWidth = _titleAxisPaint.GetTitleSize(graphics);

            var paraNameWidth = _chartView.GetMaxParameterNameWidth(graphics);

            int reservedWidth;
            int legalHeight;

            if (_orientation.Equals(ChartOrientation.Vertical))
            {
                // In vertical mode the left strip holds the threshold names, the grid values and
                // the grid title. The height loses the parameter-name axis and its title below the
                // chart.
                reservedWidth = maxThresholdNameWidth + axisValueWidth + axisTitleWidth;
                legalHeight = ClientRectangle.Height - titleWidth - paraNameWidth - _chartView.Location.Y;
            }
            else
            {
                // In horizontal mode the axes swap. The left strip holds the parameter names and
                // their title, and the grid text moves below the chart.
                reservedWidth = titleWidth + paraNameWidth;
                legalHeight = ClientRectangle.Height 
                                            - maxThresholdNameWidth 
                                            - axisValueWidth 
                                            - axisTitleWidth 
                                            - _chartView.Location.Y;
            }

            var legalWidth = ClientRectangle.Width - reservedWidth - _distanceFromChartToWindowRightEdge;

            // The chart view never gets narrower than 100 or shorter than 50 pixels. At or above
            // both limits it takes the whole space left after the axis text is reserved.
            if (legalWidth >= 100 && legalHeight >= 50)
            {
                _chartView.Location = new Point(reservedWidth, _chartView.Location.Y);
                _chartView.Height = legalHeight;
                _chartView.Width = legalWidth;
            }
            else
            {
                // It goes very small, so set the barchart width and height to 100 and 50(lowest size) respectively, 
                // then change the location of the barchart.
                if (legalWidth < 100)
                {
                    _chartView.Width = 100;
                    // Example: client width 300, reserved width 220, gap 14 gives a legal width of
                    // 66. The chart is widened to 100 and the reserved width drops by 34 to 186,
                    // so 186 + 100 + 14 still equals 300 and the right gap is kept.
                    reservedWidth -= 100 - legalWidth;
                }
                else
                {
                    _chartView.Width = legalWidth;
                }

                if (legalHeight < 50)
                {
                    _chartView.Height = 50;
                }
                else
                {
                    _chartView.Height = legalHeight;
                }

                // Both branches move only the left edge. The top stays where the designer placed
                // it, below the title label.
                _chartView.Location = new Point(reservedWidth, _chartView.Location.Y);
            }
        }
        
        /// <summary>
        /// Updates the GUI.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void BarGraph_Paint(object sender, PaintEventArgs e)
        {
            // The title is centred over the chart view, not the whole control. The left axis strip
            // would otherwise push it off centre.
            lbTitle.Left = (_chartView.Width / 2) - (lbTitle.Width / 2) + _chartView.Location.X;
            // A greyed title shows that parameters are currently unavailable.
            lbTitle.ForeColor = _chartView.IsSampling ? SystemColors.ControlText : ControlPaint.ContrastControlDark;

            // The painters get the collections again on every paint, because Thresholds and
            // ReferenceLines switch between null and the list as bars are added or removed. The
            // collection setters can also replace the instances.
            _titleAxisPaint.Bars = Bars;
            _gridAxisPaint.Thresholds = Thresholds;
            _gridAxisPaint.ReferenceLines = ReferenceLines;

            // The title axis is drawn in the rectangle of the opposite orientation to the grid
            // axis. Parameter names run along one side of the chart and grid values along the
            // other.
            _titleAxisPaint.PaintTitleAxis(e.Graphics, Orientation, _chartView.IsSampling, CalculateTitleRect(e.Graphics));
            _gridAxisPaint.PaintGridAxis(e.Graphics, Orientation, _chartView.IsSampling, CalculateGridRect(e.Graphics));
        }
        
        /// <summary>
        /// Display description when the mouse hovers over a picture box. 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void BarChart_MouseHover(object sender, EventArgs e)
        {
            foreach (Bar bar in Bars)
            {
                Rectangle imagePosition;
                // A missing parameter is reported before a read restriction when a bar has both.
                if (bar.ParameterDoesNotExist)
                {
                    imagePosition = bar.GetImagePosition;

                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (bar.ParameterReadRestricted)
                {
                    imagePosition = bar.GetImagePosition;

                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            // Without bars there are no thresholds or reference lines to check, so the tooltip is
            // turned off.
            if (Thresholds == null || ReferenceLines == null)
            {
                _toolTip.Active = false;
                return;
            }

            foreach (Threshold threshold in Thresholds)
            {
                Rectangle imagePosition;
                // Only parameter-type thresholds can point at a missing or restricted parameter.
                // Other types have no image to hover.
                if (threshold.Type.Equals(Threshold.ThresholdType.Parameter) && threshold.ParameterDoesNotExist)
                {
                    imagePosition = threshold.GetImagePosition;
                    
                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (threshold.Type.Equals(Threshold.ThresholdType.Parameter) && threshold.ParameterReadRestricted)
                {
                    imagePosition = threshold.GetImagePosition;

                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            foreach (Threshold referenceLine in ReferenceLines)
            {
                Rectangle imagePosition;
                if (referenceLine.Type.Equals(Threshold.ThresholdType.Parameter) && referenceLine.ParameterDoesNotExist)
                {
                    imagePosition = referenceLine.GetImagePosition;

                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter was not found.", this);
                        return;
                    }
                }

                if (referenceLine.Type.Equals(Threshold.ThresholdType.Parameter) && referenceLine.ParameterReadRestricted)
                {
                    imagePosition = referenceLine.GetImagePosition;
                    
                    if (imagePosition.Contains(_currentMousePoint))
                    {
                        _toolTip.Active = true;
                        _toolTip.Show("Parameter is read restricted.", this);
                        return;
                    }
                }
            }

            // No icon under the pointer, so any tooltip shown earlier is turned off.
            _toolTip.Active = false;
        }
        
        /// <summary>
        /// Handles the MouseMove event of the BarChart control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void BarChart_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseHover carries no position, so the last move position is kept for the hover
            // test.
            _currentMousePoint = e.Location;
        }
    }
}
