using System;
using System.IO;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.Tests;
using Xunit;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// A TCP/IP network's polling group keeps a parameter of the XCP device on 127.0.0.1 up to date.
    /// </summary>
    public class TcpPollingTests
    {
        [Fact]
        public void TheNetworksPollingGroupFollowsTheDevicesValue()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new XcpTcpDevice())
            {
                BitConverter.GetBytes((short)1500).CopyTo(device.Slave.Memory, 256);
                var factories = new ITcpApplicationProtocolFactory[] { new Obtanix.Xcp.Tcp.ApplicationProtocolFactory(sync) };
                ISession session = null;
                var sid = new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"Engine\" Identifier=\"" + Obtanix.Xcp.Tests.XcpSlave.ApplicationName + "\" " +
                    "ApplicationDescription=\"Test application\"><DataItem Name=\"Speed\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/>" +
                    "<InitialValue>0</InitialValue><CommunicationProperties><XCP Address=\"256\"/></CommunicationProperties></DataItem></ServiceInterfaceDefinition>")));
                var network = sync.Run(() =>
                {
                    var created = new TcpNetwork(new Obtanix.Servlink.Tests.PropertiesStore(), sync, factories);
                    ((NetworkProperties)created.Properties).LastConnectedDeviceIdsForSelectedProtocol =
                        new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", device.Port) };
                    created.SessionCreated += s => { session = s; s.SidRequested += x => x.SidDocument = sid; };
                    created.Connect(true, id => { });
                    return created;
                });
                Assert.True(WaitUntil(() => sync.Run(() => session != null && session.IsConnected)));

                IBasicParameter speed = sync.Run(() =>
                {
                    var engine = network.CreateDevice(new DeviceBinding(session, new DesignedDeviceApplication(new DeviceName("Engine"), sid)));
                    engine.OpenParameterDocument();
                    var parameter = engine.ParameterDocument.Parameter(new ParameterName("Speed"));
                    parameter.AddToPollingGroup(network.CreatePollingGroup(), this);
                    return parameter;
                });
                Assert.True(WaitUntil(() => sync.Run(() => speed.IsValued && speed.TextValue.AsString() == "1500")));
                lock (device.Slave) BitConverter.GetBytes((short)1200).CopyTo(device.Slave.Memory, 256);
                Assert.True(WaitUntil(() => sync.Run(() => speed.TextValue.AsString() == "1200")));
                sync.Run(() => network.Dispose());
            }
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) System.Threading.Thread.Sleep(50);
            return condition();
        }
    }
}
