using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Xunit;

namespace ObtanixDataAccess.Tests
{
    public class RegistryTests
    {
        private class FakeUser : IParameterDocumentUser
        {
            public readonly List<string> Calls = new List<string>();
            public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
            {
                Calls.Add("available " + paramDocument.DesignedDeviceApplication.Name);
            }
            public void ParametersUnavailable(IParameterPollingGroup pollingGroup) { Calls.Add("unavailable"); }
            public void SecurityLevelChanged(IParameterPollingGroup pollingGroup) { Calls.Add("security"); }
        }

        private sealed class DeviceUser : FakeUser, IDeviceAssociate
        {
            public DeviceName DeviceName { get; set; }
        }

        private static IParameterDocument Document(string deviceName)
        {
            return new ParameterDocument(new DesignedDeviceApplication(new DeviceName(deviceName), new SidDescription("spec", "app")),
                null, null, null, null);
        }

        [Fact]
        public void DocumentReachesTheUsersOfItsDeviceIncludingLateOnes()
        {
            var registry = new ParameterDocumentUserRegistry();
            var onA = new DeviceUser { DeviceName = new DeviceName("A") };
            var onB = new DeviceUser { DeviceName = new DeviceName("B") };
            var anyDevice = new FakeUser();
            registry.RegisterParameterDocumentUser(onA, () => NullParameterPollingGroup.Singleton);
            registry.RegisterParameterDocumentUser(onB, () => NullParameterPollingGroup.Singleton);
            registry.RegisterParameterDocumentUser(anyDevice, () => NullParameterPollingGroup.Singleton);

            IParameterDocument documentA = Document("A");
            registry.ParametersAvailable(documentA);
            var late = new DeviceUser { DeviceName = new DeviceName("A") };
            registry.RegisterParameterDocumentUser(late, () => NullParameterPollingGroup.Singleton);
            registry.UnregisterParameterDocumentUser(anyDevice);
            registry.ParametersUnavailable(documentA);

            Assert.Equal(new[] { "available A", "unavailable" }, onA.Calls);
            Assert.Empty(onB.Calls);
            Assert.Equal(new[] { "available A", "unavailable" }, anyDevice.Calls);
            Assert.Equal(new[] { "available A", "unavailable" }, late.Calls);
            Assert.False(registry.ContainsParameterDocuments);
        }
    }
}
