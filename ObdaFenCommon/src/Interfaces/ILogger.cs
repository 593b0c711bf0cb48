using System;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Defines a logger that is event controllable.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// Gets the string used as a line break in this logger.
        /// </summary>
        string NewLine { get; }

        /// <summary>
        /// Writes text to the log file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        void Write(string text);

        /// <summary>
        /// Writes formatted text to the log file.
        /// </summary>
        /// <param name="format">The text format.</param>
        /// <param name="args">The text arguments.</param>
        void Write(string format, params object[] args);

        /// <summary>
        /// Writes a line to the log file.
        /// </summary>
        /// <param name="text">The line to write.</param>
        void WriteLine(string text);

        /// <summary>
        /// Writes formatted text to the log file.
        /// </summary>
        /// <param name="format">The text format.</param>
        /// <param name="args">The text arguments.</param>
        void WriteLine(string format, params object[] args);
    }
}
