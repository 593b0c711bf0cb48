/*
 * Keeps the ordered list of blocks in a data log stream and routes time-range queries to the
 * blocks that overlap the range. The list comes either from an on-disk index of (start ticks,
 * location) pairs found through the header or, via Recover, from walking blocks from offset 16
 * until one fails to parse. Add appends newly written blocks, and Write stores the index after the
 * last block's data and records its location in the header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class BlockIndex
    {
        private readonly BinaryReader _reader;
        private readonly Header _header;

        private List<Block> _blocks = new List<Block>();

        public BlockIndex(BinaryReader reader, Header header)
        {
            _reader = reader;
            _header = header;

            // A location of 0 means no index was written, leaving the list empty.
            if (_header.BlockIndexLocation == 0)
            {
                return;
            }

            reader.BaseStream.Position = _header.BlockIndexLocation;
            while (reader.BaseStream.Position < _header.ParameterInfoLocation)
            {
                // C# evaluates arguments left to right, so each entry is read as start ticks then
                // block location, the order Write uses.
                _blocks.Add(new Block(_reader, new DateTime(_reader.ReadInt64()), _reader.ReadInt64()));
            }
        }

        /// <summary>
        /// Rebuilds the list from the block data itself, keeping every block up to the first one
        /// Block.Recover rejects.
        /// </summary>
        public static BlockIndex Recover(BinaryReader reader, Header header)
        {
            var index = new BlockIndex(reader, header);
            index._blocks.Clear();

            //jump to first block and read it
            reader.BaseStream.Position = 16;
            while(reader.BaseStream.Position < reader.BaseStream.Length)
            {
                Block block = Block.Recover(reader);

                if (block == null)
                {
                    //end of read-able blocks
                    break;
                }

                index._blocks.Add(block);   //success
                // The next block is looked for where this one ends.
                reader.BaseStream.Position = block.EndLocation;
            }

            return index;
        }

        public bool HasBlocks
        {
            get { return _blocks.Count > 0; }
        }

        public Block LastBlock
        {
            get { return HasBlocks ? _blocks[_blocks.Count - 1] : null; }
        }

        public DateTime OriginalStartTime
        {
            // Needs at least one block; on an empty list the indexer throws.
            get { return _blocks[0].StartTime; }
        }

        public Block Add(BinaryWriter writer, long blockLocation, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            //Create block that updates file to contain it
            var block = new Block(writer, _reader, blockLocation, sampleSeries, events);

            _blocks.Add(block);
            return block;
        }

        /// <summary>
        /// Finds the first block ending at or after startTime, then visits blocks in list order
        /// until one starts after endTime, which relies on the list being in time order. Reading
        /// EndTime may load each block's header from the stream.
        /// </summary>
        public void ForEachSample(DateTime startTime, DateTime endTime, int paramId, Action<ParameterValueSample> action)
        {
            if (!HasBlocks)
            {
                return;
            }

            //Block search
            int startBlockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);

            if (startBlockIndex < 0)
            {
                return;
            }

            for (int i = startBlockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
            {
                _blocks[i].ForEachSample(paramId, startTime, endTime, action);
            }
        }

        /// <summary>
        /// Same block selection as the per-parameter overload, but each block merges all of its
        /// series.
        /// </summary>
        public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
        {
            if (!HasBlocks)
            {
                return;
            }

            //Block search
            int startBlockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);

            if (startBlockIndex < 0)
            {
                return;
            }

            for (int i = startBlockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
            {
                _blocks[i].ForEachSample(startTime, endTime, action);
            }
        }

        public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
        {
            if (!HasBlocks)
            {
                return;
            }

            //Block search
            int startBlockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);

            if (startBlockIndex < 0)
            {
                return;
            }

            for (int i = startBlockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; ++i)
            {
                _blocks[i].ForEachEvent(startTime, endTime, action);
            }
        }

        public void Write(BinaryWriter writer, Header header)
        {
            // The index goes right after the last block, or at offset 16 when there are none, the
            // same place Recover starts its scan.
            header.BlockIndexLocation = HasBlocks ? LastBlock.EndLocation : 16;

            writer.BaseStream.Position = _header.BlockIndexLocation;
            foreach (var block in _blocks)
            {
                writer.Write(block.StartTime.Ticks);
                writer.Write(block.Location);
            }
            writer.Flush();
        }
    }
}
