using System;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Automation;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Tests;
using Xunit;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// A calling program's sessions over TCP/IP to an XCP device played on 127.0.0.1.
    /// </summary>
    public class SessionTests : IDisposable
    {
        private static string Item(string name, int address, string type, string limits = "")
        {
            return "<DataItem Name=\"" + name + "\" Access=\"ReadWrite\">" + type + "<InitialValue>0</InitialValue>" + limits +
                "<CommunicationProperties><XCP Address=\"" + address + "\"/></CommunicationProperties></DataItem>";
        }

        private const string Bytes = "<Array Size=\"3\"><Integer Size=\"8\" IsSigned=\"false\"/></Array>";

        private static readonly string Items = Item("Speed", 256, "<Integer Size=\"16\" IsSigned=\"true\"/>", "<Maximum>5000</Maximum>") +
            Item("SpeedHalf", 256, "<Integer Size=\"16\" IsSigned=\"true\"/><Expression>Speed 0.5 0</Expression>") +
            Item("Idle", 258, "<Integer Size=\"16\" IsSigned=\"true\"/>") + Item("Gain", 260, "<Integer Size=\"8\" IsSigned=\"false\"/>") +
            Item("Trim", 272, Bytes) + Item("Axis", 288, Bytes) + Item("Curve", 304, Bytes, "<Maximum>200</Maximum>") +
            "<LookupTable OutputArray=\"Curve\"><Index Name=\"Axis\" Input=\"Speed\"/></LookupTable>" +
            "<Group Name=\"Tuning\" Type=\"Settings\"><Parameter>Speed</Parameter><Parameter>Gain</Parameter></Group>" +
            "<Group Name=\"Half\" Type=\"Settings\"><Parameter>SpeedHalf</Parameter></Group>" +
            "<EventStatus Name=\"Alarms\"><Attribute Name=\"Code\" IsConst=\"true\"><Integer Size=\"16\" IsSigned=\"false\"/></Attribute>" +
            "<Attribute Name=\"Active\" IsConst=\"false\"><Integer Size=\"8\" IsSigned=\"false\"/></Attribute>" +
            "<Event Identifier=\"1\"><Constant>101</Constant></Event><Event Identifier=\"2\"><Constant>102</Constant></Event>" +
            "<CommunicationProperties><XCP Address=\"512\"/></CommunicationProperties><StateCommunicationProperties><XCP Address=\"500\"/></StateCommunicationProperties>" +
            "</EventStatus>";

        private readonly XcpTcpDevice _device = new XcpTcpDevice();
        private readonly IpNetwork _network;
        private readonly string _sidFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SessionTests()
        {
            Display.Ensure();
            Directory.CreateDirectory(_sidFolder);
            File.WriteAllText(Path.Combine(_sidFolder, new ApplicationIdentifier(XcpSlave.ApplicationName, ".sid").AsFilename),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"Engine\" Identifier=\"" + XcpSlave.ApplicationName + "\" " +
                "ApplicationDescription=\"Test application\">" + Items + "</ServiceInterfaceDefinition>", Encoding.UTF8);
            _network = Tasks.CreateIpNetwork();
        }

        public void Dispose()
        {
            _network.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void ASessionReadsAndWritesBasicValues()
        {
            BitConverter.GetBytes((short)1234).CopyTo(_device.Slave.Memory, 256);
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                Assert.Equal(XcpSlave.ApplicationName, session.ApplicationIdentifier);
                Value[] values = session.ReadValues(new[] { "Speed", "Gain", "SpeedHalf" });
                Assert.Equal("1234", values[0].ToString());
                Assert.Equal("0", values[1].ToString());
                Assert.Equal("617", values[2].ToString());
                // A computed value before its base value, and a name asked twice, are each read.
                Assert.Equal(new[] { "617", "1234", "617" }, session.ReadValues(new[] { "SpeedHalf", "Speed", "SpeedHalf" }).Select(v => v.ToString()));
                Assert.Equal(string.Empty, session.WriteValues(new[] { "SpeedHalf" }, new[] { "600" })[0]);
                Assert.Equal(1200, BitConverter.ToInt16(_device.Slave.Memory, 256));
                Assert.Equal("600", session.ReadValues(new[] { "SpeedHalf" })[0].ToString());
                // A computed value whose base value Speed refuses is refused under its own name; the call's other values are written.
                Assert.Equal(new[] { "Value 2600 is not valid for setting SpeedHalf.", string.Empty }, session.WriteValues(new[] { "SpeedHalf", "Gain" }, new[] { "2600", "9" }));
                Assert.Equal(new byte[] { 0xB0, 0x04, 9 }, new[] { _device.Slave.Memory[256], _device.Slave.Memory[257], _device.Slave.Memory[260] });
                // A computed value whose base value lies outside the base's limits (Speed at most 5000) is refused.
                Assert.False(new ObtanixSettings.Tests.Device(ObtanixSettings.Tests.Sids.Build("Engine", Items)).Document.Parameter(new ParameterName("SpeedHalf")).IsValidValue(new TextValue("3000")));
                // A group of only computed items is refused, as their base is not read.
                Assert.Equal("Failed to save settings: Not every setting could be read from the device. See the Diagnostic Log for details.",
                    Assert.Throws<Exception>(() => session.SaveSettings(Path.Combine(_sidFolder, "half.wset"), new[] { "Half" }, null)).Message);

                string[] errors = session.WriteValues(new[] { "Speed" }, new[] { "-7" });
                Assert.Equal(string.Empty, errors[0]);
                Assert.Equal(-7, BitConverter.ToInt16(_device.Slave.Memory, 256));

                BitConverter.GetBytes((short)9000).CopyTo(_device.Slave.Memory, 256);
                Assert.Equal("Value for Speed not available.", session.ReadValues(new[] { "Speed" })[0].ErrorMessage);
            }
        }

        [Fact]
        public void ABaseValueWrittenBesideARefusedComputedValueIsStillWritten()
        {
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                Assert.Equal(new[] { string.Empty, "Value abc is not valid for setting SpeedHalf." }, session.WriteValues(new[] { "Speed", "SpeedHalf" }, new[] { "100", "abc" }));
                Assert.Equal(100, BitConverter.ToInt16(_device.Slave.Memory, 256));
            }
        }

        [Fact]
        public void AComputedValueAndThenItsBaseValueAreWrittenInOneCall()
        {
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                Assert.Equal(new[] { string.Empty, string.Empty }, session.WriteValues(new[] { "SpeedHalf", "Speed" }, new[] { "50", "100" }));
                Assert.Equal(100, BitConverter.ToInt16(_device.Slave.Memory, 256));
            }
        }

        [Fact]
        public void ASessionReadsAndWritesArraysAndLookupTables()
        {
            new byte[] { 1, 2, 3 }.CopyTo(_device.Slave.Memory, 272);
            new byte[] { 10, 20, 30 }.CopyTo(_device.Slave.Memory, 288);
            new byte[] { 7, 8, 9 }.CopyTo(_device.Slave.Memory, 304);
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                Assert.Equal("1, 2, 3", session.ReadArrays(new[] { "Trim" })[0].ToString());
                Assert.Equal(new[] { "1, 2, 3", "1, 2, 3" }, session.ReadArrays(new[] { "Trim", "Trim" }).Select(v => v.ToString()));
                LookupTableValue table = session.ReadLookupTables(new[] { "Curve" })[0];
                Assert.Equal("10, 20, 30, 7, 8, 9", table.ToString());
                Assert.Equal(new[] { table.ToString(), table.ToString() }, session.ReadLookupTables(new[] { "Curve", "Curve" }).Select(v => v.ToString()));

                Assert.Equal(string.Empty, session.WriteArrays(new[] { "Trim" }, new[] { new[] { "4", "5", "6" } })[0]);
                var changed = new LookupTableValue(DateTime.Now, null, new[] { new IConvertible[] { 11, 21, 31 } }, new IConvertible[] { 70, 80, 90 });
                Assert.Equal(string.Empty, session.WriteLookupTables(new[] { "Curve" }, new[] { changed })[0]);
                Assert.Equal(new byte[] { 4, 5, 6, 11, 21, 31, 70, 80, 90 },
                    new[] { 272, 288, 304 }.SelectMany(a => _device.Slave.Memory.Skip(a).Take(3)).ToArray());

                _device.Slave.Memory[304] = 250;
                Assert.Equal("Value for Curve not available.", session.ReadLookupTables(new[] { "Curve" })[0].ErrorMessage);
            }
        }

        [Fact(Timeout = 30000)]
        public async System.Threading.Tasks.Task ValuesThatDoNotParseOrFitAreRefusedByNameAndTheOthersWritten()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
                {
                    Assert.Equal(new[] { "Value 9000 is not valid for setting Speed.", "Value abc is not valid for setting Gain.", string.Empty },
                        session.WriteValues(new[] { "Speed", "Gain", "Idle" }, new[] { "9000", "abc", "-7" }));
                    Assert.Equal(new[] { "Value 4 999 6 is not valid for setting Trim.", "Value 1 2 is not valid for setting Axis." },
                        session.WriteArrays(new[] { "Trim", "Axis" }, new[] { new[] { "4", "999", "6" }, new[] { "1", "2" } }));
                    var table = new LookupTableValue(DateTime.Now, null, new[] { new IConvertible[] { 11, 21, 31 } }, new IConvertible[] { 70, 400, 90 });
                    Assert.Equal("Value 70 400 90 is not valid for setting Curve.", session.WriteLookupTables(new[] { "Curve" }, new[] { table })[0]);
                }
            });
            Assert.Equal(new byte[] { 0, 0, 0xF9, 0xFF, 0 }, _device.Slave.Memory.Skip(256).Take(5).ToArray());
            Assert.Equal(new byte[9], new[] { 272, 288, 304 }.SelectMany(a => _device.Slave.Memory.Skip(a).Take(3)).ToArray());
        }

        [Fact]
        public void DeviceSettingsAreSavedToAFileComparedAndLoaded()
        {
            BitConverter.GetBytes((short)1234).CopyTo(_device.Slave.Memory, 256);
            string file = Path.Combine(_sidFolder, "engine.wset");
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                var tuning = new[] { "Tuning" };
                Assert.Equal("Invalid group name: Fuel", Assert.Throws<Exception>(() => session.SaveSettings(file, new[] { "Fuel" }, null)).Message);
                session.SaveSettings(file, tuning, "before tuning");
                Assert.True(session.DeviceSettingsMatch(file, tuning));

                session.WriteValues(new[] { "Speed" }, new[] { "99" });
                Assert.False(session.DeviceSettingsMatch(file, tuning));

                session.LoadSettings(file, true);
                Assert.Equal(1234, BitConverter.ToInt16(_device.Slave.Memory, 256));
                Assert.True(session.DeviceSettingsMatch(file, tuning));
                // XCP devices keep no non-volatile save: the API reports it.
                Assert.Equal("Failed to save to nonvolatile memory: Saving values is not supported by " + XcpSlave.ApplicationName + "-127.0.0.1",
                    Assert.Throws<Exception>(() => session.SaveToNonvolatileMemory()).Message);
            }
        }

        [Fact]
        public void AnUnreachableDeviceFailsTheSession()
        {
            int port = _device.Port;
            _device.Dispose();
            var error = Assert.ThrowsAny<Exception>(() => _network.CreateXcpTcpSession("127.0.0.1", port, _sidFolder));
            Assert.StartsWith("Failed to connect", error.Message);
        }

        [Fact]
        public void ASessionReadsTheDevicesEvents()
        {
            new byte[] { 1, 0, 0, 0, 2, 0 }.CopyTo(_device.Slave.Memory, 500);
            new byte[] { 2, 0, 1, 1, 0, 0 }.CopyTo(_device.Slave.Memory, 512);
            using (Session session = _network.CreateXcpTcpSession("127.0.0.1", _device.Port, _sidFolder))
            {
                Event[] events = session.ReadEvents("Alarms").Data;
                Assert.Equal(new[] { "2 102 1", "1 101 0" }, events.Select(e => e.GetAttributeValue("ID") + " " + e.GetAttributeValue("Code") + " " + e.GetAttributeValue("Active")));
                Assert.Equal("Event parameter cannot be found.", Assert.Throws<ArgumentException>(() => session.ReadEvents("Faults")).Message);
            }
        }
    }
}
