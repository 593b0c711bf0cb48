using System;

namespace ObdaFen.Core.Analysis.Frequency
{
	/// <summary>
	/// Implementation of common frequency analysis filters
	/// </summary>
	public abstract class Filters
	{
		#region Public Class Methods
		/// <summary>
		/// Filter sampled data using low pass filter
		/// </summary>
		/// <param name="x">Sampled data vector</param>
		/// <param name="wc">Normalized discrete time cut-off frequency</param>
		/// <param name="filter">Filter type</param>
		/// <returns>Filtered vector</returns>
		public static double[] LowPass(double[] x, float wc, FilterType filter)
		{
			// The cut-off is checked before the null check, so a null vector with an out-of-range
			// cut-off reports the range error first.
			if ((wc < 0f) || (wc > 1f))
				throw new ArgumentOutOfRangeException("Frequency cutoff must be between 0.0 and 1.0!");

			if (x == null)
				throw new ArgumentNullException("Input sampled data vector must not be null!");

			if (x.Length < 2)
				throw new ArgumentException("Input sampled data vector length must be greater than 1!");

			// Despite the method name, HIGH_PASS_TAU is honoured here and runs the high-pass
			// variant; any other filter type returns null rather than throwing.
			switch (filter) {
				case FilterType.LOW_PASS_TAU:
					return LowPassTau(x, wc);
				case FilterType.HIGH_PASS_TAU:
					return HighPassTau(x, wc);
				default:
					return null;
			}
		}
		#endregion

		#region Private Class Methods
		/// <summary>
		/// Low-pass filter using tau method
		/// </summary>
		/// <param name="x">Input sampled data vector</param>
		/// <param name="tau">Normalized discrete time cutoff frequency</param>
		private static double[] LowPassTau(double[] x, float tau)
		{
			double[] result = new double[x.Length];

			// The first output copies the first sample because there is no earlier value to smooth
			// against.
			result[0] = x[0];
			for (int i = 1; i < x.Length; ++i) {
				// Exponential smoothing: each output moves a fraction tau toward the new sample,
				// e.g. tau 0.25, previous 0, sample 4 gives 1.
				result[i] = result[i - 1] + (tau * (x[i] - result[i - 1]));
			}
			return result;
		}

		/// <summary>
		/// High-pass filter using tau method
		/// </summary>
		/// <param name="x">Input sampled data vector</param>
		/// <param name="tau">Normalized discrete time cutoff frequency</param>
		private static double[] HighPassTau(double[] x, float tau)
		{
			double[] result = new double[x.Length];

			result[0] = x[0];
			for (int i = 1; i < x.Length; ++i) {
				// Keeps the sample-to-sample change and scales the running value by tau, so a
				// constant input decays toward zero from x[0].
				result[i] = tau * (result[i - 1] + x[i] - x[i - 1]);
			}
			return result;
		}

		#endregion
	}
}
