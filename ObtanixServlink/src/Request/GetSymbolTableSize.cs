/*
 * Asks the device how many entries its symbol table holds; the request sends no arguments.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetSymbolTableSize : Request
    {
        private uint _size;

        public GetSymbolTableSize(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return GetSymbolTableSizeId; } }

        public uint Size { get { return _size; } }

        /// <summary>
        /// The count arrives as 16 bits, so Size never exceeds 65535.
        /// </summary>
        protected override void ReadReplyArguments(DataStream inStream) { _size = inStream.ReadUInt16(); }
    }
}
