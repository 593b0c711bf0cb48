/*
 * Defines the event-argument types that carry XCP results to listeners, an exception type with
 * optional ASAP2 or A2ML context, and static helpers for message lists, data type sizes, ports and
 * addresses. Most argument classes store what their constructor receives and expose it read-only;
 * several forward each property to a wrapped response object and format it in ToString. Classes
 * derived from XCPEventArgs get a tick timestamp when constructed, while the connection classes
 * keep their own settable DateTime instead. The helpers hold no shared state, and every method and
 * constructor here can be called in any order.
 */
namespace ObdaFen.Core.XCP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using System.Windows;
    using ObdaFen.Core.XCP.CAN;

    /// <summary>
    /// Base class for all XCP event handler arguments.  
    /// </summary>
    public class XCPEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed only through a getter, so it records when the
        /// arguments were created, not when they were read.
        /// </summary>
        private long mTimestamp;

        /// <summary>
        /// Event arguments constructor.  
        /// </summary>
        public XCPEventArgs()
        {
            // DateTime.Now is local time in 100-nanosecond ticks, so the difference between two
            // instances equals the elapsed time only while the local UTC offset stays the same.
            mTimestamp = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// Timestamp of construciton of this object.  
        /// </summary>
        public long Timestamp
        {
            get { return mTimestamp; }
        }
    }

    /// <summary>
    /// Event Arguments for when a DAQListChange() command fails, or is returned as failed in response to one or more requests.  
    /// </summary>
    public class XCPDAQListChangeFailureEventArgs : EventArgs
    {
        /// <summary>
        /// This class derives straight from EventArgs, so unlike the XCPEventArgs family it has no
        /// Timestamp; the source request may be null when the failure has no single originating
        /// message.
        /// </summary>
        private XCPMessage mSource;
        private DAQListChangeFailure mFailure;

        /// <summary>
        /// The failure.  
        /// </summary>
        public DAQListChangeFailure Failure
        {
            get { return mFailure; }
        }

        /// <summary>
        /// True if <see cref="Source">Source</see> is not null.  
        /// </summary>
        public bool HasSource
        {
            // ToString checks this before it touches Source, so a failure without a request still
            // formats.
            get { return mSource != null; }
        }

        /// <summary>
        /// The request from which this failure event was raised.  
        /// </summary>
        public XCPMessage Source
        {
            get { return mSource; }
        }

        /// <summary>
        /// Event Arguments for when a DAQListChange() command fails, or is returned as failed in response to one or more requests.  
        /// </summary>
        public XCPDAQListChangeFailureEventArgs(DAQListChangeFailure failure, XCPMessage source = null)
        {
            mFailure = failure;
            mSource = source;
        }

        /// <summary>
        /// Returns a string representation of this event args object.  
        /// </summary>
        public override string ToString()
        {
            if (HasSource)
            {
                // With a source this gives three lines, for example the failure, then the source's
                // Name, then its NumberOfDataElements.
                return $"DAQ List Change Failure: {Failure}\nSource: {Source.Name}\nSource Size: {Source.NumberOfDataElements}";
            }

            // Without a source only the failure line is produced.
            return $"DAQ List Change Failure: {Failure}";
        }
    }

    /// <summary>
    /// Event Arguments for when a DAQFlush command fails, or is returned as failed in response to one or more requests.
    /// </summary>
    public class XCPDAQFlushEventArgs : XCPEventArgs
    {
        private DAQQueueFlushState mFlushState;
        /// <summary>
        /// Stays 0 when the constructor's timeout argument is left out.
        /// </summary>
        private int mActiveTimeout;

        /// <summary>
        /// The DAQ Queue Flush State.  
        /// </summary>
        public DAQQueueFlushState FlushState
        {
            get { return mFlushState; }
        }

        /// <summary>
        /// The timeout value for this request.  
        /// </summary>
        public int ActiveTimeout
        {
            get { return mActiveTimeout; }
        }

        /// <summary>
        /// Event Arguments for when a DAQFlush command fails, or is returned as failed in response to one or more requests.
        /// </summary>
        public XCPDAQFlushEventArgs(DAQQueueFlushState flushState, int timeout = 0)
        {
            mFlushState = flushState;
            mActiveTimeout = timeout;
        }
    }

    /// <summary>
    /// Pairs the command that got a fatal reply with the raw CAN frame of that reply, so a listener
    /// can inspect the exact bytes.
    /// </summary>
    public class XCPFatalCommandErrorEventArgs : XCPEventArgs
    {
        private XCP_COMMANDS mOffendingCommand;
        private CANMessageData mResponse;

        public XCP_COMMANDS OffendingCommand
        {
            get { return mOffendingCommand; }
        }

        public CANMessageData Response
        {
            get { return mResponse; }
        }

        public XCPFatalCommandErrorEventArgs(XCP_COMMANDS offendingCommand, CANMessageData response)
        {
            mOffendingCommand = offendingCommand;
            mResponse = response;
        }

        public override string ToString()
        {
            // Reading Response.Identifier here throws a NullReferenceException if the constructor
            // got a null response.
            StringBuilder sb = new StringBuilder($"XCP Fatal Command Error!\nCommand = {OffendingCommand}\n");
            sb.AppendLine($"Response Identifier: {Response.Identifier}\nPayload:");
            // Loops up to DLC, not Payload.Length, so only the bytes the frame declares are
            // printed and Payload must hold at least DLC entries.
            for (int i = 0; i < Response.DLC; i++)
            {
                // Each byte becomes a space and two uppercase hex digits, for example DLC 2 with
                // bytes 254 and 32 appends " FE 20".
                sb.Append($" {Response.Payload[i]:X2}");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Carries a command with the error code the slave returned for it; ToString prints both enum
    /// names on separate lines.
    /// </summary>
    public class XCPCommandErrorEventArgs : XCPEventArgs
    {
        private XCP_COMMANDS mCommand;
        private XCP_ERROR_CODES mError;

        public XCP_COMMANDS Command
        {
            get { return mCommand; }
        }

        public XCP_ERROR_CODES Error
        {
            get { return mError; }
        }

        public XCPCommandErrorEventArgs(XCP_COMMANDS command, XCP_ERROR_CODES error)
        {
            mCommand = command;
            mError = error;
        }

        public override string ToString()
        {
            return $"XCP Command Error!\nCommand = {Command}\nError = {Error}";
        }
    }

    /// <summary>
    /// Wraps the decoded status reply; ToString delegates to it, so a null status throws when the
    /// arguments are formatted.
    /// </summary>
    public class XCPStatusEventArgs : XCPEventArgs
    {
        private XCPStatusResponseData mStatus;

        public XCPStatusResponseData Status
        {
            get { return mStatus; }
        }

        public XCPStatusEventArgs(XCPStatusResponseData status)
        {
            mStatus = status;
        }

        public override string ToString()
        {
            return Status.ToString();
        }
    }

    /// <summary>
    /// Derives from EventArgs, so its Timestamp is a settable DateTime taken at construction rather
    /// than the read-only tick count of XCPEventArgs.
    /// </summary>
    public class XCPConnectionLossEventArgs : EventArgs
    {
        public DateTime Timestamp { get; set; }

        public XCPConnectionLossEventArgs()
        {
            Timestamp = DateTime.Now;
        }
    }

    public class XCPConnectionEventArgs : EventArgs
    {
        public DateTime Timestamp { get; set; }

        public string Information { get; private set; }

        /// <summary>
        /// The slave's CONNECT response when the event reports a connection.
        /// </summary>
        public XCPConnectionResponseData Response { get; private set; }

        /// <summary>
        /// Information is never null after this constructor, because a missing string becomes
        /// string.Empty.
        /// </summary>
        public XCPConnectionEventArgs(string information = null)
        {
            Timestamp = DateTime.Now;
            Information = information ?? string.Empty;
        }

        /// <summary>
        /// this() binds to the constructor with the optional string, so Timestamp is set and
        /// Information is empty before Response is stored.
        /// </summary>
        public XCPConnectionEventArgs(XCPConnectionResponseData response) : this()
        {
            Response = response;
        }
    }

    /// <summary>
    /// Wraps the communication mode reply; ToString delegates to it.
    /// </summary>
    public class XCPCommunicationModeEventArgs : XCPEventArgs
    {
        private XCPCommModeResponseData mResponse;

        public XCPCommModeResponseData Response
        {
            get { return mResponse; }
        }

        public XCPCommunicationModeEventArgs(XCPCommModeResponseData response)
        {
            mResponse = response;
        }

        public override string ToString()
        {
            return Response.ToString();
        }
    }

    /// <summary>
    /// The list number comes from the caller, not from the reply data, so it has to match the list
    /// the request was sent for.
    /// </summary>
    public class XCPGetDAQListModeEventArgs : XCPEventArgs
    {
        /// <summary>
        /// Every mode property below reads from this object, so a null reply makes each of them
        /// throw.
        /// </summary>
        private XCPGetDAQListModeResponseData mData;
        
        private int mListNumber;
        public int ListNumber
        {
            get { return mListNumber; }
        }

        // mode propeties

        public XCPDirection Direction
        {
            get { return mData.Direction; }
        }

        public bool IsDAQ
        {
            // IsDAQ and IsSTIM both compare the same Direction value, so at most one of them is
            // true.
            get { return Direction == XCPDirection.DAQ; }
        }

        public bool IsSTIM
        {
            get { return Direction == XCPDirection.STIM; }
        }

        public int EventChannel
        {
            get { return mData.EventChannel; }
        }

        public bool IsDAQListSelected
        {
            get { return mData.IsDAQListSelected; }
        }

        public bool IsPIDOff
        {
            get { return mData.IsPIDOff; }
        }

        public bool IsRunning
        {
            get { return mData.IsRunning; }
        }

        public bool IsTimestampEnabled
        {
            get { return mData.IsTimestampEnabled; }
        }

        public int Priority
        {
            get { return mData.Priority; }
        }

        public bool ResumeMode
        {
            get { return mData.ResumeMode; }
        }
        
        public int Prescalar
        {
            get { return mData.Prescalar; }
        }

        public XCPGetDAQListModeEventArgs(int listNumber, XCPGetDAQListModeResponseData data)
        {
            mListNumber = listNumber;
            mData = data;
        }

        public override string ToString()
        {
            // The first line comes from the constructor string with its own newline, and the last
            // field uses Append, so the text has no trailing newline.
            StringBuilder sb = new StringBuilder($"DAQ List: {mListNumber}\n");
            // Priority is printed in decimal and in two-digit hex, for example 16 gives "16
            // (0x10)".
            sb.AppendLine($"Priority: {Priority} (0x{Priority:X2})");
            sb.AppendLine($"Direction: {Direction}");
            sb.AppendLine($"Event Channel: {EventChannel}");
            sb.AppendLine($"Is PID Off: {IsPIDOff}");
            sb.AppendLine($"Is Timestamp Enabled: {IsTimestampEnabled}");
            sb.AppendLine($"Is Selected: {IsDAQListSelected}");
            sb.AppendLine($"Is Running: {IsRunning}");
            sb.AppendLine($"Resume Mode: {ResumeMode}");
            sb.Append($"Prescalar: {Prescalar}");
            return sb.ToString();
        }
    }

    public class XCPGetDAQProcessorInfoEventArgs : XCPEventArgs
    {
        /// <summary>
        /// Every convenience property below forwards to this object, so a null reply makes each of
        /// them throw.
        /// </summary>
        private XCPGetDAQProcessorInfoData mData;

        public XCPGetDAQProcessorInfoData ResponseData
        {
            get { return mData; }
        }

        // get these out of the object directly for ease-of-use

        public OVERLOAD_INDICATION OverloadIndication
        {
            get { return mData.OverloadIndication; }
        }

        public bool IsPIDOffSupported
        {
            get { return mData.IsPIDOffSupported; }
        }

        public bool IsTimestampSupported
        {
            get { return mData.IsTimestampSupported; }
        }

        public bool IsBitwiseSTIMSupported
        {
            get { return mData.IsBitwiseSTIMSupported; }
        }

        public bool IsResumeModeSupported
        {
            get { return mData.IsResumeModeSupported; }
        }

        public bool IsPrescalarSupported
        {
            get { return mData.IsPrescalarSupported; }
        }

        public DAQ_CONFIG_TYPE DAQConfiguration
        {
            get { return mData.DAQConfiguration; }
        }

        /// <summary>
        /// IsDAQStatic and IsDAQDynamicallyConfigurable test the same DAQConfiguration value, so at
        /// most one is true.
        /// </summary>
        public bool IsDAQStatic
        {
            get { return DAQConfiguration == DAQ_CONFIG_TYPE.STATIC; }
        }

        public bool IsDAQDynamicallyConfigurable
        {
            get { return DAQConfiguration == DAQ_CONFIG_TYPE.DYNAMIC; }
        }

        public int MaxDAQ
        {
            get { return mData.MaxDAQ; }
        }

        public int MaxEventChannel
        {
            get { return mData.MaxEventChannel; }
        }

        public int MinDAQ
        {
            get { return mData.MinDAQ; }
        }

        public IDENTIFICATION_FIELD IdentificationField
        {
            get { return mData.IdentificationField; }
        }

        public ADDRESS_EXTENSION AddressExtension
        {
            get { return mData.AddressExtension; }
        }

        public OPTIMISATION_TYPE OptimisationType
        {
            get { return mData.OptimisationType; }
        }

        public XCPGetDAQProcessorInfoEventArgs(XCPGetDAQProcessorInfoData data)
        {
            mData = data;
        }

        public override string ToString()
        {
            // The header line ends in an explicit newline and the last field uses Append, so, like
            // the DAQ list mode text, the result has no trailing newline.
            StringBuilder sb = new StringBuilder($"DAQ Processor Info\n");
            sb.AppendLine($"Max DAQ: {MaxDAQ}");
            sb.AppendLine($"Min DAQ: {MinDAQ}");
            sb.AppendLine($"Max Event Channel: {MaxEventChannel}");
            sb.AppendLine($"DAQ Configuration: {DAQConfiguration}");
            sb.AppendLine($"Identification Field: {IdentificationField}");
            sb.AppendLine($"Overload Indication: {OverloadIndication}");
            sb.AppendLine($"Address Extension: {AddressExtension}");
            sb.AppendLine($"Optimisation Type: {OptimisationType}");
            sb.AppendLine($"PID Off Supported: {IsPIDOffSupported}");
            sb.AppendLine($"Timestamp Supported: {IsTimestampSupported}");
            sb.AppendLine($"Resume Mode Supported: {IsResumeModeSupported}");
            sb.AppendLine($"Prescalar Supported: {IsPrescalarSupported}");
            sb.Append($"Bitwise STIM Supported: {IsBitwiseSTIMSupported}");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Wraps the resolution reply; ToString delegates to it, so a null reply throws when formatted.
    /// </summary>
    public class XCPGetDAQResolutionInfoEventArgs : XCPEventArgs
    {
        private XCPGetDAQResolutionInfoData mData;

        public XCPGetDAQResolutionInfoData ResponseData
        {
            get { return mData; }
        }

        public XCPGetDAQResolutionInfoEventArgs(XCPGetDAQResolutionInfoData data)
        {
            mData = data;
        }

        public override string ToString()
        {
            return mData.ToString();
        }
    }

    /// <summary>
    /// The XCP exception class.  
    /// </summary>
    public class XCPException : Exception
    {
        /// <summary>
        /// Each of these three optional context fields is null when it was not supplied, and the
        /// keyword and function reference setters let a catcher add context after construction.
        /// </summary>
        private ASAP2_KEYWORDS? mKeyword;
        private A2ML_KEYWORDS? mA2MLKeyword;
        private string mFunctionReference;

        /// <summary>
        /// The ASAP2 keyword associated with this exception.  
        /// </summary>
        public ASAP2_KEYWORDS? ASAP2Keyword
        {
            get { return mKeyword; }
            set { mKeyword = value; }
        }

        /// <summary>
        /// The A2ML keyword associated with this exception.  
        /// </summary>
        public A2ML_KEYWORDS? A2MLKeyword
        {
            get { return mA2MLKeyword; }
            set { mA2MLKeyword = value; }
        }

        /// <summary>
        /// The full name of the function that caused this exception.  
        /// </summary>
        public string FunctionReference
        {
            get { return mFunctionReference; }
            set { mFunctionReference = value; }
        }

        /// <summary>
        /// True if <see cref="ASAP2Keyword">ASAP2Keyword</see> has a value.  
        /// </summary>
        public bool HasKeyword
        {
            // Looks only at the ASAP2 keyword; an exception that carries just an A2ML keyword
            // reports false here.
            get { return mKeyword.HasValue; }
        }

        /// <summary>
        /// True if <see cref="FunctionReference">FunctionReference</see> is not null or empty.  
        /// </summary>
        public bool HasFunctionReference
        {
            get { return !string.IsNullOrEmpty(mFunctionReference); }
        }

        /// <summary>
        /// Each base constructor clears all three context fields, and the richer constructors chain
        /// through these and then set only their own fields.
        /// </summary>
        public XCPException()
            : base()
        {
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }

        public XCPException(string message)
            : base(message)
        {
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }

        public XCPException(string message, Exception innerException)
            : base(message, innerException)
        {
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }

        /// <summary>
        /// Chains to the message-only constructor, so the function reference and the A2ML keyword
        /// stay null.
        /// </summary>
        public XCPException(string message, ASAP2_KEYWORDS keyword)
            : this(message)
        {
            mKeyword = keyword;
        }

        public XCPException(string message, string functionRef)
            : this(message)
        {
            mFunctionReference = functionRef;
        }

        /// <summary>
        /// Chains through the keyword constructor and then adds the function reference, so both
        /// ASAP2 context fields are set.
        /// </summary>
        public XCPException(string message, ASAP2_KEYWORDS keyword, string functionRef)
            : this(message, keyword)
        {
            mFunctionReference = functionRef;
        }

        /// <summary>
        /// Chains through the function-reference constructor, so the ASAP2 keyword stays null while
        /// the function reference and the A2ML keyword are set.
        /// </summary>
        public XCPException(string message, A2ML_KEYWORDS keyword, string functionRef)
            : this(message, functionRef)
        {
            mA2MLKeyword = keyword;
        }
    }

    public static class XCPExtensions
    {
        /// <summary>
        /// These identifier limits rise one step at a time from 251 to 254, and anything compared
        /// against them relies on that order.
        /// </summary>
        public const int MAX_DAQ_PID = 251;
        public const int SERV_PACKET_PID = 252;
        public const int EVENT_PACKET_PID = 253;
        public const int MIN_RESPONSE_PID = 254;
        /// <summary>
        /// TryParsePort accepts values in this inclusive range, 1 through 65535.
        /// </summary>
        public const int MIN_PORT = 1;
        public const int MAX_PORT = ushort.MaxValue;

        /// <summary>
        /// Extension method for determining if a list of XCP messages contains a specific XCP message.  
        /// </summary>
        public static bool Contains(this List<XCPMessage> list, XCPMessage message)
        {
            // List<T> has an instance Contains with the same signature, so list.Contains(m) binds
            // to that method; this one runs only when called as XCPExtensions.Contains(list, m).
            XCPOnCANLogMessage asCanlibMessage = message as XCPOnCANLogMessage;
            XCPOnCANVectorLogMessage asVectorMessage = message as XCPOnCANVectorLogMessage;

            // A null message fails both casts and falls through to the final false.
            if (asCanlibMessage != null)
            {
                foreach (XCPMessage m in list)
                {
                    // Only items of the same log message type as the searched message are
                    // compared, so a Canlib message never matches a Vector one.
                    if (m is XCPOnCANLogMessage)
                    {
                        XCPOnCANLogMessage c = (XCPOnCANLogMessage)m;
                        // Uses ==, which means whatever equality operator the log message type
                        // defines, or reference equality if it defines none.
                        if (c == asCanlibMessage)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (asVectorMessage != null)
            {
                foreach (XCPMessage m in list)
                {
                    if (m is XCPOnCANVectorLogMessage)
                    {
                        XCPOnCANVectorLogMessage c = (XCPOnCANVectorLogMessage)m;
                        if (c == asVectorMessage)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                // Any other XCPMessage type returns false even when that same instance is in the
                // list.
                return false;
            }
        }

        /// <summary>
        /// Extension method to retrieve the number of bytes for standard data types.  
        /// </summary>
        public static int GetNumberOfBytes(this DATATYPE datatype)
        {
            // UBYTE and SBYTE give 1 and UWORD and SWORD give 2; every other DATATYPE member takes
            // the default of 4.
            switch (datatype)
            {
                case DATATYPE.UBYTE:
                    {
                        return 1;
                    }
                case DATATYPE.SBYTE:
                    {
                        return 1;
                    }
                case DATATYPE.UWORD:
                    {
                        return 2;
                    }
                case DATATYPE.SWORD:
                    {
                        return 2;
                    }
                default:
                    {
                        return 4;
                    }
            }
        }

        /// <summary>
        /// Attempts to parse the input string as an IP address using <see cref="System.Net.IPAddress.TryParse(string, out System.Net.IPAddress)">IPAddress.TryParse</see>.  
        /// </summary>
        /// <param name="ipV4Address">The IP V4 address.</param>
        /// <param name="address">The parsed IP address as an object.</param>
        /// <returns>True if the address was successfully parsed.</returns>
        public static bool TryParseIPv4(string ipV4Address, out System.Net.IPAddress address)
        {
            // IPAddress.TryParse accepts IPv6 text too, so success alone does not mean the address
            // is IPv4.
            return System.Net.IPAddress.TryParse(ipV4Address, out address);
        }

        /// <summary>
        /// Attempts to parse a port string as an integer.  
        /// </summary>
        public static bool TryParsePort(string port, out int value)
        {
            // Because of short-circuit evaluation, value keeps the parsed number even when the
            // range check fails: "8080" gives true, while "0" and "70000" give false with value 0
            // and 70000.
            return int.TryParse(port, out value) && value >= MIN_PORT && value <= MAX_PORT;
        }

        /// <summary>
        /// Attempts to resolve the input host name to an IPv4 address.  
        /// </summary>
        public static bool TryResolveIPv4FromHostName(string hostName, out System.Net.IPAddress address)
        {
            try
            {
                // GetHostAddresses can throw for a null, malformed or unresolvable name; the catch
                // below turns that into a false result.
                System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(hostName);
                if (addresses != null && addresses.Length > 0)
                {
                    foreach (System.Net.IPAddress a in addresses)
                    {
                        // The first InterNetwork (IPv4) address in resolver order is taken, and
                        // IPv6 entries are skipped.
                        if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            address = a;
                            return true;
                        }
                    }
                }

                // Resolution worked but returned no IPv4 address, so the out value is null and the
                // result is false.
                address = null;
                return false;
            }
            catch (Exception x)
            {
                address = null;
                // The failure is logged through Trace with the host name and exception message,
                // and it is not rethrown, so callers only see false.
                System.Diagnostics.Trace.TraceError("Fatal Error - Failed to resolve IPv4 for host name \"{0}.\" {1}", hostName, x.Message);
                return false;
            }
        }
    }
}
