using System;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Automation;
using Xunit;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// Sessions over TCP/IP to a Servlink device played on 127.0.0.1.
    /// </summary>
    public class ServlinkSessionTests : IDisposable
    {
        private readonly ServlinkTcpDevice _device = new ServlinkTcpDevice();
        private readonly IpNetwork _network;
        private readonly string _sidFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ServlinkSessionTests()
        {
            Display.Ensure();
            Directory.CreateDirectory(_sidFolder);
            File.WriteAllText(Path.Combine(_sidFolder, "APP1.sid"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"Engine\" Identifier=\"APP1\" ApplicationDescription=\"Test application\">" +
                "<NonVolatileProtocol Type=\"ServlinkSaveValues\"/>" +
                "<DataItem Name=\"Speed\" Handle=\"5\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/><InitialValue>0</InitialValue></DataItem>" +
                "</ServiceInterfaceDefinition>", Encoding.UTF8);
            _network = Tasks.CreateIpNetwork();
        }

        public void Dispose()
        {
            _network.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void ValuesAreSavedToNonVolatileMemory()
        {
            _device.Device.Replies[38] = request => new byte[] { 0 };
            using (Session session = _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3))
                session.SaveToNonvolatileMemory();
            Assert.Contains(_device.Requests, r => r[0] == 38);
        }

        [Fact]
        public void ARefusedSaveIsReported()
        {
            _device.Device.Replies[38] = request => new byte[] { 0xFE };
            using (Session session = _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3))
                Assert.StartsWith("Failed to save to nonvolatile memory", Assert.Throws<Exception>(() => session.SaveToNonvolatileMemory()).Message);
        }
    }
}
