using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Reads a comma, semicolon or tab delimited file of numbers into curves, laid out by Format:
    /// YY (every column a curve over the row index), XYY (first column X, the rest curves) or
    /// XYXY (column pairs X, Y). X values are scaled as x * XGain + XOffset.
    /// </summary>
    public class DelimitedNumericTableReader : IEnumerable<DelimitedNumericTableItem>
    {
        private static readonly char[] Delimiters = { ',', ';', '\t' };

        private readonly List<DelimitedNumericTableItem> mItems = new List<DelimitedNumericTableItem>();

        public string FileName { get; private set; }

        public DelimitedNumericTableFormat Format { get; set; }

        public bool HasHeaders { get; set; }

        public int ColumnOffset { get; set; }

        public int RowOffset { get; set; }

        public double XGain { get; set; } = 1.0;

        public double XOffset { get; set; }

        public int Count { get { lock (mItems) return mItems.Count; } }

        public DelimitedNumericTableReader(string fileName)
        {
            FileName = fileName;
        }

        public Task Update(CancellationToken token)
        {
            return Task.Factory.StartNew(() => Read(token), token);
        }

        private void Read(CancellationToken token)
        {
            var rows = File.ReadLines(FileName).Skip(RowOffset)
                .Select(line => line.Split(Delimiters).Skip(ColumnOffset).Select(c => c.Trim()).ToArray())
                .Where(cells => cells.Length > 0 && !(cells.Length == 1 && cells[0].Length == 0)).ToList();

            string[] headers = null;
            if (HasHeaders && rows.Count > 0)
            {
                headers = rows[0];
                rows.RemoveAt(0);
            }

            var columns = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            Func<int, string> title = c => headers != null && c < headers.Length && headers[c].Length > 0 ? headers[c] : "Column " + (c + ColumnOffset + 1);

            var items = new List<DelimitedNumericTableItem>();
            switch (Format)
            {
                case DelimitedNumericTableFormat.XYY:
                    for (int c = 1; c < columns; ++c)
                        items.Add(ReadCurve(rows, 0, c, title(0), title(c), token));
                    break;
                case DelimitedNumericTableFormat.XYXY:
                    for (int c = 0; c + 1 < columns; c += 2)
                        items.Add(ReadCurve(rows, c, c + 1, title(c), title(c + 1), token));
                    break;
                default:
                    for (int c = 0; c < columns; ++c)
                        items.Add(ReadCurve(rows, null, c, "Index", title(c), token));
                    break;
            }

            lock (mItems)
            {
                mItems.Clear();
                mItems.AddRange(items);
            }
        }

        /// <summary>
        /// A row adds a point only where both its X and Y cells hold numbers.
        /// </summary>
        private DelimitedNumericTableItem ReadCurve(List<string[]> rows, int? xColumn, int yColumn, string xTitle, string yTitle, CancellationToken token)
        {
            var data = new List<KeyValuePair<double, double>>();
            for (int r = 0; r < rows.Count; ++r)
            {
                token.ThrowIfCancellationRequested();
                double x = r, y;
                if (xColumn.HasValue && !TryGet(rows[r], xColumn.Value, out x))
                    continue;
                if (!TryGet(rows[r], yColumn, out y))
                    continue;
                data.Add(new KeyValuePair<double, double>(x * XGain + XOffset, y));
            }
            return new DelimitedNumericTableItem(xTitle, yTitle, data.ToArray(), xColumn.HasValue ? xColumn + ColumnOffset : null, yColumn + ColumnOffset);
        }

        private static bool TryGet(string[] cells, int column, out double value)
        {
            value = 0;
            return column < cells.Length && double.TryParse(cells[column], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public IEnumerator<DelimitedNumericTableItem> GetEnumerator()
        {
            lock (mItems)
                return mItems.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
