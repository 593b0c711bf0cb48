/*
 * Builds XCP command packets for the TCP/IP transport, each wrapped in an XCPTcpIpMessage that
 * carries the caller's counter. The simple commands lay out a command byte plus fixed parameters
 * here. The DAQ list commands reuse the payload bytes produced by XCPOnCANHelper and only add the
 * counter. Unlock can span several packets: the caller keeps remainingBytes and calls
 * GetUnlockMessage again until it reaches zero. The class holds no state, so all use goes through
 * its static methods.
 */
using ObdaFen.Protocols.Xcp;
using System;
using System.Linq;

using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP.TcpIp
{
  abstract class XCPOnTcpIpHelper
  {
    /// <summary>
    /// Byte 0 is the CONNECT command code, and byte 1 is the connection mode cast to a byte.
    /// </summary>
    public static XCPTcpIpMessage GetConnectMessage(int counter, XCP_CONNECTION_MODE mode)
    {
      return new XCPTcpIpMessage(counter, new byte[] {0xFF, (byte)mode});
    }

    /// <summary>
    /// This builder and the other single-byte builders below take no parameters beyond the counter
    /// and send only the command code.
    /// </summary>
    public static XCPTcpIpMessage GetDisconnectMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xFE });      
    }

    public static XCPTcpIpMessage GetSynchMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xFC });
    }

    public static XCPTcpIpMessage GetStatusMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xFD });
    }

    public static XCPTcpIpMessage GetCommModeInfoMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xFB });
    }

    public static XCPTcpIpMessage GetDAQProcessorInfoMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xDA });
    }

    public static XCPTcpIpMessage GetDAQResolutionInfoMessage(int counter)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xD9 });
    }

    /// <summary>
    /// The seed mode and the privilege enum values are each cast to one byte after the command
    /// code.
    /// </summary>
    public static XCPTcpIpMessage GetSeedMessage(int counter, ObdaFen.Core.XCP.CAN.SeedMode mode, XCPSecurityPrivilege privilage)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xF8, (byte)mode, (byte)privilage });
    }

    /// <summary>
    /// Each call sends at most maxCTO - 2 key bytes after the command code and the count of key
    /// bytes still to send, taken from the end of the key that remains. Example with an 8-byte key
    /// and maxCTO 6: the first call copies key[0..3], writes 8 in byte 1 and leaves remainingBytes
    /// at 4. The second call copies key[4..7], writes 4 and leaves 0.
    /// </summary>
    public static XCPTcpIpMessage GetUnlockMessage(int counter, ref int remainingBytes, byte[] key, int maxCTO = 255)
    {
      int copyKeyBytes = Math.Min(remainingBytes, maxCTO - 2);
      int copyIndex = key.Length - remainingBytes;

      byte[] keyBytes = new byte[Math.Min(maxCTO, key.Length + 2)];
      keyBytes[0] = 0xF7;
      keyBytes[1] = (byte)remainingBytes;
      remainingBytes = remainingBytes - copyKeyBytes;
      for (int index = 0; index < copyKeyBytes; ++index)
      {
        keyBytes[2 + index] = key[copyIndex + index];
      }
      return new XCPTcpIpMessage(counter, keyBytes);
    }

    /// <summary>
    /// Byte 2 is a fixed 0xFF. The 32-bit address follows the address extension, least significant
    /// byte first unless reverseBytes is set. Address 0x12345678 gives 78 56 34 12 by default and
    /// 12 34 56 78 when reversed.
    /// </summary>
    public static XCPTcpIpMessage GetShortUploadMessage(int counter, byte numberOfDataElements, byte addressExtension, int address, bool reverseBytes = false)
    {
      if (!reverseBytes)
      {
        return new XCPTcpIpMessage(counter, new byte[] {0xF4, numberOfDataElements, 0xFF, addressExtension, (byte)(address & 0xFF),
                                           (byte)((address & 0xFF00) >> 8), (byte)((address & 0xFF0000) >> 16), (byte)((address & 0xFF000000) >> 24)
                                          });
      }
      else
      {
        return new XCPTcpIpMessage(counter, new byte[] {0xF4, numberOfDataElements, 0xFF, addressExtension, (byte)((address & 0xFF000000) >> 24),
                                           (byte)((address & 0xFF0000) >> 16),(byte)((address & 0xFF00) >> 8), (byte)(address & 0xFF)
                                          });
      }
    }

    // The DAQ list payloads are the ones XCP on CAN sends: list and event channel numbers in the
    // device's byte order.
    public static XCPTcpIpMessage GetClearDAQListConfigurationMessage(int counter, int daqListNumber, bool isLittleEndian)
    {
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetClearDAQListConfigurationMessage(daqListNumber, isLittleEndian));
    }

    public static XCPTcpIpMessage GetSetDAQListModeMessage(int counter, DAQListMode mode, int daqListNumber, int eventChannelNumber, 
                                                                        int txRatePrescalar, int daqListPriority, bool isLittleEndian)
    {
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetSetDAQListModeMessage(mode, daqListNumber, eventChannelNumber, txRatePrescalar, daqListPriority, isLittleEndian));
    }

    public static XCPTcpIpMessage GetGetDAQListModeMessage(int counter, int daqListNumber, bool isLittleEndian)
    {
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetGetDAQListModeMessage(daqListNumber, isLittleEndian));
    }

    public static XCPTcpIpMessage GetSetDAQPointerMessage(int counter, int daqListNumber, int odtNumber, int odtEntryNumber, bool isLittleEndian)
    {
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetSetDAQPointerMessage(daqListNumber, odtNumber, odtEntryNumber, isLittleEndian));
    }


    public static XCPTcpIpMessage GetWriteDAQMessage(int counter, int bitOffset, int sizeDAQElement, int addressExtension, int address, bool isLittleEndian)
    {
      // The payload is the one XCP on CAN sends: the address in the device's byte order.
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetWriteDAQMessage(bitOffset, sizeDAQElement, addressExtension, address, isLittleEndian));
    }

    public static XCPTcpIpMessage GetStartStopDAQListMessage(int counter, StartStopDAQListMode mode, int daqListNumber, bool isLittleEndian)
    {
      return new XCPTcpIpMessage(counter, XCPOnCANHelper.GetStartStopDAQListMessage(mode, daqListNumber, isLittleEndian));
    }

    /// <summary>
    /// Unlike the other DAQ commands here, this payload is built locally from just the command code
    /// and the mode byte.
    /// </summary>
    public static XCPTcpIpMessage GetStartStopDAQListSynchMessage(int counter, StartStopDAQListSynchMode mode)
    {
      return new XCPTcpIpMessage(counter, new byte[] { 0xDD, (byte) mode });
    }
  }
}
