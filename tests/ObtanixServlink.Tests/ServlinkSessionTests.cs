using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request.Programming;
using Obtanix.Servlink.Serial;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.Servlink.Tests
{
    public class ServlinkSessionTests : IDisposable
    {
        private readonly PumpContext _context = new PumpContext();
        private readonly MessageDevice _device;
        private Session _session;

        public ServlinkSessionTests()
        {
            _device = new MessageDevice(_context);
        }

        public void Dispose()
        {
            _context.Run(() => { _session?.Dispose(); return 0; });
            _context.Dispose();
        }

        private Session Connect()
        {
            var connected = new ManualResetEventSlim();
            _session = _context.Run(() =>
            {
                var session = new Session(false, _device);
                session.Connected += (s, reconnected) => connected.Set();
                return session;
            });
            Assert.True(connected.Wait(5000));
            return _session;
        }

        private T OnSessionThread<T>(Action<Action<T>> start)
        {
            var done = new ManualResetEventSlim();
            T result = default(T);
            _context.Run(() => { start(value => { result = value; done.Set(); }); return 0; });
            Assert.True(done.Wait(5000));
            return result;
        }

        [Fact]
        public void ASessionIdentifiesTheDeviceAndConnects()
        {
            Session session = Connect();

            Assert.True(session.IsConnected);
            Assert.Equal("DEV1", session.DeviceId);
            Assert.Equal("DEV1-loopback", session.DeviceNetworkId);
            Assert.True(session.SupportsLockIO);
            Assert.False(session.IsSidAvailable);
            Assert.Equal(new byte[] { 82, 84, 53, 33, 1, 32 }, _device.Requests.Select(r => r[0]).Take(6));
        }

        [Fact]
        public void AParameterIsReadAndWrittenThroughItsHandle()
        {
            _device.Replies[35] = request => new byte[] { 0, 0x01, 0x2C };
            _device.Replies[37] = request => new byte[] { 0 };
            Session session = Connect();
            var descriptor = new ParameterDescriptor("Speed", new CommunicationProperties(servlinkHandle: 5), null, AccessType.ReadWrite, false,
                new IntegerDescriptor(16, true), null, null, null);
            IBasicParameter parameter = _context.Run(() => new ApplicationProtocolFactory().ParameterBuilder.Parameter(descriptor, session, null));

            OnSessionThread<IUpdateValue>(updated => { parameter.ValueUpdated += updated; parameter.UpdateValue(UpdateGroup.DefaultPriority); });
            Assert.Equal("300", parameter.TextValue.AsString());

            Assert.True(OnSessionThread<bool>(finished => parameter.WriteValue(new TextValue("-2"), didSucceed => finished(didSucceed))));
            byte[] write = _device.Requests.Last(r => r[0] == 37);
            Assert.Equal(new byte[] { 0, 0, 0, 5 }, write.Skip(1).Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xFE }, write.Skip(write.Length - 2));
        }

        [Fact]
        public void AWriteTheDeviceRefusesIsReportedAsFailed()
        {
            _device.Replies[37] = request => new byte[] { 0xFE };
            Session session = Connect();
            var descriptor = new ParameterDescriptor("Speed", new CommunicationProperties(servlinkHandle: 5), null, AccessType.ReadWrite, false,
                new IntegerDescriptor(16, true), null, null, null);
            IBasicParameter parameter = _context.Run(() => new ApplicationProtocolFactory().ParameterBuilder.Parameter(descriptor, session, null));

            Assert.False(OnSessionThread<bool>(finished => parameter.WriteValue(new TextValue("7"), didSucceed => finished(didSucceed))));
        }

        [Fact]
        public void AGroupReadAnsweredBeforeItsSendReturnsLeavesNothingPending()
        {
            var device = new MessageDevice(new AnswerAtOnceContext());
            device.Replies[40] = request => new byte[] { 0, 0, 0x01, 0x2C };
            _session = new Session(false, device);
            var descriptor = new ParameterDescriptor("Speed", new CommunicationProperties(servlinkHandle: 5), null, AccessType.ReadWrite, false,
                new IntegerDescriptor(16, true), null, null, null);
            var factory = new ApplicationProtocolFactory();
            bool updated = false;
            IUpdateGroup group = factory.CreateUpdateGroup(_session, UpdateGroup.DefaultPriority, g => updated = true);
            group.Add(factory.ParameterBuilder.Parameter(descriptor, _session, null), this);

            group.UpdateParameters();
            updated = false;
            group.UpdateParameters();
            Assert.True(updated);
        }

        [Fact]
        public void ProgrammingRequestsCarryTheirAddressesAndReportLockout()
        {
            _device.Replies[68] = request => new byte[] { 0 };
            _device.Replies[0x47] = request => new byte[] { 0xFE };
            Session session = Connect();

            Request.Request begin = OnSessionThread<Request.Request>(finished => session.Connection.Send(new BeginProgramming(0x1000, 0x1FFF, r => finished(r))));
            Assert.True(begin.DidSucceed);
            Assert.Equal(new byte[] { 68, 0, 0, 0x10, 0, 0, 0, 0x1F, 0xFF }, _device.Requests.Last(r => r[0] == 68));

            Request.Request write = OnSessionThread<Request.Request>(finished =>
                session.Connection.Send(new WriteToProgramMemory(0x1000, new byte[] { 0xAA, 0xBB }, r => finished(r))));
            Assert.True(write.IsSecurityLockout);
            Assert.Equal(new byte[] { 0x47, 0, 0, 0x10, 0, 0, 2, 0xAA, 0xBB }, _device.Requests.Last(r => r[0] == 0x47));
        }

        [Theory]
        [InlineData(0x00, null)]
        [InlineData(0xFF, null)]
        [InlineData(0xFE, "The current security level is not authorized to lock device I/O.")]
        [InlineData(0x01, "The attempt to lock device I/O failed.")]
        public void ShutdownLocksDeviceIo(byte result, string failure)
        {
            _device.Replies[0x11] = request => new byte[] { result };
            Session session = Connect();

            string outcome = OnSessionThread<string>(finished => session.LockIO(() => finished(null), finished));
            Assert.Equal(failure, outcome);
        }

        [Fact]
        public void ASerialNetworkWithoutItsHostReportsTheConnectFailure()
        {
            var network = new ServlinkSerialNetwork(SharedSerialClient.Create(null, TimeSpan.FromSeconds(1)), "COM9", new PropertiesStore(), null);
            var properties = (ServlinkSerialNetwork.NetworkProperties)network.Properties;
            Assert.Equal(new[] { 115200, 57600, 38400, 19200, 9600 }, properties.BaudRates);
            properties.BaudRateMode = BaudRateMode.Baud_19200;
            Assert.Equal(new[] { 19200 }, properties.BaudRates);

            string failure = null;
            network.Connect(false, reason => failure = reason);
            Assert.NotNull(failure);
            Assert.Empty(network.Sessions);
        }

        [Fact]
        public void TheSettingsOfASerialNetworksDeviceAreSaved()
        {
            _device.Replies[35] = request => new byte[] { 0, 0x01, 0x2C };
            var sid = new SidDocument(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" " +
                "Specification=\"Engine\" Identifier=\"APP1\" ApplicationDescription=\"Test application\">" +
                "<DataItem Name=\"Speed\" Handle=\"5\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/><InitialValue>0</InitialValue></DataItem>" +
                "</ServiceInterfaceDefinition>")));
            var connected = new ManualResetEventSlim();
            _session = _context.Run(() =>
            {
                var session = new Session(true, _device);
                session.SidRequested += s => session.SidDocument = sid;
                session.Connected += (s, reconnected) => connected.Set();
                return session;
            });
            Assert.True(connected.Wait(5000));
            var network = new ServlinkSerialNetwork(SharedSerialClient.Create(null, TimeSpan.FromSeconds(1)), "COM9", new PropertiesStore(), null);
            var file = new SettingsFile(string.Empty);

            string failure = OnSessionThread<string>(finished => new SaveSettingsProcedure(network.ParameterDocumentCache.GetParameterDocument(_session,
                new DesignedDeviceApplication(new DeviceName("Engine"), sid)), file, false, false, () => finished(null), finished).Start());
            Assert.Null(failure);
            Assert.Equal("300", file.Parameter(new ParameterName("Speed")).TextValue.AsString());
        }

        [Fact]
        public void AStructureIsReadThroughItsHandle()
        {
            _device.Replies[35] = request => new byte[] { 0, 9, 0x04, 0xB0, 0xFB };
            var sid = new SidDocument(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" " +
                "Specification=\"Engine\" Identifier=\"APP1\" ApplicationDescription=\"Test application\">" +
                "<Structure Name=\"PidType\"><Field Name=\"Gain\"><Integer Size=\"8\" IsSigned=\"false\"/></Field><Field Name=\"Limit\"><Integer Size=\"16\" IsSigned=\"false\"/></Field>" +
                "<Field Name=\"Trim\"><Integer Size=\"8\" IsSigned=\"true\"/></Field></Structure>" +
                "<StructureItem Name=\"Pid\" Structure=\"PidType\" Access=\"ReadWrite\"><CommunicationProperties><Servlink Handle=\"7\"/></CommunicationProperties><InitialValue>0 0 0</InitialValue></StructureItem>" +
                "</ServiceInterfaceDefinition>")));
            var connected = new ManualResetEventSlim();
            _session = _context.Run(() =>
            {
                var session = new Session(true, _device);
                session.SidRequested += s => session.SidDocument = sid;
                session.Connected += (s, reconnected) => connected.Set();
                return session;
            });
            Assert.True(connected.Wait(5000));
            var network = new ServlinkSerialNetwork(SharedSerialClient.Create(null, TimeSpan.FromSeconds(1)), "COM9", new PropertiesStore(), null);
            StructureParameter pid = _context.Run(() => network.ParameterDocumentCache.GetParameterDocument(_session,
                new DesignedDeviceApplication(new DeviceName("Engine"), sid)).GetStructureParameter(new ParameterName("Pid")));

            OnSessionThread<IUpdateValue>(updated => { pid.ValueUpdated += updated; pid.UpdateValue(UpdateGroup.DefaultPriority); });
            Assert.Equal("9 1200 -5", pid.TextValue.ToString());
        }

        [Fact]
        public void NoTelephoneNetworksAreOfferedWithoutAModem()
        {
            Assert.Empty(TelephoneNetwork.CreateNetworks(new PropertiesStore(), null, null));
        }
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheInterfaceDescriptionIsReadFromTheDevice(bool corrupt)
        {
            const string sid = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" " +
                "Specification=\"TestSpec\" Identifier=\"Test App 1.0\" ApplicationDescription=\"Test application\">" +
                "<DataItem Name=\"Speed\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/></DataItem>" +
                "</ServiceInterfaceDefinition>";
            var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress, true))
            {
                byte[] text = System.Text.Encoding.UTF8.GetBytes(corrupt ? "Not an interface description" : sid);
                gzip.Write(text, 0, text.Length);
            }
            byte[] content = zipped.ToArray();
            _device.Replies[84] = request => MessageDevice.Ascii("Test App 1.0");
            _device.Replies[32] = request => new byte[] { 0, 0, 0, 0, 9, 0, 0 };
            _device.Replies[43] = request =>
            {
                int begin = (request[5] << 24) | (request[6] << 16) | (request[7] << 8) | request[8];
                int count = (request[9] << 24) | (request[10] << 16) | (request[11] << 8) | request[12];
                if (count == 0)
                    return new byte[] { 0, 0, 0, (byte)(content.Length >> 8), (byte)content.Length, 0, 0, 0, 1 };
                return new byte[] { 0 }.Concat(content.Skip(begin).Take(count)).ToArray();
            };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sid");
            var provider = new SidProvider(path);
            var outcome = new ManualResetEventSlim();
            string failure = null;
            _session = _context.Run(() =>
            {
                var session = new Session(true, _device);
                session.SidRequested += s => session.GetSidFromDevice(provider, reason => { failure = reason; outcome.Set(); });
                session.Connected += (s, reconnected) => outcome.Set();
                return session;
            });
            try
            {
                Assert.True(outcome.Wait(5000));
                Assert.True(_device.Requests.Count(r => r[0] == 43) >= 2);
                if (corrupt)
                {
                    Assert.StartsWith("The interface description read from the device is not valid", failure);
                    Assert.True(SpinWait.SpinUntil(() => _session.IsDisposed, 5000)); // disposed after the failure handler ran
                }
                else
                {
                    Assert.True(_session.IsConnected);
                    Assert.True(_session.SidDocument.ParameterDescriptors.Contains(new ParameterName("Speed")));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        private sealed class AnswerAtOnceContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        private sealed class SidProvider : ISidDocumentProvider
        {
            private readonly string _path;
            public SidProvider(string path) { _path = path; }
            public void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier) => sidReader.Read(_path);
            public bool IsOneAndOnlySidProvider => true;
            public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifier) => null;
            public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications) => null;
            public Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications) => null;
            public SidFileProperties[] GetSidFileProperties() => null;
            public ISidDocument OpenSidDocument(string sidFilePath) => null;
        }
    }
}
