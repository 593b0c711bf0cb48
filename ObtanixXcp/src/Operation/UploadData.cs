/*
 * Splits a read of known length into Upload commands of at most 255 bytes each and gathers their
 * data into one stream. The owner sends NextCommand, passes each completed command back to
 * CommandFinished, and repeats until Finished is true. Data is then rewound to position 0 and
 * NextCommand becomes null.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class UploadData
    {
        private enum State { Initial, WaitForUpload, Finished }

        private DataStream _data;
        private uint _remainingReadLength;
        private readonly uint _totalReadLength;
        private Upload _upload;
        private State _currentState;
        private readonly XcpApplicationProtocolConfiguration _protocolConfiguration;

        public UploadData(uint totalReadLength, XcpApplicationProtocolConfiguration protocolConfiguration)
        {
            _totalReadLength = totalReadLength;
            _protocolConfiguration = protocolConfiguration;
            Reset();
        }

        public void Reset()
        {
            // Restores the full length and builds the first Upload. The stream that has already
            // been gathered is kept.
            _remainingReadLength = _totalReadLength;
            NextUpload();
        }

        public bool Finished { get { return _remainingReadLength == 0; } }

        public Command.Command NextCommand { get { return _upload; } }

        public DataStream Data { get { return _data; } }

        private void NextUpload()
        {
            if (!Finished)
            {
                _upload = new Upload(NextReadSize, _protocolConfiguration);
                _currentState = State.WaitForUpload;
            }
            else
            {
                _data.Position = 0;
                _currentState = State.Finished;
                _upload = null;
            }
        }

        /// <summary>
        /// Example: 600 bytes are read as 255, 255, then 90.
        /// </summary>
        private uint NextReadSize { get { return Math.Min(255u, _remainingReadLength); } }

        public void CommandFinished(Command.Command command)
        {
            // Throws if a completion arrives after the last chunk, when the state is Finished.
            VerifyCurrentStateIs(State.WaitForUpload);
            if (_data == null)
                _data = new MemoryDataStream(_upload.Data.IsLittleEndian, true);                
            _upload.Data.MoveBytesTo(_data.EncodedStream, (int) _upload.NumberOfElements);
            // Reduced by the element count the Upload was built with, after exactly that many
            // bytes have been moved across; reaching zero makes Finished true.
            _remainingReadLength -= _upload.NumberOfElements;
            NextUpload();
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
