/*
 * Reports scalar symbols, those with no derived type and a supported basic type, through
 * OnDataItem with the first initial value or null.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
	class SimpleBuilder:Builder
	{
        private const int AccessType = 2;

        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Top-level symbols need a nonzero section number and external or static storage;
			// struct members are left to BuildStructParam.
			if (entry.Type.NoDerivedType)
			{
				if (entry.SectionNumber == 0)
				{
					return ;
				}
				if ((! entry.StorageClass.External && ! entry.StorageClass.Static) || entry.StorageClass.MemberOfStruct)
				{
					return ;
				}
				if (!entry.Type.SupportedType)
				{
					return ;
				}
                string initVal = null;
                if (null != entry.InitialValues && 0 != entry.InitialValues.Length)
                {
                    initVal = entry.InitialValues[0];
                }
                listener.OnDataItem(entry.Name, entry.Value, entry.Type, initVal);
			}
		}

        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Called for member copies from StructureDefinition, so members are accepted and the
			// section number is not checked.
			if (entry.Type.NoDerivedType)
			{
                if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
				{
					return ;
				}
				if (!entry.Type.SupportedType)
				{
					return ;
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
}
