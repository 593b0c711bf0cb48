namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Different data types used within a MotoSim datasource
    /// </summary>
    public enum DataSourceDataType
    {
        /// <summary>
        /// Values are ordered from widest floating point down through the integer widths, then text
        /// encodings, time types, Timer and Undefined.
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
    }
}
