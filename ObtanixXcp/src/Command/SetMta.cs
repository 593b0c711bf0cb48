using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// Prepares the server to do a block read or write by setting the address that must be used to start the read or write action.
    /// </summary>
    internal class SetMta : Command
    {
        private uint _address;
       

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMta"/> class.
        /// </summary>
        /// <param name="address">The address that the read or write will be to.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public SetMta(uint address, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.SetMta, xcpApplicationProtocolConfiguration)
        {
            _address = address;
        }

        /// <summary>
        /// Writes the address to the stream.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The fixed zero bytes place the 32-bit address at the offset the command layout
            // expects.
            outStream.WriteUInt8(0x00); // Reserved
            outStream.WriteUInt8(0x00); // Address extension
            outStream.WriteUInt8(0x00); // Can only set memory type via GetId, not here, but it is mandatory to send these zeros
            outStream.WriteUInt32(_address);
        }
    }
}
