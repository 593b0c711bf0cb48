/*
 * Reads section header fields for this TI format, with 8-bit reserved and page fields and unsigned
 * 16-bit relocation, line number and flag fields.
 */
namespace Obtanix.ObjectFile.Coff.TICoff1
{
	/// <summary>
	/// Summary description for TICoff1SectionHeader.
	/// </summary>
	public class TICoff1SectionHeader : SectionHeader
	{
		/// <summary>
		/// Bytes per target address unit; GetDataOffset scales address differences by it.
		/// </summary>
		private static int _wordSizeInBytes = 2;  // DSPs are 16 bits per address - have to put this someplace...

		public TICoff1SectionHeader(string name, CoffFileInputStream inputStream) : base (name, inputStream)
		{
		}

        /// <summary>
        /// Address differences count 16-bit words and are doubled: physical 0x100, file offset
        /// 0x400 and address 0x110 give 0x10 * 2 + 0x400 = 0x420.
        /// </summary>
        public override int GetDataOffset(int parameterAddress)
        {
            return ((parameterAddress - _physicalAddress) * _wordSizeInBytes + _offset);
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
