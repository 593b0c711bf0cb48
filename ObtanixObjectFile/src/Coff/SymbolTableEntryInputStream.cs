using System.Collections;
using System.IO;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Summary description for SymbolTableEntryInputStream.
	/// </summary>
	public class SymbolTableEntryInputStream
	{
		/// <summary>
		/// Entries are read one after another from this stream, so the reader's position must sit
		/// at the start of the symbol table before the first call.
		/// </summary>
		CoffFileInputStream _in;
		int _symbolTableEntryCount;
		int _position = 0;

		/// <summary>
		/// Every entry read so far is kept here, including aux entries that were skipped.
		/// </summary>
		ArrayList _entries = new ArrayList();

	    int _symbolTableEntrySize = 0;
	    public SymbolTableEntryInputStream(int symbolTableEntrySize, CoffFileInputStream inStream, int symbolTableEntryCount)
		{
		    _symbolTableEntrySize = symbolTableEntrySize;
			_in = inStream;
			_symbolTableEntryCount = symbolTableEntryCount;
		}
        // Read a single symbol table entry.
        public byte[] GetNextEntry()
        {
            // Aux entries count toward the total too, so reading past the count would run into
            // whatever follows the table.
            if (_position >= _symbolTableEntryCount)
            {
                throw new IOException("Cannot read past end of symbol table.");
            }
            _position += 1;

            var @byte = new byte[_symbolTableEntrySize];
            _in.Read(@byte);

            _entries.Add(@byte);
            return @byte;
        }
        // Aux entries increase the
        // size of the symbol table by a multiple of the
        // size of a single symbol table entry.
        // If this is an aux entry for an "ignored" symbol,
        // call this function to skip over the aux entries.
        public void ConsumeAuxEntry(int auxEntryCount)
        {
            for (var idx = 0; idx < auxEntryCount; idx++)
            {
                GetNextEntry();
            }
        }

        public bool EndOfSymbolTable()
        {
            return (_position >= _symbolTableEntryCount);
        }

	    /// <summary>
	    /// Reads two bytes little-endian. For example, bytes 0x34, 0x12 give 0x1234. The cast keeps
	    /// the sign, so 0xFF, 0xFF gives -1.
	    /// </summary>
	    public static short ExtractInt16(byte[] data, int startIndex)
	    {
	        int result = 0;
	        for (int idx = startIndex + 1; idx >= startIndex; idx--)
	        {
	            result <<= 8;
	            result |= UnsignedByteToInt(data[idx]);
	        }
	        return (short)result;
	    }

	    /// <summary>
	    /// Reads four bytes little-endian, from the highest index down to the lowest. For example,
	    /// 0x78, 0x56, 0x34, 0x12 gives 0x12345678.
	    /// </summary>
	    public static int ExtractInt32(byte[] data, int startIndex)
	    {
	        int result = 0;
	        for (int idx = startIndex + 3; idx >= startIndex; idx--)
	        {
	            result <<= 8;
	            result |= UnsignedByteToInt(data[idx]);
	        }
	        return result;
	    }

	    /// <summary>
	    /// Masks to 0 to 255, so a byte is never widened with a sign before it is ORed in.
	    /// </summary>
	    private static int UnsignedByteToInt(byte value)
	    {
	        return value & 0xFF;
	    }
	}
}
