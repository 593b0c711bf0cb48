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
            WriteSid(string.Empty);
            _network = Tasks.CreateIpNetwork();
        }

        private void WriteSid(string security)
        {
            File.WriteAllText(Path.Combine(_sidFolder, "APP1.sid"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"Engine\" Identifier=\"APP1\" ApplicationDescription=\"Test application\">" +
                "<NonVolatileProtocol Type=\"ServlinkSaveValues\"/>" + security +
                "<DataItem Name=\"Speed\" Handle=\"5\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/><InitialValue>0</InitialValue></DataItem>" +
                "<DataItem Name=\"Load\" Handle=\"6\" Access=\"ReadWrite\"><Integer Size=\"8\" IsSigned=\"false\"/><InitialValue>0</InitialValue></DataItem>" +
                "</ServiceInterfaceDefinition>", Encoding.UTF8);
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

        [Fact(Timeout = 30000)]
        public async System.Threading.Tasks.Task TwoValuesAreReadOneByOneFromADeviceThatRefusesReadingSeveral()
        {
            // No reply for message 40 (ReadMultipleValues): the device answers it as unsupported.
            _device.Device.Replies[35] = request => request[4] == 5 ? new byte[] { 0, 0x04, 0xD2 } : new byte[] { 0, 9 };
            await System.Threading.Tasks.Task.Run(() =>
            {
                using (Session session = _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3))
                {
                    Assert.Equal(new[] { "1234", "9" }, session.ReadValues(new[] { "Speed", "Load" }).Select(v => v.ToString()));
                    // The device refuses the read of Load: it comes back with an error and no value.
                    _device.Device.Replies[35] = request => request[4] == 5 ? new byte[] { 0, 0x04, 0xD2 } : new byte[] { 0xFE };
                    var load = session.ReadValues(new[] { "Speed", "Load" })[1];
                    Assert.Equal(new object[] { "Value for Load not available.", null }, new object[] { load.ErrorMessage, load.Data });
                }
            });
            Assert.Contains(_device.Requests, r => r[0] == 40);
        }

        [Fact]
        public void ARefusedSaveIsReported()
        {
            _device.Device.Replies[38] = request => new byte[] { 0xFE };
            using (Session session = _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3))
                Assert.StartsWith("Failed to save to nonvolatile memory", Assert.Throws<Exception>(() => session.SaveToNonvolatileMemory()).Message);
        }

        [Fact]
        public void AnAccountLogsInWithItsPassword()
        {
            WriteSid("<SecurityProtocol-AccountBased/>");
            _device.Device.Replies[97] = request => Encoding.ASCII.GetString(request).Contains("secret") ? new byte[] { 0, 3 } : new byte[] { 1 };
            using (_network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "operator", "secret"))
                Assert.Contains(_device.Requests, r => r[0] == 97 && Encoding.ASCII.GetString(r).Contains("operator"));
        }

        [Fact]
        public void AWrongAccountPasswordIsRefused()
        {
            WriteSid("<SecurityProtocol-AccountBased/>");
            _device.Device.Replies[97] = request => new byte[] { 1 };
            Assert.StartsWith("Security login failed : The device refused the account operator",
                Assert.Throws<Exception>(() => _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "operator", "wrong")).Message);
        }

        [Fact]
        public void APasswordLevelLoginSendsTheLevelAndItsCodeAndARefusalIsReported()
        {
            WriteSid("<SecurityProtocol-ServlinkMsg><Level Name=\"Operator\" Number=\"1\"/><Level Name=\"Service\" Number=\"3\"/></SecurityProtocol-ServlinkMsg>");
            _device.Device.Replies[96] = request => new byte[] { 0xFE };
            Assert.Equal("Security login failed : The device refused the password for level 3.",
                Assert.Throws<Exception>(() => _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3)).Message);
            Assert.Contains(_device.Requests, r => r.SequenceEqual(new byte[] { 96, 3, 0, 0, 0x04, 0xD2 }));
        }

        private const string DASecurity = "<SecurityProtocol-ServlinkDA>" +
            "<PasswordDataItem Name=\"Password\" Handle=\"10\" Access=\"ReadWrite\"><Integer Size=\"32\" IsSigned=\"false\"/></PasswordDataItem>" +
            "<LevelDataItem Name=\"Level\" Handle=\"11\" Access=\"ReadOnly\"><Integer Size=\"8\" IsSigned=\"false\"/></LevelDataItem>" +
            "<RandomDataItem Name=\"Random\" Handle=\"12\" Access=\"ReadOnly\"><Integer Size=\"32\" IsSigned=\"false\"/></RandomDataItem>" +
            "</SecurityProtocol-ServlinkDA>";

        private void PlayDASecurity()
        {
            WriteSid(DASecurity);
            byte level = 0;
            _device.Device.Replies[37] = request =>
            {
                level = (byte)(request.Skip(6).SequenceEqual(new byte[] { 0, 0, 0x04, 0xD2 }) ? 3 : 0);
                return new byte[] { 0 };
            };
            _device.Device.Replies[35] = request => new byte[] { 0, level };
        }

        [Fact]
        public void ADataAccessLoginWritesThePasswordAndReadsTheLevel()
        {
            PlayDASecurity();
            using (_network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "1234", 3))
            {
                Assert.Contains(_device.Requests, r => r.SequenceEqual(new byte[] { 37, 0, 0, 0, 10, 132, 0, 0, 0x04, 0xD2 }));
                Assert.Contains(_device.Requests, r => r.SequenceEqual(new byte[] { 35, 0, 0, 0, 11 }));
            }
        }

        [Fact]
        public void AWrongDataAccessPasswordIsRefused()
        {
            PlayDASecurity();
            Assert.Equal("Security login failed : The device refused the password for level 3.",
                Assert.Throws<Exception>(() => _network.CreateServlinkTcpSession("127.0.0.1", _sidFolder, "4321", 3)).Message);
        }
    }
}
