namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Chooses whether a message is handled in Log mode or in LogTrigger mode.
    /// </summary>
    public enum MotoSimLogMessageMode
    {
        Log = 0,
        LogTrigger = 1
    }
}
