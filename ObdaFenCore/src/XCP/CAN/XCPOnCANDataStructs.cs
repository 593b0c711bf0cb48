using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObdaFen.Core.XCP.CAN
{
    #region XCP on CAN Data Structures

    /// <summary>
    /// XCP Status Information
    /// </summary>
    public struct XCPStatusResponseData
    {
        /// <summary>
        /// If set, the master has requested to store the current pointer information to be stored in the non-volatile memory as new CDP
        /// </summary>
        private Boolean mStoreCalRequest;
        public Boolean StoreCalRequest
        {
            get { return mStoreCalRequest; }
        }

        /// <summary>
        /// If set, the master has requested to store the current DAQ configuration or pointer information to be stored in the non-volatile memory as new DAQ
        /// </summary>
        private Boolean mStoreDaqRequest;
        public Boolean StoreDAQRequest
        {
            get { return mStoreDaqRequest; }
        }

        /// <summary>
        /// If set, the master has requested to clear one or more current pointer information  for calibration or DAQ.
        /// </summary>
        private Boolean mClearDaqRequest;
        public Boolean ClearDAQRequest
        {
            get { return mClearDaqRequest; }
        }

        /// <summary>
        /// If set, at least one DAQ list is running.
        /// </summary>
        private Boolean mDaqRunning;
        public Boolean DAQRunning
        {
            get { return mDaqRunning; }
        }

        /// <summary>
        /// Status is active, if set
        /// </summary>
        private Boolean mResumeMode;
        public Boolean ResumeModeActive
        {
            get { return mResumeMode; }
        }

        /// <summary>
        /// If set, the calibration data is write protected - no "Calibration Event" has been received.
        /// </summary>
        private Boolean mIsCalPagProtected;
        public Boolean IsCalibrationPagingProtected
        {
            get { return mIsCalPagProtected; }
        }

        /// <summary>
        /// If set, the Data Aquisition Setup is write protected by ECU which can be changed by a "Configuration Event".
        /// </summary>
        private Boolean mIsDAQProtected;
        public Boolean IsDAQProtected
        {
            get { return mIsDAQProtected; }
        }

        /// <summary>
        /// If set, the synchronous Data Stimulation is write protected which can be changed by a "Configuration Event".
        /// </summary>
        private Boolean mIsStimProtected;
        public Boolean IsSTIMProtected
        {
            get { return mIsStimProtected; }
        }

        /// <summary>
        /// If set, programming is disabled.
        /// </summary>
        private Boolean mIsProgramProtected;
        public Boolean IsProgrammingProtected
        {
            get { return mIsProgramProtected; }
        }

        /// <summary>
        /// Reserved byte
        /// </summary>
        private byte mReserved;
        public byte Reserved
        {
            get { return this.mReserved; }
        }

        /// <summary>
        /// Session configuration identifier corresponding to the number of the master block within
        /// the overall configurationmessage block. [Only available with v1.1 and later].
        /// </summary>
        private int mSessionConfigurationID;
        /// <summary>
        /// Session Configuration
        /// </summary>
       public int SessionConfigurationID
        {
            get { return mSessionConfigurationID; }
        }

        /// <summary>
        /// XCP Response from Status
        /// </summary>
        /// <param name="storeCalRequest"></param>
        /// <param name="storeDAQRequest"></param>
        /// <param name="clearDAQRequest"></param>
        /// <param name="daqRunning"></param>
        /// <param name="resumeModeActive"></param>
        /// <param name="isCalPagProtected"></param>
        /// <param name="isDAQProtected"></param>
        /// <param name="isStimProtected"></param>
        /// <param name="isPgmProtected"></param>
        /// <param name="reserved"></param>
        /// <param name="sessionID"></param>
        public XCPStatusResponseData(Boolean storeCalRequest, Boolean storeDAQRequest,
                                Boolean clearDAQRequest, Boolean daqRunning, Boolean resumeModeActive,
                                Boolean isCalPagProtected, Boolean isDAQProtected, Boolean isStimProtected,
                                Boolean isPgmProtected, byte reserved, int sessionID)
        {
            mStoreCalRequest = storeCalRequest;
            mStoreDaqRequest = storeDAQRequest;
            mClearDaqRequest = clearDAQRequest;
            mDaqRunning = daqRunning;
            mResumeMode = resumeModeActive;
            mIsCalPagProtected = isCalPagProtected;
            mIsDAQProtected = isDAQProtected;
            mIsStimProtected = isStimProtected;
            mIsProgramProtected = isPgmProtected;
            mReserved = reserved;
            mSessionConfigurationID = sessionID;
        }

        /// <summary>
        /// String representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Output starts with a header line and lists fields from session ID down to store-CAL,
            // the reverse of the constructor order; the Reserved byte is never printed.
            StringBuilder builder = new StringBuilder("Slave Status\n");
            builder.AppendLine(string.Format("Session Configuration ID: {0}", SessionConfigurationID));
            builder.AppendLine(string.Format("Programming Protected: {0}", IsProgrammingProtected));
            builder.AppendLine(string.Format("STIM Protected: {0}", IsSTIMProtected));
            builder.AppendLine(string.Format("DAQ Protected: {0}", IsDAQProtected));
            builder.AppendLine(string.Format("CALIBRATION/PAGING Protected: {0}", IsCalibrationPagingProtected));
            builder.AppendLine(string.Format("Resume Mode Active: {0}", ResumeModeActive));
            builder.AppendLine(string.Format("DAQ Running: {0}", DAQRunning));
            builder.AppendLine(string.Format("Clear DAQ Request: {0}", ClearDAQRequest));
            builder.AppendLine(string.Format("Store DAQ Request: {0}", StoreDAQRequest));
            // The last line uses Append rather than AppendLine, so the string has no trailing
            // newline.
            builder.Append(string.Format("Store CAL Request: {0}", StoreCalRequest));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Connection Response Data
    /// </summary>
    public struct XCPConnectionResponseData
    {
        /// <summary>
        /// No, if this bit is zero.
        /// </summary>
        private Boolean mCalPagAvailable;
        public Boolean CalibrationPagingAvailable
        {
            get { return mCalPagAvailable; }
        }

        /// <summary>
        /// No, if this bit is zero.
        /// </summary>
        private Boolean mDaqListAvailable;
        public Boolean DAQListsAvailable
        {
            get { return mDaqListAvailable; }
        }

        /// <summary>
        /// No, if this bit is zero.
        /// </summary>
        private Boolean mStimAvailable;
        public Boolean StimulationAvailable
        {
            get { return mStimAvailable; }
        }

        /// <summary>
        /// No, if this bit is zero.
        /// </summary>
        private Boolean mProgAvailable;
        public Boolean ProgrammingAvailable
        {
            get { return mProgAvailable; }
        }

        /// <summary>
        /// In byte order, the LSB is always at the lowest address.
        /// </summary>
        private BYTE_ORDER mByteOrder;
        public BYTE_ORDER ByteOrder
        {
            get { return mByteOrder; }
        }

        /// <summary>
        /// No, if this bit is zero.
        /// </summary>
        private Boolean mSlaveBlockModeAvailable;
        public Boolean SlaveBlockModeAvailable
        {
            get { return mSlaveBlockModeAvailable; }
        }

        /// <summary>
        /// In byte or word; not hybrid.
        /// </summary>
        private ADDRESS_GRANULARITY mAddressGranularity;
        public ADDRESS_GRANULARITY AddressGranularity
        {
            get { return mAddressGranularity; }
        }

        /// <summary>
        /// Limitation to a byte or a word.
        /// Byte addressed, non-hybrid slave devices do not use this optimization.
        /// </summary>
        private Boolean mOptional;
        public Boolean Optional
        {
            get { return mOptional; }
        }

        /// <summary>
        /// The CTO length is the command's length in byte. This includes the PID and is therefore always >= 8 bytes.
        /// </summary>
        private int mMAXCTO;
        public int MaxCTO
        {
            get { return mMAXCTO; }
        }

        /// <summary>
        /// The DTO length is the transmitted data response's length in byte. This includes the PID and is therefore always >= 8 bytes.
        /// </summary>
        private int mMAXDTO;
        public int MaxDTO
        {
            get { return mMAXDTO; }
        }

        /// <summary>
        /// Releases, which follow version 1.0, of the XCP protocol send 1.
        /// </summary>
        private int mXCPProtocolLayerVersionNumber;
        public int XCPProtocolLayerVersion
        {
            get { return mXCPProtocolLayerVersionNumber; }
        }

        /// <summary>
        /// Ignore this byte.
        /// </summary>
        private int mXCPTransportLayerVersionNumber;
        public int XCPTransportLayerVersion
        {
            get { return mXCPTransportLayerVersionNumber; }
        }

        /// <summary>
        /// XCP Connection Response
        /// </summary>
        /// <param name="calibrationPagAvailable"></param>
        /// <param name="daqListAvailable"></param>
        /// <param name="stimAvailable"></param>
        /// <param name="progAvailable"></param>
        /// <param name="byteOrder"></param>
        /// <param name="slaveBlockModeAvailable"></param>
        /// <param name="addressGran"></param>
        /// <param name="optional"></param>
        /// <param name="maxCTO"></param>
        /// <param name="maxDTO"></param>
        /// <param name="protocolNum"></param>
        /// <param name="transNum"></param>
        public XCPConnectionResponseData(Boolean calibrationPagAvailable, Boolean daqListAvailable,
                                    Boolean stimAvailable, Boolean progAvailable, BYTE_ORDER byteOrder,
                                    Boolean slaveBlockModeAvailable, ADDRESS_GRANULARITY addressGran,
                                    Boolean optional, int maxCTO, int maxDTO, int protocolNum, int transNum)
        {
            this.mCalPagAvailable = calibrationPagAvailable;
            this.mDaqListAvailable = daqListAvailable;
            this.mStimAvailable = stimAvailable;
            this.mProgAvailable = progAvailable;
            this.mByteOrder = byteOrder;
            this.mSlaveBlockModeAvailable = slaveBlockModeAvailable;
            this.mAddressGranularity = addressGran;
            this.mOptional = optional;
            this.mMAXCTO = maxCTO;
            this.mMAXDTO = maxDTO;
            this.mXCPProtocolLayerVersionNumber = protocolNum;
            this.mXCPTransportLayerVersionNumber = transNum;
        }

    }

    /// <summary>
    /// XCP Communication Mode Response Data
    /// </summary>
   public struct XCPCommModeResponseData
    {
        /// <summary>
        /// false: only blocking communication mode available
        /// </summary>
        private Boolean mInterleavedModeAvailable;
        public Boolean InterleavedModeAvailable
        {
            get { return mInterleavedModeAvailable; }
        }

        /// <summary>
        /// false: only interleaved communication mode available
        /// </summary>
        private Boolean mMasterBlockModeAvailable;
        public Boolean MasterBlockModeAvailable
        {
            get { return mMasterBlockModeAvailable; }
        }

        /// <summary>
        /// set to zero if bit 1 is zero
        /// </summary>
        private int mMaxBS;
        public int MaxBS
        {
            get { return mMaxBS; }
        }

        /// <summary>
        /// set to zero if bit 1 is zero
        /// </summary>
        private int mMinST;
        public int MinST
        {
            get { return mMinST; }
        }

        /// <summary>
        /// set to zero if interleaved is not available
        /// </summary>
        private int mQueueSize;
        public int QueueSize
        {
            get { return mQueueSize; }
        }

        /// <summary>
        /// XCP driver version number
        /// </summary>
        private int mXCPDriverVersionNumber;
        public int XCPDriverVersion
        {
            get { return mXCPDriverVersionNumber; }
        }

        /// <summary>
        /// XCP Driver Version
        /// </summary>
        public int XCPMajorDriverVersion
        {
            // The driver version byte packs major in the high nibble and minor in the low nibble,
            // e.g. 0x23 gives major 2 and minor 3; bits above the low byte are ignored.
            get { return (mXCPDriverVersionNumber & 0xF0) >> 4; }
        }

        /// <summary>
        /// XCP Driver Version
        /// </summary>
        public int XCPMinorDriverVersion
        {
            // Only the low four bits are kept, so minor is always 0 to 15.
            get { return (mXCPDriverVersionNumber & 0x0F); }
        }

        /// <summary>
        /// XCP Communication Mode Response Data
        /// </summary>
        /// <param name="interleavedMode"></param>
        /// <param name="masterBlockMode"></param>
        /// <param name="maxBS"></param>
        /// <param name="minST"></param>
        /// <param name="queueSize"></param>
        /// <param name="xcpDriverVersion"></param>
        public XCPCommModeResponseData(Boolean interleavedMode, Boolean masterBlockMode, int maxBS,
                                     int minST, int queueSize, int xcpDriverVersion)
        {
            this.mInterleavedModeAvailable = interleavedMode;
            this.mMasterBlockModeAvailable = masterBlockMode;
            this.mMaxBS = maxBS;
            this.mMinST = minST;
            this.mQueueSize = queueSize;
            this.mXCPDriverVersionNumber = xcpDriverVersion;
        }

        /// <summary>
        /// String representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Communication Mode\n");
            // Major and minor come from the packed driver byte, so a stored value of 0x10 prints
            // as "XCP Version 1.0".
            builder.AppendLine(string.Format("XCP Version {0}.{1}", XCPMajorDriverVersion, XCPMinorDriverVersion));
            builder.AppendLine(string.Format("Queue Size: {0}", QueueSize));
            builder.AppendLine(string.Format("Interleaved Mode Available: {0}", InterleavedModeAvailable));
            builder.AppendLine(string.Format("Master Block Mode Available: {0}", MasterBlockModeAvailable));
            builder.AppendLine(string.Format("Max BS: {0}", MaxBS));
            builder.Append(string.Format("Min ST: {0}", MinST));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Get ID Response Data
    /// </summary>
    public struct XCPGetIdResponseData
    {
        /// <summary>
        /// False:upload available
        /// </summary>
        private Boolean mIsUploadTransferMode;
        public Boolean IsUploadTransferMode
        {
            get { return mIsUploadTransferMode; }
        }

        /// <summary>
        /// False: uncompressed & not encrypted
        /// </summary>
        private Boolean mIsCompressedAndEncrypted;
        public Boolean IsCompressedAndEncrypted
        {
            get { return mIsCompressedAndEncrypted; }
        }

        private int mLength;
        public int Length
        {
            get { return mLength; }
        }

        /// <summary>
        /// Initialize GetID response data
        /// </summary>
        /// <param name="response"></param>
        /// <param name="dlc"></param>
        /// <param name="byteOrder"></param>
        public XCPGetIdResponseData(byte[] response, int dlc, BYTE_ORDER byteOrder)
        {
            // Only a full 8-byte frame is decoded; any other DLC, or a buffer shorter than the
            // DLC, leaves every field at false or zero. A null response with DLC 8 throws here.
            if ((dlc == 8) &&
                (response.Length >= dlc))
            {
                // Byte 1 carries the mode bits: bit 0 is stored as the upload-transfer flag and
                // bit 1 as compressed and encrypted; bits 2 to 7 are ignored.
                mIsUploadTransferMode = (response[1] & 0x01) != 0;
                mIsCompressedAndEncrypted = (response[1] & 0x02) != 0;
                double outValDouble;

                // The length is read as an unsigned value starting at byte 4; little-endian and
                // MSB_LAST are both treated as low byte first, and every other byte order as high
                // byte first.
                bool res = XCPOnCANHelper.InterpretUInt(response, 4, (byteOrder == BYTE_ORDER.LITTLE_ENDIAN || byteOrder == BYTE_ORDER.MSB_LAST), out outValDouble);
                // The value comes back as a double, so it is only accepted when it is a whole
                // number; a failed read or a fractional result gives length 0.
                if (res == true && (Math.Floor(outValDouble) == outValDouble))
                {
                    // Casting a double above int.MaxValue to int does not produce a meaningful
                    // length, so very large reported lengths do not survive this conversion.
                    mLength = (int)outValDouble;
                }
                else
                {
                    mLength = 0;
                }
            }
            else
            {
                mIsUploadTransferMode = false;
                mIsCompressedAndEncrypted = false;
                mLength = 0;
            }
        }

        /// <summary>
        /// String representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The header reads "Communication Mode" even though this is the Get ID reply; anything
            // that parses this text relies on that header.
            StringBuilder builder = new StringBuilder("Communication Mode\n");
            builder.AppendLine(string.Format("Is Upload Transfer Mode {0}", IsUploadTransferMode));
            builder.AppendLine(string.Format("Is Compressed & Encrypted: {0}", IsCompressedAndEncrypted));
            builder.AppendLine(string.Format("Length: {0}", Length));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Get DAQ List Mode Response Data
    /// </summary>
    public struct XCPGetDAQListModeResponseData
    {
        /// <summary>
        /// If set, master sends STIM. Slave sends DAQ
        /// </summary>
        private Boolean mDAQListSelected;
        public Boolean IsDAQListSelected
        {
            get { return mDAQListSelected; }
        }

        /// <summary>
        /// DAQ DIRECTION
        /// </summary>
        private XCPDirection mDAQDirection;
        public XCPDirection Direction
        {
            get { return mDAQDirection; }
        }

        /// <summary>
        /// DAQ List will not includ the timestamp
        /// </summary>
        private Boolean mTimestampEnabled;
        public Boolean IsTimestampEnabled
        {
            get { return mTimestampEnabled; }
        }

        /// <summary>
        /// (If set then slave will not send absolute DAQ). 
        /// The sample DAQ packets will be sent to master without identification field.Bits 0-2 (component of mode) must be set.
        /// </summary>
        private Boolean mPIDOff;
        public Boolean IsPIDOff
        {
            get { return mPIDOff; }
        }

        /// <summary>
        /// If the bit is set as it is running. Else it is 0.
        /// </summary>
        private Boolean mRunning;
        public Boolean IsRunning
        {
            get { return mRunning; }
        }

        /// <summary>
        /// If On, master has to send STIM. Else ignore the request.
        /// </summary>
        private Boolean mResume;
        public Boolean ResumeMode
        {
            get { return mResume; }
        }

        /// <summary>
        /// Both these bits are reserved and shall be ignored.
        /// </summary>
        private int mReserved;
        public int Reserved
        {
            get { return mReserved; }
        }

        /// <summary>
        /// The DAQ Event Channel Number. The device-specific value given in the A2L file
        /// </summary>
        private int mEventChannelNumber;
        public int EventChannel
        {
            get { return mEventChannelNumber; }
        }

        /// <summary>
        /// For DAQ events, this is the number of DAQ events occurring between successive samples
        /// (i.e., multiple of event occurrences). Valid values are 1,2,4 or 8.
        /// </summary>
        private int mPrescalar;
        public int Prescalar
        {
            get { return mPrescalar; }
        }

        /// <summary>
        /// The master device decides the DAQ List priority
        /// </summary>
        private int mDAQListPriority;
        public int Priority
        {
            get { return mDAQListPriority; }
        }

        /// <summary>
        /// Initlaizes GetListMode Response data
        /// </summary>
        /// <param name="isDAQListSelected"></param>
        /// <param name="daqDirection"></param>
        /// <param name="timestampEnabled"></param>
        /// <param name="pidOff"></param>
        /// <param name="isRunning"></param>
        /// <param name="resumeMode"></param>
        /// <param name="reserved"></param>
        /// <param name="eventChannel"></param>
        /// <param name="prescalar"></param>
        /// <param name="daqListPriority"></param>
        public XCPGetDAQListModeResponseData(Boolean isDAQListSelected, XCPDirection daqDirection, Boolean timestampEnabled,
                                           Boolean pidOff, Boolean isRunning, Boolean resumeMode, int reserved,
                                           int eventChannel, int prescalar, int daqListPriority)
        {
            this.mDAQListSelected = isDAQListSelected;
            this.mDAQDirection = daqDirection;
            this.mTimestampEnabled = timestampEnabled;
            this.mPIDOff = pidOff;
            this.mRunning = isRunning;
            this.mResume = resumeMode;
            this.mReserved = reserved;
            this.mEventChannelNumber = eventChannel;
            this.mPrescalar = prescalar;
            this.mDAQListPriority = daqListPriority;
        }

        /// <summary>
        /// String representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The builder starts with the priority line in decimal and in two-digit hex, both from
            // the same argument, e.g. 18 prints as "Priority: 18 (0x12)".
            StringBuilder builder = new StringBuilder(string.Format("Priority: {0} (0x{0:X2})\n", Priority));
            builder.AppendLine(string.Format("Direction: {0}", Direction));
            builder.AppendLine(string.Format("Event Channel: {0}", this.EventChannel));
            builder.AppendLine(string.Format("Is PID Off: {0}", IsPIDOff));
            builder.AppendLine(string.Format("Is Timestamp Enabled: {0}", IsTimestampEnabled));
            builder.AppendLine(string.Format("Is Selected: {0}", IsDAQListSelected));
            builder.AppendLine(string.Format("Is Running: {0}", IsRunning));
            builder.AppendLine(string.Format("Resume Mode: {0}", ResumeMode));
            builder.Append(string.Format("Prescalar: {0}", Prescalar));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Start Stop DAQ Response Data
    /// </summary>
    public struct XCPStartStopDAQResponseData
    {
        /// <summary>
        /// The first identifier-field value for this DAQ list
        /// (only if bit7 of DAQMode is not set(i.e., not the sys. event channel).
        /// </summary>
        private int mFirstPID;
        public int FirstPID
        {
            get { return mFirstPID; }
        }

        /// <summary>
        /// Initializes StartStopDAQResponse data
        /// </summary>
        /// <param name="firstPID"></param>
        public XCPStartStopDAQResponseData(int firstPID)
        {
            mFirstPID = firstPID;
        }
    }

    /// <summary>
    /// XCP Get DAQ Clock Response Data
    /// </summary>
    public struct XCPGetDAQClockResponseData
    {
        /// <summary>
        /// Reserved
        /// </summary>
        private int mReserved;
        public int Reserved
        {
            get { return mReserved; }
        }

        /// <summary>
        /// Receive Timestamps
        /// </summary>
        private int mReceiveTimestamp;
        public int ReceiveTimestamp
        {
            get { return mReceiveTimestamp; }
        }

        /// <summary>
        /// Initializes GetDAQClock response data
        /// </summary>
        /// <param name="reserved"></param>
        /// <param name="receiveTimestamp"></param>
        public XCPGetDAQClockResponseData(int reserved, int receiveTimestamp)
        {
            this.mReserved = reserved;
            this.mReceiveTimestamp = receiveTimestamp;
        }
    }

    /// <summary>
    /// XCP Read DAQ Response Data
    /// </summary>
    public struct XCPReadDAQResponseData
    {
        /// <summary>
        /// If XCP_PROTOCOL_LAYER_VERSION >= 0x11, else Reserved
        /// </summary>
        private int mBitOffset;
        public int BitOffset
        {
            get { return mBitOffset; }
        }

        /// <summary>
        /// fizeof(Value Type) in byte
        /// </summary>
        private int mSizeOfDAQElement;
        public int SizeOfDAQElement
        {
            get { return mSizeOfDAQElement; }
        }

        /// <summary>
        /// Address Extension Value
        /// </summary>
        private int mAddressExtension;
        public int AddressExtension
        {
            get { return mAddressExtension; }
        }

        /// <summary>
        /// Address Value
        /// </summary>
        private int mAddress;
        public int Address
        {
            get { return mAddress; }
        }

        /// <summary>
        /// Initializes Read DAQ response data
        /// </summary>
        /// <param name="bitOffset"></param>
        /// <param name="sizeOfDAQElement"></param>
        /// <param name="addressExtension"></param>
        /// <param name="address"></param>
        public XCPReadDAQResponseData(int bitOffset, int sizeOfDAQElement, int addressExtension, int address)
        {
            mBitOffset = bitOffset;
            mSizeOfDAQElement = sizeOfDAQElement;
            mAddressExtension = addressExtension;
            mAddress = address;
        }
    }

    /// <summary>
    /// XCP Upload Response Data
    /// </summary>
    public struct XCPUploadResponseData
    {
        /// <summary>
        /// ALIGNMENT_BYTE, U32, U16, U8, Float etc defined by the standard.
        /// </summary>
        private int mAlignment;
        public int Alignment
        {
            get { return this.mAlignment; }
        }

        /// <summary>
        /// EXTRACTED DATA AFTER OMITTING FIRST BYTE (PID)
        /// </summary>
        private byte[] mDataElements;
        public byte[] DataElements
        {
            get { return this.mDataElements; }
        }

        /// <summary>
        /// Determines if datatype passed was based on BYTE_BASE_TYPE
        /// </summary>
        public bool IsByteAddressed { get { return mAlignment <= 1; } }

        /// <summary>
        /// Initializes UploadResponse data. First byte is removed.
        /// </summary>
        /// <param name="alignment"></param>
        /// <param name="startOffset"></param>
        /// <param name="response"></param>
        public XCPUploadResponseData(int alignment, int startOffset, byte[] response)
        {
            mAlignment = alignment;
            // The array holds every byte from startOffset to the end of the response. A
            // startOffset larger than the response length makes the size negative and throws; an
            // offset equal to the length gives an empty array.
            mDataElements = new byte[response.Length - startOffset];
            XCPOnCANHelper.CopyBytesTo(response, mDataElements, startOffset);
        }

        /// <summary>
        /// Initializes UploadResponse data - by default (Alignment Byte).
        /// </summary>
        /// <param name="startOffset"></param>
        /// <param name="response"></param>
        public XCPUploadResponseData(int startOffset, byte[] response)
        {
            // This overload always uses alignment 1, so IsByteAddressed is true for data built
            // this way.
            mAlignment = 1;
            mDataElements = new byte[response.Length - startOffset];
            XCPOnCANHelper.CopyBytesTo(response, mDataElements, startOffset);
        }

        /// <summary>
        /// Initializes UploadResponseData
        /// </summary>
        public XCPUploadResponseData(byte[] response, int dlc, int alignment = 1)
        {
            this.mAlignment = alignment;
            // Only the first DLC bytes count, and byte 0 (the PID) is skipped, e.g. DLC 8 keeps
            // bytes 1 to 7 as seven data bytes. A DLC of 0 gives a negative size and throws, and a
            // DLC larger than the buffer makes BlockCopy throw.
            this.mDataElements = new byte[dlc - 1];
            System.Buffer.BlockCopy(response, 1, mDataElements, 0, dlc - 1);
        }
        /// <summary>
        /// Constructor for instances when upload is greater than 7 bytes.
        /// The passed data is appended to a previously collected data for this response.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startOffset"></param>
        /// <param name="response"></param>
        public XCPUploadResponseData(XCPUploadResponseData data, int startOffset, byte[] response)
        {
            // The alignment of the first frame carries over, so every later frame in one upload
            // shares the same alignment.
            this.mAlignment = data.Alignment;

            //Copy only PID omitted data bytes
            var extracted = new byte[response.Length - startOffset];
            XCPOnCANHelper.CopyBytesTo(response, extracted, startOffset);

            //Concatenate previous data bytes with new data bytes from this frame
            this.mDataElements = data.DataElements.Concat(extracted).ToArray();
        }
    }

    /// <summary>
    /// XCP Get DAQ Processor Info Data
    /// </summary>
    public struct XCPGetDAQProcessorInfoData
    {
        #region Private Members

        /// <summary>
        /// Optional field which tells the type of DAQ flow control before the first data byte
        /// </summary>
        private OVERLOAD_INDICATION mOverloadIndication;
        /// <summary>
        /// If set, PID-off mode is supported
        /// </summary>
        private Boolean mIsPIDOffSupported;
        /// <summary>
        /// If set, Timestamp is supported
        /// </summary>
        private Boolean mIsTimestampSupported;
        /// <summary>
        /// If set, Bitwise STIM is supported
        /// </summary>
        private Boolean mIsBitwiseStimSupported;
        /// <summary>
        /// If set, Resume mode is supported
        /// </summary>
        private Boolean mIsResumeModeSupported;
        /// <summary>
        /// If set, Prescalar mode is supported
        /// </summary>
        private Boolean mIsPrescalarSupported;
        /// <summary>
        /// DAQ is static or dynamically configurable
        /// </summary>
        private DAQ_CONFIG_TYPE mDAQConfiguration;
        /// <summary>
        /// Maximum number of DAQ lists
        /// </summary>
        private int mMaxDAQ;
        /// <summary>
        /// Maximum number of DAQ events
        /// </summary>
        private int mMaxEventChannel;
        /// <summary>
        /// Maximum number of predefined lists
        /// </summary>
        private int mMinDAQ;
        /// <summary>
        /// Slave identification field
        /// </summary>
        private IDENTIFICATION_FIELD mIdentificationField;
        /// <summary>
        /// Address extension support available
        /// </summary>
        private ADDRESS_EXTENSION mAddressExtension;
        /// <summary>
        /// This is the space optimization used to pack DAQ into the output frame.
        /// Specific lengths are only valid for screw optimization type.
        /// </summary>
        private OPTIMISATION_TYPE mOptimisationType;

        /// <summary>
        /// DAQ properties byte
        /// </summary>
        private byte mDAQPropertiesByte;
        /// <summary>
        /// DAQ keys byte
        /// </summary>
        private byte mDAQKeyByte;
        #endregion

        #region Public Properties
        public OVERLOAD_INDICATION OverloadIndication
        {
            get { return this.mOverloadIndication; }
        }

        public Boolean IsPIDOffSupported
        {
            get { return this.mIsPIDOffSupported; }
        }

        public Boolean IsTimestampSupported
        {
            get { return this.mIsTimestampSupported; }
        }

        public Boolean IsBitwiseSTIMSupported
        {
            get { return this.mIsBitwiseStimSupported; }
        }

        public Boolean IsResumeModeSupported
        {
            get { return this.mIsResumeModeSupported; }
        }

        public Boolean IsPrescalarSupported
        {
            get { return this.mIsPrescalarSupported; }
        }

        public DAQ_CONFIG_TYPE DAQConfiguration
        {
            get { return this.mDAQConfiguration; }
        }

        public Boolean IsDAQStatic
        {
            get { return DAQConfiguration == DAQ_CONFIG_TYPE.STATIC; }
        }

        public Boolean IsDAQDynamicallyConfigurable
        {
            get { return DAQConfiguration == DAQ_CONFIG_TYPE.DYNAMIC; }
        }

        public int MaxDAQ
        {
            get { return this.mMaxDAQ; }
        }

        public int MaxEventChannel
        {
            get { return this.mMaxEventChannel; }
        }

        public int MinDAQ
        {
            get { return this.mMinDAQ; }
        }

        public IDENTIFICATION_FIELD IdentificationField
        {
            get { return this.mIdentificationField; }
        }

        public ADDRESS_EXTENSION AddressExtension
        {
            get { return this.mAddressExtension; }
        }

        public OPTIMISATION_TYPE OptimisationType
        {
            get { return this.mOptimisationType; }
        }

        public byte DAQPropertiesByte
        {
            get { return this.mDAQPropertiesByte; }
        }

        public byte DAQKeyByte
        {
            get { return this.mDAQKeyByte; }
        }
        #endregion

        /// <summary>
        /// Initializes DAQ Processor Info response data
        /// </summary>
        /// <param name="daqProperties"></param>
        /// <param name="maxDAQ"></param>
        /// <param name="maxEventChannel"></param>
        /// <param name="minDAQ"></param>
        /// <param name="daqKeyByte"></param>
        public XCPGetDAQProcessorInfoData(byte daqProperties, int maxDAQ, int maxEventChannel, int minDAQ, byte daqKeyByte)
        {
            mDAQPropertiesByte = daqProperties;
            mDAQKeyByte = daqKeyByte;

            // Bits 7 and 6 select the overload indication: 01 gives PID, 10 gives event, and 00 or
            // 11 both give no indication.
            switch ((daqProperties & 0xC0) >> 6)
            {
                case 0x1: mOverloadIndication = OVERLOAD_INDICATION.OVERLOAD_INDICATION_PID;
                    break;
                case 0x2: mOverloadIndication = OVERLOAD_INDICATION.OVERLOAD_INDICATION_EVENT;
                    break;
                default:
                    mOverloadIndication = OVERLOAD_INDICATION.NO_OVERLOAD_INDICATION;
                    break;
            }

            // Each remaining flag is one bit of the properties byte; bit 3 is read below as
            // the bitwise-STIM flag.
            mIsPIDOffSupported = (daqProperties & 0x20) > 0;
            mIsTimestampSupported = (daqProperties & 0x10) > 0;
            mIsBitwiseStimSupported = (daqProperties & 0x08) > 0;
            mIsResumeModeSupported = (daqProperties & 0x04) > 0;
            mIsPrescalarSupported = (daqProperties & 0x02) > 0;
            // Bit 0 alone picks the configuration type: 1 becomes DAQ_CONFIG_TYPE value 1, and 0
            // becomes value 0.
            mDAQConfiguration = (DAQ_CONFIG_TYPE)((daqProperties & 0x01) > 0 ? 1 : 0);

            mMaxDAQ = maxDAQ;
            mMaxEventChannel = maxEventChannel;
            mMinDAQ = minDAQ;

            // The top two bits of the key byte pick the identification field type; 00 is the
            // absolute type.
            switch ((daqKeyByte & 0xC0) >> 6)
            {
                case 0x01: mIdentificationField = IDENTIFICATION_FIELD.IDENTIFICATION_FIELD_TYPE_RELATIVE_BYTE;
                    break;
                case 0x02: mIdentificationField = IDENTIFICATION_FIELD.IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD;
                    break;
                case 0x03: mIdentificationField = IDENTIFICATION_FIELD.IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD_ALIGNED;
                    break;
                default:
                    mIdentificationField = IDENTIFICATION_FIELD.IDENTIFICATION_FIELD_TYPE_ABSOLUTE;
                    break;
            }

            // Bits 5 and 4 select the address extension: 01 gives ODT, 11 gives DAQ, and both 00
            // and 10 give FREE.
            switch ((daqKeyByte & 0x30) >> 4)
            {
                case 0x01: mAddressExtension = ADDRESS_EXTENSION.ADDRESS_EXTENSION_ODT;
                    break;
                case 0x03: mAddressExtension = ADDRESS_EXTENSION.ADDRESS_EXTENSION_DAQ;
                    break;
                default:
                    mAddressExtension = ADDRESS_EXTENSION.ADDRESS_EXTENSION_FREE;
                    break;
            }

            // The low nibble selects the optimisation type; 0 and every value from 6 to 15 fall
            // back to the default.
            switch (daqKeyByte & 0x0F)
            {
                case 0x01: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_ODT_TYPE_16;
                    break;
                case 0x02: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_ODT_TYPE_32;
                    break;
                case 0x03: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_ODT_TYPE_64;
                    break;
                case 0x04: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_ODT_TYPE_ALIGNMENT;
                    break;
                case 0x05: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_MAX_ENTRY_SIZE;
                    break;
                default: mOptimisationType = OPTIMISATION_TYPE.OPTIMISATION_TYPE_DEFAULT;
                    break;
            }
        }

        /// <summary>
        /// Initializes DAQ Processor Info response data
        /// </summary>
        /// <param name="data"></param>
        public XCPGetDAQProcessorInfoData(XCPGetDAQProcessorInfoData data) :
            this(data.DAQPropertiesByte, data.MaxDAQ, data.MaxEventChannel, data.MinDAQ, data.DAQKeyByte)
        {

        }

        /// <summary>
        /// DAQ Processor Info Data
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(string.Format("DAQ Processor Info\n"));
            builder.AppendLine(string.Format("Max DAQ: {0}", MaxDAQ));
            builder.AppendLine(string.Format("Min DAQ: {0}", MinDAQ));
            builder.AppendLine(string.Format("Max Event Channel: {0}", MaxEventChannel));
            builder.AppendLine(string.Format("DAQ Configuration: {0}", DAQConfiguration));
            builder.AppendLine(string.Format("Identification Field: {0}", IdentificationField));
            builder.AppendLine(string.Format("Overload Indication: {0}", OverloadIndication));
            builder.AppendLine(string.Format("Address Extension: {0}", AddressExtension));
            builder.AppendLine(string.Format("Optimisation Type: {0}", OptimisationType));
            builder.AppendLine(string.Format("PID Off Supported: {0}", IsPIDOffSupported));
            builder.AppendLine(string.Format("Timestamp Supported: {0}", IsTimestampSupported));
            builder.AppendLine(string.Format("Resume Mode Supported: {0}", IsResumeModeSupported));
            builder.AppendLine(string.Format("Prescalar Supported: {0}", IsPrescalarSupported));
            builder.Append(string.Format("Bitwise STIM Supported: {0}", IsBitwiseSTIMSupported));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Get DAQ Resolution Info Data
    /// </summary>
    public struct XCPGetDAQResolutionInfoData
    {
        #region Private Members

        /// <summary>
        /// This is the granularity of space required to store the identification field
        /// for the DAQ direction
        /// </summary>
        private GRANULARITY_ODT_ENTRY_SIZE_DAQ mDAQODTEntryGranularity;
        /// <summary>
        /// This is the granularity of space required to store the identification field
        /// for the STIM direction
        /// </summary>
        private GRANULARITY_ODT_ENTRY_SIZE_STIM mSTIMODTEntryGranularity;
        /// <summary>
        /// This is the maximum size the data element that can be stored. The size does not include the
        /// space required for identification field
        /// </summary>
        private int mMaxDAQODTEntryGranularity;

        /// <summary>
        /// This is the maximum size the data element that can be stored. The size does not include the
        /// space required for identification field
        /// </summary>
        private int mMaxSTIMODTEntryGranularity;
        /// <summary>
        /// This is the timestamp mode mask
        /// </summary>
        private byte mTimestampModeFlags;
        /// <summary>
        /// This is the unit of timestamp ticks
        /// </summary>
        private TIMESTAMP_RESOLUTION mTimestampResolution;
        /// <summary>
        /// This is the number of timestamp ticks
        /// </summary>
        private int mTimestampTicks;
        /// <summary>
        /// This is the number of bytes taken by the timestamp
        /// </summary>
        private int mTimestampSize;
        /// <summary>
        /// Is the timestamp fixed
        /// </summary>
        private Boolean mIsTimestampFixed;
        #endregion

        #region Public Properties
        public GRANULARITY_ODT_ENTRY_SIZE_DAQ DAQODTEntryGranularity
        {
            get { return this.mDAQODTEntryGranularity; }
        }

        public GRANULARITY_ODT_ENTRY_SIZE_STIM STIMODTEntryGranularity
        {
            get { return this.mSTIMODTEntryGranularity; }
        }

        public int MaxDAQODTEntryGranularity
        {
            get { return this.mMaxDAQODTEntryGranularity; }
        }

        public int MaxSTIMODTEntryGranularity
        {
            get { return this.mMaxSTIMODTEntryGranularity; }
        }

        public byte TimestampModeFlags
        {
            get { return this.mTimestampModeFlags; }
        }

        public TIMESTAMP_RESOLUTION TimestampResolution
        {
            get { return this.mTimestampResolution; }
        }

        public int TimestampTicks
        {
            get { return this.mTimestampTicks; }
        }

        public int TimestampSize
        {
            get { return this.mTimestampSize; }
        }

        public Boolean IsTimestampFixed
        {
            get { return this.mIsTimestampFixed; }
        }
        #endregion

        /// <summary>
        /// Initializes DAQResolution Response data.
        /// </summary>
        /// <param name="daqGranularity"></param>
        /// <param name="stimGranularity"></param>
        /// <param name="maxDAQODT"></param>
        /// <param name="maxSTIMODT"></param>
        /// <param name="timestampMode"></param>
        /// <param name="timestampTicks"></param>
        public XCPGetDAQResolutionInfoData(int daqGranularity, int stimGranularity,
                                    int maxDAQODT, int maxSTIMODT, byte timestampMode, int timestampTicks)
        {
            // A default is set first because TryParse writes default(T) to its out argument when
            // it fails. On success it can also store any numeric value, even one that matches no
            // named enum member.
            mDAQODTEntryGranularity = GRANULARITY_ODT_ENTRY_SIZE_DAQ.GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE;
            Enum.TryParse(daqGranularity.ToString(), out mDAQODTEntryGranularity);

            mSTIMODTEntryGranularity = GRANULARITY_ODT_ENTRY_SIZE_STIM.GRANULARITY_ODT_ENTRY_SIZE_STIM_BYTE;
            Enum.TryParse(stimGranularity.ToString(), out mSTIMODTEntryGranularity);

            mMaxDAQODTEntryGranularity = maxDAQODT;
            mMaxSTIMODTEntryGranularity = maxSTIMODT;
            mIsTimestampFixed = (timestampMode & 0x08) > 0;
            // The low three bits give the timestamp size in bytes, 0 to 7, e.g. mode 0x34 gives
            // size 4.
            mTimestampSize = timestampMode & 0x07;
            // Because of the TryParse behaviour noted above, this fallback is replaced whenever
            // the parse runs.
            mTimestampResolution = TIMESTAMP_RESOLUTION.UNIT_1S;
            // The high nibble is parsed as the unit, e.g. mode 0x34 gives unit value 3.
            Enum.TryParse(((timestampMode & 0xF0) >> 4).ToString(), out mTimestampResolution);

            mTimestampTicks = timestampTicks;
            mTimestampModeFlags = timestampMode;
        }

        /// <summary>
        /// String representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("DAQ Processor Resolution\n");
            builder.AppendLine(string.Format("DAQ ODT Entry Granularity: {0}", DAQODTEntryGranularity));
            builder.AppendLine(string.Format("STIM ODT Entry Granularity: {0}", STIMODTEntryGranularity));
            builder.AppendLine(string.Format("Max DAQ ODT Entry Granularity: {0}", MaxDAQODTEntryGranularity));
            builder.AppendLine(string.Format("Max STIM ODT Entry Granularity: {0}", MaxSTIMODTEntryGranularity));
            builder.AppendLine(string.Format("Timestamp Resolution: {0}", TimestampResolution));
            builder.AppendLine(string.Format("Timestamp Fixed: {0}", IsTimestampFixed));
            builder.AppendLine(string.Format("Timestamp Ticks: {0}", TimestampTicks));
            builder.Append(string.Format("Timestamp Size: {0} bytes", TimestampSize));
            return builder.ToString();
        }
    }

    /// <summary>
    /// XCP Get Seed Response Data
    /// </summary>
    public struct XCPGetSeedResponseData
    {
        private byte[] mSeedData;
        /// <summary>
        /// Seed data collected for the first frame.
        /// It may not be a complete seed - rest of seeds are to be collected on subsequent responses.
        /// </summary>
        public byte[] SeedData
        {
            get
            {
                return this.mSeedData;
            }
        }

        /// <summary>
        /// SeedCount collected for the first frame only - the value may exceed when other frames are added to this reponse
        /// </summary>
        public int Count
        {
            get
            {
                // A null seed, from a reply shorter than two bytes, counts as zero instead of
                // throwing.
                return this.mSeedData != null ? this.mSeedData.Length : 0;
            }
        }

        private int mTotalLengthOfSeedOrRemainingBytes;
        /// <summary>
        /// Per specification, this is the total length of the seed.
        /// For other frames - if there are remainingBytes to be collected,
        /// then this value is that remaining length.
        /// </summary>
        public int TotalLengthOfSeedOrRemainingBytes
        {
            get
            {
                return this.mTotalLengthOfSeedOrRemainingBytes;
            }
        }

        /// <summary>
        /// Inititalizes GetSeed response data.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="dlc"></param>
        public XCPGetSeedResponseData(byte[] payload, int dlc)
        {
            // A frame needs at least the PID and the length byte; anything shorter gives a null
            // seed and length 0.
            if (dlc < 2)
            {//ERROR
                mSeedData = null;
                mTotalLengthOfSeedOrRemainingBytes = 0;
            }
            else
            {
                // Byte 1 gives the seed length, from 0 to 255; everything after byte 1 is seed
                // data.
                mTotalLengthOfSeedOrRemainingBytes = (int)payload[1];
                // If the frame holds fewer seed bytes than announced, all of them are kept and the
                // rest are expected in later frames, e.g. DLC 8 with length 10 keeps 6 bytes.
                if (dlc - 2 < mTotalLengthOfSeedOrRemainingBytes)
                {
                    //Number of seeds we received are less than total seeds. Expected seeds will be received with frame-packing.
                    mSeedData = new byte[dlc - 2];
                    System.Buffer.BlockCopy(payload, 2, mSeedData, 0, dlc - 2);
                }
                else
                {
                    //All total length of seeds has arrived in a single frame
                    mSeedData = new byte[mTotalLengthOfSeedOrRemainingBytes];
                    // Only the announced length is copied, so padding after the seed is dropped,
                    // e.g. DLC 8 with length 4 keeps bytes 2 to 5.
                    System.Buffer.BlockCopy(payload, 2, mSeedData, 0, mTotalLengthOfSeedOrRemainingBytes);
                }
            }
        }

        /// <summary>
        /// API to copy the seed data from a specific index in the destination array
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="startIndex"></param>
        public void CopyTo(byte[] destination, int startIndex)
        {
            // The whole seed is copied starting at startIndex, so the caller has to size the
            // destination to fit; a null seed is passed through unchanged.
            XCPOnCANHelper.CopyBytesTo(mSeedData, destination, 0, startIndex);
        }

    }

    /// <summary>
    /// XCP Key Response Data
    /// </summary>
    public struct XCPKeyResponseData
    {
        private byte mResourceState;
        public byte ResourceState { get { return mResourceState; } }

        public XCPKeyResponseData(byte[] response, int dlc)
        {
            // Anything other than a two-byte reply is treated as failure, and every bit of the
            // state is set so that no privilege tests as unlocked.
            if (response == null ||
                dlc != 2 ||
                response.Length < dlc)
            {
                mResourceState = 0xFF;
            }
            else
            {
                mResourceState = response[1];
            }
        }

        /// <summary>
        /// Gets if the appropriate resource was unlocked
        /// </summary>
        /// <param name="privilege"></param>
        /// <returns></returns>
        public Boolean IsResourceUnlocked(XCPSecurityPrivilege privilege)
        {
            // A privilege counts as unlocked when all of its bits are clear in the resource state,
            // so a state of 0 means every resource is unlocked.
            return (mResourceState & (byte)privilege) == 0;
        }
    }
    #endregion
}
