namespace ObdaFen.Core.XCP.CAN
{
    /// <summary>One DAQ packet from the slave: its PID (first byte), receive time and the frame bytes (PID first).</summary>
    public struct XCPDAQMessageData
    {
        private readonly byte mPID;
        private readonly long mTimestamp;
        private readonly byte[] mPayload;

        public byte PID { get { return mPID; } }
        public long Timestamp { get { return mTimestamp; } }
        public byte[] Payload { get { return mPayload; } }

        public XCPDAQMessageData(byte pid, long timestamp, byte[] payload)
        {
            mPID = pid;
            mTimestamp = timestamp;
            mPayload = payload;
        }
    }
}
