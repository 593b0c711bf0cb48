/*
 * Auxiliary file symbol entries resolve their file name through a string table.
 */
namespace Obtanix.ObjectFile.Coff
{
    #region Auxiliary Entries
    public interface IAuxFileEntry
    {
        string GetFileName(StringTable stringTable);
    }
    #endregion
}
