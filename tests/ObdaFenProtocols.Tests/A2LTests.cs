using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Commands;
using ObdaFen.Protocols.Xcp.Interfaces;
using Xunit;

namespace ObdaFenProtocols.Tests
{
    public class A2LTests : IDisposable
    {
        private const string A2L = @"ASAP2_VERSION 1 60
/begin PROJECT
  TestProject
  ""Test project""
  /begin MODULE ECU
    ""Test module""
    /begin COMPU_METHOD
      CM_RPM
      ""engine speed""
      RAT_FUNC
      ""%6.2""
      ""rpm""
      COEFFS 0 8 100 0 0 1
    /end COMPU_METHOD
    /begin COMPU_METHOD
      CM_STATE
      ""state""
      TAB_VERB
      ""%0.0""
      """"
      COMPU_TAB_REF VT_STATE
    /end COMPU_METHOD
    /begin COMPU_VTAB
      VT_STATE
      ""state table""
      TAB_VERB
      2
      0 ""OFF""
      1 ""ON""
      DEFAULT_VALUE ""UNKNOWN""
    /end COMPU_VTAB
    /begin MEASUREMENT EngineSpeed ""Engine speed"" UWORD CM_RPM 1 100 0 8000
      ECU_ADDRESS 0x1000
    /end MEASUREMENT
    /begin MEASUREMENT PumpState ""Pump state"" UBYTE CM_STATE 1 100 0 1
      ECU_ADDRESS 0x1002
    /end MEASUREMENT
  /end MODULE
/end PROJECT
";

        private readonly string mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public A2LTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private sealed class Recorder : IProgress<A2LParserStatusReport>
        {
            public readonly List<string> Statuses = new List<string>();
            public void Report(A2LParserStatusReport value) { lock (Statuses) Statuses.Add(value.Status); }
        }

        private ASAPDevice Load(string text, Recorder recorder = null)
        {
            string path = Path.Combine(mFolder, "test.a2l");
            File.WriteAllText(path, text);
            ASAPDatabase database = new A2LParser(path, false).Load(recorder, CancellationToken.None).Result;
            return database.ASAPDevices.Values.Single();
        }

        [Fact]
        public void ParsesModuleIntoDatabase()
        {
            ASAPDevice device = Load(A2L);

            Assert.Equal("ECU", device.Name);
            Assert.Equal(new[] { "EngineSpeed", "PumpState" }, device.Measurements.Keys.OrderBy(k => k));
            Assert.Equal(0x1000, device.Measurements["EngineSpeed"].ECUAddress);
            Assert.Equal(CONVERSION_TYPE.RAT_FUNC, device.ComputeMethods["CM_RPM"].ConversionType);
            Assert.Equal("UNKNOWN", device.ComputeVerbalTables["VT_STATE"].DefaultValue);
        }

        [Fact]
        public void MalformedFileIsReportedThroughStatusReport()
        {
            var recorder = new Recorder();
            string broken = A2L.Replace("UWORD CM_RPM 1 100 0 8000", "UWORD CM_RPM 1 100 0");

            var error = Assert.Throws<AggregateException>(() => Load(broken, recorder));

            Assert.IsType<XCPException>(error.GetBaseException());
            Assert.Contains(recorder.Statuses, status => status.StartsWith("Fatal Error:") && status.Contains("Invalid default measurement!"));
        }

        [Fact]
        public void PointDecimalsAreReadOnAMachineWhoseCultureUsesACommaAsSeparator()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Measurement speed = Load(A2L.Replace("UWORD CM_RPM 1 100 0 8000", "UWORD CM_RPM 1 0.5 -0.5 7999.5")).Measurements["EngineSpeed"];

                Assert.Equal(new[] { 0.5f, -0.5f, 7999.5f }, new[] { speed.Accuracy, speed.LowerLimit, speed.UpperLimit });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConvertsRawValuesWithTheComputationMethods()
        {
            ASAPDevice device = Load(A2L);

            IXCPValueConverter speedConverter = device.Measurements["EngineSpeed"].Converter;
            IConvertible speed = speedConverter.ConvertFromMemory(new byte[] { 0x84, 0x03 }, 0, true);
            var written = new byte[2];
            speedConverter.ConvertToMemory(50.0, written, 0, true);
            IConvertible on = device.Measurements["PumpState"].Converter.ConvertFromMemory(new byte[] { 1 });
            IConvertible unknown = device.Measurements["PumpState"].Converter.ConvertFromMemory(new byte[] { 7 });

            Assert.Equal(100.0, speed.ToDouble(null));
            Assert.Equal(new byte[] { 0xF4, 0x01 }, written);
            Assert.Equal("ON", ((XCPEnumeratedValue)on).StringValue);
            Assert.Equal("UNKNOWN", ((XCPEnumeratedValue)unknown).StringValue);
        }

        [Fact]
        public void MemorySegmentAddressMappingRemapsCharacteristics()
        {
            string a2l = A2L.Replace("  /end MODULE", @"    /begin MOD_PAR ""params""
      /begin MEMORY_SEGMENT Cal ""calibration"" DATA FLASH INTERN 0x4000 0x100 -1 -1 -1 -1 -1
        /begin IF_DATA XCP
          /begin SEGMENT 0 2 0 0 0
            /begin CHECKSUM XCP_ADD_44 MAX_BLOCK_SIZE 0xFFFF EXTERNAL_FUNCTION """" /end CHECKSUM
            /begin PAGE 0 ECU_ACCESS_DONT_CARE XCP_READ_ACCESS_DONT_CARE XCP_WRITE_ACCESS_NOT_ALLOWED /end PAGE
            /begin PAGE
              1
              ECU_ACCESS_DONT_CARE
              XCP_READ_ACCESS_DONT_CARE
              XCP_WRITE_ACCESS_DONT_CARE
            /end PAGE
            /begin ADDRESS_MAPPING 0x4000 0x8000 0x100 /end ADDRESS_MAPPING
          /end SEGMENT
        /end IF_DATA
      /end MEMORY_SEGMENT
    /end MOD_PAR
    /begin RECORD_LAYOUT
      RL_UWORD
      FNC_VALUES 1 UWORD COLUMN_DIR DIRECT
    /end RECORD_LAYOUT
    /begin CHARACTERISTIC IdleSpeed ""Idle speed"" VALUE 0x4010 RL_UWORD 0 CM_RPM 0 8000
    /end CHARACTERISTIC
  /end MODULE");

            ASAPDevice device = Load(a2l);

            Segment segment = device.ModParameters.MemorySegments.Single().Segment;
            Assert.Equal(new[] { 0, 1 }, segment.Pages.Select(p => p.PageNumber));
            Assert.Equal(CHECKSUM.XCP_ADD_44, segment.CheckSum.Value.CheckSumType);
            Assert.Equal(0xFFFF, segment.CheckSum.Value.MaxBlockSize);
            Assert.Equal(0x8010, device.Characteristics["IdleSpeed"].ECUAddress);
        }

        [Fact]
        public void CurvesAndMapsConvertOneValuePerAxisPoint()
        {
            const string axis = @"
      /begin AXIS_DESCR
        FIX_AXIS
        EngineSpeed
        CM_RPM
        {0}
        0
        8000
        FIX_AXIS_PAR_DIST 0 100 {0}
      /end AXIS_DESCR";
            string a2l = A2L.Replace("  /end MODULE", @"    /begin MOD_PAR ""params""
    /end MOD_PAR
    /begin RECORD_LAYOUT
      RL_UWORD
      FNC_VALUES 1 UWORD COLUMN_DIR DIRECT
    /end RECORD_LAYOUT
    /begin CHARACTERISTIC IdleCurve ""Idle speed curve"" CURVE 0x4010 RL_UWORD 0 CM_RPM 0 8000" + string.Format(axis, 5) + @"
    /end CHARACTERISTIC
    /begin CHARACTERISTIC IdleMap ""Idle speed map"" MAP 0x4020 RL_UWORD 0 CM_RPM 0 8000" + string.Format(axis, 5) + string.Format(axis, 3) + @"
    /end CHARACTERISTIC
  /end MODULE");

            ASAPDevice device = Load(a2l);
            var curve = (XCPNumericVectorValue)device.Characteristics["IdleCurve"].Converter.ConvertFromMemory(
                new byte[] { 0x84, 0x03, 0x84, 0x03, 0x84, 0x03, 0x84, 0x03, 0xE4, 0x0C }, 0, true);
            var map = (XCPNumericVectorValue)device.Characteristics["IdleMap"].Converter.ConvertFromMemory(new byte[30], 0, true);

            Assert.Equal(new[] { 100.0, 100.0, 100.0, 100.0, 400.0 }, Enumerable.Range(0, curve.Length).Select(i => curve[i]));
            Assert.Equal(15, map.Length);
        }

        [Fact]
        public void AxisPointsOnOneLineAndFormulaMethodsAreLoaded()
        {
            string a2l = A2L.Replace("  /end MODULE", @"    /begin MOD_PAR ""params""
    /end MOD_PAR
    /begin COMPU_METHOD
      CM_TWICE
      ""twice""
      FORM
      ""%6.2""
      """"
      /begin FORMULA
        ""X1*2""
      /end FORMULA
    /end COMPU_METHOD
    /begin RECORD_LAYOUT
      RL_AXIS
      AXIS_PTS_X 1 UWORD INDEX_INCR DIRECT
    /end RECORD_LAYOUT
    /begin AXIS_PTS SpeedAxis ""speed axis"" 0x4100 EngineSpeed RL_AXIS 0 CM_RPM 4 0 8000
    /end AXIS_PTS
    /begin AXIS_PTS
TorqueAxis
""torque // axis""
0x4200
EngineSpeed
RL_AXIS
0
CM_RPM
4
0
8000
    /end AXIS_PTS
  /end MODULE");

            ASAPDevice device = Load(a2l);

            Assert.Equal("X1*2", device.ComputeMethods["CM_TWICE"].Formula.Value.Function);
            Assert.Equal(0x4100, device.AxisPoints["SpeedAxis"].ECUAddress);
            Assert.Equal(0x4200, device.AxisPoints["TorqueAxis"].ECUAddress);
        }

        [Fact]
        public void ProjectHeaderIsRead()
        {
            string path = Path.Combine(mFolder, "test.a2l");
            File.WriteAllText(path, A2L.Replace("  /begin MODULE ECU", @"  /begin HEADER ""header""
    VERSION ""V1.2""
    PROJECT_NO P4711
  /end HEADER
  /begin MODULE ECU"));

            ASAPDatabase database = new A2LParser(path, false).Load(null, CancellationToken.None).Result;

            Assert.Equal("TestProject", database.ProjectName);
            Assert.Equal("V1.2", database.ProjectVersion);
            Assert.Equal("P4711", database.ProjectNumber);
        }

        [Fact]
        public void XcpPlusBlockWithADecimalVersionIsRead()
        {
            ASAPDevice device = Load(A2L.Replace("  /end MODULE", @"    /begin IF_DATA XCPplus 258
      /begin PROTOCOL_LAYER
        0x0100
        2000
        2000
        2000
        2000
        2000
        2000
        2000
        8
        8
        BYTE_ORDER_MSB_LAST
        ADDRESS_GRANULARITY_BYTE
      /end PROTOCOL_LAYER
      /begin DAQ
        DYNAMIC
        0
        1
        0
        OPTIMISATION_TYPE_DEFAULT
        ADDRESS_EXTENSION_FREE
        IDENTIFICATION_FIELD_TYPE_ABSOLUTE
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE
        4
        NO_OVERLOAD_INDICATION
      /end DAQ
    /end IF_DATA
  /end MODULE"));

            Assert.NotNull(device.XCPCommon);
        }

        private sealed class DaqItem : IXCPDaqItem
        {
            public int PID { get; set; }
            public int ODT { get; set; }
            public int ODTEntry { get; set; }
            public int StartByte { get; set; }
            public int NumberOfDataElements { get; set; }
            public DynamicDAQList DaqList { get; set; }
        }

        [Fact]
        public void MeasurementThatFitsNoFreeRunIsReportedAsAFailedChange()
        {
            var channels = new List<EventChannel> { new EventChannel("10ms", "10ms", 0, EVENT_CHANNEL_DIRECTION.DAQ, 1, 10, 6, 0) };
            var list = new DynamicDAQList(new DAQList(0, DAQ_LIST_TYPE.DAQ, 1, 4, 0), channels);
            var failures = new List<DAQListChangeFailure>();
            list.ListChangeFailure += (sender, e) => failures.Add(e.Failure);

            list.Add(new DaqItem { NumberOfDataElements = 2 });
            list.Add(new DaqItem { NumberOfDataElements = 2 });
            list.Add(new DaqItem { NumberOfDataElements = 2 });

            Assert.Equal(2, list.Count);
            Assert.Equal(DAQListChangeFailure.NoAvailableODTEntry, Assert.Single(failures));
        }

        [Fact]
        public void CoefficientsConvertRawToPhysical()
        {
            var coefficients = new Coefficients(0, 2, 1, 0, 0, 1);

            Assert.True(ASAPDevice.ConvertFromCoefficients(coefficients, 7, out double physical));
            Assert.Equal(3.0, physical);
        }

        [Fact]
        public void TablesLookUpAndInterpolate()
        {
            var inValues = new List<float> { 0, 10, 20 };
            var outValues = new List<float> { 0, 100, 110 };
            var interpolated = new CompuTab("T", "", CONVERSION_TYPE.TAB_INTP, 3, inValues, outValues);
            var stepped = new CompuTab("T", "", CONVERSION_TYPE.TAB_NOINTP, 3, inValues, outValues);

            Assert.True(ASAPDevice.ConvertFromTable(interpolated, 5, out double a));
            Assert.True(ASAPDevice.ConvertFromTable(interpolated, 15, out double b));
            Assert.True(ASAPDevice.ConvertFromTable(stepped, 15, out double c));
            Assert.True(ASAPDevice.ConvertFromTable(stepped, 20, out double d));
            Assert.False(ASAPDevice.ConvertFromTable(stepped, 25, out double _));

            Assert.Equal(new[] { 50.0, 105.0, 100.0, 110.0 }, new[] { a, b, c, d });
        }
    }
}
