using System;
using Obtanix.SharedMemoryRegions.Common;
using Xunit;

namespace Obtanix.SharedMemoryRegions.Tests
{
    public class SharedMemoryRegionsTests
    {
        // Identifier layout: region in bits 17-23, page in bits 8-16, source node in bits 0-7.
        private static SharedMemoryRegionPage Page(int region, int page, params byte[] data)
        {
            return new SharedMemoryRegionPage((region << 17) | (page << 8) | 0x05, data);
        }

        [Fact]
        public void DataItemsReadTheirValuesFromRegionPages()
        {
            var counter = new SharedMemoryRegionUInt32DataItem("Counter", new SharedMemoryRegionDataItemAccessorProperties(minPage: 3, maxPage: 4, pageOffset: 4));
            var speed = new SharedMemoryRegionFloat32DataItem("Speed", new SharedMemoryRegionDataItemAccessorProperties(pageNumber: 3));
            var pressures = new SharedMemoryRegionFloat32ArrayDataItem("Pressures", new SharedMemoryRegionDataItemAccessorProperties(minPage: 6, maxPage: 7), new float[3]);
            Assert.Equal(uint.MaxValue, counter.Age);

            var page3 = Page(2, 3, 0x42, 0xC8, 0x00, 0x00, 0x12, 0x34, 0x56, 0x78);
            Assert.Equal(2, page3.RegionNumber);
            counter.Update(page3);
            speed.Update(page3);
            pressures.Update(page3); // outside its pages: ignored
            pressures.Update(Page(2, 6, 0x3F, 0x80, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00));
            pressures.Update(Page(2, 7, 0x40, 0x40, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF));

            Assert.Equal(0x12345678u, counter.Value);
            Assert.Equal(100f, speed.Value);
            Assert.Equal(new[] { 1f, -2f, 3f }, pressures.Value);
            Assert.True(counter.Age < 1000);

            counter.Reset();
            Assert.Equal(0u, counter.Value);
            Assert.Equal(uint.MaxValue, counter.Age);
        }

        [Fact]
        public void SignedAndBooleanArrayItemsReadTheirValuesFromRegionPages()
        {
            var offsets = new SharedMemoryRegionInt32ArrayDataItem("Offsets", new SharedMemoryRegionDataItemAccessorProperties(minPage: 1, maxPage: 2), new int[3]);
            var trims = new SharedMemoryRegionInt16ArrayDataItem("Trims", new SharedMemoryRegionDataItemAccessorProperties(pageNumber: 1, pageOffset: 4), new short[2]);
            var steps = new SharedMemoryRegionInt8ArrayDataItem("Steps", new SharedMemoryRegionDataItemAccessorProperties(minPage: 1, maxPage: 2), new sbyte[10]);
            var flags = new SharedMemoryRegionBooleanArrayDataItem("Flags", new SharedMemoryRegionDataItemAccessorProperties(pageNumber: 1, bitOffset: 7), new bool[3]);

            foreach (var page in new[] { Page(2, 1, 0x00, 0x00, 0x01, 0x00, 0xFF, 0xFE, 0x80, 0x01), Page(2, 2, 0xFF, 0xFF, 0xFF, 0xFD, 0x7F, 0x00, 0x00, 0x00) })
            {
                offsets.Update(page);
                trims.Update(page);
                steps.Update(page);
                flags.Update(page);
            }

            Assert.Equal(new[] { 256, -98303, -3 }, offsets.Value);
            Assert.Equal(new short[] { -2, -32767 }, trims.Value);
            Assert.Equal(new sbyte[] { 0, 0, 1, 0, -1, -2, -128, 1, -1, -1 }, steps.Value);
            Assert.Equal(new[] { false, false, true }, flags.Value);
            Assert.True(flags.Age < 1000);
        }

        [Fact]
        public void AnInt8ItemReadsANegativeByte()
        {
            var step = new SharedMemoryRegionInt8DataItem("Step", new SharedMemoryRegionDataItemAccessorProperties(pageNumber: 1, pageOffset: 2));
            step.Update(Page(2, 1, 0x00, 0x00, 0xFE, 0x00, 0x00, 0x00, 0x00, 0x00));
            Assert.Equal((sbyte)-2, step.Value);
        }

        [Fact]
        public void AByteArrayItemIgnoresPagesOutsideItsRange()
        {
            var bytes = new SharedMemoryRegionUInt8ArrayDataItem("Bytes", new SharedMemoryRegionDataItemAccessorProperties(minPage: 3, maxPage: 4), new byte[8]);
            var changed = 0;
            bytes.PropertyChanged += (s, e) => ++changed;
            bytes.Update(Page(2, 5, 1, 2, 3, 4, 5, 6, 7, 8));
            Assert.Equal(uint.MaxValue, bytes.Age);
            Assert.Equal(0, changed);
        }

        [Fact]
        public void AFloat32ArrayItemKeepsItsDefaultForResetAndClone()
        {
            var pressures = new SharedMemoryRegionFloat32ArrayDataItem("Pressures", new SharedMemoryRegionDataItemAccessorProperties(pageNumber: 6), new float[2]);
            pressures.Update(Page(2, 6, 0x3F, 0x80, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00));
            Assert.Equal(new[] { 1f, -2f }, pressures.Value);

            Assert.Equal(new float[2], ((SharedMemoryRegionFloat32ArrayDataItem)pressures.Clone()).Value);
            pressures.Reset();
            Assert.Equal(new float[2], pressures.Value);
        }

        [Fact]
        public void UnsupportedItemTypeIsRefusedAndOnlyPage511IsAConfigurationPage()
        {
            Assert.Throws<NotSupportedException>(() => new DecimalItem());

            Assert.True(Page(1, 0x1FF, 0x12, 0x34, 0x56, 0x78).GetConfigurationVersion(out var version));
            Assert.Equal(0x12345678u, version);
            Assert.False(Page(1, 0x1FE, 0x12).GetConfigurationVersion(out version));
        }

        private sealed class DecimalItem : SharedMemoryRegionDataItem<decimal>
        {
            public DecimalItem() : base("d", default(SharedMemoryRegionDataItemAccessorProperties), 0m) { }
            public override int NumberOfElements => 1;
            public override void Update(SharedMemoryRegionPage page) { }
            public override object Clone() => this;
        }
    }
}
