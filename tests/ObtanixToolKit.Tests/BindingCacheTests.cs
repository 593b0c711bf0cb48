using System;
using System.ComponentModel;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class BindingCacheTests
    {
        private static DesignedDeviceApplication Device(string name)
        {
            return new DesignedDeviceApplication(new DeviceName(name), new SidDescription(null, null));
        }

        [Fact]
        public void BindingsAreKeptInTheFileBesideTheTool()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wbind");
            var changes = 0;
            var cache = new BindingCache(file);
            cache.BindingsChanged += () => changes++;

            cache.Add(new DeviceBinding(new FakeSession("12"), Device("Engine")));
            cache.Add(new DeviceBinding(new FakeSession("13"), Device("Pump")));
            cache.Rename("Pump", Device("Fuel pump"));
            Assert.True(cache.Remove("12"));
            Assert.False(cache.Remove("12"));
            cache.Save();

            var reloaded = new BindingCache(file);
            Assert.Equal("Fuel pump", reloaded.GetDesignedDeviceName(new FakeSession("13")));
            Assert.Equal(string.Empty, reloaded.GetDesignedDeviceName(new FakeSession("12")));
            Assert.Null(reloaded.FindBinding(new FakeSession("13")));
            Assert.Equal(4, changes);
        }

        private sealed class FakeSession : ISession
        {
            public FakeSession(string deviceNetworkId) { DeviceNetworkId = deviceNetworkId; }

            public event SessionConnectedDelegate Connected { add { } remove { } }
            public event Action<ISession> Reconnecting { add { } remove { } }
            public event Action<ISession> SidRequested { add { } remove { } }
            public event Action<ISession> IdentifyingDevice { add { } remove { } }
            public event Action<ISession> Disposed { add { } remove { } }
            public event Action<ISession> Aborted { add { } remove { } }
            public event Action<ISession> DeviceIdentityChanged { add { } remove { } }
            public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }

            public string Identifier { get { return DeviceNetworkId; } }
            public bool IsConnected { get { return true; } }
            public bool IsDisposed { get { return false; } }
            public bool IsLoggedInWithCredentials { get { return false; } }
            public string DeviceId { get { return DeviceNetworkId; } }
            public string DeviceNetworkId { get; private set; }
            public ApplicationIdentifier ApplicationId { get { return null; } }
            public ISidDocument SidDocument { get; set; }
            public ISecurity Security { get { return null; } }
            public void CreateSecurity() { }
            public ISynchronizeInvoke SynchronizingObject { get { return null; } }
            public string CommunicationStatistics { get { return string.Empty; } }
            public Status Status { get { return null; } }
            public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed) { throw new NotSupportedException(); }
            public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed) { throw new NotSupportedException(); }
            public void Reset(Action<SessionRequestResult> resetFinished) { }
            public void GetRunStatus(GetRunStatusResult getRunStatusFinished) { }
            public bool SupportsSecurityLogIn { get { return false; } }
            public bool SupportsSaveValues { get { return false; } }
            public bool SupportsLockIO { get { return false; } }
            public bool AuthorizedAt(int level) { return false; }
            public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) { return false; }
            public bool IsSymbolTableSupported { get { return false; } }
            public bool IsSidAvailable { get { return false; } }
            public void Dispose() { }
        }
    }
}
