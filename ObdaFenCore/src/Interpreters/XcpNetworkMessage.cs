/*
 * Turns a raw XCP frame into a readable, multi-line description and a short message-type label.
 * ToString is the single entry point. It rejects empty frames, then picks a decoder by direction
 * and first byte. Received frames are treated as commands, and Transmitted frames as positive
 * responses, errors, events, service or DAQ packets. For a positive response (first byte 0xFF) the
 * layout is chosen by the command stored in mResponseToCommand, not by any byte the code reads.
 * Each case checks Length before calling a private helper, so the helpers index bytes without
 * bounds checks of their own. ToString also writes MessageType as a side effect, so that label
 * means something only after ToString has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using ObdaFen.Common.Enumerations;
using ObdaFen.Core.Network;
using ObdaFen.Core.XCP;

namespace ObdaFen.Core.Interpreters
{
    /// <summary>
    /// Represents a XCP network message.
    /// </summary>
    public class XcpNetworkMessage : NetworkMessage
    {
        #region Member Variables
        /// <summary>
        /// Command whose positive response this frame is taken to be. ToString reads it only when a
        /// Transmitted frame starts with 0xFF. Constructors without a command leave it at USER_CMD,
        /// which no response case handles, so such a frame decodes to NO_INTERPRETATION_POSSIBLE.
        /// </summary>
        private XCP_COMMANDS mResponseToCommand;
        #endregion

        #region Constants
        /// <summary>
        /// Text returned when a frame is empty, or when its first byte, direction or command is not
        /// handled. The other strings here are labels that ToString writes to MessageType.
        /// </summary>
        private static string NO_INTERPRETATION_POSSIBLE = "No Interpretation Possible";
        /// <summary>
        /// Label set by every constructor, so MessageType shows this until ToString classifies the
        /// frame.
        /// </summary>
        private static string UNDEFINED_MESSAGE_TYPE = "?????";
        /// <summary>
        /// Written for Transmitted frames whose first byte is 0xFD.
        /// </summary>
        private static string MESSAGE_TYPE_EVENT = "Event";
        /// <summary>
        /// Written for Transmitted frames whose first byte is 0xFC.
        /// </summary>
        private static string MESSAGE_TYPE_SERVICE = "Service";
        /// <summary>
        /// Written for Transmitted frames whose first byte is 0xFE. In the Received direction the
        /// same byte is labelled Disconnect instead.
        /// </summary>
        private static string MESSAGE_TYPE_ERROR = "Error";
        /// <summary>
        /// Written for any Transmitted frame whose first byte has no other case.
        /// </summary>
        private static string MESSAGE_TYPE_DAQ = "DAQ";
        /// <summary>
        /// The labels from here down are shared by both directions: the same label is written
        /// whether the frame is the command or its response.
        /// </summary>
        private static string MESSAGE_TYPE_CONNECT = "Connect";
        private static string MESSAGE_TYPE_DISCONNECT = "Disconnect";
        private static string MESSAGE_TYPE_GET_STATUS = "GetStatus";
        private static string MESSAGE_TYPE_SYNCH = "Synch";
        private static string MESSAGE_TYPE_GET_COMM_MODE_INFO = "GetCommunicationModeInfo";
        private static string MESSAGE_TYPE_GET_SEED = "GetSeed";
        private static string MESSAGE_TYPE_UNLOCK = "Unlock";
        private static string MESSAGE_TYPE_SET_MTA = "SetMTA";
        private static string MESSAGE_TYPE_PROGRAM_START = "ProgramStart";
        private static string MESSAGE_TYPE_PROGRAM_CLEAR = "ProgramClear";
        private static string MESSAGE_TYPE_PROGRAM = "Program";
        private static string MESSAGE_TYPE_PROGRAM_NEXT = "ProgramNext";
        private static string MESSAGE_TYPE_PROGRAM_RESET = "ProgramReset";
        private static string MESSAGE_TYPE_GET_PGM_PROCESSOR_INFO = "GetPgmProcessorInfo";
        private static string MESSAGE_TYPE_PROGRAM_PREPARE = "ProgramPrepare";
        private static string MESSAGE_TYPE_PROGRAM_FORMAT = "ProgramFormat";
        private static string MESSAGE_TYPE_PROGRAM_VERIFY = "ProgramVerify";
        private static string MESSAGE_TYPE_GET_SECTOR_INFO = "GetSectorInfo";
        private static string MESSAGE_TYPE_DOWNLOAD = "Download";
        private static string MESSAGE_TYPE_DOWNLOAD_NEXT = "DownloadNext";
        private static string MESSAGE_TYPE_GET_ID = "GetIdentification";
        private static string MESSAGE_TYPE_UPLOAD = "Upload";
        private static string MESSAGE_TYPE_SHORT_UPLOAD = "ShortUpload";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timestamp">Timestamp of when this message was received by the dispatcher</param>
        /// <param name="direction">The direction of the message.</param>
        /// <param name="data">The data within the message.</param>
        public XcpNetworkMessage(DateTime timestamp, NetworkMessageDirection direction, IEnumerable<byte> data)
            : base(data, timestamp, null, direction)
        {
            // USER_CMD serves as the no-command-known value, so a 0xFF response built through this
            // constructor gets no field-level decoding.
            mResponseToCommand = XCP_COMMANDS.USER_CMD;
            // Starts undefined; ToString later replaces it through the MessageType property.
            mMessageType = UNDEFINED_MESSAGE_TYPE;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timestamp">Timestamp of when this message was received by the dispatcher</param>
        /// <param name="direction">The direction of the message.</param>
        /// <param name="data">The data within the message.</param>
        /// <param name="identifier">The identifier for the event message.</param>
        public XcpNetworkMessage(DateTime timestamp, NetworkMessageDirection direction, IEnumerable<byte> data, int? identifier)
            : this(timestamp, direction, data)
        {
            // Runs after the chained constructor, so the response command stays USER_CMD and only
            // the identifier is added.
            mIdentifier = identifier;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timestamp">Timestamp of when this message was received by the dispatcher</param>
        /// <param name="direction">The direction of the message.</param>
        /// <param name="data">The data within the message.</param>
        /// <param name="responseToCommand">The command</param>
        public XcpNetworkMessage(DateTime timestamp, NetworkMessageDirection direction, IEnumerable<byte> data, XCP_COMMANDS responseToCommand)
            : base(data, timestamp, null, direction)
        {
            // The stored command selects the decoder when this frame is a Transmitted 0xFF
            // positive response.
            mResponseToCommand = responseToCommand;
            // Repeated here because this constructor calls base directly rather than chaining to
            // the first one.
            mMessageType = UNDEFINED_MESSAGE_TYPE;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timestamp">Timestamp of when this message was received by the dispatcher</param>
        /// <param name="direction">The direction of the message.</param>
        /// <param name="data">The data within the message.</param>
        /// <param name="responseToCommand">The command</param>
        /// <param name="identifier">The identifier for the event message.</param>
        public XcpNetworkMessage(DateTime timestamp, NetworkMessageDirection direction, IEnumerable<byte> data, XCP_COMMANDS responseToCommand, int? identifier)
            : this(timestamp, direction, data, responseToCommand)
        {
            // Chains to the command constructor first, so both the command and the identifier end
            // up set.
            mIdentifier = identifier;
        }
        #endregion

        #region To String
        #region Response To Interpretations
        /// <summary>
        /// Decodes a CONNECT positive response. ToString calls it only when Length is exactly 8, so
        /// indices 1 to 7 exist. Byte 1 holds resource flags, byte 2 the communication-mode flags,
        /// byte 3 the max CTO, bytes 4-5 the max DTO, and bytes 6 and 7 the protocol and transport
        /// versions.
        /// </summary>
        private string ConnectResponseToString()
        {
            // Byte 1 bits: 0x01 calibration/paging, 0x04 DAQ, 0x08 stimulation, 0x10 programming.
            // Bits 0x02, 0x20, 0x40 and 0x80 are not read.
            bool CalibrationPagingResume = ((this[1] & 0x01) != 0);
            bool Daq = ((this[1] & 0x04) != 0);
            bool Stimulation = ((this[1] & 0x08) != 0);
            bool Programming = ((this[1] & 0x10) != 0);
            // The top two bits of byte 2 are the optional and slave block-mode flags. Its low
            // three bits hold the byte order and the granularity.
            bool Optional = ((this[2] & 0x80) != 0);
            bool BlockMode = ((this[2] & 0x40) != 0);
            // Bit 0 of byte 2 chooses the byte order for the DTO field. Set means Motorola
            // (big-endian) and clear means Intel (little-endian), as the label in the output
            // shows.
            bool ByteOrder = ((this[2] & 0x01) != 0);
            // Granularity sits in bits 1-2 of byte 2 and is masked and shifted down, so it is
            // always 0 to 3. For example, byte 2 = 0x05 gives (0x05 & 0x06) >> 1 = 2, which is
            // cast straight to ADDRESS_GRANULARITY.
            ADDRESS_GRANULARITY addressGranularity = (ADDRESS_GRANULARITY)((this[2] & 0x06) >> 1);
            int CTO = this[3];
            int DTO;
            // DTO is the only multi-byte field here that honours the byte-order flag. With bytes
            // 4-5 = 0x01 0x00 it reads 256 in Motorola order and 1 in Intel order.
            if (ByteOrder)
            {
                DTO = (this[4] << 8) + this[5];
            }
            else
            {
                DTO = (this[5] << 8) + this[4];
            }
            // The protocol and transport versions are printed as plain decimal bytes.
            int Protocol = this[6];
            int Transport = this[7];
            // The flags print as True or False; the byte order is the only flag turned into a
            // name.
            return string.Format("Successful Connection\n" +
                    "\tCalibration-Paging = {0}\n" +
                    "\tDaq = {1}\n" +
                    "\tStimulation = {2}\n" +
                    "\tProgramming = {3}\n" +
                    "\tOptional = {4}\n" +
                    "\tSlave Block Mode = {5}\n" +
                    "\tByte Order = {6}\n" +
                    "\tAddress Granularity = {7}\n" +
                    "\tMax CTO = {8}\n" +
                    "\tMax DTO = {9}\n" +
                    "\tProtocol Version = {10}\n" +
                    "\tTransport Version = {11}",
                CalibrationPagingResume, Daq, Stimulation, Programming, Optional, BlockMode,
                (ByteOrder ? "Motorola" : "Intel"), addressGranularity, CTO, DTO, Protocol, Transport);
        }

        /// <summary>
        /// Decodes a GET_STATUS positive response, which ToString passes only at exactly 6 bytes.
        /// Byte 1 holds session status bits and byte 2 the protection status of each resource; byte
        /// 3 is not read.
        /// </summary>
        private string GetStatusResponseToString()
        {
            // Byte 1 bits 0x80, 0x40, 0x08, 0x04 and 0x01 map to resume, DAQ running, and the
            // clear-DAQ, store-DAQ and store-calibration requests. Bits 0x02, 0x10 and 0x20 are
            // not read.
            bool Resume = ((this[1] & 0x80) != 0);
            bool DaqRunning = ((this[1] & 0x40) != 0);
            bool ClearDaq = ((this[1] & 0x08) != 0);
            bool StoreDaq = ((this[1] & 0x04) != 0);
            bool StoreCal = ((this[1] & 0x01) != 0);
            // These use the same bit positions as the resource flags in the connect response, but
            // here a set bit is shown as the resource being protected.
            bool ResourceProgramming = ((this[2] & 0x10) != 0);
            bool ResourceStimulation = ((this[2] & 0x08) != 0);
            bool ResourceDaq = ((this[2] & 0x04) != 0);
            bool ResourceCalPaging = ((this[2] & 0x01) != 0);
            // Always read big-endian, unlike the DTO in the connect response: bytes 4-5 = 0x12
            // 0x34 give 0x1234 = 4660.
            int sessionConfigurationId = ((this[4] << 8) + this[5]);
            return string.Format("Current Status\n" +
                "\tResume = {0}\n" +
                "\tDaq Running = {1}\n" +
                "\tClear Daq Request = {2}\n" +
                "\tStore Daq Request = {3}\n" +
                "\tStore Calibration Request = {4}\n" +
                "\tProgramming Protected = {5}\n" +
                "\tStimulation Protected = {6}\n" +
                "\tDaq protected = {7}\n" +
                "\tCal/Paging Protected = {8}\n" +
                "\tSession Configuration Id = {9}", Resume, DaqRunning, ClearDaq, StoreDaq, StoreCal,
                ResourceProgramming, ResourceStimulation, ResourceDaq, ResourceCalPaging, sessionConfigurationId);
        }

        /// <summary>
        /// Decodes a GET_COMM_MODE_INFO response of exactly 8 bytes; bytes 1 and 3 are not read.
        /// </summary>
        private string GetCommunicationModeInfoResponseToString()
        {
            // Only bits 0x02 and 0x01 of byte 2 are read, for interleaved mode and master block
            // mode.
            bool interleavedModeAvailable = ((this[2] & 0x02) != 0);
            bool blockModeAvailable = ((this[2] & 0x01) != 0);
            // Max BS, min ST and queue size are single unsigned bytes printed in decimal, so each
            // ranges from 0 to 255.
            int maxBs = this[4];
            int minSt = this[5];
            int queueSize = this[6];
            // Byte 7 packs the version as two nibbles, so 0x13 prints as Version = 1.3.
            int version = (this[7] & 0xF0) >> 4;
            int subVersion = (this[7] & 0x0F);
            return string.Format("Communication Mode Information\n" +
                "\tInterleaved Mode = {0}\n" +
                "\tMaster Block Mode = {1}\n" +
                "\tMax BS = {2}\n" +
                "\tMin ST = {3}\n" +
                "\tQueue Size = {4}\n" +
                "\tVersion = {5}.{6}", interleavedModeAvailable, blockModeAvailable,
              maxBs, minSt, queueSize, version, subVersion);
        }

        /// <summary>
        /// Decodes a GET_SEED response. ToString guarantees at least 3 bytes, so at least one seed
        /// byte is printed.
        /// </summary>
        private string GetSeedResponseToString()
        {
            // Byte 1 is shown as reported. It does not limit the loop, which prints every byte
            // from index 2 to the end of the frame.
            int seedLength = this[1];
            StringBuilder seedString = new StringBuilder(string.Format("Get Seed\n" +
                "\tSeed Length = {0} bytes\n" +
                "\tSeed = ", seedLength));
            for (int index = 2; index < Length; index++)
            {
                // Each byte becomes 0xNN followed by a space, so bytes 0x12 0x34 give '0x12 0x34
                // '.
                seedString.AppendFormat("0x{0:X2} ", this[index]);
            }
            // TrimEnd drops the trailing space left by the last byte, giving '0x12 0x34'.
            return seedString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Decodes an UNLOCK response of exactly 2 bytes. Byte 1 uses the same resource bits as
        /// byte 2 of the GET_STATUS response.
        /// </summary>
        private string GetUnlockResponseToString()
        {
            bool ResourceProgramming = ((this[1] & 0x10) != 0);
            bool ResourceStimulation = ((this[1] & 0x08) != 0);
            bool ResourceDaq = ((this[1] & 0x04) != 0);
            bool ResourceCalPaging = ((this[1] & 0x01) != 0);
            return string.Format("Unlock\n" +
                "\tProgramming Protected = {0}\n" +
                "\tStimulation Protected = {1}\n" +
                "\tDaq protected = {2}\n" +
                "\tCal/Paging Protected = {3}",
            ResourceProgramming, ResourceStimulation, ResourceDaq, ResourceCalPaging);
        }
        #endregion

        #region Command/Response Interpretations
        /// <summary>
        /// Decodes an UNLOCK command of at least 3 bytes. Byte 1 is the key length still to be
        /// sent, and every byte from index 2 onward is printed as the part of the key carried in
        /// this frame.
        /// </summary>
        private string GetUnlockCommandToString()
        {
            int keyLength = this[1];
            StringBuilder keyString = new StringBuilder(string.Format("Unlock Request\n" +
                "\tKey Length (remaining) = {0} bytes\n" +
                "\tKey = ", keyLength));
            for (int index = 2; index < Length; index++)
            {
                keyString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return keyString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Decodes a SET_MTA command, which ToString passes only at exactly 8 bytes. Byte 3 is the
        /// address extension and bytes 4-7 the big-endian address; bytes 1-2 are not read.
        /// </summary>
        private string GetSetMemoryTransferAddressCommandToString()
        {
            // For example, bytes 0x80 0x00 0x10 0x00 give 0x80001000. Because the top byte shifts
            // into the sign bit, the int is negative, but hex formatting prints its 32-bit
            // pattern, so the output still reads 80001000.
            int address = ((this[4] << 24) + (this[5] << 16) + (this[6] << 8) + this[7]);
            return string.Format("Set Memory Transfer Address\n" +
                "\tAddress Extension = 0x{0:X2}\n" +
                "\tAddress = 0x{1:X2}", this[3], address);
        }

        /// <summary>
        /// Decodes a PROGRAM_CLEAR command of exactly 8 bytes. Byte 1 chooses the access mode (0 is
        /// absolute, any other value functional), and bytes 4-7 hold a big-endian range printed as
        /// eight hex digits.
        /// </summary>
        private string GetProgramClearCommandToString()
        {
            // For example, bytes 0x00 0x01 0x00 0x00 give a range of 0x00010000.
            int range = ((this[4] << 24) + (this[5] << 16) + (this[6] << 8) + this[7]);
            return string.Format("Program Clear Request\n" +
                "\tMode = {0}\n" +
                "\tRange = 0x{1:X8} bytes",
                (this[1] == 0 ? "Absolute Access" : "Functional Access"), range);
        }

        /// <summary>
        /// Decodes a PROGRAM_START response of exactly 7 bytes; byte 1 is not read. Bit 0x40 of
        /// byte 2 is the slave block-mode flag and bits 0x02 and 0x01 the interleaved and master
        /// block-mode flags. These are followed by max CTO, max BS, min ST and queue size in bytes
        /// 3 to 6.
        /// </summary>
        private string GetProgramStartResponseToString()
        {
            bool BlockMode = ((this[2] & 0x40) != 0);
            bool InterleavedMode = ((this[2] & 0x02) != 0);
            bool BlockModeProgrammer = ((this[2] & 0x01) != 0);
            int CTO = this[3];
            int blockQueueElements = this[4];
            int communicationMinimum = this[5];
            int programmingQueueSize = this[6];
            return string.Format("Program Start\n" +
                "\tSlave Block Mode = {0}\n" +
                "\tInterleaved Mode = {1}\n" +
                "\tMaster Block Mode = {2}\n" +
                "\tMax CTO = {3}\n" +
                "\tMax BS = {4}\n" +
                "\tMin ST = {5}\n" +
                "\tQueue Size = {6}",
                BlockMode, InterleavedMode, BlockModeProgrammer, CTO, blockQueueElements, communicationMinimum, programmingQueueSize);
        }

        /// <summary>
        /// Decodes a PROGRAM command of at least 3 bytes. Byte 1 is the remaining data count, and
        /// every later byte is printed as data whatever the count says.
        /// </summary>
        private string GetProgramCommandToString()
        {
            int keyLength = this[1];
            StringBuilder dataString = new StringBuilder(string.Format("Program Request\n" +
                "\tData (remaining) = {0} bytes\n" +
                "\tData = ", keyLength));
            for (int index = 2; index < Length; index++)
            {
                dataString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return dataString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Same layout as PROGRAM, but ToString allows 2 bytes. In that case the data list is empty
        /// and TrimEnd also removes the space after 'Data ='.
        /// </summary>
        private string GetProgramNextCommandToString()
        {
            int numberOfDataElements = this[1];
            StringBuilder dataString = new StringBuilder(string.Format("Program Next Request\n" +
                "\tData (remaining) = {0} bytes\n" +
                "\tData = ", numberOfDataElements));
            for (int index = 2; index < Length; index++)
            {
                dataString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return dataString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Decodes a GET_PGM_PROCESSOR_INFO response of exactly 3 bytes. Byte 1 holds eight
        /// capability bits, highest bit first in the output, and byte 2 the max sector count.
        /// </summary>
        private string GetProgrammingProcessorInfoResponseToString()
        {
            bool NonSequentialProgrammingRequired = ((this[1] & 0x80) != 0);
            bool NonSequentialProgrammingAvailable = ((this[1] & 0x40) != 0);
            bool EncryptionRequired = ((this[1] & 0x20) != 0);
            bool EncryptionAvailable = ((this[1] & 0x10) != 0);
            bool CompressionRequired = ((this[1] & 0x08) != 0);
            bool CompressionAvailable = ((this[1] & 0x04) != 0);
            bool FunctionalMode = ((this[1] & 0x02) != 0);
            bool AbsoluteMode = ((this[1] & 0x01) != 0);
            // Max sectors is a single byte, so it ranges from 0 to 255.
            int maxSectors = this[2];
            return string.Format("Programming Processor Information\n" +
                "\tNon-Sequential Programming Required = {0}\n" +
                "\tNon-Sequential Programming Supported = {1}\n" +
                "\tEncryption Required = {2}\n" +
                "\tEncryption Supported = {3}\n" +
                "\tCompression Required = {4}\n" +
                "\tCompression Supported = {5}\n" +
                "\tFunctional Mode = {6}\n" +
                "\tAbsolute Mode = {7}\n" +
                "\tMax Sectors = {8}",
                NonSequentialProgrammingRequired, NonSequentialProgrammingAvailable,
                EncryptionRequired, EncryptionAvailable,
                CompressionRequired, CompressionAvailable,
                FunctionalMode, AbsoluteMode,
                maxSectors);
        }

        /// <summary>
        /// Decodes a PROGRAM_FORMAT command of at least 5 bytes. Each of bytes 1-4 is shown as a
        /// label plus its raw value in two hex digits without a 0x prefix. Only zero, and for the
        /// access method also 1, gets a specific label; any other value falls into the compressed,
        /// encrypted or user-defined wording.
        /// </summary>
        private string GetProgramFormatCommandToString()
        {
            return string.Format("Program Format Request\n" +
                "\tCompression Method = {0} ({1:X2})\n" +
                "\tEncryption Method = {2} ({3:X2})\n" +
                "\tProgramming Method = {4} ({5:X2})\n" +
                "\tAccess Method = {6} ({7:X2})",
                (this[1] == 0 ? "Data Uncompressed" : "Data Compressed"), this[1],
                (this[2] == 0 ? "Data Not Encrypted" : "Data Encrypted"), this[2],
                (this[3] == 0 ? "Sequential Programming" : "User-Defined"), this[3],
                (this[4] == 0 ? "Sequential Programming" : (this[4] == 1 ? "Functional" : "User-Defined")), this[4]);
        }

        /// <summary>
        /// Decodes a PROGRAM_VERIFY command of exactly 8 bytes: byte 1 chooses the mode, bytes 2-3
        /// a big-endian type and bytes 4-7 a big-endian value.
        /// </summary>
        private string GetProgramVerifyCommandToString()
        {
            // For example, bytes 0x00 0x04 give type 4, the complete-content case.
            int verificationType = (this[2] << 8) | this[3];
            string verificationTypeString;
            // Only the single values 1, 2 and 4 are named. Any other value, including a
            // combination such as 0x0003, prints as 'User-Defined (0x0003)'.
            switch (verificationType)
            {
                case 0x0001:
                    verificationTypeString = "Calibration Areas of Flash";
                    break;
                case 0x0002:
                    verificationTypeString = "Code Areas of Flash";
                    break;
                case 0x0004:
                    verificationTypeString = "Complete Flash Content";
                    break;
                default:
                    verificationTypeString = string.Format("User-Defined (0x{0:X4})", verificationType);
                    break;
            }
            // A top byte of 0x80 or more makes this int negative, but X8 prints its raw 32-bit
            // pattern, so 0xFFFFFFFF still shows as FFFFFFFF.
            int verificationValue = ((this[4] << 24) + (this[5] << 16) + (this[6] << 8) + this[7]);
            return string.Format("Program Verify\n" +
                "\tVerification Mode = {0}\n" +
                "\tVerification Type = {1}\n" +
                "\tVerification Value = 0x{2:X8}",
                (this[1] == 0 ? "Request start of internal routine" : "Sending verification value"),
                verificationTypeString, verificationValue);
        }

        /// <summary>
        /// Decodes a GET_SECTOR_INFO response of exactly 8 bytes. Whether bytes 4-7 hold a start
        /// address or a length depends on the mode of the earlier request, which this decoder does
        /// not see, so the label names both.
        /// </summary>
        private string GetSectorInformationResponseToString()
        {
            int clearSequenceNumber = this[1];
            int programSequenceNumber = this[2];
            // A zero in byte 3 means sequential programming. Any other value is shown in hex, so
            // 0x05 becomes 'User-Defined (0x05)'.
            string programmingMethod = this[3] == 0 ? "Sequential Programming" : string.Format("User-Defined (0x{0:X2})", this[3]);
            // Joins the bytes with OR instead of addition; the shifted bytes never overlap, so the
            // result is the same.
            int addressOrLength = (this[4] << 24) | (this[5] << 16) | (this[6] << 8) | this[7];
            return string.Format("Get Sector Information\n" +
                "\tClear Sequence # = {0}\n" +
                "\tProgram Sequence # = {1}\n" +
                "\tProgramming Method = {2}\n" +
                "\tAddress/Length = 0x{3:X8}",
                clearSequenceNumber, programSequenceNumber, programmingMethod, addressOrLength);
        }

        /// <summary>
        /// Decodes a DOWNLOAD command of at least 3 bytes. Byte 1 is the element count, and all
        /// later bytes are printed whatever byte 1 says.
        /// </summary>
        private string GetDownloadCommandToString()
        {
            StringBuilder dataString = new StringBuilder(string.Format("Download\n" +
                "\tData Elements = {0} bytes\n" +
                "\tData = ", this[1]));
            for (int index = 2; index < Length; index++)
            {
                dataString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return dataString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Same layout as DOWNLOAD, with byte 1 labelled as the count still remaining.
        /// </summary>
        private string GetDownloadNextCommandToString()
        {
            StringBuilder dataString = new StringBuilder(string.Format("Download Next\n" +
                "\tData Elements (remaining) = {0} bytes\n" +
                "\tData = ", this[1]));
            for (int index = 2; index < Length; index++)
            {
                dataString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return dataString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Decodes a GET_ID command of at least 2 bytes. Byte 1 is the requested identification
        /// type; values 0 to 4 are named and any other is shown in hex.
        /// </summary>
        private string GetIdentificationCommandToString()
        {
            string type;
            switch (this[1])
            {
                case 0:
                    type = "ASCII Text";
                    break;
                case 1:
                    type = "ASAM-MC2 filename without path and extension";
                    break;
                case 2:
                    type = "ASAM-MC2 filename with path and extension";
                    break;
                case 3:
                    type = "URL where ASAM-MC2 can be found";
                    break;
                case 4:
                    type = "ASAM-MC2 file to upload";
                    break;
                default:
                    type = string.Format("User-Defined (0x:{0:X2})", this[1]);
                    break;
            }
            return string.Format("Get Identification Request\n" +
                "\tType = {0}",
                type);
        }

        /// <summary>
        /// Decodes a GET_ID response of at least 8 bytes: byte 1 is the mode and bytes 4-7 the
        /// big-endian length of the identification.
        /// </summary>
        private string GetIdentificationResponseToString()
        {
            string mode = (this[1] == 0 ? "Slave set MTA to identification data" : "Identification Included in payload");
            int length = ((this[4] << 24) | (this[5] << 16) | (this[6] << 8) | this[7]);
            // Mode 0 means the data is reached through the MTA, so only the length is shown. Any
            // other mode prints the bytes from index 8 onward as the identification itself.
            if (this[1] == 0)
            {
                return string.Format("Get Identification\n" +
                    "\tMode = Slave set MTA to identification data\n" +
                    "\tLength Of Identification = {0} bytes",
                    length);
            }
            else
            {
                StringBuilder dataString = new StringBuilder(string.Format("Get Identification\n" +
                    "\tMode = Identification Included in payload\n" +
                    "\tLength Of Identification = {0} bytes\n" +
                    "\tData = ", length));
                // Payload bytes start after the 8-byte header, so a frame of exactly 8 bytes
                // prints an empty list.
                for (int index = 8; index < Length; index++)
                {
                    dataString.AppendFormat("0x{0:X2} ", this[index]);
                }
                return dataString.ToString().TrimEnd(' ');
            }
        }

        /// <summary>
        /// Prints every byte after the 0xFF header as data. ToString uses it for both UPLOAD and
        /// SHORT_UPLOAD responses and requires at least 2 bytes.
        /// </summary>
        private string GetUploadResponseToString()
        {
            StringBuilder dataString = new StringBuilder("Upload\n" +
                "\tData = ");
            // Starts at index 1 because byte 0 is the 0xFF header, so 0x11 0x22 after it prints
            // '0x11 0x22'.
            for (int index = 1; index < Length; index++)
            {
                dataString.AppendFormat("0x{0:X2} ", this[index]);
            }
            return dataString.ToString().TrimEnd(' ');
        }

        /// <summary>
        /// Decodes a SHORT_UPLOAD command of exactly 8 bytes. Byte 1 is the element count, byte 3
        /// the address extension and bytes 4-7 the big-endian address; byte 2 is not read.
        /// </summary>
        private string GetShortUploadCommandToString()
        {
            int address = ((this[4] << 24) + (this[5] << 16) + (this[6] << 8) + this[7]);
            return string.Format("Short Upload\n" +
                "\tData Elements = {0} bytes\n" +
                "\tAddress Extension = 0x{1:X2}\n" +
                "\tAddress = 0x{2:X2}", this[1], this[3], address);
        }
        #endregion

        /// <summary>
        /// Used to return a string representation of a NetworkMessage object.
        /// </summary>
        /// <returns>Returns a string representation of a NetworkMessage.</returns>
        public override string ToString()
        {
            // An empty frame has no first byte to switch on, so it is rejected before any
            // indexing, and MessageType is left unchanged.
            if (Length <= 0)
            {
                return NO_INTERPRETATION_POSSIBLE;
            }

            // Logs the first byte in decimal on every call, before any decoding.
            Trace.TraceInformation(this[0].ToString());

            #region Command Parsing
            // Received frames are decoded as commands keyed on their first byte. Each case sets
            // MessageType first, so the label is updated even when the length check then fails.
            if (Direction == NetworkMessageDirection.Received)
            {
                switch (this[0])
                {
                    // CONNECT: byte 1 is the mode, 0 for normal and 1 for user-defined. Any other
                    // value still sets the label but returns the invalid-mode text.
                    case 0xFF:
                        MessageType = MESSAGE_TYPE_CONNECT;
                        // Length must reach index 1, the mode byte, before the inner switch reads
                        // it.
                        if (Length < 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        switch (this[1])
                        {
                            case 0x00: return "Mode = Normal";
                            case 0x01: return "Mode = User-Defined";
                            default: return "No Interpretation Possible - Invalid Mode";
                        }
                    case 0xFE:
                        MessageType = MESSAGE_TYPE_DISCONNECT;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Disconnect Request";
                    case 0xFD:
                        MessageType = MESSAGE_TYPE_GET_STATUS;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Get Status Request";
                    case 0xFC:
                        MessageType = MESSAGE_TYPE_SYNCH;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Synch Request";
                    case 0xFB:
                        MessageType = MESSAGE_TYPE_GET_COMM_MODE_INFO;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Get Communication Mode Information";
                    case 0xF8:
                        // Received 0xF8 is the seed request; the seed itself is decoded in the
                        // Transmitted direction by GetSeedResponseToString.
                        MessageType = MESSAGE_TYPE_GET_SEED;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        // Byte 1 chooses the first or the remaining part of the seed; byte 2 is
                        // the resource, printed as two hex digits.
                        return string.Format("Get Seed Request\n" +
                            "\tRequest = {0}\n" +
                            "\tResource = {1:X2}",
                            (this[1] == 0 ? "First Part of Seed" : "Remaining part of seed"), this[2]);
                    case 0xF7:
                        MessageType = MESSAGE_TYPE_UNLOCK;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetUnlockCommandToString();
                    case 0xF6:
                        MessageType = MESSAGE_TYPE_SET_MTA;
                        // SET_MTA needs exactly 8 bytes, because its helper reads up to index 7.
                        if (Length != 8)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetSetMemoryTransferAddressCommandToString();
                    // The programming commands below follow the same pattern as the rest: label,
                    // length check, then decode.
                    case 0xD2:
                        MessageType = MESSAGE_TYPE_PROGRAM_START;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Program Start Request";
                    case 0xD1:
                        MessageType = MESSAGE_TYPE_PROGRAM_CLEAR;
                        if (Length != 8)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetProgramClearCommandToString();
                    case 0xD0:
                        MessageType = MESSAGE_TYPE_PROGRAM;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetProgramCommandToString();
                    // PROGRAM_NEXT accepts frames from 2 bytes, one fewer than PROGRAM, so its
                    // helper may print no data.
                    case 0xCA:
                        MessageType = MESSAGE_TYPE_PROGRAM_NEXT;
                        if (Length < 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetProgramNextCommandToString();
                    case 0xCF:
                        MessageType = MESSAGE_TYPE_PROGRAM_RESET;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Program Reset Request";
                    case 0xCE:
                        MessageType = MESSAGE_TYPE_GET_PGM_PROCESSOR_INFO;
                        if (Length < 1)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return "Get Programming Processor Information";
                    case 0xCC:
                        MessageType = MESSAGE_TYPE_PROGRAM_PREPARE;
                        if (Length < 4)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        // Code size is the big-endian 16-bit value in bytes 2-3, so 0x01 0x00
                        // gives 256 bytes; byte 1 is not read.
                        return string.Format("Program Prepare Request\n" +
                            "\tCode Size = {0} Bytes",
                            ((this[2] << 8) + this[3]));
                    case 0xCB:
                        MessageType = MESSAGE_TYPE_PROGRAM_FORMAT;
                        if (Length < 5)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetProgramFormatCommandToString();
                    // PROGRAM_VERIFY needs exactly 8 bytes to hold the mode, the type and the
                    // 32-bit value.
                    case 0xC8:
                        MessageType = MESSAGE_TYPE_PROGRAM_VERIFY;
                        if (Length != 8)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetProgramVerifyCommandToString();
                    case 0xCD:
                        MessageType = MESSAGE_TYPE_GET_SECTOR_INFO;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        // Byte 1 chooses whether the start address or the length is requested;
                        // byte 2 is the sector number, printed in decimal.
                        return string.Format("Get Sector Information Request\n" +
                            "\tMode = {0}\n" +
                            "\tSector # = {1}",
                            (this[1] == 0 ? "Get start address of sector" : "Get length of sector"),
                                this[2]);
                    // DOWNLOAD and DOWNLOAD_NEXT both need at least one data byte after the count.
                    case 0xF0:
                        MessageType = MESSAGE_TYPE_DOWNLOAD;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetDownloadCommandToString();
                    case 0xEF:
                        MessageType = MESSAGE_TYPE_DOWNLOAD_NEXT;
                        if (Length < 3)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetDownloadNextCommandToString();
                    // GET_ID needs only the type byte at index 1.
                    case 0xFA:
                        MessageType = MESSAGE_TYPE_GET_ID;
                        if (Length < 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetIdentificationCommandToString();
                    case 0xF5:
                        MessageType = MESSAGE_TYPE_UPLOAD;
                        if (Length < 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        // Only the requested count in byte 1 is shown; the data itself arrives in
                        // the response.
                        return string.Format("Upload Request\n" +
                            "\tData Elements = {0} bytes",
                            this[1]);
                    case 0xF4:
                        MessageType = MESSAGE_TYPE_SHORT_UPLOAD;
                        if (Length != 8)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        return GetShortUploadCommandToString();
                    // An unknown command byte leaves MessageType unchanged and returns the generic
                    // text.
                    default: 
                        return NO_INTERPRETATION_POSSIBLE;
                }
            }
            #endregion

            #region Response Parsing
            else if (Direction == NetworkMessageDirection.Transmitted)
            {
                // Transmitted frames are decoded as slave packets keyed on their first byte: 0xFF
                // is a positive response, 0xFE an error, 0xFD an event, 0xFC a service packet, and
                // anything else DAQ. The same byte values mean commands in the other direction, so
                // the direction check must come first.
                switch (this[0])
                {
                    case 0xFF:
                        // The bytes of a positive response are not read to find its command. The
                        // command given to the constructor picks both the expected length and the
                        // decoder.
                        switch (mResponseToCommand)
                        {
                            case XCP.XCP_COMMANDS.CONNECT:
                                MessageType = MESSAGE_TYPE_CONNECT;
                                if (Length != 8)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return ConnectResponseToString();
                            case XCP.XCP_COMMANDS.DISCONNECT:
                                MessageType = MESSAGE_TYPE_DISCONNECT;
                                // Responses with no payload beyond the 0xFF byte must be exactly 1
                                // byte long; any extra byte makes the frame undecodable.
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Disconnection";
                            case XCP.XCP_COMMANDS.GET_STATUS:
                                MessageType = MESSAGE_TYPE_GET_STATUS;
                                // The GET_STATUS response is fixed at 6 bytes, ending with the
                                // 16-bit session configuration id in bytes 4-5.
                                if (Length != 6)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetStatusResponseToString();
                            case XCP.XCP_COMMANDS.GET_COMM_MODE_INFO:
                                MessageType = MESSAGE_TYPE_GET_COMM_MODE_INFO;
                                if (Length != 8)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetCommunicationModeInfoResponseToString();
                            case XCP.XCP_COMMANDS.GET_SEED:
                                MessageType = MESSAGE_TYPE_GET_SEED;
                                // GET_SEED needs at least one seed byte after the header and the
                                // length byte, and has no upper bound.
                                if (Length < 3)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetSeedResponseToString();
                            case XCP.XCP_COMMANDS.UNLOCK:
                                MessageType = MESSAGE_TYPE_UNLOCK;
                                if (Length != 2)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetUnlockResponseToString();
                            case XCP.XCP_COMMANDS.SET_MTA:
                                MessageType = MESSAGE_TYPE_SET_MTA;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Set Memory Transfer Address";
                            case XCP.XCP_COMMANDS.PROGRAM_START:
                                MessageType = MESSAGE_TYPE_PROGRAM_START;
                                // The PROGRAM_START response is fixed at 7 bytes, ending with the
                                // queue size at index 6.
                                if (Length != 7)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetProgramStartResponseToString();
                            case XCP.XCP_COMMANDS.PROGRAM_CLEAR:
                                MessageType = MESSAGE_TYPE_PROGRAM_CLEAR;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Clear";
                            case XCP.XCP_COMMANDS.PROGRAM:
                                MessageType = MESSAGE_TYPE_PROGRAM;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program";
                            case XCP.XCP_COMMANDS.PROGRAM_NEXT:
                                MessageType = MESSAGE_TYPE_PROGRAM_NEXT;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Next";
                            case XCP.XCP_COMMANDS.PROGRAM_RESET:
                                MessageType = MESSAGE_TYPE_PROGRAM_RESET;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Reset";
                            case XCP.XCP_COMMANDS.GET_PGM_PROCESSOR_INFO:
                                MessageType = MESSAGE_TYPE_GET_PGM_PROCESSOR_INFO;
                                // Three bytes: the header, the capability bits and the max sector
                                // count.
                                if (Length != 3)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetProgrammingProcessorInfoResponseToString();
                            case XCP.XCP_COMMANDS.PROGRAM_PREPARE:
                                MessageType = MESSAGE_TYPE_PROGRAM_PREPARE;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Prepare";
                            case XCP.XCP_COMMANDS.PROGRAM_FORMAT:
                                MessageType = MESSAGE_TYPE_PROGRAM_FORMAT;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Format";
                            case XCP.XCP_COMMANDS.PROGRAM_VERIFY:
                                MessageType = MESSAGE_TYPE_PROGRAM_VERIFY;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Program Verify";
                            case XCP.XCP_COMMANDS.GET_SECTOR_INFO:
                                MessageType = MESSAGE_TYPE_GET_SECTOR_INFO;
                                if (Length != 8)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetSectorInformationResponseToString();
                            case XCP.XCP_COMMANDS.DOWNLOAD:
                                MessageType = MESSAGE_TYPE_DOWNLOAD;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Download";
                            case XCP.XCP_COMMANDS.DOWNLOAD_NEXT:
                                MessageType = MESSAGE_TYPE_DOWNLOAD_NEXT;
                                if (Length != 1)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return "Successful Download";
                            case XCP.XCP_COMMANDS.GET_ID:
                                MessageType = MESSAGE_TYPE_GET_ID;
                                // GET_ID needs the full 8-byte header; bytes beyond it are printed
                                // only when byte 1 is non-zero.
                                if (Length < 8)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetIdentificationResponseToString();
                            case XCP.XCP_COMMANDS.UPLOAD:
                                MessageType = MESSAGE_TYPE_UPLOAD;
                                if (Length < 2)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetUploadResponseToString();
                            // SHORT_UPLOAD responses share the UPLOAD decoder, since both are read
                            // as raw data after the 0xFF byte.
                            case XCP.XCP_COMMANDS.SHORT_UPLOAD:
                                MessageType = MESSAGE_TYPE_SHORT_UPLOAD;
                                if (Length < 2)
                                {
                                    return "No Interpretation Possible - Invalid Length";
                                }
                                return GetUploadResponseToString();
                            // Reached for USER_CMD and any other command without a case;
                            // MessageType is not changed.
                            default: 
                                return NO_INTERPRETATION_POSSIBLE;
                        }
                    // Error packet: it must be exactly 2 bytes, and byte 1 is the error code
                    // mapped to a fixed text. The label is set to Error before the length check.
                    case 0xFE:
                        MessageType = MESSAGE_TYPE_ERROR;
                        if (Length != 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        // Codes outside the listed set, such as 0x13 or 0x2B, return the
                        // unknown-error text while the label stays Error.
                        switch (this[1])
                        {
                            case 0x00: return "Command Synch - command processor synchronization";
                            case 0x10: return "Command Busy - Command was not executed";
                            case 0x11: return "Daq Active - Command rejected because DAQ is running";
                            case 0x12: return "Programming Active - Command rejected because programming is running";
                            case 0x20: return "Command Unknown - Unknown command or not implemented optional command";
                            case 0x21: return "Command Syntax - Command syntax invalid";
                            case 0x22: return "Out Of Range - Command syntax valid but command parameter(s) are out of range";
                            case 0x23: return "Write Protected - The memory location is write protected";
                            case 0x24: return "Access Denied - The memory location is not accessible";
                            case 0x25: return "Access Locked - The memory location is not accessible";
                            case 0x26: return "Page Not Valid - Selected page not available";
                            case 0x27: return "Mode Not Valid - Selected page mode is not available";
                            case 0x28: return "Segment Not Valid - Selected segment is not valid";
                            case 0x29: return "Sequence - Sequence error";
                            case 0x2A: return "DAQ Config - DAQ configuration is not valid";
                            case 0x30: return "Memory Overflow - Memory overflow error";
                            case 0x31: return "Generic - Generic error";
                            case 0x32: return "Verify - The slave internal program verify routine detects an error";
                            default: return "No Interpretation Possible - Unknown Error Code";
                        }
                    // Event packet: byte 1 is the event code. Only three codes are known, and
                    // bytes after index 1 are mentioned in the text but not decoded.
                    case 0xFD:
                        MessageType = MESSAGE_TYPE_EVENT;
                        if (Length < 2)
                        {
                            return "No Interpretation Possible - Invalid Length";
                        }
                        switch (this[1])
                        {
                            case 0x00:
                                // Length is at least 2 here, so anything above 2 means optional
                                // event data follows the code.
                                if (Length > 2)
                                {
                                    return "Resume Mode - Slave starting in resume mode (no interpretation possible for optional data)";
                                }
                                else
                                {
                                    return "Resume Mode - Slave starting in resume mode";
                                }
                            case 0x05:
                                if (Length > 2)
                                {
                                    return "Command Pending - Slave requesting to restart time-out (no interpretation possible for optional data)";
                                }
                                else
                                {
                                    return "Command Pending - Slave requesting to restart time-out";
                                }
                            case 0x06:
                                if (Length > 2)
                                {
                                    return "Daq Overload - Daq processor overload (no interpretation possible for optional data)";
                                }
                                else
                                {
                                    return "Daq Overload - Daq processor overload";
                                }
                            default: 
                                return "No Interpretation Possible - Invalid Event";
                        }
                    // Service packets get only a label, with no length check, since nothing past
                    // the first byte is read.
                    case 0xFC:
                        MessageType = MESSAGE_TYPE_SERVICE;
                        return "Service Message - No Interpretation";
                    // Any other first byte in this direction is treated as a DAQ packet without
                    // further decoding.
                    default:
                        MessageType = MESSAGE_TYPE_DAQ;
                        return "Daq Message";
                }
            }
            #endregion
            // Reached only for a direction other than Received or Transmitted; MessageType is left
            // as it was.
            return NO_INTERPRETATION_POSSIBLE;
        }
      #endregion
    }
}
