/*
 * Builds a SHORT_UPLOAD request that asks for a number of elements at an address, and collects the
 * reply bytes into a new stream. The request carries the size, two zero reserved bytes and a
 * 32-bit address. The reply is copied byte by byte and rewound so that Data reads from the start.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    internal class ShortUpload : Command
    {
        private const int ReplyUsedByteCount = 1; // element

        private readonly uint _address;
        private readonly uint _dataSize;

        private DataStream _data;

        internal ShortUpload(uint address, uint dataSize, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ShortUpload, xcpApplicationProtocolConfiguration)
        {
            _address = address;
            _dataSize = dataSize;
        }

        public DataStream Data
        {
            get { return _data; }
        }

        public static bool SupportsDataSize(int dataSize, int requestByteCountLimit)
        {
            // One reply byte is taken by the packet header, so a limit of 8 allows at most 7 data
            // bytes.
            return dataSize <= requestByteCountLimit - ReplyUsedByteCount;
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Only the low byte of the size is sent; for example, 300 would go out as 44.
            outStream.WriteUInt8((byte)_dataSize);

            // reserved values must be zero
            outStream.WriteUInt8(0);
            outStream.WriteUInt8(0);

            // For ASAM MCD-1 CP, we assume the PROTOCOL-LAYER/ADDRESS-EXTENSION == 0. 
            // Therefore
            //    ADDRESS-EXTENSION == 0
            outStream.WriteUInt32(_address);
        }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            _data = new MemoryDataStream(argStream.IsLittleEndian, true);

            // Exactly _dataSize bytes are copied; any further bytes stay in argStream for the base
            // class.
            for (int i = 0; i < _dataSize; ++i)
            {
                _data.WriteUInt8(argStream.ReadUInt8());
            }

            // Rewound so readers of Data start at the first uploaded byte.
            _data.Position = 0;

            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
