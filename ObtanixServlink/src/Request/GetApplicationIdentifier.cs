/*
 * Reads an ASCII identifier string from the device and wraps it, together with a fixed ".sid"
 * argument, in an ApplicationIdentifier.
 */
using System.Text;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetApplicationIdentifier : Request
    {
        private ApplicationIdentifier _identifier;

        public GetApplicationIdentifier(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return GetApplicationIdentifierId; } }

        /// <summary>
        /// Null until a successful reply has been parsed, because reply arguments are read only on
        /// success.
        /// </summary>
        public ApplicationIdentifier ApplicationIdentifier { get { return _identifier; } }

        protected override void ReadReplyArguments(DataStream inStream) { _identifier = new ApplicationIdentifier(inStream.ReadString(Encoding.ASCII), ".sid"); }
    }
}
