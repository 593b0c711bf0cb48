using System;

namespace ObdaFen.Common.Extensions
{
    /// <summary>
    /// Grid helpers for map views: an interpolation degree k puts k evenly spaced points between
    /// each pair of neighbouring points of an axis or a table.
    /// </summary>
    public static class GridExtensions
    {
        /// <summary>
        /// The number of points an axis of count points has after interpolation: 4 points with degree 1 give 7.
        /// </summary>
        public static int GetNumberOfRowsOrColumns(this int count, int interpolation)
        {
            if (count < 2 || interpolation <= 0)
                return count;

            return (count - 1) * (interpolation + 1) + 1;
        }

        /// <summary>
        /// Writes count points, evenly spread by index along the piecewise linear curve through
        /// source, into destination[0..count-1]; the first and last equal source's ends.
        /// </summary>
        public static void LinearInterpolation(this double[] source, double[] destination, int count)
        {
            for (int i = 0; i < count; ++i)
                destination[i] = Interpolate(source, count < 2 ? 0 : (double)i * (source.Length - 1) / (count - 1));
        }

        /// <summary>
        /// A new table holding source with interpolation points put between rows and between columns, each found bilinearly.
        /// </summary>
        public static double[,] BilinearInterpolation(this double[,] source, int interpolation)
        {
            int rows = source.GetLength(0), columns = source.GetLength(1);
            int newRows = rows.GetNumberOfRowsOrColumns(interpolation), newColumns = columns.GetNumberOfRowsOrColumns(interpolation);
            var result = new double[newRows, newColumns];

            for (int r = 0; r < newRows; ++r)
            {
                double y = newRows < 2 ? 0 : (double)r * (rows - 1) / (newRows - 1);
                int r0 = Math.Min((int)y, Math.Max(rows - 2, 0));
                double fy = y - r0;

                for (int c = 0; c < newColumns; ++c)
                {
                    double x = newColumns < 2 ? 0 : (double)c * (columns - 1) / (newColumns - 1);
                    int c0 = Math.Min((int)x, Math.Max(columns - 2, 0));
                    double fx = x - c0;
                    int r1 = Math.Min(r0 + 1, rows - 1), c1 = Math.Min(c0 + 1, columns - 1);

                    double top = source[r0, c0] + (source[r0, c1] - source[r0, c0]) * fx;
                    double bottom = source[r1, c0] + (source[r1, c1] - source[r1, c0]) * fx;
                    result[r, c] = top + (bottom - top) * fy;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies source into destination starting at the given row and column; what does not fit is left out.
        /// </summary>
        public static void CopyTo<T>(this T[,] source, T[,] destination, int rowOffset, int columnOffset)
        {
            int rows = Math.Min(source.GetLength(0), destination.GetLength(0) - rowOffset);
            int columns = Math.Min(source.GetLength(1), destination.GetLength(1) - columnOffset);

            for (int r = 0; r < rows; ++r)
                for (int c = 0; c < columns; ++c)
                    destination[r + rowOffset, c + columnOffset] = source[r, c];
        }

        private static double Interpolate(double[] source, double position)
        {
            int i = Math.Min((int)position, Math.Max(source.Length - 2, 0));
            if (source.Length < 2)
                return source[0];

            return source[i] + (source[i + 1] - source[i]) * (position - i);
        }
    }
}
