namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Watchdog states: disabled, active, reset, resetting, expired or suspended.
    /// </summary>
    public enum WatchdogState
    {
        DISABLED = 0,
        ACTIVE = 1,
        RESET = 2,
        RESETTING = 3,
        EXPIRED = 4,
        SUSPENDED = 5
    }
}
