namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Signature of handlers told of an expired watchdog, which is passed in.
    /// </summary>
    public delegate void WatchdogTimerExpiredHandler(WatchdogTimer timer);
}
