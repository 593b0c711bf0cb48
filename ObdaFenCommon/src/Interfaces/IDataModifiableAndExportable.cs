using System.Collections.Generic;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Exportable dataset whose samples can be trimmed in place. TrimStart and TrimEnd remove
    /// numberOfSamples values from one end, so Count falls by that amount. Interface groups related
    /// items, so it can be the same for several different names.
    /// </summary>
    public interface IDataModifiableAndExportable<T, Y>
        where T : struct
        where Y : struct
    {
        /// <summary>
        /// Name of the analysis information (ex. wiCAN busoff).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Interface the analysis information pertains to. This is not necessarily the same as the name
        /// (ex. CAN is the interface, busoff is the name of the information).
        /// </summary>
        string Interface { get; }

        /// <summary>
        /// Number of values this interface contains.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets an enumerator that enumerate the values stored in this modifiable analysis interface.
        /// </summary>
        IEnumerable<KeyValuePair<T, Y>> Values { get; }

        /// <summary>
        /// Trims numberOfSamples values from the start of the datset.
        /// </summary>
        /// <param name="numberOfSamples">The cut point.</param>
        void TrimStart(int numberOfSamples);

        /// <summary>
        /// Trims numberOfSamples values from the end of the datset.
        /// </summary>
        /// <param name="numberOfSamples">The cut point.</param>
        void TrimEnd(int numberOfSamples);
    }
}
