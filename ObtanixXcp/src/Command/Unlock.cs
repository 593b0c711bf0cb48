/*
 * Sends one UNLOCK packet carrying key bytes and reads back the resource-protection byte. The
 * first argument is the number of key bytes still remaining, followed by this packet's key bytes.
 * A key longer than one packet can therefore be sent in pieces, each stating how much remains.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    internal class Unlock : Command
    {
        /// <summary>
        /// Command byte plus length byte, which leaves 6 key bytes in an 8-byte CAN frame.
        /// </summary>
        public const int MessageStartSize = 2; // command + elements

        private byte[] _key;
        private int _remainingKeyLength; // The length of the bytes remaining in the key

        private CurrentResourceProtection _currentResourceProtection;

        public Unlock(byte[] key, int remainingKeyLength, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Unlock, xcpApplicationProtocolConfiguration)
        {
            _key = key;
            _remainingKeyLength = remainingKeyLength;
        }

        public CurrentResourceProtection CurrentResourceProtection
        {
            get { return _currentResourceProtection; }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Only the low byte of the remaining length is sent.
            outStream.WriteUInt8((byte)_remainingKeyLength);

            // An empty key still sends the length byte alone.
            Array.ForEach(_key, delegate(byte keyElement)
                                    {
                                        outStream.WriteUInt8(keyElement);
                                    });
        }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // The reply byte is cast straight to the flags type, so unnamed bits are kept as they
            // are.
            _currentResourceProtection = (CurrentResourceProtection)argStream.ReadUInt8();

            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
