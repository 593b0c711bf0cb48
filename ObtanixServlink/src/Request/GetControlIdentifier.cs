/*
 * Asks the device for its control identifier, which comes back as one ASCII string; the request
 * sends no arguments.
 */
using System.Text;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetControlIdentifier : Request
    {
        private string _identifier;

        public GetControlIdentifier(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return GetControlIdentifierId; } }

        /// <summary>
        /// Null until a successful reply has been parsed.
        /// </summary>
        public string ControlIdentifier { get { return _identifier; } }

        protected override void ReadReplyArguments(DataStream inStream) { _identifier = inStream.ReadString(Encoding.ASCII); }
    }
}
