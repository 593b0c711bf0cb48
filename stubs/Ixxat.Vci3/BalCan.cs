// Stand-in for the IXXAT VCI 3 .NET API (Ixxat.Vci3.Bal.Can): CAN sockets and messages.
using System;
using System.Threading;

namespace Ixxat.Vci3.Bal.Can
{
    [Flags]
    public enum CanOperatingModes : byte
    {
        Undefined = 0x00,
        Standard = 0x01,
        Extended = 0x02,
        ErrFrame = 0x04,
        ListOnly = 0x08,
        LowSpeed = 0x10
    }

    public enum CanFilter
    {
        Standard,
        Extended
    }

    public enum CanMsgFrameType : byte
    {
        Data,
        Info,
        Error,
        Status,
        Wakeup,
        TimeOverrun,
        TimeReset
    }

    public enum CanMsgInfoValue : byte
    {
        Start = 1,
        Stop = 2,
        Reset = 3
    }

    public enum CanMsgError : byte
    {
        Stuff = 1,
        Form = 2,
        Acknowledge = 3,
        Bit = 4,
        Crc = 6,
        Other = 7
    }

    public struct CanBitrate
    {
        private CanBitrate(int kiloBits)
        {
            KiloBits = kiloBits;
        }

        public int KiloBits { get; private set; }

        public static CanBitrate Cia20KBit { get { return new CanBitrate(20); } }
        public static CanBitrate Cia50KBit { get { return new CanBitrate(50); } }
        public static CanBitrate Cia125KBit { get { return new CanBitrate(125); } }
        public static CanBitrate Cia250KBit { get { return new CanBitrate(250); } }
        public static CanBitrate Cia500KBit { get { return new CanBitrate(500); } }
        public static CanBitrate Cia800KBit { get { return new CanBitrate(800); } }
        public static CanBitrate Cia1000KBit { get { return new CanBitrate(1000); } }
    }

    public struct CanLineStatus
    {
        public CanOperatingModes OperatingMode { get; set; }
    }

    public struct CanMessage
    {
        private byte[] _data;

        public CanMsgFrameType FrameType { get; set; }
        public bool ExtendedFrameFormat { get; set; }
        public bool RemoteTransmissionRequest { get; set; }
        public uint Identifier { get; set; }
        public byte DataLength { get; set; }

        public byte this[int index]
        {
            get { return _data == null ? (byte)0 : _data[index]; }
            set
            {
                if (_data == null)
                    _data = new byte[8];
                _data[index] = value;
            }
        }
    }

    public interface ICanMessageReader : IDisposable
    {
        void AssignEvent(AutoResetEvent messagesAvailable);
        int ReadMessages(CanMessage[] messages);
    }

    public interface ICanMessageWriter : IDisposable
    {
        bool SendMessage(CanMessage message);
    }

    public interface ICanChannel : IDisposable
    {
        void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive);
        ICanMessageReader GetMessageReader();
        ICanMessageWriter GetMessageWriter();
        void Activate();
        void Deactivate();
    }

    public interface ICanControl : IDisposable
    {
        CanLineStatus LineStatus { get; }
        void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate);
        void StartLine();
        void StopLine();
        void AddFilterIds(CanFilter filter, uint code, uint mask);
        int DetectBaud(ushort timeout, CanBitrate[] bitrates);
    }
}
