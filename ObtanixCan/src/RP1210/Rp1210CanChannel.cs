/*
 * Drives a CAN adapter through a vendor RP1210 DLL loaded at run time. The constructor loads the
 * DLL and binds its exports to delegates. It then connects a client using a protocol string built
 * from the INI-reported CAN formats and baud rates, logs version and hardware details, opens all
 * receive filters, lets the protocol factory configure filtering, and starts a reader for the
 * client. Send packs a frame into the RP1210 message layout and Clear flushes the adapter's
 * buffers. Dispose stops the reader, disconnects the client and frees the library, in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Obtanix.Utility;

namespace Obtanix.Can.RP1210
{
    internal class Rp1210CanChannel : CanChannel
    {
        /// <summary>
        /// Each delegate type mirrors one DLL export using the StdCall convention; LoadDLL binds
        /// them to the entry points found in the loaded library.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ClientConnect(IntPtr hwndClient, Int16 nDeviceID, StringBuilder fpchProtocol, Int32 lTxBufferSize, Int32 lRcvBufferSize, Int16 nIsAppPacketizingIncomingMsgs);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ClientDisconnect(Int16 nClientID);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_SendMessage(Int16 nClientID, [MarshalAs(UnmanagedType.LPArray)] byte[] fpchClientMessage, Int16 nMessageSize, Int16 nNotifyStatusOnTx, Int16 nBlockOnSend);

        /// <remarks>UnmanagedType.AsAny doesn't exist in mono, need to marshal as byte[].</remarks>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate Int16 RP1210_SendCommand(Int16 nCommandNumber, Int16 nClientID, [MarshalAs(UnmanagedType.LPArray)] byte[] fpchClientCommand, Int16 nMessageSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate short RP1210_ReadMessage(Int16 nClientID, [MarshalAs(UnmanagedType.LPArray, SizeConst = 22)] byte[] fpchAPIMessage, Int16 nBufferSize, Int16 nBlockOnRead);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void RP1210_ReadVersion(ref char fpchDLLMajorVersion, ref char fpchDLLMinorVersion, ref char fpchAPIMajorVersion, ref char fpchAPIMinorVersion);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_ReadDetailedVersion(Int16 nClientID, StringBuilder fpchAPIVersionInfo, StringBuilder fpchDLLVersionInfo, StringBuilder fpchFWVersionInfo);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_GetErrorMsg(Int16 ErrorCode, StringBuilder fpchDescription);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short RP1210_GetHardwareStatus(Int16 nClientID, byte[] fpchClientInfo, Int16 nInfoSize, Int16 nBlockOnRequest);

        #region Private Fields
        private RP1210_ClientConnect Rp1210ClientConnect;
        private RP1210_ClientDisconnect Rp1210ClientDisconnect;
        private RP1210_SendMessage Rp1210SendMessage;
        /// <summary>
        /// These two bindings are public, unlike the rest, so code outside this class can call the
        /// send-command and read-message exports directly.
        /// </summary>
        public RP1210_SendCommand Rp1210SendCommand;
        public RP1210_ReadMessage Rp1210ReadMessage;
        private RP1210_ReadVersion Rp1210ReadVersion;
        private RP1210_ReadDetailedVersion Rp1210ReadDetailedVersion;
        private RP1210_GetErrorMsg Rp1210GetErrorMsg;
        private RP1210_GetHardwareStatus Rp1210GetHardwareStatus;

        private readonly Int16 _deviceID;
        private readonly Int32 _channel;

        /// <summary>
        /// Holds the connect result: values 0 to 127 are client IDs, and any other value is an
        /// RP1210 error code.
        /// </summary>
        private Int16 _clientID;
        private readonly Reader _reader;
        private String _baudRate;
        private String _uniqueID;
        private readonly String _DLL;

        private readonly System.Collections.Generic.List<string> _baudRates;
        private readonly System.Collections.Generic.List<string> _CANFormats;
        private Win32LibraryHandle library;
        #endregion

        /// <summary>
        /// A value outside 0..127 is treated as a failed connect, and GoOnBus logs it as an
        /// RP1210Error.
        /// </summary>
        private bool clientIDIsValid()
        {
            return _clientID >= 0 && _clientID <= 127;
        }

        /// <summary>
        /// Byte offsets into the 64-byte GetHardwareStatus reply; the two masks keep only the low
        /// four bits of the status bytes.
        /// </summary>
        private const Int32 HARDWARESTATUS_HARDWARESTATUSINDEX = 0;
        private const Int32 HARDWARESTATUS_CONNECTEDCLIENTSINDEX = 1;
        private const Int32 HARDWARESTATUS_CANSTATUSINDEX = 6;
        private const Int32 HARDWARESTATUS_CANCLIENTSINDEX = 7;
        private const byte RP1210HardwareStatusMask = 0x0F;
        private const byte Rp1210CanStatusMask = 0x0F;

        /// <summary>Creates a new Rp1210CanChannel.</summary>
        public Rp1210CanChannel(ICanApplicationProtocolFactory applicationProtocolFactory, int deviceID, int channel, string DLL, System.Collections.Generic.List<string> baudRates, System.Collections.Generic.List<string> CANFormats, BaudRateMode baudRate, System.ComponentModel.ISynchronizeInvoke synchronizingObject) : base(synchronizingObject, applicationProtocolFactory)
        {
            // Order matters: _baudRates must be set before GetBaudRate reads it, and LoadDLL must
            // bind the delegates before GoOnBus calls them.
            _deviceID = (Int16)deviceID;
            _channel = channel;
            _baudRates = baudRates;
            _CANFormats = CANFormats;
            _baudRate = GetBaudRate(baudRate);
            _DLL = DLL;
            LoadDLL();
            GoOnBus();
            // If the protocol is enabled for pattern matching, Configure the RP1210 API to be in pattern mode
            if (applicationProtocolFactory != null)
            {
                // This runs after GoOnBus has already opened every filter, so the factory's filter
                // settings are applied last.
                applicationProtocolFactory.ConfigureMessageFilter(this);
            }

            // Only start reading if client is valid
            if (clientIDIsValid())
            {
                // GoOnBus throws when the client ID is invalid, so this check holds whenever
                // execution reaches it. The reader gets the client ID, this channel, and callbacks
                // for frames and fatal errors.
                _reader = new Reader(_clientID, this, OnMessageReceived, ReaderUnrecoverableError);
            }
        }

        /// <summary>
        /// Example: device 1, channel 2, client 0, baud "500" and DLL "VEND" give "Device 1 :
        /// Channel 2 : Client 0 : Baud 500 : VEND - RP1210".
        /// </summary>
        private static string UniqueID(int deviceID, int channel, string DLL, int clientID, string baudInbps)
        {
            return string.Format("Device {0} : Channel {1} : Client {2} : Baud {3} : {4} - RP1210", deviceID, channel, clientID, baudInbps, DLL);
        }

        /// <summary>
        /// Runs only once and only on explicit disposal. The reader stops before the client is
        /// disconnected. A failed disconnect is traced but not thrown. The library is freed last
        /// because every bound delegate points into it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if(_reader != null)
                    {
                        _reader.Dispose();
                    }
                    Int16 result = Rp1210ClientDisconnect(_clientID);
                    if (result != (int)RP1210Error.ERR_NO_ERROR)
                    {
                        Trace.WriteLine(String.Format("Client Disconnect status: {0}", ((RP1210Error)result).ToString()));
                    }
                    library.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override String Identifier
        {
            get { return _uniqueID; }
        }

        /// <summary>
        /// Picks the form the INI's ProtocolSpeed list uses. For Baud_250KBit, a list containing
        /// "250000" gives "250000"; otherwise "250" is sent. AutoDetection passes "Auto" through,
        /// and GoOnBus later asks the adapter for the actual speed. Unknown values throw.
        /// </summary>
        private string GetBaudRate(BaudRateMode baudRate)
        {
            switch (baudRate)
            {
                case BaudRateMode.Baud_125KBit:
                    //RP1210C Hardware Supported Baud Rates: 125, 250, 500 and 1000 in kbps.
                    //RP1210B Hardware Supported Baud Rates: 125000, 250000, 500000 and 1000000 in bps.
                    if (_baudRates.Contains("125000"))
                    {
                        return "125000";
                    }
                    else
                    {
                        return "125";
                    }
                case BaudRateMode.Baud_250KBit:
                    if (_baudRates.Contains("250000"))
                    {
                        return "250000";
                    }
                    else
                    {
                        return "250";
                    }
                case BaudRateMode.Baud_500KBit:
                    if (_baudRates.Contains("500000"))
                    {
                        return "500000";
                    }
                    else
                    {
                        return "500";
                    }
                case BaudRateMode.Baud_1000KBit:
                    if (_baudRates.Contains("1000000"))
                    {
                        return "1000000";
                    }
                    else
                    {
                        return "1000";
                    }
                case BaudRateMode.AutoDetection:
                    return "Auto";
                default:
                    throw new ArgumentException("Invalid baud rate specified: " + baudRate);
            }
        }

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {
            // Whatever the pattern, mask and format arguments, this opens every filter.
            Int16 result = Rp1210SendCommand((short)RP1210_Command.SET_ALL_FILTERS_STATES_TO_PASS, _clientID, null, 0);   // Set All Filters States to Pass
            // A failure is only traced, so the channel stays usable even if filters could not be
            // opened.
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                Trace.WriteLine(String.Format("Set All Filters States to Pass Command status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
            }
        }

        /// <summary>
        /// Connects the client, validates the ID, queries the speed, builds the identifier, logs
        /// version and hardware status, and finally opens all filters. Only a failed connect
        /// throws; every later failure is traced and skipped.
        /// </summary>
        private void GoOnBus()
        {
            CheckDisposed();
            Int16 result;
            // Channel does not need to be specified for single CAN channel modules.
            string channelSuffix;
            // For example, _channel 2 gives ",Channel=2", while 0 leaves the channel out of the
            // protocol string.
            if (_channel == 0) channelSuffix = "";
            else channelSuffix = ",Channel=" + _channel;
            // The formats are tested in the order 5, 1, 3, 2, and the first one found picks the
            // string. With format 5, baud "500" and channel 2 the string is
            // "CAN:Baud=500,Channel=2". The other formats add fixed bit-timing fields and
            // IDSize=B. With no listed format, no baud is sent.
            if (_CANFormats.Contains("5"))
            {
                _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN:Baud=" + this._baudRate + channelSuffix), 0, 0, 0);
            }
            else if (_CANFormats.Contains("1"))
            {
                _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN:Baud=" + this._baudRate + ",SampleLocation=75,SJW=1,IDSize=B" + channelSuffix), 0, 0, 0);
            }
            else if (_CANFormats.Contains("3"))
            {
                _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN:Baud=" + this._baudRate + ",TSEG1=12,TSEG2=1,SampleTimes=1,SJW=1,IDSize=B" + channelSuffix), 0, 0, 0);
            }
            else if (_CANFormats.Contains("2"))
            {
                _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN:Baud=" + this._baudRate + ",PROP_SEG=1,PHASE_SEG1=4,PHASE_SEG2=2,SJW=1,IDSize=B" + channelSuffix), 0, 0, 0);
            }
            else
            {
                if (_channel == 0) _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN"), 0, 0, 0);
                else _clientID = Rp1210ClientConnect(IntPtr.Zero, _deviceID, new StringBuilder("CAN:Channel=" + _channel), 0, 0, 0);
            }

            if (!clientIDIsValid())
            {
                // Here _clientID holds the error code, so it is cast to RP1210Error and passed to
                // GetErrorMessage.
                Trace.WriteLine(String.Format("RP1210_ClientConnect status: {0} {1}", ((RP1210Error)_clientID).ToString(), GetErrorMessage(_clientID)));
                throw new Exception("RP1210 Client Connect failed.");
            }

            // Get baud rate when in auto (needs to go before detailed version)
            result = Rp1210SendCommand((short)RP1210_Command.GET_PROTOCOL_CONNECTION_SPEED, _clientID, BitConverter.GetBytes((Int16)1024), 2);
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                Trace.WriteLine(String.Format("Get Protocol Connection Speed status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
            }
            // Only used for the identifier; for a fixed baud it is the requested string unchanged.
            string actualBaudRate = _baudRate;
            if (_baudRate == "Auto")
            {
                // The 17-byte reply is read as ASCII with trailing NULs trimmed, so "500000"
                // followed by zeros becomes "500000"; on failure the identifier keeps "Auto".
                byte[] speedReply = new byte[17];
                result = Rp1210SendCommand((short)RP1210_Command.RP1210_GET_PROTOCOL_CONNECTION_SPEED2, _clientID, speedReply, 17);
                if (result != (int)RP1210Error.ERR_NO_ERROR)
                {
                    Trace.WriteLine(String.Format("Get Protocol Connection Speed status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
                }
                else
                {
                    actualBaudRate = System.Text.Encoding.ASCII.GetString(speedReply).TrimEnd('\0');
                }
            }
            // Only the DLL's file name, without folder or extension, goes into the identifier.
            _uniqueID = UniqueID(_deviceID, _channel, Path.GetFileNameWithoutExtension(_DLL), _clientID, actualBaudRate);

            // This export is optional, so the block is skipped when the DLL lacks it; the reply
            // strings are trimmed only for the log.
            if (Rp1210ReadDetailedVersion != null)
            {
                // Review client DLL and firmware version
                StringBuilder APIVersion = new StringBuilder(17);
                StringBuilder DLLVersion = new StringBuilder(17);
                StringBuilder FWVersion = new StringBuilder(17);
                result = Rp1210ReadDetailedVersion(_clientID, APIVersion, DLLVersion, FWVersion);
                if (result != (int)RP1210Error.ERR_NO_ERROR)
                {
                    Trace.WriteLine(String.Format("Read Detailed Version status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
                }
                else
                {
                    Trace.WriteLine(String.Format("API Version: {0} DLL Version: {1}  FW Version: {2}", APIVersion.ToString().Trim(), DLLVersion.ToString().Trim(), FWVersion.ToString().Trim()));
                }
            }

            // Also optional; the 64-byte reply is decoded only for trace output, using the offsets
            // and masks defined above.
            if (Rp1210GetHardwareStatus != null)
            {
                // Review hardware status
                byte[] ClientInfo = new byte[64];
                result = Rp1210GetHardwareStatus(_clientID, ClientInfo, 64, 0);
                if (result != (int)RP1210Error.ERR_NO_ERROR)
                {
                    Trace.WriteLine(String.Format("Get Hardware Status status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
                }
                else
                {
                    Trace.WriteLine(((RP1210HardwareStatus)(ClientInfo[HARDWARESTATUS_HARDWARESTATUSINDEX] & RP1210HardwareStatusMask)).ToString());
                    Trace.WriteLine(String.Format("Total clients connected to hardware: {0}", ClientInfo[HARDWARESTATUS_CONNECTEDCLIENTSINDEX]));
                    Trace.WriteLine(((Rp1210CanStatus)(ClientInfo[HARDWARESTATUS_CANSTATUSINDEX] & Rp1210CanStatusMask)).ToString());
                    Trace.WriteLine(String.Format("CAN clients connected to hardware: {0}", ClientInfo[HARDWARESTATUS_CANCLIENTSINDEX]));
                }
            }

            // Leaves every filter open, so all traffic is received until a protocol factory
            // narrows it.
            result = Rp1210SendCommand((short)(RP1210_Command.SET_ALL_FILTERS_STATES_TO_PASS), _clientID, null, 0);   // Set All Filters States to Pass
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                Trace.WriteLine(String.Format("Set All Filters States to Pass Command status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
            }
        }

        /// <summary>
        /// Throws only if the library cannot be loaded. The five core exports are bound with
        /// GetFunction. The four looked up with FindFunction are null-checked before use, so a DLL
        /// may lack them. FileVersionInfo is read only for logging.
        /// </summary>
        private void LoadDLL()
        {
            library = Win32LibraryHandle.LoadLibrary(_DLL);
            if (library.IsInvalid) { throw new Exception("Could not load library:  " + _DLL); }
            Trace.WriteLine("Loaded RP1210 DLL:  " + _DLL);

            Trace.WriteLine("CompanyName: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).CompanyName);
            Trace.WriteLine("FileDescription: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).FileDescription);
            Trace.WriteLine("FileVersion: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).FileVersion);
            Trace.WriteLine("LegalCopyright: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).LegalCopyright);
            Trace.WriteLine("OriginalFilename: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).OriginalFilename);
            Trace.WriteLine("ProductName: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).ProductName);
            Trace.WriteLine("ProductVersion: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(_DLL).ProductVersion);

            Rp1210ClientConnect = library.GetFunction<RP1210_ClientConnect>("RP1210_ClientConnect");
            Rp1210ClientDisconnect = library.GetFunction<RP1210_ClientDisconnect>("RP1210_ClientDisconnect");
            Rp1210SendMessage = library.GetFunction<RP1210_SendMessage>("RP1210_SendMessage");
            Rp1210ReadMessage = library.GetFunction<RP1210_ReadMessage>("RP1210_ReadMessage");
            Rp1210SendCommand = library.GetFunction<RP1210_SendCommand>("RP1210_SendCommand");
            Rp1210ReadVersion = library.FindFunction<RP1210_ReadVersion>("RP1210_ReadVersion");
            Rp1210ReadDetailedVersion = library.FindFunction<RP1210_ReadDetailedVersion>("RP1210_ReadDetailedVersion");
            Rp1210GetErrorMsg = library.FindFunction<RP1210_GetErrorMsg>("RP1210_GetErrorMsg");
            Rp1210GetHardwareStatus = library.FindFunction<RP1210_GetHardwareStatus>("RP1210_GetHardwareStatus");

            // The four version parts come back as single characters and are logged as
            // "major.minor" pairs.
            if (Rp1210ReadVersion != null)
            {
                Char DLLMaj = new Char();
                Char DLLMin = new Char();
                Char APIMaj = new Char();
                Char APIMin = new Char();
                Rp1210ReadVersion(ref DLLMaj, ref DLLMin, ref APIMaj, ref APIMin);
                Trace.WriteLine(String.Format("DLL Version: {0}.{1}  API Version: {2}.{3}", DLLMaj, DLLMin, APIMaj, APIMin));
            }
        }

        /// <summary>
        /// The message is one format byte (0 standard, 1 extended), then the identifier big-endian
        /// in 2 or 4 bytes, then the data. A standard 0x123 with data {0xAA} becomes
        /// {0x00,0x01,0x23,0xAA}, length 4. An extended 0x18FEF100 begins
        /// {0x01,0x18,0xFE,0xF1,0x00}.
        /// </summary>
        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();
            if (data == null) throw new ArgumentNullException("data");
            Int16 result;

            bool standard = identifier.Size == CanIdentifier.SizeEnum.Standard;
            int identifierSize = standard ? 2 : 4;
            byte[] buffer = new byte[1 + identifierSize + data.Length];
            buffer[0] = standard ? (byte)0 : (byte)1;
            for (int b = 0; b < identifierSize; b++)
            {
                // Shifts the most significant byte first: with 4 bytes, b=0 shifts by 24 and b=3
                // by 0, and each result is masked to one byte.
                buffer[1 + b] = (byte)((identifier.Value >> ((identifierSize - 1 - b) * 8)) & 0xFF);
            }
            for (int i = 0; i < data.Length; i++)
            {
                buffer[1 + identifierSize + i] = data[i];
            }
            result = Rp1210SendMessage(_clientID, buffer, (Int16)buffer.Length, 0, 0);
            // A full transmit queue throws IOException, which the caller can retry. Any other
            // error signals an unrecoverable error instead of throwing.
            if (result == (int)RP1210Error.ERR_TX_QUEUE_FULL)
            {
                throw new IOException("RP1210 SendMessage transmission buffer overflow");
            }
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                Trace.WriteLine(String.Format("Send Message status: {0}", ((RP1210Error)result).ToString()));
                SignalUnrecoverableError("RP1210 SendMessage no hardware");
            }
        }

        /// <summary>
        /// A failed flush throws IOException before the filters are touched. After a successful
        /// flush, all filters are set to pass again, the same state GoOnBus leaves.
        /// </summary>
        public override void Clear()
        {
            CheckDisposed();

            Int16 result;
            result = Rp1210SendCommand((short)(RP1210_Command.FLUSH_TX_RX_BUFFERS), _clientID, null, 0);  // Clear transmit and receive buffers
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                string resultText = String.Format("Flush Tx Rx Buffers Command status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result));
                Trace.WriteLine(resultText);
                throw new IOException(resultText);
            }

            result = Rp1210SendCommand((short)(RP1210_Command.SET_ALL_FILTERS_STATES_TO_PASS), _clientID, null, 0);   // Set All Filters States to Pass
            if (result != (int)RP1210Error.ERR_NO_ERROR)
            {
                Trace.WriteLine(String.Format("Set All Filters States to Pass Command status: {0} {1}", ((RP1210Error)result).ToString(), GetErrorMessage(result)));
            }
        }

        /// <summary>
        /// Returns the DLL's description when the optional export exists and succeeds; otherwise
        /// returns the RP1210Error enum name, which for an unknown code is just the number.
        /// </summary>
        public string GetErrorMessage(Int16 status)
        {
            Int16 result;
            StringBuilder description = new StringBuilder(1024);
            if (Rp1210GetErrorMsg != null)
            {
                result = Rp1210GetErrorMsg(status, description);
                if (result != (int)RP1210Error.ERR_NO_ERROR)
                {
                    Trace.WriteLine(String.Format("Get Error Message status: {0}", ((RP1210Error)result).ToString()));
                }
                else
                {
                    return description.ToString();
                }
            }
            return ((RP1210Error)status).ToString();
        }

        /// <summary>
        /// Traces the full exception and any inner exception, then queues SignalUnrecoverableError
        /// on the synchronizing object with BeginInvoke without waiting; only the message is passed
        /// on.
        /// </summary>
        private void ReaderUnrecoverableError(Exception exception)
        {
            Trace.WriteLine(String.Format("{0} Failure: {1}", _reader.GetType().FullName, exception));
            if (exception.InnerException != null)
            {
                Trace.WriteLine(String.Format("inner exception: {0}", exception.InnerException));
            }
            SynchronizingObject.BeginInvoke(new Action<String>(SignalUnrecoverableError), new object[] { exception.Message });
        }
    }
}
