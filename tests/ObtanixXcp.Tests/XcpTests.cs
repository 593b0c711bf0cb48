using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Firmware;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;
using Xunit;

namespace Obtanix.Xcp.Tests
{
    public class XcpTests : IDisposable
    {
        private readonly ThreadSynchronizer _sync = new ThreadSynchronizer();
        private readonly XcpSlave _slave = new XcpSlave();
        private readonly Can.ApplicationProtocolFactory _factory;
        private readonly ISession _session;

        public XcpTests()
        {
            var channel = new DeviceChannel(_slave.Answer);
            var properties = new XcpProtocolProperties();
            properties.LastConnectedDeviceIdentifiers = new[] { new XcpProtocolProperties.DeviceIdentifier(XcpSlave.CommandId, XcpSlave.ResponseId, "slave") };
            _factory = new Can.ApplicationProtocolFactory(_sync);
            ISession created = null;
            _sync.Run(() => _factory.BuildSessions(channel, properties, false, e => { throw e; }, s => created = s, id => false));
            _session = created;
            DeviceChannel.WaitFor(() => _session.IsConnected);
        }

        public void Dispose()
        {
            _sync.Run(() => { _session.Dispose(); _factory.Dispose(); });
            _sync.Dispose();
        }

        private IBasicParameter Parameter(uint address, IDataTypeDescriptor type)
        {
            var descriptor = new ParameterDescriptor("P", new CommunicationProperties(null, null, address), null, AccessType.ReadWrite, false, type, null, null, null);
            return _sync.Run(() => _factory.ParameterBuilder.Parameter(descriptor, _session, null));
        }

        private bool Write(IBasicParameter parameter, string value)
        {
            bool? result = null;
            _sync.Run(() => parameter.WriteValue(new TextValue(value), ok => result = ok));
            DeviceChannel.WaitFor(() => result.HasValue);
            return result.Value;
        }

        private IBasicParameter Read(IBasicParameter parameter)
        {
            var updated = false;
            _sync.Run(() => { parameter.SubscribeValueUpdatedNoImmediateCallback(p => updated = true); parameter.UpdateValue(); });
            DeviceChannel.WaitFor(() => updated);
            return parameter;
        }

        private T Execute<T>(T operation) where T : XcpOperation
        {
            var done = false;
            operation.CommunicationFailed += () => done = true;
            _sync.Run(() => ((Session)_session).Connection.Execute(operation));
            DeviceChannel.WaitFor(() => done || !((Session)_session).Connection.HasPendingExchanges);
            return operation;
        }

        [Fact]
        public void ConnectingIdentifiesTheApplicationAndTakesTheSlavesLimits()
        {
            Assert.Equal(XcpSlave.ApplicationName, _session.ApplicationId.ToString());
            Assert.Equal(XcpSlave.ApplicationName + "-" + XcpSlave.CommandId, _session.DeviceNetworkId);
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0xFA, 0xF5 }, _slave.Commands.Take(4));  // the name comes in three frames
            var connection = ((Session)_session).Connection;
            Assert.Equal(8, connection.RequestByteCountLimit);
            Assert.Equal(4, connection.MaximumBlockSize);
            Assert.True(connection.IsLittleEndian && connection.SupportsApplicationLoading);
        }

        [Fact]
        public void ParametersAreUploadedAndDownloaded()
        {
            BitConverter.GetBytes(1234567).CopyTo(_slave.Memory, 0x100);
            var value = Read(Parameter(0x100, new IntegerDescriptor(32, true)));
            Assert.Equal("1234567", value.TextValue.AsString());

            Assert.True(Write(value, "-2"));
            Assert.Equal(-2, BitConverter.ToInt32(_slave.Memory, 0x100));
            Assert.Contains((byte)0xF6, _slave.Commands);
        }

        [Fact]
        public void LongValuesAreDownloadedInBlocks()
        {
            var data = Enumerable.Range(1, 40).Select(i => (byte)i).ToArray();
            var load = Execute(new LoadSoftboot(0x2000, true, 4, TimeSpan.Zero, data, null, null));
            Assert.True(load.DidSucceed);
            Assert.Equal(data, _slave.Memory.Skip(0x2000).Take(40));
            Assert.Contains((byte)0xEF, _slave.Commands);
        }

        [Fact]
        public void SeedAndKeyUnlockProgramming()
        {
            var config = _session.SidDocument.XcpApplicationProtocolConfiguration;
            var status = new GetStatus(config);
            Assert.True(Execute(new SingleCommandOperation(status, null)).DidSucceed);
            Assert.True(status.ProgrammingProtectedBySeedKey);

            var seed = Execute(new GetResourceSeed(Resource.Pgm, null));
            Assert.True(seed.DidSucceed);
            var unlock = Execute(new UnlockResource(XcpSlave.KeyFor(seed.Seed.EncodedData), null));
            Assert.True(unlock.DidSucceed && unlock.ResourceUnlocked(CurrentResourceProtection.Pgm));
        }

        [Fact]
        public void AWrongKeyIsRefused()
        {
            Execute(new GetResourceSeed(Resource.Pgm, null));
            var unlock = Execute(new UnlockResource(new byte[] { 1, 2, 3, 4 }, null));
            Assert.False(unlock.DidSucceed);
            Assert.Equal(0x10, _slave.Protection);
        }

        private sealed class Firmware : IFirmware
        {
            public IFirmwareLoader Loader;
            public readonly byte[] Softboot = { 9, 8, 7, 6, 5, 4, 3, 2, 1 };
            public readonly byte[] Application = Enumerable.Range(0, 30).Select(i => (byte)(i * 3)).ToArray();
            private int _step;
            public long TotalUpdateSize { get { return Softboot.Length + Application.Length; } }
            public string SidId { get { return XcpSlave.ApplicationName; } }
            public bool RequiresSoftBootLoading { get { return true; } }
            public bool IsCompatible(string platformId) { return true; }
            public void Dispose() { }
            public void Load(IFirmwareLoader firmwareLoader) { Loader = firmwareLoader; Loader.PrepareForLoading(0x3000, 0x4000); }
            public void PrepareFinished() { Loader.WriteSoftBoot(0x1000, Softboot, Softboot.Length); }
            public void SoftbootStarted() { Loader.Write(0x3000, Application, Application.Length); }
            public bool AllBlocksLoaded() { return true; }
            public void WriteFinished()
            {
                if (_step++ == 0) Loader.StartSoftBoot();
                else Loader.FinishLoad();
            }
        }

        [Fact]
        public void FirmwareIsLoadedThroughTheSoftboot()
        {
            var firmware = new Firmware();
            string failure = null;
            var finished = false;
            long written = 0;
            _slave.Protection = 0;
            _sync.Run(() => new FirmwareLoader(firmware, null, _session).StartLoading(() => finished = true, f => failure = f, s => { }, f => { }, n => written = n, () => { }));
            DeviceChannel.WaitFor(() => finished || failure != null);

            Assert.Null(failure);
            Assert.Equal(firmware.Softboot, _slave.Memory.Skip(0x1000).Take(9));
            Assert.Equal(firmware.Application, _slave.Memory.Skip(0x3000).Take(30));
            Assert.Equal(new uint[] { 0x3000, 30 }, _slave.Cleared);
            Assert.Equal(39, written);
            Assert.Equal(new byte[] { 0xCC, 0xD2, 0xD1, 0xD0, 0xCA, 0xC8, 0xCF }, _slave.Commands.Where(c => c >= 0xC8 && c <= 0xD2).Distinct());
        }

        [Fact]
        public void AnErrorResponseFailsTheRequest()
        {
            var refused = Read(Parameter(_slave.RefusedAddress, new IntegerDescriptor(16, false)));
            Assert.False(refused.IsValued);

            var firmware = new Firmware();
            string failure = null;
            _sync.Run(() => new FirmwareLoader(firmware, null, _session).StartLoading(() => { }, f => failure = f, s => { }, f => { }, n => { }, () => { }));
            DeviceChannel.WaitFor(() => failure != null);
            Assert.Equal("Error clearing application memory.", failure);
            Assert.True(_session.IsConnected);
        }
    }
}
