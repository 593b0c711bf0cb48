using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to prepare the server's memory for programming.
    /// </summary>
    internal class ProgramPrepare:Command
    {
        private readonly ushort _codeSize;
        private readonly uint _address;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramPrepare"/> class.
        /// </summary>
        /// <param name="codeSize">The number of bytes that will be programmed.</param>
        /// <param name="mtaAddress">The address that the data must be programmed into.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ProgramPrepare(ushort codeSize, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramPrepare, xcpApplicationProtocolConfiguration)
        {
            _codeSize = codeSize;
            _address = mtaAddress;
        }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramStartTime; }
        }

        /// <summary>
        /// Writes the code size to the stream.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // One reserved zero byte comes before the 16-bit code size; the address is not sent.
            outStream.WriteInt8((sbyte) 0x00); // Reserved 
            outStream.WriteUInt16(_codeSize);
        }
    }
}
