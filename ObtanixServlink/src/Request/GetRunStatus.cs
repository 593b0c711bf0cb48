/*
 * Reads a one-byte run status from the device and reduces it to a single flag.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetRunStatus : Request
    {
        private bool _isControlling;

        public GetRunStatus(FinishedDelegate finished) : base(finished) { }

        public bool IsControlling { get { return _isControlling; } }

        protected override byte Identifier { get { return GetRunStatusId; } }

        /// <summary>
        /// A status byte of 0 maps to true, and any other value maps to false.
        /// </summary>
        protected override void ReadReplyArguments(DataStream inStream) { _isControlling = inStream.ReadUInt8() == 0; }
    }
}
