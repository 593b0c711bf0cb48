using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace ObtanixDataAccess.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void BufferEditReachesTheDeviceDocumentOnlyThroughItsWriter()
        {
            var descriptor = new ParameterDescriptor("Speed", new CommunicationProperties(1u), null, AccessType.ReadWrite, false,
                new IntegerDescriptor(2, false), null, null, null);
            var application = new DesignedDeviceApplication(new DeviceName("Engine"), new SidDescription("spec", "app"));
            var device = new ParameterDocument(application, null, new FakeBuilder(), null, new ChangeStatus());
            IBasicParameter deviceParameter = device.Parameter(descriptor);
            Assert.Same(deviceParameter, device.Parameter(descriptor));
            var deviceCache = (FakeCache)((BasicParameter)deviceParameter).Cache;
            deviceCache.ReadValueFinished(true, new TextValue("3"));

            var buffer = new ParameterDocument(application, null, new Obtanix.DataAccess.BufferedEditing.ParameterBuilder(device, () => true), null, new ChangeStatus());
            IBasicParameter bufferParameter = buffer.Parameter(descriptor);
            Assert.Equal("3", bufferParameter.TextValue.AsString());
            bufferParameter.WriteValue(new TextValue("8"), null);
            Assert.True(buffer.HasChanged);
            Assert.Equal("3", deviceParameter.TextValue.AsString());

            bool finished = false;
            ParameterWriter writer = buffer.GetParameterWriter(device, () => finished = true, reason => { });
            Assert.Equal(1, writer.ParameterCount);
            writer.Start();
            Assert.Equal("8", deviceCache.Writing.AsString());
            deviceCache.FinishWrite(true);
            Assert.True(finished);
            Assert.Equal("8", deviceParameter.TextValue.AsString());
        }
    }
}
