using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObdaFen.Common.IO;
using ObdaFen.Common.Settings;
using Xunit;

namespace ObdaFenCommon.Tests
{
    public class IOTests
    {
        [Fact]
        public void MatFileWrittenThenReadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mat");
            try
            {
                using (var writer = new MatFileWriter(path, "ObdaFen test"))
                {
                    writer.Write(new MatDoubleMatrix("speed", new[] { 1.5, 2.5, 3.5 }));
                    writer.Write(new MatDoubleMatrix("grid", new double[,] { { 1, 2 }, { 3, 4 } }));
                }

                using (var reader = new MatFileReader(path))
                {
                    Assert.StartsWith("MATLAB 5.0 MAT-file", reader.Description);
                    Assert.Contains("ObdaFen test", reader.Description);
                    var arrays = reader.ReadAndLoad().ToDictionary(a => a.Name);

                    var speed = (MatDoubleMatrix)arrays["speed"];
                    Assert.Equal(new[] { 1.5, 2.5, 3.5 }, speed.GetColumn(0));
                    var grid = (MatDoubleMatrix)arrays["grid"];
                    Assert.Equal(2, grid.Rows);
                    Assert.Equal(3.0, grid[1, 0]);
                    Assert.Equal(2.0, grid[0, 1]);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MatDoubleMatrixIndexerFollowsItsShape()
        {
            var transposed = new MatDoubleMatrix("grid", new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, true);
            Assert.Equal(3, transposed.Rows);
            Assert.Equal(6.0, transposed[2, 1]);

            var pairs = new MatDoubleMatrix("curve", new[] { new KeyValuePair<double, double>(1, 10), new KeyValuePair<double, double>(2, 20) });
            Assert.Equal(2.0, pairs[1, 0]);
            Assert.Equal(20.0, pairs[1, 1]);
        }

        [Fact]
        public void MatReaderRejectsAFileThatIsNotMat()
        {
            Assert.Throws<FileFormatException>(() => new MatFileReader(new MemoryStream(new byte[16])));
            Assert.Throws<FileFormatException>(() => new MatFileReader(new MemoryStream(new byte[128])));
        }

        [Fact]
        public void ClearingTheDlcColumnLeavesBufferedRowsWithoutOne()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, "0.10 5 2 01 02\n0.20 6 2 03 04\n");
            try
            {
                using (var reader = new CANMessageTextReader(path, ' '))
                {
                    Assert.True(reader.Start());
                    reader.IdentifierColumn = 1;
                    reader.DlcColumn = null;
                    Assert.All(reader, row => Assert.False(row.DlcColumn >= 0 && row.DlcColumn < row.Columns));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            var secret = Encryption.Encrypt("engine serial 4711", "pass");
            Assert.NotEqual("engine serial 4711", secret);
            Assert.Equal("engine serial 4711", Encryption.Decrypt(secret, "pass"));
            Assert.Equal(new[] { "a", "bc" }, Encryption.Decrypt(Encryption.Encrypt(new[] { "a", "bc" }, "pass"), "pass"));
        }

        [Fact]
        public void DecryptHandsBackTextThatIsNotCipherText()
        {
            Assert.Equal("not base64 !", Encryption.Decrypt("not base64 !", "pass"));
        }

        [Fact]
        public void UserSettingsSavedAndReadBack()
        {
            var settings = new UserSettings { Name = "Monitor" };
            settings.Write("Title", "Cylinder 3");
            settings.Write("Count", 12);
            settings.Write("Gain", 0.25);
            settings.Write("Enabled", true);
            settings.Write("Bins", new[] { 1, 2, 3 }.AsEnumerable());
            settings.WriteSecure("Key", "hidden");
            var chart = new UserSettings();
            chart.Write("Zoom", 2.0);
            settings.Write("Chart", chart);

            var stream = new MemoryStream();
            settings.Save(stream);
            var text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            Assert.DoesNotContain("hidden", text);

            var loaded = new UserSettings();
            loaded.Load(new MemoryStream(stream.ToArray()));

            Assert.Equal("Cylinder 3", loaded.ReadString("Title"));
            Assert.Equal(12, loaded.ReadInt("Count"));
            Assert.Equal(0.25, loaded.ReadDouble("Gain"));
            Assert.True(loaded.ReadBoolean("Enabled"));
            Assert.Equal(new[] { 1, 2, 3 }, loaded.ReadIntArray("Bins"));
            Assert.Equal("hidden", loaded.ReadSecure("Key"));
            Assert.Equal(2.0, loaded.ReadUserSettings("Chart").ReadDouble("Zoom"));
        }

        [Fact]
        public void UserSettingsWithAnEmptyArrayReadBack()
        {
            var settings = new UserSettings();
            settings.Write("Bins", new int[0].AsEnumerable());
            settings.Write("Title", "Cylinder 3");

            var stream = new MemoryStream();
            settings.Save(stream);
            var loaded = new UserSettings();
            loaded.Load(new MemoryStream(stream.ToArray()));

            Assert.Empty(loaded.ReadIntArray("Bins"));
            Assert.Equal("Cylinder 3", loaded.ReadString("Title"));
        }
    }
}
