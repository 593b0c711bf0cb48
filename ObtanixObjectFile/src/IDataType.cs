/*
 * Common type description for array addressing, value encoding and size in bits, with Invalid as
 * the zero encoding.
 */
namespace Obtanix.ObjectFile
{
    public enum DataTypeEncodings
    {
        Invalid = 0,
        SignedInteger = 1,
        UnsignedInteger = 2,
        Float = 3
    }

    public interface IDataType
    {
        uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes);
        DataTypeEncodings DataTypeEncoding { get; }
        int BitCount { get; }
    }
}
