namespace ObdaFen.Protocols.Xcp
{
    using System;

    /// <summary>
    /// Additional info for all XCP events.
    /// </summary>
    public class XCPEventArgs : EventArgs
    {
        private long mTimestamp;

        /// <summary>
        /// Gets the timestamp of the creation of these event args.
        /// </summary>
        public long Timestamp { get { return mTimestamp; } }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPEventArgs"/> class.
        /// </summary>
        public XCPEventArgs()
        {
            // These are local-time ticks of 100 ns each, so values shift with clock or
            // daylight-saving changes.
            mTimestamp = DateTime.Now.Ticks;
        }
    }
}
