using System.Collections.Generic;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Read-only export of key/value pairs, both structs, such as time and value. SampleFrequencyHz
    /// only holds meaning when sampling is uniform; HasUnits says whether Units is meaningful.
    /// </summary>
    public interface IDataExportable<T, Y>
        where T : struct
        where Y : struct
    {
        /// <summary>
        /// Name of the data interface.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Units of the values in the data interface.
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Whether or not this data interface has units.
        /// </summary>
        bool HasUnits { get; }

        /// <summary>
        /// Assumed sample frequency if the data stored in this data interface has uniform sampling.
        /// </summary>
        double SampleFrequencyHz { get; }

        /// <summary>
        /// Gets the stored data.
        /// </summary>
        IEnumerable<KeyValuePair<T, Y>> GetValues();
    }
}
