/*
 * Matches arrays of basic type 2; reports go through BuildStructParam for external, static or
 * struct-member entries, with the first initial value or null.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
	class StringBuilder:Builder
	{		
		private const int AccessType = 1;
		private const int T_CHAR = 2;

        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (!entry.Type.Array)
			{
				return ;
			}
			if ((!entry.StorageClass.External && !entry.StorageClass.Static) || entry.StorageClass.MemberOfStruct)
			{
				return ;
			}
            if (entry.Type.BasicType != T_CHAR)
			{
			   return ;
            }
		}

        /// <summary>
        /// Called for member copies from StructureDefinition; struct members are accepted along
        /// with external and static symbols.
        /// </summary>
        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (!entry.Type.Array)
			{
				return ;
			}
			if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
			{
				return ;
			}

            if (entry.Type.BasicType != T_CHAR)
            {
                return;
            }

            string initVal = null;
            if (null != entry.InitialValues && 0 != entry.InitialValues.Length)
            {
                initVal = entry.InitialValues[0];
            }
            listener.OnDataItem(entry.Name, entry.Value, entry.Type, initVal);
		}
	}
}
