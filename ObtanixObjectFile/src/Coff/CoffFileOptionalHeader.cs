/*
 * Consumes the optional header by skipping OptionalHeaderSize bytes without interpreting them.
 */
namespace Obtanix.ObjectFile.Coff
{
    class CoffFileOptionalHeader
    {
        public CoffFileOptionalHeader(CoffFileHeader header, CoffFileInputStream inStream)
        {
            inStream.SkipBytes(header.OptionalHeaderSize);
        }
    }
}
