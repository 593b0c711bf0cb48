/*
 * Asks the device for a new table sized for the given number of entries and keeps the table handle
 * it returns.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class CreateTable : Request
    {
        private readonly ushort _initialSize;
        private uint _handle;

        /// <summary>
        /// The size is cut to 16 bits, so 70000 becomes 4464.
        /// </summary>
        public CreateTable(int initialSize, FinishedDelegate finished) : base(finished) { _initialSize = (ushort)initialSize; }

        protected override byte Identifier { get { return CreateTableId; } }

        public uint Handle { get { return _handle; } }

        protected override void ReadReplyArguments(DataStream inStream) { _handle = inStream.ReadUInt32(); }
        
        protected override void WriteRequestArguments(DataStream outStream) { outStream.WriteUInt16(_initialSize); }
    }
}
