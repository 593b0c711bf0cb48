using ObdaFen.Common.Enumerations;
using ObdaFen.Core.CAN;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace ObdaFen.Core.Network
{
    /// <summary>
    /// Collects received CAN frames from one open channel on a background task into an in-memory
    /// list, which callers read through the indexer and the enumerator.
    /// </summary>
    public class CANNetworkLogger : IEnumerable<NetworkMessage>, INotifyPropertyChanged, IDisposable
    {
        #region Private Variables

        private CANConnection mCANConnection;
        private List<NetworkMessage> mNetworkMessages;
        private bool mIsEnabled;
        private CancellationTokenSource mCancellationTokenSource;
        private DateTime mConnectionTime;
        /// <summary>
        /// Null means no depth limit; the receive loop then uses int.MaxValue.
        /// </summary>
        private int? mMaxDepth;

        #endregion


        #region Public Properties

        /// <summary>
        /// Number of messages in the queue.
        /// </summary>
        public int Count { get { lock (mNetworkMessages) { return mNetworkMessages.Count; } } }

        /// <summary>
        /// True if messages exist in the queue.
        /// </summary>
        public bool HasMessages { get { lock (mNetworkMessages) { return mNetworkMessages.Count > 0; } } }

        /// <summary>
        /// Gets a NetworkMessage at a specific index in the queue
        /// </summary>
        /// <param name="index">The index in which to get the NetworkMessage</param>
        /// <returns>A NetworkMessage at the index in the queue</returns>
        public NetworkMessage this[int index] { get { lock (mNetworkMessages) { return mNetworkMessages[index]; } } }

        /// <summary>
        /// Enables and Disables the aggregation of new NetworkMessages
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                // When false, the receive loop still reads frames off the driver but discards them
                // instead of storing them.
                mIsEnabled = value;
                UpdateProperty("IsEnabled");
            }
        }


        /// <summary>
        /// The maximum queue depth on NetworkMessages
        /// </summary>
        public int? MaxDepth
        {
            get { return mMaxDepth; }
            set
            {
                // Lowering the limit below Count removes nothing; it only stops new messages from
                // being added.
                mMaxDepth = value;
                UpdateProperty("MaxDepth");
            }
        }

        /// <summary>
        /// The time in which the channel connection was made.
        /// </summary>
        public DateTime ConnectionTime
        {
            get { return mConnectionTime; }
            private set
            {
                mConnectionTime = value;
                UpdateProperty("ConnectionTime");
            }
        }

        /// <summary>
        /// The Available CAN Channels
        /// </summary>
        public IEnumerable<CANChannel> Channels { get { return mCANConnection.Channels; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the mask and code based on an array of CAN Identifiers. It is expected
        /// that the extendedIdenfiers value matches the state of the arbritration ID messages
        /// </summary>
        /// <param name="extendedIdentifiers">Sets whether the calculation should be an extended or standard message</param>
        /// <param name="mask">The output mask value</param>
        /// <param name="code">The output code value</param>
        /// <param name="identifiers">The array of valid CAN Identifiers which may pass through the filter</param>
        public static void GetOptimalMaskCode(bool extendedIdentifiers, out int mask, out int code, params int[] identifiers)
        {
            // Setup Return Variables
            mask = 0;
            code = 0;

            // Null or empty input leaves both mask and code at 0.
            if (identifiers != null && identifiers.Length > 0)
            {
                if (identifiers.Length == 1)
                {
                    // Define a mask which is N Bits long of 1s and a code matching the only accepted ID.
                    mask = extendedIdentifiers ? 0x3FFFFFFF : 0x7FF;
                    // Code keeps every bit of the identifier, including any above the mask width.
                    code = identifiers[0];
                }
                else
                {
                    // Variables to hold temporary values
                    int bitValue;

                    // N Bits in Message Arb Id
                    int nBits = extendedIdentifiers ? 29 : 11;

                    // Loop through every bit positions
                    for (int nBit = 0; nBit < nBits; nBit++)
                    {
                        // Same as 1 << nBit, and exact for these powers of two. Only bits below
                        // nBits are examined, so higher identifier bits never reach mask or code.
                        bitValue = (int)Math.Pow(2, nBit);


                        // Test the value in the first identifier for the bit in question.
                        bool firstResult = (bitValue & identifiers[0]) != 0;
                        bool nextResult;

                        // Flags if all bits are equal.
                        bool requiredBit = true;

                        // Compare with a 2nd to N Identifier
                        for (int nId = 1; nId < identifiers.Length; nId++)
                        {
                            nextResult = (bitValue & identifiers[nId]) != 0;

                            if (nextResult != firstResult)
                            {
                                requiredBit = false;
                                break;
                            }
                        }

                        // Mask keeps only the bits on which all identifiers agree, and code holds
                        // their common value. Example with standard IDs 0x100 and 0x101: bit 0
                        // differs, so mask is 0x7FE and code is 0x100. With 0x100 and 0x103, mask
                        // is 0x7FC and code is 0x100, so an ID such as 0x102 also agrees on every
                        // masked bit.
                        if (requiredBit == true)
                        {
                            // Include bit in mask
                            mask = mask | bitValue;

                            if (firstResult == true)
                            {
                                // Include bit in code
                                code = code | bitValue;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        public CANNetworkLogger()
        {
            // Create List of NetworkMessages
            mCANConnection = new CANConnection();
            mNetworkMessages = new List<NetworkMessage>();
            mMaxDepth = null;
            mIsEnabled = true;
        }

        #region Private Methods

        private void RxProcessing()
        {
            CancellationTokenSource cancellationTokenSource = mCancellationTokenSource;
            while (cancellationTokenSource.IsCancellationRequested == false)
            {
                CANMessage msg;
                // The 500 ms wait limits how long the loop takes to notice cancellation. Frames
                // are dropped rather than queued when they are error frames, when logging is
                // disabled, or once MaxDepth is reached.
                if (mCANConnection.ReadWait(out msg, 500) == true)
                {
                    // Attempt to aggregate this message into a list of messages.
                    lock (mNetworkMessages)
                    {
                        if (msg.IsErrorFrame == false &&
                            mIsEnabled == true &&
                            mNetworkMessages.Count < mMaxDepth.GetValueOrDefault(int.MaxValue))
                        {
                            // msg.Time is added as milliseconds to ConnectionTime.
                            DateTime timestamp = mConnectionTime.AddMilliseconds(msg.Time);
                            mNetworkMessages.Add(new NetworkMessage(msg, timestamp, msg.Identifier, NetworkMessageDirection.RX));
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public bool Connect(int channel, int baudRate)
        {
            CANChannel canChannel = null;

            foreach (CANChannel availableChannel in mCANConnection.Channels)
            {
                if (availableChannel.Channel == channel)
                {
                    canChannel = availableChannel;
                    break;
                }
            }

            // Remove old channels!
            Disconnect();

            // Attempt to Open channel and go onto the CAN bus.
            if (mCANConnection.OpenChannel(canChannel, baudRate, true) == false ||
                mCANConnection.GoOnBus() == false)
            {
                // Undoes a partial open, for example when the channel opened but going on bus
                // failed.
                Disconnect();
                return false;
            }
            else
            {
                // Set before the receive task starts, since every frame timestamp is computed from
                // it.
                ConnectionTime = DateTime.Now;
                // A fresh source for each connection; the previous one stays cancelled.
                mCancellationTokenSource = new CancellationTokenSource();
                // LongRunning asks for a dedicated thread because the loop blocks in ReadWait
                // until it is cancelled.
                Task.Factory.StartNew(RxProcessing, mCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return true;
            }
        }

        public void Disconnect()
        {
            if (mCancellationTokenSource != null)
            {
                // This only signals the loop. It exits after its current ReadWait returns, which
                // can take up to 500 ms.
                mCancellationTokenSource.Cancel();
            }

            mCANConnection.GoOffBus();
            mCANConnection.CloseConnection();
            mCANConnection.FlushDriverRxQueue();
        }

        public void SetExtendedChannelMask(int mask, int code)
        {
            mCANConnection.SetChannelMask(mask, code, true);

        }

        public void SetStandardChannelMask(int mask, int code)
        {
            mCANConnection.SetChannelMask(mask, code, false);
        }


        public void SetOptimalExtendedChannelMask(params int[] identifiers)
        {
            int mask;
            int code;
            GetOptimalMaskCode(true, out mask, out code, identifiers);
            SetExtendedChannelMask(mask, code);
        }

        public void SetOptimalStandardChannelMask(params int[] identifiers)
        {
            int mask;
            int code;
            GetOptimalMaskCode(false, out mask, out code, identifiers);
            SetStandardChannelMask(mask, code);
        }

        /// <summary>
        /// Clears all NetworkMessages from the queue.
        /// </summary>
        public void Clear()
        {
            lock (mNetworkMessages)
            {
                mNetworkMessages.Clear();
                // TrimExcess also releases the list's buffer after a large capture.
                mNetworkMessages.TrimExcess();
            }
        }


        #endregion

        #region IEnumerable Implementation

        public IEnumerator<NetworkMessage> GetEnumerator()
        {
            // This enumerates a copy of the list taken at the time of the call, so messages
            // added while enumerating are not included.
            lock (mNetworkMessages)
            {
                return new List<NetworkMessage>(mNetworkMessages).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Stops reception before the stored messages are cleared.
            Disconnect();
            Clear();
        }

        #endregion
    }
}
