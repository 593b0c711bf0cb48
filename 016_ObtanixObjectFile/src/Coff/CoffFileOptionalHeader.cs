namespace Obtanix.ObjectFile.Coff
{
    class CoffFileOptionalHeader
    {
        public CoffFileOptionalHeader(CoffFileHeader header, CoffFileInputStream in_Renamed)
        {
            in_Renamed.SkipBytes(header.OptionalHeaderSize);
        }
    }
}
