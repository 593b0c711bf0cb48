// Obtanix.Utility: a stream whose content follows a header naming its file format (8 bytes) and format version (2 bytes); content without such a header (e.g. GZip) is passed through whole.
using System;
using System.IO;

namespace Obtanix.Utility
{
    public class FormattedStream : Stream
    {
        private const int TypeByteCount = 8;
        private static readonly byte[] GZipMagic = { 0x1F, 0x8B };

        public enum FormatTypes : long
        {
            Unknown = 0,
            GZip = 1,
            WfsuFile = -961714352381578184L,
            SettingsFile = 7283207964119141687L,
            PropertiesFile = 890727360438182992L,
            DataLog = -3296907451188957389L,
            DataLogRecovery = 1736392818365009963L,
            Tool = -4442398799591818727L,
        }

        public static class StreamType
        {
            public const FormatTypes SealedTool = FormatTypes.Tool;
        }

        private readonly Stream _stream;
        private readonly long _contentStart;
        private byte[] _pending = new byte[0];
        private int _pendingOffset;

        public FormattedStream(Stream stream)
        {
            _stream = stream;
            long start = stream.CanSeek ? stream.Position : 0;
            byte[] type = ReadBytes(TypeByteCount);
            if (type.Length == TypeByteCount && IsHeaderType(BitConverter.ToInt64(type, 0)))
            {
                FormatType = (FormatTypes)BitConverter.ToInt64(type, 0);
                byte[] version = ReadBytes(2);
                if (version.Length < 2) throw new EndOfStreamException("The format version is missing.");
                Version = BitConverter.ToUInt16(version, 0);
                _contentStart = stream.CanSeek ? stream.Position : 0;
                return;
            }
            FormatType = type.Length >= 2 && type[0] == GZipMagic[0] && type[1] == GZipMagic[1] ? FormatTypes.GZip : FormatTypes.Unknown;
            if (stream.CanSeek)
            {
                stream.Position = start;
                _contentStart = start;
            }
            else
            {
                _pending = type;
            }
        }

        public FormattedStream(Stream stream, FormatTypes formatType, ushort version)
        {
            if (!IsHeaderType((long)formatType)) throw new ArgumentException("Not a header format type.", "formatType");
            _stream = stream;
            FormatType = formatType;
            Version = version;
            stream.Write(BitConverter.GetBytes((long)formatType), 0, TypeByteCount);
            stream.Write(BitConverter.GetBytes(version), 0, 2);
            _contentStart = stream.CanSeek ? stream.Position : 0;
        }

        public FormatTypes FormatType { get; private set; }

        public ushort Version { get; private set; }

        private static bool IsHeaderType(long value)
        {
            return value != (long)FormatTypes.Unknown && value != (long)FormatTypes.GZip && Enum.IsDefined(typeof(FormatTypes), value);
        }

        private byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            int read = 0;
            int n;
            while (read < count && (n = _stream.Read(bytes, read, count - read)) > 0) read += n;
            if (read < count) Array.Resize(ref bytes, read);
            return bytes;
        }

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return _stream.CanSeek; } }
        public override bool CanWrite { get { return _stream.CanWrite; } }
        public override long Length { get { return _stream.Length - _contentStart; } }

        public override long Position
        {
            get { return _stream.Position - _contentStart; }
            set { _stream.Position = value + _contentStart; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Begin) offset += _contentStart;
            return _stream.Seek(offset, origin) - _contentStart;
        }

        public override void SetLength(long value) { _stream.SetLength(value + _contentStart); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int available = _pending.Length - _pendingOffset;
            if (available > 0)
            {
                int n = Math.Min(available, count);
                Array.Copy(_pending, _pendingOffset, buffer, offset, n);
                _pendingOffset += n;
                return n;
            }
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count) { _stream.Write(buffer, offset, count); }

        public override void Flush() { _stream.Flush(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _stream.Dispose();
            base.Dispose(disposing);
        }
    }

    public static class FormattedContentType
    {
        public const FormattedStream.FormatTypes GZip = FormattedStream.FormatTypes.GZip;
    }
}
