namespace ObdaFen.Common.IO
{

    using ObdaFen.Common.Extensions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Class used to read two column delimited value file
    /// </summary>
    public class DelimitedNumericTableItem : INotifyPropertyChanged, IEnumerable<KeyValuePair<Double, Double>>
    {
        #region fields...

        private Boolean mIsEnabled;

        private String mXTitle;

        private String mYTitle;

        private KeyValuePair<Double, Double>[] mData;

        /// <summary>
        /// Null means no source column was recorded; both constructors default to null.
        /// </summary>
        private Int32? mXColumnIndex;

        private Int32? mYColumnIndex;


        #endregion

        #region properties...

        public Boolean IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                mIsEnabled = value;
                // The notification is raised on every set, even when the value is unchanged; the
                // name must match the property for bindings to refresh.
                UpdateProperty("IsEnabled");
            }
        }

        /// <summary>
        /// Gets the x title.
        /// </summary>
        /// <value>The x title.</value>
        public String XTitle
        {
            get { return mXTitle; }
        }

        /// <summary>
        /// Gets the y title.
        /// </summary>
        /// <value>The y title.</value>
        public String YTitle
        {
            get { return mYTitle; }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        /// <remarks>The key of the key value pair is the x value and the value is the y value</remarks>
        public KeyValuePair<Double, Double>[] Data
        {
            // This is the stored array, so writing into it changes the series.
            get { return mData; }
        }

        public KeyValuePair<Double, Double> this[Int32 index]
        {
            // Valid indexes run from 0 to Count - 1.
            get { return this.mData[index]; }
        }

        public Int32? XColumnIndex
        {
            get { return mXColumnIndex; }
        }

        public Int32? YColumnIndex
        {
            get { return mYColumnIndex; }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public Int32 Count
        {
            get { return mData.Length; }
        }



        #endregion

        #region constructors... 

        /// <summary>
        /// Initializes a new instance of the <see cref="DelimitedNumericTableItem"/> class.
        /// </summary>
        /// <param name="xTitle">The x title.</param>
        /// <param name="yTitle">The y title.</param>
        /// <param name="xData">The x data.</param>
        /// <param name="yData">The y data.</param>
        /// <param name="xColumnIndex">The x column index.</param>
        /// <param name="yColumnIndex">The y column index.</param>
        public DelimitedNumericTableItem(String xTitle, String yTitle, IEnumerable<Double> xData, IEnumerable<Double> yData, Int32? xColumnIndex = null, Int32? yColumnIndex = null)
        {
            // The field is set directly, so a new item starts enabled without raising
            // PropertyChanged.
            this.mIsEnabled = true;
            this.mXTitle = xTitle;
            this.mYTitle = yTitle;
            // The length follows xData alone, so a null xData gives an empty series here rather
            // than an exception, and yData never sets the size.
            this.mData = new KeyValuePair<Double, Double>[xData != null ? xData.Count() : 0]; 
            this.mData.CopyTo<Double, Double>(xData, yData);
            this.mXColumnIndex = xColumnIndex;
            this.mYColumnIndex = yColumnIndex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelimitedNumericTableItem"/> class.
        /// </summary>
        /// <param name="xTitle">The x title.</param>
        /// <param name="yTitle">The y title.</param>
        /// <param name="data">The data.</param>
        /// <param name="xColumnIndex">The x column index.</param>
        /// <param name="yColumnIndex">The y column index.</param>
        public DelimitedNumericTableItem(String xTitle, String yTitle, KeyValuePair<Double, Double>[] data, Int32? xColumnIndex = null, Int32? yColumnIndex = null)
        {
            this.mIsEnabled = true;
            this.mXTitle = xTitle;
            this.mYTitle = yTitle;
            // The caller's array is kept as given, so later writes to it show in this series; a
            // null array makes Count, the indexer and enumeration fail.
            this.mData = data;
            this.mXColumnIndex = xColumnIndex;
            this.mYColumnIndex = yColumnIndex;
        }

        #endregion

        #region methods...

        public override String ToString()
        {
            // For example, a y title "Speed" over 120 pairs gives "Speed [120 Values]".
            return String.Format("{0} [{1} Values]", this.YTitle, this.Count);
        }

        #endregion

        #region property changed...

        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateProperty(String propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IEnumerable<KeyValuePair<double,double>> Members

        public IEnumerator<KeyValuePair<Double, Double>> GetEnumerator()
        {
            return this.mData.AsEnumerable().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one so both walk the same array.
            return this.GetEnumerator();
        }

        #endregion

    }

}
