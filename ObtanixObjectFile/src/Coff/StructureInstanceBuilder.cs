/*
 * Expands variables of structure type into their members once the matching definition is known.
 * Definitions arrive through AddStructureDefinition, keyed by tag index. A variable whose tag has
 * no definition yet is queued in _undefinedStructureInstances and expanded when that tag is added.
 */
using System;
using System.Collections;

namespace Obtanix.ObjectFile.Coff
{
	
	class StructureInstanceBuilder:Builder
	{
		
		private ArrayList _undefinedStructureInstances;
		private Hashtable _structureTags;
		private Builder[] _builders;
		
		public StructureInstanceBuilder(Builder[] builders)
		{
			InitBlock();
			this._builders = builders;
		}
		private void  InitBlock()
		{
			_undefinedStructureInstances = new ArrayList();
			_structureTags = new Hashtable();
		}

        public void AddStructureDefinition(StructureDefinition structureDefinition, IObjectFileParserListener listener)
		{
			// A duplicate tag index makes Hashtable.Add throw ArgumentException.
			_structureTags.Add(structureDefinition.TagIndex, structureDefinition);
			
			bool done = true;
			// The scan restarts after each match, because removing from the ArrayList invalidates
			// its enumerator and building may queue more instances through BuildStructParam. It
			// ends after a full pass with no match.
			do 
			{
				done = true;
                System.Collections.IEnumerator it = _undefinedStructureInstances.GetEnumerator();
				while (it.MoveNext())
				{
					SymbolTableEntry entry = (SymbolTableEntry) it.Current;
					if (((AuxTagEntry) entry.AuxillaryEntry).TagIndex == structureDefinition.TagIndex)
					{
						_undefinedStructureInstances.Remove(entry);
						structureDefinition.Build(listener, entry.Name, entry.Value);
						done = false;
						break;
					}
					done = true;
				}
			}
			while (!done);
		}
		
        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Pointers to structs are skipped; the remaining checks require external or static
			// storage and an auxiliary entry holding the tag.
			if (entry.Type.Pointer)
            {
                return;
            }
            if (!entry.Type.Struct)
			{
				return ;
			}
			if (!entry.StorageClass.External && !entry.StorageClass.Static)
			{
				return ;
			}
			if (entry.AuxillaryEntryCount == 0)
			{
				return ;
			}
			
			int tag = ((AuxTagEntry) entry.AuxillaryEntry).TagIndex;
			StructureDefinition structDef = (StructureDefinition) _structureTags[tag];
			if (null == structDef)
			{
				_undefinedStructureInstances.Add(entry);
				return ;
			}
			
			structDef.Build(listener, entry.Name, entry.Value);
		}
		
        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            // Member path: also skips far pointers and pointers to memory, and accepts struct
            // members, so nested struct members expand recursively with their prefixed names.
            if (entry.Type.Pointer)
            {
                return;
            }
            if (!entry.Type.Struct)
            {
                return;
            }
            else if (entry.Type.FarPointerToMem)
            {
                return;
            }
            else if (entry.Type.PointerToMem)
            {
                return;
            }
            if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
            {
                return;
            }
            if (entry.AuxillaryEntryCount == 0)
            {
                return;
            }

            int tag = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
            StructureDefinition structDef = (StructureDefinition)_structureTags[tag];
            if (null == structDef)
            {
                _undefinedStructureInstances.Add(entry);
                return;
            }
            structDef.Build(listener, entry.Name, entry.Value);
        }
	}
}
