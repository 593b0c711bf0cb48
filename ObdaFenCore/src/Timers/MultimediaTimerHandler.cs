using System.Linq;

namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Event handler for tick events from the multimedia timer
    /// </summary>
    /// <param name="timer">The timer that has been elapsed</param>
    public delegate void MultimediaTimerElapsedHandler(MultimediaTimer timer);
}
