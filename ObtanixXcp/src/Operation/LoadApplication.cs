// Programs one application block from an address: SET_MTA, then blocks of PROGRAM followed by PROGRAM_NEXT
// packets at the block size and separation time that PROGRAM_START reported. Only the last packet of a block is answered.
using System;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class LoadApplication : XcpOperation
    {
        private enum State { Initialized, WaitForSetMta, WaitForProgram, Finished, Aborted }

        private readonly uint _address;
        private readonly StartProgramming _startProgramming;
        private readonly byte[] _data;
        private readonly Action<uint> _written;
        private PreciseTimer _blockSeperationTimer;
        private State _currentState;
        private int _blockStart;
        private int _blockEnd;
        private int _position;

        public LoadApplication(uint address, StartProgramming startProgramming, byte[] data, Action<uint> written, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _startProgramming = startProgramming;
            _data = data;
            _written = written;
        }

        public override void Abort()
        {
            _currentState = State.Aborted;
            if (_blockSeperationTimer != null)
                _blockSeperationTimer.Stop();
            base.Abort();
        }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        private int PacketDataBytes
        {
            get
            {
                var cto = _startProgramming.MaximumCommandTransferObjectSize > 0 ? _startProgramming.MaximumCommandTransferObjectSize : RequestByteCountLimit;
                return Command.Program.GetAvailableDataBytes(cto);
            }
        }

        protected override void BeginExecute()
        {
            _blockSeperationTimer = new PreciseTimer(_startProgramming.MinimumSeperationTime, SendNextPacket, SynchronizingObject);
            _blockStart = _blockEnd = 0;
            _currentState = State.WaitForSetMta;
            Send(new SetMta(_address, ApplicationProtocolConfiguration));
        }

        protected override void CommandFinished(Command.Command command)
        {
            if (_currentState == State.WaitForProgram && _written != null)
                _written((uint)(_blockEnd - _blockStart));
            if (_blockEnd >= _data.Length)
            {
                _currentState = State.Finished;
                SignalFinished(true);
                return;
            }
            _currentState = State.WaitForProgram;
            _blockStart = _position = _blockEnd;
            var blockSize = Math.Min(Math.Max(1, _startProgramming.MaximumBlockSize) * PacketDataBytes, 255);
            _blockEnd = Math.Min(_data.Length, _blockStart + blockSize);
            SendPacket(new Command.Program(NextPacketData(), _blockEnd - _blockStart, ApplicationProtocolConfiguration));
        }

        private void SendNextPacket(PreciseTimer timer)
        {
            if (_currentState != State.WaitForProgram)
                return;
            var remaining = _blockEnd - _position;
            SendPacket(new ProgramNext(NextPacketData(), remaining, ApplicationProtocolConfiguration));
        }

        private void SendPacket(Command.Command command)
        {
            var lastOfBlock = _position >= _blockEnd;
            Send(command, lastOfBlock);
            if (!lastOfBlock)
                _blockSeperationTimer.Start();
        }

        private byte[] NextPacketData()
        {
            var packet = new byte[Math.Min(PacketDataBytes, _blockEnd - _position)];
            Array.Copy(_data, _position, packet, 0, packet.Length);
            _position += packet.Length;
            return packet;
        }

        /// <summary>
        /// A timeout programs the whole block again from its address.
        /// </summary>
        protected override void ContinueAfterTimeOut()
        {
            _blockSeperationTimer.Stop();
            _blockEnd = _blockStart;
            _currentState = State.WaitForSetMta;
            Send(new SetMta((uint)(_address + _blockStart), ApplicationProtocolConfiguration));
        }
    }
}
