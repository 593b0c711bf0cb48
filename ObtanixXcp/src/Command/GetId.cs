using System;
using System.Diagnostics;
using System.Text;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP command to get information about the server, including its name.
    /// </summary>
    internal class GetId : Command
    {
        /// <summary>
        /// Identifier type of the ID requested.
        /// </summary>
        public enum GetIdRequestIdType : byte
        {
            /// <summary>
            /// A product name of the ECU.
            /// </summary>
            AsciiText = 0x00,
            /// <summary>
            /// A server's description tool driver (Segger) must be automatically loaded for the device session.
            /// </summary>
            Asammc2Filename = 0x01,
            /// <summary>
            /// A server's description tool driver with a complete OS file path (Segger) must be automatically loaded for the device session
            /// </summary>
            Asammc2FilenameWPathExt = 0x02,
            /// <summary>
            /// A valid URL containing the location of the server's description tool driver (Segger).
            /// </summary>
            Asammc2Url = 0x03,
            /// <summary>
            /// Retrieve a server's A2L file via XCP upload. The file is being contained in the server.
            /// </summary>
            Asammc2FileToUpload = 0x04,
            /// <summary>
            /// ECUs platform identifier
            /// </summary>
            PlatformId = 0x80,
            /// <summary>
            /// User-defined.
            /// </summary>
            UserDefined = 0x81
        }

        /// <summary>
        /// Specifies what the GET_ID command is doing.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// According to the XCP documentation the GET_ID command is setting the transfer MTA for an upload.<br/>
            /// In practice however, only if this value is set the Segger files are used and loaded.
            /// </summary>
            MemoryTransferAddress,
            /// <summary>
            /// Unknown.
            /// </summary>
            RemainingBytes
        }

        private readonly GetIdRequestIdType _requestType;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetId"/> class.
        /// </summary>
        /// <param name="requestType">Configures what data the server should send in the response,<br/>
        /// see the GetIdRequestIdType class for details on the options.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public GetId(GetIdRequestIdType requestType, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.GetId, xcpApplicationProtocolConfiguration)
        {
            _requestType = requestType;
        }

        /// <summary>
        /// Gets the identification of the server when used the GetIdRequestIdType.AsciiText option.
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// Gets if the Identification must be available via an upload.
        /// </summary>
        public bool RequiresUploadToFinish { get; private set; }

        /// <summary>
        /// Gets if the message is sent in little endian.
        /// </summary>
        public bool IsLittleEndian { get; private set; }

        /// <summary>
        /// Gets the length of the Identification.
        /// </summary>
        public uint IdentifierLength { get; private set; }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt8((byte)_requestType);
        }

        /// <summary>
        /// Reads the Identification, its properties and sets the stream to the correct endianness.
        /// </summary> 
        /// <param name="transportChannel"></param>
        /// <param name="argStream"></param>
        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // A mode byte of zero means the identifier is not in the reply and has to be uploaded.
            RequiresUploadToFinish = argStream.ReadUInt8() == 0x00;
            argStream.ReadUInt16(); // Skip reserves part
            
            IdentifierLength = argStream.ReadUInt32();
            // A length of zero means the server does not support the requested type;
            // Identification stays null.
            if (IdentifierLength == 0)
            {
                Trace.WriteLine(String.Format("GET_ID identifier length = 0; requested type ({0}) not supported", _requestType), "XCP");
            }
            else
            {
                if (RequiresUploadToFinish)
                {
                    // Only the byte order is recorded here; the identifier itself must be fetched
                    // with an upload.
                    IsLittleEndian = argStream.IsLittleEndian;;
                }
                else
                {
                    // The identifier is read from the bytes that remain in this reply.
                    Identification = argStream.ReadString(Encoding.ASCII);
                    
                }
            }
            base.ReadReplyArguments(transportChannel, argStream);
        }
    }
}
