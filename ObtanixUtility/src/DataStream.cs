// Obtanix.Utility: reads and writes protocol values over a byte stream in a chosen byte order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    public class DataStream
    {
        private readonly Stream _stream;
        private readonly bool _nullTerminatedStrings;

        public DataStream(Stream stream, bool isLittleEndian, bool nullTerminatedStrings)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            _stream = stream;
            IsLittleEndian = isLittleEndian;
            _nullTerminatedStrings = nullTerminatedStrings;
        }

        public bool IsLittleEndian { get; set; }

        public Stream EncodedStream { get { return _stream; } }

        public long Length { get { return _stream.Length; } }

        public long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        private byte[] ReadOrdered(int count)
        {
            var bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(bytes, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }

        private void WriteOrdered(byte[] bytes)
        {
            if (IsLittleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
            _stream.Write(bytes, 0, bytes.Length);
        }

        public byte ReadUInt8()
        {
            int value = _stream.ReadByte();
            if (value < 0) throw new EndOfStreamException();
            return (byte)value;
        }

        public sbyte ReadInt8() { return unchecked((sbyte)ReadUInt8()); }
        public ushort ReadUInt16() { return BitConverter.ToUInt16(ReadOrdered(2), 0); }
        public short ReadInt16() { return BitConverter.ToInt16(ReadOrdered(2), 0); }
        public uint ReadUInt32() { return BitConverter.ToUInt32(ReadOrdered(4), 0); }
        public int ReadInt32() { return BitConverter.ToInt32(ReadOrdered(4), 0); }
        public float ReadSingle() { return BitConverter.ToSingle(ReadOrdered(4), 0); }
        public bool ReadBoolean8() { return ReadUInt8() != 0; }

        public void WriteUInt8(byte value) { _stream.WriteByte(value); }
        public void WriteInt8(sbyte value) { _stream.WriteByte(unchecked((byte)value)); }
        public void WriteUInt16(ushort value) { WriteOrdered(BitConverter.GetBytes(value)); }
        public void WriteInt16(short value) { WriteOrdered(BitConverter.GetBytes(value)); }
        public void WriteUInt32(uint value) { WriteOrdered(BitConverter.GetBytes(value)); }
        public void WriteInt32(int value) { WriteOrdered(BitConverter.GetBytes(value)); }
        public void WriteSingle(float value) { WriteOrdered(BitConverter.GetBytes(value)); }
        public void WriteBoolean8(bool value) { WriteUInt8(value ? (byte)1 : (byte)0); }

        public decimal ReadFixed16x16() { return ReadInt32() / 65536m; }

        public void WriteFixed16x16(decimal value) { WriteInt32(checked((int)Math.Round(value * 65536m))); }

        public TimeSpan ReadTimer(float resolutionSeconds)
        {
            return TimeSpan.FromTicks((long)Math.Round(ReadUInt32() * (decimal)resolutionSeconds * TimeSpan.TicksPerSecond));
        }

        public void WriteTimer(TimeSpan value, float resolutionSeconds)
        {
            WriteUInt32(checked((uint)Math.Round((decimal)value.Ticks / TimeSpan.TicksPerSecond / (decimal)resolutionSeconds)));
        }

        public TimeSpan ReadWgTime()
        {
            uint seconds = ReadUInt32();
            uint milliseconds = ReadUInt32();
            return TimeSpan.FromSeconds(seconds) + TimeSpan.FromMilliseconds(milliseconds);
        }

        public void WriteWgTime(TimeSpan value)
        {
            long totalMilliseconds = checked((long)value.TotalMilliseconds);
            if (totalMilliseconds < 0) throw new ArgumentOutOfRangeException("value");
            WriteUInt32(checked((uint)(totalMilliseconds / 1000)));
            WriteUInt32((uint)(totalMilliseconds % 1000));
        }

        public string ReadString(Encoding encoding)
        {
            return ReadBoundedString(encoding, int.MaxValue);
        }

        public string ReadBoundedString(Encoding encoding, int byteCount)
        {
            int unit = encoding.GetByteCount("\0");
            var bytes = new List<byte>();
            var character = new byte[unit];
            while (byteCount - bytes.Count >= unit && _stream.Read(character, 0, unit) == unit)
            {
                bool isNull = true;
                foreach (byte b in character) isNull &= b == 0;
                if (isNull) break;
                bytes.AddRange(character);
            }
            return encoding.GetString(bytes.ToArray());
        }

        public void WriteString(string value, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(value);
            _stream.Write(bytes, 0, bytes.Length);
            if (_nullTerminatedStrings) WriteNull(encoding);
        }

        public void WriteBoundedString(string value, Encoding encoding, int byteCount)
        {
            byte[] bytes = encoding.GetBytes(value);
            if (bytes.Length > byteCount) throw new ArgumentException("String is longer than " + byteCount + " bytes.", "value");
            _stream.Write(bytes, 0, bytes.Length);
            if (bytes.Length < byteCount) WriteNull(encoding);
        }

        private void WriteNull(Encoding encoding)
        {
            byte[] terminator = encoding.GetBytes("\0");
            _stream.Write(terminator, 0, terminator.Length);
        }

        public void MoveBytesTo(Stream destination, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            destination.Write(buffer, 0, count);
        }
    }
}
