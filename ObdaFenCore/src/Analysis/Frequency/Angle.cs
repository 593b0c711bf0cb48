/*
 * Selects whether angles are given in radians or degrees.
 */
namespace ObdaFen.Core.Analysis.Frequency
{
    public enum Angle
    {
        RADIANS = 0,
        DEGREES = 1
    }
}
