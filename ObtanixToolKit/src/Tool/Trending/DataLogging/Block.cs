/*
 * Stores one time slice of logged parameter samples and events as a self-describing region of a
 * binary stream, and reads it back. A block is either written once from in-memory buffers by the
 * writing constructor, which empties those buffers, or opened by location, in which case its
 * header is read lazily on first need. Readers find data through header offsets and a series
 * table: one query walks a single series, another merges all series in time order, and a third
 * walks the event list. Every read seeks the shared reader itself rather than trusting its current
 * position.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class Block
    {
        /// <summary>
        /// Shared by all blocks of the same index, so each read method sets the position explicitly
        /// before reading.
        /// </summary>
        private readonly BinaryReader _reader;
        private readonly long _blockBeginLocation;
        /// <summary>
        /// Stays false for a freshly written block too, so its header is later read back from the
        /// stream.
        /// </summary>
        private bool _headerHasBeenRead;

        private DateTime _startTime;
        private DateTime _endTime;
        private long _blockEndLocation;

        /// <summary>
        /// Opens a block listed in the index; the start time comes from the index entry and the
        /// rest of the header is read on first use of EndTime or EndLocation.
        /// </summary>
        public Block(BinaryReader reader, DateTime startTime, long blockLocation)
        {
            _reader = reader;
            _startTime = startTime;
            _blockBeginLocation = blockLocation;
        }

        public Block(BinaryWriter writer, BinaryReader reader, long blockLocation, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            _reader = reader;
            _blockBeginLocation = blockLocation;

            SetStartTime(sampleSeries, events);
            SetEndTime(sampleSeries, events);

            Write(writer, sampleSeries, events);
        }

        /// <summary>
        /// Reads the header eagerly so that a damaged block fails here, inside Recover's try.
        /// </summary>
        private Block(BinaryReader reader, long blockLocation)
        {
            _reader = reader;
            _blockBeginLocation = blockLocation;

            ReadHeaderInfo();
        }

        /// <summary>
        /// Parses a block at the reader's current position; an unreadable header, an end not after
        /// the start, or an end past the stream's length all yield null instead of an exception.
        /// </summary>
        public static Block Recover(BinaryReader reader)
        {
            try
            {
                var block = new Block(reader, reader.BaseStream.Position);

                if (block.EndLocation <= block.Location || block.EndLocation > reader.BaseStream.Length)
                {
                    return null;
                }

                return block;
            }
            catch (Exception) { /* Swallow exception */ }
            return null;
        }

        /// <summary>
        /// Not lazy: for an index-opened block this returns the index's value until another member
        /// has read the header.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
        }

        public DateTime EndTime
        {
            get
            {
                ReadHeaderInfo();
                return _endTime;
            }
        }

        public long Location
        {
            get { return _blockBeginLocation; }
        }

        public long EndLocation
        {
            get
            {
                ReadHeaderInfo();
                return _blockEndLocation;
            }
        }

        /// <summary>
        /// Header layout from the block start is end location, start ticks and end ticks, each a
        /// long, followed by the offset the readers call seriesBeginLocation.
        /// </summary>
        private void ReadHeaderInfo()
        {
            if (_headerHasBeenRead)
            {
                return;
            }

            _reader.BaseStream.Position = _blockBeginLocation;
            _blockEndLocation = _reader.ReadInt64();
            _startTime = new DateTime(_reader.ReadInt64());
            _endTime = new DateTime(_reader.ReadInt64());
            _headerHasBeenRead = true;
        }

        /// <summary>
        /// Writes the 32-byte header, then an (int id, long offset) entry per series, then an (int
        /// event, long ticks) pair per event, then (long ticks, double value) per sample grouped by
        /// series. The end location goes out first as a placeholder and is patched once the data
        /// length is known.
        /// </summary>
        private void Write(BinaryWriter writer, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            writer.BaseStream.Position = _blockBeginLocation;
            writer.Write(_blockEndLocation);
            writer.Write(_startTime.Ticks);
            writer.Write(_endTime.Ticks);

            // Offset just past the series table, where events begin. Example: a block at 100 with
            // 2 series and 3 events is at 124 here, so this is 2*12 + 124 + 8 = 156.
            long seriesLocation = sampleSeries.Count * (sizeof(int) + sizeof(long)) + writer.BaseStream.Position + sizeof(long);
            writer.Write(seriesLocation);

            // Now the first sample's offset: 156 + 3*12 = 192 in the example; each series then
            // adds 16 bytes per sample, so a 4-sample series puts the next one at 256.
            seriesLocation += events.Count*(sizeof(int) + sizeof(long));
            foreach (var kvp in sampleSeries)
            {
                writer.Write(kvp.Key);
                writer.Write(seriesLocation);
                seriesLocation += kvp.Value.Count*(sizeof(double) + sizeof(long));
            }

            foreach (var evnt in events)
            {
                writer.Write((int)evnt.Event);
                writer.Write(evnt.Time.Ticks);
            }
            // The caller's lists are emptied once written, so they can be refilled for the next
            // block.
            events.Clear();

            foreach (var series in sampleSeries.Values)
            {
                foreach (var sample in series)
                {
                    writer.Write(sample.Time.Ticks);
                    writer.Write(sample.Value);
                }
                series.Clear();
            }

            _blockEndLocation = writer.BaseStream.Position;
            writer.BaseStream.Position = _blockBeginLocation;
            writer.Write(_blockEndLocation);
            writer.Flush();
        }

        /// <summary>
        /// Returns without calling action when this block's table has no entry for paramId.
        /// </summary>
        public void ForEachSample(int paramId, DateTime startTime, DateTime endTime, Action<ParameterValueSample> action)
        {
            //seek to sample series locations
            _reader.BaseStream.Position = _blockBeginLocation + sizeof(long) + sizeof(long) + sizeof(long);
            long seriesBeginLocation = _reader.ReadInt64();

            //seek to the requested series
            int currentId;
            long currentSeriesLocation = 0;
            long nextSeriesLocation = 0;
            bool paramFound = false;
            // A series' data ends where the next table entry's data begins.
            while (_reader.BaseStream.Position != seriesBeginLocation)
            {
                currentId = _reader.ReadInt32();
                currentSeriesLocation = _reader.ReadInt64();

                if (paramId == currentId)
                {
                    paramFound = true;
                    //nextSeriesLocation might be EndOfDataSeries if this is the last series
                    if (_reader.BaseStream.Position == seriesBeginLocation)
                    {
                        // EndLocation may read the header and move the reader; that is harmless
                        // because the loop ends here and the position is set again below.
                        nextSeriesLocation = EndLocation;
                        break;
                    }
                    _reader.ReadInt32(); //currentId of NEXT series
                    nextSeriesLocation = _reader.ReadInt64();
                    break;
                }
            }

            if (!paramFound)
            {
                return;
            }

            //go to selected sample series, read until we are in time range
            _reader.BaseStream.Position = currentSeriesLocation;

            ForEachSample(startTime, endTime, nextSeriesLocation, action);
        }

        /// <summary>
        /// Besides in-range samples, emits the last sample before startTime just ahead of the first
        /// in-range one, and the first sample after endTime before stopping. Example: samples at 1,
        /// 2, 5, 8, 9 with range 3 to 7 emit 2, 5 and 8; if every sample is before startTime,
        /// nothing is emitted.
        /// </summary>
        private void ForEachSample(DateTime startTime, DateTime endTime, long nextSeriesLocation, Action<ParameterValueSample> action)
        {
            ParameterValueSample previousSample = new ParameterValueSample(DateTime.MaxValue, double.NaN);

            while (_reader.BaseStream.Position != nextSeriesLocation)
            {
                ParameterValueSample sample = new ParameterValueSample(new DateTime(_reader.ReadInt64()), _reader.ReadDouble());

                if (sample.Time < startTime)
                {
                    previousSample = sample;
                    continue;
                }

                if (previousSample.HasValue)
                {
                    action(previousSample);
                }

                // Reset to the sentinel so the earlier sample is passed on at most once.
                previousSample = new ParameterValueSample(DateTime.MaxValue, double.NaN);
                action(sample);

                if (sample.Time > endTime)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Each round peeks at the current sample of every unfinished series, picks those sharing
        /// the smallest time not after endTime, emits them and advances only their pointers; the
        /// loop ends when no series offers such a sample. Example: series A at 1, 3 and B at 2, 3
        /// emit A1, B2, then A3 and B3 in dictionary order.
        /// </summary>
        public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
        {
            Dictionary<int, SeriesPointer> pointers = GetAllSeriesLocations(startTime);

            var minTime = DateTime.MinValue;
            var nextList = new List<int>();

            while (minTime != DateTime.MaxValue)
            {
                minTime = DateTime.MaxValue;
                foreach (var kvp in pointers)
                {
                    //skip empty series
                    if (kvp.Value.CurrentLocation == kvp.Value.NextSeriesLocation)
                    {
                        continue;
                    }

                    _reader.BaseStream.Position = kvp.Value.CurrentLocation;
                    var sample = new ParameterValueSample(new DateTime(_reader.ReadInt64()), _reader.ReadDouble());

                    // Left unread, so unlike the single-series read no sample past the range is
                    // emitted.
                    if (sample.Time > endTime)
                    {
                        continue;
                    }

                    if (minTime > sample.Time)
                    {
                        minTime = sample.Time;
                        nextList.Clear();
                        nextList.Add(kvp.Key);
                    }
                    else if (minTime == sample.Time)
                    {
                        nextList.Add(kvp.Key);
                    }
                }

                foreach (var id in nextList)
                {
                    var pointer = pointers[id];
                    _reader.BaseStream.Position = pointer.CurrentLocation;
                    var sample = new ParameterValueSample(new DateTime(_reader.ReadInt64()), _reader.ReadDouble());
                    // SeriesPointer is a class, so this updates the entry held in the dictionary.
                    pointer.CurrentLocation = _reader.BaseStream.Position;
                    action(id, sample);
                }
                nextList.Clear();
            }
        }

        /// <summary>
        /// Makes one pointer per table entry, spanning from its data offset to the next entry's
        /// offset, or to the block end for the last, then moves each to its first sample at or
        /// after startTime.
        /// </summary>
        private Dictionary<int, SeriesPointer> GetAllSeriesLocations(DateTime startTime)
        {
            // Reading the header now keeps the EndLocation calls below from moving the reader
            // while it walks the table.
            ReadHeaderInfo();
            //seek to sample series locations
            _reader.BaseStream.Position = _blockBeginLocation + sizeof(long) + sizeof(long) + sizeof(long);
            long seriesBeginLocation = _reader.ReadInt64();

            int prevSeriesId = -1;
            int currentId = _reader.ReadInt32();
            long prevSeriesLocation = -1;
            long currentLocation = _reader.ReadInt64();

            Dictionary<int, SeriesPointer> pointers = new Dictionary<int, SeriesPointer>();

            // Each pass turns the previously read entry into a pointer, limited by the entry just
            // read or by the block end.
            while (currentLocation != EndLocation)
            {
                //advance to next location
                prevSeriesId = currentId;
                prevSeriesLocation = currentLocation;
                if (_reader.BaseStream.Position == seriesBeginLocation)
                {
                    currentLocation = EndLocation;
                }
                else
                {
                    currentId = _reader.ReadInt32();
                    currentLocation = _reader.ReadInt64();
                }

                //add the pointer
                pointers.Add(prevSeriesId, new SeriesPointer(prevSeriesLocation, currentLocation));
            }

            //read them all to the start time
            foreach (var id in pointers.Keys)
            {
                var pointer = pointers[id];
                _reader.BaseStream.Position = pointer.CurrentLocation;
                var sample = new ParameterValueSample(DateTime.MinValue, double.NaN);
                // CurrentLocation moves only past samples before startTime, so it stops on the
                // first sample at or after startTime or at the series end.
                while (_reader.BaseStream.Position != pointer.NextSeriesLocation && sample.Time < startTime)
                {
                    sample = new ParameterValueSample(new DateTime(_reader.ReadInt64()), _reader.ReadDouble());
                    if (sample.Time < startTime)
                    {
                        pointer.CurrentLocation = _reader.BaseStream.Position;
                    }
                }
            }

            return pointers;
        }

        /// <summary>
        /// Events lie between the end of the series table and the first series' data offset, taken
        /// from the first table entry. Earlier events are skipped and the walk stops at the first
        /// event after endTime.
        /// </summary>
        public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
        {
            //seek to sample series locations
            _reader.BaseStream.Position = _blockBeginLocation + sizeof(long) + sizeof(long) + sizeof(long);
            long seriesBeginLocation = _reader.ReadInt64();
            _reader.ReadInt32();
            long eventEndLocation = _reader.ReadInt64();

            //Seek to beginning of events
            _reader.BaseStream.Position = seriesBeginLocation;
            while (_reader.BaseStream.Position != eventEndLocation)
            {
                var instance = new DataLogBuffer.EventInstance((DataLogBuffer.Event)_reader.ReadInt32(), new DateTime(_reader.ReadInt64()));

                if (instance.Time < startTime)
                {
                    continue;
                }

                if (instance.Time > endTime)
                {
                    break;
                }

                action(instance);
            }
        }

        /// <summary>
        /// Only each list's first sample is checked, so lists are taken to be in time order; with
        /// no samples and no events the start stays DateTime.MaxValue.
        /// </summary>
        private void SetStartTime(Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            long minTicks = DateTime.MaxValue.Ticks;

            foreach (var series in sampleSeries.Values)
            {
                if (series.Count > 0)
                {
                    minTicks = Math.Min(minTicks, series[0].Time.Ticks);
                }
            }

            foreach (var evnt in events)
            {
                minTicks = Math.Min(minTicks, evnt.Time.Ticks);
            }

            _startTime = new DateTime(minTicks);
        }

        /// <summary>
        /// Mirrors SetStartTime using each list's last sample; with no input the end stays
        /// DateTime.MinValue.
        /// </summary>
        private void SetEndTime(Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            long maxTicks = DateTime.MinValue.Ticks;

            foreach (var series in sampleSeries.Values)
            {
                if (series.Count > 0)
                {
                    maxTicks = Math.Max(maxTicks, series[series.Count - 1].Time.Ticks);
                }
            }

            foreach (var evnt in events)
            {
                maxTicks = Math.Max(maxTicks, evnt.Time.Ticks);
            }

            _endTime = new DateTime(maxTicks);
        }

        /// <summary>
        /// Merge cursor for one series: CurrentLocation moves through its samples and
        /// NextSeriesLocation marks where its data ends.
        /// </summary>
        private class SeriesPointer
        {
            private long _currentLocation;
            private readonly long _nextSeriesLocation;

            public SeriesPointer(long initialLocation, long nextSeriesLocation)
            {
                _currentLocation = initialLocation;
                _nextSeriesLocation = nextSeriesLocation;
            }

            public long CurrentLocation
            {
                get { return _currentLocation; }
                set { _currentLocation = value; }
            }

            public long NextSeriesLocation
            {
                get { return _nextSeriesLocation; }
            }
        }
    }
}
