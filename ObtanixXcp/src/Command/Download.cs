using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to write data.<br/>
    /// This class also contains information on the total number of bytes in the transfer, to do this the client must have knowledge of the length of the signal.
    /// </summary>
    internal class Download : Command
    {
        /// <summary>
        /// One byte for the command identifier and one for the length; for example, a limit of 8
        /// leaves 6 data bytes.
        /// </summary>
        private const int UsedByteCount = 2;

        private readonly byte[] _data;
        private readonly uint _address;
        private readonly int _totalNumberOfElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="Download"/> class.
        /// </summary>
        /// <param name="data">The raw bytes of the data that will be written.</param>
        /// <param name="totalNumberOfElements">The total number of bytes in the transfer.</param>
        /// <param name="mtaAddress">The address that the data will be written to.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public Download(byte[] data, int totalNumberOfElements, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.Download, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _address = mtaAddress;
            _totalNumberOfElements = totalNumberOfElements;
        }

        protected override void  WriteRequestArguments(DataStream outStream)
        {
            // Cast to a byte, so the total must be 255 or less; WriteValue caps its chunks at that
            // size.
            outStream.WriteUInt8((byte)_totalNumberOfElements);
            for (var i = 0; i < _data.Length; i++)
            {
                outStream.WriteUInt8(_data[i]);
            }
        }

        /// <summary>
        /// Returns the number of bytes that can be send in a download.<br/>
        /// The @@RequestByteCountLimit shows the maximum number of bytes that can be send in a message,<br/>
        /// but messages contain more than just the bytes send, these extra bytes (for a download message) are already taken out by this function.<br/>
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
