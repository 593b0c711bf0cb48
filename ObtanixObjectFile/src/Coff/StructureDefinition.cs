/*
 * Base for a structure definition: its member entries and tag index, with BitsInChar supplied by
 * the version-specific subclass that Create picks. Build expands one instance into its members. It
 * copies each member entry, prefixes the instance name, turns the member value into an absolute
 * address, and passes the copy to every builder's BuildStructParam, so nested structs and enums
 * expand in turn.
 */
using System.Collections;

using Obtanix.ObjectFile.Coff.TICoff1;
using Obtanix.ObjectFile.Coff.TICoff2;
using Obtanix.ObjectFile.Coff.Pic;

namespace Obtanix.ObjectFile.Coff
{
	abstract class StructureDefinition
	{
		public int TagIndex
		{
			get
			{
				return _tagIndex;
			}
			
		}
        public abstract int BitsInChar { get; }
		private ArrayList _members;
		private int _tagIndex;
		private Builder[] _builders;
		
		protected StructureDefinition(ArrayList members, int tagIndex, Builder[] builders)
		{
			this._members = members;
			this._tagIndex = tagIndex;
			this._builders = builders;
		}
		
        public void Build(IObjectFileParserListener listener, string structInstanceName, uint structInstanceAddress)
		{
			System.Collections.IEnumerator it = _members.GetEnumerator();
			while (it.MoveNext())
			{
				// Members are copied so each instance gets its own name and address without
				// changing the shared definition; a copy starts with an empty parent name.
				SymbolTableEntry entry = ((SymbolTableEntry) it.Current).Copy;
				entry.ParentName = entry.ParentName + structInstanceName + ".";
                // Member values are divided by BitsInChar before being added; e.g. an instance at
                // 0x100 with a member value of 32 and BitsInChar 8 gives 0x104.
                entry.Value = (uint)(structInstanceAddress + (entry.Value / BitsInChar));
				for (int i = 0; i < _builders.Length; i++)
				{
					_builders[i].BuildStructParam(entry, listener);
				}
			}
		}
		
        public static StructureDefinition Create(CoffFileHeader header, ArrayList members, int tagIndex, Builder[] builders)
		{
            switch (header.VersionId)
            {
                case CoffFileHeader.TI_COFF_1_TYPE:
                    return new TICoff1.TICoff1StructureDefinition(members, tagIndex, builders);
                case CoffFileHeader.TI_COFF_2_TYPE:
                    return new TICoff2.TICoff2StructureDefinition(members, tagIndex, builders);
                case CoffFileHeader.PIC_COFF_1_TYPE:
                    return new Pic.PicStructureDefinition(members, tagIndex, builders);
                case CoffFileHeader.PIC_COFF_2_TYPE:
                    return new Pic.Pic2StructureDefinition(members, tagIndex, builders);
				default: 
					return null;
            }
		}
	}
}
