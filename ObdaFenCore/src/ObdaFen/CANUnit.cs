/*
 * Holds CAN data in two value types: one carries a single received frame with its identifier,
 * timestamp and payload, the other gathers timestamped numeric samples for one identifier until a
 * set count is reached.
 */
using System.Collections.Generic;
using canlibCLSNET;
using System.Timers;
using System.Windows.Interop;
using System.Windows;

namespace ObdaFen
{
    public struct CANMessageData
    {
        private int mIdentifier;
        private long mTimestamp;
        private byte[] mPayload;

        public int Identifier { get { return mIdentifier; } }
        public long Timestamp { get { return mTimestamp; } }
        public byte[] Payload { get { return mPayload; } }
        /// <summary>
        /// Derived from the payload length, so an 8-byte payload gives 8 and a null payload gives
        /// 0.
        /// </summary>
        public int DLC { get { if (mPayload != null) return mPayload.Length; else return 0; } }

        public CANMessageData(int identifier, long timestamp, byte[] payload)
        {
            mIdentifier = identifier;
            mTimestamp = timestamp;
            mPayload = payload;
        }
    }

    public struct BufferedCANMessageData
    {
        private int mIdentifier;
        private int mUpdateCount;
        private List<KeyValuePair<long, double>> mMessageData;

        public int Identifier { get { return mIdentifier; } }
        public int UpdateCount { get { return mUpdateCount; } }
        public List<KeyValuePair<long, double>> Data { get { return mMessageData; } }
        /// <summary>
        /// True once the sample count reaches the threshold: with updateCount 10 it turns true at
        /// the tenth sample, and with 0 it is true even when empty.
        /// </summary>
        public bool Update { get { return mMessageData.Count >= mUpdateCount; } }

        public BufferedCANMessageData(int identifier, int updateCount)
        {
            mIdentifier = identifier;
            mUpdateCount = updateCount;
            // The list is a reference, so copies of this struct share it and samples added through
            // one copy show in all.
            mMessageData = new List<KeyValuePair<long, double>>();
        }
    }
}
