using System;
using System.IO;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class PropertiesFileTests
    {
        private sealed class Properties : PropertiesFile
        {
            private readonly string _path;

            public Properties(string path) { _path = path; }

            protected override string GetFilePath() { return _path; }

            protected override string GetPropertiesType() { return "Test"; }
        }

        // Each property set is saved at once; a save that cannot write its file must not lose the properties
        // already held, so a later save writes them all.
        [Fact]
        public void AFailedSaveKeepsThePropertiesSetBefore()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var properties = new Properties(Path.Combine(folder, "Test.properties"));
            properties.SetProperty("Language", "de");
            properties.SetProperty("Precision", 3);

            Assert.Equal("de", properties.GetProperty("Language"));
            Assert.Equal(3, properties.GetProperty("Precision"));

            try
            {
                Directory.CreateDirectory(folder);
                properties.Save();
                var reloaded = new Properties(Path.Combine(folder, "Test.properties"));
                reloaded.Load();
                Assert.Equal("de", reloaded.GetProperty("Language"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
