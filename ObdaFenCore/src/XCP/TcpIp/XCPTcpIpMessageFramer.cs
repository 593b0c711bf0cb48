/*
 * Reassembles XCP on TCP/IP messages from a shared byte queue in two phases: it first collects the
 * four-byte header, then as many payload bytes as the header's length field states. Partial
 * progress is kept between calls in mRxData and mState. GetMessage can therefore be called
 * whenever bytes arrive, and it returns true only once a whole message is ready. Reset discards
 * any partial message.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.XCP.TcpIp
{
  internal class XCPTcpIpMessageFramer : ObdaFen.Core.Network.NetMessageFramer<XCPTcpIpMessage>
  {
    private enum State
    {
      HeaderPending,
      DataPending
    }

    private const int HEADER_SIZE = 4;
    private const int COUNTER_SIZE = 2;
    private const int LENGTH_SIZE = 2;

    private State mState;
    private List<byte> mRxData;
    private int mPendingMessageLength;
    private int mPendingMessageCounter;

    public XCPTcpIpMessageFramer() : base()
    {
      mState = State.HeaderPending;
      mRxData = new List<byte>();
    }

    public override bool GetMessage(ref ConcurrentQueue<byte> queue, out XCPTcpIpMessage message)
    {
      lock (this)
      {
        byte data;
        if (mState == State.HeaderPending)
        {
          while (mRxData.Count < HEADER_SIZE && queue.TryDequeue(out data))
          {
            mRxData.Add(data);
          }

          if (mRxData.Count >= HEADER_SIZE)
          {
            // Both header fields are little-endian, so bytes 05 00 01 00 mean a 5-byte payload
            // with counter 1.
            mPendingMessageLength = (mRxData[1] << 8) + mRxData[0];
            mPendingMessageCounter = (mRxData[3] << 8) + mRxData[2];
            mRxData.Clear();
            mState = State.DataPending;
          }
        }

        // This is checked right after the header completes, so one call can finish a message whose
        // bytes are already queued.
        if (mState == State.DataPending)
        {
          while (mRxData.Count < mPendingMessageLength && queue.TryDequeue(out data))
          {
            mRxData.Add(data);
          }

          // A length of zero completes at once with an empty payload.
          if (mRxData.Count >= mPendingMessageLength)
          {
            message = new XCPTcpIpMessage(mPendingMessageCounter, mRxData);
            mState = State.HeaderPending;
            mRxData.Clear();
            return true;
          }
        }
        message = null;
      }
        return false;
    }

    public override void Reset()
    {
      lock (this)
      {
        mRxData.Clear();
        mState = State.HeaderPending;
      }
    }
  }
}
