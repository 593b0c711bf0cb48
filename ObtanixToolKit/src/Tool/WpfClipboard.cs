/*
 * Moves table data between the application and the Windows clipboard. AddData writes tab-delimited
 * text as plain text and comma-delimited text as a UTF-8 CSV stream, skipping other formats.
 * ExtractData reads plain text as tab-delimited data, or else CSV, into one string array per row,
 * and returns an empty array when neither format is present.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Tool
{
    public class WpfClipboard : AbstractClipboard
    {
        public override void AddData(IDictionary<DataFormat, string> formattedData)
        {
            DataObject dataObj = new DataObject();

            foreach (DataFormat format in formattedData.Keys)
            {
                if (format == DataFormat.TabDelimited)
                {
                    dataObj.SetData(DataFormats.Text, formattedData[format]);
                }
                else if (format == DataFormat.CommaDelimited)
                {
                    // The CSV format is stored as a stream of UTF-8 bytes rather than as a string.
                    MemoryStream csvStream = new MemoryStream(Encoding.UTF8.GetBytes(formattedData[format]));
                    dataObj.SetData(DataFormats.CommaSeparatedValue, csvStream);
                }
            }

            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(dataObj, true);
        }

        public override string[][] ExtractData()
        {
            IDataObject dataObj = Clipboard.GetDataObject();

            DelimitedTextReader delimitedTextReader = null;
            List<string[]> data = new List<string[]>();

            try
            {
                // Plain text takes priority, so data that AddData wrote in both formats is read
                // back as tab-delimited.
                if (dataObj.GetDataPresent(DataFormats.Text))
                {
                    // Clipboard text is tab-delimited
                    delimitedTextReader = new DelimitedTextReader(new MemoryStream(Encoding.UTF8.GetBytes((string)dataObj.GetData(DataFormats.Text))), '\t');
                }
                else if (dataObj.GetDataPresent(DataFormats.CommaSeparatedValue))
                {
                    // Clipboard text is comma-delimited
                    delimitedTextReader = new DelimitedTextReader((Stream)dataObj.GetData(DataFormats.CommaSeparatedValue), ',');
                }

                if (delimitedTextReader != null)
                {
                    string[] values;
                    while ((values = delimitedTextReader.GetDelimitedStrings()) != null)
                    {
                        data.Add(values);
                    }
                }
            }
            finally
            {
                if (delimitedTextReader != null)
                {
                    delimitedTextReader.Dispose();
                }
            }

            return data.ToArray();
        }
    }
}
