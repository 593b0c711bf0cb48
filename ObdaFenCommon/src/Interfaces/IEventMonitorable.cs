using System;
using ObdaFen.Common.Collections;
using ObdaFen.Common.Events;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Defines a type that implements this interface to actively log incoming data.
    /// </summary>
    public interface IEventMonitorable<TKey, TValue> : IEventControllable<TKey, TValue>
    {
        /// <summary>
        /// Triggered as the owning object generates a new value for the event base to log.
        /// </summary>
        event EventHandler<EventArgs> NewDataAvailable;

        /// <summary>
        /// Gets whether or not monitoring is currently taking place.
        /// </summary>
        bool IsMonitored { get; }

        /// <summary>
        /// Gets the latest data generated for logging.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if a new value is retrieved, false otherwise.</returns>
        bool GetLatestData(out TValue value);

        /// <summary>
        /// Gets the name of the method that is being logged.
        /// </summary>
        string Name { get; }
    }
}
