using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Reads delimited text (tab- or comma-separated) one record at a time. A field may be quoted with
    /// double quotes; inside quotes the delimiter and line breaks are kept and "" stands for one quote.
    /// </summary>
    public class DelimitedTextReader : IDisposable
    {
        private readonly TextReader _reader;
        private readonly char _delimiter;

        public DelimitedTextReader(Stream stream, char delimiter)
        {
            _reader = new StreamReader(stream, Encoding.UTF8);
            _delimiter = delimiter;
        }

        /// <summary>
        /// The fields of the next record, or null at the end of the text.
        /// </summary>
        public string[] GetDelimitedStrings()
        {
            string line = _reader.ReadLine();
            if (line == null)
                return null;

            var fields = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            int i = 0;
            while (true)
            {
                if (i == line.Length)
                {
                    if (!inQuotes)
                        break;
                    line = _reader.ReadLine();
                    if (line == null)
                        throw new DelimitedTextReaderException("A quoted field is not closed.");
                    field.Append(Environment.NewLine);
                    i = 0;
                    continue;
                }
                char c = line[i++];
                if (inQuotes)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i < line.Length && line[i] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                        inQuotes = false;
                }
                else if (c == '"' && field.Length == 0)
                    inQuotes = true;
                else if (c == _delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
