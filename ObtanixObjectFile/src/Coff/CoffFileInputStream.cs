/*
 * Wraps a FileStream and reads little-endian integers of 8, 16, 24 and 32 bits one byte at a time,
 * with helpers to reposition the stream. Each read advances the shared stream position, so callers
 * read fields in file order and use Seek or SkipBytes to jump elsewhere.
 */
using System;
using System.IO;

namespace Obtanix.ObjectFile.Coff
{
/// <summary>
/// Encapsulates a FileStream object and provides methods for
/// reading signed and unsigned Intel lower-endian formatted data.
/// </summary>
	public class CoffFileInputStream
	{
		internal System.IO.FileStream File;
		
		public CoffFileInputStream(System.IO.FileStream file)
		{
            File = file;
		}
		
        public void Read(byte[] b)
        {
            File.Read(b, 0, b.Length);
        }
		
        public System.Int16 ReadInteger16()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            // The first byte is the low byte, so bytes 34 12 give 0x1234.
            return (Int16)(((b1 << 8) | b0));
        }
		
        public System.Int32 ReadInteger24()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            int b2 = File.ReadByte();
            // Placing the three bytes in the top of an int and arithmetic-shifting right by 8
            // sign-extends bit 23, so bytes FF FF FF give -1 and 01 00 00 give 1.
            return ((b2 << 24) | b1 << 16 | b0 << 8) >> 8;
        }
		
        public System.Int32 ReadInteger32()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            int b2 = File.ReadByte();
            int b3 = File.ReadByte();
            return (b3 << 24) | (b2 << 16) | (b1 << 8) | b0;
        }
		
        public int ReadInteger8()
        {
            // Returns 0 to 255, or -1 at end of stream.
            return File.ReadByte();
        }
		
        public System.Int16 ReadUnsignedInteger16()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            return (Int16)((b1 << 8) | b0);
        }
		
        public int ReadUnsignedInteger24()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            int b2 = File.ReadByte();
            // Zero-extended, giving 0 to 0xFFFFFF.
            return (b2 << 16) | b1 << 8 | b0;
        }
		
        public int ReadUnsignedInteger32()
        {
            int b0 = File.ReadByte();
            int b1 = File.ReadByte();
            int b2 = File.ReadByte();
            int b3 = File.ReadByte();
            return (b3 << 24) | (b2 << 16) | (b1 << 8) | b0;
        }
		
        public void Seek(long pos)
        {
            File.Seek(pos, System.IO.SeekOrigin.Begin);
        }
		
        public void SkipBytes(int n)
        {
            // Seeking 0 from Current returns the position without moving; the absolute seek then
            // moves n bytes from it.
            long pos = File.Seek(0, System.IO.SeekOrigin.Current);
            File.Seek(pos + n, System.IO.SeekOrigin.Begin);
        }
	}
}
