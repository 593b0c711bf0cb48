using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Obtanix.Localize;
using Obtanix.LocalizationAddIn;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace ObtanixLocalize.Tests
{
    // A translation add-in as a customer would ship it: German texts for engine parameters.
    public class GermanAddIn : ILocalizationAddInLibrary1
    {
        private static readonly Dictionary<string, string> German = new Dictionary<string, string>
        {
            { "Speed", "Drehzahl" }, { "Load", "Last" }, { "Stopped", "Gestoppt" }, { "Running", "Läuft" }, { "Fault", "Störung" }
        };

        public CultureInfo[] Locales { get { return new[] { CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("de-DE") }; } }

        public string GetLocalizationIndex(string[] parameterName, string defaultText)
        {
            return string.Join(".", parameterName) + ":" + defaultText;
        }

        public string LocalizedText(string localizationIndex, CultureInfo culture)
        {
            string text;
            return German.TryGetValue(localizationIndex.Substring(localizationIndex.IndexOf(':') + 1), out text) ? text : null;
        }

        public void Dispose() { }
    }

    public class LocalizationProviderTests : IDisposable
    {
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
        private readonly string _root = Path.Combine(Path.GetTempPath(), "loc-" + Guid.NewGuid().ToString("N"));

        public LocalizationProviderTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "AddIns"));
            File.Copy(typeof(GermanAddIn).Assembly.Location, Path.Combine(_root, "AddIns", "GermanAddIn.dll"));
            LocalizationProvider.CurrentCulture = null;
            LocalizationProvider.LocalizationAddInFolderPath = Path.Combine(_root, "AddIns");
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(Path.Combine(_root, "Resources"));
        }

        public void Dispose()
        {
            LocalizationProvider.Clear();
            LocalizationProvider.CurrentCulture = null;
            Directory.Delete(_root, true);
        }

        private static void LoadGermanAddIn(IEnumerable<string> indices)
        {
            LocalizationProvider.CreateLocalizationAddIn("GermanAddIn.dll");
            LocalizationProvider.CreateLocalizations(indices);
        }

        [Fact]
        public void AddInInTheFolderIsFoundLoadedAndWritesItsLocales()
        {
            var changes = new List<bool>();
            LocalizationProvider.LocalizationAddInChanged += changes.Add;
            try
            {
                Assert.Equal(new[] { "GermanAddIn.dll" }, LocalizationProvider.GetAvailableAddInNames());
                LoadGermanAddIn(new[] { "Engine:Speed" });
                LocalizationProvider.CreateLocalizationAddIn(null);
            }
            finally
            {
                LocalizationProvider.LocalizationAddInChanged -= changes.Add;
            }

            Assert.Equal(new[] { true, false }, changes);
            Assert.False(LocalizationProvider.AddInAssigned);
            Assert.Equal(new[] { "en-US", "de-DE" }, Array.ConvertAll(LocalizationProvider.ResourceLocales, c => c.Name));
        }

        [Fact]
        public void StringsAndCollectionsFollowTheCurrentCulture()
        {
            LocalizationProvider.CreateLocalizationAddIn("GermanAddIn.dll");
            var name = new[] { "Engine" };
            var speed = new LocalizedString("Speed", LocalizationProvider.GetLocalizationIndex(name, "Speed"));
            var collection = new LocalizedStringCollection
            {
                speed, new LocalizedString("Load", LocalizationProvider.GetLocalizationIndex(name, "Load")), new LocalizedString("Torque", "Engine:Torque")
            };
            LocalizationProvider.CreateLocalizations(new[] { "Engine:Speed", "Engine:Load", "Engine:Torque" });

            LocalizationProvider.CurrentCulture = German;
            Assert.Equal("Drehzahl", speed.ToString());
            Assert.Equal("Drehzahl, Last, Torque", collection.ToString());

            LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal("Speed, Load, Torque", collection.ToString());
        }

        [Fact]
        public void CultureWithoutResourceFileFallsBackToDefaultText()
        {
            LoadGermanAddIn(new[] { "Engine:Speed" });
            LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
            Assert.Equal("Speed", new LocalizedString("Speed", "Engine:Speed").ToString());
            Assert.True(LocalizedString.IsNullOrEmpty(new LocalizedString((string)null)));
        }

        [Fact]
        public void CopiedConfirmationMessageIsStillTranslated()
        {
            LoadGermanAddIn(new[] { "Engine.Stop:Stopped" });
            var message = new LocalizedFunctionConfirmationMessage(new FunctionDescriptor("Engine.Stop", null, 1, null, null, "Stopped"));
            var indexed = new LocalizedFunctionConfirmationMessage(message, LocalizationProvider.GetLocalizationIndex(message.Name.AsArray, message.DefaultText));

            LocalizationProvider.CurrentCulture = German;
            Assert.Equal("Gestoppt", new LocalizedFunctionConfirmationMessage(indexed).ToString());
        }

        [Fact]
        public void CultureChangeIsRaisedOnceAndNotForTheSameCulture()
        {
            var raised = new List<string>();
            Action<CultureInfo> listener = c => raised.Add(c.Name);
            LocalizationProvider.CurrentCultureChanged += listener;
            try
            {
                LocalizationProvider.CurrentCulture = German;
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                LocalizationProvider.CurrentCulture = null;
            }
            finally
            {
                LocalizationProvider.CurrentCultureChanged -= listener;
            }
            Assert.Equal(new[] { "de-DE", "en-US" }, raised);
        }

        [Fact]
        public void EnumerationElementsAndElseTextAreTranslatedBothWays()
        {
            var descriptor = new EnumerationDescriptor("EngineState", new[]
            {
                new EnumerationDescriptor.EnumerationElement("Stopped", 0),
                new EnumerationDescriptor.EnumerationElement("Running", 1)
            }, "Fault");
            LocalizationProvider.CreateLocalizationAddIn("GermanAddIn.dll");
            var states = LocalizedEnumeration.Get(descriptor);
            Assert.Same(states, LocalizedEnumeration.Get(descriptor));
            states.AssignLocalizationIndices();
            var indices = new List<string>();
            states.AddLocalizationIndicesTo(indices);
            LocalizationProvider.CreateLocalizations(indices);

            LocalizationProvider.CurrentCulture = German;
            Assert.Equal("Läuft", states.GetDisplayString("Running"));
            Assert.Equal("Störung", states.GetDisplayString("Fault"));
            Assert.Equal("7", states.GetDisplayString("7"));
            Assert.Equal("Gestoppt, Läuft : Störung", states.ToString());
            Assert.Equal("Running", states.GetWritableValue(states.GetDisplayValue("Running")).AsString());
            Assert.Equal("Fault", states.GetWritableValue("Störung").AsString());
            Assert.Null(states.GetWritableValue("Fault"));

            states.ClearLocalizationIndicies();
            Assert.Equal("Running", states.GetDisplayString("Running"));
        }

        [Fact]
        public void NonEnumeratedParameterHasNothingToLocalize()
        {
            var indices = new List<string>();
            LocalizedEnumeration.NullLocalizedEnumeration.AddLocalizationIndicesTo(indices);
            Assert.False(LocalizedEnumeration.NullLocalizedEnumeration.CanLocalize);
            Assert.Empty(indices);
        }
    }
}
