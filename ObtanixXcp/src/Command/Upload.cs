/*
 * Requests a number of elements with UPLOAD and gathers a reply that may arrive over several
 * packets. Each call to ReadReplyArguments appends to the same stream, kept across calls, until
 * NumberOfElements bytes are held. Only then is the stream rewound and the base reply handling
 * run.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    internal class Upload : Command
    {
        public const int MaxUploadSize = 255;
        private const int PacketIdSize = 1;

        private DataStream _data;

        public Upload(uint numberOfElements, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Upload, xcpApplicationProtocolConfiguration)
        {
            NumberOfElements = numberOfElements;
        }

        public DataStream Data
        {
            get { return _data; }
        }

        public uint NumberOfElements { get; private set; }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Only the low byte is sent, which MaxUploadSize of 255 fits within.
            outStream.WriteUInt8((byte)NumberOfElements);
        }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // Created once and kept, so later packets append to the bytes already received.
            if (_data == null)
            {
                _data = new MemoryDataStream(argStream.IsLittleEndian, true);
            }

            while (argStream.Position != argStream.Length)
            {
                _data.WriteUInt8(argStream.ReadUInt8());

                // Bytes past the target count are left unread; for example, 10 elements arriving
                // as 7 then 5 bytes stop after 3 bytes of the second packet.
                if (_data.Length == NumberOfElements)
                {
                    _data.Position = 0;
                    base.ReadReplyArguments(transportChannel, argStream);
                    return; //exit we have enough data.
                }
            }
        }
    }
}
