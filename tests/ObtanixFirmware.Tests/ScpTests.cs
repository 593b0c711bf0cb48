using System;
using System.IO;
using System.Text;
using Xunit;

namespace Obtanix.Firmware.Tests
{
    public class ScpTests
    {
        const string Valid =
            "sididentifier Engine Sid 1.0\r\n" +
            "product PLATFORM-7\r\n" +
            "begin 00001000 000010FF\r\n" +
            "write 00001000 4 41 42 43 44\r\n" +
            "write 00001004 2 45 00\r\n" +
            "end\r\n";

        static Stream StreamOf(string text) { return new MemoryStream(Encoding.ASCII.GetBytes(text)); }

        [Fact]
        public void AValidScriptIsParsedAndValidated()
        {
            var validator = new ScpValidator(StreamOf(Valid));
            Assert.True(validator.IsValid());
            Assert.Equal(6, validator.TotalBytes);

            var document = new ScpDocument(StreamOf(Valid));
            Assert.Equal("Engine Sid 1.0", document.SidIdentifier);
            Assert.Equal("PLATFORM-7", document.ProductId);
            Assert.Equal(0x10FFu, document.EndAddress);
            Assert.Equal(2, document.WriteCommands.Count);
            // The string runs on from the first write into the contiguous second one.
            Assert.Equal("CDE", document.GetNullTerminatedAscii(0x1002, 3));
            Assert.Throws<ArgumentException>(() => document.GetNullTerminatedAscii(0x1000, 4));
        }

        [Theory]
        [InlineData("product P\r\nwrite 00001000 1 41\r\nend\r\n")]                                  // write before begin
        [InlineData("begin 00001000 000010FF\r\nproduct P\r\nwrite 00001000 1 41\r\nend\r\n")]        // product after begin
        [InlineData("product P\r\nbegin 00001000 00001000\r\nwrite 00001000 1 41\r\nend\r\n")]        // empty range
        [InlineData("product P\r\nbegin 00001000 00001001\r\nwrite 00001001 2 41 42\r\nend\r\n")]     // write past the end
        [InlineData("product P\r\nbegin 00001000 000010FF\r\nwrite 00001000 2 41 G2\r\nend\r\n")]    // bad data byte
        [InlineData("product P\r\nbegin 00001000 000010FF\r\nwrite 00001000 1 41\r\n")]               // no end
        [InlineData("product P\r\nbegin 00001000 000010FF\r\nend\r\n")]                                // end without writes
        public void ABadScriptIsRejected(string script)
        {
            Assert.False(new ScpValidator(StreamOf(script)).IsValid());
            Assert.Throws<FormatException>(() => new ScpDocument(StreamOf(script)));
        }

        [Fact]
        public void ScpFirmwareLoadsEachWriteInTurn()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, Valid);
                var loader = new RecordingLoader();
                using (var firmware = new ScpFirmware(path))
                {
                    Assert.Equal("Engine Sid 1.0", firmware.SidId);
                    Assert.Equal(6, firmware.TotalUpdateSize);
                    Assert.True(firmware.IsCompatible("PLATFORM-7"));
                    Assert.False(firmware.IsCompatible("PLATFORM-8"));

                    firmware.Load(loader);
                    firmware.PrepareFinished();
                    firmware.WriteFinished();
                    firmware.WriteFinished();
                }
                Assert.Equal(new[] { "prepare 1000 10FF", "write 1000 41-42-43-44 4", "write 1004 45-00 6", "finish" }, loader.Calls);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ScpFirmwareRefusesAnInvalidFile()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "product P\r\nend\r\n");
                Assert.Throws<FormatException>(() => new ScpFirmware(path));
            }
            finally { File.Delete(path); }
        }
    }
}
