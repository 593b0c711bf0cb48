using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class TrendChartTests
    {
        /// <summary>
        /// A network whose polling groups read the fake device; connecting makes it the provider's network.
        /// </summary>
        private sealed class Bench : NetworkBase, INetworkProvider
        {
            private readonly ObtanixSettings.Tests.Device _device;

            public Bench(ObtanixSettings.Tests.Device device) : base(new InlineSynchronizer(), null, null) { _device = device; }

            public event Action<INetwork> NetworkChanged;
            public INetwork Network { get { return this; } }
            public override INetworkProperties Properties { get { return null; } }
            public override IApplicationProtocolFactory ApplicationProtocolFactory { get { return _device; } }
            public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed) { NetworkChanged(this); }
            public override IParameterPollingGroup CreatePollingGroup() { return new ParameterPollingGroup(_device, SynchronizingObject); }
        }

        [Fact]
        public void StartLogsTheChangingValueOfATrendChartsPlotUntilStop()
        {
            ToolKitResources.Install();
            var device = new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Temp", 1, 20)));
            var temp = new ToolParameterName(null, new ParameterName("Temp"));
            var network = new Bench(device);
            var registry = new ParameterDocumentUserRegistry();
            var dataLog = new DataLog();
            using (var form = new Form())
            {
                var chart = new TrendChart(null);
                form.Controls.Add(chart);
                form.Show();
                chart.SetDataLog(dataLog);
                dataLog.Activate(registry, network);
                chart.Add(temp, device.Session.SidDocument.ParameterDescriptors[temp.ParameterName] as ParameterDescriptor,
                    new LocalizedString("Temp"), null, null);
                network.Connect(false, null);
                registry.ParametersAvailable(device.Document);

                Button start = chart.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().First();
                start.PerformClick();
                Assert.Equal("Stop", start.Text);
                Thread.Sleep(500);
                device.Cache("Temp").DeviceValue = new TextValue("25");
                Thread.Sleep(500);
                start.PerformClick();
                device.Cache("Temp").DeviceValue = new TextValue("30");
                Thread.Sleep(500);

                var samples = new List<double>();
                dataLog.IterateSamples(temp, DateTime.Now.AddMinutes(-1), TimeSpan.FromMinutes(2), sample => samples.Add(sample.Value));
                Assert.Contains(20.0, samples);
                Assert.Contains(25.0, samples);
                Assert.DoesNotContain(30.0, samples);
            }
        }

        [Fact]
        public void TheInMemoryLogsSpanCanBeRaisedAfterMoreStartsAndStopsThanTheNewCapacity()
        {
            var dataLog = new DataLog();
            dataLog.Activate(new ParameterDocumentUserRegistry(), new Bench(new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Temp", 1, 20)))));
            DateTime begin = DateTime.Now.AddMinutes(-1);
            for (int i = 0; i < 200; i++)
            {
                dataLog.LoggingEnabled = true;
                dataLog.LoggingEnabled = false;
            }

            // 400 events are kept; 30 s at the default 100 ms rate asks for 300 samples a buffer.
            dataLog.MinimumTimeSpan = TimeSpan.FromSeconds(30);

            Assert.Equal(TimeSpan.FromSeconds(30), dataLog.MinimumTimeSpan);
            int events = 0;
            dataLog.IterateEvents(begin, TimeSpan.FromMinutes(2), instance => events++);
            Assert.Equal(400, events);
        }

        [Fact]
        public void ARepeatedSecurityLevelChangeLogsEachValueUpdateOnce()
        {
            ToolKitResources.Install();
            var device = new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Temp", 1, 20)));
            var temp = new ToolParameterName(null, new ParameterName("Temp"));
            var network = new Bench(device);
            var registry = new ParameterDocumentUserRegistry();
            var dataLog = new DataLog();
            dataLog.Activate(registry, network);
            ParameterValueLog log = dataLog.AddParameterValueLog(temp,
                device.Session.SidDocument.ParameterDescriptors[temp.ParameterName] as ParameterDescriptor, null);
            var times = new List<DateTime>();
            log.ValueLogged += sample => times.Add(sample.Time);
            network.Connect(false, null);
            registry.ParametersAvailable(device.Document);

            // Read access stays granted while the security level is evaluated again.
            log.SecurityLevelChanged(NullParameterPollingGroup.Singleton);
            dataLog.LoggingEnabled = true;
            device.Cache("Temp").DeviceValue = new TextValue("25");
            Thread.Sleep(500);
            dataLog.LoggingEnabled = false;

            Assert.NotEmpty(times);
            Assert.Equal(times.Count, times.Distinct().Count());
        }

        [Fact]
        public void ASessionWhoseParametersReturnAfterAReconnectLogsItsNextDropOnce()
        {
            var device = new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Temp", 1, 20)));
            var network = new Bench(device);
            var registry = new ParameterDocumentUserRegistry();
            var dataLog = new DataLog();
            dataLog.Activate(registry, network);
            network.Connect(false, null);
            registry.ParametersAvailable(device.Document);
            device.Session.Drop();
            device.Session.Connect(true);
            registry.ParametersAvailable(device.Document);

            DateTime begin = DateTime.Now.AddMinutes(-1);
            dataLog.LoggingEnabled = true;
            device.Session.Drop();
            dataLog.LoggingEnabled = false;

            var events = new List<DataLogBuffer.Event>();
            dataLog.IterateEvents(begin, TimeSpan.FromMinutes(2), instance => events.Add(instance.Event));
            // Start, the drop and Stop.
            Assert.Equal(3, events.Count);
        }
    }
}
