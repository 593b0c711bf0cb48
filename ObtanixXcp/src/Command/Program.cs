using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to write data in the programming memory.
    /// </summary>
    internal class Program : Command
    {
        /// <summary>
        /// One byte for the command identifier and one for the length, so the payload is the limit
        /// minus 2.
        /// </summary>
        private const int UsedByteCount = 2;

        private readonly byte[] _data;
        private readonly int _totalNumberOfElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="Program"/> class.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="totalNumberOfElements"></param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public Program(byte[] data, int totalNumberOfElements, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Program, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _totalNumberOfElements = totalNumberOfElements;
        }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public override TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxProgramTime; }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Cast to a byte, so totals above 255 wrap around.
            outStream.WriteUInt8((byte)_totalNumberOfElements);
            for (var i = 0; i < _data.Length; i++)
            {
                outStream.WriteUInt8(_data[i]);
            }
        }

        /// <summary>
        /// Returns the number of bytes that can be send in a program.<br/>
        /// The @@RequestByteCountLimit shows the maximum number of bytes that can be send in a message,<br/>
        /// but messages contain more than just the bytes send, these extra bytes (for a program message) are already taken out by this function.<br/>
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
