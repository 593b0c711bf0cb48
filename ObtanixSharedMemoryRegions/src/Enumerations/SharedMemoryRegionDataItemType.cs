/*
 * Lists the ten kinds of value a shared memory region data item can report as its ItemType.
 */
#region Using Directives

using System;

#endregion

namespace Obtanix.SharedMemoryRegions.Enumerations
{
    /// <summary />
    public enum SharedMemoryRegionDataItemType
    {
        Boolean,
        UInt8,
        Int8,
        UInt16,
        Int16,
        UInt32,
        Int32,
        Float32,
        Timer,
        String
    }
}
