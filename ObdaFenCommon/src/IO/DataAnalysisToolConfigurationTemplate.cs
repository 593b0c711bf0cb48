using System.Collections.Generic;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This class represents a data analysis tools configuration.
    /// </summary>
    public sealed class DataAnalysisToolConfigurationTemplate
    {
        /// <summary>
        /// This public class represents the chart options with which to render the chart kept by this data analysis tool configuration.
        /// </summary>
        public sealed class ChartOptions
        {
            /// <summary>
            /// Gets or sets specified chart title.
            /// </summary>
            public string ChartTitle { get; set; }

            #region Legend

            /// <summary>
            /// Gets or sets whether or not to show the legend.
            /// </summary>
            public bool? ShowLegend { get; set; }

            /// <summary>
            /// Gets or sets the legend placement.
            /// </summary>
            public string LegendPlacement { get; set; }

            /// <summary>
            /// Gets or sets the legend orientation.
            /// </summary>
            public string LegendOrientation { get; set; }

            #endregion
        }

        /// <summary>
        /// This public class represents the chart interactivity options.
        /// </summary>
        public sealed class ChartInteractivityOptions
        {
            #region Rollover

            /// <summary>
            /// Gets or sets whether or not to enable rollover.
            /// </summary>
            public bool? IsRolloverEnabled { get; set; }

            /// <summary>
            /// Gets or sets the rollover source mode.
            /// </summary>
            public string RolloverSourceMode { get; set; }

            #endregion

            /// <summary>
            /// Gets or sets whether or not to zoom in both X and Y axes.
            /// </summary>
            public bool? IsXyZoomEnabled { get; set; }

            /// <summary>
            /// Gets or sets whether or not zoom applies to the X axis only.
            /// </summary>
            public bool? IsZoomXAxisOnly { get; set; }

            /// <summary>
            /// Gets or sets whether or not panning should be on.
            /// </summary>
            public bool? IsXyPanEnabled { get; set; }

            /// <summary>
            /// Gets or sets whether or not zoom extents is enabled.
            /// </summary>
            public bool? IsZoomExtentsEnabled { get; set; }

            /// <summary>
            /// Gets or sets whether or not mouse wheel interactivity is enabled.
            /// </summary>
            public bool? IsMouseWheelEnabled { get; set; }

            /// <summary>
            /// Gets or sets whether or not tool tip is enabled.
            /// </summary>
            public bool? IsToolTipEnabled { get; set; }

            /// <summary>
            /// Gets or sets the mouse wheel behavior.
            /// </summary>
            public string MouseWheelBehavior { get; set; }
        }

        /// <summary>
        /// This public class represents axis range.
        /// </summary>
        public sealed class ChartAxisRange
        {
            /// <summary>
            /// Gets or sets whether or not this range is defined.
            /// </summary>
            public bool IsDefined { get; set; }

            /// <summary>
            /// Gets or sets the minimum of this range.
            /// </summary>
            public double? Min { get; set; }

            /// <summary>
            /// Gets or sets the maximum of this range.
            /// </summary>
            public double? Max { get; set; }
        }

        /// <summary>
        /// This public class represents chart axis options.
        /// </summary>
        public sealed class ChartAxisOptions
        {
            /// <summary>
            /// Gets or sets the identifier of this chart axis options.
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Creates a new instance of the ChartAxisOptions object with the specified identifier.
            /// </summary>
            /// <param name="id">Identifier of the axis options object to create.</param>
            public ChartAxisOptions(string id)
            {
                // The Id is kept as given, with no check for null, empty or repeated values. It is
                // the only value required up front; every other option stays null until set.
                Id = id;
            }

            /// <summary>
            /// Gets or sets the title of this axis.
            /// </summary>
            public string Title { get; set; }

            #region Functionality

            /// <summary>
            /// Gets or sets whether or not this axis is static.
            /// </summary>
            public bool? IsStatic { get; set; }

            /// <summary>
            /// Gets or sets whether or not this axis is auto-scaled.
            /// </summary>
            public bool? IsAutoScaled { get; set; }

            /// <summary>
            /// Gets or sets whether or not to show the scrollbar for this axis.
            /// </summary>
            public bool? ShowScrollbar { get; set; }

            /// <summary>
            /// Gets or sets whether or not to show cursors for this axis.
            /// </summary>
            public bool? ShowCursors { get; set; }

            /// <summary>
            /// Gets or sets whether or not to show the average value of the series on this axis.
            /// </summary>
            public bool? ShowAverage { get; set; }

            /// <summary>
            /// Gets or sets the grow by factors for this axis.
            /// </summary>
            public ChartAxisRange GrowBy { get; set; }

            /// <summary>
            /// Gets or sets the visible range of this axis.
            /// </summary>
            public ChartAxisRange VisibleRange { get; set; }

            #endregion
        }

        /// <summary>
        /// Gets or sets the chart options for this configuration.
        /// </summary>
        public ChartOptions Options
        {
            // Returns the stored instance itself; changes made through it alter this
            // configuration.
            get { return mChartOptions; }
            set { mChartOptions = value; }
        }

        /// <summary>
        /// Gets or sets the interactivity options for this configuration.
        /// </summary>
        public ChartInteractivityOptions InteractivityOptions
        {
            // Like Options, this returns the stored instance, so callers share it rather than a
            // copy.
            get { return mChartInteractivityOptions; }
            set { mChartInteractivityOptions = value; }
        }

        /// <summary>
        /// Gets or sets the list of axis options.
        /// </summary>
        public List<ChartAxisOptions> AxisOptions
        {
            // The list is handed out directly, not copied. Nothing checks the Id values, so
            // duplicate or null Ids can sit side by side, and code looking up an axis by Id has to
            // decide which entry wins.
            get { return mAxisOptions; }
            set { mAxisOptions = value; }
        }

        /// <summary>
        /// Creates a new instance of the DataAnalysisToolConfigurationTemplate object.
        /// </summary>
        public DataAnalysisToolConfigurationTemplate()
        {
            // Every sub-object starts non-null and the axis list empty, so a fresh configuration
            // can be filled in without null checks. The setters accept null, though, so code
            // reading a configuration that has been assigned to cannot rely on this.
            mChartOptions = new ChartOptions();
            mChartInteractivityOptions = new ChartInteractivityOptions();
            mAxisOptions = new List<ChartAxisOptions>();
        }

        #region Attributes

        /// <summary>
        /// The nullable bool and double options in the nested classes carry three states: a value
        /// when set, null when the configuration says nothing. ChartAxisRange keeps IsDefined as
        /// its own flag, and nothing ties it to whether Min or Max is null, so both have to be
        /// checked.
        /// </summary>
        private ChartOptions mChartOptions;
        private ChartInteractivityOptions mChartInteractivityOptions;
        private List<ChartAxisOptions> mAxisOptions;

        #endregion
    }
}
