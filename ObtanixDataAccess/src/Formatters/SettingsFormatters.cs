// Settings export as text: one line per value, indented by name (hierarchical) or in columns (tabular).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// Common writing of the settings formatters; a derived formatter decides how a name and its values form a line.
    /// </summary>
    public abstract class SettingsFormatter : IExportFormatter
    {
        private readonly StreamWriter _writer;

        protected SettingsFormatter(Stream stream)
        {
            _writer = new StreamWriter(stream, Encoding.UTF8);
        }

        protected abstract string Line(ParameterName name, string value, string units);

        public void RenderHeader(string title, string[,] keyValuePairs, string description)
        {
            _writer.WriteLine(title);
            for (int i = 0; i < keyValuePairs.GetLength(1); i++)
                _writer.WriteLine(keyValuePairs[0, i] + "\t" + keyValuePairs[1, i]);
            if (!string.IsNullOrEmpty(description)) _writer.WriteLine(description);
            _writer.WriteLine();
        }

        public void RenderBasicParameter(ParameterName name, string value)
        {
            RenderBasicParameter(name, value, string.Empty);
        }

        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            _writer.WriteLine(Line(name, value, units));
        }

        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            _writer.WriteLine(Line(name, string.Join(" ", values), units));
        }

        public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits)
        {
            RenderArrayParameter(indexName, indexValues, indexUnits);
            RenderArrayParameter(outputName, outputValues, outputUnits);
        }

        public void RenderLookupTable3DParameter(ParameterName verticalIndexName, string[] verticalIndexValues, string verticalIndexUnits,
            ParameterName horizontalIndexName, string[] horizontalIndexValues, string horizontalIndexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits)
        {
            RenderArrayParameter(verticalIndexName, verticalIndexValues, verticalIndexUnits);
            RenderArrayParameter(horizontalIndexName, horizontalIndexValues, horizontalIndexUnits);
            RenderArrayParameter(outputName, outputValues, outputUnits);
        }

        public void RenderLogicManagerParameter(ParameterName name, string value, string delayOnText, string delayOnValue,
            string delayOffText, string delayOffValue, string delayUnits)
        {
            _writer.WriteLine(Line(name, value + "; " + delayOnText + " " + delayOnValue + "; " + delayOffText + " " + delayOffValue, delayUnits));
        }

        /// <summary>
        /// An event list: a row of column names, then one row per event.
        /// </summary>
        public void RenderEventStatusParameter(ParameterName name, string[] columnNames, IEnumerable<string[]> rows)
        {
            _writer.WriteLine(name.DisplayName);
            _writer.WriteLine(string.Join("\t", columnNames));
            foreach (string[] row in rows) _writer.WriteLine(string.Join("\t", row));
        }

        public void Close()
        {
            _writer.Flush();
        }
    }

    /// <summary>
    /// Each value on its own line after its name, indented one step per name segment.
    /// </summary>
    public class HierarchichalSettingsFormatter : SettingsFormatter
    {
        public HierarchichalSettingsFormatter(Stream stream) : base(stream)
        {
        }

        protected override string Line(ParameterName name, string value, string units)
        {
            string[] segments = name.AsArray;
            return new string(' ', 2 * (segments.Length - 1)) + segments.Last() + " = " + value + (string.IsNullOrEmpty(units) ? string.Empty : " " + units);
        }
    }

    /// <summary>
    /// Tab-separated columns: one column per name segment (as many as the deepest name), then value and units.
    /// </summary>
    public class TabularSettingsFormatter : SettingsFormatter
    {
        private readonly int _maximumNamespaceCount;

        public TabularSettingsFormatter(Stream stream, int maximumNamespaceCount) : base(stream)
        {
            _maximumNamespaceCount = maximumNamespaceCount;
        }

        protected override string Line(ParameterName name, string value, string units)
        {
            string[] segments = name.AsArray;
            var columns = new List<string>(segments.Take(segments.Length - 1));
            while (columns.Count < _maximumNamespaceCount) columns.Add(string.Empty);
            columns.Add(segments.Last());
            columns.Add(value);
            columns.Add(units ?? string.Empty);
            return string.Join("\t", columns.ToArray());
        }
    }
}
