using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Xunit;

namespace Obtanix.Servlink.Tests
{
    public class FirmwareLoadTests : IDisposable
    {
        private const string Script =
            "sididentifier APP1\r\n" +
            "product PLATFORM-7\r\n" +
            "begin 00001000 000010FF\r\n" +
            "write 00001000 4 41 42 43 44\r\n" +
            "write 00001004 2 45 00\r\n" +
            "end\r\n";

        private readonly PumpContext _context = new PumpContext();
        private readonly MessageDevice _device;
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".scp");
        private Session _session;

        public FirmwareLoadTests()
        {
            _device = new MessageDevice(_context);
            _device.Replies[87] = request => MessageDevice.Ascii("PLATFORM-7");
            foreach (byte id in new byte[] { 0x11, 68, 71, 69 })
                _device.Replies[id] = request => new byte[] { 0 };
            File.WriteAllText(_file, Script);
        }

        public void Dispose()
        {
            _context.Run(() => { _session?.Dispose(); return 0; });
            _context.Dispose();
            File.Delete(_file);
        }

        private Provider Connect()
        {
            var connected = new ManualResetEventSlim();
            _session = _context.Run(() =>
            {
                var session = new Session(false, _device);
                session.Connected += (s, reconnected) => connected.Set();
                return session;
            });
            Assert.True(connected.Wait(5000));
            byte[] ignored;
            while (_device.Requests.TryDequeue(out ignored)) { }
            return new Provider(_session);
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
        public void ScpFirmwareIsProgrammedThroughServlink()
        {
            Provider provider = Connect();
            var firmware = new ScpFirmware(_file);
            IUpdateLoader loader = OnSessionThread<IUpdateLoader>(done => new FirmwareLoaderFactory(firmware, done, provider).Build());

            var written = new List<long>();
            string outcome = OnSessionThread<string>(done =>
                loader.StartLoading(() => done("loaded"), done, state => { }, login => { }, written.Add, () => { }));

            Assert.Equal("loaded", outcome);
            Assert.Equal(new byte[] { 87, 0x11, 68, 71, 71, 69 }, _device.Requests.Select(r => r[0]));
            Assert.Equal(new byte[] { 71, 0, 0, 0x10, 0x04, 0, 2, 0x45, 0 }, _device.Requests.ElementAt(4));
            Assert.Equal(new long[] { 4, 6 }, written);
            Assert.False(provider.MismatchReported);
        }

        [Fact]
        public void AnotherProductAsksTheUserAndARefusedProgrammingModeFailsTheLoad()
        {
            _device.Replies[87] = request => MessageDevice.Ascii("PLATFORM-8");
            _device.Replies[68] = request => new byte[] { 0xFE };
            Provider provider = Connect();
            var firmware = new ScpFirmware(_file);
            IUpdateLoader loader = OnSessionThread<IUpdateLoader>(done => new FirmwareLoaderFactory(firmware, done, provider).Build());
            Assert.True(provider.MismatchReported);

            string outcome = OnSessionThread<string>(done =>
                loader.StartLoading(() => done("loaded"), done, state => { }, login => { }, count => { }, () => { }));

            Assert.Equal("The current security level is not authorized to program the device.", outcome);
            Assert.DoesNotContain(_device.Requests, r => r[0] == 71);
        }

        private sealed class Provider : IUpdateLoaderFactoryServiceProvider
        {
            private readonly Session _session;

            public Provider(Session session) { _session = session; }

            public bool MismatchReported { get; private set; }

            public void UpdateFileIncompatible() { throw new InvalidOperationException(); }
            public void GetSessionCredentials(DataAccess.ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied) { }
            public void PlatformIdMismatch(Action continueBuild) { MismatchReported = true; continueBuild(); }
            public void StateChanged(string stateDescription) { }
            public void BuildFailure(string failure) { throw new InvalidOperationException(failure); }
            public void GetNetwork(Action<INetwork, DataAccess.ISession> setNetwork) { setNetwork(null, _session); }
            public void GetNetworkAndSession(Action<INetwork, DataAccess.ISession> setNetworkAndSession) { setNetworkAndSession(null, _session); }
        }
    }
}
