/*
 * Chooses a plain DFT or an FFT of a fixed size, from 64 up to 4096 points, each size a power of
 * two.
 */
namespace ObdaFen.Core.Analysis.Frequency
{
    public enum FourierAlgorithm
    {
        DFT = 0,
        FFT_64 = 1,
        FFT_128 = 2,
        FFT_256 = 3,
        FFT_512 = 4,
        FFT_1024 = 5,
        FFT_2048 = 6,
        FFT_4096 = 7
    }
}
