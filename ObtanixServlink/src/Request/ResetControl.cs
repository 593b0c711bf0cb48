/*
 * Sends the reset command with no arguments; only the result code is read from the reply.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class ResetControl : Request
    {
        public ResetControl(FinishedDelegate finished) : base(finished) { }
         
        protected override byte Identifier { get { return ResetControlId; } }
    }
}
