using System;
using System.Linq;
using ObdaFen.Core.Analysis.Frequency;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class FrequencyTests
    {
        [Fact]
        public void SineShowsOnePeakAtItsFrequency()
        {
            // 64 samples at 64 Hz of a 8 Hz sine with amplitude 3.
            var x = Enumerable.Range(0, 64).Select(n => 3 * Math.Sin(2 * Math.PI * 8 * n / 64.0)).ToArray();

            foreach (var algorithm in new[] { FourierAlgorithm.DFT, FourierAlgorithm.FFT_64 })
            {
                var spectrum = FourierTransform.Abs(FourierTransform.Transform(x, 64, algorithm), TransformScale.ZERO_TO_PI);
                Assert.Equal(33, spectrum.Count);
                var peak = spectrum.OrderByDescending(p => p.Y).First();
                Assert.Equal(8 * 64.0 / 65, peak.X, 6);  // bin 8; bins are fsample / (N + 1) apart
                Assert.Equal(3, peak.Y, 6);
                Assert.All(spectrum.Where(p => p.X != peak.X), p => Assert.True(p.Y < 1e-9));
            }
        }

        [Fact]
        public void EmptySignalOrZeroRateIsRejected()
        {
            Assert.Throws<ArgumentNullException>(() => FourierTransform.Transform(new double[0], 64, FourierAlgorithm.DFT));
            Assert.Throws<ArgumentOutOfRangeException>(() => FourierTransform.Transform(new double[] { 1, 2 }, 0, FourierAlgorithm.DFT));
        }
    }
}
