/*
 * Names numeric array class codes from 1 to 15, stored as a byte; zero has no name here.
 */
namespace ObdaFen.Common.IO
{
    public enum MatFileArrayClasses : byte
    {
        mxCell = 1,
        mxStruct = 2,
        mxObject = 3,
        mxChar = 4,
        mxSparse = 5,
        mxDouble = 6,
        mxSingle = 7,
        mxInt8 = 8,
        mxUInt8 = 9,
        mxInt16 = 10,
        mxUInt16 = 11,
        mxInt32 = 12,
        mxUInt32 = 13,
        mxInt64 = 14,
        mxUInt64 = 15
    }
}
