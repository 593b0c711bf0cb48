using System;
using ObdaFen.Common.Analysis;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace ObdaFen.Core.Analysis.Frequency
{
	/// <summary>
	/// Fourier transform implementation
	/// </summary>
	public abstract class FourierTransform
	{
		#region Public Constants
		/// <summary>
		/// PI = Math.PI
		/// </summary>
		public const double PI = Math.PI;
		#endregion

		#region Public Class Methods
		/// <summary>
		/// Compute frequency domain from discrete time based signal
		/// </summary>
		/// <param name="x">Time domain signal</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <param name="algorithm">Fourier transform algorithm</param>
		/// <returns>Frequency domain points</returns>
		public static List<KeyValuePair<double, Complex>> Transform(List<double> x, double fsample, FourierAlgorithm algorithm)
		{
			return Transform(x.ToArray(), fsample, algorithm);
		}

		/// <summary>
		/// Compute frequency domain from discrete time based signal
		/// </summary>
		/// <param name="x">Time domain signal</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <param name="algorithm">Fourier transform algorithm</param>
		/// <returns>Frequency domain points</returns>
		public static List<KeyValuePair<double, Complex>> Transform(List<float> x, double fsample, FourierAlgorithm algorithm)
		{
			return Transform(x.ToArray(), fsample, algorithm);
		}

		/// <summary>
		/// Compute frequency domain from discrete time based signal
		/// </summary>
		/// <param name="x">Time domain signal</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <param name="algorithm">Fourier transform algorithm</param>
		/// <returns>Frequency domain points</returns>
		public static List<KeyValuePair<double, Complex>> Transform(double[] x, double fsample, FourierAlgorithm algorithm)
		{
			if ((x == null) || (x.Length == 0)) throw new ArgumentNullException("Input data must not be empty!");
			if (fsample <= 0.0) throw new ArgumentOutOfRangeException("Sampling frequency must be greater than 0!");

			switch (algorithm) {
				case FourierAlgorithm.DFT:
					return DFT(x, fsample);
				case FourierAlgorithm.FFT_64:
					return FFT(x, 64, fsample);
				case FourierAlgorithm.FFT_128:
					return FFT(x, 128, fsample);
				case FourierAlgorithm.FFT_256:
					return FFT(x, 256, fsample);
				case FourierAlgorithm.FFT_512:
					return FFT(x, 512, fsample);
				case FourierAlgorithm.FFT_1024:
					return FFT(x, 1024, fsample);
				case FourierAlgorithm.FFT_2048:
					return FFT(x, 2048, fsample);
				case FourierAlgorithm.FFT_4096:
					return FFT(x, 4096, fsample);
				default:
					return null;
			}
		}

		public static List<KeyValuePair<double, Complex>> Transform(float[] x, double fsample, FourierAlgorithm algorithm)
		{
			if ((x == null) || (x.Length == 0)) throw new ArgumentNullException("Input data must not be empty!");
			if (fsample <= 0.0) throw new ArgumentOutOfRangeException("Sampling frequency must be greater than 0!");

			double[] doubles = new double[x.Length];
			x.CopyTo(doubles, 0);

			switch (algorithm) {
				case FourierAlgorithm.DFT:
					return DFT(doubles, fsample);
				case FourierAlgorithm.FFT_64:
					return FFT(doubles, 64, fsample);
				case FourierAlgorithm.FFT_128:
					return FFT(doubles, 128, fsample);
				case FourierAlgorithm.FFT_256:
					return FFT(doubles, 256, fsample);
				case FourierAlgorithm.FFT_512:
					return FFT(doubles, 512, fsample);
				case FourierAlgorithm.FFT_1024:
					return FFT(doubles, 1024, fsample);
				case FourierAlgorithm.FFT_2048:
					return FFT(doubles, 2048, fsample);
				case FourierAlgorithm.FFT_4096:
					return FFT(doubles, 4096, fsample);
				default:
					return null;
			}
		}

		/// <summary>
		/// Compute frequency domain from discrete time based signal with upsampling
		/// </summary>
		/// <param name="x">Time domain signal</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <param name="L">Upsampling factor</param>
		/// <param name="algorithm">Fourier transform algorithm</param>
		/// <returns>Frequency domain points</returns>
		public static List<KeyValuePair<double, Complex>> Transform(double[] x, double fsample, int L, FourierAlgorithm algorithm)
		{
			if ((x == null) || (x.Length == 0)) throw new ArgumentNullException("Input data must not be empty!");
			if (fsample <= 0.0) throw new ArgumentOutOfRangeException("Sampling frequency must be greater than 0!");
			if (L <= 0) throw new ArgumentOutOfRangeException("Upsampling factor must be greater than 0!");

			if (L == 1) {
				switch (algorithm) {
					case FourierAlgorithm.DFT:
						return DFT(x, fsample);
					case FourierAlgorithm.FFT_64:
						return FFT(x, 64, fsample);
					case FourierAlgorithm.FFT_128:
						return FFT(x, 128, fsample);
					case FourierAlgorithm.FFT_256:
						return FFT(x, 256, fsample);
					case FourierAlgorithm.FFT_512:
						return FFT(x, 512, fsample);
					case FourierAlgorithm.FFT_1024:
						return FFT(x, 1024, fsample);
					case FourierAlgorithm.FFT_2048:
						return FFT(x, 2048, fsample);
					case FourierAlgorithm.FFT_4096:
						return FFT(x, 4096, fsample);
					default:
						return null;
				}
			} else {
				// Zero-stuffed output
				x = ZeroStuff(x, L);

				// Truncate to power of 2 if needed
				if (!IsPowerOfTwo(x.Length)) {
					// Any length that is not a power of two is truncated to one; the recursive FFT
					// halves N each level and needs a power-of-two length.
					if (algorithm != FourierAlgorithm.DFT)
						x = Truncate(x, (int)Math.Pow(2.0, PreviousPowerOfTwo(x.Length)));
				}

				// FIR LPF to eliminate spectral replicas and sample-and-hold effects
				// LPFed sequence is thought to be upsampled by a factor of L at the output
				switch (algorithm) {

					case FourierAlgorithm.DFT:
						// The cut-off is half of 1/L, e.g. L 4 gives 0.125, and the output rate
						// becomes fsample times L to match the stuffed length.
						return DFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), fsample * L);

					case FourierAlgorithm.FFT_64:
						// After zero-stuffing the FFT size is the stuffed length, not the size
						// named by the algorithm, so every FFT case behaves the same here.
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_128:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_256:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_512:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_1024:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_2048:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					case FourierAlgorithm.FFT_4096:
						return FFT(Filters.LowPass(x, (1.0f / L) / 2.0f, FilterType.LOW_PASS_TAU), x.Length, fsample * L);

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Compute absolute values of frequency domain
		/// </summary>
		/// <param name="transform">Frequency domain output from Fourier transform</param>
		/// <param name="scale">Fourier scale (Zero to 2Pi, Minus Pi to Pi)</param>
		/// <param name="scaleFactor">UI scale factor for clear visualization</param>
		/// <returns>Half-shifted frequency range points</returns>
		public static List<Point> Abs(List<KeyValuePair<double, Complex>> transform, TransformScale scale, double scaleFactor = 2.0)
		{
			if ((transform == null) || (transform.Count == 0)) throw new ArgumentNullException("Transform values must not be null or empty!");

			List<Point> result;

			switch (scale) {
				case TransformScale.ZERO_TO_TWOPI:
					result = new List<Point>(transform.Count);
					foreach (KeyValuePair<double, Complex> freqValue in transform) {
						// Magnitudes are scaled by scaleFactor over the bin count, e.g. magnitude
						// 32 with 64 bins and factor 2 gives 1.
						result.Add(new Point(freqValue.Key, scaleFactor * freqValue.Value.Magnitude / transform.Count));
					}
					return result;
				case TransformScale.MINUSPI_TO_PI:
					result = new List<Point>(transform.Count);
					foreach (KeyValuePair<double, Complex> freqValue in transform) {
						result.Add(new Point(freqValue.Key, scaleFactor * freqValue.Value.Magnitude / transform.Count));
					}
					return HalfShift(result);
				default:
					// Default scale keeps only bins 0 to Count/2, e.g. 8 bins give 5 points.
					result = new List<Point>((transform.Count / 2) + 1);
					for (int i = 0; i <= transform.Count / 2; ++i) {
						result.Add(new Point(transform[i].Key, scaleFactor * transform[i].Value.Magnitude / transform.Count));
					}
					return result;
			}
		}

		/// <summary>
		/// Compute phase angles for frequency-domain points
		/// </summary>
		/// <param name="transform">Transform points</param>
		/// <param name="scale">Fourier scale</param>
		/// <param name="angle">Degrees/radians</param>
		/// <returns>Half-shifted frequency range points</returns>
		public static List<Point> Phase(List<KeyValuePair<double, Complex>> transform, TransformScale scale, Angle angle)
		{
			if ((transform == null) || (transform.Count == 0)) throw new ArgumentNullException("Transform values must not be null or empty!");

			List<Point> result;

			switch (scale) {
				case TransformScale.ZERO_TO_TWOPI:
					result = new List<Point>(transform.Count);
					if (angle == Angle.RADIANS) {
						foreach (KeyValuePair<double, Complex> freqValue in transform) {
							result.Add(new Point(freqValue.Key, freqValue.Value.Phase));
						}
					} else {
						foreach (KeyValuePair<double, Complex> freqValue in transform) {
							result.Add(new Point(freqValue.Key, freqValue.Value.Degrees));
						}
					}
					return result;
				case TransformScale.MINUSPI_TO_PI:
					result = new List<Point>(transform.Count);
					if (angle == Angle.RADIANS) {
						foreach (KeyValuePair<double, Complex> freqValue in transform) {
							result.Add(new Point(freqValue.Key, freqValue.Value.Phase));
						}
					} else {
						foreach (KeyValuePair<double, Complex> freqValue in transform) {
							result.Add(new Point(freqValue.Key, freqValue.Value.Degrees));
						}
					}
					return HalfShift(result);
				default:
					// Same half-range selection as Abs, with phase values unscaled.
					result = new List<Point>((transform.Count / 2) + 1);
					if (angle == Angle.RADIANS) {
						for (int i = 0; i <= transform.Count / 2; ++i) {
							result.Add(new Point(transform[i].Key, transform[i].Value.Phase));
						}
					} else {
						for (int i = 0; i <= transform.Count / 2; ++i) {
							result.Add(new Point(transform[i].Key, transform[i].Value.Degrees));
						}
					}
					return result;
			}
		}

		/// <summary>
		/// Compute real values of frequency domain
		/// </summary>
		/// <param name="transform">Frequency domain output from Fourier transform</param>
		/// <returns>Frequency range real values</returns>
		public static List<Point> Real(List<KeyValuePair<double, Complex>> transform)
		{
			if ((transform == null) || (transform.Count == 0)) throw new ArgumentNullException("Transform values must not be null or empty!");

			List<Point> result = new List<Point>(transform.Count);

			foreach (KeyValuePair<double, Complex> freqValue in transform) {
				result.Add(new Point(freqValue.Key, freqValue.Value.Real));
			}

			return result;
		}

		/// <summary>
		/// Compute imaginary values of frequency domain
		/// </summary>
		/// <param name="transform">Frequency domain output from Fourier transform</param>
		/// <returns>Frequency range imaginary values</returns>
		public static List<Point> Imag(List<KeyValuePair<double, Complex>> transform)
		{
			if ((transform == null) || (transform.Count == 0)) throw new ArgumentNullException("Transform values must not be null or empty!");

			List<Point> result = new List<Point>(transform.Count);

			foreach (KeyValuePair<double, Complex> freqValue in transform) {
				result.Add(new Point(freqValue.Key, freqValue.Value.Imaginary));
			}

			return result;
		}

		/// <summary>
		/// Half-shift frequency domain samples for Minus Pi to Pi range symmetry
		/// </summary>
		/// <param name="freqValues">Frequency domain samples</param>
		/// <returns>Half-shifted frequency domain samples</returns>
		public static List<Point> HalfShift(List<Point> freqValues)
		{
			List<Point> result = new List<Point>(freqValues.Count);

			int start, end;
			if ((freqValues.Count % 2) == 0) {
				start = freqValues.Count / 2;
				end = freqValues.Count + (freqValues.Count / 2);
			} else {
				start = (freqValues.Count / 2) + 1;
				end = freqValues.Count + start;
			}

			// Frequencies are relabelled from minus the middle bin's frequency upward with the
			// original bin spacing; at least two points are needed for the step.
			double quarter = freqValues[freqValues.Count - start].X, step = freqValues[1].X - freqValues[0].X;
			double index = -quarter;

			// The index wraps modulo the count, so the upper half comes first, then the lower
			// half, e.g. 8 points give order 4,5,6,7,0,1,2,3.
			for (int i = start; i < end; ++i, index += step) {
				result.Add(new Point(index, freqValues[i % freqValues.Count].Y));
			}

			return result;
		}

		/// <summary>
		/// Interpolate given data N times
		/// </summary>
		/// <param name="x">Data to interpolate linearly</param>
		/// <param name="interpolated">Interpolated data</param>
		/// <param name="N">Interpolation factor</param>
		/// <returns>Successful interpolation</returns>
		public static bool LinearInterpolate(double[] x, out double[] interpolated, int N)
		{
			try {
				if (N <= 0) throw new ArgumentOutOfRangeException("Interpolation factor must be greater than 1!");
				if ((x == null) || (x.Length == 0)) throw new ArgumentException("Input array must not be null or empty!");

				interpolated = new double[x.Length * N];

				double xLeft, xRight, nextVary;
				int j = 0;

				// Each pass writes both endpoints and fills the N-1 points between with equal
				// steps.
				for (int i = N; i < interpolated.Length; i += N) {
					xLeft = x[j];
					xRight = x[++j];

					interpolated[i - N] = xLeft;
					interpolated[i] = xRight;

					nextVary = (xRight - xLeft) / N;
					for (int k = i - N + 1; k < i; ++k) {
						interpolated[k] = xLeft = xLeft + nextVary;
					}
				}

				// The last block has no right neighbour, so it extrapolates with the slope of the
				// final two inputs; a single-element input throws here and is reported as failure.
				xLeft = x[x.Length - 2];
				xRight = x[x.Length - 1];

				nextVary = (xRight - xLeft) / N;
				for (int k = interpolated.Length - N + 1; k < interpolated.Length; ++k) {
					interpolated[k] = xRight = xRight + nextVary;
				}

				return true;
			} catch (Exception ex) {
				Debug.Print(ex.Message);
				// On failure the output refers to the input array itself, not a copy.
				interpolated = x;

				return false;
			}
		}

		/// <summary>
		/// Differentiates given input data by simply taking differences of each subsequent value
		/// </summary>
		/// <param name="x">Input array</param>
		/// <param name="diff">Differentiated input array</param>
		/// <returns>Successful differentiation</returns>
		public static bool Differentiate(double[] x, ref double[] diff)
		{
			try {
				// diff must already be allocated with at least Length-1 slots; otherwise it is set
				// to null and false returned.
				if ((x != null) && (diff != null) && (x.Length > 1) && (diff.Length >= x.Length - 1)) {

					for (int i = 1; i < x.Length; ++i) {
						diff[i - 1] = x[i] - x[i - 1];
					}

					return true;
				} else {
					diff = null;

					return false;
				}
			} catch {
				diff = null;
				return false;
			}
		}
		#endregion

		#region Private Class Methods
		/// <summary>
		/// H-point DFT computation
		/// </summary>
		/// <param name="x">Doubles</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <returns>H-point frequency domain representation</returns>
		private static List<KeyValuePair<double, Complex>> DFT(double[] x, double fsample)
		{
			int H = x.Length;
			List<KeyValuePair<double, Complex>> result = new List<KeyValuePair<double, Complex>>(H);

			Complex WH, XH;
			// Bin spacing divides by H, e.g. fsample 100 and H 4 give 25 per bin.
			double delta = (fsample / H);

			for (int k = 0; k < H; ++k) {
				XH = Complex.ZERO;
				// The k-th twiddle base; raising it to n gives the standard DFT kernel at O(H
				// squared) cost.
				WH = Complex.Pow(W(H), k);

				for (int n = 0; n < H; ++n) {
					XH += new Complex(x[n]) * Complex.Pow(WH, n);
				}

				result.Add(new KeyValuePair<double, Complex>(delta * k, XH));
			}

			return result;
		}

		/// <summary>
		/// N-point FFT algorithm
		/// </summary>
		/// <param name="x">Doubles</param>
		/// <param name="N">Conversion point count</param>
		/// <param name="fsample">Sampling frequency</param>
		/// <returns>N-point frequency domain representation</returns>
		private static List<KeyValuePair<double, Complex>> FFT(double[] x, int N, double fsample)
		{
			// Input longer than N is cut, shorter is zero-padded, so the output always has N bins.
			if (x.Length > N) x = Truncate(x, N);
			else if (x.Length < N) x = ZeroPad(x, N);

			List<KeyValuePair<double, Complex>> result = new List<KeyValuePair<double, Complex>>(N);

			Complex[] fft = FFT(Complex.ToComplex(x), N);
			// Spacing uses N, matching the DFT path, e.g. fsample 1000 and N 1024 give about
			// 0.977.
			double delta = fsample / N;

			int i = 0;
			foreach (Complex fftValue in fft) {
				result.Add(new KeyValuePair<double, Complex>(delta * i++, fftValue));
			}

			return result;
		}

		/// <summary>
		/// Recursive N-Point FFT algorithm
		/// </summary>
		/// <param name="x">Complex array</param>
		/// <param name="N">Conversion point count</param>
		/// <returns>N-Point FFT conversion</returns>
		private static Complex[] FFT(Complex[] x, int N)
		{
			Complex[] fft = new Complex[N];

			if (N == 1) {
				fft[0] = x[0];
				return fft;
			} else {
				// Splits into even and odd samples; each half is transformed recursively.
				Complex[] even = new Complex[N / 2], odd = new Complex[N / 2], evenFft, oddFft;

				for (int i = 0; i < N / 2; ++i) {
					even[i] = x[2 * i];
					odd[i] = x[2 * i + 1];
				}

				evenFft = FFT(even, N / 2);
				oddFft = FFT(odd, N / 2);

				// Applies twiddle factor W(N)^i to the odd half before combining.
				for (int i = 0; i < N / 2; ++i) oddFft[i] = (W(N) ^ i) * oddFft[i];
				for (int i = 0; i < N / 2; ++i) {
					fft[i] = evenFft[i] + oddFft[i];
					// Butterfly: the second half of the output reuses the same terms with a minus
					// sign.
					fft[i + N / 2] = evenFft[i] - oddFft[i];
				}

				return fft;
			}
		}

		/// <summary>
		/// Zero-padd data
		/// </summary>
		/// <param name="x">Data vector</param>
		/// <param name="N">New vector length</param>
		/// <returns>Zero-padded output</returns>
		private static double[] ZeroPad(double[] x, int N)
		{
			if (x != null && x.Length > 0) {
				if (x.Length >= N) {
					return x;
				} else {
					double[] output = new double[N];
					for (int i = 0; i < x.Length; ++i) {
						output[i] = x[i];
					}
					for (int i = x.Length; i < N; ++i) {
						output[i] = 0.0;
					}

					return output;
				}
			} else {
				double[] output = new double[N];
				for (int i = 0; i < N; ++i) {
					output[i] = 0.0;
				}

				return output;
			}
		}

		/// <summary>
		/// Truncate datat exceeding desired vector length
		/// </summary>
		/// <param name="x">Data vector</param>
		/// <param name="N">Desired vector length</param>
		/// <returns>Truncated output</returns>
		private static double[] Truncate(double[] x, int N)
		{
			if ((x != null) && (x.Length > N)) {
				double[] output = new double[N];

				for (int i = 0; i < N; ++i) {
					output[i] = x[i];
				}

				return output;
			} else
				return x;
		}

		/// <summary>
		/// Zero stuffing based on upsampling factor
		/// </summary>
		/// <param name="x">Data to be zero-stuffed</param>
		/// <param name="N">Upsampling factor</param>
		/// <returns>Zero-stuffed output</returns>
		private static double[] ZeroStuff(double[] x, int N)
		{
			if (x != null && x.Length > 0) {
				double[] output = new double[x.Length * N];

				int j = 0;
				for (int i = 0; i < output.Length; ++i) {
					if ((i % N) == 0) output[i] = x[j++];
					else output[i] = 0.0;
				}

				return output;
			} else
				return x;
		}

		/// <summary>
		/// Compute previous power of two of given value
		/// </summary>
		/// <param name="N">Number</param>
		/// <returns>Comparred integer</returns>
		private static int PreviousPowerOfTwo(int N)
		{
			int i = 0;
			while (Math.Pow(2.0, i) < N) {
				++i;
			}

			// Returns the exponent below the first power of two not smaller than N, e.g. 100 gives
			// 6 (64); an exact power such as 64 gives 5 (32).
			return i - 1;
		}

		/// <summary>
		/// Compute next power of two of given value
		/// </summary>
		/// <param name="N">Number</param>
		/// <returns>Comparred integer</returns>
		private static int NextPowerOfTwo(int N)
		{
			int i = 0;
			// Returns the exponent of the first power strictly above N, e.g. 64 gives 7.
			while (Math.Pow(2.0, i) <= N) {
				++i;
			}

			return i;
		}

		/// <summary>
		/// Check if given value is power of two
		/// </summary>
		/// <param name="N">Number</param>
		/// <returns>Comparred integer</returns>
		private static bool IsPowerOfTwo(int N)
		{
			int i = 0;
			while (Math.Pow(2.0, i) < N) {
				++i;
			}

			return ((int)Math.Pow(2.0, i) == N);
		}

		/// <summary>
		/// Complex coefficient computation
		/// </summary>
		/// <param name="n">N-Point</param>
		/// <returns>Corresponding complex conversion coefficient as n 
		///		approaches to infinity</returns>
		private static Complex W(double n)
		{
			// Yields e^(-2 pi j / n), the primitive n-th root of unity used as the transform
			// kernel.
			return Complex.EToPositivePhi(((-2 * Math.PI)) / n);
		}
		#endregion
	}
}
