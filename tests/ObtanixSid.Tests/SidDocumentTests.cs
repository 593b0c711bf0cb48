using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid.Tests
{
    [TestFixture]
    public class SidDocumentTests
    {
        private const string Header =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
            "xsi:noNamespaceSchemaLocation=\"{0}\" Specification=\"TestSpec\" Identifier=\"Test App 1.0\" ApplicationDescription=\"Test application\">";

        private const string DeviceSpecification =
            "<DataItem Name=\"Speed\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/>" +
            "<InitialValue>100</InitialValue><Minimum>-50</Minimum><Maximum>500</Maximum><Units>rpm</Units>" +
            "<Security Operation=\"Write\" Level=\"2\"/></DataItem>" +
            "<DataItem Name=\"Gain\" Handle=\"2\" Access=\"ReadWrite\"><FixedReal Whole=\"8\" Fraction=\"8\"/></DataItem>" +
            "<DataItem Name=\"Table\" Handle=\"3\" Access=\"ReadWrite\"><Array Size=\"4\"><Integer Size=\"8\" IsSigned=\"false\"/></Array></DataItem>" +
            "<NonVolatileProtocol Type=\"NonVolatileGroup\"/>" +
            "<Function Name=\"SaveValues\" InvokeValue=\"1\"><InvokeDataItem Name=\"SaveInvoke\" Handle=\"10\" Access=\"ReadWrite\">" +
            "<Integer Size=\"32\" IsSigned=\"false\"/></InvokeDataItem></Function>" +
            "<SecurityProtocol-ServlinkMsg><Level Name=\"Operator\" Number=\"1\"/><Level Name=\"Service\" Number=\"2\"/></SecurityProtocol-ServlinkMsg>" +
            "<EventStatus Name=\"Alarms\"><Attribute Name=\"Code\" IsConst=\"true\"><Integer Size=\"16\" IsSigned=\"false\"/></Attribute>" +
            "<Event Identifier=\"1\"><Constants>7</Constants><Description>Overspeed</Description></Event>" +
            "<CommunicationProperties><Servlink Handle=\"20\"/></CommunicationProperties>" +
            "<StateCommunicationProperties><Servlink Handle=\"21\"/></StateCommunicationProperties></EventStatus>";

        private static string Sid(string body, string schema = "Sid22.xsd")
        {
            return string.Format(Header, schema) + body + "</ServiceInterfaceDefinition>";
        }

        private static string DataItem(string name, int handle, string access, string dataType)
        {
            return string.Format("<DataItem Name=\"{0}\" Handle=\"{1}\" Access=\"{2}\">{3}</DataItem>", name, handle, access, dataType);
        }

        private static Stream AsStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private class RecordingCallback : ISidDifferencesCallback
        {
            public readonly List<string> Events = new List<string>();

            public void ParameterRemoved(IParameterDescriptor otherParameterDescriptor)
            {
                Events.Add("removed " + otherParameterDescriptor.Name);
            }

            public void ParameterAdded(IParameterDescriptor referenceParameterDescriptor)
            {
                Events.Add("added " + referenceParameterDescriptor.Name);
            }

            public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
            {
                Events.Add("changed " + referenceParameterDescriptor.Name + ": " + string.Join(",", differences));
            }
        }

        [Test]
        public void ReadsSpecificationFileIntoDescriptors()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sid");
            File.WriteAllText(path, Sid(DeviceSpecification));
            try
            {
                using (var sid = new SidDocument(path))
                {
                    Assert.AreEqual("TestSpec", sid.Specification);
                    Assert.AreEqual("Test App 1.0", sid.Identifier.ToString());

                    var speed = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Speed")];
                    Assert.AreEqual(new IntegerDescriptor(16, true), speed.DataTypeDescriptor);
                    Assert.AreEqual("100", speed.InitialValue.AsString());
                    Assert.AreEqual("-50", speed.Minimum.ConstantValue.AsString());
                    Assert.AreEqual("rpm", speed.Units);
                    Assert.AreEqual(2, speed.WriteSecurityLevel);

                    var gain = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Gain")];
                    Assert.AreEqual("1.50", ((INumericDescriptor)gain.DataTypeDescriptor).Format(new TextValue("1.5"), "F2", CultureInfo.InvariantCulture));

                    var table = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("Table")];
                    Assert.AreEqual(4, ((IArrayDescriptor)table.DataTypeDescriptor).Size);

                    Assert.AreEqual(NonVolatileProtocolType.NonVolatileGroup, sid.NonVolatileProtocol);
                    Assert.AreEqual("SaveInvoke", sid.NonVolatileGroupSaveFunction.InvokeParameterDescriptor.Name.DisplayName);

                    Assert.IsTrue(sid.SupportsServlinkSecurity);
                    Assert.AreEqual(new[] { "Operator", "Service" }, sid.SecurityDescriptor.SecurityLevels.Select(level => level.Name).ToArray());

                    var alarms = (EventStatusDescriptor)sid.EventStatusDescriptors[new ParameterName("Alarms")];
                    Assert.AreEqual(1, alarms.Events.Single().Identifier);
                    Assert.AreEqual("Overspeed", alarms.Events.Single().Description);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void ReadsGZipCompressedSpecificationFromStream()
        {
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
            {
                var bytes = Encoding.UTF8.GetBytes(Sid(DataItem("Speed", 1, "ReadWrite", "<Integer Size=\"16\" IsSigned=\"true\"/>")));
                gzip.Write(bytes, 0, bytes.Length);
            }
            compressed.Position = 0;

            using (var sid = new SidDocument(compressed))
            {
                Assert.AreEqual("TestSpec", sid.Specification);
                Assert.IsTrue(sid.ParameterDescriptors.Contains(new ParameterName("Speed")));
            }
        }

        [Test]
        public void UnsupportedSchemaVersionIsRejectedAsInvalidFormat()
        {
            using (var sid = new SidDocument(AsStream(Sid(string.Empty, "Sid1.xsd"))))
            {
                var exception = Assert.Throws<FormatException>(() => { var specification = sid.Specification; });
                Assert.IsInstanceOf<System.Xml.XmlException>(exception.InnerException);
            }
        }

        [Test]
        public void CompareReportsRemovedAddedAndChangedParameters()
        {
            const string int16 = "<Integer Size=\"16\" IsSigned=\"true\"/>";
            var reference = new SidDocument(AsStream(Sid(
                DataItem("Kept", 1, "ReadWrite", int16) + DataItem("Dropped", 2, "ReadWrite", int16))));
            var other = new SidDocument(AsStream(Sid(
                DataItem("Kept", 1, "ReadOnly", "<Integer Size=\"32\" IsSigned=\"true\"/>") + DataItem("New", 3, "ReadWrite", int16))));
            var callback = new RecordingCallback();

            reference.Compare(other, callback);

            Assert.That(callback.Events, Is.EquivalentTo(new[]
            {
                "removed Dropped",
                "added New",
                "changed Kept: DataType,AccessType,RangeLimit"
            }));
        }

        [Test]
        public void CompareReportsAParameterThatBecameAnArrayAsADataTypeChange()
        {
            var reference = new SidDocument(AsStream(Sid(DataItem("Level", 1, "ReadWrite", "<Integer Size=\"8\" IsSigned=\"false\"/>"))));
            var other = new SidDocument(AsStream(Sid(DataItem("Level", 1, "ReadWrite", "<Array Size=\"2\"><Integer Size=\"8\" IsSigned=\"false\"/></Array>"))));
            var callback = new RecordingCallback();

            reference.Compare(other, callback);

            Assert.AreEqual(new[] { "changed Level: DataType" }, callback.Events);
        }

        [Test]
        public void BitVectorFieldsAreReadAndPackedIntoTheirOwnBits()
        {
            var sid = new SidDocument(AsStream(Sid(
                "<Enumeration Name=\"Modes\"><Element Name=\"Reverse\" Value=\"-1\"/><Element Name=\"Stop\" Value=\"0\"/><Element Name=\"Forward\" Value=\"1\"/></Enumeration>" +
                "<DataItem Name=\"Drive\" Handle=\"4\" Access=\"ReadWrite\"><BitVector Size=\"16\" IsSigned=\"false\"><!-- drive bits -->" +
                "<Field Name=\"Mode\" Position=\"0\" Size=\"2\" IsSigned=\"true\" Enumeration=\"Modes\"/><Field Name=\"Run\" Position=\"2\" Size=\"1\"/>" +
                "<Field Name=\"OverRun\" Position=\"3\" Size=\"1\"/></BitVector><InitialValue>3</InitialValue></DataItem>")));
            Func<string, ParameterDescriptor> field = name => (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Drive-" + name)];
            var drive = (BitFieldsDescriptor)((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Drive")]).DataTypeDescriptor;

            Assert.AreEqual("Reverse", field("Mode").InitialValue.AsString());
            var values = new Dictionary<ParameterDescriptor, TextValue>
            {
                { field("OverRun"), new TextValue("True") }, { field("Run"), new TextValue("False") }, { field("Mode"), new TextValue("Reverse") }
            };
            Assert.AreEqual("11", drive.CreateValue(values, new TextValue("0")).AsString());
        }

        [Test]
        public void AFullLengthStringIsReadWithoutTheValueAfterIt()
        {
            var sid = new SidDocument(AsStream(Sid(DataItem("Code", 5, "ReadWrite", "<String MaximumSize=\"4\" Encoding=\"ASCII\"/>"))
                .Replace("ApplicationDescription=", "NullTerminateMaxLengthStrings=\"false\" ApplicationDescription=")));
            var code = ((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Code")]).DataTypeDescriptor;
            var stream = new Obtanix.Utility.MemoryDataStream();
            code.WriteValueToStream(new TextValue("ABCD"), stream);
            code.WriteValueToStream(new TextValue("EF"), stream);
            stream.Position = 0;

            Assert.AreEqual("ABCD", code.ReadValueFromStream(stream).AsString());
            Assert.AreEqual("EF", code.ReadValueFromStream(stream).AsString());
        }

        [Test]
        public void AServlinkDataAccessPasswordFollowsTheFileTermination()
        {
            var sid = new SidDocument(AsStream(Sid("<SecurityProtocols><Servlink><DataAccess>" +
                    "<PasswordDataItem Name=\"Pw\" Handle=\"30\" Access=\"ReadWrite\"><String MaximumSize=\"4\" Encoding=\"ASCII\"/></PasswordDataItem>" +
                    "<LevelDataItem Name=\"Lv\" Handle=\"31\" Access=\"ReadWrite\"><Integer Size=\"8\" IsSigned=\"false\"/></LevelDataItem>" +
                    "<RandomDataItem Name=\"Rn\" Handle=\"32\" Access=\"ReadOnly\"><Integer Size=\"32\" IsSigned=\"false\"/></RandomDataItem>" +
                    "</DataAccess></Servlink></SecurityProtocols>")
                .Replace("ApplicationDescription=", "NullTerminateMaxLengthStrings=\"false\" ApplicationDescription=")));
            var password = (StringDescriptor)sid.SecurityDescriptor.ServlinkDASecurityDescriptor.PasswordDescriptor.DataTypeDescriptor;

            Assert.AreEqual(4, password.ByteCount);
        }

        [Test]
        public void ARawWgTimeValueCountsMilliseconds()
        {
            var wgTime = new WgTimeDescriptor(WgTimeDescriptor.WgTimeType.TimeSpan);

            Assert.AreEqual(90.5, wgTime.ConvertToPrimitive(new TextValue("90 500")));
            Assert.AreEqual(0, wgTime.Compare(new TextValue("90 500"), wgTime.CreateValue("90 500")));
        }
    }
}
