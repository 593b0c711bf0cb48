/*
 * Chooses the angular range a transform's output spans: 0 to 2π, −π to π, or 0 to π.
 */
namespace ObdaFen.Core.Analysis.Frequency
{
    public enum TransformScale
    {
        ZERO_TO_TWOPI = 0,
        MINUSPI_TO_PI = 1,
        ZERO_TO_PI = 2
    }
}
