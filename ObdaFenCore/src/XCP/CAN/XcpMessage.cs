/*
 * Wraps one received XCP packet: its packet identifier, a timestamp and a private copy of the
 * payload. The flag properties classify the packet by identifier value: 0xFF is success, 0xFE is
 * error (both count as responses), 0xFD is event, 0xFC is service, and 0xFB or lower is DAQ data.
 */
using System;

namespace ObdaFen.Core.XCP.CAN
{
  public class XcpMessage
  {
    private int mPid;
    private long mTimestamp;
    private byte[] mPayload;

    public int Pid
    {
      get
      {
        return mPid;
      }
    }
    public long Timestamp
    {
      get
      {
        return mTimestamp;
      }
    }
    public byte[] Payload
    {
      get
      {
        return mPayload;
      }
    }

    public int Length
    {
      get
      {
        return mPayload.Length;
      }
    }

    public bool IsResponse
    {
      get
      {
        return mPid >= 0xFE;
      }
    }

    public bool IsError
    {
      get
      {
        return mPid == 0xFE;
      }
    }

    public bool IsSuccess
    {
      get
      {
        return mPid == 0xFF;
      }
    }

    public bool IsEvent
    {
      get
      {
        return mPid == 0xFD;
      }
    }

    public bool IsService
    {
      get
      {
        return mPid == 0xFC;
      }
    }

    public bool IsDaq
    {
      get
      {
        return mPid <= 0xFB;
      }
    }

    public XcpMessage(int pid, long timestamp, int length, byte[] payload)
    {
      mPid = pid;
      mTimestamp = timestamp;
      mPayload = new byte[length];
      // Only the first length bytes are copied, so payload must hold at least that many, and later
      // changes to the caller's array leave this message unchanged.
      Buffer.BlockCopy(payload, 0, mPayload, 0, length);
    }
  }
}
