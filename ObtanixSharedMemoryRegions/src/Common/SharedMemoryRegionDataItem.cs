using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using Obtanix.SharedMemoryRegions.Enumerations;
using Obtanix.SharedMemoryRegions.Extensions;
using Obtanix.SharedMemoryRegions.Interfaces;

namespace Obtanix.SharedMemoryRegions.Common
{
    /// <summary>
    ///     Generic class for shared memory region data item.
    /// </summary>
    /// <typeparam name="T"><see cref="Type"/> of the data item.</typeparam>
    public abstract class SharedMemoryRegionDataItem<T> : ISharedMemoryRegionDataItem, INotifyPropertyChanged, ICloneable
    {
        #region Members

        /// <summary>
        ///     Data item name.
        /// </summary>
        private string mName;

        /// <summary>
        ///     Data item type.
        /// </summary>
        private SharedMemoryRegionDataItemType mItemType;

        /// <summary>
        ///     Data item description.
        /// </summary>
        private string mDescription;

        /// <summary>
        ///     Accessor properties.
        /// </summary>
        private SharedMemoryRegionDataItemAccessorProperties mAccessorProperties;

        /// <summary>
        ///     Default value.
        /// </summary>
        private T mDefaultValue;

        /// <summary>
        ///     Data item value.
        /// </summary>
        private T mValue;

        /// <summary>
        ///     Timestamp in ticks when the data item was updated. 
        /// </summary>
        protected long mLastUpdatedTicks;

        /// <summary>
        ///     Buffer for holding to the data item value.
        /// </summary>
        protected byte[] mBuffer;


        #endregion Members


        #region Properties

        /// <summary>
        ///     Data item name.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                UpdateProperty("Name");
            }
        }

        /// <summary>
        ///     Data item type.
        /// </summary>
        public SharedMemoryRegionDataItemType ItemType
        {
            get { return mItemType; }
            private set
            {
                mItemType = value;
                UpdateProperty("ItemType");
            }
        }

        /// <summary>
        ///     Data item description.
        /// </summary>
        public string Description
        {
            get { return mDescription; }
            set
            {
                mDescription = value;
                UpdateProperty("Description");
            }
        }

        /// <summary>
        ///     Number of elements in the array.  Strings are treated as an array of bytes here.
        /// </summary>
        public abstract int NumberOfElements
        {
            get;
        }

        /// <summary>
        ///     Default value.
        /// </summary>
        public T DefaultValue
        {
            get { return mDefaultValue; }
            set
            {
                mDefaultValue = value;
                UpdateProperty("DefaultValue");
            }
        }

        /// <summary>
        ///     Data item value.
        /// </summary>
        public T Value
        {
            get
            {
                return mValue;
            }
            private set
            {
                mValue = value;
            }
        }

        /// <summary>
        ///     ``Age`` of the data value in milliseconds.  If the value has not been updated since the last time that it was read it will continue to increase.
        ///     If the value has never been updated since the object was instantiated the value will be <see cref="uint.MaxValue"/>.
        /// </summary>
        public uint Age
        {
            get
            {
                if (mLastUpdatedTicks == long.MinValue)
                    return uint.MaxValue;
                // Stopwatch ticks are turned into milliseconds. For example, a 5,000,000-tick
                // difference at a frequency of 10,000,000 gives 1000 * 5,000,000 / 10,000,000 =
                // 500 ms.
                var age = (1000 * (Stopwatch.GetTimestamp() - mLastUpdatedTicks)) / Stopwatch.Frequency;
                // A negative age or one that does not fit in a uint is clamped to uint.MaxValue,
                // the same value reported for a never-updated item.
                return ((age > uint.MaxValue) || (age < 0)) ? uint.MaxValue : (uint)age;
            }
        }

        /// <summary>
        ///     Accessor properties.
        /// </summary>
        public SharedMemoryRegionDataItemAccessorProperties AccessorProperties
        {
            get { return mAccessorProperties; }
            set
            {
                mAccessorProperties = value;
                UpdateProperty("AccessorProperties");
            }
        }


        #endregion Properties


        #region Event handlers

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event handlers


        #region Constructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="name">Name of the data item.</param>
        /// <param name="accessorProperties">Accessor properties.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="description">Description of the data item.</param>
        public SharedMemoryRegionDataItem(string name, SharedMemoryRegionDataItemAccessorProperties accessorProperties, T defaultValue, string description = null)
        {
            mName = name;
            mDescription = description;
            mDefaultValue = defaultValue;
            mAccessorProperties = accessorProperties;
            // long.MinValue marks the item as never updated, so Age reports uint.MaxValue.
            mLastUpdatedTicks = long.MinValue;
            // The current value starts as the default, so Value is never unset before the first
            // update.
            mValue = defaultValue;
            // This throws NotSupportedException for any T that is not in the supported list, so an
            // unsupported item type cannot be constructed.
            SetItemType();
            // The buffer is sized once from the item type and element count, so NumberOfElements
            // must already be valid here; for arrays it reads Value, which was assigned from the
            // default just above. For example, a UInt32 item gives 4 * 1 = 4 bytes.
            mBuffer = new byte[ItemType.GetSizeInBytes() * NumberOfElements];
        }
        #endregion Constructors


        #region Methods

        /// <summary>
        ///     Determines the <see cref="ItemType"/> and <see cref="mItemType"/> member fields based on the generic type <typeparamref name="T"/>.
        /// </summary>
        private void SetItemType()
        {
            // Scalars and their arrays map to the same item type; the element count, not the item
            // type, separates them.
            if ((typeof(T) == typeof(float)) || (typeof(T) == typeof(float [])))
            {
                mItemType = SharedMemoryRegionDataItemType.Float32;
            }
            else if ((typeof(T) == typeof(uint)) || (typeof(T) == typeof(uint [])))
            {
                mItemType = SharedMemoryRegionDataItemType.UInt32;
            }
            else if ((typeof(T) == typeof(int)) || (typeof(T) == typeof(int [])))
            {
                mItemType = SharedMemoryRegionDataItemType.Int32;
            }
            else if ((typeof(T) == typeof(ushort)) || (typeof(T) == typeof(ushort [])))
            {
                mItemType = SharedMemoryRegionDataItemType.UInt16;
            }
            else if ((typeof(T) == typeof(short)) || (typeof(T) == typeof(short [])))
            {
                mItemType = SharedMemoryRegionDataItemType.Int16;
            }
            else if ((typeof(T) == typeof(byte)) || (typeof(T) == typeof(byte [])))
            {
                mItemType = SharedMemoryRegionDataItemType.UInt8;
            }
            else if ((typeof(T) == typeof(sbyte)) || (typeof(T) == typeof(sbyte [])))
            {
                mItemType = SharedMemoryRegionDataItemType.Int8;
            }
            else if ((typeof(T) == typeof(bool)) || (typeof(T) == typeof(bool [])))
            {
                mItemType = SharedMemoryRegionDataItemType.Boolean;
            }
            else if (typeof(T) == typeof(string))
            {
                mItemType = SharedMemoryRegionDataItemType.String;
            }
            else if (typeof(T) == typeof(TimeSpan))
            {
                mItemType = SharedMemoryRegionDataItemType.Timer;
            }
            else
            {
                throw new NotSupportedException(string.Format("Item type of {0} is not a supported shared memory region data item type.", typeof(T)));
            }
        }

        /// <summary>
        ///     Used to reset the age of the data item to <see cref="uint.MaxValue"/> milliseconds.
        /// </summary>
        public void Reset()
        {
            // This returns Age to uint.MaxValue, as for a newly built item.
            mLastUpdatedTicks = long.MinValue;
            mValue = DefaultValue;
            // Value and Age listeners are notified even though no data was read.
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary>
        ///     Copy data item bytes from <paramref name="buffer"/> into the local buffer.
        /// </summary>
        /// <param name="buffer">Source buffer.</param>
        /// <param name="sourceOffset">Source byte offset.</param>
        /// <param name="destOffset">Destination byte offset.</param>
        protected void CopyToBuffer(System.Collections.Generic.IEnumerable<byte> buffer,
                                    int sourceOffset,
                                    int destOffset = 0)
        {
            var destIndex = destOffset;
            var itemSize = ItemType.GetSizeInBytes();
            switch (ItemType)
            {
                case SharedMemoryRegionDataItemType.String:
                case SharedMemoryRegionDataItemType.UInt8:
                case SharedMemoryRegionDataItemType.Int8:
                case SharedMemoryRegionDataItemType.Boolean:
                    // Single-byte types need no byte swapping, so a block copy is used. The length
                    // is capped by whichever of the source and the local buffer is smaller.
                    Buffer.BlockCopy(buffer.ToArray(), sourceOffset, mBuffer, destOffset, Math.Min(buffer.Count(), mBuffer.Length));
                    break;

                case SharedMemoryRegionDataItemType.Timer:
                    if (BitConverter.IsLittleEndian)
                    {
                        // The value is stored as a 64-bit number containing two 32-bit numbers (seconds and microseconds);
                        // each of the two 32-bit numbers is byte-swapped separately.
                        for (var i = 0; i < NumberOfElements; i++)
                        {
                            // The first 32-bit half is reversed on its own; the whole 8-byte value
                            // is not reversed, so the two halves keep their order.
                            for (var j = 3; j >= 0; j--)
                            {
                                mBuffer[destIndex] = buffer.ElementAt(sourceOffset + j);
                                destIndex++;
                            }
                            // Skip to the second 32-bit half. The offset is advanced only once per
                            // element, so each element past the first starts 4 bytes later than
                            // the one before it.
                            sourceOffset += 4;
                            for (var j = 3; j >= 0; j--)
                            {
                                mBuffer[destIndex] = buffer.ElementAt(sourceOffset + j);
                                destIndex++;
                            }
                        }
                    }
                    else
                    {
                        Buffer.BlockCopy(buffer.ToArray(), sourceOffset, mBuffer, destOffset, NumberOfElements * itemSize);
                    }
                    break;
                default:
                    // The source bytes are assumed to be in the reverse order of the host on
                    // little-endian machines, so each element's bytes are reversed. For example,
                    // the bytes 01 02 03 04 are stored as 04 03 02 01.
                    if (BitConverter.IsLittleEndian)
                    {
                        for (var i = 0; i < NumberOfElements; i++)
                        {
                            for (var j = (itemSize - 1); j >= 0; j--)
                            {
                                // ElementAt on a non-list sequence is a linear scan, so the cost
                                // grows with the offset for each byte copied.
                                mBuffer[destIndex] = buffer.ElementAt(sourceOffset + j);
                                destIndex++;
                            }
                            sourceOffset += itemSize;
                        }
                    }
                    else
                    {
                        // On big-endian hosts the bytes are already in host order and are copied
                        // unchanged.
                        Buffer.BlockCopy(buffer.ToArray(), sourceOffset, mBuffer, destOffset, NumberOfElements * itemSize);
                    }
                    break;
            }
        }

        /// <summary>
        ///     Updates the data item and raises the <see cref="PropertyChanged"/> event handlers for the <see cref="Value"/> property.
        /// </summary>
        /// <param name="value">New value.</param>
        protected void Update(T value)
        {
            mValue = value;
            // The timestamp is taken after the value is stored, so Age measures from the moment
            // the value changed.
            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary>
        ///     Used to update the shared memory region data using the provided <paramref name="page"/>.
        /// </summary>
        /// <param name="page">Shared memory region page.</param>
        public abstract void Update(SharedMemoryRegionPage page);

        /// <summary>
        ///     Creates a new object that is a copy of the current instance. 
        /// </summary>
        /// <returns> A new object that is a copy of this instance. </returns>
        public abstract object Clone();
        
        /// <summary>
        ///     See <see cref="object.ToString"/>.
        /// </summary>
        /// <returns>Name, item type and number of elements of the data item.</returns>
        public override string ToString() { return string.Format("{0}{1}[{2}]", Name, ItemType, NumberOfElements); }


        /// <summary>
        ///     Raises the <see cref="PropertyChanged"/> event handlers.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void UpdateProperty(string propertyName)
        {
            // The handler is read once, which avoids a null call if a listener unsubscribes
            // between the check and the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Methods
    }
}
