/*
 * Base for a section header whose field widths depend on the COFF version. The constructor reads
 * the six 32-bit fields common to all versions, then calls abstract read methods in file order for
 * the version-specific fields. Create picks the subclass from the header's version id and returns
 * null for any other id.
 */
using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;
using Obtanix.ObjectFile.Coff.Pic;

namespace Obtanix.ObjectFile.Coff
{
	public abstract class SectionHeader
	{
		public string Name
		{
			get
			{
				return _name.ToString();
			}
			
		}
		protected internal int _physicalAddress;
		protected internal int _offset;
		
		private string _name;
		private int _virtualAddress;
		private int _sizeInWords;
		private int _relocationEntriesOffset;
		private int _lineNumberEntriesOffset;
		private int _relocationEntryCount;
		private int _lineNumberEntryCount;
		private int _flags;
		private int _memoryPageNumber;

        /// <summary>
        /// These abstract calls run the subclass overrides before the subclass constructor body, so
        /// the overrides see the subclass's field initializers but not its constructor assignments.
        /// </summary>
        protected internal SectionHeader(string name, CoffFileInputStream inputStream)
		{
			_name = name;
			_physicalAddress = inputStream.ReadInteger32();
			_virtualAddress = inputStream.ReadInteger32();
			_sizeInWords = inputStream.ReadInteger32();
			_offset = inputStream.ReadInteger32();
			_relocationEntriesOffset = inputStream.ReadInteger32();
			_lineNumberEntriesOffset = inputStream.ReadInteger32();
			_relocationEntryCount = ReadRelocation(inputStream);
			_lineNumberEntryCount = ReadLineNumberEntryCount(inputStream);
			_flags = ReadFlags(inputStream);
			// The reserved value is read only to move past it and is dropped.
			ReadReserved(inputStream);
			_memoryPageNumber = ReadMemoryPageNumber(inputStream);
		}
		
		public static SectionHeader Create(CoffFileHeader header, string name, CoffFileInputStream inputStream)
		{
			switch (header.VersionId)
			{
				case CoffFileHeader.TI_COFF_1_TYPE:
                    return new TICoff1SectionHeader(name, inputStream);
				case CoffFileHeader.TI_COFF_2_TYPE:
                    return new TICoff2SectionHeader(name, inputStream);
                case CoffFileHeader.PIC_COFF_1_TYPE:
                    return new PicSectionHeader(name, inputStream);
                case CoffFileHeader.PIC_COFF_2_TYPE:
                    return new Pic2SectionHeader(name, inputStream);
				default: 
					return null;
			}
		}
		
		public bool HasInitializedData()
		{
			// True when flag bit 0x40 or 0x100 is set and the raw data offset is nonzero; e.g.
			// flags 0x40 with offset 0x200 gives true, the same flags with offset 0 give false.
			return (((_flags & 64) == 64) || ((_flags & 256) == 256))
				&& (_offset != 0);
		}
		
		/// <summary>
		/// Maps a symbol value inside this section to a file position from which its initial data
		/// is read.
		/// </summary>
		public abstract int GetDataOffset(int parameterAddress);
		public abstract int ReadReserved(CoffFileInputStream inputStream);
		public abstract int ReadRelocation(CoffFileInputStream inputStream);
		public abstract int ReadLineNumberEntryCount(CoffFileInputStream inputStream);
		public abstract int ReadFlags(CoffFileInputStream inputStream);
		public abstract int ReadMemoryPageNumber(CoffFileInputStream inputStream);
	}
}
