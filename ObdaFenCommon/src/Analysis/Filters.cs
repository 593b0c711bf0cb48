using System;

namespace  ObdaFen.Common.Analysis {
    /// <summary>
    /// Holds the types of available filters.
    /// </summary>
    public enum FilterType {
        /// <summary>
        /// Selects which smoothing LowPass runs; both kinds use wc as the factor tau.
        /// </summary>
        LOW_PASS_TAU = 0,
        HIGH_PASS_TAU = 1
    }

    /// <summary>
    /// Low-level filters.
    /// </summary>
    public abstract class Filters {
        /// <summary>
        /// Performs filtering of the given input data vector.
        /// </summary>
        /// <param name="x">The input sampled data vector to be filtered.</param>
        /// <param name="wc">The cut-off frequency or time constant Tau.</param>
        /// <param name="filter">The type of filtering to be performed.</param>
        /// <returns>A valid filtered output vector if valid arguments are given, null otherwise.</returns>
        public static double[] LowPass(double[] x, float wc, FilterType filter) {
            // The range is checked before null, so an out-of-range wc is reported even for a null
            // x. Both 0 and 1 are accepted.
            if(wc < 0.0f || wc > 1.0f)
                throw new ArgumentOutOfRangeException("Frequency cutoff must be between 0.0 and 1.0!");
            if(x == null)
                throw new ArgumentNullException("Input sampled data vector must not be null!");
            if(x.Length < 2)
                throw new ArgumentException("Input sampled data vector length must be greater than 1!");

            // A filter value not listed here passes every check and yields null.
            switch(filter) {
                case FilterType.LOW_PASS_TAU:
                    return LowPassTau(x, wc);
                case FilterType.HIGH_PASS_TAU:
                    return HighPassTau(x, wc);
            }   
            return null;
        }

        /// <summary>
        /// Low-pass filter based on simple first-order exponential smoothing. 
        /// </summary>
        /// <param name="x">The input data vector to be smoothed.</param>
        /// <param name="tau">The Tau time constant.</param>
        /// <returns> A low-pass exponentially smoothed output sampled data vector.</returns>
        private static double[] LowPassTau(double[] x, float tau) {
            // The output is seeded with the first sample, and each output moves a fraction tau of
            // the way toward the input. x = [0, 1, 1] with tau 0.5 gives [0, 0.5, 0.75]. Tau 1
            // copies x; tau 0 holds x[0].
            double[] y = new double[x.Length];
            y[0] = x[0];
            for(int i = 1; i < x.Length; ++i) 
                y[i] = (y[i-1] + tau*(x[i]-y[i-1]));
            return y;
        }

        /// <summary>
        /// High-pass filter based on simple one-lag digital high-pass filtering algorithm.
        /// </summary>
        /// <param name="x">The input data vector to be smoothed.</param>
        /// <param name="tau">The Tau time constant.</param>
        /// <returns> A high-pass exponentially smoothed output sampled data vector.</returns>
        private static double[] HighPassTau(double[] x, float tau) {   
            // The first output equals x[0]. Each later output is tau times the previous output
            // plus the latest change, so a constant input decays: x = [2, 2, 2] with tau 0.5 gives
            // [2, 1, 0.5].
            double[] y = new double[x.Length];
            y[0] = x[0]; 
            for(int i = 1; i < x.Length; ++i)
               y[i] = tau*(y[i-1]+x[i]-x[i-1]); 
            return y;
        }
    }
}
