/*
 * Packs the data-acquisition list options into a single mode byte in the constructor, and also
 * keeps each option readable on its own.
 */
namespace ObdaFen.Protocols.Xcp
{
    public struct DAQListMode
    {
        #region Feature - Xcp 1.0

        private bool mPidOff;
        private bool mTimestampEnabled;
        private DAQListDirection mDirection;

        private byte mMode;

        #endregion

        #region Accessors

        public bool PidOff
        {
            get { return mPidOff; }
        }

        public bool TimestampEnabled
        {
            get { return mTimestampEnabled; }
        }

        public DAQListDirection Direction
        {
            get { return mDirection; }
        }

        public byte Mode
        {
            get { return mMode; }
        }

        public DAQListMode(bool pidOff, bool timestampEnabled, DAQListDirection direction)
        {
            mPidOff = pidOff;
            mTimestampEnabled = timestampEnabled;
            mDirection = direction;

            // The flags are summed into the byte: PID off adds 0x20, timestamp adds 0x10, and the
            // direction's enum value is added to these. For example, PID off with no timestamp and
            // a direction whose value is 1 gives 0x21.
            mMode = (byte)(
                (mPidOff ? 0x20 : 0x00) +
                (mTimestampEnabled ? 0x10 : 0x00) +
                (int)(mDirection));
        }

        #endregion
    }
}
