/*
 * Wraps an object file stream with a most-significant-byte-first encoder and reads DWARF blocks. A
 * block's length comes from an unsigned LEB128, a byte, a 16-bit integer, a 32-bit integer or an
 * explicit size.
 */
using System;
using System.IO;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
    class CompilationStream : ObjectFileStream
    {
        private ObjectFileStream _stream;

        public CompilationStream(ObjectFileStream stream)
            : base(stream.Stream, new MsbByteEncoder(stream.Stream))
        {
            _stream = stream;
        }

        public byte[] ReadBlock()
        {
            // The LEB128 length is read through the wrapped stream rather than this instance; both
            // are built on the same underlying Stream.
            var value = new LEB128Value(_stream, false);
            var bytes = AllocateBlock(value.Value);
            this.Read(bytes);
            return bytes;
        }
        public byte[] ReadBlock1()
        {
            var bytes = AllocateBlock(ReadByte());
            this.Read(bytes);
            return bytes;
        }
        public byte[] ReadBlock2()
        {
            var bytes = AllocateBlock(ReadInteger16());
            this.Read(bytes);
            return bytes;
        }
        public byte[] ReadBlock4()
        {
            var bytes = AllocateBlock(ReadInteger32());
            this.Read(bytes);
            return bytes;
        }
        public byte[] ReadBlock(int size)
        {
            var bytes = AllocateBlock(size);
            Read(bytes);
            return bytes;
        }

        /// <summary>
        /// A negative length, or one larger than the bytes left in the underlying stream, throws
        /// FormatException before any allocation. A corrupt length therefore fails early instead of
        /// allocating a huge array.
        /// </summary>
        private byte[] AllocateBlock(long length)
        {
            Stream underlying = _stream.Stream;
            if (length < 0 || length > underlying.Length - underlying.Position)
            {
                throw new FormatException("Block length " + length + " exceeds the remaining object file data.");
            }
            return new byte[length];
        }
    }
}
