using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Exception that is thrown when a DataLog file is partially written.
    /// </summary>
    class PartialDataLogFileException : Exception
    {
        public PartialDataLogFileException() : base("DataLog file did not get closed properly")
        {
            
        }
    }
    /// <summary>
    /// Logs data to a named file.
    /// </summary>
    class FileBackedDataLogBuffer : DataLogBuffer
    {
        public const int CurrentFileFormatVersion = 1;
        public const int CurrentRecoveryFileFormatVersion = 1;

        /// <summary>
        /// Extension used to identify data log files.
        /// </summary>
        public const string Extension = ".wlog";

        /// <summary>
        /// Max file size for a DataLog file. 
        /// </summary>
        private const long MaxFileSize = 4100000000;

        /// <summary>
        /// Writer object for binary writing to the data log file.
        /// </summary>
        private BinaryWriter _writer;
        private BinaryReader _reader;

        /// <summary>
        /// Stream writer for recovery data
        /// </summary>
        private BinaryWriter _recoveryWriter;

        private Header _header;

        private BlockIndex _blockIndex;

        private Parameters _parameterMappings;

        private bool _closingOnMaxFileSizeMet;

        private bool _fileEndWritten;
        private ParameterValueSampleDelegate _iterateSampleAction;

        private FileBackedDataLogBuffer(Stream stream, Header header, Stream recoveryStream, Action<Exception> onStorageFailure)
            : base(onStorageFailure)
        {
            _header = header;

            // The writer and the reader wrap one stream and share its position, so each read or
            // write has to place the position itself.
            _writer = new BinaryWriter(stream);
            _reader = new BinaryReader(stream);
            _recoveryWriter = new BinaryWriter(recoveryStream);

            _blockIndex = new BlockIndex(_reader, _header);
            _parameterMappings = new Parameters(_reader, _recoveryWriter, _header);

            InitializeLastUpdateTime();

            // A file that was just created or opened needs no footer until a block is written.
            _fileEndWritten = true;
        }

        /// <summary>
        /// Creates a new data log file.
        /// </summary>
        public static FileBackedDataLogBuffer Create(Stream stream, Stream recoveryStream, Action<Exception> onStorageFailure)
        {
            var bufferedStream = new BufferedStream(stream);

            var header = new Header(new BinaryWriter(bufferedStream));

            return new FileBackedDataLogBuffer(bufferedStream, header, recoveryStream, onStorageFailure);
        }

        /// <summary>
        /// Creates a context object by opening the given DataLog file.
        /// </summary>
        /// <param name="stream">Randomly accessible stream to the file.</param>
        /// <returns>DataLog context that may be passed to the read operation.</returns>
        public static FileBackedDataLogBuffer Open(Stream stream, Stream recoveryStream, Action<Exception> onStorageFailure)
        {
            Stream bufferedStream = new BufferedStream(stream);

            var header = new Header(new BinaryWriter(bufferedStream), new BinaryReader(bufferedStream));
            // WriteBlock zeroes the block index location before it appends a block, and only a
            // written footer sets it again. A zero location on a file longer than the 16-byte
            // header therefore means blocks were written without a footer. A file holding only the
            // header is a valid empty log.
            if (header.BlockIndexLocation == 0 && bufferedStream.Length > Header.Size)
            {
                throw new PartialDataLogFileException();
            }

            return new FileBackedDataLogBuffer(bufferedStream, header, recoveryStream, onStorageFailure);
        }


        /// <summary>
        /// Recover partially written data log files. They will have been recognized excpetion PartialDataLogFileException when attempting to open.
        /// </summary>
        /// <param name="stream">partial data log file to recover</param>
        /// <param name="recoveryStream">stream that contains the most recently recorded stream </param>
        public static void RecoverPartialFile(Stream stream, Stream recoveryStream)
        {
            Stream dataStream = new BufferedStream(stream);
            BinaryWriter writer = new BinaryWriter(dataStream);
            BinaryReader reader = new BinaryReader(dataStream);

            Header header = new Header(writer, reader);

            var recoveredParameters = Parameters.Recover(new BinaryReader(recoveryStream));

            // The block index is rebuilt from the data file and written before the parameter
            // mappings taken from the recovery stream.
            BlockIndex.Recover(reader, header).Write(writer, header);
            recoveredParameters.Write(writer, header);
            // Nothing is closed here, so without this flush the BufferedStream could keep the
            // footer unwritten.
            writer.Flush();
        }


        private void InitializeLastUpdateTime()
        {
            if (_blockIndex.HasBlocks)
            {
                LastUpdateTime = _blockIndex.LastBlock.EndTime;
            }
        }

        /// <summary>
        /// Frees the underlying IO stream and its resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Close writes a footer only if a block was written since the last one. Closing the
            // writer also closes the shared stream, so the reader is not closed separately.
            Close();

            // This is preventive programming, probably not needed.
            _header = null;
            _blockIndex = null;
        }
        /// <summary>
        /// Iterates through the samples that fall within the given time period.
        /// </summary>
        /// <param name="name">The id of the parameter to iterate the samples of.</param>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each parameter value sample.</param>
        public override void IterateSamples(ToolParameterName name, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> action)
        {
            // DateTime addition throws ArgumentOutOfRangeException if the end time goes past
            // DateTime.MaxValue.
            DateTime endTime = startTime + duration;

            // A parameter with no file mapping has no samples on disk; only the samples the base
            // still buffers are reported for it.
            if (_parameterMappings.Contains(name))
            {
                int parameterId = _parameterMappings.GetParameterId(name);
                _blockIndex.ForEachSample(startTime, endTime, parameterId, action);
            }

            // Samples from the file are reported before those still held in memory by the base.
            base.IterateSamples(name, startTime, duration, action);
        }

        /// <summary>
        /// Iterates through the samples that fall within the given time period. Action is invoked for each parameter in chronological order.
        /// </summary>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each set of parameter value samples</param>
        public override void IterateSamples(DateTime startTime, TimeSpan duration, ParameterValueSampleDelegate action)
        {
            // SampleFound reads the delegate from this field, so the action must not call this
            // overload again while iterating.
            _iterateSampleAction = action;
            DateTime endTime = startTime + duration;
            _blockIndex.ForEachSample(startTime, endTime, new ParameterValueSampleIdDelegate(SampleFound));
            _iterateSampleAction = null;

            base.IterateSamples(startTime, duration, action);
        }

        /// <summary>
        /// Callback for the ForEachSample method with parameter Id
        /// </summary>
        /// <param name="paramId">the sampled parameter identifier</param>
        /// <param name="parameterValueSample">the sampled parameter value</param>
        private void SampleFound(int paramId, ParameterValueSample parameterValueSample)
        {
            // This maps the file's parameter id back to its name for the caller.
            _iterateSampleAction(_parameterMappings.GetParameterName(paramId), parameterValueSample);
        }

        /// <summary>
        /// Iterates through the event instances that fall within the given time period.
        /// </summary>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each event instance.</param>
        public override void IterateEvents(DateTime startTime, TimeSpan duration, Action<EventInstance> action)
        {
            DateTime endTime = startTime + duration;

            _blockIndex.ForEachEvent(startTime, endTime, action);

            base.IterateEvents(startTime, duration, action);
        }

        /// <summary>
        /// Stops logging and writes the buffered values to file.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            try
            {
                // A flush failure is reported through the storage failure callback instead of
                // being thrown to the caller of Stop.
                FlushValueBuffers();
            }
            catch (Exception ex)
            {
                NotifyStorageFailure(ex);
            }                      
        }

        /// <summary>
        /// Counter of StoreValue calls used to maintain periodic file buffer flushing.
        /// </summary>
        protected int StoreValueCounter { get; set; }

        /// <summary>
        /// Gets the start time of the log.
        /// </summary>
        public override DateTime OriginalStartTime
        {
            get
            {
                // Until the first block is written, there is no start time on disk to report.
                if (!_blockIndex.HasBlocks)
                {
                    return base.OriginalStartTime;
                }

                return _blockIndex.OriginalStartTime;
            }
        }

        /// <summary>
        /// Closes stream and cleans up resources.
        /// </summary>
        private void Close()
        {
            if (!_fileEndWritten)
            {
                WriteFileEnd();
            }

            _writer.Close();
            _writer = null;
            _reader = null;
            _recoveryWriter.Close();
            _recoveryWriter = null;
        }

        /// <summary>
        /// Writes the footer (index of data blocks and mapping of parameters) of the log file.
        /// </summary>
        private void WriteFileEnd()
        {
            // The buffers are flushed first so the index written next includes the last block. The
            // order is index, then parameter mappings, the same order RecoverPartialFile uses.
            FlushValueBuffers();
            _blockIndex.Write(_writer, _header);
            _parameterMappings.Write(_writer, _header);
            // Without this flush, the BufferedStream could still hold the footer in memory.
            _writer.Flush();

            _fileEndWritten = true;
        }

        /// <summary>
        /// Writes the current store of values to file.
        /// </summary>
        private void FlushValueBuffers()
        {
            // If no values are logged, do not write a block.
            bool hasSomeDataInBuffer = false;
            // If every buffer is empty, no block is written and the footer flag stays as it is.
            foreach (List<ParameterValueSample> valueBuffer in ValueBuffers.Values)
            {
                if (valueBuffer.Count > 0)
                {
                    hasSomeDataInBuffer = true;
                    break;
                }
            }

            if (!hasSomeDataInBuffer)
            {
                return;
            }

            WriteBlock();
        }

        /// <summary>
        /// Closes gracefully the file when the set maximum file size is reached.
        /// When a new value is stored, it checks if it exceeds the file size and calls accordingly.
        /// </summary>
        /// <param name="parameterValueSamples">sample to be logged.</param>
        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            // Check if the file size has exceeded the max, and gracefully close the log
            if (!_closingOnMaxFileSizeMet && _writer.BaseStream.Length > MaxFileSize)
            {
                // This flag is set while stopping and writing the footer, so any SampleAdded call
                // reached during those steps skips the size check. It is cleared on return, so
                // each later sample repeats the check.
                _closingOnMaxFileSizeMet = true;

                Stop();
                WriteFileEnd();

                string message = "Maximum file size reached.  DataLog file has been closed.";
                NotifyStorageFailure(new Exception(message));
                
                _closingOnMaxFileSizeMet = false;
                return;
            }

            // Increment counter and check if we must write to file
            StoreValueCounter++;
            // The counter counts SampleAdded calls across all parameters. Every 10000 calls, one
            // block is written, which bounds how many samples sit in memory between blocks.
            if (StoreValueCounter >= 10000)
            {
                // Store the current buffer to file.
                WriteBlock();


                // Reset buffers and counter.
                StoreValueCounter = 0;

                // The buffers are cleared only after WriteBlock. The series handed to the block
                // index holds these same list objects rather than copies, so clearing them first
                // would write an empty block.
                foreach (List<ParameterValueSample> valueBuffer in ValueBuffers.Values)
                {
                    valueBuffer.Clear();
                }
            }
        }

        /// <summary>
        /// Writes a block of data to disk.
        /// </summary>
        private void WriteBlock()
        {
            // Every block written leaves the file without a valid footer until WriteFileEnd runs
            // again, and Close relies on this flag to decide whether to write one.
            _fileEndWritten = false;

            Block lastBlock = _blockIndex.LastBlock;

            // The first block starts right after the 16-byte header, and each later block starts
            // at the end of the previous one.
            long lastLocation = lastBlock == null ? Header.Size : lastBlock.EndLocation;

            // Index goes in file end, if an index exists, remove it. 
            if (_header.BlockIndexLocation != 0)
            {
                // The setter writes and flushes this zero to disk straight away, so if the process
                // dies before WriteFileEnd, Open will reject the file as partial.
                _header.BlockIndexLocation = 0;
            }

            _blockIndex.Add(_writer, lastLocation, CreateSampleSeries(), Events);
        }


        /// <summary>
        /// Creates a series of time-sorted parameter sample values.
        /// </summary>
        /// <returns>Dictionary where key is the parameter id and value is a time-stamped set of samples.</returns>
        private Dictionary<int, List<ParameterValueSample>> CreateSampleSeries()
        {
            var series = new Dictionary<int, List<ParameterValueSample>>();

            foreach (var sample in ValueBuffers)
            {
                // Empty buffers are skipped, so a parameter gets a file id only once it has data
                // in a block.
                if (sample.Value.Count == 0)
                {
                    continue;
                }

                // A negative id means the parameter has no mapping yet, so one is created the
                // first time its samples are written.
                int parameterId = _parameterMappings.GetParameterId(sample.Key);
                if (parameterId < 0)
                {
                    parameterId = _parameterMappings.CreateParameterId(sample.Key);
                }

                series.Add(parameterId, sample.Value);
            }

            return series;
        }
    }
}
