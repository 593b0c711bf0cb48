using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to start a new programming session.
    /// </summary>
    internal class ProgramStart : Command
    {
        private byte _commModePgm;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramStart"/> class.
        /// </summary>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ProgramStart(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramStart, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramStartTime; }
        }

        /// <summary>
        /// Gets the maximum number of communication packets that can be sent as a block.
        /// </summary>
        public int MaximumCommandTransferObjectSize { get; private set; }

        /// <summary>
        /// Gets if the server supports block mode.
        /// </summary>
        public bool BlockTransferSupported
        {
            // Bit 0 of the COMM_MODE_PGM byte marks block mode.
            get { return (_commModePgm & 0x01) != 0; }
        }

        /// <summary>
        /// Gets the maximum number of packets that can be sent as a block.
        /// </summary>
        public int MaximumBlockSize { get; private set; }

        /// <summary>
        /// Gets the minimum time between sending the packets.
        /// </summary>
        public TimeSpan MinimumSeperationTime { get; private set; }

        /// <summary>
        /// Reads the data the server sends to the program start request.
        /// </summary>
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            argStream.ReadUInt8(); // Reserved

            _commModePgm = argStream.ReadUInt8();
            MaximumCommandTransferObjectSize = argStream.ReadUInt8();
            MaximumBlockSize = argStream.ReadUInt8();
            // The unit is 100 microseconds; for example, 25 becomes 25 * 10000 / 10 = 25000 ticks,
            // which is 2.5 ms.
            MinimumSeperationTime = TimeSpanFromHundredsOfMicroseconds(argStream.ReadUInt8());

            argStream.ReadUInt8(); // Reserved


            base.ReadReplyArguments(transportChannel, argStream);
        }

        private static TimeSpan TimeSpanFromHundredsOfMicroseconds(byte hundredsOfMicroseconds)
        {
            const ulong tenthsOfTicksPerHundredOfMicroseconds = 10000;
            const long tenthsPerTick = 10;
            // The multiplication is done in ulong before the division, so no precision is lost;
            // 255 is the largest input, giving 255000 ticks.
            return TimeSpan.FromTicks((long)(tenthsOfTicksPerHundredOfMicroseconds * hundredsOfMicroseconds) / tenthsPerTick);
        }
    }
}
