// Points the MTA at the loaded softboot and starts programming there (SET_MTA, PROGRAM_START).
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class StartProgramming : CommandSequence
    {
        private readonly uint _address;
        private ProgramStart _programStart;

        public StartProgramming(uint address, Action<XcpOperation> finished) : base(finished) { _address = address; }

        public bool BlockTransferSupported { get { return _programStart.BlockTransferSupported; } }

        public int MaximumCommandTransferObjectSize { get { return _programStart.MaximumCommandTransferObjectSize; } }

        public int MaximumBlockSize { get { return _programStart.MaximumBlockSize; } }

        public TimeSpan MinimumSeperationTime { get { return _programStart.MinimumSeperationTime; } }

        protected override Command.Command[] CreateCommands()
        {
            _programStart = new ProgramStart(ApplicationProtocolConfiguration);
            return new Command.Command[] { new SetMta(_address, ApplicationProtocolConfiguration), _programStart };
        }
    }
}
