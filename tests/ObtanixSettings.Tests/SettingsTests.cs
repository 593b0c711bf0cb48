using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace ObtanixSettings.Tests
{
    /// <summary>
    /// The conversion library the conversion tests load: SpecB keeps SpecA's Speed under the name EngineSpeed.
    /// </summary>
    public class RenameSpeedConversionLibrary : ISettingsConversionLibrary2
    {
        public string Specification { get { return "SpecB"; } }
        public bool CanConvertFrom(string sourceSpecification) { return sourceSpecification == "SpecA"; }

        public void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages)
        {
            settings.AddTargetBasicSetting("EngineSpeed", settings.SourceBasicSetting("Speed").Value);
            userMessages.AddInformation("Speed is now EngineSpeed");
        }
    }

    public class SettingsTests
    {
        private static readonly string SpecA = Sids.Integer("Speed", 1, 100) + Sids.Integer("Gain", 2, 5);
        private const string ArrayItem = "<DataItem Name=\"{0}\" Handle=\"{1}\" Access=\"ReadWrite\"><Array Size=\"3\"><Integer Size=\"8\" IsSigned=\"false\"/></Array>" +
            "<InitialValue>1 2 3</InitialValue></DataItem>";
        private static readonly string Tables = string.Format(ArrayItem, "Axis", 4) + string.Format(ArrayItem, "Curve", 5) + string.Format(ArrayItem, "Trim", 6) +
            "<LookupTable OutputArray=\"Curve\"><Index Name=\"Axis\" Input=\"Speed\"/></LookupTable>";

        private static SettingsFile SavedFile(SidDocument sid, params string[] values)
        {
            var file = new SettingsFile(sid, new List<GroupDescriptor>());
            for (int i = 0; i < values.Length; i += 2)
                file.Parameter(new ParameterName(values[i])).WriteValue(new TextValue(values[i + 1]), null);
            file.FilePath = Sids.TempFile();
            string failure = null;
            file.Save(null, reason => failure = reason, null);
            Assert.Null(failure);
            var saved = new SettingsFile(file.FilePath);
            saved.Read();
            return saved;
        }

        [Fact]
        public void DeviceSettingsSavedToFileLoadBackIntoTheDevice()
        {
            // Rpm has no initial value: not a setting, so it is not saved even once the document has built it.
            SidDocument sid = Sids.Build("SpecA", SpecA + Tables + "<DataItem Name=\"Rpm\" Handle=\"7\" Access=\"Read\"><Integer Size=\"16\" IsSigned=\"true\"/></DataItem>");
            var device = new Device(sid);
            device.Document.Parameter(new ParameterName("Speed"));
            device.Document.Parameter(new ParameterName("Rpm"));
            device.Document.GetTableParameter(new ParameterName("Curve"));
            device.Cache("Speed").DeviceValue = new TextValue("120");
            device.ArrayCache("Curve").DeviceValue = TextValue.FromSpaceDelimited("7 8 9");
            string path = Sids.TempFile();
            string failure = null;
            bool saved = false;
            long read = 0;

            var save = new SaveSettingsProcedure(device.Document, new SettingsFile(path), true, false, () => saved = true, reason => failure = reason);
            save.SettingRead += count => read = count;
            save.Start();

            Assert.Null(failure);
            Assert.True(saved);
            Assert.Equal(4, read);
            var file = new SettingsFile(path);
            file.Read(sid);
            Assert.False(file.IsPartial);
            Assert.Equal("SpecA", file.SidSpecification);
            Assert.Equal("120", file.Parameter(new ParameterName("Speed")).TextValue.AsString());
            Assert.Null(file.Parameter(new ParameterName("Rpm")));
            Assert.Equal("7 8 9", file.GetTableParameter(new ParameterName("Curve")).OutputArray.TextValue.ToString());

            device.Cache("Speed").DeviceValue = new TextValue("7");
            device.ArrayCache("Curve").DeviceValue = TextValue.FromSpaceDelimited("0 0 0");
            bool loaded = false;
            var load = new LoadSettingsProcedure(file, device.Document, new InlineSynchronizer(), () => loaded = true, reason => failure = reason,
                null, null, true, true, null);
            load.Start();

            Assert.Null(failure);
            Assert.True(loaded);
            Assert.Equal("120", device.Cache("Speed").DeviceValue.AsString());
            Assert.Equal("5", device.Cache("Gain").DeviceValue.AsString());
            Assert.Equal("7 8 9", device.ArrayCache("Curve").DeviceValue.ToString());
        }

        [Fact]
        public void ArraysAndLookupTablesKeepTheirValuesInTheFile()
        {
            SidDocument sid = Sids.Build("SpecA", SpecA + Tables);
            var file = new SettingsFile(sid, new List<GroupDescriptor>());
            file.GetTableParameter(new ParameterName("Curve")).OutputArray.WriteValues(1, new[] { new TextValue("9") }, null);
            file.GetArrayParameter(new ParameterName("Trim")).WriteValues(0, new[] { new TextValue("7"), new TextValue("8"), new TextValue("9") }, null);
            Assert.True(file.HasChanged);
            file.FilePath = Sids.TempFile();
            file.Save(null, null, null);

            var read = new SettingsFile(file.FilePath);
            read.Read(sid);

            Assert.False(read.IsPartial);
            Assert.Equal("1 9 3", read.GetTableParameter(new ParameterName("Curve")).OutputArray.TextValue.ToString());
            Assert.Equal("1 2 3", read.GetArrayParameter(new ParameterName("Axis")).TextValue.ToString());
            Assert.Equal("7 8 9", read.GetArrayParameter(new ParameterName("Trim")).TextValue.ToString());

            // Asking the version of a file being edited keeps its edited notes.
            read.Notes = "tuned";
            Assert.Equal(SettingsFile.CurrentFileFormatVersion, read.Version);
            Assert.Equal("tuned", read.Notes);
        }

        [Fact]
        public void SaveFailsWhenASettingCannotBeRead()
        {
            var device = new Device(Sids.Build("SpecA", SpecA));
            device.Document.Parameter(new ParameterName("Gain"));
            device.Cache("Gain").ReadFails = true;
            string failure = null;

            new SaveSettingsProcedure(device.Document, new SettingsFile(Sids.TempFile()), true, false, () => { }, reason => failure = reason).Start();

            Assert.StartsWith("Not every setting could be read", failure);
        }

        [Fact]
        public void CancelAfterAFailedReadReportsItsReasonThroughTheFailureCallback()
        {
            var device = new Device(Sids.Build("SpecA", SpecA));
            device.Document.Parameter(new ParameterName("Gain"));
            device.Cache("Gain").ReadFails = true;
            var failures = new List<string>();
            SaveSettingsProcedure save = null;
            // As the wizard does: the first failure is answered by cancelling with its message.
            save = new SaveSettingsProcedure(device.Document, new SettingsFile(Sids.TempFile()), true, false, () => { },
                reason => { failures.Add(reason); if (failures.Count == 1) save.Cancel(reason); });

            save.Start();

            Assert.Equal(2, failures.Count);
            Assert.StartsWith("Not every setting could be read", failures[1]);
        }

        [Fact]
        public void ComparedFilesListValueAndNameDifferences()
        {
            SettingsFile reference = SavedFile(Sids.Build("SpecA", SpecA + Sids.Integer("Limit", 3, 9)), "Speed", "120");
            SettingsFile other = SavedFile(Sids.Build("SpecA", SpecA), "Speed", "130");

            var difference = new SettingsFileDifference(reference.FilePath, other.FilePath);
            difference.AddValueDifferences(reference.GetParameterValueDifferences(other)
                .Select(name => new BasicValueDifference(reference.Parameter(name), other.Parameter(name))).ToList());
            difference.AddOtherSettingDifferences(reference.GetSettingsMissingFrom(other)
                .Select(name => new NameDifference(reference.GetIParameter(name), other.FilePath)));
            string export = Sids.TempFile();
            difference.Export(export, null);

            Assert.Equal(new[] { "Speed" }, difference.SortedValueDifferences.Select(d => d.Name));
            Assert.Equal("120", difference.ValueDifferences.Single().Value1);
            Assert.Equal(new[] { "Limit" }, difference.UnmatchedOtherSettings.Select(d => d.Name.DisplayName));
            string text = File.ReadAllText(export);
            Assert.Contains("Speed []: 130 -> 120", text);
            Assert.Contains("Limit: not in " + other.FilePath, text);
        }

        [Fact]
        public void ConversionLibraryConvertsFileToAnotherSidVersion()
        {
            SettingsFile original = SavedFile(Sids.Build("SpecA", SpecA), "Speed", "120");
            SidDocument target = Sids.Build("SpecB", Sids.Integer("EngineSpeed", 1, 100) + Sids.Integer("Gain", 2, 5));
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            File.Copy(typeof(RenameSpeedConversionLibrary).Assembly.Location, directory + "\\" + "SpecB.dll");
            var messages = new Messages();
            ConversionResult result = null;
            string failure = null;
            var done = new ManualResetEvent(false);

            var procedure = new ConvertSettingsProcedure(original, directory, null, target, r => { result = r; done.Set(); },
                reason => { failure = reason; done.Set(); }, new InlineSynchronizer(), messages, "converted.wset");
            procedure.Convert();

            Assert.True(done.WaitOne(10000));
            Assert.Null(failure);
            Assert.True(procedure.Finished);
            Assert.Equal("SpecB", result.SettingsFile.SidSpecification);
            Assert.Equal("120", result.SettingsFile.Parameter(new ParameterName("EngineSpeed")).TextValue.AsString());
            Assert.Equal("5", result.SettingsFile.Parameter(new ParameterName("Gain")).TextValue.AsString());
            Assert.Contains("Speed is now EngineSpeed", messages.Text.ToString());
        }

        private sealed class MapConversionLibrary : ISettingsConversionLibrary2
        {
            public string Specification { get { return "SpecB"; } }
            public bool CanConvertFrom(string sourceSpecification) { return true; }

            public void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages)
            {
                // The index arrays come in another order than the table's (Rows, then Cols).
                settings.AddTargetLookupTableSetting("Map", new IConvertible[] { "1", "2", "3", "4", "5", "6" }, new Dictionary<string, IEnumerable<IConvertible>>
                {
                    { "Cols", new IConvertible[] { "10", "20", "30" } },
                    { "Rows", new IConvertible[] { "5", "6" } }
                });
            }
        }

        [Fact]
        public void ConversionLibraryWritesEachIndexArrayOfATableByName()
        {
            string array = "<DataItem Name=\"{0}\" Handle=\"{1}\" Access=\"ReadWrite\"><Array Size=\"{2}\"><Integer Size=\"8\" IsSigned=\"false\"/></Array>" +
                "<InitialValue>{3}</InitialValue></DataItem>";
            SidDocument target = Sids.Build("SpecB", SpecA + string.Format(array, "Rows", 4, 2, "1 2") + string.Format(array, "Cols", 5, 3, "1 2 3") +
                string.Format(array, "Map", 6, 6, "0 0 0 0 0 0") + "<LookupTable OutputArray=\"Map\"><Index Name=\"Rows\" Input=\"Speed\"/><Index Name=\"Cols\" Input=\"Gain\"/></LookupTable>");
            SettingsFile result = null;
            string failure = null;
            var done = new ManualResetEvent(false);

            new SettingsConversion2(target, SavedFile(Sids.Build("SpecA", SpecA), "Speed", "120"), null, null, new InlineSynchronizer(), new MapConversionLibrary())
                .Convert("converted.wset", new Messages(), r => { result = r; done.Set(); }, reason => { failure = reason; done.Set(); });

            Assert.True(done.WaitOne(10000));
            Assert.Null(failure);
            Assert.Equal("5 6", result.GetArrayParameter(new ParameterName("Rows")).TextValue.ToString());
            Assert.Equal("10 20 30", result.GetArrayParameter(new ParameterName("Cols")).TextValue.ToString());
        }

        [Fact]
        public void LoadOfAFileForAnotherSidIsRefusedUnderStrictConversion()
        {
            SettingsFile original = SavedFile(Sids.Build("SpecA", SpecA), "Speed", "120");
            SidDocument target = Sids.Build("SpecB", "<SettingsPolicies StrictConversion=\"true\"/>" + Sids.Integer("Speed", 1, 100));
            var device = new Device(target);
            string failure = null;
            bool loaded = false;

            new LoadSettingsProcedure(original, device.Document, new InlineSynchronizer(), () => loaded = true, reason => failure = reason,
                null, null, false, false, new Messages()).Start();

            Assert.False(loaded);
            Assert.Equal("The settings file " + Path.GetFileName(original.FilePath) + " could not be converted to match the device application SpecB", failure);
        }

        [Fact]
        public void WithoutLibraryValuesAreCopiedByNameAndMissingSettingsAreErrorsUntilGivenInitialValues()
        {
            SettingsFile original = SavedFile(Sids.Build("SpecA", SpecA), "Speed", "120");
            SidDocument target = Sids.Build("SpecB", Sids.Integer("EngineSpeed", 1, 100) + Sids.Integer("Gain", 2, 5));
            ConversionResult result = null;

            new ConvertSettingsProcedure(original, null, null, target, r => result = r, reason => { }, new InlineSynchronizer(), new Messages()).Convert();

            Assert.Equal("5", result.SettingsFile.Parameter(new ParameterName("Gain")).TextValue.AsString());
            Assert.Null(result.SettingsFile.Parameter(new ParameterName("EngineSpeed")));
            Assert.True(result.HasMissingTargetSettings);
            Assert.True(result.SettingsFile.IsPartial);
            var messages = new Messages();
            result.WriteWarningsAndErrors(messages);
            Assert.False(result.CanCompleteConversion);
            Assert.Contains("Error: The setting EngineSpeed", messages.Text.ToString());
            Assert.Contains("Warning: The setting Speed has no place", messages.Text.ToString());

            result.AddMissingSettingsWithInitialValues(original.LoadMessage, original.ShowLoadMessageAsWarning, target);

            Assert.Equal("100", result.SettingsFile.Parameter(new ParameterName("EngineSpeed")).TextValue.AsString());
            Assert.False(result.HasMissingTargetSettings);
            Assert.True(result.CanCompleteConversion);
            Assert.False(result.SettingsFile.IsPartial);
        }

        [Fact]
        public void FileOfAnotherKindIsRefused()
        {
            string path = Sids.TempFile();
            File.WriteAllText(path, "not a settings file");

            Assert.ThrowsAny<Exception>(() => new SettingsFile(path).Read());
        }
    }
}
