using System;
using System.Linq;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// Base class for XCP commands that provides common functionality.<br/>
    /// All commands inherit from this class, but deal with their own messages.
    /// </summary>
    internal abstract class Command
    {
        /// <summary>
        /// The maximum number of bytes that can be send in a single request message.
        /// </summary>
        public const int XcpPacketByteCount = 8;

        /// <summary>
        /// Identifiers of commands.
        /// </summary>
        public enum CommandId : byte
        {
            /// <summary>
            /// See Connect.
            /// </summary>
            Connect             = 0xFF,
            /// <summary>
            /// See Disconnect.
            /// </summary>
            Disconnect          = 0xFE,
            /// <summary>
            /// See GetStatus.
            /// </summary>
            GetStatus           = 0xFD,
            /// <summary>
            /// See Sync
            /// </summary>
            Synch               = 0xFC,
            /// <summary>
            /// See GetCommModeInfo
            /// </summary>
            GetCommModeInfo     = 0xFB,
            /// <summary>
            /// See GetId
            /// </summary>
            GetId               = 0xFA,
            /// <summary>
            /// See SetRequest
            /// </summary>
            SetRequest          = 0xF9,
            /// <summary>
            /// See GetSeed
            /// </summary>
            GetSeed             = 0xF8,
            /// <summary>
            /// See UnLock
            /// </summary>
            Unlock              = 0xF7,
            /// <summary>
            /// See SetMta
            /// </summary>
            SetMta              = 0xF6,
            /// <summary>
            /// See Upload
            /// </summary>
            Upload              = 0xF5,
            /// <summary>
            /// See ShortUpload
            /// </summary>
            ShortUpload         = 0xF4,
            /// <summary>
            /// See BuildChecksum
            /// </summary>
            BuildChecksum       = 0xF3,
            /// <summary>
            /// See TransportLayerCmd
            /// </summary>
            TransportLayerCmd   = 0xF2,
            /// <summary>
            /// See UserCmd
            /// </summary>
            UserCmd             = 0xF1,
            /// <summary>
            /// See Download
            /// </summary>
            Download            = 0xF0,
            /// <summary>
            /// See DownloadNext
            /// </summary>
            DownloadNext        = 0xEF,
            /// <summary>
            /// See DownloadMax
            /// </summary>
            DownloadMax         = 0xEE,
            /// <summary>
            /// See ShortDownload
            /// </summary>
            ShortDownload       = 0xED,
            /// <summary>
            /// See ModifyBits
            /// </summary>
            ModifyBits          = 0xEC,
            /// <summary>
            /// See SetCalPage
            /// </summary>
            SetCalPage          = 0xEB,
            /// <summary>
            /// See GetCalPage
            /// </summary>
            GetCalPage          = 0xEA,
            /// <summary>
            /// See GetPagProcessorInfo
            /// </summary>
            GetPagProcessorInfo = 0xE9,
            /// <summary>
            /// See GetSegmentInfo
            /// </summary>
            GetSegmentInfo      = 0xE8,
            /// <summary>
            /// See GetPageInfo
            /// </summary>
            GetPageInfo         = 0xE7,
            /// <summary>
            /// See SetSegmentMode
            /// </summary>
            SetSegmentMode      = 0xE6,
            /// <summary>
            /// See GetSegmentMode
            /// </summary>
            GetSegmentMode      = 0xE5,
            /// <summary>
            /// See CopyCalPage
            /// </summary>
            CopyCalPage         = 0xE4,
            /// <summary>
            /// See ClearDaqList
            /// </summary>
            ClearDaqList        = 0xE3,
            /// <summary>
            /// See SetDaqPtr
            /// </summary>
            SetDaqPtr           = 0xE2,
            /// <summary>
            /// See WriteDaq.
            /// </summary>
            WriteDaq            = 0xE1,
            /// <summary>
            /// See SetDaqListMode.
            /// </summary>
            SetDaqListMode      = 0xE0,
            /// <summary>
            /// See GetDaqListMode.
            /// </summary>
            GetDaqListMode      = 0xDF,
            /// <summary>
            /// See StartStopDaqList
            /// </summary>
            StartStopDaqList    = 0xDE,
            /// <summary>
            /// See StartStopSync
            /// </summary>
            StartStopSynch      = 0xDD,
            /// <summary>
            /// See GetDaqClock
            /// </summary>
            GetDaqClock         = 0xDC,
            /// <summary>
            /// See ReadDaq
            /// </summary>
            ReadDaq             = 0xDB,
            /// <summary>
            /// See GetDaqProcessorInfo
            /// </summary>
            GetDaqProcessorInfo = 0xDA,
            /// <summary>
            /// See GetDaqResolutionInfo
            /// </summary>
            GetDaqResolutionInfo= 0xD9,
            /// <summary>
            /// See GetDaqListInfo
            /// </summary>
            GetDaqListInfo      = 0xD8,
            /// <summary>
            /// See GetDaqEventInfo
            /// </summary>
            GetDaqEventInfo     = 0xD7,
            /// <summary>
            /// See FreeDaq
            /// </summary>
            FreeDaq             = 0xD6,
            /// <summary>
            /// See AllocDaq
            /// </summary>
            AllocDaq            = 0xD5,
            /// <summary>
            /// See AllocOdt
            /// </summary>
            AllocOdt            = 0xD4,
            /// <summary>
            /// See AllocOdtEntry
            /// </summary>
            AllocOdtEntry       = 0xD3,
            /// <summary>
            /// See ProgramStart.
            /// </summary>
            ProgramStart        = 0xD2,
            /// <summary>
            /// See ProgramClear.
            /// </summary>
            ProgramClear        = 0xD1,
            /// <summary>
            /// See Program.
            /// </summary>
            Program             = 0xD0,
            /// <summary>
            /// See ProgramReset.
            /// </summary>
            ProgramReset        = 0xCF,
            /// <summary>
            /// See GetPgmProcessorInfo.
            /// </summary>
            GetPgmProcessorInfo = 0xCE,
            /// <summary>
            /// See GetSectorInfo
            /// </summary>
            GetSectorInfo       = 0xCD,
            /// <summary>
            /// See ProgramPrepare
            /// </summary>
            ProgramPrepare      = 0xCC,
            /// <summary>
            /// See ProgramFormat
            /// </summary>
            ProgramFormat       = 0xCB,
            /// <summary>
            /// See ProgramNext.
            /// </summary>
            ProgramNext         = 0xCA,
            /// <summary>
            /// See ProgramMax.
            /// </summary>
            ProgramMax          = 0xC9,
            /// <summary>
            /// See ProgramVerify.
            /// </summary>
            ProgramVerify       = 0xC8
        }

        /// <summary>
        /// Written as the first byte of every request, ahead of the arguments.
        /// </summary>
        private readonly CommandId _identifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// </summary>
        /// <param name="commandId">Command identifier that is unique to this type of command.</param>
        /// <param name="xcpApplicationProtocolConfiguration">String constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.</param>
        public Command(CommandId commandId, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            _identifier = commandId;
            XcpAppProtocolConfiguration = xcpApplicationProtocolConfiguration;
        }

        /// <summary>
        /// Gets the string constants dependent on the application protocol that the XCP protocol is used with, for example AMS or FCS.
        /// </summary>
        protected XcpApplicationProtocolConfiguration XcpAppProtocolConfiguration { get; private set; }

        /// <summary>
        /// Writes the request message to a DataStream.<br/>
        /// The order in which the command identifier and the rest of the command are written is managed by this class.
        /// </summary>
        /// <param name="outStream">The DataStream instance that the request message will be written to.</param>
        public void WriteRequestTo(DataStream outStream)
        {
            // The command identifier must be the first byte of the packet; subclasses only write
            // what comes after it.
            outStream.WriteUInt8((byte)_identifier);
            WriteRequestArguments(outStream);
        }

        /// <summary>
        /// Child class hook to write their command's arguments to stream.
        /// </summary>
        /// <param name="outStream">The DataStream instance that the request message will be written to.</param>
        protected virtual void WriteRequestArguments(DataStream outStream)
        {
        }

        /// <summary>
        /// Hook for child classes to read their response messages.
        /// </summary>
        /// <param name="transportChannel">The instance of the transport layer that holds the response message that will be read.</param>
        /// <param name="responseData">The DataStream instance that holds the response message.</param>
        public virtual void ReadReplyArguments(ITransportChannel transportChannel, DataStream responseData)
        {
            // Overrides must call this method after they parse, or FinishedReading stays false.
            FinishedReading = true;
        }

        /// <summary>
        /// If all reply data has been received ReadReplyArguments has been called to read it.
        /// </summary>
        public bool FinishedReading { get; private set; }

        /// <summary>
        /// Gets the time that the client has to wait for the server to respond.
        /// </summary>
        public virtual TimeSpan MaxResponseTime
        {
            // Commands that do slow memory work override this value with a longer configured
            // timeout.
            get { return XcpAppProtocolConfiguration.MaxResponseTime; }
        }

        /// <summary>
        /// Workaround hook to check if the command can be ignored when an error is send from the server.<br/>
        /// This is required to support AMS when the security access password is required to write to the RAM.<br/>
        /// Some AMS servers return error 0x25 (FlashwareMagicNotPresent) when a download request is send while security access is enabled. A GET_SEED request does succeed.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorInformation"></param>
        /// <returns></returns>
        public virtual bool CanHandleError(ErrorCode errorCode, DataStream errorInformation)
        {
            // The default treats every server error as a failure; subclasses return true for
            // errors that can be ignored.
            return false;
        }

        /// <summary>
        /// Gets a value that indicates if this command will synchronize the clients communication with the server.<br/>
        /// If the clients request queue contains more than one command and the first one has IsSynchronizing set to <c>False</c>,<br/>
        /// but subsequent commands are <c>True</c>, a command is automatically added between the first and the ones that do synchronizing. <br/>
        /// The automatically added command is a Sync command.
        /// </summary>
        public virtual bool IsSynchronizing
        {
            // Returning true makes the queue insert a Sync ahead of this command when it follows a
            // non-synchronizing one.
            get { return false; }
        }
    }
}
