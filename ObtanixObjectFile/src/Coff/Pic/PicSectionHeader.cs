/*
 * Reads section header fields for this format, with 8-bit reserved and page fields and unsigned
 * 16-bit relocation count, line number count and flags.
 */
namespace Obtanix.ObjectFile.Coff.Pic
{
    /// <summary>
	/// Summary description for PicSectionHeader.
	/// </summary>
	public class PicSectionHeader : SectionHeader
	{
		public PicSectionHeader(string name, CoffFileInputStream inputStream) : base (name, inputStream)
		{
		}

        public override int GetDataOffset(int parameterAddress)
        {
            // No word scaling applies: address 0x120 in a section at physical 0x100 with file
            // offset 0x200 maps to 0x120 - 0x100 + 0x200 = 0x220.
            return parameterAddress - _physicalAddress + _offset;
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
