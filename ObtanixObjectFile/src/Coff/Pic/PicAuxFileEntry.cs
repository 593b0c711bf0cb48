/*
 * Looks up the file name of a symbol's auxiliary file entry in the string table and strips any
 * directory part up to the last backslash; null aux bytes give null.
 */
using System;

namespace Obtanix.ObjectFile.Coff.Pic
{
    /// <summary>
	/// Summary description for PicAuxFileEntry.
	/// </summary>
	public class PicAuxFileEntry : SymbolAuxEntry, IAuxFileEntry
	{
		public PicAuxFileEntry() : base()
		{
		}

        public PicAuxFileEntry(byte[] auxEntryStream) : base(auxEntryStream)
		{
		}

		public string GetFileName(StringTable stringTable)
		{
			if (_auxEntryStream == null)
			{
				return null;
			}
			var fileName = new string("".ToCharArray());
			// The offset is the first four aux bytes, low byte first, as assembled by
			// ExtractInt32.
			var position = SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 0);
			fileName = stringTable.StringAt(position);
            try
            {
                int index;
                if ((index = fileName.LastIndexOf("\\")) != -1)
                {
                    // A stored name of dir\main.c, for example, becomes main.c.
                    fileName = fileName.Substring(index + 1);

                }
            }
            catch (IndexOutOfRangeException)
            {
            }
            return fileName;
		}
	}
}
