using System;
using System.Collections.Generic;
using System.IO;
using ObdaFen.Core.Export;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace ObdaFen.Core.Tests
{
    public class ExportTests
    {
        [Fact]
        public void MessagesExportToSpreadsheetColumns()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var writer = new ExcelWriter(path, false, "Engine log", "", "Speed");
            Assert.Equal(2, writer.StartRow);

            var values = new[] { new KeyValuePair<double, double>(0.1, 800), new KeyValuePair<double, double>(0.2, 810.5) };
            writer.WriteMessageToColumns(new ExcelMessageHeader("Time", "EngineSpeed", "s", "rpm"), values, writer.StartRow, writer.NextColumn("A"));
            writer.SaveAndClose(path);

            // The file is read back through the same application object the writer uses.
            XL.Application application = new XL.Application();
            XL.Workbook workbook = application.Workbooks.Open(path, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            XL.Worksheet sheet = workbook.Worksheets[1];
            Assert.Equal("Speed", sheet.Name);
            Assert.Equal("Engine log", sheet.Range["A1"].Value);
            Assert.Equal("Time [s]", sheet.Range["B2"].Value);
            Assert.Equal("EngineSpeed [rpm]", sheet.Range["C2"].Value);
            Assert.Equal(0.2, sheet.Range["B4"].Value);
            Assert.Equal(810.5, sheet.Range["C4"].Value);
            Assert.Null(sheet.Range["B5"].Value);
            File.Delete(path);
        }
    }
}
