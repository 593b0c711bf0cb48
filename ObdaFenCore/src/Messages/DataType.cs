/*
 * Byte-backed codes for sample types: single and double floats, signed and unsigned 8, 16 and 32
 * bit integers, and booleans.
 */
using System;

namespace ObdaFen.Core.Messages
{
    public enum DataType : byte
    {
        Single = 0,
        UInt32 = 1,
        Int32 = 2,
        UInt16 = 3,
        Int16 = 4,
        UInt8 = 5,
        Int8 = 6,
        Boolean = 7,
        Double = 8
    }
}
