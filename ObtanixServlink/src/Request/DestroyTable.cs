/*
 * Frees one device table by sending its 4-byte handle; the reply carries only the result code,
 * which the base Request reads.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class DestroyTable : Request
    {
        private readonly uint _handle;

        public DestroyTable(uint handle, FinishedDelegate finished) : base(finished) { _handle = handle; }

        protected override byte Identifier { get { return DestroyTableId; } }
        
        protected override void WriteRequestArguments(DataStream outStream) { outStream.WriteUInt32(_handle); }
    }
}
