/*
 * Sends a 4-byte table handle to the device; no reply arguments are read, so only the result code
 * comes back.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class GetTable : Request
    {
        private readonly uint _handle;

        public GetTable(uint handle, FinishedDelegate finished) : base(finished) { _handle = handle; }

        protected override byte Identifier { get { return GetTableId; } }

        protected override void WriteRequestArguments(DataStream outStream) { outStream.WriteUInt32(_handle); }
    }
}
