// CONNECT, then GET_COMM_MODE_INFO when the slave reports the optional communication mode info.
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class ConnectOperation : XcpOperation
    {
        private enum State { Initialized, WaitForConnect, WaitForGetCommModeInfo, Finished }

        private readonly byte[] _expectedConnectReply;
        private Connect _connect;
        private GetCommModeInfo _getCommModeInfo;
        private State _currentState;

        public ConnectOperation(byte[] expectedConnectReply, Action<XcpOperation> finished)
            : base(finished)
        {
            _expectedConnectReply = expectedConnectReply;
            MaximumBlockSize = 1;
        }

        public int MaximumCommandTransferObjectSize { get { return _connect.MaximumCommandTransferObjectSize; } }

        public int MaximumDataTransferObjectSize { get { return _connect.MaximumDataTransferObjectSize; } }

        public bool SupportsProgramming { get { return _connect.SupportsProgramming; } }

        public bool SupportsBlockTransfer { get { return _connect.SupportsBlockTransfer; } }

        public bool IsLittleEndian { get { return _connect.IsLittleEndian; } }

        public byte[] ConnectReply { get { return _connect.Reply; } }

        /// <summary>
        /// Packets in one master block; 1 when the slave has no master block mode.
        /// </summary>
        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumSeperationTime { get; private set; }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute()
        {
            _connect = new Connect(Connect.Mode.Normal, _expectedConnectReply, ApplicationProtocolConfiguration);
            _currentState = State.WaitForConnect;
            Send(_connect);
        }

        protected override void CommandFinished(Command.Command command)
        {
            if (_currentState == State.WaitForConnect && ((CommModeBasic)_connect.Reply[1]).HasFlag(CommModeBasic.Optional))
            {
                _getCommModeInfo = new GetCommModeInfo(ApplicationProtocolConfiguration);
                _currentState = State.WaitForGetCommModeInfo;
                Send(_getCommModeInfo);
                return;
            }
            if (_currentState == State.WaitForGetCommModeInfo && _getCommModeInfo.BlockModeSupported)
            {
                MaximumBlockSize = Math.Max(1, _getCommModeInfo.MaximumBlockSize);
                MinimumSeperationTime = _getCommModeInfo.MinimumSeperationTime;
            }
            _currentState = State.Finished;
            SignalFinished(true);
        }

        protected override void ContinueAfterTimeOut() { BeginExecute(); }
    }
}
