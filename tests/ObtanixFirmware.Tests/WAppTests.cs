using System;
using System.IO;
using Xunit;

namespace Obtanix.Firmware.Tests
{
    public class WAppTests
    {
        static WAppFirmware Firmware(params WAppFirmware.DataBlock[] program)
        {
            return new WAppFirmware("Sid 2", new[] { "P1", "P2" }, new WAppFirmware.DataBlock(0x100, new byte[] { 1, 2, 3 }), program);
        }

        static string Save(WAppFirmware firmware)
        {
            var path = Path.GetTempFileName();
            using (var stream = new FileStream(path, FileMode.Create))
                new WAppDocument(path, firmware).Save(stream);
            return path;
        }

        [Fact]
        public void ASavedApplicationOpensAndLoadsSoftbootThenEachBlock()
        {
            var path = Save(Firmware(new WAppFirmware.DataBlock(0x2000, new byte[] { 0x41, 0x42 }),
                                     new WAppFirmware.DataBlock(0x2002, new byte[] { 0x43, 0 })));
            try
            {
                var document = WAppDocument.Open(path);
                var firmware = document.Firmware;
                Assert.Equal("Sid 2", firmware.SidId);
                Assert.Equal(7, firmware.TotalUpdateSize);
                Assert.True(firmware.IsCompatible("P2"));
                Assert.Equal("ABC", document.GetNullTerminatedAscii(0x2000, 8));

                var loader = new RecordingLoader();
                firmware.Load(loader);
                firmware.PrepareFinished();
                firmware.WriteFinished();
                firmware.SoftbootStarted();
                firmware.WriteFinished();
                Assert.True(firmware.AllBlocksLoaded());
                firmware.WriteFinished();

                Assert.Equal(new[] { "prepare 2000 2004", "softboot 100 3", "start softboot", "write 2000 41-42 2", "write 2002 43-00 2", "finish" }, loader.Calls);
                Assert.Throws<InvalidOperationException>(() => firmware.PrepareFinished());
                // A second load starts again from the first block.
                loader.Calls.Clear();
                firmware.Load(loader);
                firmware.PrepareFinished();
                firmware.WriteFinished();
                firmware.SoftbootStarted();
                Assert.Equal("write 2000 41-42 2", loader.Calls[3]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void AFileThatIsNoApplicationOrHasNoProgramIsRefused()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "product P\r\nend\r\n");
                Assert.False(WAppDocument.IsValidWAppDocument(path));
                Assert.ThrowsAny<Exception>(() => WAppDocument.Open(path));
            }
            finally { File.Delete(path); }

            path = Save(Firmware());
            try
            {
                Assert.True(WAppDocument.IsValidWAppDocument(path));
                var error = Assert.ThrowsAny<Exception>(() => WAppDocument.Open(path));
                Assert.Contains("no program data", error.Message);
            }
            finally { File.Delete(path); }
        }
    }
}
