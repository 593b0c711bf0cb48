using System;
using System.Linq;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to connect to the server.<br/>
    /// Provides the interface to access data initialized at connection time (capabilities of the server).
    /// </summary>
    internal class Connect : Command
    {
        /// <summary>
        /// Specifies if connection will be to a bootloader client of the communication mode parameters of the master pages client.
        /// </summary>
        public enum Mode : byte
        {
            /// <summary>
            /// Connection will be to the master pages client.
            /// </summary>
            Normal = 0x00,
            /// <summary>
            /// Connection will be the bootloader client.
            /// </summary>
            UserDefined = 0x01,
        }

        private readonly Mode _mode;
        private readonly byte[] _expectedReply;

        private Resource _resource;
        private CommModeBasic _commModeBasic;
        private int _maxCto;
        private int _maxDto;
        private int _xcpProtocolLayerVersion;
        private int _xcpTransportLayerVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="Connect"/> class.
        /// </summary>
        /// <param name="mode">Specify if connection is made to the bootloader or normal client.</param>
        /// <param name="expectedReply">Normally the connect reply bytes are always the same.<br/>
        /// For bootloader connections these bytes can describe if the connection is to a fire-only bootloader or and XCP bootloader. If a specific connection is needed this parameter can be used to determine if the connection attempt should succeed or not.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS. </param>
        public Connect(Mode mode, byte[] expectedReply, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Connect, xcpApplicationProtocolConfiguration)
        {
            _mode = mode;
            _expectedReply = expectedReply;
        }

        /// <summary>
        /// Gets a value that indicates if this command will synchronize the clients communication with the server.
        /// </summary>
        public override bool IsSynchronizing
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value that indicates if the server expects little endian or big endian.
        /// </summary>
        public bool IsLittleEndian
        {
            // A cleared ByteOrder bit means little endian, so the default (zero) flag value reads
            // as little endian.
            get { return !_commModeBasic.HasFlag(CommModeBasic.ByteOrder); }
        }

        /// <summary>
        /// Gets the maximum number of bytes that the client is allowed to write in a command transfer.<br/>
        /// The client can write less than this number, but not more.
        /// </summary>
        public int MaximumCommandTransferObjectSize
        {
            get { return _maxCto; }
        }

        /// <summary>
        /// Gets the maximum number of bytes the server will accept in a message header. This is used for block transfer and has the same intrepretation as MaximumCommandTransferObjectSize.
        /// </summary>
        public int MaximumDataTransferObjectSize
        {
            get { return _maxDto; }
        }

        /// <summary>
        /// Gets if the server supports programming the memory.
        /// </summary>
        public bool SupportsProgramming
        {
            get { return _resource.HasFlag(Resource.Pgm); }
        }

        /// <summary>
        /// Gets if the server supports programming the calibration.
        /// </summary>
        public bool SupportsCalibration
        {
            get { return _resource.HasFlag(Resource.CalPag); }
        }

        /// <summary>
        /// Gets if the server supports block transfer.
        /// </summary>
        public bool SupportsBlockTransfer
        {
            get { return _commModeBasic.HasFlag(CommModeBasic.SlaveBlockMode); }
        }

        /// <summary>
        /// Gets the raw bytes in the servers response message.
        /// </summary>
        public byte[] Reply { get; private set; }

        /// <summary>
        /// Writes the mode to the request message.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8((byte)_mode);
        }

        /// <summary>
        /// Reads the data sent by the server in the response message.
        /// </summary>
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // On a mismatch the fields keep their defaults and FinishedReading is not set, which
            // leaves the command unfinished.
            if (!IsExpectedReply(argStream)) return;

            _resource = (Resource)argStream.ReadUInt8();
            _commModeBasic = (CommModeBasic)argStream.ReadUInt8();

            // The byte order has to be applied before the 16-bit max DTO is read, because that
            // field uses the server's byte order.
            argStream.IsLittleEndian = IsLittleEndian;
            _maxCto = (int)argStream.ReadUInt8();
            _maxDto = (int)argStream.ReadUInt16();

            _xcpProtocolLayerVersion = (int)argStream.ReadUInt8();
            _xcpTransportLayerVersion = (int)argStream.ReadUInt8();

            base.ReadReplyArguments(transportChannel, argStream);
        }

        /// <summary>
        /// Copies the remaining reply bytes into Reply, then rewinds the stream so parsing starts
        /// at the same position. A null expected reply accepts any reply.
        /// </summary>
        private bool IsExpectedReply(DataStream argStream)
        {
            var positionAfterSkip = argStream.Position;

            Reply = new byte[argStream.Length - positionAfterSkip];
            var replyIndex = 0L;
            while (argStream.Position != argStream.Length)
            {
                Reply[replyIndex] = argStream.ReadUInt8();
                replyIndex++;
            }
            argStream.Position = positionAfterSkip;

            return _expectedReply == null || Reply.SequenceEqual(_expectedReply);
        }
    }
}
