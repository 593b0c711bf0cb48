/*
 * Looks up one parameter by name and returns its value handle together with the raw access and
 * data type bytes, which are not mapped the way GetSymbolTable maps them.
 */
using System.Text;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetValueHandle : Request
    {
        private uint _handle;
        private byte _access;
        private byte _dataType;

        private readonly string _name;

        public GetValueHandle(string name, FinishedDelegate finished) : base(finished) { _name = name; }
     
        protected override byte Identifier { get { return GetValueHandleId; } }

        public uint ValueHandle { get { return _handle; } }

        public byte Access { get { return _access; } }

        public byte DataType { get { return _dataType; } }

        /// <summary>
        /// The reply is a 4-byte handle followed by one access byte and one type byte; all three
        /// stay 0 unless the reply succeeded.
        /// </summary>
        protected override void ReadReplyArguments(DataStream inStream)
        {
            _handle = inStream.ReadUInt32();
            _access = inStream.ReadUInt8();
            _dataType = inStream.ReadUInt8();
        }

        /// <summary>
        /// The name is sent as an ASCII string.
        /// </summary>
        protected override void WriteRequestArguments(DataStream outStream) { outStream.WriteString(_name, Encoding.ASCII); }
    }
}
