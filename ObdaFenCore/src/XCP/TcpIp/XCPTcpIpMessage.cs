/*
 * Represents one XCP packet on TCP/IP as a 16-bit counter, a creation time and a copied payload.
 * GetMessageFrame produces the wire form with a four-byte header, and the framer in this namespace
 * builds messages back from received bytes. The Is methods classify a packet by the first payload
 * byte, using the same codes as XcpMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObdaFen.Core.XCP.TcpIp
{
  public class XCPTcpIpMessage : ObdaFen.Core.Network.INetMessage
  {
    /// <summary>
    /// Shared by all instances, so ToString locks it while formatting.
    /// </summary>
    private static StringBuilder mToStringBuilder = new StringBuilder();

    private ushort mCounter;
    private DateTime mTimeStamp;
    private byte[] mData;
    
    public ushort Counter
    {
      get
      {
        return mCounter;
      }
    }

    public DateTime TimeStamp
    {
      get
      {
        return mTimeStamp;
      }
    }
    
    public int Length
    {
      get
      {
        return mData.Length;
      }
    }

    public byte this[int index]
    {
      get
      {
        return mData[index];
      }
    }

    public byte[] Data
    {
      get
      {
        return mData;
      }      
    }

    public XCPTcpIpMessage(int counter, IEnumerable<byte> data)
    {
      mTimeStamp = DateTime.Now;
      // The counter is truncated to 16 bits, so 65536 becomes 0.
      mCounter = (ushort) counter;
      // The payload is copied, so later changes to the source, such as the framer clearing its
      // buffer, do not affect the message.
      mData = new byte[data.Count()];
      Buffer.BlockCopy(data.ToArray(), 0, mData, 0, mData.Length);
    }

    /// <summary>
    /// The header holds the payload length and then the counter, each as two little-endian bytes. A
    /// 3-byte payload with counter 0x0102 gives 03 00 02 01 followed by the payload.
    /// </summary>
    public byte[] GetMessageFrame()
    {
      var frame = new byte[4 + mData.Length];
      frame[0] = (byte)(mData.Length & 0xFF);
      frame[1] = (byte)((mData.Length & 0xFF00) >> 8);
      frame[2] = (byte)(mCounter & 0xFF);
      frame[3] = (byte)((mCounter & 0xFF00) >> 8);
      Buffer.BlockCopy(mData, 0, frame, 4, mData.Length);
      return frame;
    }

    /// <summary>
    /// Returns true only for an 0xFE packet whose second byte is a defined error code. Otherwise
    /// error is set to ERR_GENERIC and false is returned.
    /// </summary>
    public bool IsError(out XCP_ERROR_CODES error)
    {
      if (mData.Length > 1 && mData[0] == 0xFE && Enum.IsDefined(typeof(XCP_ERROR_CODES), mData[1]))
      {
        error = (XCP_ERROR_CODES)mData[1];
        return true;
      }
      else
      {
        error = XCP_ERROR_CODES.ERR_GENERIC;
      }
      return false;
    }    

    public bool IsSuccess()
    {
      return mData.Length > 0 && mData[0] == 0xFF;
    }

    public bool IsService()
    {
      return mData.Length > 0 && mData[0] == 0xFC;
    }

    public bool IsEvent()
    {
      return mData.Length > 0 && mData[0] == 0xFD;
    }

    /// <summary>
    /// At least two bytes are needed, so a one-byte packet never counts as DAQ; in that case pid is
    /// set to 0.
    /// </summary>
    public bool IsDAQPacket(out int pid)
    {
      if (mData.Length > 1)
      {
        pid = mData[0];
        return (pid <= 0xFB);
      }
      pid = 0;
      return false;
    }

    public bool IsEventPacket()
    {
      return mData.Length > 0 && ( mData[0] == 0xFD );
    }

    public bool IsServicePacket()
    {
      return mData.Length > 0 && (mData[0] == 0xFC);
    }

    /// <summary>
    /// Counts both success (0xFF) and error (0xFE) responses.
    /// </summary>
    public bool IsCommandResponsePacket()
    {
      return mData.Length > 0 && (mData[0] == 0xFF || mData[0] == 0xFE);
    }

    public override string ToString()
    {
      string dataString;
      lock (mToStringBuilder)
      {
        mToStringBuilder.Clear();
        for (int index = 0; index < mData.Length; ++index)
        {
          mToStringBuilder.AppendFormat("0x{0:X2}  ", mData[index]);
        }
        dataString = mToStringBuilder.ToString();
      }
      return string.Format("[{0}] - {1}", mCounter, dataString);
    }
  }
}
