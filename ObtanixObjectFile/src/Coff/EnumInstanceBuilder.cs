/*
 * Reports variables whose type is an enumeration, resolving the type through the tag index in
 * their first auxiliary entry. Definitions registered through AddEnumDefinition are kept in
 * _enumTags. A variable met before its definition is queued and reported once a definition with
 * the same tag is added.
 */
using System;
using System.Collections;

namespace Obtanix.ObjectFile.Coff
{
	
	class EnumInstanceBuilder:Builder
	{
        private const int T_ENUM = 10;

        private ArrayList _undefinedEnumInstances;
		private Hashtable _enumTags;
		private Builder[] _builders;

        public EnumInstanceBuilder(Builder[] builders)
		{
			InitBlock();
			_builders = builders;
		}
		private void  InitBlock()
		{
            _undefinedEnumInstances = new ArrayList();
			_enumTags = new Hashtable();
		}

        /// <summary>
        /// Hashtable.Add throws ArgumentException if a definition with the same tag index was added
        /// before. The definition is announced to the listener before queued instances are
        /// reported.
        /// </summary>
        public void AddEnumDefinition(EnumDefinition enumDefinition, IObjectFileParserListener listener)
		{
			_enumTags.Add(enumDefinition.TagIndex, enumDefinition);
			listener.OnEnumerationDefinition(enumDefinition.Name, enumDefinition.Members);

            foreach (SymbolTableEntry entry in _undefinedEnumInstances)
            {
                if (((AuxTagEntry)entry.AuxillaryEntry).TagIndex == enumDefinition.TagIndex)
                {
                    enumDefinition.Build(entry, listener);
                }
            }
		}
		
        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Top-level path: needs basic type 10, external or static storage, and at least one
			// auxiliary entry to carry the tag.
			if (entry.Type.BasicType != T_ENUM)
			{
				return ;
			}

            if (!(entry.StorageClass.External || entry.StorageClass.Static))
			{
				return ;
			}
			
			if (entry.AuxillaryEntryCount == 0)
			{
				return ;
			}
			
			int tag = ((AuxTagEntry) entry.AuxillaryEntry).TagIndex;
			EnumDefinition enumDefinition = (EnumDefinition) _enumTags[tag];
			if (null == enumDefinition)
			{
                _undefinedEnumInstances.Add(entry);
				return ;
			}
			
            enumDefinition.Build(entry, listener);
		}
		
        /// <summary>
        /// Struct-member path: tests Type.Enum instead of the basic type and also accepts struct
        /// members, whose names and addresses StructureDefinition has already adjusted.
        /// </summary>
        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (!entry.Type.Enum)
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

            int tag = ((AuxTagEntry) entry.AuxillaryEntry).TagIndex;
            EnumDefinition enumDefinition = (EnumDefinition)_enumTags[tag];
            if (null == enumDefinition)
            {
                _undefinedEnumInstances.Add(entry);
                return;
            }

            enumDefinition.Build(entry, listener);
        }
	}
}
