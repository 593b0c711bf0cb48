using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Obtanix.Automation;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using ObtanixSettings.Tests;
using Xunit;
using SettingsFile = Obtanix.Settings.SettingsFile;

namespace ObtanixAutomation.Tests
{
    public class SettingsTests
    {
        private static readonly string Body = Sids.Integer("Speed", 1, 100) + Sids.Integer("Gain", 2, 5);

        public SettingsTests()
        {
            Display.Ensure();
        }

        internal static string SidFile(string specification, string body)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sid");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"" + specification + "\" Identifier=\"" + specification + " 1.0\" " +
                "ApplicationDescription=\"Test application\">" + body + "</ServiceInterfaceDefinition>", Encoding.UTF8);
            return path;
        }

        private static string SavedSettings(string sidPath)
        {
            var file = new SettingsFile(new SidDocument(sidPath), new List<GroupDescriptor>()) { FilePath = Sids.TempFile() };
            file.Save(null, null, null);
            return file.FilePath;
        }

        [Fact]
        public void ASettingsFileIsOpenedAgainstItsSidChangedAndSavedToAnotherFile()
        {
            string sid = SidFile("SpecA", Body);
            string saved = Sids.TempFile();

            using (Settings settings = Tasks.OpenSettings(SavedSettings(sid), sid))
            {
                settings.SetValue("Speed", (short)120);
                settings.SaveToFile(saved);
            }

            var file = new SettingsFile(saved);
            file.Read();
            Assert.Equal("120", file.Parameter(new ParameterName("Speed")).TextValue.AsString());
            Assert.Equal("5", file.Parameter(new ParameterName("Gain")).TextValue.AsString());
        }

        [Fact]
        public void UnknownSettingsAndValuesThatDoNotParseOrLieOutOfRangeAreRefused()
        {
            string sid = SidFile("SpecA", Body);
            using (Settings settings = Tasks.OpenSettings(SavedSettings(sid), sid))
            {
                Assert.Equal("Setting descriptor not found: Torque", Assert.Throws<Exception>(() => settings.SetValue("Torque", 1)).Message);
                Assert.Equal("Value fast is not valid for setting Speed.", Assert.Throws<Exception>(() => settings.SetStringValue("Speed", "fast")).Message);
                Assert.Equal("Value 1001 is not valid for setting Speed.", Assert.Throws<Exception>(() => settings.SetStringValue("Speed", "1001")).Message);
                Assert.Equal("Value -1 is not valid for setting Speed.", Assert.Throws<Exception>(() => settings.SetStringValue("Speed", "-1")).Message);
                settings.SetStringValue("Speed", "1000");
            }
        }

        [Fact]
        public void ASettingsFileIsBasedOnlyOnTheSidItWasMadeFrom()
        {
            string sid = SidFile("SpecA", Body);
            string settings = SavedSettings(sid);

            Assert.True(Tasks.IsSettingsBasedOnSID(settings, sid));
            Assert.False(Tasks.IsSettingsBasedOnSID(settings, SidFile("SpecB", Body)));
            Assert.Throws<InvalidOperationException>(() => Tasks.OpenSettings(settings, SidFile("SpecB", Body)));
        }
    }
}
