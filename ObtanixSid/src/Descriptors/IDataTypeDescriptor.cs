using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The data type of a parameter: its size, range, text parsing and device stream form.
    /// </summary>
    public interface IDataTypeDescriptor
    {
        int ByteCount { get; }
        bool SupportsTextSearch { get; }
        RangeLimitDescriptor DefaultMinimumRangeLimit();
        RangeLimitDescriptor DefaultMaximumRangeLimit();
        bool CanParse(TextValue inputValue);
        bool IsPartialInputValid(TextValue inputValue);
        bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);
        TextValue CreateValue(string value);
        void WriteValueToStream(TextValue value, DataStream dataStream);
        TextValue ReadValueFromStream(DataStream dataStream);
        void WriteServlinkTypeIdToStream(DataStream dataStream);
    }
}
