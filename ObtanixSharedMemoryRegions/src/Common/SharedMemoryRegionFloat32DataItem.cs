using System;

namespace Obtanix.SharedMemoryRegions.Common
{
    /// <summary>
    ///     Floating-point 32-bit data item.
    /// </summary>
    public sealed class SharedMemoryRegionFloat32DataItem : SharedMemoryRegionDataItem<float>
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
        public SharedMemoryRegionFloat32DataItem(string name, float defaultValue = 0.0f, string description = null)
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
        public SharedMemoryRegionFloat32DataItem(string name, SharedMemoryRegionDataItemAccessorProperties accessorProperties, float defaultValue = 0.0f, string description = null)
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
            // Pages outside the MinPage to MaxPage range, inclusive at both ends, are ignored; the
            // value and Age stay unchanged.
            if (page.PageNumber >= AccessorProperties.MinPage && page.PageNumber <= AccessorProperties.MaxPage)
            {
                // Four bytes are copied from the page offset with their byte order corrected, so
                // BitConverter can then read them in host order.
                CopyToBuffer(page, AccessorProperties.PageOffset);
                Update(BitConverter.ToSingle(mBuffer, 0));
            }
        }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance. 
        /// </summary>
        /// <returns> A new object that is a copy of this instance. </returns>        
        public override object Clone()
        {
            // The clone reuses the same AccessorProperties instance and starts with the default
            // value and no update time; the current value is not carried over.
            return new SharedMemoryRegionFloat32DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
        #endregion Methods
    }
}
