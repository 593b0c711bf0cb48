/*
 * Resolves the file name of a symbol's auxiliary file entry through the string table, keeping only
 * the part after the last backslash, or returns null when no aux bytes are held.
 */
using System;

namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Summary description for Pic2AuxFileEntry.
	/// </summary>
	public class Pic2AuxFileEntry : SymbolAuxEntry, IAuxFileEntry
	{
		public Pic2AuxFileEntry() : base()
		{
		}

        public Pic2AuxFileEntry(byte[] auxEntryStream) : base(auxEntryStream)
		{
		}

		public string GetFileName(StringTable stringTable)
		{
			if (_auxEntryStream == null)
			{
				return null;
			}
			var fileName = new string("".ToCharArray());
            // The first four aux bytes, read low byte first, give the string table offset.
            var position = SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 0);
            fileName = stringTable.StringAt(position);
			try
			{
				int index;
				if ((index = fileName.LastIndexOf("\\")) != -1)
				{
					fileName = fileName.Substring(index +1);

				}
			}
			catch (IndexOutOfRangeException)
			{
			}
		    return fileName;
		}
	}
}
