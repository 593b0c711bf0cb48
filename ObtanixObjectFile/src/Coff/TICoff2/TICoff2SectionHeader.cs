/*
 * Reads section header fields for this TI format, with a 16-bit reserved field, 32-bit relocation,
 * line number and flag fields, and a signed 16-bit memory page number.
 */
namespace Obtanix.ObjectFile.Coff.TICoff2
{
	/// <summary>
	/// Summary description for TICoff2SectionHeader.
	/// </summary>
	public class TICoff2SectionHeader : SectionHeader
	{
		private static int _wordSizeInBytes = 2;  // DSPs are 16 bits per address - have to put this someplace...

		public TICoff2SectionHeader(string name, CoffFileInputStream inputStream) : base(name, inputStream)
		{
		}

        /// <summary>
        /// Address differences are 16-bit words doubled into bytes before the file offset is added,
        /// for example (0x110 - 0x100) * 2 + 0x400 = 0x420.
        /// </summary>
        public override int GetDataOffset(int parameterAddress)
        {
            return ((parameterAddress - _physicalAddress) * _wordSizeInBytes + _offset);
        }

		public override int ReadReserved(CoffFileInputStream inputStream)
		{
			return (inputStream.ReadUnsignedInteger16());
		}

		public override int ReadRelocation(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger32());
		}

		public override int ReadLineNumberEntryCount(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger32());
		}

		public override int ReadFlags(CoffFileInputStream inputStream)
		{
            return (inputStream.ReadUnsignedInteger32());
		}

		public override int ReadMemoryPageNumber(CoffFileInputStream inputStream)
		{
			return (inputStream.ReadInteger16());
		}
	}
}
