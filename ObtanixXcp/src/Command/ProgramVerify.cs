using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// Tell the server to check its memory against a verification value. It might be the case that the server doesn't need a verification value.
    /// </summary>
    internal class ProgramVerify : Command
    {
        public enum VerificationMode
        {
            StartInternalRoutine = 0,
            SendingVerificationValue = 1
        }

        /// <summary>
        /// Specifies what data should be verified.
        /// </summary>
        public enum VerificationType
        {
            Calibration = 1,
            Code = 2,
            Complete = 4
        }



        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramStartTime; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramVerify"/> class.
        /// </summary>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ProgramVerify(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramVerify, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// Writes the mode to the stream.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8(0x00); // Reserved
            // The value written is fixed; the VerificationType and VerificationMode enums are not
            // used when building the request.
            outStream.WriteUInt16(0x0004); 
            outStream.WriteUInt32(0x00); 
        }
    }
}
