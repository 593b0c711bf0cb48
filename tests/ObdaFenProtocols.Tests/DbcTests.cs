using System;
using System.IO;
using System.Linq;
using ObdaFen.Protocols.Dbc;
using ObdaFen.Protocols.J1939;
using Xunit;

namespace ObdaFenProtocols.Tests
{
    public class DbcTests
    {
        private const string DBC = @"VERSION """"

BU_: ENGINE TOOL

BO_ 2364540158 EEC1: 8 ENGINE
 SG_ EngineSpeed : 24|16@1+ (0.125,0) [0|8031.875] ""rpm"" TOOL
 SG_ TorqueMode : 0|4@1+ (1,0) [0|15] """" TOOL

CM_ BO_ 2364540158 ""Electronic engine controller 1"";
CM_ SG_ 2364540158 EngineSpeed ""Actual engine speed"";
CM_ SG_ 2364540158 TorqueMode ""Engine torque mode"";
BA_DEF_ SG_ ""SPN"" INT 0 524287;
BA_DEF_DEF_ ""SPN"" 0;
BA_ ""SPN"" SG_ 2364540158 EngineSpeed 190;
";

        private static void LoadFile(string text, Action<DbcDatabase> check)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "engine.dbc");
            File.WriteAllText(path, text);
            var database = new DbcDatabase();
            try
            {
                database.LoadFile(path);
                check(database);
            }
            finally
            {
                database.Clear();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoadsMessagesSignalsCommentsAndAttributes()
        {
            LoadFile(DBC, database =>
            {
                DbcMessage message = database["EEC1"];
                DbcSignal speed = message["EngineSpeed"];
                Assert.Equal(0x0CF004FE, message.Identifier);
                Assert.Equal("Electronic engine controller 1", message.Comment);
                Assert.Equal(new[] { "EngineSpeed", "TorqueMode" }, message.Signals.Select(s => s.Name));
                Assert.Equal(new[] { 24.0, 16.0, 0.125, 8031.875 }, new[] { speed.StartBit, speed.BitLength, speed.Gain, speed.Maximum });
                Assert.Equal("Actual engine speed", speed.Comment);
                Assert.Equal(190, speed.GetAttribute("SPN").ValueAsInt);
                Assert.Equal(new[] { "ENGINE", "TOOL" }, database.Nodes.Select(n => n.Name));
                Assert.True(database.Query(0x0CF004FE, out DbcMessage found) && found == message);

                // J1939 signals take comment and unit from the file (the comment compared without a literal, which would be interned).
                J1939Message j1939 = message.ToJ1939Message(message.Identifier);
                Assert.NotNull(message["TorqueMode"].Comment);
                Assert.Equal(message["TorqueMode"].Comment, j1939.GetSignalByNameOrDefault("TorqueMode").Comment);
                Assert.Equal("rpm", j1939.GetSignalByNameOrDefault("EngineSpeed").Units);
            });
        }

        [Fact]
        public void LoadsDefinitionsWithNegativeValues()
        {
            LoadFile(DBC + @"BA_DEF_ BO_ ""GenMsgOffset"" INT -100 100;
BA_DEF_DEF_ ""GenMsgOffset"" -5;
", database =>
            {
                DbcAttributeDefinition offset = database.AttributeDefinitions.Single(d => d.Name == "GenMsgOffset");
                Assert.Equal(new[] { -100, 100 }, (int[])offset.Value);
                Assert.Equal(-5, offset.DefaultValue);
                Assert.Equal(190, database["EEC1"]["EngineSpeed"].GetAttribute("SPN").ValueAsInt);
            });
        }

        [Fact]
        public void LoadsAttributesWithNegativeAndDecimalValues()
        {
            LoadFile(DBC + @"BA_DEF_ BO_ ""GenMsgOffset"" INT -100 100;
BA_ ""GenMsgOffset"" BO_ 2364540158 -5;
BA_ ""GenSigStartValue"" SG_ 2364540158 EngineSpeed 0.5;
", database =>
            {
                Assert.Equal(-5, database["EEC1"].GetAttribute("GenMsgOffset").ValueAsInt);
                Assert.Equal(0.5, database["EEC1"]["EngineSpeed"].GetAttribute("GenSigStartValue").Value);
                Assert.Single(database.LoadedFiles);
            });
        }
    }
}
