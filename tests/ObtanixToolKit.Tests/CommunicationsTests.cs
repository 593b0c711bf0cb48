using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Wizard;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class CommunicationsTests
    {
        [Fact]
        public void CanSettingsOfferOnlyLoadingProtocolsWhenLoadingAndCheckTheCanOpenTimeout()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var network = new CanNetwork(new ChannelBuilder(), new Store(), null, new ICanApplicationProtocolFactory[0]);
                var properties = (CanNetwork.NetworkProperties)network.Properties;
                var viewModel = new CanNetworkPropertiesViewModel();

                viewModel.SetNetworkProperties(network, true);
                Assert.Equal(new[] { "XCP" }, viewModel.Protocols.Select(protocol => protocol.ToString()));

                viewModel.SetNetworkProperties(network, false);
                Assert.Equal(new[] { "CANopen", "XCP" }, viewModel.Protocols.Select(protocol => protocol.ToString()));
                var timeout = (CanOpenPropertiesViewModel)viewModel.ProtocolViewModel;
                Assert.Equal("1", timeout.Timeout);

                timeout.Timeout = "2.5";
                Assert.Equal(string.Empty, timeout["Timeout"]);
                Assert.Equal(TimeSpan.FromSeconds(2.5), ((CanOpenProtocolProperties)properties.CurrentProtocol).Timeout);
                Assert.True(viewModel.ArePropertiesValid);

                timeout.Timeout = "soon";
                Assert.NotEqual(string.Empty, timeout["Timeout"]);
                Assert.Equal(TimeSpan.FromSeconds(2.5), ((CanOpenProtocolProperties)properties.CurrentProtocol).Timeout);
                Assert.False(viewModel.ArePropertiesValid);

                timeout.Timeout = "0";
                Assert.Equal("Value is out of range", timeout["Timeout"]);
                Assert.False(properties.AreValid);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CanSettingsWithXcpSelectedAreValidOnceADeviceIsChosen()
        {
            var network = new CanNetwork(new ChannelBuilder(), new Store(), null, new ICanApplicationProtocolFactory[0]);
            var viewModel = new CanNetworkPropertiesViewModel();
            viewModel.SetNetworkProperties(network, false);

            var xcp = (XcpProtocolProperties)viewModel.Protocols[1];
            viewModel.SelectedProtocol = xcp;
            Assert.False(viewModel.ArePropertiesValid);

            xcp.LastConnectedDeviceIdentifiers = new[] { new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x100), new CanIdentifier(false, 0x101), "ECU") };
            Assert.True(viewModel.ArePropertiesValid);
        }

        [Fact]
        public void ACanNetworkOpensItsChannelForTheSelectedProtocolUntilDisconnected()
        {
            var builder = new ChannelBuilder();
            var xcp = new Factory(protocol => protocol is XcpProtocolProperties);
            var network = new CanNetwork(builder, new Store(), null, new ICanApplicationProtocolFactory[] { xcp });
            var properties = (CanNetwork.NetworkProperties)network.Properties;
            string failure = null;

            network.Connect(false, reason => failure = reason);
            Assert.Equal("No protocol found for: CANopen", failure);
            Assert.Null(builder.Channel);

            var device = new XcpProtocolProperties();
            device.LastConnectedDeviceIdentifiers = new[] { new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x100), new CanIdentifier(false, 0x101), "ECU") };
            properties.CurrentProtocol = device;
            Assert.Same(device, properties.Protocols[1]);
            Assert.True(network.CanConnect);

            network.Connect(false, reason => failure = reason);
            Assert.Same(device, xcp.Protocol);
            Assert.Same(builder.Channel, xcp.FilteredChannel);
            Assert.False(network.CanConnect);

            network.Disconnect();
            Assert.True(builder.Channel.IsDisposed);
            Assert.True(xcp.Aborted);
            Assert.True(network.CanConnect);
        }

        [Fact]
        public void TheDeviceStepFinishesWithTheDocumentOfTheDeviceTheSessionAlreadyHas()
        {
            var engine = new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Speed", 1, 20)));
            var network = new Bench(engine);
            Obtanix.DataAccess.Device device = network.CreateDevice(new DeviceBinding(engine.Session, null));
            device.OpenParameterDocument();
            IParameterDocument finished = null;
            var builder = new DeviceBuilder(network, true, (n, session, document) => finished = document, reason => { }, null, new InlineSynchronizer());
            builder.RequestToSelectDevice += n => builder.ContinueWithDevice(new DeviceBinding(engine.Session, null));

            builder.Build();

            Assert.NotNull(device.ParameterDocument);
            Assert.Same(device.ParameterDocument, finished);
        }

        [Fact]
        public void ADeviceChosenWhileItsSessionReconnectsIsBuiltOnceTheSessionIsBack()
        {
            var engine = new ObtanixSettings.Tests.Device(Sids.Build("Engine", Sids.Integer("Speed", 1, 20)));
            var network = new Bench(engine, false);
            bool reconnecting = false;
            IParameterDocument finished = null;
            var builder = new DeviceBuilder(network, true, (n, session, document) => finished = document, reason => { }, null, new InlineSynchronizer());
            builder.DeviceReconnecting += n => reconnecting = true;
            builder.RequestToSelectDevice += n => { engine.Session.Drop(); builder.ContinueWithDevice(new DeviceBinding(engine.Session, null)); };

            builder.Build();
            engine.Session.Connect(false);
            Assert.True(reconnecting);
            Assert.Null(finished);

            engine.Session.Connect(true);
            Assert.NotNull(finished);
            Assert.Same(engine.Session, finished.Session);
        }

        /// <summary>
        /// A network holding the fake device's session, from the start or once it connects; its
        /// documents are built on the fake device.
        /// </summary>
        private sealed class Bench : NetworkBase
        {
            private readonly ObtanixSettings.Tests.Device _device;

            public Bench(ObtanixSettings.Tests.Device device, bool connected = true) : base(new InlineSynchronizer(), new ParameterDocumentBuilder(device, null), null)
            {
                _device = device;
                if (connected) AddSession(device.Session);
            }

            public override INetworkProperties Properties { get { return null; } }
            public override IApplicationProtocolFactory ApplicationProtocolFactory { get { return null; } }
            public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed) { AddSession(_device.Session); }
            public override IParameterPollingGroup CreatePollingGroup() { return null; }
        }

        private sealed class Store : INetworkPropertiesStore
        {
            public INetworkProperties GetNetworkProperties(string key, INetworkProperties defaultProperties) { return defaultProperties; }
        }

        private sealed class ChannelBuilder : ICanChannelBuilder
        {
            public Channel Channel { get; private set; }
            public string CanChannelIdentifier { get { return "Ch 0:Loopback"; } }

            public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicaitonProtocolFactory, BaudRateMode baudRate)
            {
                return Channel = new Channel();
            }
        }

        private sealed class Channel : ICanChannel
        {
            public event CanMessageReceived MessageReceived;
            public event Action<string> UnrecoverableError;
            public void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended) { }
            public void Send(CanIdentifier identifier, byte[] data) { }
            public string Identifier { get { return "loopback"; } }
            public bool IsDisposed { get; private set; }
            public void Clear() { }
            public void Dispose() { IsDisposed = true; }
        }

        private sealed class Factory : ICanApplicationProtocolFactory
        {
            private readonly Func<IProtocolProperties, bool> _isCompatible;

            public Factory(Func<IProtocolProperties, bool> isCompatible) { _isCompatible = isCompatible; }

            public IProtocolProperties Protocol { get; private set; }
            public ICanChannel FilteredChannel { get; private set; }
            public bool Aborted { get; private set; }

            public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptoinRequired,
                Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
            {
                Protocol = protocolProperties;
            }

            public void AbortBuildingSessions() { Aborted = true; }
            public void ConfigureMessageFilter(ICanChannel canChannel) { FilteredChannel = canChannel; }
            public IParameterBuilder ParameterBuilder { get { return null; } }
            public bool IsCompatible(IProtocolProperties protocolProperties) { return _isCompatible(protocolProperties); }
            public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
                SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject) { return null; }
            public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated) { return null; }
            public void Dispose() { }
        }
    }
}
