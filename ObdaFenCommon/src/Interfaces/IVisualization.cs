using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Data series for display. Updates arrive through the Push events, either one point, paired
    /// sequences or key/value vectors, and Cleared fires when the data is cleared. Count and the
    /// indexer expose the current values as double pairs regardless of Tx and Ty.
    /// </summary>
    public interface IVisualization<Tx, Ty> : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Event called when the Visualizer is cleared.
        /// </summary>
        event EventHandler<EventArgs> Cleared;

        /// <summary>
        /// Event called when new data is available.
        /// </summary>
        event Action<Tx, Ty> PushUpdate;

        /// <summary>
        /// Event called when new vectors of data are available.
        /// </summary>
        event Action<IEnumerable<Tx>, IEnumerable<Ty>> PushEnumerableUpdate;

        /// <summary>
        /// Event called when new vector data is available.
        /// </summary>
        event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;

        /// <summary>
        /// Unique identifier.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// The name of this visualizer.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Number of values being visualized.
        /// </summary>
        int Count { get; }
        
        /// <summary>
        /// Indexer for item at a specific index.
        /// </summary>
        KeyValuePair<double, double> this[int index] { get; }
    }
}
