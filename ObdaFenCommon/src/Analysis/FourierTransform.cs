using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ObdaFen.Common.Analysis {
    /// <summary>
    /// Holds the range of units measurement types of computing a fourier transform.
    /// </summary>
    public enum FourierAlgorithm {
        /// <summary>
        /// Each FFT member's value is its transform length N, and the input is padded or truncated
        /// to it. DFT uses the input length as is.
        /// </summary>
        DFT = 0,
        FFT64 = 64,
        FFT128 = 128,
        FFT256 = 256,
        FFT512 = 512,
        FFT1024 = 1024,
        FFT2048 = 2048,
        FFT4096 = 4096,
        FFT8192 = 8192,
        FFT16384 = 16384,
        FFT32768 = 32768
    }

    /// <summary>
    /// Holds the range of the angle measurements of the fourier transform results.
    /// </summary>
    public enum Angle {
        Radians = 0,
        Degrees = 1
    }

    /// <summary>
    /// Holds the value range of the fourier transform results.
    /// </summary>
    public enum TransformScale {
        ZeroToTwoPi = 0,
        MinusPiToPi = 1,
        ZeroToPi = 2
    }

    /// <summary>
    /// Holds the types of windows available to by applied on the input of the fourier transform.
    /// </summary>
    public enum FourierWindow {
        Rectangular = 0,
        Hamming = 1,
        Hanning = 2
    }

    /// <summary>
    /// Various computations involving the discrete fourier transform in O(n^2) time and 
    /// the radix-2 algorithm of the fast fourier transform in O(nlogn).
    /// </summary>
    public abstract class FourierTransform {
        #region Fields
        /// <summary>
        /// Equal to Math.PI at double precision.
        /// </summary>
        public const double PI = 3.141592653589793; 
        #endregion

        /// <summary>
        /// Extracts the Fast Fourier Transform (FFT) length from the given algorithm.
        /// </summary>
        /// <param name="algorithm">The algorithm.</param>
        /// <returns>The FFT length of the valid algorithm or null for the discrete FT algorithm.</returns>
        public static int? GetFFTLength(FourierAlgorithm algorithm) {
            // Any value other than DFT is returned as its integer, including values cast from
            // integers outside this list.
            switch(algorithm) {
                case FourierAlgorithm.DFT:
                    return null; 
            }
            return (int)algorithm;
        }

        /// <summary>
        /// Computes the DFT/FFT on the given input data vector.
        /// </summary>
        /// <param name="x">The input signal.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="fsample">The sampling frequency of the input signal.</param>
        /// <param name="window">The type of windowization to perform before transforming.</param>
        /// <returns>A valid transform of the given input signal null otherwise.</returns>
        public static List<KeyValuePair<double, Complex>> Transform(
            IEnumerable<double> x, double fsample, FourierAlgorithm algorithm, FourierWindow window = FourierWindow.Rectangular) {
                // ToArray copies the sequence, so in-place windowing never reaches the caller's
                // data on this overload. A null sequence throws ArgumentNullException from ToArray
                // itself.
                return Transform(x.ToArray(), fsample, algorithm, window);
        }

        /// <summary>
        /// Computes the DFT/FFT on the given input data vector.
        /// </summary>
        /// <param name="x">The input signal.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="fsample">The sampling frequency of the input signal.</param>
        /// <param name="window">The type of windowization to perform before transforming.</param>
        /// <returns>A valid transform of the given input signal null otherwise.</returns>
        public static List<KeyValuePair<double, Complex>> Transform(
            double[] x, double fsample, FourierAlgorithm algorithm, FourierWindow window = FourierWindow.Rectangular) {
            // Null and empty input both throw ArgumentNullException, and this is checked before
            // the sampling frequency.
            if(x == null || x.Length == 0)
                throw new ArgumentNullException("Input data must not be empty!");
            if(fsample <= 0)
                throw new ArgumentOutOfRangeException("Sampling frequency must be greater than 0!"); 

            switch(algorithm) {
                case FourierAlgorithm.DFT: return DFT(x, fsample, window);
            }
            // For example, 100 samples with FFT128 gain 28 trailing zeros, while 200 samples keep
            // only the first 128.
            return FFT(x, (int)algorithm, fsample, window);
        }

        /// <summary>
        /// Computes the DFT/FFT on the given input data vector.
        /// </summary>
        /// <param name="x">The input signal.</param>
        /// <param name="L">The interpolation factor.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="fsample">The sampling frequency of the input signal.</param>
        /// <returns>A valid transform of the given input signal null otherwise.</returns>
        public static List<KeyValuePair<double, Complex>> Transform(
            double[] x, double fsample, int L, FourierAlgorithm algorithm) {
            if(x == null || x.Length == 0)
                throw new ArgumentNullException("Input data must not be empty!");
            if(fsample <= 0)
                throw new ArgumentOutOfRangeException("Sampling frequency must be greater than 0!"); 
            if(L <= 0)
                throw new ArgumentOutOfRangeException("Upsampling factor must be greater than 0!");
            // This overload never applies a window, whatever L is.
            if(L == 1) {
                switch(algorithm) {
                    case FourierAlgorithm.DFT: return DFT(x, fsample, FourierWindow.Rectangular);
                }
                return FFT(x, (int)algorithm, fsample, FourierWindow.Rectangular);
            } else { 
                // L − 1 zeros follow each sample, so 100 samples with L = 3 become 300.
                x = ZeroStuff(x, L);
                // With an FFT, a stuffed length that is not a power of two (always so for an odd L)
                // is cut to a power of two below it: 300 becomes 256. An exact power of two is kept.
                if(algorithm != FourierAlgorithm.DFT && !IsPowerOfTwo(x.Length)) 
                    x = Truncate(x, (int)Math.Pow(2, PreviousPowerOfTwo(x.Length))); 
                switch(algorithm) {
                    // The smoothing factor is 0.5/L (0.25 for L = 2), and the sampling frequency
                    // is multiplied by L to match the stuffed data.
                    case FourierAlgorithm.DFT: return DFT(Filters.LowPass(x, 0.5f/L, FilterType.LOW_PASS_TAU), fsample*L, 
                        FourierWindow.Rectangular);
                }
                // The FFT length is taken from the stuffed data, not from the algorithm value, so
                // no further padding or truncation happens.
                return FFT(Filters.LowPass(x, 0.5f/L, FilterType.LOW_PASS_TAU), x.Length, 
                    fsample*L, FourierWindow.Rectangular);
            }
        }

        /// <summary>
        /// Calculates the absolute value of FT result.
        /// </summary>
        /// <param name="transform">The FT result.</param>
        /// <param name="scale">The desired value range of the resutls.</param>
        /// <param name="scaleFactor">The transform scaling factor.</param>
        /// <param name="window">The FT window option.</param>
        /// <returns>A valid result if valid arguments are passed in.</returns>
        public static IEnumerable<Point> Abs (
            IEnumerable<KeyValuePair<double, Complex>> transform, 
            TransformScale scale, double scaleFactor = 2.0, FourierWindow window = FourierWindow.Rectangular) {
            // The sequence is enumerated many times through Count and ElementAt, so pass a list. A
            // lazy sequence is re-evaluated on each call, and ElementAt walks it from the start.
            if(transform == null || transform.Count() == 0)
                throw new ArgumentNullException("Transform values must not be null or empty!");

            // Dividing by the window's gain keeps peak heights comparable across windows: the
            // default 2 becomes about 3.70 for Hamming and 4 for Hanning. With the rectangular
            // default, a cosine of amplitude A on a bin has magnitude A·N/2, so it plots as
            // 2·(A·N/2)/N = A.
            scaleFactor /= GetWindowEnergyCorrectionFactor(window);
            switch(scale) {
                case TransformScale.ZeroToTwoPi:
                    var zeroTwoPiResult = new List<Point>(transform.Count());
                    foreach(var value in transform) 
                        zeroTwoPiResult.Add(new Point(value.Key, (scaleFactor * value.Value.Magnitude) / transform.Count()));
                    return zeroTwoPiResult;

                // The full list is built in input order, then HalfShift moves the upper half in
                // front.
                case TransformScale.MinusPiToPi: 
                    var minustwoPiResult = new List<Point>(transform.Count());
                    foreach(var value in transform)
                        minustwoPiResult.Add(new Point(value.Key, (scaleFactor * value.Value.Magnitude) / transform.Count()));
                    return HalfShift(minustwoPiResult);
            }

            // Half FT
            var halfTransform = new List<Point>((transform.Count()/2)+1);
            // Any scale not handled above keeps bins 0 to Count/2 inclusive: 8 bins give 5 points,
            // the last being the Nyquist bin.
            for(int i = 0; i <= transform.Count()/2; ++i) 
                halfTransform.Add(new Point(transform.ElementAt(i).Key, (scaleFactor * transform.ElementAt(i).Value.Magnitude) / transform.Count()));
            return halfTransform;
        }

        /// <summary>
        /// Calculates the phase (angle) of the FT results.
        /// </summary>
        /// <param name="transform">The FT results.</param>
        /// <param name="scale">The transform scale.</param>
        /// <param name="angle">The angle type.</param>
        /// <returns>A valid phase angle result if valid arguments are passed in.</returns>
        public static IEnumerable<Point> Phase (
            IEnumerable<KeyValuePair<double, Complex>> transform, 
            TransformScale scale, Angle angle) {
            // Phases are raw Atan2 angles, unaffected by any scale factor or window, and stay
            // within [-π, π] or [-180, 180].
            if(transform == null || transform.Count() == 0) 
                throw new ArgumentNullException("Transform values must not be null or empty!");

            switch(scale) {
                case TransformScale.ZeroToTwoPi:
                    var zeroTwoPiResult = new List<Point>(transform.Count());
                    if(angle == Angle.Radians) {
                        foreach(var value in transform)
                            zeroTwoPiResult.Add(new Point(value.Key, value.Value.Phase));
                    } else {
                        foreach(var value in transform) 
                            zeroTwoPiResult.Add(new Point(value.Key, value.Value.Degrees));
                    }
                    return zeroTwoPiResult;

                case TransformScale.MinusPiToPi: 
                    var minustwoPiResult = new List<Point>(transform.Count());

                    // As radians
                    if(angle == Angle.Radians) {
                        foreach(var value in transform)
                            minustwoPiResult.Add(new Point(value.Key, value.Value.Phase));
                    } else {
                        foreach(var value in transform) 
                            minustwoPiResult.Add(new Point(value.Key, value.Value.Degrees));
                    }
                    return HalfShift(minustwoPiResult);
            }

            // Half FT
            var halfTransform = new List<Point>((transform.Count()/2)+1);
            if(angle == Angle.Radians) {
                for(int i = 0; i <= transform.Count()/2; ++i) 
                    halfTransform.Add(new Point(transform.ElementAt(i).Key, transform.ElementAt(i).Value.Phase));
            } else {
                 for(int i = 0; i <= transform.Count()/2; ++i) 
                    halfTransform.Add(new Point(transform.ElementAt(i).Key, transform.ElementAt(i).Value.Degrees));
            }
            return halfTransform;
        }

        /// <summary>
        /// Calculates the real part the transform results.
        /// </summary>
        /// <param name="transform">The FT result.</param>
        /// <returns>A valid transform result containing only the real values of the given FT result.</returns>
        public static IEnumerable<Point> Real(List<KeyValuePair<double, Complex>> transform) {
            // Returns the raw real parts in input order, with no scaling or window correction.
            if(transform == null || transform.Count == 0)
                throw new ArgumentNullException("Transform values must not be null or empty!");

            var result = new List<Point>(transform.Count);
            foreach(var value in transform)
                result.Add(new Point(value.Key, value.Value.Real));
            return result;
        }

        /// <summary>
        /// Calculates the imaginary part the transform results.
        /// </summary>
        /// <param name="transform">The discrete FT.</param>
        /// <returns>A valid transform result containing only the imaginary values of the given FT result.</returns>
        public static IEnumerable<Point> Imag(List<KeyValuePair<double, Complex>> transform) {
            // Returns the raw imaginary parts in input order, with no scaling.
            if(transform == null || transform.Count == 0)
                throw new ArgumentNullException("Transform values must not be null or empty!");

            var result = new List<Point>(transform.Count);
            foreach(var value in transform)
                result.Add(new Point(value.Key, value.Value.Imaginary));
            return result;
        }


        /// <summary>
        /// Performs the half shift phase procedure.
        /// </summary>
        /// <param name="freqValues">The FT result.</param>
        /// <returns>A valid transform results with the two half-shift complement methods applied.</returns>
        public static IEnumerable<Point> HalfShift(List<Point> freqValues) {
            // Output starts at the middle index and wraps with modulo. So 4 points at X 0, 1, 2, 3
            // become X −2, −1, 0, 1, with Y taken from indices 2, 3, 0, 1. The X spacing comes
            // from the first two points, so at least two are needed.
            var results = new List<Point>(freqValues.Count); 
            int start, end;

            // The length of the data buffer
            if(freqValues.Count % 2 == 0) {
                start = freqValues.Count/2;
                end = freqValues.Count + freqValues.Count/2;
            } else {
                start = freqValues.Count/2 + 1;
                end = freqValues.Count + freqValues.Count/2 + 1;
            }

            double halfLength = freqValues[freqValues.Count/2].X;
            double step = freqValues[1].X - freqValues[0].X;
            double current = -halfLength;
            for(int i = start; i < end; ++i) {
                results.Add(new Point(current, freqValues[i%freqValues.Count].Y));
                current += step; 
            }
            return results;
        }

        /// <summary>
        /// Linearly interpolates the values of the given input array.
        /// </summary>
        /// <param name="x">The input data vector to interpolate.</param>
        /// <param name="interpolated">The interpolated output.</param>
        /// <param name="N">The interpolation factor.</param>
        /// <returns>True if valid arguments are provided, false otherwise.</returns>
        public static bool LinearInterpolate(double[] x, out double[] interpolated, int N) {
            try {
                if(N <= 0) 
                    throw new ArgumentOutOfRangeException("Interpolation factor must be greater than 1!");
                if(x == null || x.Length == 0) 
                    throw new ArgumentException("Input array must not be null or empty!");

                interpolated = new double[x.Length*N];
                double start, next, step;
                int counter = 0;
                int delay = N-1;
               
                for(int i = N;  i < interpolated.Length; i += N) {
                    start = x[counter];
                    next = x[++counter];
                    interpolated[i-N] = start;
                    interpolated[i] = next;

                    step = (next-start)/N;
                    for(int j = i-N+1; j < i; ++j) 
                        interpolated[j] = start = start + step;
                }

                // Now fill the ends with reverse interpolation
                start = x[x.Length-2];
                next = x[x.Length-1];
                step = (next - start)/N;
                for(int i = interpolated.Length-N+1; i < interpolated.Length; ++i) 
                    interpolated[i] = next = next + step; 
                return true;
            } catch(Exception ex) {
                // Any exception ends here, including those from the argument checks. The caller
                // gets false, and interpolated refers to the same array as x.
                Debug.Print(ex.Message);
                interpolated = x;
                return false;
            }
        }
    
        /// <summary>
        /// Differentiates the values of the given input data vector.
        /// </summary>
        /// <param name="x">The input data vector to differentiate.</param>
        /// <param name="diff">The differentiated values.</param>
        /// <returns>True if valid arguments are given, false otherwise.</returns>
        public static bool Differentiate(double[] x, ref double[] diff) {
            try {
                // diff must already be allocated with at least x.Length − 1 entries, and on any
                // failure it is set to null. x = [1, 4, 9] gives [3, 5]; entries past index
                // x.Length − 2 are left unchanged.
                if(x == null || diff == null || x.Length <= 1 || diff.Length < x.Length-1) {
                    diff = null;
                    return false;
                }
                for(int i = 1; i < x.Length; ++i)
                    diff[i-1] = x[i]-x[i-1];
                return true;         
            } catch {
                diff = null;
                return false;
            }
        }

        #region Helper Methods
        /// <summary>
        /// Calculates the Discrete Fourier Transform (DFT) of the input signal.
        /// </summary>
        /// <param name="x">The input signal.</param>
        /// <param name="fsample">The sampling frequency of the input signal.</param>
        /// <param name="window">The input signal windowing function.</param>
        /// <returns>The DFT of the input signal.</returns>
        private static List<KeyValuePair<double, Complex>> DFT(double[] x, double fsample, FourierWindow window = FourierWindow.Rectangular) {
            int N = x.Length; 
            var result = new List<KeyValuePair<double, Complex>>(N);
            Complex wN, sum;
            double step = fsample/(double)N;
           
            // Window scales the array in place, so the array passed to Transform is itself
            // modified.
            if(window != FourierWindow.Rectangular)
                Window(ref x, window);

            for(var k = 0; k < N; ++k) {
                sum = Complex.ZERO;
                // wN = W(N)^k, and the inner power gives W(N)^(k·j) = e^(−2πi·kj/N); for N = 4 and
                // k = 1, wN is about −i. Every term calls the polar Pow, so the work is O(N²).
                wN = Complex.Pow(W(N), k);
                for(var j = 0; j < N; ++j) 
                    sum += new Complex(x[j]) * Complex.Pow(wN, j);
                result.Add(new KeyValuePair<double, Complex>(step*k, sum));
            }
            return result;
        }

        /// <summary>
        /// Calculates the Fast Fourier Transform (FFT) of the input data.
        /// </summary>
        /// <remarks>This method uses the DFT symmetry theorem along with a decimation-in-time
        /// approach in order to calculate the FFT faster than the regular DFT method.</remarks>
        /// <param name="x">The input data.</param>
        /// <param name="N">The N-pt FFT divider.</param>
        /// <param name="fsample">The sampling frequency of the input data.</param>
        /// <param name="window">The input windowing function.</param>
        /// <returns>A valid N-pt Fast Fourier Transform (FT).</returns>
        private static List<KeyValuePair<double, Complex>> FFT(double[] x, int N, double fsample, FourierWindow window = FourierWindow.Rectangular) {   
            // N comes from the algorithm value: longer input is cut, and shorter input is padded
            // with zeros.
            if(x.Length > N) {
                x = Truncate(x, N);
            } else if(x.Length < N) { 
                x = ZeroPad(x, N);
            }

            // When the length already equals N, no copy is made above, so windowing scales the
            // caller's array in place.
            if(window != FourierWindow.Rectangular)
                Window(ref x, window);

            var result = new List<KeyValuePair<double, Complex>>(N);
            Complex[] fftResult = FFT(Complex.ToComplex(x), N); 
            double step = fsample/(double)N;
            int count = 0;
            foreach(var r in fftResult) 
                result.Add(new KeyValuePair<double, Complex>(step*count++, r));
            return result;
        }

        /// <summary>
        /// Calculates the Fast Fourier Transform (FFT) using the DFT symmetry property.
        /// </summary>
        /// <param name="x">The input sample values.</param>
        /// <param name="N">The FFT decimation length.</param>
        /// <returns>A valid N-pt FFT of the input data.</returns>
        private static Complex[] FFT(Complex[] x, int N) {
            // This is a recursive radix-2 decimation in time. It expects N to be a power of two
            // and x to hold at least N entries.
            var result = new Complex[N];
           
            // Return the DFT of the input data of length 1
            if(N == 1) {
                result[0] = x[0];
                return result;
            }

            Complex[] a = new Complex[N/2];
            Complex[] b = new Complex[N/2];
            
            // Decimate-in-Time recursion method
            for(int i = 0; i < N/2; ++i) {
                // Even-indexed samples feed a, and odd-indexed samples feed b.
                a[i] = x[2*i];
                b[i] = x[2*i+1];
            }
             
            // Both half transforms must be complete before the twiddle loop below scales B in
            // place.
            Complex[] A = FFT(a, N/2);
            Complex[] B = FFT(b, N/2);
            
            // Twiddle factors
            for(int k = 0; k < N/2; ++k)
                B[k] = (W(N) ^ k) * B[k];

            // DFT symmetry properties
            for(int k = 0; k < N/2; ++k) {
                // B already carries W(N)^k, and W^(k+N/2) = −W^k, so X[k] = A + B and X[k + N/2] =
                // A − B. For x = [1, 2], A = 1 and B = 2 give [3, −1].
                result[k] = A[k] + B[k];
                result[k+N/2] = A[k] - B[k];
            }
            return result;
        }

        /// <summary>
        /// Performs FT zero-padding of the input data for length optimization purposes.
        /// </summary>
        /// <param name="x">The input data to zero-pad.</param>
        /// <param name="N">The length of the zero-pad extention.</param>
        /// <returns>The zero-padded result.</returns>
        private static double[] ZeroPad(double[] x, int N) {
            // Null or empty input gives N zeros. Input of length N or more is returned as the same
            // array.
            if(x == null || x.Length == 0) {
                var zero = new double[N];
                for(int i = 0; i < N; ++i) 
                    zero[i] = 0;
                return zero;
            } else if(x.Length >= N) return x;

            var result = new double[N]; 
            for(int i = 0; i < x.Length; ++i)
                result[i] = x[i]; 
            for(int i = x.Length; i < N; ++i) 
                result[i] = 0;
            return result;
        }

        /// <summary>
        /// Discards any input data elements whose indeces are greater than the given length N.
        /// </summary>
        /// <param name="x">The data to be truncated.</param>
        /// <param name="N">The final length.</param>
        /// <returns>The truncated output.</returns>
        private static double[] Truncate(double[] x , int N) {
            // Input that is already short enough is returned as the same array, not a copy.
            if(x == null || x.Length <= N) return x;
            var result = new double[N];
            for(int i = 0; i < N; ++i) 
                result[i] = x[i];
            return result;
        }

        /// <summary>
        /// Horizontally extends the duration of the given signal by a factor of N.
        /// </summary>
        /// <param name="x">The input signal.</param>
        /// <param name="N">The N-pt extension factor</param>
        /// <returns>The zero-stuffed output</returns>
        private static double[] ZeroStuff(double[] x, int N) {
            // Each sample is followed by N − 1 zeros: [1, 2] with N = 3 gives [1, 0, 0, 2, 0, 0].
            // Null or empty input is returned as is.
            if(x == null || x.Length == 0) return x; 
            var result = new double[x.Length*N];
            int j = 0;
            for(int i = 0; i < result.Length; ++i) {
                if(i%N == 0) 
                    result[i] = x[j++];
                else result[i] = 0;
            }
            return result;
        }

        /// <summary>
        /// Calculates the power to which the value of 2 must be raised to in order the result to be equal to N,
        /// minus one.
        /// </summary>
        /// <param name="N">The value under consideration.</param>
        /// <returns>The (power - 1).</returns>
        private static int PreviousPowerOfTwo(int N) {
            // Finds the smallest i with 2^i ≥ N and returns i − 1: N = 300 gives 8, N = 256 gives
            // 7, and N = 1 gives −1.
            int i = 0;
            while(Math.Pow(2, i) < N) ++i;
            return i-1;
        }

        /// <summary>
        /// Calculates the power to which the value of 2 must be raised to in order the result to be greater than N.
        /// </summary>
        /// <param name="N">The value under consideration.</param>
        /// <returns>The power.</returns>
        private static int NextPowerOfTwo(int N) {
            // Returns the smallest i with 2^i > N: N = 256 gives 9, and N = 0 gives 0.
            int i = 0;
            while(Math.Pow(2, i) <= N) ++i;
            return i;
        }

        /// <summary>
        /// Determines whether the specified number is a power of two.
        /// </summary>
        /// <param name="N">The number to test.</param>
        /// <returns>True if power of two, false otherwise.</returns>
        private static bool IsPowerOfTwo(int N) {
            // N = 1 counts as a power of two; zero and negative values give false.
            int i = 0;
            while(Math.Pow(2, i) < N) ++i;
            return (int)Math.Pow(2, i) == N;     
        }

        /// <summary>
        /// Computes the WN value for the DFT/FFT computation.
        /// </summary>
        /// <param name="n">The nth root of unity for the DFT/FFT computation.</param>
        /// <returns>The WN twiddle value for the DFT/FFT computation.</returns>
        private static Complex W(double n) {
            // e^(−2πi/n), the n-th root of unity used as the twiddle base; n = 4 gives about −i.
            return Complex.EToPositivePhi((-2*FourierTransform.PI)/n);
        }

        /// <summary>
        /// Windows the input data according to the windowing function.
        /// </summary>
        /// <param name="x">The input data vector.</param>
        /// <param name="window">The type of window to use.</param>
        private static void Window(ref double[] x, FourierWindow window) {
            // This is the cosine window α − β·cos(2πi/(L − 1)). Hamming uses 0.54/0.46 and falls
            // to 0.08 at both ends; Hanning uses 0.5/0.5 and falls to 0. A value not listed keeps
            // the 0.5/0.5 weights.
            double alpha = 0.5;
            double beta = alpha;
            switch(window) {
            case FourierWindow.Rectangular:
                return;
            case FourierWindow.Hamming:
                alpha = 0.54;
                beta = 0.46;
                break;
            case FourierWindow.Hanning:
                alpha = beta = 0.5;
                break;
            }

            int length = x.Length;
            double step = (2 * FourierTransform.PI)/(length-1);
            for(int i = 0; i < length; ++i)
                x[i] *= alpha - beta*Math.Cos(step*i);
        }

        /// <summary>
        /// Gets the window energy correction factor for the resultant FT energy equals to the original signal energy.
        /// </summary>
        /// <param name="window">The desired windowing function.</param>
        /// <returns>The corrected constant according to the applied window</returns>
        private static double GetWindowEnergyCorrectionFactor(FourierWindow window) {
            // Returns each window's α weight, roughly its mean gain; Abs divides the scale factor
            // by it. Rectangular and unlisted windows give 1.
            switch(window) {
                case FourierWindow.Hamming:
                    return 0.54;
                case FourierWindow.Hanning:
                    return 0.5;
            }
            return 1.0;
        }
        #endregion
    }
}
