// Extensions of the LECM Aux platform library: reading data item values as numeric vectors.
using System;
using System.Linq;
using LECMAuxPlatform.Core.Interfaces;
using ObdaFen.Protocols.Xcp.Commands;

namespace LECMAuxPlatform.Core.Extensions
{
    public static class DataItemExtensions
    {
        /// <summary>The item's value as doubles: a vector element by element, a scalar as one element, nothing as null.</summary>
        public static double[] ToDoubleArray(this IDataItem item)
        {
            if (item == null || !item.IsDataValid)
                return null;
            var vector = item.Value as XCPNumericVectorValue;
            if (vector != null)
                return Enumerable.Range(0, vector.Length).Select(i => vector[i]).ToArray();
            return new[] { item.Value.ToDouble(null) };
        }

        public static float[] ToSingleArray(this IDataItem item)
        {
            return item.ToDoubleArray()?.Select(x => (float)x).ToArray();
        }
    }
}
