/*
 * Reads ELF data from a seekable stream. ObjectFileStream reads primitives through a replaceable
 * ByteEncoder and also handles seeking, NUL-terminated strings and raw byte reads. ByteEncoder
 * reads through BinaryReader, which is little-endian, so LsbByteEncoder adds nothing, while
 * MsbByteEncoder reverses the bytes of each multi-byte value to read big-endian data. Every
 * encoder built over the same Stream reads at that stream's position, which lets ElfHeader read
 * through its own big-endian encoder, skip through the wrapper, and switch encoders partway
 * through.
 */
using System;
using System.IO;
using System.Text;
using Obtanix.ObjectFile.ELF;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Each encoder owns a BinaryReader over the stream it is given.
    /// </summary>
    public abstract class ByteEncoder
    {
        private readonly Stream _stream;
        private readonly BinaryReader _reader;

        protected internal ByteEncoder(Stream stream)
        {
            _stream = stream;
            _reader = new BinaryReader(_stream);
        }

        public virtual Int16 ReadInteger16()
        {
            return _reader.ReadInt16();
        }

        public virtual Int32 ReadInteger32()
        {
            return _reader.ReadInt32();
        }

        public virtual Byte ReadByte()
        {
            return _reader.ReadByte();
        }

        public virtual UInt16 ReadUnsignedInteger16()
        {
            return _reader.ReadUInt16();
        }

        public virtual UInt32 ReadUnsignedInteger32()
        {
            return _reader.ReadUInt32();
        }

        public virtual UInt64 ReadUnsignedInteger64()
        {
            return _reader.ReadUInt64();
        }

        public virtual Single ReadSingle()
        {
            return _reader.ReadSingle();
        }
    }

    internal class MsbByteEncoder : ByteEncoder
    {
        public MsbByteEncoder(Stream stream) : base(stream)
        {
        }

        public override Int16 ReadInteger16()
        {
            // The value is read little-endian and its bytes reversed. For example, bytes 0x12 0x34
            // read as 0x3412, GetBytes returns [0x12,0x34] on a little-endian host, and reversing
            // gives 0x1234.
            Byte[] value = BitConverter.GetBytes(base.ReadInteger16());
            Array.Reverse(value);
            return BitConverter.ToInt16(value, 0);
        }

        public override Int32 ReadInteger32()
        {
            Byte[] value = BitConverter.GetBytes(base.ReadInteger32());
            Array.Reverse(value);
            return BitConverter.ToInt32(value, 0);
        }

        public override UInt16 ReadUnsignedInteger16()
        {
            Byte[] value = BitConverter.GetBytes(base.ReadUnsignedInteger16());
            Array.Reverse(value);
            return BitConverter.ToUInt16(value, 0);
        }

        public override UInt32 ReadUnsignedInteger32()
        {
            Byte[] value = BitConverter.GetBytes(base.ReadUnsignedInteger32());
            Array.Reverse(value);
            return BitConverter.ToUInt32(value, 0);
        }

        public override ulong ReadUnsignedInteger64()
        {
            Byte[] value = BitConverter.GetBytes(base.ReadUnsignedInteger64());
            Array.Reverse(value);
            return BitConverter.ToUInt64(value, 0);
        }

        public override float ReadSingle()
        {
            // The four bytes are read as an unsigned integer and reversed before being
            // reinterpreted, so the float is built from the big-endian bit pattern.
            Byte[] value = BitConverter.GetBytes(base.ReadUnsignedInteger32());
            Array.Reverse(value);
            return BitConverter.ToSingle(value, 0);            
        }
    }

    internal class LsbByteEncoder : ByteEncoder
    {
        public LsbByteEncoder(Stream stream) : base(stream)
        {
        }
    }

    /**
     * Wrapper on an embedded file stream that allows:  
     * - reading primitive datatypes from an embedded file stream directly.
     * - seeking to position in the embedded file stream directly.
     */
    internal class ObjectFileStream
    {
        private readonly Stream _stream;
        private ByteEncoder _byteEncoder;

        public ObjectFileStream(Stream stream)
        {
            _stream = stream;
            // Little-endian is the default until ElfHeader finds a big-endian file.
            _byteEncoder = new LsbByteEncoder(_stream);
        }

        /// <summary>
        /// Chaining to the one-argument constructor creates a little-endian encoder first; the
        /// given encoder then replaces it.
        /// </summary>
        public ObjectFileStream(Stream stream, ByteEncoder encoder) : this(stream)
        {
            _byteEncoder = encoder;
        }

        public Stream Stream
        {
            get { return _stream; }
        }

        public ByteEncoder ByteEncoder
        {
            get { return _byteEncoder; }
            set { _byteEncoder = value; }
        }

        public void Read(Byte[] b)
        {
            // Reads straight from the stream, bypassing the encoder.
            _stream.Read(b, 0, b.Length);
        }

        public void Read(Byte[] b, int offset, int count)
        {
            _stream.Read(b, offset, count);
        }

        /// <summary>
        /// Each byte becomes one char, so only single-byte characters come out as written. The
        /// terminating NUL is consumed but not returned, and reaching the end of the stream first
        /// throws from BinaryReader.
        /// </summary>
        public string ReadString()
        {
            var stringBuilder = new StringBuilder();
            char c = (char)ReadByte();
            while (c != '\0')
            {
                stringBuilder.Append(c);
                c = (char)ReadByte();
            }

            return stringBuilder.ToString();
        }

        public Int16 ReadInteger16()
        {
            return _byteEncoder.ReadInteger16();
        }

        public Int32 ReadInteger32()
        {
            return _byteEncoder.ReadInteger32();
        }

        public SByte ReadSignedByte()
        {
            // Reinterprets the byte's bits: 0xFF becomes -1.
            return (SByte)_byteEncoder.ReadByte();
        }

        public Byte ReadByte()
        {
            return _byteEncoder.ReadByte();
        }

        public UInt16 ReadUnsignedInteger16()
        {
            return _byteEncoder.ReadUnsignedInteger16();
        }

        public UInt32 ReadUnsignedInteger32()
        {
            return _byteEncoder.ReadUnsignedInteger32();
        }

        public UInt64 ReadUnsignedInteger64()
        {
            return _byteEncoder.ReadUnsignedInteger64();
        }

        public float ReadSingle()
        {
            return _byteEncoder.ReadSingle();
        }

        /**
         * Sets the input stream to a position in the file 
         * relative to the beginning of the stream.
         */
        public void Seek(Int64 pos)
        {
            _stream.Seek(pos, SeekOrigin.Begin);
        }

        /**
         * Advances the input stream n bytes.
         */
        public void SkipBytes(int n)
        {
            _stream.Seek(n, SeekOrigin.Current);
        }

        /// <summary>
        /// Setting Position is equivalent to Seek from the beginning.
        /// </summary>
        public Int64 Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }
    }

    /// <summary>
    /// An IOException subtype that takes an optional message.
    /// </summary>
    internal class NoSymbolTableEntriesException : IOException
    {
        public NoSymbolTableEntriesException()
        {
        }

        public NoSymbolTableEntriesException(string s) : base(s)
        {
        }
    }
}
