using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to write data in the programming memory.
    /// </summary>
    internal class ProgramNext : Command
    {
        private const int UsedByteCount = 2;

        private readonly byte[] _data;
        private readonly int _remainingNumberOfElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramNext"/> class.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="remainingNumberOfElements"></param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ProgramNext(byte[] data, int remainingNumberOfElements, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramNext, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _remainingNumberOfElements = remainingNumberOfElements;
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Cast to a byte, so the remaining count must be 255 or less.
            outStream.WriteUInt8((byte)_remainingNumberOfElements);
            for (var i = 0; i < _data.Length; i++)
            {
                outStream.WriteUInt8(_data[i]);
            }
        }

        /// <summary>
        /// Returns the number of bytes that can be send in a program next.<br/>
        /// The @@RequestByteCountLimit shows the maximum number of bytes that can be send in a message,<br/>
        /// but messages contain more than just the bytes send, these extra bytes (for a program next message) are already taken out by this function.<br/>
        /// This helps to calculate the number of bytes that should go in one message.
        /// </summary>
        /// <param name="requestByteCountLimit"></param>
        /// <returns></returns>
        public static int GetAvailableDataBytes(int requestByteCountLimit)
        {
            return requestByteCountLimit - UsedByteCount;
        }
    }
}
