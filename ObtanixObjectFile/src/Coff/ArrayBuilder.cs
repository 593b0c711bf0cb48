/*
 * Turns COFF symbol-table entries that describe arrays into OnArray calls on the listener. Each
 * call passes the entry's name, value, type and initial values, plus the dimensions read from its
 * auxiliary array record. Build and BuildStructParam apply different filters before reporting.
 */
namespace Obtanix.ObjectFile.Coff
{
    class ArrayBuilder : Builder
    {
        private const int AccessType = 2;

        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
			if (entry.Type.Array == false || entry.Type.Pointer || entry.Type.Function ||
				entry.Type.PointerToMem || entry.Type.FarPointerToMem)
            {
                return;
            }
            // Only external or static symbols pass here, and struct members are skipped.
            if ((entry.StorageClass.External == false && entry.StorageClass.Static == false) ||
                  entry.StorageClass.MemberOfStruct)
            {
                return;
            }
            if (entry.Type.SupportedType == false)
            {
                return;
            }
            // The dimensions come from the auxiliary entry, so a symbol with no auxiliary entry is
            // dropped.
            if ( entry.AuxillaryEntryCount == 0)
            {
                return;
            }
			// ArrayDimensions yields the leading nonzero dimensions, up to four.
			int[] arrayDims = ((AuxArrayEntry)entry.AuxillaryEntry).ArrayDimensions;
            listener.OnArray(entry.Name, entry.Value,
				entry.Type, arrayDims, entry.InitialValues);
        }

		public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (entry.Type.Array == false)
            {
                return;
            }
            // Unlike Build, a struct member is accepted here even when it is neither external nor
            // static.
            if ((entry.StorageClass.External == false && entry.StorageClass.Static == false) &&
                entry.StorageClass.MemberOfStruct == false)
            {
                return;
            }
            if (entry.Type.SupportedType == false)
            {
                return;
            }
            int[] arrayDims = ((AuxArrayEntry)entry.AuxillaryEntry).ArrayDimensions;
            listener.OnArray(entry.Name, entry.Value, entry.Type, 
                arrayDims, entry.InitialValues);
        }
    }
}
