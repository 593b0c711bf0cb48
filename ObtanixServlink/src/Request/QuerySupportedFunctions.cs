/*
 * Asks the device which functions it supports and keeps the remaining reply bytes as a raw array.
 */
using System.Collections.Generic;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class QuerySupportedFunctions : Request
    {
        private byte[] _supportedFunctions;

        public QuerySupportedFunctions(FinishedDelegate finished) : base(finished) { }

        protected override byte Identifier { get { return QuerySupportedFunctionsId; } }

        public byte[] SupportedFunctions { get { return _supportedFunctions; } }

        /// <summary>
        /// Runs only after a successful result code and copies every byte left, so an empty
        /// argument section gives an empty array, while a failed reply leaves SupportedFunctions
        /// null.
        /// </summary>
        protected override void ReadReplyArguments(DataStream inStream)
        {
            List<byte> reply = new List<byte>();
            while (inStream.Position < inStream.Length)
                reply.Add(inStream.ReadUInt8());

            _supportedFunctions = reply.ToArray();
        }
    }
}
