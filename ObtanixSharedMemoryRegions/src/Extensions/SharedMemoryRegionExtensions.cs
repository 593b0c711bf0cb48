using System;
using Obtanix.SharedMemoryRegions.Enumerations;

namespace Obtanix.SharedMemoryRegions.Extensions
{
    /// <summary>
    ///     Sizes and conversions of shared memory region data items.
    /// </summary>
    public static class SharedMemoryRegionExtensions
    {
        /// <summary>
        ///     Size in bytes of one element of the <paramref name="itemType"/>.
        /// </summary>
        public static int GetSizeInBytes(this SharedMemoryRegionDataItemType itemType)
        {
            switch (itemType)
            {
                case SharedMemoryRegionDataItemType.UInt16:
                case SharedMemoryRegionDataItemType.Int16:
                    return 2;
                case SharedMemoryRegionDataItemType.UInt32:
                case SharedMemoryRegionDataItemType.Int32:
                case SharedMemoryRegionDataItemType.Float32:
                    return 4;
                case SharedMemoryRegionDataItemType.Timer:
                    return 8;
                default:
                    return 1;
            }
        }

        /// <summary>
        ///     Ticks of a timer held as whole seconds and microseconds.
        /// </summary>
        public static long GetTicks(uint seconds, uint microseconds)
        {
            return (seconds * TimeSpan.TicksPerSecond) + (microseconds * (TimeSpan.TicksPerMillisecond / 1000));
        }
    }
}
