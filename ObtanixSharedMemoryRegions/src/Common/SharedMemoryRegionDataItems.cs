/*
 * Turns 8-byte pages received for a shared memory region into typed values. A
 * SharedMemoryRegionPage splits a 32-bit identifier into region, page and source numbers and keeps
 * a copy of up to 8 data bytes. Each data item holds an accessor-properties struct giving its page
 * range, byte offset and bit mask. Its Update method accepts a page only when the page number
 * falls inside that range, then decodes the bytes. Scalar items pass the decoded value to the base
 * Update, while array items write into their existing Value array at a position set by the page's
 * place in the range, then record the time and raise notifications. Clone builds a new item from
 * the name, accessor properties, default value and description.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Obtanix.MotoSim.Core.Common;
using Obtanix.SharedMemoryRegions.Common;
using Obtanix.SharedMemoryRegions.Extensions;
using Obtanix.SharedMemoryRegions.Interfaces;

#endregion

namespace Obtanix.SharedMemoryRegions.Common
{
    /// <summary />
    public sealed class SharedMemoryRegionUInt32ArrayDataItem : SharedMemoryRegionDataItem<UInt32[]>
    {
        /// <summary>
        /// The element count is the length of the current Value array, and Update stops writing
        /// when it reaches the end of that array.
        /// </summary>
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        /// <summary>
        /// default(SharedMemoryRegionDataItemAccessorProperties) sets all four fields to 0 (MinPage
        /// and MaxPage 0, PageOffset 0, BitOffset 0), so an item built this way accepts only page 0
        /// until AccessorProperties is replaced.
        /// </summary>
        public SharedMemoryRegionUInt32ArrayDataItem(string name, UInt32[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        /// <summary>
        /// accessorProperties decides which page numbers Update accepts and where in each page
        /// reading starts.
        /// </summary>
        public SharedMemoryRegionUInt32ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, UInt32[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            // A page outside the inclusive range MinPage..MaxPage is ignored: Value, the timestamp
            // and the notifications all stay unchanged.
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            UInt32 newValue;
            // page.Count() is 8, so each page carries 8 / 4 = 2 words, and the page's distance
            // from MinPage selects the first element it fills: with MinPage 10, page 12 gives
            // offset 4.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * (page.Count() / 4);
            // The last index is limited by the whole words that fit after PageOffset and by the
            // elements still left. With 5 elements and PageOffset 0, page 11 gives offset 2,
            // min(2, 3) = 2 and maximumIndex 3, and page 12 gives offset 4, min(2, 1) = 1 and
            // maximumIndex 4. A page beyond the array's end gives a negative minimum, so the loop
            // does not run, but the timestamp and notifications below still happen.
            var maximumIndex = offset +
                               Math.Min((page.Count() - AccessorProperties.PageOffset) / 4, NumberOfElements - offset) -
                               1;
            // PageOffset moves the read start within the page. With PageOffset 2, only (8 - 2) / 4
            // = 1 word fits, read from bytes 2-5, so pageIndex + 3 never goes past byte 7.
            var pageIndex = AccessorProperties.PageOffset;

            while (offset <= maximumIndex)
            {
                // Big-endian
                newValue = ((UInt32) page[pageIndex] << 24) + ((UInt32) page[pageIndex + 1] << 16) +
                           ((UInt32) page[pageIndex + 2] << 8) + page[pageIndex + 3];

                // The first byte is the most significant: bytes 0x00 0x00 0x01 0x02 give
                // 0x00000102 = 258. The UInt32 casts make the shifts unsigned.
                Value[offset] = newValue;

                ++offset;
                pageIndex += 4;
            }

            // Elements are written into the existing array in place, so this method records the
            // time in Stopwatch ticks and raises the Value and Age notifications itself instead of
            // handing a new value to the base Update.
            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            // Only DefaultValue is passed to the new item, so the clone does not carry over the
            // current Value or the last-update time.
            return new SharedMemoryRegionUInt32ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt32DataItem : SharedMemoryRegionDataItem<Int32>
    {
        /// <summary>
        /// A scalar item always counts as one element.
        /// </summary>
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionInt32DataItem(string name, Int32 defaultValue = 0, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt32DataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Int32 defaultValue = 0,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // CopyToBuffer is given PageOffset as the page position and 0 as the mBuffer position.
            // BitConverter.ToInt32 then reads mBuffer from index 0 in the platform's native byte
            // order.
            CopyToBuffer(page, AccessorProperties.PageOffset, 0);
            Update(BitConverter.ToInt32(mBuffer, 0));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt32DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt32ArrayDataItem : SharedMemoryRegionDataItem<Int32[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionInt32ArrayDataItem(string name, Int32[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt32ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Int32[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // The layout matches the UInt32 array: two 4-byte elements per page, and the first
            // index is (PageNumber - MinPage) * 2.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * (page.Count() / 4);
            var maximumIndex = offset +
                               Math.Min((page.Count() - AccessorProperties.PageOffset) / 4, NumberOfElements - offset) - 1;

            // Without casts the shifts use int arithmetic, so the top byte supplies the sign.
            // Bytes 0xFF 0xFF 0xFF 0xFE add up to -16777216 + 16711680 + 65280 + 254 = -2.
            for (var pageIndex = AccessorProperties.PageOffset; offset <= maximumIndex; ++offset, pageIndex += 4)
                Value[offset] = (page[pageIndex] << 24) + (page[pageIndex + 1] << 16) + (page[pageIndex + 2] << 8) + page[pageIndex + 3];

            // Writes happen in place, so the time is recorded and the notifications are raised
            // here, as in the other array items.
            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt32ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionUInt16DataItem : SharedMemoryRegionDataItem<UInt16>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionUInt16DataItem(string name, UInt16 defaultValue = 0, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionUInt16DataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, UInt16 defaultValue = 0,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // Two bytes taken from PageOffset are decoded by BitConverter.ToUInt16 in the
            // platform's native byte order.
            CopyToBuffer(page, AccessorProperties.PageOffset, 0);
            Update(BitConverter.ToUInt16(mBuffer, 0));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionUInt16DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionUInt16ArrayDataItem : SharedMemoryRegionDataItem<UInt16[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionUInt16ArrayDataItem(string name, UInt16[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionUInt16ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, UInt16[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            UInt16 newValue;
            // 16-bit elements fit four to a page (8 / 2), so with MinPage 4, page 6 starts at
            // element 8.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * (page.Count() / 2);
            // With 10 elements, PageOffset 0 and page MinPage + 2: offset 8, min(4, 2) = 2,
            // maximumIndex 9, so only Value[8] and Value[9] are written.
            var maximumIndex = offset +
                               Math.Min((page.Count() - AccessorProperties.PageOffset) / 2, NumberOfElements - offset) -
                               1;
            var pageIndex = AccessorProperties.PageOffset;

            while (offset <= maximumIndex)
            {
                // The first byte is the high byte: 0x01 0x2C gives 0x012C = 300.
                newValue = (UInt16) ((page[pageIndex] << 8) + page[pageIndex + 1]);

                Value[offset] = newValue;

                ++offset;
                pageIndex += 2;
            }

            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionUInt16ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt16DataItem : SharedMemoryRegionDataItem<Int16>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionInt16DataItem(string name, Int16 defaultValue = 0, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt16DataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Int16 defaultValue = 0,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // BitConverter.ToInt16 reads the two copied bytes in native byte order, and the top
            // bit gives the sign.
            CopyToBuffer(page, AccessorProperties.PageOffset, 0);
            Update(BitConverter.ToInt16(mBuffer, 0));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt16DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt16ArrayDataItem : SharedMemoryRegionDataItem<Int16[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionInt16ArrayDataItem(string name, Int16[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt16ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Int16[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // As with the UInt16 array, four elements per page, starting at (PageNumber - MinPage)
            // * 4.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * (page.Count() / 2);
            var maximumIndex = offset +
                               Math.Min((page.Count() - AccessorProperties.PageOffset) / 2, NumberOfElements - offset) - 1;

            // The Int16 cast keeps the low 16 bits of the int sum: 0xFF 0xFE gives 0xFFFE, which
            // reads as -2.
            for (var pageIndex = AccessorProperties.PageOffset; offset <= maximumIndex; ++offset, pageIndex += 2)
                Value[offset] = (Int16) ((page[pageIndex] << 8) + page[pageIndex + 1]);

            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt16ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionUInt8DataItem : SharedMemoryRegionDataItem<Byte>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionUInt8DataItem(string name, Byte defaultValue = 0, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionUInt8DataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Byte defaultValue = 0,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // The byte at PageOffset is taken as it is. PageOffset must be 0-7, otherwise the page
            // indexer throws.
            Update(page[AccessorProperties.PageOffset]);
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionUInt8DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionUInt8ArrayDataItem : SharedMemoryRegionDataItem<Byte[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionUInt8ArrayDataItem(string name, Byte[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionUInt8ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Byte[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            // This is the same inclusive range test written the other way round, and the whole
            // update, including the notifications, sits inside it.
            if (page.PageNumber >= AccessorProperties.MinPage && (page.PageNumber <= AccessorProperties.MaxPage))
            {
                // Each page supplies all 8 bytes as 8 elements, starting at element (PageNumber -
                // MinPage) * 8. PageOffset is not used, and reading starts at page byte 0.
                var offset = (page.PageNumber - AccessorProperties.MinPage) * page.Count();
                // With 20 elements and MinPage 0, page 2 gives offset 16, min(8, 4) = 4 and
                // maximumIndex 19, so Value[16] to Value[19] come from page bytes 0-3.
                var maximumIndex = offset + Math.Min(page.Count(), NumberOfElements - offset) - 1;
                var pageIndex = 0;

                while (offset <= maximumIndex)
                {
                    Value[offset] = page[pageIndex];

                    ++offset;
                    ++pageIndex;
                }

                // Elements were written in place, so the time is recorded and both notifications
                // are raised here.
                mLastUpdatedTicks = Stopwatch.GetTimestamp();
                UpdateProperty("Value");
                UpdateProperty("Age");
            }
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionUInt8ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt8DataItem : SharedMemoryRegionDataItem<SByte>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionInt8DataItem(string name, SByte defaultValue = 0, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt8DataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, SByte defaultValue = 0,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // The byte's bits are reinterpreted as a signed value, so a byte above 127 reads as
            // negative.
            Update(unchecked((SByte) page[AccessorProperties.PageOffset]));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt8DataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionInt8ArrayDataItem : SharedMemoryRegionDataItem<SByte[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionInt8ArrayDataItem(string name, SByte[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionInt8ArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, SByte[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // The layout matches the UInt8 array: 8 elements per page, PageOffset unused, and
            // reading starts at page byte 0.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * page.Count();
            var maximumIndex = offset + Math.Min(page.Count(), NumberOfElements - offset) - 1;

            // In the default unchecked context the cast reinterprets each byte's bits: 0xFF gives
            // -1 and 0x80 gives -128.
            for (var pageIndex = 0; offset <= maximumIndex; ++offset, ++pageIndex)
                Value[offset] = (SByte) page[pageIndex];

            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionInt8ArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionBooleanDataItem : SharedMemoryRegionDataItem<Boolean>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionBooleanDataItem(string name, Boolean defaultValue = false, string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionBooleanDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Boolean defaultValue = false,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // Convert.ToBoolean on the masked int is true when the result is nonzero. With
            // BitOffset 3 the mask is 0x10, so byte 0x18 gives true and byte 0x08 gives false.
            Update(Convert.ToBoolean(page[AccessorProperties.PageOffset] & AccessorProperties.BitMask));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionBooleanDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionBooleanArrayDataItem : SharedMemoryRegionDataItem<Boolean[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionBooleanArrayDataItem(string name, Boolean[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionBooleanArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, Boolean[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // Each page byte yields one Boolean, 8 per page, starting at (PageNumber - MinPage) *
            // 8. Every byte is tested against the same BitMask, and PageOffset is not used.
            var offset = (page.PageNumber - AccessorProperties.MinPage) * page.Count();
            var maximumIndex = offset + Math.Min(page.Count(), NumberOfElements - offset) - 1;

            for (var pageIndex = 0; offset <= maximumIndex; ++offset, ++pageIndex)
                Value[offset] = Convert.ToBoolean(page[pageIndex] & AccessorProperties.BitMask);

            mLastUpdatedTicks = Stopwatch.GetTimestamp();
            UpdateProperty("Value");
            UpdateProperty("Age");
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionBooleanArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionStringDataItem : SharedMemoryRegionDataItem<String>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionStringDataItem(string name, String defaultValue = "", string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionStringDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, String defaultValue = "",
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // Each accepted page copies from its start into its own 8-byte slot of mBuffer at
            // (PageNumber - MinPage) * 8: with MinPage 20, page 22 fills bytes 16-23.
            CopyToBuffer(page, 0, (page.PageNumber - AccessorProperties.MinPage)*SharedMemoryRegionPage.PAGE_SIZE_BYTES);

            // The whole of mBuffer is decoded each time, so the string also holds bytes placed
            // there by earlier pages of the range. ASCII decoding turns bytes above 0x7F into '?'
            // and keeps zero bytes as '\0' characters.
            Update(Encoding.ASCII.GetString(mBuffer));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionStringDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionStringArrayDataItem : SharedMemoryRegionDataItem<String[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionStringArrayDataItem(string name, String[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionStringArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, String[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionStringArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionTimerDataItem : SharedMemoryRegionDataItem<TimeSpan>
    {
        public override int NumberOfElements
        {
            get { return 1; }
        }

        public SharedMemoryRegionTimerDataItem(string name, TimeSpan defaultValue = new TimeSpan(),
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionTimerDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, TimeSpan defaultValue = new TimeSpan(),
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
            if (page.PageNumber < AccessorProperties.MinPage || (page.PageNumber > AccessorProperties.MaxPage))
                return;

            // Copying starts at the beginning of the page whatever PageOffset is, and lands at
            // mBuffer index 0.
            CopyToBuffer(page, 0, 0);
            // The values at mBuffer offsets 0 and 4 are read as two UInt32 in native byte order.
            // SharedMemoryRegionExtensions.GetTicks combines them, and its result becomes the
            // TimeSpan's tick count.
            UInt32 upperSeconds = BitConverter.ToUInt32(mBuffer, 0);
            UInt32 lowerMicroseconds = BitConverter.ToUInt32(mBuffer, 4);

            Update(new TimeSpan(SharedMemoryRegionExtensions.GetTicks(upperSeconds, lowerMicroseconds)));
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionTimerDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionTimerArrayDataItem : SharedMemoryRegionDataItem<TimeSpan[]>
    {
        public override int NumberOfElements
        {
            get { return Value.Length; }
        }

        public SharedMemoryRegionTimerArrayDataItem(string name, TimeSpan[] defaultValue,
            string description = null)
            : this(name, default(SharedMemoryRegionDataItemAccessorProperties), defaultValue, description)
        {
            // nothing to do
        }

        public SharedMemoryRegionTimerArrayDataItem(string name,
            SharedMemoryRegionDataItemAccessorProperties accessorProperties, TimeSpan[] defaultValue,
            string description = null)
            : base(name, accessorProperties, defaultValue, description)
        {
            // nothing to do
        }

        public override void Update(SharedMemoryRegionPage page)
        {
        }

        /// <summary />
        public override object Clone()
        {
            return new SharedMemoryRegionTimerArrayDataItem(Name, AccessorProperties, DefaultValue, Description);
        }
    }

    /// <summary />
    public struct SharedMemoryRegionDataItemAccessorProperties
    {
        /// <summary>
        /// Only the constructors set these fields, and the properties expose them read-only.
        /// default(...) leaves all four at 0.
        /// </summary>
        private int mMinPage;
        private int mMaxPage;
        private int mPageOffset;
        private int mBitOffset;

        public int MinPage
        {
            get { return mMinPage; }
        }

        public int MaxPage
        {
            get { return mMaxPage; }
        }

        public int PageOffset
        {
            get { return mPageOffset; }
        }

        public int BitOffset
        {
            get { return mBitOffset; }
        }

        /// <summary>
        /// Only the two ends are compared, so any range wider than one page counts as spanning.
        /// </summary>
        public bool SpansMultiplePages
        {
            get { return (mMaxPage != mMinPage); }
        }

        public int BitMask
        {
            // The mask picks one bit, counting from the most significant: BitOffset 0 gives 0x80
            // and 7 gives 0x01. An offset of 8 or more shifts the bit out and gives 0.
            get { return (0x80 >> mBitOffset); }
        }

        /// <summary />
        public SharedMemoryRegionDataItemAccessorProperties(int pageNumber, int pageOffset = 0, int bitOffset = 0)
        {
            // In the single-page form MinPage and MaxPage are both pageNumber, so Update accepts
            // exactly that page.
            mMinPage = pageNumber;
            mMaxPage = pageNumber;
            mPageOffset = pageOffset;
            mBitOffset = bitOffset;
        }

        /// <summary />
        public SharedMemoryRegionDataItemAccessorProperties(int minPage, int maxPage, int pageOffset = 0,
            int bitOffset = 0)
        {
            // If minPage is greater than maxPage, no page number passes the range checks in the
            // Update methods.
            mMinPage = minPage;
            mMaxPage = maxPage;
            mPageOffset = pageOffset;
            mBitOffset = bitOffset;
        }
    }

    /// <summary />
    public sealed class SharedMemoryRegionPage : IEnumerable<byte>
    {
        /// <summary>
        /// Every page holds exactly this many bytes, and the Update methods rely on page.Count()
        /// being 8.
        /// </summary>
        public const Int32 PAGE_SIZE_BYTES = 8;

        /// <summary>
        /// 0x1FF = 511 is the largest value the 9-bit page field can hold, and a page with this
        /// number is the configuration page.
        /// </summary>
        public const Int32 CONFIGURATION_PAGE_NUMBER = 0x1FF;

        private Int32 mRegionNumber;
        private Int32 mPageNumber;
        private Int32 mSourceAddress;
        private Byte[] mData;

        public Int32 RegionNumber
        {
            get { return mRegionNumber; }
        }

        public Int32 PageNumber
        {
            get { return mPageNumber; }
        }

        public Int32 SourceAddress
        {
            get { return mSourceAddress; }
        }

        public bool IsConfigurationPage
        {
            get { return (mPageNumber == CONFIGURATION_PAGE_NUMBER); }
        }

        public byte this[int index]
        {
            // Valid indices are 0-7, and any other index throws IndexOutOfRangeException from the
            // array.
            get { return mData[index]; }
        }

        public SharedMemoryRegionPage(Int32 identifier, byte[] buffer, int startIndex = 0)
        {
            // INFO: M_PageNum is the index of each 8 byte Region page - value from 0 to 511
            // INFO: M_SrcAddressIn is Source Node ID - value from 0 - 255

            mRegionNumber = ((identifier & 0xFE0000) >> 17);
            // The page number comes from bits 8-16 (0-511), the region from bits 17-23 (0-127) and
            // the source from bits 0-7, and bits above 23 are ignored. For example, 0x0B0305 gives
            // region 5, page 0x103 = 259 and source 5.
            mPageNumber = ((identifier & 0x01FF00) >> 8);
            mSourceAddress = (identifier & 0x00FF);
            // mData always has 8 bytes, so when fewer than 8 bytes remain after startIndex the
            // rest stay zero.
            mData = new Byte[PAGE_SIZE_BYTES];

            // If startIndex equals buffer.Length, nothing is copied. If startIndex is past the
            // end, the count is negative and BlockCopy throws ArgumentOutOfRangeException.
            Buffer.BlockCopy(buffer, startIndex, mData, 0,
                Math.Min(mData.Length, buffer.Length - startIndex));
        }

        /// <summary />
        public bool GetConfigurationVersion(out UInt32 version)
        {
            // CRC0: [7:0] -- MSB of 32-bit CRC    (POSITION 0/1/2/3)
            // CRC1: [15:8] -- 2nd byte of 32-bit CRC  (POSITION 0/1/2/3)
            // CRC2: [23:16] -- 3rd byte of 32-bit CRC (POSITION 0/1/2/3)
            // CRC3: [31:24] -- LSB of 32-bit CRC  (POSITION 0/1/2/3)
            // NUM_REG1: [15:0] -- number of 32-bit regions for that protocol region (POSITION 4-5)
            // NUM_REG2: [31:16] -- number of 64-bit regions for that protocol region (POSITION 6/7)

            if (IsConfigurationPage)
            {
                // Converted to big-endian for easier checking
                if (BitConverter.IsLittleEndian)
                {
                    // On little-endian hosts the first four bytes are reversed so that mData[0]
                    // becomes the most significant byte. Both branches give the same result: bytes
                    // 12 34 56 78 read as 0x12345678.
                    var bytes = new Byte[] {mData[3], mData[2], mData[1], mData[0]};
                    version = BitConverter.ToUInt32(bytes, 0);
                }
                else
                    version = BitConverter.ToUInt32(mData, 0);

                return true;
            }

            // Any page that is not the configuration page reports version 0 and returns false.
            version = 0;
            return false;
        }

        /// <summary />
        public override string ToString()
        {
            return string.Format("Region: {0}, Page: {1}, Source: {2}", RegionNumber, PageNumber, SourceAddress);
        }

        /// <summary />
        public IEnumerator<byte> GetEnumerator()
        {
            // LINQ Count() in the Update methods walks this iterator over all 8 bytes on each
            // call, because the class has no count property of its own.
            foreach (var value in mData)
                yield return value;
        }

        /// <summary />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic path enumerates the array directly and gives the same bytes in the
            // same order.
            return mData.GetEnumerator();
        }
    }
}
