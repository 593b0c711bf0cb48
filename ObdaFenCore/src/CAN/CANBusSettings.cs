using ObdaFen.Core.Collections;

namespace ObdaFen.Core.CAN
{
    /// <summary>
    /// The CAN bus settings
    /// </summary>
    public class CANBusSettings
    {
        #region Fields
        /// <summary>
        /// Underlying Standard CAN identifier mask
        /// </summary>
        private int mStandardMask;
        /// <summary>
        /// Underlying Standard CAN identifier code
        /// </summary>
        private int mStandardCode;
        /// <summary>
        /// Underlying Extended CAN identifier mask
        /// </summary>
        private int mExtendedMask;
        /// <summary>
        /// Underlying Extended CAN identifier code
        /// </summary>
        private int mExtendedCode;
        #endregion //Fields
        #region Methods
        /// <summary>
        /// Initializes a new instance of <see cref="CANBusSettings"/>
        /// </summary>
        public CANBusSettings()
        {
            // All four start at zero; the class only stores these values and passes none of them
            // on by itself.
            this.mStandardCode = 0;
            this.mStandardMask = 0;
            this.mExtendedCode = 0;
            this.mExtendedMask = 0;
        }
        #endregion //Methods
        #region Properties

        /// <summary>
        /// Standard CAN (11 Bit) mask
        /// </summary>
        public int StandardMask
        {
            // No range check; any int is stored, including values wider than the 11-bit identifier
            // range.
            get { return mStandardMask; }
            set { mStandardMask = value; }
        }

        /// <summary>
        /// Standard CAN (11 Bit) code
        /// </summary>
        public int StandardCode
        {
            get { return mStandardCode; }
            set { mStandardCode = value; }
        }

        /// <summary>
        /// Extended CAN (29 Bit) mask
        /// </summary>
        public int ExtendedMask
        {
            // Stored unchecked like the standard mask; keeping within 29 bits is left to the
            // caller.
            get { return mExtendedMask; }
            set { mExtendedMask = value; }
        }

        /// <summary>
        /// Extended CAN (29 Bit) code
        /// </summary>
        public int ExtendedCode
        {
            get { return mExtendedCode; }
            set { mExtendedCode = value; }
        }
        #endregion //Properties
    }
}
