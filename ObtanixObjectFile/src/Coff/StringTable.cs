/*
 * Loads the string table into memory and looks up zero-terminated names by offset.
 */
using System;
using System.IO;

namespace Obtanix.ObjectFile.Coff
{
	
	public class StringTable
	{
		
		private byte[] _data;
		
		public StringTable(FileStream file, int offset)
		{
            // The caller's file position is saved and restored, so the table can be loaded in the
            // middle of sequential header reads.
            long fpos = file.Position;
            file.Seek(offset, System.IO.SeekOrigin.Begin);
		    int length = new CoffFileInputStream(file).ReadInteger32();
			// A negative length, or one running past the end of the file, is rejected with
			// IOException.
			if (length < 0 || length > file.Length - offset)
			{
				throw new System.IO.IOException("Invalid string table length");
			}
			_data = new byte[length];
            file.Read(_data, 0, _data.Length);
            file.Seek(fpos, System.IO.SeekOrigin.Begin);
		}
		
		public int CStringLengthAt(int offset)
		{
			int curOffset;
			for (curOffset = offset; (curOffset < _data.Length) && ( _data[curOffset] != 0); curOffset++)
			{
				/* Looking for the null byte. */
			}
			return curOffset - offset;
		}
		
		public string StringAt(int offset)
		{
			// Offsets count from the start of the table, including its 4-byte length field that is
			// not kept in _data; e.g. offset 10 reads from _data[6].
			offset -= 4;
			if (offset < 0 || offset > _data.Length)
			{
				throw new System.IO.IOException("Invalid symbol table entry NameOrOffset");
			}

            char[] data = new char[_data.Length];
            _data.CopyTo(data, 0);
			// Each byte becomes one character, ending at the first zero byte or at the end of the
			// table.
			return new System.String(data, offset, CStringLengthAt(offset));
		}
	}
}
