// Clears a range of application memory from an address (SET_MTA, PROGRAM_CLEAR absolute).
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class ClearApplicationMemory : CommandSequence
    {
        private readonly uint _address;
        private readonly uint _length;

        public ClearApplicationMemory(uint address, uint length, Action<XcpOperation> finished)
            : base(finished)
        {
            _address = address;
            _length = length;
        }

        protected override Command.Command[] CreateCommands()
        {
            return new Command.Command[]
            {
                new SetMta(_address, ApplicationProtocolConfiguration),
                new ProgramClear(ProgramClear.ClearMode.Absolute, _length, _address, ApplicationProtocolConfiguration)
            };
        }
    }
}
