using System;
using System.Linq;
using ObdaFen.Common.Analysis;
using Xunit;

namespace ObdaFenCommon.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void FftFindsTheToneOfASampledCosine()
        {
            // 8 Hz cosine of amplitude 3 sampled at 64 Hz: bin 8 of a 64-point FFT.
            var x = Enumerable.Range(0, 64).Select(n => 3 * Math.Cos(2 * Math.PI * 8 * n / 64.0)).ToArray();

            var transform = FourierTransform.Transform(x, 64.0, FourierAlgorithm.FFT64);
            var half = FourierTransform.Abs(transform, TransformScale.ZeroToPi).ToList();

            Assert.Equal(33, half.Count);
            // Bin 8 is the peak; bins are spaced by fs/N.
            var peak = half.OrderByDescending(p => p.Y).First();
            Assert.Equal(8.0, peak.X, 6);
            Assert.Equal(3.0, peak.Y, 6);
        }

        [Fact]
        public void LinearInterpolateFillsBetweenNeighbouringSamples()
        {
            double[] interpolated;

            Assert.True(FourierTransform.LinearInterpolate(new[] { 0.0, 3, 6 }, out interpolated, 3));
            Assert.Equal(new[] { 0.0, 1, 2, 3, 4, 5, 6, 7, 8 }, interpolated);
        }

        [Fact]
        public void ComplexExpLogAndPowAreTheComplexFunctions()
        {
            var minusOne = Complex.Exp(new Complex(0, Math.PI));
            Assert.Equal(-1.0, minusOne.Real, 9);
            Assert.Equal(0.0, minusOne.Imaginary, 9);

            var log = Complex.Log(new Complex(-1, 0));
            Assert.Equal(0.0, log.Real, 9);
            Assert.Equal(Math.PI, log.Imaginary, 9);

            var cube = Complex.Pow(new Complex(2, 0), new Complex(3, 0));
            Assert.Equal(8.0, cube.Real, 9);
            Assert.Equal(0.0, cube.Imaginary, 9);
        }

        [Fact]
        public void DftAndFftAgree()
        {
            var x = Enumerable.Range(0, 64).Select(n => Math.Sin(n * 0.3) + 0.5 * Math.Cos(n * 1.1)).ToArray();

            var dft = FourierTransform.Transform(x, 10.0, FourierAlgorithm.DFT);
            var fft = FourierTransform.Transform(x, 10.0, FourierAlgorithm.FFT64);

            for (int i = 0; i < 64; ++i)
            {
                Assert.Equal(dft[i].Key, fft[i].Key, 9);
                Assert.Equal(dft[i].Value.Real, fft[i].Value.Real, 6);
                Assert.Equal(dft[i].Value.Imaginary, fft[i].Value.Imaginary, 6);
            }
        }

        [Fact]
        public void TransformRejectsEmptyInputAndBadSamplingFrequency()
        {
            Assert.Throws<ArgumentNullException>(() => FourierTransform.Transform(new double[0], 1.0, FourierAlgorithm.DFT));
            Assert.Throws<ArgumentOutOfRangeException>(() => FourierTransform.Transform(new[] { 1.0 }, 0.0, FourierAlgorithm.DFT));
        }

        [Fact]
        public void LowAndHighPassFilters()
        {
            Assert.Equal(new[] { 0, 0.5, 0.75 }, Filters.LowPass(new[] { 0.0, 1, 1 }, 0.5f, FilterType.LOW_PASS_TAU));
            Assert.Equal(new[] { 2, 1, 0.5 }, Filters.LowPass(new[] { 2.0, 2, 2 }, 0.5f, FilterType.HIGH_PASS_TAU));
        }

        [Fact]
        public void FilterRejectsBadArguments()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Filters.LowPass(new[] { 1.0, 2 }, 1.5f, FilterType.LOW_PASS_TAU));
            Assert.Throws<ArgumentNullException>(() => Filters.LowPass(null, 0.5f, FilterType.LOW_PASS_TAU));
            Assert.Throws<ArgumentException>(() => Filters.LowPass(new[] { 1.0 }, 0.5f, FilterType.LOW_PASS_TAU));
        }
    }
}
