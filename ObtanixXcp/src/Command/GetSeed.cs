using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to get the seed for unlocking a resource.<br/>
    /// The text used to authenticate server is the 'security access password', before this command is sent you should check<br/>
    /// if the resource is actually locked, since if not the command will fail with an error.<br/>
    /// Retrieving the seed might require multiple GetSeed commands, to do this the length of the seed must be known,<br/>
    /// which can be dependent on the application program, so it should be set to variable length in that case.
    /// </summary>
    internal class GetSeed : Command
    {
        /// <summary>
        /// The number of bytes that are used to send other data besides the seed in the response message.
        /// </summary>
        public const int MessageStartSize = 2;

        /// <summary>
        /// The mode of operation.
        /// </summary>
        public enum GetSeedMode
        {
            /// <summary>
            /// Server will reset the seed and respond with the first block and the length of the remaining seed.<br/>
            /// To calculate the first block size it is assumed that the entire block is transfered in a single message.
            /// </summary>
            FirstPart,
            /// <summary>
            /// Server will respond with remaining seed bytes based on the index based from the first seed response.<br/>
            /// Ensure no commands to get a part of the seed are executed between the first and this subsequent request.
            /// </summary>
            RemainingPart
        }

        private readonly GetSeedMode _mode;
        private readonly Resource _resource;
        private DataStream _seed;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetSeed"/> class.
        /// </summary>
        /// <param name="resource">The resource (for example calibration) you which you request a seed.</param>
        /// <param name="mode">If the seed can be retrieved in a single message, this parameter is alwasy FirstPart.<br/>
        /// If it requires multiple messages, use FirstPart for the first one, and for subsequent commands use RemainingPart so the server<br/>
        /// can get the correct bytes. For FirstPart commands the previous seed data is discarded.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public GetSeed(Resource resource, GetSeedMode mode, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetSeed, xcpApplicationProtocolConfiguration)
        {
            _resource = resource;
            _mode = mode;
        }

        /// <summary>
        /// Gets the bytes of the seed.
        /// </summary>
        public DataStream Seed
        {
            get { return _seed; }
        }

        /// <summary>
        /// Gets the length of the remaining seed, if FirstPart is used and this field has a higher value than 2 + the number of bytes in the seed,<br/>
        /// the size of the seed is unknown and you should use a variable length buffer until you know the size of the seed.
        /// </summary>
        public int RemainingSeedLength { get; private set; }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8((byte)_mode);
            outStream.WriteUInt8((byte)_resource);
        }

        /// <summary>
        /// Reads the length of the remaining seed, and the first bytes of the seed.
        /// </summary>
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // For a FirstPart request this is the total seed length; for RemainingPart it is what
            // is still left.
            RemainingSeedLength = argStream.ReadUInt8();
            // A fresh stream on every reply, so each command holds only the seed bytes from its
            // own reply.
            _seed = new MemoryDataStream(argStream.IsLittleEndian, true);
            while (argStream.Position < argStream.Length)
            {
                _seed.WriteUInt8(argStream.ReadUInt8());
            }
            // Rewound so callers read the seed from its first byte.
            _seed.Position = 0;
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
