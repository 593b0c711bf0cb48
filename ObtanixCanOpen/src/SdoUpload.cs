/*
 * Reads one index/sub-index from a remote node as a request/reply state machine: the caller writes
 * each request with WriteRequestTo and passes each reply to ReadReplyFrom until IsFinished. An
 * expedited initial reply completes the read at once. Otherwise segment requests with an
 * alternating toggle bit collect up to seven bytes per reply into a memory stream until a reply
 * sets the completion bit. Finished gets the data as a stream on success or null on failure, and
 * some abort codes return the exchange to its initial request.
 */
using System;
using System.Diagnostics;
using System.IO;
using Obtanix.Utility;
using IMessageExchange = Obtanix.DataAccess.IMessageExchange;
using MessageExchangedFinishedDelegate = Obtanix.DataAccess.MessageExchangedFinishedDelegate;

namespace Obtanix.CanOpen
{
    /// <summary>SDO Segmented Upload request (page 50 of ETG1020_6 v1.16)</summary>
    internal class SdoUpload : IMessageExchange
    {
        private const uint AbortCodeToggleBitNotAlternated = 0x05030000;
        private const uint AbortCodeSdoProtocolTimeOut = 0x05040000;
        private const uint AbortCodeInvalidCommand = 0x05040001;

        private const uint ToggleBitMask = 0x10;

        private enum Status
        {
            PendingInitial,
            PendingSegment,
            Succeeded,
            Failed,
            Aborted
        }

        private Status _status;
        private readonly Multiplexor _multiplexor;
        private  Stream _accummulatedData;
        /// <summary>
        /// Starts true, but ReadInitialReply clears it before the first segment request, so the
        /// first segment carries toggle 0.
        /// </summary>
        private bool _toggleBitSet = true;
        /// <summary>
        /// Bytes still expected; counted down by each segment and must be zero when the completion
        /// bit arrives.
        /// </summary>
        private uint _expectedDataSize;
        /// <summary>
        /// Whether the initial reply's size bit was set. When it is not set, each segment's own
        /// length replaces the expected count, so the size check always passes.
        /// </summary>
        private bool _sized;

        public event MessageExchangedFinishedDelegate Finished;


        public SdoUpload(uint multiplexor, MessageExchangedFinishedDelegate finished)
        {
            _multiplexor = new Multiplexor(multiplexor);
            Finished = finished;
        }


        public void WriteRequestTo(DataStream dataStream)
        {
            if (_status == Status.PendingInitial)
            {
                // Create SDO protocol control "command specifier" code.
                uint commandSpecifier = 0x40; // Bits 5:1 client command specifier = 2
                // Set s = 0: don't indicate size in command (n bits) it goes in sub-index.
                dataStream.WriteUInt8((byte) commandSpecifier);
                _multiplexor.WriteTo(dataStream);
                // Four zero bytes fill the rest of the initial request.
                dataStream.WriteUInt32(0);
                return;
            }
            if (_status == Status.PendingSegment)
            {
                // Create SDO protocol control "command specifier" code.
                uint commandSpecifier = 0x60; // Bits 5:1 client command specifier = 3
                if (_toggleBitSet)
                {
                    commandSpecifier |= ToggleBitMask;
                }
                dataStream.WriteUInt8((byte) commandSpecifier);
                // Seven zero bytes pad the segment request after its control byte.
                dataStream.WriteUInt8(0);
                dataStream.WriteUInt16(0);
                dataStream.WriteUInt32(0);
                return;
            }
        }


        public void ReadReplyFrom(DataStream dataStream)
        {
            // Replies that arrive after success, failure or abort are ignored.
            if (IsFinished)
            {
                return;
            }
            try
            {
                var control = dataStream.ReadUInt8();

                // Check leading 3 bits for server command specifier.
                uint commandSpecifier = control & 0xe0u;
                // 0x40 is the initial reply, 0x00 a segment and 0x80 an abort; any other code is
                // only traced.
                switch (commandSpecifier)
                {
                    case 0x40:
                        ReadInitialReply(control, dataStream);
                        break;
                    case 0x00:
                        ReadSegmentReply(control, dataStream);
                        break;
                    case 0x80:
                        ReadAbort(dataStream);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Sdo reply has unexpected command code {0:X2}h", commandSpecifier));
                        break;
                }
            }
            catch (System.FormatException)
            {
                IndicateFailure();
            }
        }


        public bool IsFinished
        {
            get { return _status != Status.PendingInitial && _status != Status.PendingSegment; }
        }


        public void Abort()
        {
            _accummulatedData = null;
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


        public bool DidSucceed
        {
            get { return _status == Status.Succeeded; }
        }

        /// <summary>Useful for debug.</summary>
        public override string ToString()
        {
            return string.Format("{0} {1} succeeded:{2}",
                                 GetType().Name, _multiplexor, DidSucceed);
        }


        private void ReadInitialReply(uint control, DataStream dataStream)
        {
            // An initial reply that arrives during the segment phase is ignored.
            if (_status != Status.PendingInitial)
            {
                return;
            }

            var multiplexor = new Multiplexor(dataStream);
            if (!multiplexor.Equals(_multiplexor))
            {
                // Ignore incoming data buffered from a previous request
                dataStream.ReadUInt32();
                return;
            }

            // Check bit e to know if it's an expedited transfer
            if ((control & 0x02) == 0x02)
            {
                // The callback gets the reply stream itself, positioned just after the multiplexor
                // at the expedited data bytes.
                _status = Status.Succeeded;
                Finished(this, dataStream);
                return;
            }

            // The data size is not specified for all end servers
            _sized = 0x01 == (control & 0x01);
            // The size field is read whether or not the size bit is set.
            _expectedDataSize = dataStream.ReadUInt32();

            _toggleBitSet = false;
            _status = Status.PendingSegment;
            _accummulatedData = null; // Clear data from last segmented download.
        }


        private void ReadSegmentReply(uint control, DataStream dataStream)
        {
            if (_status != Status.PendingSegment)
            {
                return;
            }

            // Check toggle bit.
            bool toggleBit = (control & ToggleBitMask) == ToggleBitMask;
            if (_toggleBitSet != toggleBit)
            {
                // Discard replies with wrong toggle bit value.
                return;
            }

            if (_accummulatedData == null)
            {
                _accummulatedData = new MemoryStream(); // Start a new download.
            }
            uint unusedByteCount = ((control & 0x0E) >> 1);
            // Control 0x00 gives 7 bytes; control 0x19 gives 7 - 4 = 3 bytes and has the
            // completion bit set.
            var byteCount = 7 - unusedByteCount;

            if (!_sized) _expectedDataSize = byteCount; // For end servers that don't indicate transfer length up front
            // In a sized 10-byte transfer, the first 7-byte segment leaves 3 expected, so a second
            // segment that claims 7 bytes fails here.
            if (byteCount > _expectedDataSize)
            {
                Trace.WriteLine("Error: Segment upload reply includes more data than specified in initial reply.");
                IndicateFailure();
                return;
            }

            // Copies the segment from the frame stream into the accumulator.
            dataStream.MoveBytesTo(_accummulatedData, (int) byteCount);
            _expectedDataSize -= byteCount;

            // Check C bit value in the received control byte:
            if ((control & 0x01) == 0x01)
            {
                // Done with this segmented download (avoid sending another request segment).
                if (_expectedDataSize > 0)
                {
                    // Completion while bytes are still owed, for example 3 of 10 missing, fails
                    // the exchange.
                    Trace.WriteLine("Error: Segment upload reply with Completed flag set before all expected bytes received.");
                    IndicateFailure();
                    return;
                }
                _status = Status.Succeeded;
                // Rewinds so the receiver reads from the first byte; the accumulator is then
                // dropped so a later read starts empty.
                _accummulatedData.Position = 0;
                Finished(this, new DataStream(_accummulatedData, true, false));
                _accummulatedData = null;
                return;
            }

            // Complete request for a possibly another segment.
            _toggleBitSet = !_toggleBitSet;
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
            // Toggle and timeout aborts restart; an invalid-command abort restarts only in the
            // segment phase; anything else fails.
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


        private void ReStart()
        {
            // Goes back to the initial request and discards any partial data and size.
            _status = Status.PendingInitial;
            _accummulatedData = null; // Clear data from last segmented download.
            _toggleBitSet = true;
            _expectedDataSize = 0;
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


        private void IndicateFailure()
        {
            _accummulatedData = null;
            _status = Status.Failed;
            // Finished is called without a null check, so the constructor's callback must be
            // non-null.
            Finished(this, null);
        }
    }
}
