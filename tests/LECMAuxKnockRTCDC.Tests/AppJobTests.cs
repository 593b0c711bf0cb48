using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LECMAuxKnockRTCDC.Models;
using LECMAuxKnockRTCDC.ViewModels;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.ViewModels;
using ObdaFen.Protocols.Xcp;
using Xunit;

namespace LECMAuxKnockRTCDC.Tests
{
    /// <summary>Each test gets its own cache root: the cache lives under the user's local application data.</summary>
    public abstract class CacheTestBase : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "lecmaux-tests-" + Guid.NewGuid().ToString("N"));

        protected CacheTestBase()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Root);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch { }
        }

        protected static void Feed(RTCDCCylinderCyclicRegionDataInterface region, int cycle, double peakPressure)
        {
            region.Model.CycleNumber.UpdateValue(cycle);
            region.Model.PeakPressure.UpdateValue(peakPressure);
            region.Model.PressureSensorStatus.UpdateValue(new ObdaFen.Protocols.Xcp.XCPEnumeratedValue(0, "OK"));
            region.RaiseNewDataAvailable();
        }
    }

    public class AppJobTests : CacheTestBase
    {
        [Fact]
        public void AppCache_KeepsOneDatabaseAndShipsTheBuiltInViews()
        {
            var cache = new AppCacheManagerViewModel(true);
            string first = Path.Combine(Root, "first.a2ls"), second = Path.Combine(Root, "second.a2ls");
            File.WriteAllText(first, "1");
            File.WriteAllText(second, "2");

            cache.CacheDatabaseCommand.Execute(first);
            cache.CacheDatabaseCommand.Execute(second);

            Assert.StartsWith(Root, cache.AppCacheDirectory);
            Assert.Equal("second.a2ls", Path.GetFileName(cache.CachedDatabaseFile));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(cache.CachedDatabaseFile)));
            Assert.False(new AppCacheManagerViewModel(false).CacheDatabaseCommand.CanExecute(first));
            Assert.Contains(cache.OverviewUserViews, x => x.Name == "High Engine Load" && x.IsReadOnly);
            Assert.Equal(4, cache.MonitorUserViews.Count());
        }

        [Fact]
        public void Overview_BuiltInViewSetsLayoutAndCharts()
        {
            var cache = new AppCacheManagerViewModel(true);
            var overview = new OverviewViewModel(new LECMAuxCANConnectionViewModel(), cache);

            overview.SetViewCommand.Execute(cache.OverviewUserViews.First(x => x.Name == "High Engine Load"));

            Assert.Equal(OverviewWindowLayout.TwoByTwo, overview.WindowLayout);
            Assert.Same(overview.PressureTraceViewModel, overview.Chart1DataContext);
            Assert.Same(overview.KnockFFTVsFrequencyChartViewModel, overview.Chart4DataContext);
            Assert.True(overview.IsAnyRTCDCChartVisible && overview.IsAnyKnockChartVisible);
            Assert.Equal("High Engine Load", overview.GetLastSelectedUserViewName());
        }

        [Fact]
        public void Monitor_CylinderCyclesFillChartsTablesAndRecorder()
        {
            var aux = new LECMAuxCANConnectionViewModel();
            var monitor = new MonitorViewModel(aux, new AppCacheManagerViewModel(true));
            var bars = monitor.CylinderCombustionMetricBarChartViewModels[0];
            monitor.SelectChart1Command.Execute(bars);
            monitor.SelectChart2Command.Execute(monitor.CylinderHealthStatusTableViewModel);
            monitor.Recorder.State = DataRecorderState.Recording;
            var cylinder2 = aux.RTCDCCylinderCyclicDataInterfaces.ElementAt(1);
            string changed = null;
            monitor.CylinderHealthStatusTableViewModel.PropertyChanged += (s, e) => changed = e.PropertyName;

            Feed(cylinder2, 1, 50.0);
            Feed(cylinder2, 2, 60.0);

            Assert.Equal(55.0, bars.Values[2], 6);
            Assert.Equal("OK", monitor.CylinderHealthStatusTableViewModel.SensorStatus[2]);
            Assert.Equal("SensorStatus", changed);
            Assert.Equal(2, monitor.Recorder.Count);
            Assert.Equal(2, monitor.RTCDCMaxUpdateCount);
        }

        [Fact]
        public void MonitorView_SavedByNameRestoresItsLayoutAndCharts()
        {
            var cache = new AppCacheManagerViewModel(true);
            var monitor = new MonitorViewModel(new LECMAuxCANConnectionViewModel(), cache);
            monitor.SetWindowLayoutCommand.Execute(MonitorWindowLayout.OneByTwo);
            monitor.SelectChart2Command.Execute(monitor.CylinderKnockMetricLineChartViewModels[0]);
            monitor.RTCDCNumberOfCyclesToAverage = 25;

            Assert.False(monitor.SaveCurrentViewCommand.CanExecute("Health Status"));
            monitor.SaveCurrentViewCommand.Execute("Mine");

            var restarted = new AppCacheManagerViewModel(true);
            var other = new MonitorViewModel(new LECMAuxCANConnectionViewModel(), restarted);
            other.SetViewCommand.Execute(restarted.MonitorUserViews.Single(x => x.Name == "Mine"));

            Assert.Equal(MonitorWindowLayout.OneByTwo, other.WindowLayout);
            Assert.Null(other.Chart1DataContext);
            Assert.Same(other.CylinderKnockMetricLineChartViewModels[1], other.Chart2DataContext);
            Assert.Equal(25, other.RTCDCNumberOfCyclesToAverage);
        }

        [Fact]
        public void OverviewView_SavedByNameRestoresTheTrendMetrics()
        {
            var cache = new AppCacheManagerViewModel(true);
            var overview = new OverviewViewModel(new LECMAuxCANConnectionViewModel(), cache);
            overview.SelectChart2Command.Execute(overview.CombustionMetricsTrendChartViewModels[1]);
            overview.CombustionMetricsTrendChartViewModels[1].SelectedMetrics.Add("CA50");
            overview.SaveCurrentViewCommand.Execute("Mine");

            var restarted = new AppCacheManagerViewModel(true);
            var other = new OverviewViewModel(new LECMAuxCANConnectionViewModel(), restarted);
            other.SetViewCommand.Execute(restarted.OverviewUserViews.Single(x => x.Name == "Mine"));

            Assert.Same(other.CombustionMetricsTrendChartViewModels[1], other.Chart2DataContext);
            Assert.Equal(new[] { "CA50" }, other.CombustionMetricsTrendChartViewModels[1].SelectedMetrics);
        }

        [Fact]
        public void ViewSavedAgainByNameRestoresTheChartsOfItsLastSave()
        {
            var cache = new AppCacheManagerViewModel(true);
            var monitor = new MonitorViewModel(new LECMAuxCANConnectionViewModel(), cache);
            monitor.SelectChart1Command.Execute(monitor.CylinderKnockMetricLineChartViewModels[0]);
            monitor.SaveCurrentViewCommand.Execute("Mine");
            monitor.SelectChart1Command.Execute(null);
            monitor.SaveCurrentViewCommand.Execute("Mine");
            var overview = new OverviewViewModel(new LECMAuxCANConnectionViewModel(), cache);
            overview.SelectChart2Command.Execute(overview.CombustionMetricsTrendChartViewModels[1]);
            overview.SaveCurrentViewCommand.Execute("Mine");
            overview.SelectChart2Command.Execute(null);
            overview.SaveCurrentViewCommand.Execute("Mine");

            var restarted = new AppCacheManagerViewModel(true);
            var otherMonitor = new MonitorViewModel(new LECMAuxCANConnectionViewModel(), restarted);
            otherMonitor.SetViewCommand.Execute(restarted.MonitorUserViews.Single(x => x.Name == "Mine"));
            var otherOverview = new OverviewViewModel(new LECMAuxCANConnectionViewModel(), restarted);
            otherOverview.SetViewCommand.Execute(restarted.OverviewUserViews.Single(x => x.Name == "Mine"));

            Assert.Null(otherMonitor.Chart1DataContext);
            Assert.Null(otherOverview.Chart2DataContext);
        }

        /// <summary>The control's memory through the bound variable's own converter, as the upload reads it.</summary>
        private static void Upload(LECMAuxPlatform.Core.Interfaces.IDataItem item, byte[] memory)
        {
            item.UpdateValue(item.Variable.Converter.ConvertFromMemory(memory, 0, true));
        }

        [Fact]
        public void Records_OverviewEventExportedToMatReloadsAsDemoWaveformAndUserWaveformsPersist()
        {
            var aux = new LECMAuxCANConnectionViewModel();
            var rtcdc = aux.Model.RTCDCDataInterface.Model;
            var device = new ASAPDevice("LECMAux", "");
            foreach (var item in rtcdc.GetDataItems())
                device.Measurements[item.Name] = new Measurement(item.Name, "", item == rtcdc.CycleNumber ? DATATYPE.ULONG : DATATYPE.FLOAT32_IEEE, "NO_COMPU_METHOD", 0, 0, 0, 0);
            device.Measurements[rtcdc.IMEPNet.Name].ResolveComputeMethod(new Coefficients(0, 2, 0, 0, 0, 1));
            aux.Model.Bind(device);
            var overview = new OverviewViewModel(aux, new AppCacheManagerViewModel(true)) { Cylinder = new CylinderViewModel(1, true) };
            var recorder = overview.RTCDCRecorder;
            recorder.State = DataRecorderState.Run;
            Upload(rtcdc.CycleNumber, BitConverter.GetBytes(7u));
            Upload(rtcdc.PeakPressure, BitConverter.GetBytes(42.5f));
            Upload(rtcdc.IMEPNet, BitConverter.GetBytes(21f));
            rtcdc.FullCycleCylinderPressureVector.UpdateValue(new ObdaFen.Protocols.Xcp.Commands.XCPNumericVectorValue(new[] { 1.0, 2.5, 40.0 }));

            // What the Overview does with an uploaded RTCDC event (its run loop needs a connected control).
            foreach (string step in new[] { "UpdateCombustionMetrics", "UpdateRTCDCRecorder" })
                typeof(OverviewViewModel).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(overview, null);
            Assert.Equal(7.0, overview.CombustionMetrics["CycleNumber"]);
            Assert.Equal(42.5, overview.CombustionMetrics["PeakPressure"]);
            Assert.Equal(10.5, overview.CombustionMetrics["IMEPNet"]);
            Assert.Equal(1, recorder.Count);
            string mat = Path.Combine(Root, "records.mat");
            recorder.ExportToMatFile(mat, aux.Model);

            var cache = new AppCacheManagerViewModel(true);
            var demo = new DemoModeViewModel(aux, new UserNotificationListViewModel(), cache);
            demo.DataRecordLog = RTCDCDataRecordLog.ReadFromFile(mat);
            Assert.False(demo.InsertPressureWaveformFromDataRecordLogCommand.CanExecute("1"));
            demo.InsertPressureWaveformFromDataRecordLogCommand.Execute("0");
            demo.SaveUserWaveformsCommand.Execute(null);

            var again = new DemoModeViewModel(aux, new UserNotificationListViewModel(), new AppCacheManagerViewModel(true));
            again.LoadUserWaveformsCommand.Execute(null);
            var waveform = again.PressureWaveforms.Single();
            Assert.Equal("Record0", waveform.Name);
            Assert.Equal(new[] { 1.0, 2.5, 40.0 }, waveform.Bar);
            Assert.Equal(new[] { 20.0, 51.0, 819.0 }, waveform.ADC);
        }

        [Fact]
        public async System.Threading.Tasks.Task Connection_UnreadableDatabaseIsReportedAndLeavesNoDatabase()
        {
            var notifications = new UserNotificationListViewModel();
            var overlay = new AppOverlayManagerViewModel();
            var connections = new ConnectionsViewModel(notifications, new AppCacheManagerViewModel(true), overlay);
            string file = Path.Combine(Root, "broken.a2l");
            File.WriteAllText(file, "/begin PROJECT");

            await connections.LoadDatabase(file);

            Assert.Null(connections.Database);
            Assert.False(overlay.HasOverlay);
            Assert.Equal("Database Load Error", notifications.Notifications.Single().Model.Header);
            Assert.False(connections.Aux.ConnectCommand.CanExecute(null));
        }

        [Fact]
        public void Help_IsAvailableOnlyWithTheHelpFileBesideTheProgram()
        {
            string help = Help.HelpProvider.HelpFile;
            Assert.Equal("LECM Aux Platform.chm", Path.GetFileName(help));
            Assert.False(Help.HelpProvider.HelpIsAvailable);
            File.WriteAllText(help, "");
            try { Assert.True(Help.HelpProvider.HelpIsAvailable); }
            finally { File.Delete(help); }
        }
    }
}
