using System.Reflection;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.EventStatusControl;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ParameterStatusTests
    {
        private sealed class Builder : IParameterBuilder
        {
            public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) { return null; }
            public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) { return null; }
            public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) { return new ToolComponentTests.EventList(descriptor); }
            public bool IsCompatibleWithSession(ISession session) { return true; }
        }

        private static ParameterDocument Document(string body)
        {
            return new ParameterDocument(null, new FakeSession(Sids.Build("Engine", body)), new Builder(), null, null);
        }

        [Fact]
        public void AnEventListIsShownAndDisconnectedAndTellsOfAMissingItem()
        {
            ToolKitResources.Install();
            string faults = "<EventStatus Name=\"Faults\"><Attribute Name=\"Code\" IsConst=\"true\"><Integer Size=\"16\" IsSigned=\"false\"/></Attribute>" +
                "<Event Identifier=\"1\"><Constants>7</Constants></Event><Event Identifier=\"2\"><Constants>8</Constants></Event>" +
                "<CommunicationProperties><Servlink Handle=\"20\"/></CommunicationProperties>" +
                "<StateCommunicationProperties><Servlink Handle=\"21\"/></StateCommunicationProperties></EventStatus>";
            ParameterDocument online = Document(faults);
            var name = new ParameterName("Faults");
            var control = (EventStatus)new EventStatusControlDescriptor(new ToolParameterName(null, name),
                (EventStatusDescriptor)online.SidDocument.EventStatusDescriptors[name]).CreateControl(false, null, null);
            var registry = new ParameterDocumentUserRegistry();
            control.Register(registry, () => NullParameterPollingGroup.Singleton);

            registry.ParametersAvailable(online);
            registry.ParametersUnavailable(online);
            registry.ParametersAvailable(Document(Sids.Integer("Speed", 1, 0)));

            var toolTip = (ToolTip)typeof(EventStatus).GetField("_toolTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            var icon = (Label)typeof(EventStatus).GetField("_iconLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            Assert.Equal("This parameter could not be found.", toolTip.GetToolTip(icon));
        }
    }
}
