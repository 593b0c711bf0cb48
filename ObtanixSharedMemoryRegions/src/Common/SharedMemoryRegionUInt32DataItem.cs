using System;

namespace Obtanix.SharedMemoryRegions.Common
{
    /// <summary>
    ///     Unsigned 32-bit data item.
    /// </summary>
    public sealed class SharedMemoryRegionUInt32DataItem : SharedMemoryRegionDataItem<uint>
    {
        #region Properties

        /// <summary>
        ///     Number of elements.  Always 1 for this type.
        /// </summary>
        public override int NumberOfElements
        {
            get
            {
                return 1;
            }
        }

        #endregion Properties


        #region Constructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="name">Name of the data item.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="description">Description of the data item.</param>
        public SharedMemoryRegionUInt32DataItem(string name, uint defaultValue = 0, string description = null)
            : this(name, new SharedMemoryRegionDataItemAccessorProperties(), defaultValue, description)
        {
        }

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="name">Name of the data item.</param>
        /// <param name="accessorProperties">Accessor properties.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="description">Description of the data item.</param>
        public SharedMemoryRegionUInt32DataItem(string name, SharedMemoryRegionDataItemAccessorProperties accessorProperties, uint defaultValue = 0, string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
        }
        #endregion Constructors


        #region Methods

        /// <summary>
        ///     Used to update the shared memory region data using the provided <paramref name="page"/>.
        /// </summary>
        /// <param name="page">Shared memory region page.</param>
        public override void Update(SharedMemoryRegionPage page)
        {
            
            // Pages outside the MinPage to MaxPage range, inclusive at both ends, are ignored, so
            // the last value and its Age are kept.
            if (page.PageNumber >= AccessorProperties.MinPage && page.PageNumber <= AccessorProperties.MaxPage)
            {
                // Four bytes are copied from the page offset with their order corrected before
                // they are read as a uint.
                CopyToBuffer(page, AccessorProperties.PageOffset);
                Update(BitConverter.ToUInt32(mBuffer, 0));
            }
        }
        
        /// <summary>
        ///     Creates a new object that is a copy of the current instance. 
        /// </summary>
        /// <returns> A new object that is a copy of this instance. </returns>
        public override object Clone()
        {
            // The clone starts with the default value and the never-updated Age; the current value
            // and its timestamp are not copied.
            return new SharedMemoryRegionUInt32DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
        #endregion Methods
    }
}
