using System;
using System.Linq;
using ObdaFen.Core.CAN;
using ObdaFen.Protocols.J1939;

namespace ObdaFen.Core.J1939
{
    /// <summary>
    /// Collects the numbered data packets of one broadcast multi-packet transfer into a single
    /// buffer and hands the result out once as a CANMessage; callers call Initiate first, then
    /// AppendData for each packet, then poll GetDataAndFlush.
    /// </summary>
    class BAMMessageItem
    {
        #region private enum BAMState
        /// <summary>
        /// Initiated means a transfer is in progress and AppendData will take packets; any error, a
        /// finished message or rejected Initiate parameters put it back to NotInitiated.
        /// </summary>
        private enum BAMState
        {
            NotInitiated,
            Initiated,
        }
        #endregion

        #region private data members
        private BAMState mBAMState;
        /// <summary>
        /// The transfer ends as soon as either this count or mRemainingBytes reaches zero,
        /// whichever comes first.
        /// </summary>
        private int mRemainingPackets;
        private int mRemainingBytes;
        /// <summary>
        /// Write position in mBuffer for the next packet's bytes.
        /// </summary>
        private int mTotalBytesReceived;
        private int mNextExpectedPacketNumber;
        private int mBAMIdentifier;
        private byte[] mBuffer;
        private bool mIsDataAvailable;
        private long mTime;
        #endregion

        #region public properties
        /// <summary>
        /// Gets the flag indicating if assembled data is available for reading
        /// </summary>
        public bool IsDataAvailable { get { return this.mIsDataAvailable; } }
        #endregion

        #region constructor
        /// <summary>
        /// Creates a new instance of the BAMMessageItem class
        /// </summary>
        public BAMMessageItem (int priority, int pgn, int sourceAddress)
        {
            // Starting identifier, replaced by the identifier given to each accepted Initiate
            // call.
            mBAMIdentifier = J1939Identifier.CreateIdentifier(priority, pgn, sourceAddress, false, false);
            mBAMState = BAMState.NotInitiated;
            mIsDataAvailable = false;
            mBuffer = null;
        }
        #endregion

        #region public methods
        public void Initiate(int totalNumberOfPackets, int totalMessageSizeInBytes, long time, int identifier)
        {
            // Transfers of eight bytes or fewer, or with no packets, are rejected and leave the
            // item NotInitiated, so later AppendData calls are ignored.
            if((totalNumberOfPackets > 0) && (totalMessageSizeInBytes > 8))
            {
                this.mBAMState = BAMState.Initiated;
                this.mRemainingPackets = totalNumberOfPackets;
                this.mRemainingBytes = totalMessageSizeInBytes;
                this.mNextExpectedPacketNumber = 1;
                this.mTotalBytesReceived = 0;
                this.mTime = time;
                this.mBAMIdentifier = identifier;
                // The buffer is kept when the new size matches the old one and reallocated
                // otherwise, so its length always equals the announced message size.
                if((mBuffer == null) || (mBuffer.Length != mRemainingBytes))
                {
                    mBuffer = new byte[mRemainingBytes];
                }
            }
            else
            {
                mBAMState = BAMState.NotInitiated;
            }
            // Cleared in both branches, so an assembled message not yet read by GetDataAndFlush is
            // dropped by a new Initiate.
            mIsDataAvailable = false;
        }

        /// <summary>
        /// Copies up to totalNumberOfBytes bytes from data starting at offset, so with the default
        /// offset of 1 the first byte of each packet is skipped; packets must arrive numbered 1, 2,
        /// 3 and so on.
        /// </summary>
        public void AppendData(int packetNumber, byte[] data, int totalNumberOfBytes, int offset = 1)
        {
            if (this.mBAMState == BAMState.NotInitiated) return; //ignore package
            // A missing, repeated or out-of-order packet ends the transfer: the item goes back to
            // NotInitiated, and the partly filled buffer is never reported, because
            // mIsDataAvailable stays false.
            if (packetNumber != this.mNextExpectedPacketNumber) //if packet error detected, restart BAM processing
            {
                this.mBAMState = BAMState.NotInitiated;
                return;
            }
            //at this point we have a valid packet
            int numberOfBytesToCopy = Math.Min(totalNumberOfBytes, this.mRemainingBytes);
            this.mRemainingPackets--;
            this.mNextExpectedPacketNumber++;
            this.mRemainingBytes -= numberOfBytesToCopy;
            System.Buffer.BlockCopy(data, offset, this.mBuffer, this.mTotalBytesReceived, numberOfBytesToCopy);
            this.mTotalBytesReceived += numberOfBytesToCopy;
            if ((this.mRemainingPackets <= 0) || (this.mRemainingBytes <= 0))
            {
                mIsDataAvailable = true;
                // Returning to NotInitiated makes any further packets of the finished transfer be
                // ignored.
                mBAMState = BAMState.NotInitiated;
            }
        }

        /// <summary>
        /// Returns true once per assembled message; the message uses the time passed here, the
        /// identifier from Initiate and a data length equal to the buffer length.
        /// </summary>
        public bool GetDataAndFlush(long time, out CANMessage message)
        {
            if(mIsDataAvailable)
            {
                message = new CANMessage(time, mBAMIdentifier, true, mBuffer.Length, mBuffer, 0, false);
                mIsDataAvailable = false;
                return true;
            }
            else
            {
                message = null;
                return false;
            }
        }
        #endregion
    }



    /// <summary>
    /// Assembles a multi-packet transfer in the same way as BAMMessageItem, but also exposes the
    /// next expected packet number and whether a transfer is running, and can be aborted from
    /// outside.
    /// </summary>
    class RTSCTSMessageItem
    {
        #region private enum RTSCTSState
        private enum RTSCTSState
        {
            NotInitiated,
            Initiated,
        }
        #endregion

        #region private data members
        /// <summary>
        /// Same states and transitions as in BAMMessageItem: set by an accepted Initiate and
        /// cleared by an error, completion, a rejected Initiate or Abort.
        /// </summary>
        private RTSCTSState mRTSCTSState;
        private int mRemainingPackets;
        private int mRemainingBytes;
        private int mTotalBytesReceived;
        /// <summary>
        /// Read through NextPacketNumber; it stays at the last expected value after an error or
        /// Abort, until the next accepted Initiate resets it to 1.
        /// </summary>
        private int mNextExpectedPacketNumber;
        private int mRTSCTSIdentifier;
        private byte[] mBuffer;
        private bool mIsDataAvailable;
        private long mTime;
        #endregion

        #region public properties
        /// <summary>
        /// Gets the flag indicating if assembled data is available for reading
        /// </summary>
        public bool IsDataAvailable { get { return this.mIsDataAvailable; } }
        /// <summary>
        /// Gets the next expected packet number
        /// </summary>
        public int NextPacketNumber { get { return this.mNextExpectedPacketNumber; } }
        /// <summary>
        /// Gets the flag indicating if this messages RTSCTS process has been initiated
        /// </summary>
        public bool IsInitiated { get { return this.mRTSCTSState == RTSCTSState.Initiated; } }
        #endregion

        #region constructor
        /// <summary>
        /// Creates a new instance of the RTSCTSMessageItem class
        /// </summary>
        public RTSCTSMessageItem(int priority, int pgn, int sourceAddress)
        {
            mRTSCTSIdentifier = J1939Identifier.CreateIdentifier(priority, pgn, sourceAddress, false, false);
            mRTSCTSState = RTSCTSState.NotInitiated;
            mIsDataAvailable = false;
            mBuffer = null;
        }
        #endregion

        #region public methods
        public void Initiate(int totalNumberOfPackets, int totalMessageSizeInBytes, long time, int identifier)
        {
            // Same acceptance rule as BAMMessageItem: a message of at least nine bytes and at
            // least one packet.
            if ((totalNumberOfPackets > 0) && (totalMessageSizeInBytes > 8))
            {
                this.mRTSCTSState = RTSCTSState.Initiated;
                this.mRemainingPackets = totalNumberOfPackets;
                this.mRemainingBytes = totalMessageSizeInBytes;
                this.mNextExpectedPacketNumber = 1;
                this.mTotalBytesReceived = 0;
                this.mTime = time;
                this.mRTSCTSIdentifier = identifier;
                if ((mBuffer == null) || (mBuffer.Length != mRemainingBytes))
                {
                    mBuffer = new byte[mRemainingBytes];
                }
            }
            else
            {
                mRTSCTSState = RTSCTSState.NotInitiated;
            }
            // Drops any assembled message that GetDataAndFlush has not yet taken.
            mIsDataAvailable = false;
        }

        public void AppendData(int packetNumber, byte[] data, int totalNumberOfBytes, int offset = 1)
        {
            if (mRTSCTSState == RTSCTSState.NotInitiated) return; //ignore package
            // After this reset IsInitiated reports false, so callers can see that the transfer was
            // abandoned.
            if (packetNumber != this.mNextExpectedPacketNumber) //if packet error detected, restart RTSCTS processing
            {
                this.mRTSCTSState = RTSCTSState.NotInitiated;
                return;
            }
            //at this point we have a valid packet
            int numberOfBytesToCopy = Math.Min(totalNumberOfBytes, this.mRemainingBytes);
            this.mRemainingPackets--;
            this.mNextExpectedPacketNumber++;
            this.mRemainingBytes -= numberOfBytesToCopy;
            System.Buffer.BlockCopy(data, offset, this.mBuffer, this.mTotalBytesReceived, numberOfBytesToCopy);
            this.mTotalBytesReceived += numberOfBytesToCopy;
            // Completion is signalled as soon as either the packet count or the byte count is used
            // up.
            if ((this.mRemainingPackets <= 0) || (this.mRemainingBytes <= 0))
            {
                mIsDataAvailable = true;
                mRTSCTSState = RTSCTSState.NotInitiated;
            }
        }
        /// <summary>
        /// Aborts all operations
        /// </summary>
        public void Abort()
        {
            // Only the state changes; the buffer contents and mIsDataAvailable are left as they
            // are, so a message already assembled can still be read.
            mRTSCTSState = RTSCTSState.NotInitiated;
        }

        /// <summary>
        /// Each assembled message can be read only once, because the flag is cleared before
        /// returning true; otherwise message is null and the result is false.
        /// </summary>
        public bool GetDataAndFlush(long time, out CANMessage message)
        {
            if (mIsDataAvailable)
            {
                message = new CANMessage(time, mRTSCTSIdentifier, true, mBuffer.Length, mBuffer, 0, false);
                mIsDataAvailable = false;
                return true;
            }
            else
            {
                message = null;
                return false;
            }
        }

        #endregion
    }
}
