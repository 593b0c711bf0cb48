using System.IO;
using System.Linq;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.Utilities;
using LECMAuxPlatform.Core.ViewModels;
using Xunit;

namespace LECMAuxKnockRTCDC.Tests
{
    public class PlatformRuleTests
    {
        [Fact]
        public void Statistics_KeepTheLatestCyclesPerCylinder()
        {
            var manager = new CylinderCombustionMetricStatisticsManager { NumberOfCyclesToAverage = 3 };
            var cylinder = new RTCDCCylinderCyclicRegionDataInterface(4);
            foreach (double p in new[] { 100.0, 10.0, 20.0, 30.0 })
            {
                cylinder.Model.PeakPressure.UpdateValue(p);
                manager.Update(cylinder);
            }

            var statistics = manager.GetStatistics(4, CombustionMetric.PeakPressure);
            Assert.Equal(new[] { 10.0, 20.0, 30.0 }, statistics.Values);
            Assert.Equal(20.0, statistics.Mean, 9);
            Assert.Equal(50.0, statistics.COV, 9);
            Assert.Equal(0, manager.GetStatistics(4, CombustionMetric.CA50).Count);

            manager.NumberOfCyclesToAverage = 1;
            Assert.Equal(1, manager.MaxCount);
        }

        [Fact]
        public void MonitorCharts_DeviationFromEngineMeanAndHistogramBins()
        {
            var options = new GenericChartOptionsViewModel();
            var manager = new CylinderCombustionMetricStatisticsManager();
            var deviation = new CylinderCombustionMetricDeviationChartViewModel(options, manager);
            foreach (var c in new[] { 1, 2 })
            {
                var cylinder = new RTCDCCylinderCyclicRegionDataInterface(c);
                cylinder.Model.IMEPNet.UpdateValue(c == 1 ? 9.0 : 11.0);
                manager.Update(cylinder);
                deviation.Update(c);
            }
            Assert.Equal(-1.0, deviation.Values[1], 9);
            Assert.Equal(1.0, deviation.Values[2], 9);

            double min, width;
            int[] bins = CylinderMetricHistogramChartViewModel.Histogram(new[] { 0.0, 1.0, 2.0, 3.0, 4.0 }, 2, out min, out width);
            Assert.Equal(new[] { 2, 3 }, bins);
            Assert.Equal(2.0, width, 9);
        }

        [Fact]
        public void Recorder_KeepsTheLatestRecordsUpToItsCapacity()
        {
            var recorder = new MonitorDataRecorderViewModel { Capacity = 2, State = DataRecorderState.Recording };
            for (int i = 1; i <= 3; i++)
            {
                var cylinder = new RTCDCCylinderCyclicRegionDataInterface(i);
                cylinder.Model.CycleNumber.UpdateValue(i);
                var record = new RTCDCCylinderCyclicRegionDataRecord();
                Assert.True(record.CopyDataFromInterface(cylinder));
                recorder.Append(record);
            }
            Assert.False(new RTCDCCylinderCyclicRegionDataRecord().CopyDataFromInterface(new RTCDCCylinderCyclicRegionDataInterface(9)));

            string csv = Path.GetTempFileName();
            recorder.ExportToDelimitedFile(csv, null, ",");
            string[] lines = File.ReadAllLines(csv);
            File.Delete(csv);
            Assert.Equal(2, recorder.Count);
            Assert.Equal("Timestamp,Cylinder,RTCDCCyl2CycleNumber,RTCDCCyl3CycleNumber", lines[0]);
            Assert.EndsWith(",3,NaN,3", lines[2]);
        }

        [Fact]
        public void Sequencer_StepsThroughTheCylinderSequenceAndStartsOver()
        {
            var sequencer = new SequencerRibbonViewModel { SequenceString = "1, 3;4 x 2" };
            var visited = Enumerable.Range(0, 5).Select(i => { sequencer.Next(); return sequencer.Current; }).ToArray();
            Assert.Equal(new[] { 1, 3, 4, 2, 1 }, visited);
        }

        [Fact]
        public void KnockSignal_SamplesLieAtCrankAnglesFromSpeedAndSamplingFrequency()
        {
            var chart = new KnockSignalVsSampleChartViewModel(new GenericChartOptionsViewModel(), new KnockWindowMetricsViewModel())
            {
                SamplingFrequencyHz = 100000,
                SpeedRPM = 6000.0
            };
            Assert.Equal(new[] { 10.0, 10.36, 10.72 }, chart.GetAxis(3, 10.0).Select(x => System.Math.Round(x, 9)));
            chart.SpeedRPM = null;
            Assert.Equal(new[] { 0.0, 1.0 }, chart.GetAxis(2, 10.0));
        }

        [Fact]
        public void Waveform_NewWaveformTakesNoiseOnItsZeroPressures()
        {
            var waveform = new PressureWaveform("New");
            waveform.SetCrankAngle(new[] { -1.0, 0.0, 1.0 });
            waveform.UpdateBar(1, 10.0, new PressureWaveformScaling { Gain = 2.0, Offset = 5.0 });
            Assert.Equal(new[] { 0.0, 10.0, 0.0 }, waveform.Bar);
            Assert.Equal(new[] { 5.0, 25.0, 5.0 }, waveform.ADC);
        }
    }
}
