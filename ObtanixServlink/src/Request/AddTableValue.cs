/*
 * Asks the device to add a parameter, identified by its value handle, to an existing table, and
 * keeps the position the device assigned to it.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class AddTableValue : Request
    {
        private readonly uint _tableHandle;
        private readonly uint _parameterHandle;
        /// <summary>
        /// Set only from the reply, so it stays 0 until a successful reply is parsed.
        /// </summary>
        private uint _index;

        public AddTableValue(uint tableHandle, uint parameterHandle, FinishedDelegate finished)
            : base(finished)
        {
            _tableHandle = tableHandle;
            _parameterHandle = parameterHandle;
        }

        protected override byte Identifier { get { return AddTableValueId; } }

        public uint Index { get { return _index; } }

        protected override void ReadReplyArguments(DataStream inStream) { _index = inStream.ReadUInt32(); }
        
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The table handle comes first, then the parameter handle, each as a 4-byte unsigned
            // value.
            outStream.WriteUInt32(_tableHandle);
            outStream.WriteUInt32(_parameterHandle);
        }
    }
}
