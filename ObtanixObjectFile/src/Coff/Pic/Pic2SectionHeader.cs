/*
 * Reads section header fields for this object format: the reserved field and memory page as 8-bit
 * values, and the relocation count, line number count and flags as unsigned 16-bit values.
 */
namespace Obtanix.ObjectFile.Coff.Pic
{
    /// <summary>
	/// Summary description for Pic2SectionHeader.
	/// </summary>
	public class Pic2SectionHeader : SectionHeader
	{
		public Pic2SectionHeader(string name, CoffFileInputStream inputStream) : base (name, inputStream)
		{
		}

        /// <summary>
        /// Addresses count bytes here, so there is no scaling: with physical address 0x100 and file
        /// offset 0x400, address 0x110 maps to file position 0x410.
        /// </summary>
        public override int GetDataOffset(int parameterAddress)
        {
            return (parameterAddress - _physicalAddress + _offset);
        }

        public override int ReadReserved(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadInteger8());
		}

		public override int ReadRelocation(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger16());
		}

		public override int ReadLineNumberEntryCount(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger16());
		}

		public override int ReadFlags(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger16());
		}

		public override int ReadMemoryPageNumber(CoffFileInputStream inputStream)
		{
			return (inputStream.ReadInteger8());
		}
	}
}
