using System.Collections.Generic;

namespace ObdaFen.Protocols.ISO15765
{
    #region Enumeration ISO15765FrameType
    /// <summary>
    /// Values 0 to 3 match the high nibble of the first data byte.
    /// </summary>
    public enum ISO15765FrameType
    {
        SingleFrame = 0x00,
        FirstFrame = 0x01,
        ConsecutiveFrame = 0x02,
        FlowControlFrame = 0x03,
        Reserved = 0xF0,
        Unknown = 0xFF
    }
    #endregion
    #region Enumeration ISO15765FlowStatus
    /// <summary>
    /// Values 0 to 2 match the low nibble of a flow control frame's first byte. Reserved is the
    /// default when no flow status is decoded.
    /// </summary>
    public enum ISO15765FlowStatus
    {
        ContinueToSend = 0x00,
        Wait = 0x01,
        Overflow = 0x02,
        Reserved = 0xF0,
    }
    #endregion
    /// <summary>
    /// Defines a message passed on an ISO15765 network. This indirectly
    /// implements the transport layer protocol for CAN, which is not defined
    /// in any industry standard.
    /// </summary>
    public class ISO15765Message : IEnumerable<byte>
    {
        #region Private fields
        private byte[] mData;
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets the CAN Arbitration Id of this message.
        /// </summary>
        public ISO15765Identifier Identifier { get; private set; }


        /// <summary>
        /// Gets the data length code (number of bytes in message).
        /// </summary>
        public int DLC { get; private set; }
        #endregion
        #region ISO 15765 Properties
        /// <summary>
        /// Gets the raw/original data array.
        /// </summary>
        public byte this[int index] => mData[index];


        /// <summary>
        /// Gets the ISO15765 frame type mode of the message.
        /// </summary>
        public ISO15765FrameType FrameType { get; private set; }


        /// <summary>
        /// Gets the data length according to the ISO-TP stack mechanism.
        /// </summary>
        public int FrameDataLength { get; private set; }


        /// <summary>
        /// Gets the message stack sequence number.
        /// </summary>
        public int SequenceNumber { get; private set; }


        /// <summary>
        /// Gets the flow control value.
        /// </summary>
        public ISO15765FlowStatus FlowStatus { get; private set; }


        /// <summary>
        /// Gets the block size for block transfers.
        /// </summary>
        public int BlockSize { get; private set; }


        /// <summary>
        /// Gets the transmission separation time in microseconds for
        /// timed block transfers.
        /// </summary>
        public int SeparationTimeMicroseconds { get; private set; }
        #endregion
        #region Constructor
        /// <summary>
        /// Creates an ISO15765Message instance from a raw CAN frame, copying its data.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dlc"></param>
        /// <param name="data"></param>
        public ISO15765Message(int identifier, int dlc, byte[] data)
        {
            // Define the mode
            Identifier = new ISO15765Identifier(identifier);

            // Copy the data locally
            DLC = dlc;
            // The frame is copied, so the caller may reuse its buffer. data must hold at least dlc
            // bytes, otherwise BlockCopy throws.
            mData = new byte[dlc];

            if (dlc > 0)
            {
                System.Buffer.BlockCopy(data, 0, mData, 0, dlc);
                // The frame type is the high nibble of byte 0. Nibbles 4 to 15 cast to unnamed
                // enum values and skip all decoding below.
                FrameType = (ISO15765FrameType)((mData[0] & 0xF0) >> 4);
            }
            else
            {
                // An empty frame is marked Reserved, so the switch below leaves every default in
                // place.
                FrameType = ISO15765FrameType.Reserved;
            }

            // Define the defaults
            FrameDataLength = 0;
            SequenceNumber = 0;
            FlowStatus = ISO15765FlowStatus.Reserved;
            BlockSize = 0;
            SeparationTimeMicroseconds = 0;

            // Decode the protocol sfeatures
            switch (FrameType)
            {
                case ISO15765FrameType.SingleFrame:
                    // Example: a first byte of 0x03 gives a 3-byte payload.
                    FrameDataLength = mData[0] & 0x0F;
                    break;

                case ISO15765FrameType.FirstFrame:
                    if (dlc > 1)
                    {
                        // 12-bit length: the low nibble of byte 0 is the high part. For example,
                        // 0x10 0x14 gives 20 and 0x1F 0xFF gives 4095.
                        FrameDataLength = ((mData[0] & 0x0F) << 8) + mData[1];
                    }
                    break;

                case ISO15765FrameType.ConsecutiveFrame:

                    if (dlc > 1)
                    {
                        // Range 0 to 15. For example, 0x21 gives 1.
                        SequenceNumber = mData[0] & 0x0F;
                    }

                    break;

                case ISO15765FrameType.FlowControlFrame:

                    if (dlc > 2)
                    {
                        // Flow control needs three bytes: status nibble, block size and separation
                        // time.
                        FlowStatus = (ISO15765FlowStatus)(mData[0] & 0x0F);
                        BlockSize = mData[1];

                        // This is not fully in effect. I am not excluding
                        // the range 128 - 240 because I think it is a bug
                        // in the specification (The specification states
                        // 128-FF is reserved, whereas Kvaser says it can
                        // be anything particularly within 128-240). This
                        // is a blind spot that needs additional hardware
                        // to resolve this issue. Meanwhile because I am 
                        // working with Kvaser, I will ignore the value
                        // of the payload in this range because most CAN
                        // adapters that claim to support ISO 15765 won't
                        // implement the 128-240 range.
                        if (mData[2] < 128)
                        {
                            // 0 to 127 are milliseconds, so 10 gives 10000 µs.
                            SeparationTimeMicroseconds = mData[2] * 1000;
                        }
                        else if (mData[2] < 250 && mData[2] > 240)
                        {
                            // 241 to 249 are hundreds of microseconds, so 243 gives 300. Any other
                            // value leaves 0.
                            SeparationTimeMicroseconds = (mData[2] - 240) * 100;
                        }
                    }
                    break;
            }
        }
        #endregion
        #region IEnumerable Members
        /// <summary>
        /// Returns an enumerator to the data.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<byte> GetEnumerator()
        {
            for (int i = 0; i < mData.Length; i++)
            {
                yield return mData[i];
            }
        }


        /// <summary>
        /// Returns a non-generic enumerator to the data.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Yields boxed bytes through the array's own enumerator.
            return mData.GetEnumerator();
        }
        #endregion
    }
}
