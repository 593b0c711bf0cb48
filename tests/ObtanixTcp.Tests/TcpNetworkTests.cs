using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.VxService;
using Xunit;

namespace ObtanixTcp.Tests
{
    public class TcpNetworkTests
    {
        private const string Sid =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" " +
            "Specification=\"TestSpec\" Identifier=\"Test App 1.0\" ApplicationDescription=\"Test application\">" +
            "</ServiceInterfaceDefinition>";

        [Fact]
        public void NetworkConnectsToItsDeviceBuildsTheDocumentPollsAndCloses()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                ISession session = null;
                var connected = new ManualResetEvent(false);
                var disconnected = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    session = s;
                    VxDevice.Supply(s, new AccountBasedSecurityCredentials("user", "secret1"));
                    s.Connected += (x, reconnected) => connected.Set();
                }, id => { });
                network.Disconnected += n => disconnected.Set();
                Assert.True(connected.WaitOne(5000));
                Assert.Same(session, network.GetSession("127.0.0.1"));
                Assert.Equal(1, sync.Run(() => network.ConnectedDeviceCount));

                IParameterDocument document = null;
                sync.Run(() =>
                {
                    session.SidDocument = new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(Sid)));
                    var application = new DesignedDeviceApplication(new DeviceName("Engine"), session.SidDocument);
                    var created = network.CreateDevice(new DeviceBinding(session, application));
                    created.ParameterDocumentAvailable += d => document = d;
                    created.OpenParameterDocument();
                });
                Assert.NotNull(document);
                Assert.Same(session, document.Session);
                Assert.Same(session.SidDocument, document.SidDocument);

                // A subscriber that comes after the document is offered still learns of the device and its document, once.
                var seen = new System.Collections.Generic.List<object>();
                sync.Run(() => network.DeviceCreated += d => { seen.Add(d); d.ParameterDocumentAvailable += seen.Add; });
                sync.Run(() => network.Devices[0].OpenParameterDocument());
                Assert.Equal(new object[] { network.Devices[0], document }, seen);

                var polling = sync.Run(() => network.CreatePollingGroup());
                Assert.NotNull(polling);
                Assert.True(VxDevice.WaitUntil(() => Array.FindAll(device.RequestsSoFar(), r => r == "9").Length >= 2));

                sync.Run(() => network.Dispose());
                Assert.True(disconnected.WaitOne(5000));
                Assert.True(device.ClientClosed.WaitOne(5000));
                Assert.Empty(network.Sessions);
            }
        }

        [Fact]
        public void RefusedConnectionIsReportedAndTheSessionDropped()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var sync = new ThreadSynchronizer())
            {
                var factories = new ITcpApplicationProtocolFactory[] { new Obtanix.VxService.Tcp.ApplicationProtocolFactory(sync) };
                var failed = new ManualResetEvent(false);
                string failedId = null;
                TcpNetwork network = sync.Run(() => new TcpNetwork(new UpdateLoaderFactory.VxServiceNetworkPropertiesStore(factories), sync, factories));
                bool disconnected = false;
                network.Disconnected += n => disconnected = true;
                // With no remembered device nothing is tried and nothing is reported.
                Assert.False(network.Properties.AreValid);
                sync.Run(() => network.Connect(false, id => failed.Set()));
                Assert.Empty(network.Sessions);

                sync.Run(() =>
                {
                    ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol =
                        new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", closedPort) };
                    network.Connect(false, id => { failedId = id; failed.Set(); });
                });
                Assert.True(failed.WaitOne(5000));
                Assert.Equal("127.0.0.1", failedId);
                Assert.Empty(sync.Run(() => network.Sessions));
                Assert.True(disconnected);
                sync.Run(() => network.Dispose());
            }
        }

        [Fact]
        public void SavedPropertiesKeepHostPortAndAliasButNotUsername()
        {
            var factories = new ITcpApplicationProtocolFactory[] { new Obtanix.VxService.Tcp.ApplicationProtocolFactory(null) };
            var properties = new NetworkProperties(factories) { Protocols = factories };
            var id = new NetworkProperties.DeviceIdentifier("127.0.0.1", 667) { Username = "operator", Alias = "Turbine" };
            properties.LastConnectedDeviceIdsForSelectedProtocol = new[] { id };

            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, properties);
            stream.Position = 0;
            var restored = (NetworkProperties)new BinaryFormatter().Deserialize(stream);
            restored.Protocols = factories;

            Assert.Same(factories[0], restored.SelectedProtocol);
            var restoredId = Assert.Single(restored.LastConnectedDeviceIdsForSelectedProtocol);
            Assert.Equal("127.0.0.1", restoredId.Host);
            Assert.Equal(667, restoredId.Port);
            Assert.Equal("Turbine", restoredId.Alias);
            Assert.Equal(string.Empty, restoredId.Username);
            Assert.True(restored.AreValid);
        }
    }
}
