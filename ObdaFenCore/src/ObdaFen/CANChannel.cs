using System;

namespace ObdaFen
{

    /// <summary>
    /// Represents a CAN Channel. Holds multiple information about the channel, such as the hardware version, firmware version, hardware type, name, and channel id
    /// </summary>
    public class CANChannel
    {
        private string mName;						// The name of the members of the channel
        private int mNumber;						// The Channel Number
        private int mHWVersion;						// The hardware Version, represented as an Int.
        private int mFWVersion;						// The Firmware Version, represented as an Int.
        private string mTransType;					// The transceiver type, represented as a string
        private bool mConnected;					// Whether or not connected. Not based on kvaser hardware, for testing purpose
        private System.Threading.AutoResetEvent mRXMessageAutoResetEvent;							// The event to trigger whenever we recieve a RX message
        private int[] mAcceptanceRange;				// The Rx Acceptance Range
        private int mMask;							// The numeric mask for gathering specific CAN addr.
        private int mMaskCode;						// Is extended or standard frame.
        private int mRXNotifyThreshold;             // How many Rx frames before triggering event notification
        private int mBaudRate;						// Baud rate of the channel
        private int mHandle;						// Handle of the channel
        /// <summary>
        /// How many Rx frames before triggering event notification
        /// </summary>
        public int RXNotifyThreshold
        {
            // Values of zero or less are ignored without error, so the threshold keeps its
            // previous value. A new channel starts at 1.
            get { return mRXNotifyThreshold; }
            set
            {
                // prevent from being set to an invalid value
                if (value > 0)
                {
                    mRXNotifyThreshold = value;
                }
            }
        }

        /// <summary>
        /// The event used to trigger a RXCANMessage. 
        /// </summary>
        public System.Threading.AutoResetEvent RXCANMessageEventTrigger
        {
            get { return mRXMessageAutoResetEvent; }
            set { mRXMessageAutoResetEvent = value; }
        }

        /// <summary>
        /// The mask code. An error checking tool.
        /// </summary>
        public int MaskCode
        {
            get { return mMaskCode; }
            set { mMaskCode = value; }
        }
        /// <summary>
        /// The mask. An error checking tool.
        /// </summary>
        public int Mask
        {
            get { return mMask; }
            set { mMask = value; }
        }

        /// <summary>
        /// Both this initializer and the constructor make extended frames the default.
        /// </summary>
        private bool mIsExtended = true;
        /// <summary>
        /// Whether or not this channel supports extended frames or regular
        /// </summary>
        public bool IsExtended
        {
            get { return mIsExtended; }
            set { mIsExtended = value; }
        }
        /// <summary>
        /// T; The acceptance range
        /// </summary>
        public int[] RXAcceptanceRange
        {
            // The caller gets the same array this channel holds, so changing its elements changes
            // the channel's range.
            get { return mAcceptanceRange; }
            set { mAcceptanceRange = value; }
        }
        /// <summary>
        /// T: Gets/Sets the Name
        /// </summary>
        public String Name { get { return mName; }
            // Null is accepted here. ToString treats a null name the same as an empty one.
            set { mName = value; }
        }
        /// <summary>
        /// T: Gets/Sets the HW Version
        /// </summary>
        public int HWVersion { get { return mHWVersion; }
            set { mHWVersion = value; }
        }
        /// <summary>
        /// T: Gets/Sets the FW Version
        /// </summary>
        public int FWVersion
        {
            get { return mFWVersion; }
            set { mFWVersion = value; }

        }
        /// <summary>
        /// T: Gets/Sets the Channel
        /// </summary>
        public int Channel
        {
            get { return mNumber; }
            set { mNumber = value; }
        }

        /// <summary>
        /// T: Receives if this channel is Connected or not.
        /// </summary>
        public bool ConnectionStatus{
            get{return mConnected;}
            set{mConnected = value;}
        }
        /// <summary>
        /// T: reads the transciever type. does not allow arbitrary setting of the text.
        /// </summary>
        public string TransceiverType{
			// There is no setter, so this text only changes through SetTransceiverType.
			get{return mTransType;}
		}
        /// <summary>
        /// T: Receives the boadrate
        /// </summary>
        public int BaudRate
        {
            get { return mBaudRate; }
            set { mBaudRate = value;}
        }
        /// <summary>
        /// Gets/Sets the channel handle
        /// </summary>
        public int Handle
        {
            get { return mHandle; }
            set { mHandle = value; }
        }
        #region Constructors
        /// <summary>
        /// C.Tor. Determines what the value of the channel defaults to if no other values are specified
        /// Needed to make this explicit. Error checking.
        /// </summary>
        public CANChannel(Int32 number)
        {
            mNumber = number;
            mName = "";
            // Versions and the handle start at -1, which keeps an unset value apart from a real
            // value of 0.
            HWVersion = -1;
            FWVersion = -1;
            mTransType = "Unknown";
            mConnected = false;
            // The range starts with two elements, from 0 to 0x3FFFFFFF. This is the default until
            // RXAcceptanceRange is replaced.
            mAcceptanceRange = new int[] { 0, 0x3FFFFFFF };
            mRXNotifyThreshold = 1;
            mRXMessageAutoResetEvent = null;
            mBaudRate = 0;
            mHandle = -1;
            mIsExtended = true;
        }

        /// <summary>
        /// C.Tor. Called when threshold for Rx messages will be known beforehand.
        /// </summary>
        /// <param name="number">Channel number to use</param>
        /// <param name="rxNotifyThreshold">How many Rx frames before we notify event has been reached. (USUALLY 1.)</param>
        public CANChannel(Int32 number, Int32 rxNotifyThreshold): this(number)
        {
            // This goes through the property rather than the field, so a threshold of zero or less
            // leaves the default of 1 in place.
            RXNotifyThreshold = rxNotifyThreshold;
        }

        /// <summary>
        /// C.Tor. For setting AND declaring the CAN Channel with an RXEvent thats specific to certain channels.
        /// </summary>
        /// <param name="number">Channel to set</param>
        /// <param name="rxNotifyThreshold">How many Rx events before we notify event has been reached.</param>
        /// <param name="RXAutoResetEvent">the Event to use as an RXMessageEvent. won't trigger. a holder.</param>
        public CANChannel(Int32 number, Int32 rxNotifyThreshold, ref System.Threading.AutoResetEvent RXAutoResetEvent)
            : this(number, rxNotifyThreshold)
        {
            // The channel keeps the event object the caller's variable pointed to at construction.
            // Assigning a different event to that variable afterwards does not reach this channel.
            mRXMessageAutoResetEvent = RXAutoResetEvent;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the parameters that determine how this channels mask works.
        /// </summary>
        /// <param name="mask">AND Mask</param>
        /// <param name="code">Value for anding the mask</param>
        /// <param name="extended">IS this mask extended or standard</param>
        public void SetChannelMaskParams(Int32 mask, Int32 code, Boolean extended)
        {
            // The three values are stored as given, with no check on the mask, the code or their
            // pairing.
            Mask = mask;
            MaskCode = code;
            IsExtended = extended;
        }

        /// <summary>
        /// Sets the transceiver type Per the Channel
        /// </summary>
        /// <param name="flag">The hardware type code</param>
        ///	http://www.kvaser.com/canlib-webhelp/canlib.html#sect-can-intro-hwstatus
        public void SetTransceiverType(uint flag)
		{
			// Reset first so that a code not listed below gives "Unknown" instead of keeping the
			// name from an earlier call. For example, 11 gives "USBCAN" and 7 gives "Unknown".
			mTransType = "Unknown";
			switch (flag)
			{
				case 46:
					mTransType = "Acquisitor";
					break;
				case 3:
					mTransType = "CANPari";
					break;
				case 58:
					mTransType = "Iris";
					break;
				case 2:
					mTransType = "LapCAN";
					break;
				case 48:
					mTransType = "Leaflight";
					break;
				case 54:
					mTransType = "Memorator Pro";
					break;
				case 50:
					mTransType = "PC104+";
					break;
				case 8:
					mTransType = "PCCAN";
					break;
				case 9:
					mTransType = "PCICAN";
					break;
				case 40:
					mTransType = "PCICAN II";
					break;
				case 52:
					mTransType = "PCICANX II";
					break;
				case 44:
					mTransType = "SIMULATED";
					break;
				case 11:
					mTransType = "USBCAN";
					break;
				case 42:
					mTransType = "USBCAN II";
					break;
				case 56:
					mTransType = "USBCAN Pro";
					break;
				case 1:
					mTransType = "Virtual";
					break;
			}
        }
        /// <summary>
        /// Prints the name and transceiver type of this channel.
        /// </summary>
        /// <returns>Class.properties string</returns>
        public override string ToString()
		{
			// A null or empty name always gives "N/A", whatever the transceiver type is.
			if( Name != "" && Name != null)
			{
				// For example, Name "Engine" with type "USBCAN" gives "Engine (USBCAN)". An empty
				// type gives just "Engine".
				if(TransceiverType != "" && TransceiverType != null ){
                    return $"{Name} ({TransceiverType})";
                }
                return $"{Name}";
            }
            return $"N/A";
        }
        #endregion
    }
}
