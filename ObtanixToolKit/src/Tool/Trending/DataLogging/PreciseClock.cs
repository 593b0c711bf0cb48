using System;
using System.Diagnostics;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Local time with the stopwatch's resolution: the time read once at start-up plus the elapsed
    /// stopwatch time, so consecutive readings never go backwards.
    /// </summary>
    public static class PreciseClock
    {
        private static readonly DateTime Start = DateTime.Now;
        private static readonly Stopwatch Elapsed = Stopwatch.StartNew();

        public static DateTime Now
        {
            get { return Start + Elapsed.Elapsed; }
        }
    }
}
