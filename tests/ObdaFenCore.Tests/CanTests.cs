using System;
using System.Linq;
using System.Runtime.Serialization;
using canlibCLSNET;
using ObdaFen.Core.CAN;
using ObdaFen.Core.J1939;
using ObdaFen.Core.Messages;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class CanTests
    {
        [Fact]
        public void FramesCarryTheDriverFlags()
        {
            var extended = new CANMessage(10, 0x18FEF100, 3, new byte[] { 1, 2, 0xAB }, Canlib.canMSG_EXT);
            Assert.True(extended.IsExtended);
            Assert.False(extended.IsRemoteFrame);
            Assert.Equal("0x18FEF100x 3 01 02 AB", extended.ToString());

            var remote = new CANMessage(10, 0x7DF, 2, new byte[] { 0x0A, 0xFF, 0x55 }, Canlib.canMSG_STD | Canlib.canMSG_RTR);
            Assert.False(remote.IsExtended);
            Assert.True(remote.IsRemoteFrame);
            Assert.Equal("0x7DF 2 0A FF", remote.ToString());
        }

        [Fact]
        public void WithoutCanHardwareNothingGoesOnBus()
        {
            var connection = new CANConnection();
            Assert.Empty(connection.Channels);
            Assert.False(connection.IsConnected);
            Assert.False(connection.OpenChannel("Kvaser Leaf 0", 250000));

            var requests = new J1939RequestManager();
            requests.SourceAddress = 0x80;
            Assert.False(requests.PostRequest(null, 0xFEF1, 0x00));
            Assert.False(requests.IsConnected);
        }

        [Fact]
        public void BusStatisticsReadTheDriverCountersAndFlags()
        {
            var statistics = new CANBusStatistics();
            statistics.Update(new Canlib.canBusStatistics { extData = 12, stdData = 30, errFrame = 2, busLoad = 4299 }, Canlib.canStatus.canOK, 0x0002 | 0x0080);
            Assert.Equal(42, statistics.BusLoad);
            Assert.True(statistics.BusOff);
            Assert.True(statistics.TransmitError);
            Assert.False(statistics.ReceiveError);
            Assert.Equal("CANOK", statistics.DriverStatus);
            statistics.Reset();
            Assert.Equal(0, statistics.BusLoad);
            Assert.False(statistics.BusOff);
        }

        [Fact]
        public void ASavedStopAtEndSimulationMessageStillStopsAtItsEnd()
        {
            var message = new MotoSimSimulationCANMessage(0x100, "Speed", 10, new[] { 1.0, 2.0 }) { SimulationMode = SimulationMode.StopAtEnd };
            // Saved and read back the way a formatter does it (a BinaryFormatter itself needs WPF's
            // PresentationCore, which Mono lacks, for the message's Point3D method).
            var info = new SerializationInfo(typeof(MotoSimSimulationCANMessage), new FormatterConverter());
            message.GetObjectData(info, new StreamingContext());
            var restored = new MotoSimSimulationCANMessage(info, new StreamingContext());

            Assert.Equal(new[] { 1.0, 2.0, 2.0 }, new[] { restored.GetNextValueOrDefault(), restored.GetNextValueOrDefault(), restored.GetNextValueOrDefault() });
            Assert.False(restored.IsEnabled);
        }
    }
}
