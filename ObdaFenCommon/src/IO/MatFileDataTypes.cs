/*
 * Names numeric data type codes; 8, 10 and 11 are skipped, so casting those numbers gives unnamed
 * values.
 */
namespace ObdaFen.Common.IO
{
    public enum MatFileDataTypes
    {
        miInt8 = 1,
        miUInt8 = 2,
        miInt16 = 3,
        miUInt16 = 4,
        miInt32 = 5,
        miUInt32 = 6,
        miSingle = 7,
        miDouble = 9,
        miInt64 = 12,
        miUInt64 = 13,
        miMatrix = 14,
        miCompressed = 15,
        miUTF8 = 16,
        miUTF16 = 17,
        miUTF32 = 18
    }
}
