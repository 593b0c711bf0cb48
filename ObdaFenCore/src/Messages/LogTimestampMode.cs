/*
 * How log timestamps are written: absolute, relative to the first entry, or as deltas.
 */
namespace ObdaFen.Core.Messages
{
    public enum LogTimestampMode
    {
        ABSOLUTE = 0,
        RELATIVE_TO_FIRST = 1,
        DELTA_TIME = 2
    }
}
