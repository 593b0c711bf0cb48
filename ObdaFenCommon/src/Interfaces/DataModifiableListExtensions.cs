using System;
using System.Collections.Generic;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// The trims behind IDataModifiableAndExportable.TrimStart/TrimEnd for list-backed data: at most Count items go.
    /// </summary>
    public static class DataModifiableListExtensions
    {
        public static void TrimStart<T>(this List<T> list, int numberOfSamples)
        {
            list.RemoveRange(0, Math.Max(0, Math.Min(numberOfSamples, list.Count)));
        }

        public static void TrimEnd<T>(this List<T> list, int numberOfSamples)
        {
            var count = Math.Max(0, Math.Min(numberOfSamples, list.Count));
            list.RemoveRange(list.Count - count, count);
        }
    }
}
