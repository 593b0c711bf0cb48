using System;
using System.Linq;
using canlibCLSNET;

namespace ObdaFen.Core.CAN
{
    /// <summary>
    /// Driver operations of an opened channel, done through the Kvaser CANlib on its handle.
    /// The info texts read like those of ConcurrentCANConnection; "N/A" when the driver gives none.
    /// </summary>
    public static class CANChannelExtensions
    {
        private const string NOT_AVAILABLE = "N/A";

        public static bool FlushDriverRXQueue(this CANChannel channel) { return Canlib.canFlushReceiveQueue(channel.Handle) == Canlib.canStatus.canOK; }
        public static bool FlushDriverTXQueue(this CANChannel channel) { return Canlib.canFlushTransmitQueue(channel.Handle) == Canlib.canStatus.canOK; }
        public static bool SetBaudRate(this CANChannel channel, int baudRate) { return Canlib.canSetBitrate(channel.Handle, baudRate) == Canlib.canStatus.canOK; }
        public static bool GoOnBus(this CANChannel channel) { return Canlib.canBusOn(channel.Handle) == Canlib.canStatus.canOK; }
        public static bool GoOffBus(this CANChannel channel) { return Canlib.canBusOff(channel.Handle) == Canlib.canStatus.canOK; }
        public static bool CloseConnection(this CANChannel channel) { return Canlib.canClose(channel.Handle) == Canlib.canStatus.canOK; }
        public static bool ClearBusStatistics(this CANChannel channel) { return Canlib.canResetBus(channel.Handle) == Canlib.canStatus.canOK; }

        /// <summary>Asks the driver for new counters and reads them.</summary>
        public static bool GetBusStatistics(this CANChannel channel, out Canlib.canBusStatistics statistics)
        {
            Canlib.canRequestBusStatistics(channel.Handle);
            return Canlib.canGetBusStatistics(channel.Handle, out statistics) == Canlib.canStatus.canOK;
        }

        public static string GetHardwareRevisionNumber(this CANChannel channel)
        {
            byte[] revision = GetLongBytes(channel, Canlib.canCHANNELDATA_CARD_HARDWARE_REV);
            return revision == null ? NOT_AVAILABLE : string.Format("Major: {0}, Minor: {1}", Word(revision, 4), Word(revision, 6));
        }

        public static string GetFirmwareRevisionNumber(this CANChannel channel)
        {
            byte[] revision = GetLongBytes(channel, Canlib.canCHANNELDATA_CARD_FIRMWARE_REV);
            return revision == null ? NOT_AVAILABLE : string.Format("Major: {0}, Minor: {1}, Release: {2}, Build: {3}", Word(revision, 0), Word(revision, 2), Word(revision, 4), Word(revision, 6));
        }

        public static string GetChannelPhysicalPosition(this CANChannel channel)
        {
            object data = GetData(channel, Canlib.canCHANNELDATA_DEVICE_PHYSICAL_POSITION);
            return data is int && (int)data >= 0 ? string.Format("Physical Position: {0:X}", (int)data) : NOT_AVAILABLE;
        }

        public static string GetChannelDriverFileVersion(this CANChannel channel)
        {
            var version = GetData(channel, Canlib.canCHANNELDATA_DRIVER_FILE_VERSION) as int[];
            return version != null && version.Length == 4 ? string.Format("Major: {0}, Minor: {1}, Build: {2}", version[3], version[2], version[0]) : NOT_AVAILABLE;
        }

        public static string GetCardSerialNumber(this CANChannel channel)
        {
            object data = GetData(channel, Canlib.canCHANNELDATA_CARD_SERIAL_NO);
            return data is long && (long)data != 0 ? string.Format("{0} (0x{0:X})", (long)data) : NOT_AVAILABLE;
        }

        private static object GetData(CANChannel channel, int item)
        {
            if (channel == null || channel.Channel < 0)
                return null;
            object data;
            Canlib.canGetChannelData(channel.Channel, item, out data);
            return data;
        }

        // A long item with its most significant byte first.
        private static byte[] GetLongBytes(CANChannel channel, int item)
        {
            object data = GetData(channel, item);
            return data is long ? BitConverter.GetBytes((long)data).Reverse().ToArray() : null;
        }

        private static ushort Word(byte[] bytes, int index)
        {
            return (ushort)((bytes[index] * 256) + bytes[index + 1]);
        }
    }
}
