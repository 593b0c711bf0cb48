using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to clear programming memory before programming new application code. You can also use it to clear any part of the programming memory.
    /// </summary>
    internal class ProgramClear:Command
    {
        public enum ClearMode
        {
            /// <summary>
            /// Written as a single byte, so Absolute is 0 and Functional is 1.
            /// </summary>
            Absolute,
            Functional
        }

        public enum ClearFunction
        {
            ClearCalibration = 0X01,
            ClearCode = 0X02,
            ClearNVRam = 0X03
        }

        private readonly ClearMode _mode; 
        private readonly uint _clearRange;
        private readonly uint _address;
        
        public ProgramClear(ClearMode mode, uint clearRange, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramClear, xcpApplicationProtocolConfiguration)
        {
            _mode = mode;
            _clearRange = clearRange;
            _address = mtaAddress;
        }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramClearTime; }
        }

        /// <summary>
        /// Writes the mode and the clear range to the stream.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Only the mode and the range go on the wire; the address is stored but never written
            // here.
            outStream.WriteUInt8((byte) _mode);
            outStream.WriteUInt16(0); // Reserved
            outStream.WriteUInt32(_clearRange);
        }
    }
}
