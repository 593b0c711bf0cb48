/*
 * Reads a file name stored inline in the aux entry, up to 14 bytes with each byte taken as one
 * character and stopping at the first zero byte; the string table is not consulted, and null aux
 * bytes give null.
 */
namespace Obtanix.ObjectFile.Coff.TICoff1
{
    /// <summary>
	/// Summary description for TICoff1AuxFileEntry.
	/// </summary>
	public class TICoff1AuxFileEntry : SymbolAuxEntry, IAuxFileEntry
	{
		public TICoff1AuxFileEntry()
		{
		}

        public TICoff1AuxFileEntry(byte[] auxEntryStream) : base(auxEntryStream)
		{
		}

        public string GetFileName(StringTable stringTable)
        {
            if (_auxEntryStream == null)
            {
                return null;
            }
            var fileName = new string("".ToCharArray());
            for (var idx = 0; (idx < 14) && (_auxEntryStream[idx] != 0); idx++)
            {
                fileName += (char) _auxEntryStream[idx];
            }
            return fileName;
        }
	}
}
