/*
 * Lists the value types a data source can hold, plus a second set of alias names that reuse the
 * numeric values of the first set.
 */
namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Different data types used within a MotoSim datasource
    /// </summary>
    public enum DataSourceDataType
    {
        /// <summary>
        /// Double is the first member, value 0, so a default or uninitialized DataSourceDataType
        /// reads as Double, not Undefined.
        /// </summary>
        Double,
        Single,
        UInt64,
        Int64,
        UInt32,
        Int32,
        UInt16,
        Int16,
        UInt8,
        Int8,
        Boolean,
        ASCII,
        UTF8,
        UTF16LE,
        UTF16BE,
        UTF8BOM,
        UTF16LEBOM,
        UTF16BEBOM,
        WGTimeDateTime,
        WGTimeTimeSpan,
        WGTimeUnknown,
        Timer,
        Undefined,

        /// <summary>
        /// Each alias shares its target's number, so the two names compare equal and ToString may
        /// print either.
        /// </summary>
        SignedChar = Int8,
        UnsignedChar = UInt8,
        SignedShort = Int16,
        UnsignedShort = UInt16,
        SignedInteger = Int32,
        UnsignedInteger = UInt32,
        Float = Single,
        Boolean8 = Boolean,
        Ascii = ASCII,
        Utf8 = UTF8,
        Utf16Le = UTF16LE,
        Utf16Be = UTF16BE,
        Utf8Bom = UTF8BOM,
        Utf16LeBom = UTF16LEBOM,
        Utf16BeBom = UTF16BEBOM,
        WgDateTime = WGTimeDateTime,
        WgTimeSpan = WGTimeTimeSpan,
        WgTimeUnspecified = WGTimeUnknown,
    }
}
