using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;
using FakeSession = ObtanixSettings.Tests.FakeSession;
using Sids = ObtanixSettings.Tests.Sids;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class SecurityLoginTests
    {
        [Fact]
        public void ChoosingALevelThatCanLogInTellsTheListenersSo()
        {
            var session = new FakeSession(Sids.Build("Engine", "<SecurityProtocol-ServlinkMsg><Level Name=\"Open\" Number=\"0\"/><Level Name=\"Service\" Number=\"1\"/></SecurityProtocol-ServlinkMsg>"));
            session.Security = new DASecurity(session, null);
            var type = typeof(SecurityLoginViewModelBase).Assembly.GetType("Obtanix.ToolKit.Security.PasswordSecurityLoginViewModel");
            var viewModel = (SecurityLoginViewModelBase)Activator.CreateInstance(type, new Device(new DeviceBinding(session, null), null));
            bool? canLogin = null;
            viewModel.CredentialsChanging += available => canLogin = available;
            Assert.False(canLogin);

            type.GetProperty("SelectedLevel").SetValue(viewModel, session.SidDocument.SecurityDescriptor.SecurityLevels[1]);

            Assert.True(canLogin);
        }
    }
}
