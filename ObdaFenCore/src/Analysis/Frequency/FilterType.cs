/*
 * Lists a low-pass and a high-pass filter kind, both suffixed TAU.
 */
namespace ObdaFen.Core.Analysis.Frequency
{
    public enum FilterType
    {
        LOW_PASS_TAU = 0,
        HIGH_PASS_TAU = 1
    }
}
