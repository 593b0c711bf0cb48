/*
 * A SYNCH command with no arguments. CanHandleError accepts only ErrCmdSynch, the error this
 * command expects as its answer. IsSynchronizing marks it for the base command handling.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    internal class Synch : Command
    {
        public Synch(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration) 
            : base(CommandId.Synch, xcpApplicationProtocolConfiguration)
        {

        }

        public override bool CanHandleError(ErrorCode errorCode, DataStream errorInformation)
        {
            return errorCode == ErrorCode.ErrCmdSynch;
        }

        public override bool IsSynchronizing { get { return true; } }

        /// <summary>
        /// Unlike the other commands shown, this does not call the base implementation.
        /// </summary>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream responseData)
        {
            // don't need to do anything.
        }
    }
}
