/*
 * Writes a value to one index/sub-index of a remote node as a state machine driven from outside:
 * the caller gets each request from WriteRequestTo and feeds each reply to ReadReplyFrom. Values
 * of up to four bytes go in one expedited initial request. Longer values announce their length
 * first, then go in segments of up to seven bytes with a toggle bit that flips after each accepted
 * segment reply. Finished reports the rewound value on success or null on failure, and some abort
 * codes send the exchange back to its initial request instead of failing it.
 */
using System.Diagnostics;
using Obtanix.Utility;
using IMessageExchange = Obtanix.DataAccess.IMessageExchange;
using MessageExchangedFinishedDelegate = Obtanix.DataAccess.MessageExchangedFinishedDelegate;

namespace Obtanix.CanOpen
{
    /// <summary>SDO Segmented Download request (page 50 of ETG1020_6 v1.16)</summary>
    internal class SdoDownload : IMessageExchange
    {
        private const uint AbortCodeToggleBitNotAlternated = 0x05030000;
        private const uint AbortCodeSdoProtocolTimeOut = 0x05040000;
        private const uint AbortCodeInvalidCommand = 0x05040001;

        private const uint ToggleBitMask = 0x10;
        private Multiplexor _multiplexor;
        private enum Status
        {
            PendingInitial,
            PendingSegment,
            Succeeded,
            Aborted,
            Failed
        }

        /// <summary>
        /// Starts at PendingInitial, the enum's default value.
        /// </summary>
        private Status _status;
        private readonly DataStream _value;
        /// <summary>
        /// Toggle bit that the next segment request carries and the next segment reply must echo.
        /// </summary>
        private bool _toggleBitSet;
        /// <summary>
        /// Position in the value where the segment currently being sent starts.
        /// </summary>
        private long _segmentStart;
        public event MessageExchangedFinishedDelegate Finished;


        /// <summary>Supplied value will be disposed.</summary>
        public SdoDownload(uint multiplexor, MessageExchangedFinishedDelegate finished, DataStream value)
        {
            _multiplexor = new Multiplexor(multiplexor);
            Finished = finished;
            _value = value;
        }


        #region IMessageExchange Members

        /// <summary>
        /// Writes nothing once finished, since only the two pending states have a request.
        /// </summary>
        public void WriteRequestTo(DataStream dataStream)
        {
            if (_status == Status.PendingInitial)
            {
                WriteInitialRequest(dataStream);
                return;
            }
            if (_status == Status.PendingSegment)
            {
                WriteSegmentRequest(dataStream);
                return;
            }
        }


        public void ReadReplyFrom(DataStream dataStream)
        {
            try
            {
                var response = dataStream.ReadUInt8();
                // Check leading 3 bits for server command specifier.

                switch (response & 0xe0)
                {
                    case 0x60:
                        ReadInitialReply(dataStream);
                        break;
                    case 0x20:
                        ReadSegmentReply(response, dataStream);
                        break;
                    case 0x80:
                        ReadAbort(dataStream);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Sdo download reply has unexpected command code {0:X2}h", response));
                        break;
                }
            }
            catch (System.FormatException)
            {
                // A FormatException while parsing the reply fails the whole exchange.
                IndicateFailure();
            }
        }


        public bool IsFinished
        {
            get { return _status != Status.PendingInitial && _status != Status.PendingSegment; }
        }


        public bool DidSucceed
        {
            get { return _status == Status.Succeeded; }
        }


        public void Abort()
        {
            _status = Status.Aborted;
        }


        public bool Aborted
        {
            get { return _status == Status.Aborted; }
        }


        public bool IsLarge
        {
            get { return false; }
        }

        /// <summary>Useful for debug.</summary>
        public override string ToString()
        {
            return string.Format("{0} {1} succeeded:{2}",
                                 GetType(), _multiplexor, DidSucceed);
        }

        #endregion

        private void WriteInitialRequest(DataStream dataStream)
        {
            // Create SDO protocol control "command specifier" code.
            uint commandSpecifier = 0x20; // Bits 5:1 client command specifier = 1

            // Rewinds the value so every initial request, including a resend or restart, starts
            // from its first byte.
            _value.Position = 0;
            if (_value.Length <= 4)
            {
                commandSpecifier |= 0x02; // Set e = 1: expedited transfer

                // Set s = 1: indicate size is given in command (n bits).
                commandSpecifier |= 0x01;
                // Set n: unused bytes in 4 byte (0-4) data space.
                uint unusedBytes = (4 - (uint) _value.Length);
                // For a 2-byte value, 0x20 | 0x02 | 0x01 | (2 << 2) gives 0x2B; an empty value
                // gives 0x33.
                commandSpecifier |= unusedBytes << 2;
                dataStream.WriteUInt8((byte) commandSpecifier);
                _multiplexor.WriteTo(dataStream);
                // Consumes the value and leaves Position at its end, which is how ReadInitialReply
                // knows the expedited case is complete.
                _value.MoveBytesTo(dataStream.EncodedStream, (int) _value.Length);
            }
            else
            {
                // Set s = 1: indicate size is given in command (n bits).
                commandSpecifier |= 0x01;
                dataStream.WriteUInt8((byte) commandSpecifier);
                _multiplexor.WriteTo(dataStream);
                // Only the length is sent, so Position stays 0 and the first segment starts at
                // byte 0.
                dataStream.WriteUInt32((uint) _value.Length);
            }
        }


        private void WriteSegmentRequest(DataStream dataStream)
        {
            uint segmentControl = 0x00;
            if (_toggleBitSet)
            {
                segmentControl |= ToggleBitMask;
            }
            // A resend repeats the segment from its first byte.
            _value.Position = _segmentStart;
            uint byteCount = (uint) (_value.Length - _value.Position);
            uint maxAnnouncedByteCount = 7;
            // Seven or fewer bytes left means this is the last segment. A 10-byte value goes as 7
            // bytes with control 0x00, then as 3 bytes with the toggle set: 0x10 | (4 << 1) | 1 =
            // 0x19.
            if (byteCount <= 7)
            {
                maxAnnouncedByteCount = byteCount;
                // Set n: unused bytes in 7 byte segment data space.
                uint unusedBytes = (7 - maxAnnouncedByteCount);
                segmentControl |= unusedBytes << 1;
                // Set c = 1 indicating all pending bytes sent in this segment.
                segmentControl |= 1;
            }
            dataStream.WriteUInt8((byte) segmentControl);
            _value.MoveBytesTo(dataStream.EncodedStream, (int) maxAnnouncedByteCount);
        }


        private void ReadInitialReply(DataStream dataStream)
        {
            var multiplexor = new Multiplexor(dataStream);
            if (!multiplexor.Equals(_multiplexor))
            {
                // Ignore incoming data buffered from a different request.
                return;
            }

            // Position at the end means the expedited request carried everything. Otherwise the
            // segment phase begins at the current position with the toggle cleared.
            if (_value.Position >= _value.Length)
            {
                _value.Position = 0;
                _status = Status.Succeeded;
                // Finished is called without a null check, so the constructor's callback must be
                // non-null.
                Finished(this, _value);
                return;
            }

            _segmentStart = _value.Position;
            _toggleBitSet = false;
            _status = Status.PendingSegment;
        }


        private void ReadSegmentReply(uint control, DataStream dataStream)
        {
            // Check toggle bit.
            bool toggleBit = (control & ToggleBitMask) == ToggleBitMask;
            // A reply with a mismatched toggle is ignored, so the next request repeats the same
            // segment.
            if (_toggleBitSet != toggleBit)
            {
                return;
            }


            // The last segment write advanced Position, so reaching the end here means the final
            // segment was acknowledged.
            if (_value.Position >= _value.Length)
            {
                _value.Position = 0;
                _status = Status.Succeeded;
                Finished(this, _value);
                return;
            }

            // Complete request for a possible next segment (reversing toggle bit in the request).
            _segmentStart = _value.Position;
            _toggleBitSet = !_toggleBitSet;
            _status = Status.PendingSegment;
        }


        private void ReadAbort(DataStream dataStream)
        {
            var multiplexor = new Multiplexor(dataStream);
            // Both fields are read before the multiplexor is compared.
            var abortCode = dataStream.ReadUInt32();

            if (!multiplexor.Equals(_multiplexor))
            {
                // Ignore incoming data buffered from a different request
                return;
            }
            // Toggle and timeout aborts restart from the initial request; an invalid-command abort
            // restarts only during the segment phase; any other code fails the exchange.
            switch (abortCode)
            {
                case AbortCodeToggleBitNotAlternated:
                    ReStart();
                    break;
                case AbortCodeSdoProtocolTimeOut:
                    ReStart();
                    break;
                default:
                    if (_status == Status.PendingSegment && abortCode == AbortCodeInvalidCommand)
                    {
                        ReStart();
                    }
                    else
                    {
                        IndicateFailure();
                    }
                    break;
            }
        }


        /// <summary>
        /// Writes the next request into a new byte array without changing any state.
        /// </summary>
        public byte[] RequestAsByteArray()
        {
            var stream = new System.IO.MemoryStream();
            var dataStream = new DataStream(stream, false, true);
            WriteRequestTo(dataStream);
            return stream.ToArray();
        }


        private void ReStart()
        {
            _status = Status.PendingInitial;
            // ReadInitialReply clears this again before the first segment is sent.
            _toggleBitSet = true;
        }


        private void IndicateFailure()
        {
            _status = Status.Failed;
            // Reports failure with a null value; Finished must be non-null here too.
            Finished(this, null);
        }
    }
}
