namespace ObdaFen.Core.XCP.CAN
{
    /// <summary>
    /// Second is the default value 0.
    /// </summary>
    public enum TimestampUnit
    {
        Second,
        Millisecond,
        Microsecond,
        Nanosecond,
    }
    /// <summary>
    /// The byte value goes into the request, so FirstPartOfSeed must stay 0 and RemainingPartOfSeed
    /// must stay 1.
    /// </summary>
    public enum SeedMode : byte
    {
        FirstPartOfSeed,
        RemainingPartOfSeed,
    }
    /// <summary>
    /// DAQ is the default value 0.
    /// </summary>
    public enum XCPDirection
    {
        /// <summary>
        /// The CTO for the ODT shall be transmitted only on occurrences of a specified event.
        /// </summary>
        DAQ,

        /// <summary>
        /// The CTO for each ODT shall be transmitted as requested by the Master.
        /// </summary>
        STIM,
    }
}
