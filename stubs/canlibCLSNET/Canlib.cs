// Stand-in for Kvaser's canlibCLSNET (the CANlib .NET wrapper of the Kvaser CAN driver): only the members the callers use; no hardware is present.
namespace canlibCLSNET
{
    public static class Canlib
    {
        public enum canStatus
        {
            canOK = 0,
            canERR_PARAM = -1,
            canERR_NOMSG = -2,
            canERR_NOTFOUND = -3,
            canERR_NOCHANNELS = -5,
            canERR_TIMEOUT = -7,
            canERR_NOTINITIALIZED = -8,
            canERR_TXBUFOFL = -13,
            canERR_INVHANDLE = -10,
            canERR_HANDLE = -12,
        }

        public class canBusStatistics
        {
            public uint stdData;
            public uint stdRemote;
            public uint extData;
            public uint extRemote;
            public uint errFrame;
            public uint busLoad;
            public uint overruns;
        }

        public const int canBITRATE_1M = -1;
        public const int canBITRATE_500K = -2;
        public const int canBITRATE_250K = -3;
        public const int canBITRATE_125K = -4;
        public const int canBITRATE_100K = -5;
        public const int canBITRATE_62K = -6;
        public const int canBITRATE_50K = -7;
        public const int canBITRATE_83K = -8;

        public const int canMSG_RTR = 0x0001;
        public const int canMSG_STD = 0x0002;
        public const int canMSG_EXT = 0x0004;
        public const int canMSG_ERROR_FRAME = 0x0020;

        public const int canOPEN_EXCLUSIVE = 0x0008;
        public const int canOPEN_REQUIRE_EXTENDED = 0x0010;
        public const int canOPEN_ACCEPT_VIRTUAL = 0x0020;
        public const int canOPEN_OVERRIDE_EXCLUSIVE = 0x0040;
        public const int canOPEN_NO_INIT_ACCESS = 0x0100;

        public const int canDRIVER_NORMAL = 4;
        public const int canDRIVER_SILENT = 1;

        public const int canCHANNELDATA_CARD_TYPE = 4;
        public const int canCHANNELDATA_CARD_SERIAL_NO = 7;
        public const int canCHANNELDATA_CARD_FIRMWARE_REV = 9;
        public const int canCHANNELDATA_CARD_HARDWARE_REV = 10;
        public const int canCHANNELDATA_CHANNEL_NAME = 13;
        public const int canCHANNELDATA_DRIVER_FILE_VERSION = 21;
        public const int canCHANNELDATA_DEVICE_PHYSICAL_POSITION = 19;

        public const int canIOCTL_GET_EVENTHANDLE = 14;

        // No driver and no channel: every handle is invalid.
        public static void canInitializeLibrary() { }
        public static canStatus canUnloadLibrary() { return canStatus.canOK; }
        public static canStatus canGetNumberOfChannels(out int channelCount) { channelCount = 0; return canStatus.canOK; }
        public static canStatus canGetChannelData(int channel, int item, out object buffer) { buffer = null; return canStatus.canERR_NOTFOUND; }
        public static int canOpenChannel(int channel, int flags) { return (int)canStatus.canERR_NOTFOUND; }
        public static canStatus canClose(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canBusOn(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canBusOff(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canResetBus(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canSetBitrate(int handle, int bitrate) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canSetBusParams(int handle, int freq, int tseg1, int tseg2, int sjw, int noSamp, int syncmode) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canGetBusParams(int handle, out long freq, out int tseg1, out int tseg2, out int sjw, out int noSamp, out int syncmode)
        {
            freq = 0; tseg1 = tseg2 = sjw = noSamp = syncmode = 0;
            return canStatus.canERR_INVHANDLE;
        }
        public static canStatus canSetBusOutputControl(int handle, int drivertype) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canSetAcceptanceFilter(int handle, int code, int mask, int is_extended) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canFlushReceiveQueue(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canFlushTransmitQueue(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canWrite(int handle, int id, byte[] msg, int dlc, int flag) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canWriteWait(int handle, int id, byte[] msg, int dlc, int flag, long timeout) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canRead(int handle, out int id, byte[] msg, out int dlc, out int flag, out long time)
        {
            id = dlc = flag = 0; time = 0;
            return canStatus.canERR_INVHANDLE;
        }
        public static canStatus canReadSpecificSkip(int handle, int id, byte[] msg, out int dlc, out int flag, out long time)
        {
            dlc = flag = 0; time = 0;
            return canStatus.canERR_INVHANDLE;
        }
        public static canStatus canReadSync(int handle, long timeout) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canReadStatus(int handle, out long flags) { flags = 0; return canStatus.canERR_INVHANDLE; }
        public static int canReadTimer(int handle) { return 0; }
        public static canStatus canRequestBusStatistics(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canRequestChipStatus(int handle) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canGetBusStatistics(int handle, out canBusStatistics stat) { stat = new canBusStatistics(); return canStatus.canERR_INVHANDLE; }
        public static canStatus canIoCtl(int handle, int func, int val) { return canStatus.canERR_INVHANDLE; }
        public static canStatus canIoCtl(int handle, int func, out int val) { val = 0; return canStatus.canERR_INVHANDLE; }
        public static canStatus canGetErrorText(canStatus err, out string buf_str) { buf_str = err.ToString(); return canStatus.canOK; }
        public static canStatus kvFlashLeds(int handle, int action, int timeout) { return canStatus.canERR_INVHANDLE; }
        public static canStatus kvBeep(int handle, int freq, int duration) { return canStatus.canERR_INVHANDLE; }
        public static canStatus kvSelfTest(int handle, out int presults) { presults = 0; return canStatus.canERR_INVHANDLE; }
    }
}
