using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to get information from the server about its communication settings.<br/>
    /// In contrast to the Connect command this contains information about the server, within Connect it has information about the client.
    /// </summary>
    internal class GetCommModeInfo:Command
    {
        private CommModeOptional _commModeOptional;
        private int _maximumBlockSize;
        private TimeSpan _minimumSeperationTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetCommModeInfo"/> class.
        /// </summary>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS. </param>
        public GetCommModeInfo(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetCommModeInfo, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// Gets if block mode is supported by the server.
        /// </summary>
        public bool BlockModeSupported
        {
            get { return _commModeOptional.HasFlag(CommModeOptional.MasterBlockMode); }
        }

        /// <summary>
        /// Gets the maximum number of communication packets that can be send at a time.<br/>
        /// Only relevent for block transfers. This is used for programming the server.
        /// </summary>
        public int MaximumBlockSize
        {
            get { return _maximumBlockSize; }
        }

        /// <summary>
        /// Gets the minimum time that must pass between the time the last packet of a block is send and the first packet of the next block is send.
        /// Only relevent for block transfers. This is used for programming the server.
        /// </summary>
        public TimeSpan MinimumSeperationTime
        {
            get { return _minimumSeperationTime; }
        }

        /// <summary>
        /// Read the data the server has send in its response message.
        /// </summary>
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            argStream.ReadUInt8(); // Reserved
            _commModeOptional = (CommModeOptional) argStream.ReadUInt8();
            argStream.ReadUInt8(); // Reserved
            _maximumBlockSize = argStream.ReadUInt8();
            // The byte is in units of 100 microseconds; for example, 25 gives 2.5 ms.
            _minimumSeperationTime = TimeSpan.FromMilliseconds(argStream.ReadUInt8() / 10.0);

            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
