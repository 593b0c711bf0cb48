namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Specifies the way logging functions should time stamp when a new
    /// message is received.
    /// </summary>
    public enum MotoSimTimeStampMode
    {
        /// <summary>
        /// Time stamps based at the time of connection. Default behaviour.
        /// </summary>
        RelativeConnect,

        /// <summary>
        /// Time stamps relative to when the logging function was started.
        /// </summary>
        RelativeSample,

        SYSTEM = RelativeConnect,
        RELATIVE = RelativeSample
    }
}
