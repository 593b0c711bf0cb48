using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to write data.<br/>
    /// This class also contains information on the target address, so set-mta can be skipped for smaller signals that<br/>
    /// fit in the short download message size.<br/>
    /// </summary>
    internal class ShortDownload : Command
    {
        /// <summary>
        /// The same 8 bytes cover the header and the address as in WriteRequestArguments: length,
        /// two zero bytes, a 4-byte address and the identifier.
        /// </summary>
        private const int UsedByteCount = 8;

        private readonly byte[] _data;
        private readonly uint _address;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShortDownload"/> class.
        /// </summary>
        /// <param name="data">The raw bytes of the data that will be written.</param>
        /// <param name="mtaAddress">The address that the data will be written to.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public ShortDownload(byte[] data, uint mtaAddress, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ShortDownload, xcpApplicationProtocolConfiguration)
        {
            _data = data;
            _address = mtaAddress;
        }

        /// <summary>
        /// Checks if the number of bytes based from the size of a short download is smaller than the size of the full length of a message.<br/>
        /// If it is the data can be send as a short download, if not the slower set-mta then download route must be used.
        /// </summary>
        /// <param name="dataSize"></param>
        /// <param name="requestByteCountLimit"></param>
        /// <returns></returns>
        public static bool SupportsDataSize(int dataSize, int requestByteCountLimit)
        {
            // The comparison is inclusive, so data exactly as large as the free space still
            // qualifies.
            return dataSize <= (requestByteCountLimit - UsedByteCount);
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // The length is cast to a byte; SupportsDataSize keeps it small enough to fit.
            outStream.WriteUInt8((byte)_data.Length);
            outStream.WriteUInt8((byte)0);  // Upper 8 bits of target address
            outStream.WriteUInt8((byte)0);  // Address extension
            outStream.WriteUInt32(_address); // Absolute 32 bits target address
            for (var i = 0; i < _data.Length; i++)
            {
                outStream.WriteUInt8(_data[i]);
            }
        }
        
    }
}
