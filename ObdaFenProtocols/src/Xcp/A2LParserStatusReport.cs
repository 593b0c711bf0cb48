using System;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Represents a parsing status.
    /// </summary>
    public sealed class A2LParserStatusReport
    {
        /// <summary>
        /// Gets the line number the parser is currently reading.
        /// </summary>
        public long LineNumber { get; private set; }

        /// <summary>
        /// Gets whether the progress should be indeterminate.
        /// </summary>
        public bool IsIndeterminate { get; private set; }

        /// <summary>
        /// Gets the progress of the parsing engine on the current file.
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Gets the latest status relayed by the parsing engine.
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// Gets the device the parser has just opened (and if any) to acknowledge the previous update.
        /// </summary>
        public ASAPDevice Device { get; private set; }

        /// <summary>
        /// Creates a report with an indeterminate flag.
        /// </summary>
        /// <param name="isIndeterminate">Whether the progress is indeterminate.</param>
        /// <param name="status">The status associated with this notification.</param>
        /// <param name="progress">The percentage of the file the parser has gone through.</param>
        public A2LParserStatusReport(bool isIndeterminate, string status, double progress = 0)
            : this(progress, status)
        {
            // Runs after the chained constructor, which sets this flag to false. Assigning it here
            // is what lets this overload report an indeterminate state.
            IsIndeterminate = isIndeterminate;
        }

        /// <summary>
        /// Creates a report with status and progress.
        /// </summary>
        /// <param name="status">The status associated with this notification.</param>
        /// <param name="progress">The percentage of the file the parser has gone through.</param>
        public A2LParserStatusReport(double progress, string status)
        {
            // Status-only report, so consumers see a null Device and a LineNumber of 0. Progress
            // is stored as given, with no range check.
            this.IsIndeterminate = false;
            this.Progress = progress;
            this.Status = status;
            this.Device = null;
            this.LineNumber = 0;
        }

        /// <summary>
        /// Creates a report with the name of the ASAP device being currently processed.
        /// </summary>
        /// <param name="device">The device the parser has just opened.</param>
        /// <param name="progress">The percentage of the file the parser has gone through.</param>
        /// <param name="status">The status associated with this notification.</param>
        public A2LParserStatusReport(ASAPDevice device, double progress, string status)
        {
            this.IsIndeterminate = false;
            this.Progress = progress;
            this.Status = status;
            // Device may still be null here. LineNumber stays 0 because this overload carries no
            // position in the file.
            this.Device = device;
            this.LineNumber = 0;
        }

        /// <summary>
        /// Creates a report with the name of the ASAP device being currently processed and the current line number of the file the parser is reading.
        /// </summary>
        /// <param name="device">The device the parser has just opened.</param>
        /// <param name="lineNumber">The line number of the file the parser is currently reading.</param>
        /// <param name="progress">The percentage of the file the parser has gone through.</param>
        /// <param name="status">The status associated with this notification.</param>
        public A2LParserStatusReport(ASAPDevice device, long lineNumber, double progress, string status)
        {
            // All five properties are assigned, so this report carries both the device and the
            // position in the file.
            this.LineNumber = lineNumber;
            this.IsIndeterminate = false;
            this.Progress = progress;
            this.Status = status;
            this.Device = device;
        }

        /// <summary>
        /// Updates the data attached to this status report.
        /// </summary>
        /// <param name="progress">The percentage of the file the parser has gone o through.</param>
        /// <param name="status">The status associated with this notification.</param>
        public void Update(double progress, string status)
        {
            // Leaves IsIndeterminate, Device and LineNumber as they were. A report flagged
            // indeterminate stays so until the other Update overload clears it.
            this.Progress = progress;
            this.Status = status;
        }

        /// <summary>
        /// Update this status report with a new  indeterminate flag and status.
        /// </summary>
        /// <param name="isIndeterminate">Whether the progress is indeterminate.</param>
        /// <param name="status">The status associated with this notification.</param>
        public void Update(bool isIndeterminate, string status)
        {
            // Progress is kept, so switching back to determinate shows the last value set until
            // the next progress update.
            this.IsIndeterminate = isIndeterminate;
            this.Status = status;
        }
    }
}
