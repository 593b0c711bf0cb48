using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class is used to write a value from a signal to the server.<br/>
    /// Uses short download when possible. When set-mta and download commands are required,<br/>
    /// they are executed in quick succession and the reply is only received for the final download command.<br/>
    /// This makes a great difference as we don't have to wait for the reply of the set-mta command or intermediate download commands<br/>
    /// for large data signals that are distributed over multiple CTO packets.
    /// </summary>
    internal class WriteValue : XcpOperation
    {
        /// <summary>
        /// Start address of the whole value; the first command of every attempt targets it, while
        /// _currentDownloadAddress moves on as download-next packets are sent.
        /// </summary>
        private readonly uint _address;
        private uint             _currentDownloadAddress;
        private MemoryDataStream _valueStream;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly bool                _isLittleEndian;
        private readonly int                 _maximumBlockSize;
        private readonly TimeSpan            _minimumBlockSeperationTime;
        private SetMta               _setMta;
        private Download             _download;
        /// <summary>
        /// Count of bytes of _currentWriteData not yet taken by GetNextData; the read index is
        /// _currentWriteData.Length minus this value.
        /// </summary>
        private int                  _currentWriteLength;
        private int                  _remainingDataLength;
        private int                  _currentWriteArrayIndex;
        private byte[]               _currentWriteData;
        private State           _currentState;
        private ShortDownload        _shortDownload;
        private PreciseTimer         _blockSeperationTimer;
        /// <summary>
        /// Chunks of the serialized value in send order, one download sequence per chunk, each
        /// chunk at most 255 bytes because the length goes into a single byte.
        /// </summary>
        private List<byte[]> _writeArrays = new List<byte[]>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteValue"/> class.
        /// </summary>
        /// <param name="address">The server's address where the value will be written to.</param>
        /// <param name="isLittleEndian">If set to <c>true</c>, the server expects little endian, if <c>False</c> it expects big endian.</param>
        /// <param name="maximumBlockSize">The maximum number of communication packets that can be send at a time.</param>
        /// <param name="minimumBlockSeperationTime">The minimum time between two consecutive communication packets.</param>
        /// <param name="value">The value that will be written to the server.</param>
        /// <param name="dataTypeDescriptor">Describes the data type of the value.</param>
        /// <param name="finished">Function to call when the writing has finished.</param>
        public WriteValue(uint address,
            bool isLittleEndian,
            int maximumBlockSize,
            TimeSpan minimumBlockSeperationTime,
            TextValue value,
            IDataTypeDescriptor dataTypeDescriptor,
            Action<XcpOperation> finished) : base(finished)
        {
            _address = address;
            _isLittleEndian = isLittleEndian;
            _maximumBlockSize = maximumBlockSize;
            _minimumBlockSeperationTime = minimumBlockSeperationTime;
            // Download-next addresses are computed from this value, so it has to start at the
            // value's base address.
            _currentDownloadAddress = _address;
            Value = value;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        /// <summary>
        /// Gets the value that is written with this operation.
        /// </summary>
        public TextValue Value { get; private set; }

        /// <summary>
        /// Cancels the writing.
        /// </summary>
        public override void Abort()
        {
            _currentState = State.Aborted;
            // If no command has been send yet, i.e. all send commands finished, thus the timer did not start yet, null check is needed.
            if (_blockSeperationTimer != null)
            {
                _blockSeperationTimer.Stop();
            }
            base.Abort();
        }

        /// <summary>
        /// An operation runs only once from Initialized; after it finishes or aborts the state
        /// never returns to Initialized.
        /// </summary>
        protected override bool CanExecute
        {
            get { return _currentState == State.Initialized; }
        }

        protected override void BeginExecute()
        {
            // The timer is created before the first send because SendNextDownload starts it and
            // Abort stops it.
            _blockSeperationTimer = new PreciseTimer(_minimumBlockSeperationTime, SendNextDownloadNext, SynchronizingObject);
            // InitializeData must run before SendFirstCommand, because GetNextData reads
            // _currentWriteData, which InitializeData sets.
            InitializeData();
            SendFirstCommand();
        }

        private void SendFirstCommand()
        {
            // Short download carries the address itself, so no SetMta is needed, but it fits only
            // small values; for example, with a limit of 8 bytes it allows 8 - 8 = 0 data bytes.
            if (ShortDownload.SupportsDataSize(_dataTypeDescriptor.ByteCount, RequestByteCountLimit))
            {
                // GetNextData uses up _currentWriteLength for the first chunk, so CommandFinished
                // finishes without sending any other chunk.
                _shortDownload = new ShortDownload(GetNextData(), _address, ApplicationProtocolConfiguration);
                _currentState = State.WaitForShortDownload;
                Send(_shortDownload);
            }
            else
            {
                _setMta         = new SetMta(_address, ApplicationProtocolConfiguration);
                _currentState   = State.WaitForSetMta; 
                Send(_setMta);
            }
        }

        private void InitializeData()
        {
            _valueStream = GetValueStream(_isLittleEndian);
            _valueStream.Position = 0;
            CreateWriteArrays();
            _currentWriteArrayIndex = 0;
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
        }

        /// <summary>
        /// Splits the stream into chunks no larger than one block holds: one download plus
        /// (blockSize - 1) download-next packets, capped at 255. For example, with a limit of 8 and
        /// a block size of 4, the cap is 3 * 6 + 6 = 24, so a 50-byte value becomes chunks of 24,
        /// 24 and 2 bytes. An empty stream produces no chunks, and InitializeData then fails when
        /// it indexes the list.
        /// </summary>
        private void CreateWriteArrays()
        {
            var totalLength = (int)_valueStream.Length;
            var nextLength = 0;
            var maximumWriteArraySize = Math.Min((_maximumBlockSize - 1) * DownloadNext.GetAvailableDataBytes(RequestByteCountLimit) + Download.GetAvailableDataBytes(RequestByteCountLimit), 255);
            while (totalLength > 0)
            {
                nextLength = Math.Min(totalLength, maximumWriteArraySize);
                var data = new byte[nextLength];
                for (var i = 0; i < nextLength; i++)
                {
                    data[i] = _valueStream.ReadUInt8();
                }
                _writeArrays.Add(data);
                totalLength -= nextLength;
            }
        }

        protected override void CommandFinished(Command.Command command)
        {
            // Only the reply to the final packet of a chunk arrives here, since intermediate
            // download-next packets are sent without waiting for a reply.
            switch(_currentState)
            {
                case State.WaitForSetMta:
                    SendNextDownload();
                    break;
                case State.WaitForDownload:
                    _currentWriteArrayIndex++;
                    if (_currentWriteArrayIndex < _writeArrays.Count)
                    {
                        SendNextDownload();
                    }
                    else
                    {
                        // The stream is rewound so a later read sees the value from the start.
                        _valueStream.Position = 0;
                        SignalFinished(true);
                    }
                    break;
                case State.WaitForShortDownload:
                    _valueStream.Position = 0;
                    SignalFinished(true);
                    break;
            }
        }

        protected virtual MemoryDataStream GetValueStream(bool isLittleEndian)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            _dataTypeDescriptor.WriteValueToStream(Value, stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Sends the first packet of the current chunk; the length byte holds the full chunk size.
        /// If bytes are left over, the timer sends them as download-next packets.
        /// </summary>
        private void SendNextDownload()
        {
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
            _remainingDataLength = _currentWriteData.Length;
            _download = new Download(GetNextData(), _remainingDataLength, _address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForDownload;
            // The length is reassigned after GetNextData has used up the first packet's bytes, so
            // this now holds the bytes still left in the chunk.
            _remainingDataLength = _currentWriteLength;
            // The second argument is true only when this packet ends the chunk, so only that
            // packet waits for a reply.
            Send(_download, _remainingDataLength <= 0);
            // If less than the maximum number of bytes are send, we don't need to send next downloads, so don't start the timer
            if (_remainingDataLength > 0)
            {
                _blockSeperationTimer.Start();
            }
        }

        /// <summary>
        /// Timer callback. It sends one download-next packet per tick and enforces the minimum
        /// separation time between packets.
        /// </summary>
        private void SendNextDownloadNext(PreciseTimer timer)
        {
            // The timer may still fire after Abort or after the operation has finished; this check
            // stops it from sending after that point.
            if (_currentState == State.Aborted || _currentState == State.Finished)
            {
                return;
            }
            // The address is advanced by the bytes sent so far in this chunk. The value is
            // cumulative and is added onto the start address each time.
            _currentDownloadAddress = _address + (uint)(_currentWriteData.Length - _currentWriteLength);
            var downloadNext = new DownloadNext(GetNextData(), _remainingDataLength, _currentDownloadAddress, ApplicationProtocolConfiguration);
            _remainingDataLength = _currentWriteLength;
            Send(downloadNext, _remainingDataLength <= 0);
            // If less than the maximum number of bytes are send, we don't need to send next downloads, so don't start the timer
            if (_remainingDataLength > 0)
            {
                _blockSeperationTimer.Start();
            }
        }

        /// <summary>
        /// Takes up to one packet's payload from the current chunk and uses it up by decrementing
        /// _currentWriteLength.
        /// </summary>
        private byte[] GetNextData()
        {
            var data = new byte[NextWriteSize];
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = _currentWriteData[_currentWriteData.Length - _currentWriteLength];
                _currentWriteLength--;
            }
            return data;
        }

        private uint NextWriteSize
        {
            get
            {
                // The payload size for Download is used for every packet, including download-next,
                // so both command types must keep the same header size.
                var dataBytesLeftInMessage = Download.GetAvailableDataBytes(RequestByteCountLimit);
                return (uint) Math.Min(dataBytesLeftInMessage, _currentWriteLength);
            }
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        /// <summary>
        /// After a timeout the whole value is resent from the first chunk and the first command.
        /// </summary>
        protected override void ContinueAfterTimeOut()
        {
            _currentWriteArrayIndex = 0;
            _currentWriteData = _writeArrays[_currentWriteArrayIndex];
            _currentWriteLength = _currentWriteData.Length;
            SendFirstCommand();
        }

        private enum State
        {
            Initialized,
            WaitForSetMta,
            WaitForShortDownload,
            WaitForDownload,
            Finished,
            Aborted,
        }
    }
}
