using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.ToolKit.Security;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class SecurityLoginTests
    {
        [Fact]
        public void ChoosingALevelThatCanLogInTellsTheListenersSo()
        {
            var session = new SecuredSession(ObtanixSettings.Tests.Sids.Build("Engine", "<SecurityProtocol-ServlinkMsg><Level Name=\"Open\" Number=\"0\"/><Level Name=\"Service\" Number=\"1\"/></SecurityProtocol-ServlinkMsg>"));
            var type = typeof(SecurityLoginViewModelBase).Assembly.GetType("Obtanix.ToolKit.Security.PasswordSecurityLoginViewModel");
            var viewModel = (SecurityLoginViewModelBase)Activator.CreateInstance(type, new Device(new DeviceBinding(session, null), null));
            bool? canLogin = null;
            viewModel.CredentialsChanging += available => canLogin = available;
            Assert.False(canLogin);

            type.GetProperty("SelectedLevel").SetValue(viewModel, session.SidDocument.SecurityDescriptor.SecurityLevels[1]);

            Assert.True(canLogin);
        }

        private sealed class SecuredSession : ISession
        {
            public SecuredSession(ISidDocument sid) { SidDocument = sid; Security = new DASecurity(this, null); }

            public event SessionConnectedDelegate Connected { add { } remove { } }
            public event Action<ISession> Reconnecting { add { } remove { } }
            public event Action<ISession> SidRequested { add { } remove { } }
            public event Action<ISession> IdentifyingDevice { add { } remove { } }
            public event Action<ISession> Disposed { add { } remove { } }
            public event Action<ISession> Aborted { add { } remove { } }
            public event Action<ISession> DeviceIdentityChanged { add { } remove { } }
            public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }

            public string Identifier { get { return "Engine"; } }
            public bool IsConnected { get { return true; } }
            public bool IsDisposed { get { return false; } }
            public bool IsLoggedInWithCredentials { get { return false; } }
            public string DeviceId { get { return "1"; } }
            public string DeviceNetworkId { get { return "1"; } }
            public ApplicationIdentifier ApplicationId { get { return SidDocument.Identifier; } }
            public ISidDocument SidDocument { get; set; }
            public ISecurity Security { get; private set; }
            public void CreateSecurity() { }
            public ISynchronizeInvoke SynchronizingObject { get { return null; } }
            public string CommunicationStatistics { get { return string.Empty; } }
            public Status Status { get { return null; } }
            public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed) { throw new NotSupportedException(); }
            public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed) { throw new NotSupportedException(); }
            public void Reset(Action<SessionRequestResult> resetFinished) { }
            public void GetRunStatus(GetRunStatusResult getRunStatusFinished) { }
            public bool SupportsSecurityLogIn { get { return true; } }
            public bool SupportsSaveValues { get { return false; } }
            public bool SupportsLockIO { get { return false; } }
            public bool AuthorizedAt(int level) { return Security.AuthorizedAt(level); }
            public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) { return false; }
            public bool IsSymbolTableSupported { get { return false; } }
            public bool IsSidAvailable { get { return true; } }
            public void Dispose() { }
        }
    }
}
