namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Tick callback that receives the ticking timer, so one handler can serve several timers.
    /// </summary>
    public delegate void HighResolutionTimerTickHandler(HighResolutionTimer timer);
}
