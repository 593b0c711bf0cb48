using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to stop the programming session.<br/>
    /// The reason that this command is not called EndOfProgramming, is that it is also used to terminate the programming as a result of errors that may have occured.
    /// </summary>
    internal class ProgramReset:Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramReset"/> class.
        /// </summary>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ProgramReset(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramReset, xcpApplicationProtocolConfiguration)
        {
        }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            // Uses the programming timeout because the server may take as long as a program step
            // to reset.
            get { return XcpAppProtocolConfiguration.MaxProgramTime; }
        }

    }
}
