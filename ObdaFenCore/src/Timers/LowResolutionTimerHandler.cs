namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Tick callback for the low-resolution timer, which receives that timer.
    /// </summary>
    public delegate void LowResolutionTimerTickHandler(LowResolutionTimer timer);
}
