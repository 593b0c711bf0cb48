using ObdaFen.Protocols.Xcp;
namespace ObdaFen.Core.XCP.CAN
{
    using Interfaces;
    using System;
    using System.Linq;

    /// <summary>
    /// Contains helper methods that can be used to interact with an XCP on CAN Slave device
    /// </summary>
    public abstract class XCPOnCANHelper
    {
        #region Constants

        /// <summary>
        /// The DAQ timestamp granularity is 1 ns
        /// </summary>
        public const int DAQ_NANOSECOND_TIME_UNIT = 0;

        /// <summary>
        /// The DAQ timestamp granularity is 1 us
        /// </summary>
        public const int DAQ_MICROSECOND_TIME_UNIT = 3;

        /// <summary>
        /// The DAQ timestamp granularity is 1 ms
        /// </summary>
        public const int DAQ_MILLISECOND_TIME_UNIT = 6;

        /// <summary>
        /// The DAQ timestamp granularity is 1 s
        /// </summary>
        public const int DAQ_SECOND_TIME_UNIT = 9;

        #endregion


        #region Command

        /// <summary>
        /// Gets the pay load for a connect command
        /// </summary>
        /// <param name="mode">The connection mode (normal connection or connection in after run-recover state)</param>
        /// <returns>The pay load for a connect command</returns>
        public static byte[] GetConnectMessage(XCP_CONNECTION_MODE mode)
        {
            // Byte 1 carries the connection mode unchanged.
            return new byte[] { 0xFF, (byte)mode };
        }

        /// <summary>
        /// Gets the pay load for a disconnect command
        /// </summary>
        /// <returns>The pay load for a disconnect command</returns>
        public static byte[] GetDisconnectMessage()
        {
            return new byte[] { 0xFE };
        }

        /// <summary>
        /// Gets the pay load for a synch command
        /// </summary>
        /// <returns>The pay load for a synch command</returns>
        public static byte[] GetSynchMessage()
        {
            return new byte[] { 0xFC };
        }

        /// <summary>
        /// Gets the pay load for a get status command
        /// </summary>
        /// <returns>The pay load for a get status command</returns>
        public static byte[] GetStatusMessage()
        {
            return new byte[] { 0xFD };
        }

        /// <summary>
        /// Gets the pay load for a get comm mode info command
        /// </summary>
        /// <returns>The pay load for a get comm mode info command</returns>
        public static byte[] GetCommModeInfoMessage()
        {
            return new byte[] { 0xFB };
        }

        /// <summary>
        /// Gets the pay load for a get daq clock command
        /// </summary>
        /// <returns>The pay load for a get daq clock command</returns>
        public static byte[] GetDAQClockMessage()
        {
            return new byte[] { 0xDC };
        }

        /// <summary>
        /// Gets the pay load for a get seed command
        /// </summary>
        /// <param name="mode">Determines whether the first or remaining bytes of seed should be get</param>
        /// <param name="privilage">The privilage of the seed</param>
        /// <returns>The pay load for a get seed command</returns>
        public static byte[] GetSeedMessage(SeedMode mode, XCPSecurityPrivilege privilage)
        {
            // Byte 1 selects the first or the remaining seed part, and byte 2 selects the resource
            // whose seed is requested.
            return new byte[] { 0xF8, (byte)mode, (byte)privilage };
        }


        /// <summary>
        /// Gets the pay load for an unlock command
        /// </summary>
        /// <param name="remainingBytes">The number of key bytes to be sent</param>
        /// <param name="key">The unlock key</param>
        /// <param name="maxCTO">The slave device's max command transfer object</param>
        /// <returns>The pay load for an unlock command</returns>
        public static byte[] GetUnlockMessage(ref int remainingBytes, byte[] key, int maxCTO = 8)
        {
            // Key bytes go out in chunks of at most maxCTO - 2, because the command code and the
            // remaining-count byte take the first two bytes of each frame. For example, a 10 byte
            // key with maxCTO 8 goes out as 6 bytes, then 4 bytes.
            var keySizeInMessage = Math.Min(remainingBytes, maxCTO - 2);
            // The offset into the key is derived from how many bytes are still unsent. With a 10
            // byte key and remainingBytes 4, sending resumes at index 6. The caller must pass the
            // same key on every call and must not change remainingBytes between calls.
            var startIndex = (key.Length - remainingBytes);
            // The frame is sized from the full key length, not from this chunk. In the 10 byte,
            // maxCTO 8 example, the second frame is still 8 bytes long, and its last two bytes
            // stay zero.
            var message = new byte[Math.Min(maxCTO, key.Length + 2)];
            message[0] = 0xF7;
            // This byte carries the count still unsent before this chunk: 10 in the first frame
            // and 4 in the second. Counts above 255 keep only their low byte.
            message[1] = (byte)remainingBytes;
            // remainingBytes is passed by ref so the caller can loop until it reaches zero. Each
            // call lowers it by exactly the number of bytes copied below.
            remainingBytes -= keySizeInMessage;

            for (var i = 0; i < keySizeInMessage; i++)
            {
                message[2 + i] = key[startIndex + i];
            }
            return message;
        }

        /// <summary>
        /// Gets the pay load for a get_id command
        /// </summary>
        /// <param name="idType">The id Specifies the information to be sent by the slave</param>
        /// <returns>The pay load for a get_id command</returns>
        /// <remarks>This is a standard command for XCP implementation over CAN, For XCP over other transport layers the corresponding request should be used</remarks>
        public static byte[] GetIdMessage(XCP_GET_ID_TYPES idType)
        {
            return new byte[] { 0xFA, (byte)idType };
        }

        /// <summary>
        /// Gets the pay load for a clear daq list configuration command
        /// </summary>
        /// <param name="daqListNumber">Specifies the DAQ list to be cleared</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a clear daq list configuration command</returns>
        public static byte[] GetClearDAQListConfigurationMessage(int daqListNumber, bool isLittleEndian)
        {
            // The list number is written into bytes 2 and 3 in the device's byte order. 0x0102
            // becomes 0x01, 0x02, or 0x02, 0x01 on a little-endian device; bits above 16 are dropped.
            byte[] message = new byte[] { 0xE3, 0x00, (byte)((daqListNumber & 0xFF00) >> 8), (byte)(daqListNumber & 0xFF) };
            if (isLittleEndian)
                Array.Reverse(message, 2, 2);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a set daq pointer command
        /// </summary>
        /// <param name="daqListNumber">Absolute DAQ list number</param>
        /// <param name="odtNumber">Absolute or Relative ODT number  (depends on IDENTIFICATION_FIELD_TYPE)</param>
        /// <param name="odtEntryNumber">Absolute ODT entry number</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a  set daq pointer command</returns>
        public static byte[] GetSetDAQPointerMessage(int daqListNumber, int odtNumber, int odtEntryNumber, bool isLittleEndian)
        {
            // Only the low byte of the ODT and entry numbers is sent, so values of 256 and above
            // wrap.
            byte[] message = new byte[] { 0xE2, 
                                0x00,
                                (byte)((daqListNumber & 0xFF00) >> 8),
                                (byte)(daqListNumber & 0xFF),
                                (byte)(odtNumber & 0xFF),
                                (byte)(odtEntryNumber & 0xFF)};
            if (isLittleEndian)
                Array.Reverse(message, 2, 2);
            return message;
        }


        /// <summary>
        /// Gets the pay load for a write daq command
        /// </summary>
        ///  <param name="bitOffset">If DAQ element is a bit coded measurement, the position of the bit is given by this position
        ///                          If the entry is not a bit coded measurement, the value should be FFh</param>
        /// <param name="sizeDAQElement">Size of DAQ element in bytes</param>
        /// <param name="addressExtension">Address extension of memory location</param>
        /// <param name="address">Memory location. This is the address which should be used in the signal description</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a  write daq command</returns>
        /// <remarks>To fill the DAQList, the master starts to send successive write_daq commands.
        /// The DAQ pointer is automatically incremented to the next element to be allocated
        /// It must be set with SET_DAQ_PTR before every first write_daq command</remarks>
        public static byte[] GetWriteDAQMessage(int bitOffset, int sizeDAQElement, int addressExtension, int address, bool isLittleEndian)
        {
            // The 32-bit address is written in the device's byte order. 0x12345678 becomes
            // 12 34 56 78, or 78 56 34 12 on a little-endian device.
            // Negative int addresses keep their two's complement bytes.
            byte[] message = new byte[] { 0xE1, 
                                (byte)(bitOffset & 0xFF),
                                (byte)(sizeDAQElement & 0xFF),
                                (byte)(addressExtension & 0xFF),
                                (byte)((address & 0xFF000000) >> 24),
                                (byte)((address & 0x00FF0000) >> 16),
                                (byte)((address & 0x00FF00) >> 8),
                                (byte)(address & 0xFF)};
            if (isLittleEndian)
                Array.Reverse(message, 4, 4);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a set daq list mode command
        /// </summary>
        /// <param name="mode">Specifies the daq list mode</param>
        /// <param name="daqListNumber">The DAQ list number</param>
        /// <param name="eventChannelNumber">The event channel number</param>
        /// <param name="txRatePrescalar">The prescalar of slave's transmit rate</param>
        /// <param name="daqListPriority">The daq list priority</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a set daq list mode command</returns>
        public static byte[] GetSetDAQListModeMessage(DAQListMode mode, int daqListNumber, int eventChannelNumber, int txRatePrescalar, int daqListPriority, bool isLittleEndian)
        {
            // The prescaler and priority are truncated to their low byte. The mode byte comes from
            // DAQListMode.Mode.
            // The list and event channel numbers follow in the device's byte order.
            byte[] message = new byte[] { 0xE0, 
                                mode.Mode,
                                (byte)((daqListNumber & 0xFF00) >> 8),
                                (byte)(daqListNumber & 0xFF),
                                (byte)((eventChannelNumber & 0xFF00) >> 8),
                                (byte)(eventChannelNumber & 0xFF),
                                (byte)txRatePrescalar,
                                (byte)daqListPriority};
            if (isLittleEndian)
            {
                Array.Reverse(message, 2, 2);
                Array.Reverse(message, 4, 2);
            }
            return message;
        }

        /// <summary>
        /// Gets the pay load for a get daq list mode command
        /// </summary>
        /// <param name="daqListNumber">The DAQ list number</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a get daq list mode</returns>
        public static byte[] GetGetDAQListModeMessage(int daqListNumber, bool isLittleEndian)
        {
            byte[] message = new byte[] { 0xDF, 0x00, (byte)((daqListNumber & 0xFF00) >> 8), (byte)(daqListNumber & 0xFF) };
            if (isLittleEndian)
                Array.Reverse(message, 2, 2);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a start stop daq list command
        /// </summary>
        /// <param name="mode">Determines whether the daq list should be stopped, started or selected</param>
        /// <param name="daqListNumber">The DAQ list number to be started, stopped or selected</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a start stop</returns>
        public static byte[] GetStartStopDAQListMessage(StartStopDAQListMode mode, int daqListNumber, bool isLittleEndian)
        {
            // The mode goes into byte 1 through int, so it must fit into a single byte.
            byte[] message = new byte[] { 0xDE, 
                                (byte)(int)mode,
                                (byte)((daqListNumber & 0xFF00) >> 8),
                                (byte)(daqListNumber & 0xFF)};
            if (isLittleEndian)
                Array.Reverse(message, 2, 2);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a start stop daq list synch command
        /// </summary>
        /// <param name="mode">Determines whether the selected daq lists should be stopped or started</param>
        /// <returns>The pay load for a start stop daq list synch command</returns>
        public static byte[] GetStartStopDAQListSynchMessage(StartStopDAQListSynchMode mode)
        {
            return new byte[] { 0xDD, (byte)(int)mode };
        }

        /// <summary>
        /// Gets the pay load for a read daq command
        /// </summary>
        /// <returns>The pay load for a read daq command</returns>
        public static byte[] GetReadDAQMessage()
        {
            return new byte[] { 0xDB };
        }

        /// <summary>
        /// Gets the pay load for a set mta command
        /// </summary>
        /// <param name="address">The address</param>
        /// <param name="addressExtension">The address extension</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a set mta command</returns>
        public static byte[] GetSetMTAMessage(int address, int addressExtension, bool isLittleEndian)
        {
            // Bytes 1 and 2 are reserved and sent as zero. The address follows in the device's
            // byte order.
            byte[] message = new byte[] { 0xF6, (byte)0x00, (byte)0x00, (byte)(addressExtension & 0xFF), 
                                (byte)((address & 0xFF000000) >> 24),
                                (byte)((address & 0x00FF0000) >> 16),
                                (byte)((address & 0x0000FF00) >> 8),
                                (byte)(address & 0x000000FF)};
            if (isLittleEndian)
                Array.Reverse(message, 4, 4);
            return message;
        }

        /// <summary>
        /// Gets the pay load for an upload command
        /// </summary>
        /// <param name="numberOfDataElements">The number of data elements to be uploaded</param>
        /// <returns>The pay load for an upload command</returns>
        public static byte[] GetUploadMessage(int numberOfDataElements)
        {
            // Counts above 255 keep only their low byte.
            return new byte[] { 0xF5, (byte)(numberOfDataElements & 0xFF) };
        }

        /// <summary>
        /// Gets the pay load for a short upload command
        /// </summary>
        /// <param name="numberOfDataElements">The number of data elements to be uploaded</param>
        /// <param name="addressExtension">The address extension</param>
        /// <param name="address">The address</param>
        /// <param name="isLittleEndian">Determines the byte order of the multi-byte values</param>
        /// <returns>The pay load for a short upload command</returns>
        public static byte[] GetShortUploadMessage(int numberOfDataElements, int addressExtension, int address, bool isLittleEndian)
        {
            // Byte 2 is reserved and sent as zero. The address follows in the device's byte order.
            byte[] message = new byte[] { 0xF4, (byte)(numberOfDataElements & 0xFF), (byte)0x00, (byte)(addressExtension & 0xFF),
                                (byte)((address & 0xFF000000) >> 24),
                                (byte)((address & 0x00FF0000) >> 16),
                                (byte)((address & 0x0000FF00) >> 8),
                                (byte)(address & 0x000000FF)};
            if (isLittleEndian)
                Array.Reverse(message, 4, 4);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a download command
        /// </summary>
        /// <param name="alignment">The alignment</param>
        /// <param name="data">The data</param>
        /// <returns>The pay load for a download command</returns>
        public static byte[] GetDownloadMaxMessage(int alignment, byte[] data)
        {
            // The data is appended without a length limit. The caller must keep it within the
            // slave's maximum command size.
            return new byte[] { 0xEE, (byte)(alignment & 0xFF) }.Concat(data).ToArray();
        }

        /// <summary>
        /// Gets the pay load for a non-max download command
        /// </summary>
        /// <param name="numberOfDataElements">The number of data elements to be sent in command</param>
        /// <param name="data">The data</param>
        /// <returns>The pay load for a non-max download command</returns>
        public static byte[] GetDownloadByteAddressingMessage(int numberOfDataElements, byte[] data)
        {
            // The count byte comes from data.Length, not from numberOfDataElements. Data longer
            // than 255 bytes gives a wrapped count.
            return new byte[] { 0xF0, (byte)data.Length }.Concat(data).ToArray();
        }

        /// <summary>
        /// Gets the pay load for a download command
        /// </summary>
        /// <param name="numberOfDataElements">Number of byte to be downloaded</param>
        /// <param name="data">Data to be downloaded</param>
        /// <param name="startIndex">The start index</param>
        /// <param name="maxCTO">Max command transfer object</param>
        /// <returns>The pay load for a download command  </returns>
        public static byte[] GetDownloadByteAddressingMessage(int numberOfDataElements, byte[] data, int startIndex, int maxCTO)
        {
            // The frame is capped at maxCTO. With numberOfDataElements 10 and maxCTO 8, only 6
            // bytes are copied from startIndex, and the caller must send the rest with the
            // download next command.
            var message = new byte[Math.Min(2 + numberOfDataElements, maxCTO)];
            message[0] = 0xF0;
            // The count byte holds the full requested count, not the number of bytes in this
            // frame. In the example above it is 10 even though only 6 bytes follow.
            message[1] = (byte)numberOfDataElements;
            // BlockCopy throws if data holds fewer than message.Length - 2 bytes from startIndex
            // onward. Nothing here catches that exception.
            Buffer.BlockCopy(data, startIndex, message, 2, message.Length - 2);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a download next command
        /// </summary>
        /// <param name="numberOfDataElements">The number of data elements to be down-loaded in the command</param>
        /// <param name="data">The data</param>
        /// <param name="startIndex">The start index</param>
        /// <param name="maxCTO">Max command transfer object</param>
        /// <returns>Thee pay load of the download next command</returns>
        public static byte[] GetDownloadNextByteAddressingMessage(int numberOfDataElements, byte[] data, int startIndex, int maxCTO)
        {
            // The frame is capped at maxCTO in the same way as the first download frame. The
            // caller advances startIndex by message.Length - 2 after each frame.
            var message = new byte[Math.Min(2 + numberOfDataElements, maxCTO)];
            message[0] = 0xEF;
            // This byte holds the count still to be sent, including the bytes in this frame.
            // Values above 255 keep only their low byte.
            message[1] = (byte)numberOfDataElements;
            Buffer.BlockCopy(data, startIndex, message, 2, message.Length - 2);
            return message;
        }

        /// <summary>
        /// Gets the pay load for a get daq processor info command
        /// </summary>
        /// <returns>The pay load for a get daq processor info command</returns>
        public static byte[] GetDAQProcessorInfoMessage()
        {
            return new byte[] { 0xDA };
        }

        /// <summary>
        /// Gets the pay load for a get daq resolution info command
        /// </summary>
        /// <returns>The pay load for a get daq resolution info command</returns>
        public static byte[] GetDAQResolutionInfoMessage()
        {
            return new byte[] { 0xD9 };
        }

        #endregion

        #region Validate Response

        /// <summary>
        /// Determines whether the given xcp response contains an error
        /// </summary>
        /// <param name="response">The response</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>A value determining whether the given xcp response contains an error</returns>
        private static bool IsError(byte[] response, out XCP_ERROR_CODES error)
        {
            // A reply counts as an error only when it has at least two bytes, starts with 0xFE and
            // carries a code defined in XCP_ERROR_CODES. A 0xFE reply with an unknown code is not
            // an error here, so the callers report UNKNOWN for it.
            if (response.Length > 1 && response[0] == 0xFE && Enum.IsDefined(typeof(XCP_ERROR_CODES), response[1]))
            {
                error = (XCP_ERROR_CODES)response[1];
                return true;
            }
            // ERR_GENERIC is only a filler for the out parameter when the method returns false.
            // Callers must rely on the return value, not on this code.
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return false;
        }

        /// <summary>
        /// Determines whether the given xcp response is a success response
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <returns>A value determining whether the given xcp response is a success response</returns>
        private static bool IsSuccess(byte[] response)
        {
            // This reads index 0 without a length check. Every caller first makes sure the
            // response is non-null and non-empty.
            return response[0] == 0xFF;
        }

        /// <summary>
        /// Determines whether the given xcp response is a service packet
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <returns>A value determining whether the given xcp response is a service packet</returns>
        private static bool IsService(byte[] response)
        {
            return response[0] == 0xFC;
        }

        /// <summary>
        /// Determines whether the given xcp response is an event packet
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <returns>A value determining whether the given xcp response is an event packet</returns>
        private static bool IsEvent(byte[] response)
        {
            return response[0] == 0xFD;
        }

        /// <summary>
        /// Determines whether this packet is a DAQ packet
        /// </summary>
        /// <param name="response">The response</param>
        /// <param name="pid">Outputs the pid</param>
        /// <returns>A value determining whether this packet is a DAQ packet</returns>
        public static bool IsDAQPacket(byte[] response, out int pid)
        {
            // A DAQ packet needs at least one byte after its PID. Any first byte from 0x00 to 0xFB
            // counts as a PID, because 0xFC to 0xFF are reserved for service, event, error and
            // positive replies.
            if (response != null && response.Length > 1)
            {
                pid = response[0];
                return pid <= 0xFB;
            }
            // pid is 0 whenever the result is false. Callers must not read 0 as a valid PID
            // without checking the return value.
            pid = 0;
            return false;
        }

        /// <summary>
        /// Determines whether this packet is an event packet
        /// </summary>
        /// <param name="response">The response</param>
        /// <returns>A value determining whether this packet is an event packet</returns>
        public static bool IsEventPacket(byte[] response)
        {
            return response != null && response.Length > 0 && response[0] == 0xFD;
        }

        /// <summary>
        /// Determines whether this packet is a service packet
        /// </summary>
        /// <param name="response">The response</param>
        /// <returns>A value determining whether this packet is a service packet</returns>
        public static bool IsServicePacket(byte[] response)
        {
            return response != null && response.Length > 0 && response[0] == 0xFC;
        }

        /// <summary>
        /// Determines whether the packet is a command response packet
        /// </summary>
        /// <param name="response">The response</param>
        /// <returns>A value determining whether the packet is a command response packet</returns>
        public static bool IsCommandResponsePacket(byte[] response)
        {
            // Both positive (0xFF) and error (0xFE) replies count as command responses here. This
            // method does not tell them apart.
            return response != null && response.Length > 0 && (response[0] == 0xFF || response[0] == 0xFE);
        }

        /// <summary>
        /// Validates the response of the disconnect command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        /// <remarks>A disconnect command doesn not always succeed. This is not a problem since connection is released anyway.
        /// On a transport layer that has busses, error returned from validation can be ignored as at times the behaviour of slave is unknown</remarks>
        public static XCPResult ValidateDisconnectionResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                // Any reply starting with 0xFF counts as a disconnect success, whatever its
                // length.
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                // Only a reply of exactly two bytes is taken as a disconnect error. Longer 0xFE
                // frames fall through to UNKNOWN.
                if (response.Length == 2 && IsError(response, out error))
                {
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the connection command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateConnectionResponse(byte[] response, out XCPConnectionResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                // A connect reply counts as positive only when it is exactly 8 bytes long. A
                // shorter or longer 0xFF frame falls through to the error check and, failing that,
                // to UNKNOWN.
                if (IsSuccess(response) && response.Length == 8)
                {
                    // Each flag is one bit of byte 1 or byte 2. Bit 0 of byte 2 selects the byte
                    // order, which MAX_DTO in bytes 4 and 5 follows.
                    data = new XCPConnectionResponseData((response[1] & 0x01) > 0,
                                                        (response[1] & 0x04) > 0,
                                                        (response[1] & 0x08) > 0,
                                                        (response[1] & 0x10) > 0,
                                                        (response[2] & 0x01) > 0 ? BYTE_ORDER.MSB_FIRST : BYTE_ORDER.MSB_LAST,
                                                        (response[2] & 0x40) > 0,
                                                        (ADDRESS_GRANULARITY)((response[2] & 0x06) >> 1),
                                                        (response[2] & 0x80) > 0,
                                                        response[3],
                                                        (response[2] & 0x01) > 0 ? (response[4] << 8) + response[5] : (response[5] << 8) + response[4],
                                                        response[6],
                                                        response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                // This is also reached for a 0xFF reply of the wrong length. It then returns
                // false, so the result is UNKNOWN, not ERROR.
                if (IsError(response, out error))
                {
                    data = default(XCPConnectionResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPConnectionResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the connection command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateConnectionResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            XCPConnectionResponseData data;
            return ValidateConnectionResponse(response, out data, out error);
        }

        /// <summary>
        /// Validates the response of the get_id command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="dlc">The data length code of the get_id response</param>
        /// <param name="byteOrder">The byte order configured for the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetIdResponse(byte[] response, int dlc, BYTE_ORDER byteOrder, out XCPGetIdResponseData data, out XCP_ERROR_CODES error)
        {
            // The response must hold at least dlc bytes, so dlc controls how much of the buffer is
            // trusted.
            if (response != null && response.Length >= dlc)
            {
                // A positive get_id reply is accepted only with a dlc of 8.
                if (IsSuccess(response) && dlc == 8)
                {
                    data = new XCPGetIdResponseData(response, dlc, byteOrder);
                    // If the parsed identifier is empty, the method falls through to UNKNOWN even
                    // though the slave replied positively.
                    if (data.Length > 0)
                    {
                        error = XCP_ERROR_CODES.ERR_GENERIC;
                        return XCPResult.SUCCESS;
                    }
                }
                else if (IsError(response, out error))
                {
                    data = default(XCPGetIdResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetIdResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the synch command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateSynchResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get status command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateStatusResponse(byte[] response, out XCPStatusResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                // A status reply needs at least 6 bytes, because the last field reads bytes 4 and
                // 5.
                if (IsSuccess(response) && response.Length >= 6)
                {
                    data = new XCPStatusResponseData((response[1] & 0x01) > 0,
                                                        (response[1] & 0x04) > 0,
                                                        (response[1] & 0x08) > 0,
                                                        (response[1] & 0x40) > 0,
                                                        (response[1] & 0x80) > 0,
                                                        (response[2] & 0x01) > 0,
                                                        (response[2] & 0x04) > 0,
                                                        (response[2] & 0x08) > 0,
                                                        (response[2] & 0x10) > 0,
                                                        response[3],
                                                        (response[5] << 8) + response[4]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPStatusResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPStatusResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get status command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateStatusResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            XCPStatusResponseData data;
            return ValidateStatusResponse(response, out data, out error);
        }

        /// <summary>
        /// Validates the response of the get comm mod info command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateCommModeInfoResponse(byte[] response, out XCPCommModeResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                // The comm mode info reply must be at least 8 bytes long. Bytes 1 and 3 are not
                // read.
                if (IsSuccess(response) && response.Length >= 8)
                {
                    // The first flag is bit 1 of byte 2 and the second is bit 0, in that order.
                    data = new XCPCommModeResponseData((response[2] & 0x02) > 0,
                                                        (response[2] & 0x01) > 0,
                                                        response[4],
                                                        response[5],
                                                        response[6],
                                                        response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPCommModeResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPCommModeResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get daq list mode command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetDAQListModeResponse(byte[] response, out XCPGetDAQListModeResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response) && response.Length >= 8)
                {
                    // Bit 1 of byte 1 selects stimulation plus acquisition. When it is clear, the
                    // direction is acquisition only.
                    data = new XCPGetDAQListModeResponseData((response[1] & 0x01) > 0,
                                                            (response[1] & 0x02) > 0 ? XCPDirection.STIM : XCPDirection.DAQ,
                                                            (response[1] & 0x10) > 0,
                                                            (response[1] & 0x20) > 0,
                                                            (response[1] & 0x40) > 0,
                                                            (response[1] & 0x80) > 0,
                                                            (response[2] << 8) + response[3],
                                                            (response[4] << 8) + response[5],
                                                            response[6],
                                                            response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPGetDAQListModeResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetDAQListModeResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the start stop daq list command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateStartStopDAQResponse(byte[] response, out XCPStartStopDAQResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                // The start stop reply needs byte 1, which is passed on unchanged.
                if (IsSuccess(response) && response.Length >= 2)
                {
                    data = new XCPStartStopDAQResponseData(response[1]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPStartStopDAQResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPStartStopDAQResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get seed command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="dlc">The data length code of the get seed response</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetSeedResponse(byte[] response, int dlc, out XCPGetSeedResponseData data, out XCP_ERROR_CODES error)
        {
            // Get seed and unlock replies need at least two bytes. The data object gets the raw
            // buffer together with the caller's dlc.
            if (response != null && response.Length >= 2)
            {
                if (IsSuccess(response))
                {
                    data = new XCPGetSeedResponseData(response, dlc);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPGetSeedResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetSeedResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the unlock command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="dlc">The data length code of the unlock response</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateUnlockResponse(byte[] response, int dlc, out XCPKeyResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length >= 2)
            {
                if (IsSuccess(response))
                {
                    data = new XCPKeyResponseData(response, dlc);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPKeyResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPKeyResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get daq clock command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetDAQClockResponse(byte[] response, out XCPGetDAQClockResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response) && response.Length >= 8)
                {
                    // The first value is 24 bits from bytes 1 to 3, and the second is 32 bits from
                    // bytes 4 to 7, both high byte first. The 32-bit sum is int arithmetic, so it
                    // turns negative when byte 4 has its top bit set. For example, 0x80 0x00 0x00
                    // 0x00 gives -2147483648.
                    data = new XCPGetDAQClockResponseData((response[1] << 16) + (response[2] << 8) + response[3],
                                                            (response[4] << 24) + (response[5] << 16) + (response[6] << 8) + response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPGetDAQClockResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetDAQClockResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get daq processor info command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetDAQProcessorInfoResponse(byte[] response, out XCPGetDAQProcessorInfoData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response) && response.Length >= 8)
                {
                    // Both 16-bit fields are read high byte first, from bytes 2 and 3 and from
                    // bytes 4 and 5.
                    data = new XCPGetDAQProcessorInfoData(response[1],
                                                          (response[2] << 8) + response[3],
                                                          (response[4] << 8) + response[5],
                                                          response[6],
                                                          response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPGetDAQProcessorInfoData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetDAQProcessorInfoData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get daq resolution info command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetDAQResolutionInfoResponse(byte[] response, out XCPGetDAQResolutionInfoData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response) && response.Length >= 8)
                {
                    data = new XCPGetDAQResolutionInfoData(response[1],
                                                           response[2],
                                                           response[3],
                                                           response[4],
                                                           response[5],
                                                           (response[6] << 8) + response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPGetDAQResolutionInfoData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPGetDAQResolutionInfoData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the get read daq command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateGetReadDAQResponse(byte[] response, out XCPReadDAQResponseData data, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response) && response.Length >= 8)
                {
                    // The address at bytes 4 to 7 is read high byte first into an int, so
                    // addresses of 0x80000000 and above come out negative.
                    data = new XCPReadDAQResponseData(response[1],
                                                      response[2],
                                                      response[3],
                                                      (response[4] << 24) + (response[5] << 16) + (response[6] << 8) + response[7]);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPReadDAQResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPReadDAQResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the upload command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="isByteAddress">Determines whether the upload command was sent with byte addressing</param>
        /// <param name="error">Outputs the error</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateUploadResponse(byte[] response, bool isByteAddress, out XCPUploadResponseData data, out XCP_ERROR_CODES error)
        {
            // Upload replies need more than one byte, meaning at least one data byte after the
            // 0xFF.
            if (response != null && response.Length > 1)
            {
                if (IsSuccess(response))
                {
                    // With byte addressing, the data starts at index 1.
                    if (isByteAddress)
                    {
                        data = new XCPUploadResponseData(1, response);
                        error = XCP_ERROR_CODES.ERR_GENERIC;
                        return XCPResult.SUCCESS;
                    }

                    // Otherwise byte 1 holds the element count and the data starts at index 2.
                    // That needs at least three bytes, and a shorter positive reply ends as
                    // UNKNOWN.
                    if (response.Length > 2)
                    {
                        data = new XCPUploadResponseData(response[1], 2, response);
                        error = XCP_ERROR_CODES.ERR_GENERIC;
                        return XCPResult.SUCCESS;
                    }
                }
                else if (IsError(response, out error))
                {
                    data = default(XCPUploadResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPUploadResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the upload command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="dlc">The data length code of the upload response</param>
        /// <param name="error">Outputs the error</param>
        /// <param name="data">Outputs the data received from the device</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateUploadResponse(byte[] response, int dlc, out XCPUploadResponseData data, out XCP_ERROR_CODES error)
        {
            // The response is trusted only up to dlc. A buffer shorter than dlc gives UNKNOWN,
            // even for an error reply.
            if (response != null && response.Length >= dlc)
            {
                // The data is taken from index 1 onward, limited by dlc.
                if (IsSuccess(response) && dlc >= 1)
                {
                    data = new XCPUploadResponseData(response, dlc, 1);
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }
                if (IsError(response, out error))
                {
                    data = default(XCPUploadResponseData);
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            data = default(XCPUploadResponseData);
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the download command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateDownloadResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the set mta command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateSetMTAResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the set daq pointer command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateSetDAQPointerResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the write daq command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateWriteDAQResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the set daq list mode command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateSetDAQListModeResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the start stop daq list synch command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateStartStopDAQListSynchResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                if (IsError(response, out error))
                    return XCPResult.ERROR;
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        /// <summary>
        /// Validates the response of the clear daq list command that was sent
        /// </summary>
        /// <param name="response">The response received from the xcp slave</param>
        /// <param name="error">Outputs the error</param>
        /// <returns>Indicates whether the response is validated</returns>
        public static XCPResult ValidateClearDAQListResponse(byte[] response, out XCP_ERROR_CODES error)
        {
            if (response != null && response.Length > 0)
            {
                if (IsSuccess(response))
                {
                    error = XCP_ERROR_CODES.ERR_GENERIC;
                    return XCPResult.SUCCESS;
                }

                // As for disconnect, only a two-byte 0xFE reply is treated as an error.
                if (response.Length == 2 && IsError(response, out error))
                {
                    return XCPResult.ERROR;
                }
            }
            error = XCP_ERROR_CODES.ERR_GENERIC;
            return XCPResult.UNKNOWN;
        }

        #endregion

        #region Interpret and encode values

        /// <summary>
        /// Interprets a database single byte value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="result">The interpreted double value</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretByte(byte[] values, int index, out double result)
        {
            try
            {
                // A negative index fails the array access. The catch turns that into false with
                // NaN.
                if (index < values.Length)
                {
                    result = (double)values[index];
                    return true;
                }
                result = double.NaN;
                return false;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets an XCP variable into double
        /// </summary>
        /// <param name="variable">The xcp variable</param>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed from the signed setting</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretXCPVariable(IXCPVariable variable, byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                // Only Measurement, Characteristic with function values, and AxisPoints are
                // decoded. Any other variable, and a Characteristic without function values, gives
                // NaN and false.
                if (variable is Measurement)
                {
                    var type = (variable as Measurement).Datatype;
                    switch (type)
                    {
                        case DATATYPE.SBYTE:
                            return InterpretSByte(values, index, out result);
                        case DATATYPE.UBYTE:
                            // This reads the byte directly, without the length check in
                            // InterpretByte. An index past the end throws, and the outer catch
                            // turns that into NaN and false.
                            result = Convert.ToDouble(values[index]);
                            return true;
                        case DATATYPE.SWORD:
                            return InterpretShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.UWORD:
                            return InterpretUShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.SLONG:
                            return InterpretInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.ULONG:
                            return InterpretUInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.FLOAT32_IEEE:
                            return InterpretFloatIEEE(values, index, isLittleEndian, out result, reverseBytes);
                        // Any datatype not listed, including 64-bit integer types, is decoded as
                        // an 8-byte IEEE double.
                        default:
                            return InterpretDoubleIEEE(values, index, isLittleEndian, out result, reverseBytes);
                    }
                }
                else if (variable is Characteristic && (variable as Characteristic).FunctionValues.HasValue)
                {
                    var type = (variable as Characteristic).FunctionValues.Value.Datatype;
                    switch (type)
                    {
                        case DATATYPE.SBYTE:
                            return InterpretSByte(values, index, out result);
                        case DATATYPE.UBYTE:
                            result = Convert.ToDouble(values[index]);
                            return true;
                        case DATATYPE.SWORD:
                            return InterpretShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.UWORD:
                            return InterpretUShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.SLONG:
                            return InterpretInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.ULONG:
                            return InterpretUInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.FLOAT32_IEEE:
                            return InterpretFloatIEEE(values, index, isLittleEndian, out result, reverseBytes);
                        default:
                            return InterpretDoubleIEEE(values, index, isLittleEndian, out result, reverseBytes);
                    }
                }
                else if (variable is AxisPoints)
                {
                    var type = (variable as AxisPoints).Datatype;
                    switch (type)
                    {
                        case DATATYPE.SBYTE:
                            return InterpretSByte(values, index, out result);
                        case DATATYPE.UBYTE:
                            result = Convert.ToDouble(values[index]);
                            return true;
                        case DATATYPE.SWORD:
                            return InterpretShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.UWORD:
                            return InterpretUShort(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.SLONG:
                            return InterpretInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.ULONG:
                            return InterpretUInt(values, index, isLittleEndian, out result, reverseBytes);
                        case DATATYPE.FLOAT32_IEEE:
                            return InterpretFloatIEEE(values, index, isLittleEndian, out result, reverseBytes);
                        default:
                            return InterpretDoubleIEEE(values, index, isLittleEndian, out result, reverseBytes);
                    }
                }
                result = double.NaN;
                return false;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database signed byte value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="result">The interpreted double value</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretSByte(byte[] values, int index, out double result)
        {
            try
            {
                if (index < values.Length)
                {
                    // The byte is reinterpreted as signed, so 0xFF gives -1.
                    result = (double)((sbyte)values[index]);
                    return true;
                }
                result = double.NaN;
                return false;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database unsigned short value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretUShort(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                // The bytes are read in machine order only when the declared order matches the
                // machine and reverseBytes is false. Every other combination swaps the bytes. For
                // example, 0x12, 0x34 declared big endian on a little-endian machine give 0x1234 =
                // 4660. A true reverseBytes always forces the swap; it never cancels a swap.
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    // BitConverter throws when fewer than 2 bytes follow the index. The catch
                    // reports that as false with NaN.
                    result = (double)BitConverter.ToUInt16(values, index);
                }
                else
                {
                    result = (double)BitConverter.ToUInt16(new[] { values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database signed short value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretShort(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToInt16(values, index);
                }
                else
                {
                    // The swap happens before the signed conversion, so the sign comes from the
                    // byte at the index. Bytes 0xFF, 0xFE read big endian give -2.
                    result = (double)BitConverter.ToInt16(new[] { values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database signed int32 value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretInt(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToInt32(values, index);
                }
                else
                {
                    // The four bytes are reversed in full. 0x00 0x00 0x01 0x00 read big endian
                    // gives 256.
                    result = (double)BitConverter.ToInt32(new[] { values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database unsigned int32 value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretUInt(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToUInt32(values, index);
                }
                else
                {
                    result = (double)BitConverter.ToUInt32(new[] { values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database signed long value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretLong(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToInt64(values, index);
                }
                else
                {
                    // Values beyond 2^53 lose precision when widened to double.
                    result = (double)BitConverter.ToInt64(new[] { values[index + 7], values[index + 6], values[index + 5], values[index + 4], values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database unsigned long value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretULong(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToUInt64(values, index);
                }
                else
                {
                    result = (double)BitConverter.ToUInt64(new[] { values[index + 7], values[index + 6], values[index + 5], values[index + 4], values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database float IEEE 754 value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretFloatIEEE(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = (double)BitConverter.ToSingle(values, index);
                }
                else
                {
                    // The reversal happens before the float is rebuilt, so NaN and infinity bit
                    // patterns carry over unchanged.
                    result = (double)BitConverter.ToSingle(new[] { values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Interprets a database double IEEE 754 value into a double
        /// </summary>
        /// <param name="values">The byte array</param>
        /// <param name="index">The index of the byte</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The interpreted double value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed or not</param>
        /// <returns>A value determining whether the interpretation is successful</returns>
        public static bool InterpretDoubleIEEE(byte[] values, int index, bool isLittleEndian, out double result, bool reverseBytes = false)
        {
            try
            {
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    result = BitConverter.ToDouble(values, index);
                }
                else
                {
                    result = BitConverter.ToDouble(new[] { values[index + 7], values[index + 6], values[index + 5], values[index + 4], values[index + 3], values[index + 2], values[index + 1], values[index] }, 0);
                }
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Gets the byte array reprensentation of the double value
        /// </summary>
        /// <param name="datatype">The data type</param>
        /// <param name="value">The value</param>
        /// <param name="isLittleEndian">Determines whether the byte order of the values is little endian</param>
        /// <param name="result">The byte array representing the value</param>
        /// <param name="reverseBytes">Determines whether the bytes should be reversed</param>
        /// <returns>A value determining whether reading the value is successful</returns>
        public static bool GetBytes(DATATYPE datatype, double value, bool isLittleEndian, out byte[] result, bool reverseBytes = false)
        {
            try
            {
                // The same order rule as the Interpret methods applies: the bytes stay in machine
                // order unless the declared order differs or reverseBytes is set.
                if ((isLittleEndian && BitConverter.IsLittleEndian && !reverseBytes) || (!isLittleEndian && !BitConverter.IsLittleEndian && !reverseBytes))
                {
                    switch (datatype)
                    {
                        case DATATYPE.SBYTE:
                            // Casting a double to an integer type drops the fraction, so 3.7
                            // becomes 3. An out-of-range value is not reported as a failure.
                            result = BitConverter.GetBytes((sbyte)value);
                            return true;
                        case DATATYPE.UBYTE:
                            result = BitConverter.GetBytes((byte)value);
                            return true;
                        case DATATYPE.SWORD:
                            result = BitConverter.GetBytes((short)value);
                            return true;
                        case DATATYPE.UWORD:
                            result = BitConverter.GetBytes((ushort)value);
                            return true;
                        case DATATYPE.SLONG:
                            result = BitConverter.GetBytes((int)value);
                            return true;
                        case DATATYPE.ULONG:
                            result = BitConverter.GetBytes((uint)value);
                            return true;
                        case DATATYPE.FLOAT32_IEEE:
                            result = BitConverter.GetBytes((float)value);
                            return true;
                        default:
                            result = BitConverter.GetBytes(value);
                            return true;
                    }
                }
                else
                {
                    // Single-byte types are never reversed, since they have no byte order. Every
                    // wider type is reversed from machine order.
                    switch (datatype)
                    {
                        case DATATYPE.SBYTE:
                            result = BitConverter.GetBytes((sbyte)value);
                            return true;
                        case DATATYPE.UBYTE:
                            result = BitConverter.GetBytes((byte)value);
                            return true;
                        case DATATYPE.SWORD:
                            result = BitConverter.GetBytes((short)value).Reverse().ToArray();
                            return true;
                        case DATATYPE.UWORD:
                            result = BitConverter.GetBytes((ushort)value).Reverse().ToArray();
                            return true;
                        case DATATYPE.SLONG:
                            result = BitConverter.GetBytes((int)value).Reverse().ToArray();
                            return true;
                        case DATATYPE.ULONG:
                            result = BitConverter.GetBytes((uint)value).Reverse().ToArray();
                            return true;
                        case DATATYPE.FLOAT32_IEEE:
                            result = BitConverter.GetBytes((float)value).Reverse().ToArray();
                            return true;
                        default:
                            result = BitConverter.GetBytes(value).Reverse().ToArray();
                            return true;
                    }
                }
            }
            catch
            {
                // result is null only when the method returns false.
                result = null; ;
                return false;
            }
        }

        /// <summary>
        /// Copies an array of items from the source byte array to destination byte array
        /// </summary>
        /// <param name="source">The source array</param>
        /// <param name="sourceStartIndex">The source start index</param>
        /// <param name="destination">The destination array</param>
        /// <param name="destinationStartIndex">The destionation start index</param>
        public static void CopyBytesTo(byte[] source, byte[] destination, int sourceStartIndex, int destinationStartIndex = 0)
        {
            // Every byte from sourceStartIndex to the end of source is copied. destination must
            // have room from destinationStartIndex onward, or the copy throws partway with some
            // bytes already written.
            for (var i = sourceStartIndex; i < source.Length; i++)
            {
                destination[destinationStartIndex++] = source[i];
            }
        }

        /// <summary>
        /// Gets the timestamp interval
        /// </summary>
        /// <param name="timecycle">The time cycle</param>
        /// <param name="timeunit">The time unit</param>
        /// <param name="interval">Outputs the interval of the measured timestamp value</param>
        /// <param name="unit">Outputs the unit of the timestamp</param>
        /// <returns>A value indicating whether the timestamp interval is successfully calculated</returns>
        public static bool GetTimestampInterval(int timecycle, int timeunit, out int interval, out TimestampUnit unit)
        {
            // These defaults are what the out values hold when the method returns false for an
            // unknown unit.
            unit = TimestampUnit.Second;
            interval = 1;
            // timeunit is a power-of-ten exponent of one nanosecond. Offsets +1 and +2 from each
            // base scale the cycle by 10 and 100 in that base's unit. For example, timecycle 5
            // with timeunit 7 gives 50 milliseconds.
            switch (timeunit)
            {
                case DAQ_NANOSECOND_TIME_UNIT:
                    interval = timecycle;
                    unit = TimestampUnit.Nanosecond;
                    // A zero or negative cycle returns false, and interval still holds the
                    // computed value.
                    return interval > 0;
                case DAQ_NANOSECOND_TIME_UNIT + 1:
                    // The multiplication can overflow int for very large cycles, and the interval
                    // > 0 check then usually returns false.
                    interval = timecycle * 10;
                    unit = TimestampUnit.Nanosecond;
                    return interval > 0;
                case DAQ_NANOSECOND_TIME_UNIT + 2:
                    interval = timecycle * 100;
                    unit = TimestampUnit.Nanosecond;
                    return interval > 0;
                case DAQ_MICROSECOND_TIME_UNIT:
                    interval = timecycle;
                    unit = TimestampUnit.Microsecond;
                    return interval > 0;
                case DAQ_MICROSECOND_TIME_UNIT + 1:
                    interval = timecycle * 10;
                    unit = TimestampUnit.Microsecond;
                    return interval > 0;
                case DAQ_MICROSECOND_TIME_UNIT + 2:
                    interval = timecycle * 100;
                    unit = TimestampUnit.Microsecond;
                    return interval > 0;
                case DAQ_MILLISECOND_TIME_UNIT:
                    interval = timecycle;
                    unit = TimestampUnit.Millisecond;
                    return interval > 0;
                case DAQ_MILLISECOND_TIME_UNIT + 1:
                    interval = timecycle * 10;
                    unit = TimestampUnit.Millisecond;
                    return interval > 0;
                case DAQ_MILLISECOND_TIME_UNIT + 2:
                    interval = timecycle * 100;
                    unit = TimestampUnit.Millisecond;
                    return interval > 0;
                // There are no ×10 or ×100 second cases, so timeunit 10 and above return false.
                case DAQ_SECOND_TIME_UNIT:
                    interval = timecycle;
                    unit = TimestampUnit.Second;
                    return interval > 0;
                default:
                    return false;
            }
        }

        #endregion
    }
}
