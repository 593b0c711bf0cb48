using System.Windows.Media;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This class represents a data item that is being displayed by the data analysis tool.
    /// </summary>
    public sealed class DataAnalysisItemTemplate
    {
        #region Attributes

        /// <summary>
        /// The matrix this item is built on. Name and ToString both read from it, so it has to be
        /// non-null before either is used.
        /// </summary>
        private MatDoubleMatrix mData;
        private bool mIsEnabled;
        private bool mIsDigital;
        private bool mShowPointMarker;
        /// <summary>
        /// The nullable display settings below use null to mean no value was given for this item,
        /// as distinct from an explicit zero.
        /// </summary>
        private int? mLineWeight;
        private int? mInterpolate;
        private double? mGain;
        private double? mOffset;
        private double? mOpacity;
        private double? mSampleFrequency;
        private Color? mSeriesColor;
        /// <summary>
        /// YAxis and Group count as unset when null or empty, because HasYAxis and HasGroup test
        /// them with string.IsNullOrEmpty.
        /// </summary>
        private string mYAxis;
        private string mGroup;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of this template.
        /// </summary>
        public string Name { get { return mData.Name; } }

        /// <summary>
        /// Gets the data description object for this template.
        /// </summary>
        public MatDoubleMatrix Data { get { return mData; } }

        /// <summary>
        /// Gets or sets whether or not this data item is enabled (displayed).
        /// </summary>
        public bool IsEnabled { get { return mIsEnabled; } set { mIsEnabled = value; } }

        /// <summary>
        /// Gets or sets whether or not this data item is digital data.
        /// </summary>
        public bool IsDigital { get { return mIsDigital; } set { mIsDigital = value; } }

        /// <summary>
        /// Gets or sets whether or not to show point markers for this series.
        /// </summary>
        public bool ShowPointMarker { get { return mShowPointMarker; } set { mShowPointMarker = value; } }

        /// <summary>
        /// Gets or sets the line weight of this data item.
        /// </summary>
        public int? LineWeight { get { return mLineWeight; } set { mLineWeight = value; } }

        /// <summary>
        /// Gets or sets whether or not and how to interpolate the data.
        /// </summary>
        public int? Interpolate { get { return mInterpolate; } set { mInterpolate = value; } }

        /// <summary>
        /// Gets or sets a pre-processing gain to apply to this data item.
        /// </summary>
        public double? Gain { get { return mGain; } set { mGain = value; } }

        /// <summary>
        /// Gets or sets a pre-processing offset to apply to this data item.
        /// </summary>
        public double? Offset { get { return mOffset; } set { mOffset = value; } }

        /// <summary>
        /// Gets or sets the sample frequency to visualize this data with.
        /// </summary>
        public double? SampleFrequency { get { return mSampleFrequency; } set { mSampleFrequency = value; } }

        /// <summary>
        /// Gets or sets the opacity of this data series.
        /// </summary>
        public double? Opacity { get { return mOpacity; } set { mOpacity = value; } }

        /// <summary>
        /// Gets or sets the explicit color of this series.
        /// </summary>
        public Color? SeriesColor { get { return mSeriesColor; } set { mSeriesColor = value; } }

        /// <summary>
        /// Gets or sets the Y axis on which this series is to be displayed.
        /// </summary>
        public string YAxis { get { return mYAxis; } set { mYAxis = value; } }

        /// <summary>
        /// Gets whether or not this item has a specified Y axis to be displayed on.
        /// </summary>
        public bool HasYAxis { get { return !string.IsNullOrEmpty(mYAxis); } }

        /// <summary>
        /// Gets or sets the series grouping name (independent of Y axis grouping), which will be used
        /// to sub-categorize each data series that has the same X position.
        /// </summary>
        public string Group { get { return mGroup; } set { mGroup = value; } }

        /// <summary>
        /// Gets whether or not this data item has a specified group name.
        /// </summary>
        public bool HasGroup { get { return !string.IsNullOrEmpty(mGroup); } }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the DataAnalysisItemTemplate object.
        /// </summary>
        /// <param name="data">The data description object for this template.</param>
        public DataAnalysisItemTemplate(MatDoubleMatrix data)
        {
            // The matrix is stored as passed, without a null check; a null here only fails later,
            // when Name or ToString is called.
            mData = data;
            // A new item starts hidden, analog and with point markers on. Every nullable setting
            // starts null, so nothing is overridden until a caller sets it.
            mIsEnabled = false;
            mIsDigital = false;
            mShowPointMarker = true;
            mSeriesColor = null;
            mOpacity = null;
            mGroup = null;
            mYAxis = null;
            mInterpolate = null;
            mLineWeight = null;
            mGroup = null;
            mOffset = null;
            mSampleFrequency = null;
        }

        #endregion

        /// <summary>
        /// Shows the underlying matrix's own text, so any list displaying templates matches the
        /// matrix display.
        /// </summary>
        public override string ToString()
        {
            return mData.ToString();
        }
    }
}
