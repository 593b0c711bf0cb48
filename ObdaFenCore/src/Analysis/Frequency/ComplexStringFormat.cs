/*
 * Selects how a complex number is written as text: Cartesian or polar form, as plain values or as
 * coordinates, with polar angles in radians or degrees.
 */
namespace ObdaFen.Core.Analysis.Frequency
{
    public enum ComplexStringFormat
    {
        CARTESIAN = 0,
        POLAR_RAD = 1,
        POLAR_DEG = 2,
        CARTESIAN_COORDINATES = 3,
        POLAR_COORDINATES_RAD = 4,
        POLAR_COORDINATES_DEG = 5
    }
}
