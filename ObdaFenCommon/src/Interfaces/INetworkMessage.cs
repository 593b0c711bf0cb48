using ObdaFen.Common.Enumerations;
using System;
using System.Collections.Generic;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Define an interface that allows the binary logger to funtion generically with
    /// different networks.
    /// </summary>
    public interface INetworkMessage<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the time stamp this message was logged at.
        /// </summary>
        DateTime? TimeStamp { get; }

        /// <summary>
        /// Gets the identifier that was present during logging.
        /// </summary>
        int? Identifier { get; }

        /// <summary>
        /// Gets the direction the message moved in.
        /// </summary>
        NetworkMessageDirection Direction { get; }

        /// <summary>
        /// Gets the length of this message.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Gets a value at the index of this network message.
        /// </summary>
        /// <param name="index">The index of the value.</param>
        T this[int index] { get; }
    }
}
