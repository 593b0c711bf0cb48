using System;
using System.Linq;

namespace Obtanix.SharedMemoryRegions.Common
{
    /// <summary>
    ///     Shared memory region data item for a 32-bit floating-point array.
    /// </summary>
    public sealed class SharedMemoryRegionFloat32ArrayDataItem : SharedMemoryRegionDataItem<float[]>
    {
        #region Properties

        /// <summary>
        ///     Number of elements in the array.
        /// </summary>
        public override int NumberOfElements
        {
            // The element count follows the current array, so it must not be null when the base
            // constructor sizes the buffer.
            get { return Value.Length; }
        }

        #endregion Properties


        #region Constructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="name">Name of the data item.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="description">Description of the data item.</param>
        public SharedMemoryRegionFloat32ArrayDataItem(string name, float[] defaultValue, string description = null)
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
        public SharedMemoryRegionFloat32ArrayDataItem(string name, SharedMemoryRegionDataItemAccessorProperties accessorProperties, float[] defaultValue, string description = null)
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
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            var offset = (page.PageNumber - AccessorProperties.MinPage) * (page.Count() / 4);
            var maximumIndex = offset +
                               Math.Min((page.Count() - AccessorProperties.PageOffset) / 4, NumberOfElements - offset) - 1;
            // The values go into a copy, so the default array stays as it was for Reset and Clone.
            var value = (float[]) Value.Clone();

            for (var pageIndex = AccessorProperties.PageOffset; offset <= maximumIndex; ++offset, pageIndex += 4)
            {
                // Big-endian, as the other 32-bit items.
                var bits = ((uint) page[pageIndex] << 24) + ((uint) page[pageIndex + 1] << 16) +
                           ((uint) page[pageIndex + 2] << 8) + page[pageIndex + 3];
                value[offset] = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
            }

            Update(value);
        }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance. 
        /// </summary>
        /// <returns> A new object that is a copy of this instance. </returns>
        public override object Clone()
        {
            return new SharedMemoryRegionFloat32ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
        #endregion Methods
    }
}
