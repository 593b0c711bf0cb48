/*
 * Gives each bitmask enum that the XCP commands read a HasFlag extension, which reports whether
 * every bit of a query value is also set in an item value. Reply parsers such as Connect,
 * GetStatus and GetCommModeInfo cast a raw reply byte to one of these enums. Their properties then
 * test single bits with these methods. Every overload has the same body and differs only in its
 * enum type.
 */
namespace Obtanix.Xcp.Command
{
    public static class BitMaskParametersHelper
    {
        /// <summary>
        /// The mask keeps only the query bits that are present in item, so the result equals query
        /// only if no query bit is missing. For item 0x05 and query 0x04 the mask gives 0x04, so
        /// the answer is true. For query 0x06 the mask also gives 0x04, so the answer is false.
        /// </summary>
        public static bool HasFlag(this Resource item, Resource query)
        {
            // A query of zero always yields true, because the masked value is zero as well.
            return (item & query) == query;
        }

        public static bool HasFlag(this CommModeBasic item, CommModeBasic query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this CommModeOptional item, CommModeOptional query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this CommModePgm item, CommModePgm query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this CurrentResourceProtection item, CurrentResourceProtection query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this SetRequestMode item, SetRequestMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this CurrentSessionStatus item, CurrentSessionStatus query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this DaqKeyByte item, DaqKeyByte query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this DaqProperties item, DaqProperties query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this SetDaqListModeMode item, SetDaqListModeMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this GetDaqListCurrentMode item, GetDaqListCurrentMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this DaqListProperties item, DaqListProperties query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this DaqEventProperties item, DaqEventProperties query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this TimestampMode item, TimestampMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this PagProperties item, PagProperties query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this SetSegmentModeMode item, SetSegmentModeMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this GetSegmentCurrentMode item, GetSegmentCurrentMode query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this PageProperties item, PageProperties query)
        {
            return (item & query) == query;
        }

        public static bool HasFlag(this SetCalPageMode item, SetCalPageMode query)
        {
            return (item & query) == query;
        }

        /// <summary>
        /// The comparison uses the enum's underlying value, so bits outside the named members are
        /// compared too.
        /// </summary>
        public static bool HasFlag(this PgmProperties item, PgmProperties query)
        {
            return (item & query) == query;
        }
    }
}
