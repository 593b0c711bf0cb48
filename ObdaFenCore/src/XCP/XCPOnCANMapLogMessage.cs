/*
 * Polls an XCP-over-CAN device for a two-axis lookup map and publishes it for display. The
 * constructor sizes the raw axis and Z buffers from each variable's matrix dimension.
 * RequestUpdateAsync then runs Update on a background task, guarded by a busy flag so only one
 * upload runs at a time. Update reads the axis values and every Z cell element by element through
 * the driver, optionally reads the current X/Y operating point, then writes the results into the
 * shared fields, derives the visible grids and raises PropertyChanged for each changed property.
 * Callers learn the outcome only through the onComplete callback.
 */
using ObdaFen.Common;
using ObdaFen.Common.Extensions;
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Logging;
using ObdaFen.Core.XCP.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ObdaFen.Core.XCP
{
    public class XCPOnCANMapLogMessage : IMapVisualization<double, double, double>, INotifyPropertyChanged
    {
        XCPCANDriver mXCPDriver = null;
        IXCPVariable mXVariable = null; // The variable of X of the Map
        IXCPVariable mYVariable = null; // The variable of Y of the Map        
        IXCPVariable mZVariable = null; // The variable of Z of the Map
        IXCPVariable mXInputVariable = null; // The variable of X input on the Map        
        IXCPVariable mYInputVariable = null; // The variable of Y input on the Map

        // The input which is specified on the Map 
        double mXInput = 0;
        double mYInput = 0;        
        bool mShowXYInput = false;

        /// <summary>
        /// These start at 0 and 1 and are replaced by the smallest and largest Z values seen once a
        /// Z upload succeeds.
        /// </summary>
        double mMinimum = 0; // The minimum of visible Z data
        double mMaximum = 1; // The maximum of visible Z data

        // Actual raw data
        double[] mXData = null; 
        double[] mYData = null;
        /// <summary>
        /// Rows follow the Y axis and columns the X axis, so a cell is addressed as [yIndex,
        /// xIndex].
        /// </summary>
        double[,] mZData = null;

        // Visible data range, which have been interpolated with specified interpolation degree (mInterpolation field)
        double[] mXVisibleDataRange = null;
        /// <summary>
        /// Each visible axis array is one slot longer than the matching dimension of the visible
        /// grid; ExtrapolateEnd fills that extra last slot.
        /// </summary>
        double[] mYVisibleDataRange = null;
        double[,] mZVisibleData = null;

        /// <summary>
        /// These force the first Update to read each axis even when the caller does not ask for it,
        /// and are set only after that axis has been stored.
        /// </summary>
        bool mXHasUploaded = false;
        bool mYHasUploaded = false;
        bool mIsBusy = false;

        /// <summary>
        /// With 0 the visible data is a plain copy of the raw data; with a value above 0 it goes
        /// through the interpolation extension methods.
        /// </summary>
        int mInterpolation = 0;

        public string Name { get { return mZVariable.Name; } }

        public string XName { get { return mXVariable.Name; } }

        public string YName { get { return mYVariable.Name; } }

        /// <summary>
        /// X and Y report raw axis point counts, not the sizes of the visible arrays.
        /// </summary>
        public int X { get { return mXData.Length; } }

        public int Y { get { return mYData.Length; } }

        /// <summary>
        /// Setting this raises no notification; the new degree takes effect on the next Update,
        /// which also resizes the visible arrays.
        /// </summary>
        public int Interpolation { get { return mInterpolation; } set { mInterpolation = value; } }

        public double Minimum { get { return mMinimum; } }

        public double Maximum { get { return mMaximum; } }

        public IEnumerable<double> XData { get { return mXData; } }

        public IEnumerable<double> YData { get { return mYData; } }

        public IEnumerable<double> XVisibleDataRange { get { return mXVisibleDataRange; } }

        public IEnumerable<double> YVisibleDataRange { get { return mYVisibleDataRange; } }

        public double[,] ZData { get { return mZData; } }

        public double[,] ZVisibleData { get { return mZVisibleData; } }

        public bool ShowXYInput { get { return mShowXYInput; } set { mShowXYInput = value; UpdateProperty("ShowXYInput"); } }

        public double XInput { get { return mXInput; } }

        public double YInput { get { return mYInput; } }

        /// <summary>
        /// xVariable, yVariable and zVariable must each carry a MatrixDim, since .Value is read
        /// directly. Z is sized with Y rows and X columns, so 8 Y points and 4 X points give an 8×4
        /// grid read as 32 elements. The operating-point display is enabled only when both input
        /// variables are supplied.
        /// </summary>
        public XCPOnCANMapLogMessage(XCPCANDriver driver, IXCPVariable xVariable, IXCPVariable yVariable, IXCPVariable zVariable, IXCPVariable xInputVariable = null, IXCPVariable yInputVariable = null) 
        {
            mXCPDriver = driver;

            mXVariable = xVariable;
            mYVariable = yVariable;
            mZVariable = zVariable;
            mXData = new double[xVariable.MatrixDim.Value.TotalNumberOfElements];
            mXVisibleDataRange = new double[xVariable.MatrixDim.Value.TotalNumberOfElements + 1];
            mYData = new double[yVariable.MatrixDim.Value.TotalNumberOfElements];
            mYVisibleDataRange = new double[yVariable.MatrixDim.Value.TotalNumberOfElements + 1];
            mZData = new double[yVariable.MatrixDim.Value.TotalNumberOfElements, xVariable.MatrixDim.Value.TotalNumberOfElements];
            mZVisibleData = new double[yVariable.MatrixDim.Value.TotalNumberOfElements, xVariable.MatrixDim.Value.TotalNumberOfElements];
            mMinimum = 0;
            mMaximum = 1;
            mXHasUploaded = false;
            mYHasUploaded = false;

            mXInputVariable = xInputVariable;
            mYInputVariable = yInputVariable;
            mShowXYInput = (mXInputVariable != null) && (mYInputVariable != null);
            mXInput = mYInput = 0;
        }

        /// <summary>
        /// A call made while an upload is running is dropped and its onComplete is never invoked.
        /// Otherwise Update runs on a thread-pool task, and onComplete and all PropertyChanged
        /// events fire on that task's thread.
        /// </summary>
        public void RequestUpdateAsync(Action<bool> onComplete, bool updateX = false, bool updateY = false)
        {
            if (mIsBusy) {
                // Current have a request processing now, so we just ignore
            }
            else {
                // The flag is set before the task starts, so a second call made right after this
                // one already sees it busy.
                mIsBusy = true;
                Task.Factory.StartNew(Update, new Tuple<bool, bool, Action<bool>>(updateX, updateY, onComplete)).ContinueWith((task) => {
                    mIsBusy = false;
                });
            }            
        }
             
        private void Update(object state)
        {
            var neededToUpdate = state as Tuple<bool, bool, Action<bool>>;
            var onComplete = neededToUpdate.Item3;

            try {
                // An axis is read when the caller requests it or when it has never been read
                // successfully.
                var updateX = neededToUpdate.Item1 || (mXHasUploaded == false);
                var updateY = neededToUpdate.Item2 || (mYHasUploaded == false);

                double value;
                double min;
                double max;

                int baseIndex;
                int xLength;
                int yLength;

                double[] xData = null;
                double[] yData = null;
                // Z is read into a fresh buffer, so a failed upload leaves the previously
                // published Z untouched.
                double[,] zData = new double[mZData.GetLength(0), mZData.GetLength(1)];

                // The degree is captured once so that a concurrent set cannot mix sizes within one
                // run.
                int interpolation = mInterpolation;

                // The visible sizes come from the raw length and the degree. If the degree changed
                // since the last run, the axis array is reallocated and that axis is re-read so
                // the new array gets filled.
                xLength = mXData.Length.GetNumberOfRowsOrColumns(interpolation);                
                if (mXVisibleDataRange.Length != (xLength + 1)) {
                    mXVisibleDataRange = new double[xLength + 1];
                    updateX = true;
                }

                yLength = mYData.Length.GetNumberOfRowsOrColumns(interpolation);                
                if (mYVisibleDataRange.Length != (yLength + 1)) {
                    mYVisibleDataRange = new double[yLength + 1];
                    updateY = true;
                }

                if ((mZVisibleData.GetLength(0) != yLength) || (mZVisibleData.GetLength(1) != xLength)) {
                    mZVisibleData = new double[yLength, xLength];
                }

                if (updateX) {
                    xData = new double[mXData.Length];

                    for (var i = 0; i < mXData.Length; ++i) {
                        // Each element is uploaded on its own. The first failure reports false and
                        // abandons the whole update before any published data is changed, apart
                        // from the visible arrays reallocated above.
                        if (mXCPDriver.ShortUploadWaitSuccess(mXVariable, i, out value, 1000) == false) {
                            onComplete(false);
                            return;
                        }
                        xData[i] = value;
                    }
                }

                if (updateY) {
                    yData = new double[mYData.Length];

                    for (var i = 0; i < mYData.Length; ++i) {
                        if (mXCPDriver.ShortUploadWaitSuccess(mYVariable, i, out value, 1000) == false) {
                            onComplete(false);
                            return;
                        }
                        yData[i] = value;
                    }
                }

                min = double.PositiveInfinity;
                max = double.NegativeInfinity;                
                // Z is addressed flat in row-major order: with 4 X points, cell [2,1] is element
                // 2*4+1 = 9. If Z has no cells, min stays +infinity and max stays -infinity.
                for (var r = 0; r < mZData.GetLength(0); ++r) {                    
                    baseIndex = r * mZData.GetLength(1);

                    for (var c = 0; c < mZData.GetLength(1); ++c) {
                        if (mXCPDriver.ShortUploadWaitSuccess(mZVariable, baseIndex + c, out value, 1000) == false) {
                            onComplete(false);
                            return;
                        }
                        zData[r, c] = value;
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }

                // Read X, Y Axis
                if(mShowXYInput && (mXInputVariable != null) && (mYInputVariable != null))
                {
                    // A failure here does not fail the update. If X reads but Y does not, X
                    // changes, Y keeps its previous value and both notifications still fire; if X
                    // fails, neither value changes.
                    if (mXCPDriver.ShortUploadWaitSuccess(mXInputVariable, out value, 1000)) {
                        mXInput = value;
                        if (mXCPDriver.ShortUploadWaitSuccess(mYInputVariable, out value, 1000)) {
                            mYInput = value;
                        }
                        UpdateProperty("XInput");
                        UpdateProperty("YInput");
                    }
                }

                // Published values change only from this point on, after every map upload has
                // succeeded.
                mMinimum = min;
                mMaximum = max;
                UpdateProperty("Minimum");
                UpdateProperty("Maximum");

                // xData is non-null here because the same updateX flag guarded its allocation
                // above.
                if (updateX) {
                    xData.CopyTo(mXData, 0);
                    if (interpolation > 0) {
                        xData.LinearInterpolation(mXVisibleDataRange, mXVisibleDataRange.Length - 1);
                    }
                    else {
                        xData.CopyTo(mXVisibleDataRange, 0);
                    }
                    // ExtrapolateEnd fills the extra last slot from the two slots before it.
                    ExtrapolateEnd(xData, mXVisibleDataRange);
                    mXHasUploaded = true;
                    UpdateProperty("XData");
                    UpdateProperty("XVisibleDataRange");
                }
                if (updateY) {
                    yData.CopyTo(mYData, 0);
                    if (interpolation > 0) {
                        yData.LinearInterpolation(mYVisibleDataRange, mYVisibleDataRange.Length - 1);
                    }
                    else {
                        yData.CopyTo(mYVisibleDataRange, 0);
                    }
                    ExtrapolateEnd(yData, mYVisibleDataRange);
                    mYHasUploaded = true;
                    UpdateProperty("YData");
                    UpdateProperty("YVisibleDataRange");
                }

                // With interpolation, ZVisibleData is replaced by the array the extension returns;
                // without it, the existing array is overwritten in place.
                zData.CopyTo(mZData, 0, 0);
                if (interpolation > 0) {
                    mZVisibleData = mZData.BilinearInterpolation(interpolation);
                }
                else {
                    zData.CopyTo(mZVisibleData, 0, 0);
                }

                UpdateProperty("ZData");
                UpdateProperty("ZVisibleData");

                onComplete(true);
            }
            catch (Exception ex) {
                // Exceptions from the driver or the extension methods become a false result
                // instead of escaping the task.
                Debug.Assert(true, ex.Message);            
                onComplete(false);
            }
            finally {
                // onComplete has already run by this point, so a RequestUpdateAsync made from
                // inside onComplete still sees the flag set and is ignored.
                mIsBusy = false;
            }
        }

        /// <summary>
        /// Sets the last slot so that it continues the step between the two slots before it: 10
        /// then 20 gives 30, and 20 then 10 gives 0. Both branches work out to 2*last − previous.
        /// destination needs at least three elements.
        /// </summary>
        private void ExtrapolateEnd(double[] source, double[] destination)
        {
            // Extrapolate the highest cell
            var lastValue = destination[destination.Length - 2];
            var previousValue = destination[destination.Length - 3];

            if (lastValue >= previousValue) {
                destination[destination.Length - 1] = lastValue + (lastValue - previousValue);                
            }
            else {
                destination[destination.Length - 1] = lastValue - (previousValue - lastValue);
            }
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the caller's thread. Update calls this from the background
        /// task, so any handler that touches UI must marshal the call itself.
        /// </summary>
        public void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
