/*
 * Scales a TimeSpan by a factor through its total seconds; for example, 2 seconds times 1.5 gives
 * 3 seconds.
 */
using System;

namespace Obtanix.Xcp.Operation
{
    internal static class TimeSpanExtensions
    {
        public static TimeSpan MultiplyBy(this TimeSpan time, double multiplier)
        { return TimeSpan.FromSeconds(time.TotalSeconds * multiplier); }
    }
}
