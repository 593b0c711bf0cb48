using System;
using System.Linq;
using ObdaFen.Core.Analysis.Frequency;
using ObdaFen.Core.Utility;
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
                Assert.Equal(8, peak.X, 6);  // bin 8; bins are fsample / N apart
                Assert.Equal(3, peak.Y, 6);
                Assert.All(spectrum.Where(p => p.X != peak.X), p => Assert.True(p.Y < 1e-9));
            }
        }

        [Fact]
        public void OddLengthAndUpsampledSpectraKeepTheirFrequencies()
        {
            // 5 samples of a constant at 5 Hz: the centred spectrum has its only peak at 0 Hz.
            var centred = FourierTransform.Abs(FourierTransform.Transform(new double[] { 2, 2, 2, 2, 2 }, 5, FourierAlgorithm.DFT), TransformScale.MINUSPI_TO_PI);
            Assert.Equal(new[] { -2.0, -1, 0, 1, 2 }, centred.Select(p => Math.Round(p.X, 6)));
            Assert.Equal(0, centred.OrderByDescending(p => p.Y).First().X, 6);

            // 48 samples at 64 Hz of an 8 Hz sine, upsampled by 2: 96 stuffed samples become a
            // 64-point FFT at 128 Hz, and the peak stays at 8 Hz.
            var x = Enumerable.Range(0, 48).Select(n => Math.Sin(2 * Math.PI * 8 * n / 64.0)).ToArray();
            var spectrum = FourierTransform.Abs(FourierTransform.Transform(x, 64, 2, FourierAlgorithm.FFT_64), TransformScale.ZERO_TO_PI);
            Assert.Equal(33, spectrum.Count);
            Assert.Equal(8, spectrum.OrderByDescending(p => p.Y).First().X, 6);
        }

        [Fact]
        public void EmptySignalOrZeroRateIsRejected()
        {
            Assert.Throws<ArgumentNullException>(() => FourierTransform.Transform(new double[0], 64, FourierAlgorithm.DFT));
            Assert.Throws<ArgumentOutOfRangeException>(() => FourierTransform.Transform(new double[] { 1, 2 }, 0, FourierAlgorithm.DFT));
        }

        [Fact]
        public void ASaturatedSampleBufferKeepsItsFirstValuesAndSignalsFullOnce()
        {
            var buffer = new DualBuffer<int>(2, DualBufferOverflowAction.SATURATE);
            int fullEvents = 0;
            buffer.BufferFullEvent += size => fullEvents++;
            buffer.AddValue(1);
            buffer.AddValue(2);
            buffer.AddValue(3);

            int[] values;
            int start, end;
            Assert.True(buffer.RequestValues(out values, out start, out end));
            Assert.Equal(new[] { 1, 2 }, values.Skip(start).Take(end - start + 1));
            Assert.Equal(1, fullEvents);
        }

        [Fact]
        public void ACircularSampleBufferFilledTwiceHandsBackItsWholeArray()
        {
            var buffer = new DualBuffer<int>(2, DualBufferOverflowAction.CIRCULAR);
            foreach (int value in new[] { 1, 2, 3, 4 })
                buffer.AddValue(value);

            int[] values;
            int start, end;
            Assert.True(buffer.RequestValues(out values, out start, out end));
            Assert.Equal(new[] { 3, 4 }, new[] { values[start], values[end] });
        }

        [Fact]
        public void ACircularSampleBufferHandsBackASingleValue()
        {
            var buffer = new DualBuffer<int>(4, DualBufferOverflowAction.CIRCULAR);
            buffer.AddValue(7);

            int[] values;
            int start, end;
            Assert.True(buffer.RequestValues(out values, out start, out end));
            Assert.Equal(new[] { 7 }, values.Skip(start).Take(end - start + 1));
        }
    }
}
