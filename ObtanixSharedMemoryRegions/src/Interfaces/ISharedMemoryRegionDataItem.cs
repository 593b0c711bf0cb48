#region Using Directives

using System;
using System.ComponentModel;
using Obtanix.MotoSim.Core.Common;
using Obtanix.SharedMemoryRegions.Common;
using Obtanix.SharedMemoryRegions.Enumerations;

#endregion

namespace Obtanix.SharedMemoryRegions.Interfaces
{
    /// <summary>
    /// Provides functionality of a Shared Memory Region data item
    /// </summary>
    public interface ISharedMemoryRegionDataItem : INotifyPropertyChanged, ICloneable
    {
        /// <summary />
        string Name { get; set; }

        /// <summary />
        string Description { get; set; }

        /// <summary />
        SharedMemoryRegionDataItemAccessorProperties AccessorProperties { get; set; }

        /// <summary />
        SharedMemoryRegionDataItemType ItemType { get; }

        /// <summary />
        int NumberOfElements { get; }

        /// <summary />
        UInt32 Age { get; }

        /// <summary />
        void Update(SharedMemoryRegionPage page);

        /// <summary />
        void Reset();
    }
}
