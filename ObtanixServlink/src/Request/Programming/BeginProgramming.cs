/*
 * Tells the device to enter programming mode over an address range, sending the start address and
 * then the end address as two 4-byte values; the reply holds only the result code.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    public sealed class BeginProgramming : Request
    {
        private readonly uint _startAddr;
        private readonly uint _endAddr;

        public BeginProgramming(uint startAddr, uint endAddr, FinishedDelegate finished) : base(finished)
        {
            _startAddr = startAddr;
            _endAddr = endAddr;
        }

        protected override byte Identifier { get { return BeginProgrammingModeId; } }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt32(_startAddr);
            outStream.WriteUInt32(_endAddr);
        }
    }
}
