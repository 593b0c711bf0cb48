using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to write data.<br/>
    /// This class contains information on the total number of bytes that remain in the transfer,<br/>
    /// to do this the client must have knowledge of the length of the signal and the current address.<br/>
    /// The server will populate are address based on the download command, the address included in this message will be checked against the expected address.
    /// </summary>
    internal class DownloadNext : Command
    {
        /// <summary>
        /// Must match the header size of Download, because WriteValue sizes download-next payloads
        /// with Download.GetAvailableDataBytes.
        /// </summary>
        private const int UsedByteCount = 2;

        private readonly byte[] _data;
        private readonly uint _address;
        private readonly int _remainingNumberOfElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadNext"/> class.
        /// </summary>
        /// <param name="data">The raw bytes of the data that will be written.</param>
        /// <param name="remainingNumberOfElements">The number of bytes that remain in the transfer.</param>
        /// <param name="mtaAddress">The address that the data will be written to.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public DownloadNext(byte[] data, int remainingNumberOfElements, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.DownloadNext, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _address = mtaAddress;
            _remainingNumberOfElements = remainingNumberOfElements;
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The remaining count is taken before this packet's bytes are removed; it is cast to a
            // byte, so it must be 255 or less.
            outStream.WriteUInt8((byte)_remainingNumberOfElements);
            for (var i = 0; i < _data.Length; i++)
            {
                outStream.WriteUInt8(_data[i]);
            }
        }

        /// <summary>
        /// Returns the number of bytes that can be send in a download next.<br/>
        /// The @@RequestByteCountLimit shows the maximum number of bytes that can be send in a message,<br/>
        /// but messages contain more than just the bytes send, these extra bytes (for a download next message) are already taken out by this function.<br/>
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
