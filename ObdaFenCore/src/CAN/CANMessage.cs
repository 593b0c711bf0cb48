/*
 * Represents one CAN frame as a record of time, identifier, format bits and a private copy of its
 * payload bytes, fixed after construction except for DeltaTime. Both constructors copy exactly dlc
 * bytes. The flags-based constructor also derives the extended and remote bits from canlib message
 * flags and keeps the raw flag word for the error-frame check. A message enumerates as its payload
 * bytes and formats its identifier in hex for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.CAN
{
    public class CANMessage : IEnumerable<byte>
    {
        #region Public Properties

        private long mTime;
        /// <summary>
        /// Gets the event time.
        /// </summary>
        public long Time { get { return mTime; } }
        private long mDeltaTime;
        /// <summary>
        /// Gets the time since the last event.
        /// </summary>
        public long DeltaTime
        {
            get { return mDeltaTime; }
            // This is the only setter, so a consumer can fill in the gap to an earlier frame after
            // the message is built.
            set { mDeltaTime = value; }
        }
        private int mIdentifier;
        /// <summary>
        /// Gets the CAN frame identifier.
        /// </summary>
        public int Identifier { get { return mIdentifier; } }
        private bool mIsExtended;
        /// <summary>
        /// Gets a value indicating whether the frame is extended.
        /// </summary>
        public bool IsExtended { get { return mIsExtended; } }

        private bool mIsRemoteFrame;
        /// <summary>
        /// Gets a value indicating whether the frame is a remote frame.
        /// </summary>
        public bool IsRemoteFrame { get { return mIsRemoteFrame; } }

        /// <summary>
        /// Raw canlib flag word; it stays 0 when the first constructor is used, so IsErrorFrame is
        /// false for such messages.
        /// </summary>
        private long mFlags;

        private int mDlc;
        /// <summary>
        /// Gets the number of payload bytes in the frame.
        /// </summary>
        public int Dlc { get { return mDlc; } }

        private byte[] mPayload;
        /// <summary>
        /// Gets the payload bytes of the frame.
        /// </summary>
        public byte[] Payload { get { return mPayload; } }
        /// <summary>
        /// Indexes the copied array, so any index outside 0 to Dlc-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public byte this[int index] { get { return mPayload[index]; } }

        #region Utility Properties
        public string IdentifierString
        {
            get
            {
                // Extended identifiers get eight hex digits and a trailing x, standard ones three:
                // 0x123 gives "0x123", and extended 0x1ABCDE gives "0x001ABCDEx".
                return mIsExtended ? String.Format("0x{0:X8}x", mIdentifier) : String.Format("0x{0:X3}", mIdentifier);
            }
        }
        public bool IsErrorFrame { get { return (mFlags & canlibCLSNET.Canlib.canMSG_ERROR_FRAME) != 0; } }
        #endregion
        #endregion

        #region Public Constructors

        public CANMessage(long time, int identifier, bool extended, int dlc, byte[] payload, long deltaTime = 0, bool remoteFrame = false)
        {
            mTime = time;
            mDeltaTime = deltaTime;
            mIdentifier = identifier;
            mIsExtended = extended;
            mDlc = dlc;
            // The payload is copied, so later changes to the caller's buffer do not reach this
            // message. The payload must hold at least dlc bytes, or BlockCopy throws
            // ArgumentException, and a negative dlc throws when the array is created.
            mPayload = new byte[dlc];
            Buffer.BlockCopy(payload, 0, mPayload, 0, dlc);
            mIsRemoteFrame = remoteFrame;
        }

        /// <summary>
        /// Decodes the extended and remote-request bits from flags for the chained constructor,
        /// then stores flags itself once that constructor has run.
        /// </summary>
        public CANMessage(long time, int identifier, int dlc, byte[] payload, long flags, long deltaTime = 0)
            : this(time, identifier, (flags & canlibCLSNET.Canlib.canMSG_EXT) != 0, dlc, payload, deltaTime, (flags & canlibCLSNET.Canlib.canMSG_RTR) != 0)
        {
            mFlags = flags;
        }
        #endregion

        #region IEnumerable<byte> Members

        public IEnumerator<byte> GetEnumerator()
        {
            // Yields the Dlc copied bytes in order.
            return mPayload.AsEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Uses the same identifier format as IdentifierString, followed by the Dlc and the payload
        /// text from CANExtensions.GetPayloadString.
        /// </summary>
        public override string ToString()
        {
            if (mIsExtended)
            {
                return String.Format("0x{0:X8}x {1} {2}", mIdentifier, mDlc, CANExtensions.GetPayloadString(mPayload, mDlc, true));
            }
            else
                return String.Format("0x{0:X3} {1} {2}", mIdentifier, mDlc, CANExtensions.GetPayloadString(mPayload, mDlc, true));
        }
    }
}
