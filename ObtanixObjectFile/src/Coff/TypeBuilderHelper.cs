/*
 * Small state machines that turn a sequence of symbol table entries into enum and structure
 * definitions. A caller passes each entry to the current state's Build and keeps the state it
 * returns. The enum states wait for an enum tag, collect members by name and value, and on an
 * end-of-struct entry build an EnumDefinition using the tag index from that entry's aux entry,
 * then wait for the next tag. The struct states do the same with member and field entries,
 * building through StructureDefinition.Create.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// NOTE - some of these builders use mutual recursion to work - don't split them
	/// up.
	/// </summary>
    public abstract class TypeBuilderState
    {
        /// <summary>
        /// Consumes one entry and returns the state for the next entry, either this same object or
        /// a new state.
        /// </summary>
        public abstract TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener);
    }

    /// <summary>
    /// First enum state; it holds the builder that receives each finished enum definition.
    /// </summary>
    internal class WaitingForEnumTag : TypeBuilderState
    {
        private readonly EnumInstanceBuilder _builder;

        public WaitingForEnumTag(EnumInstanceBuilder builder)
        {
            _builder = builder;
        }

        public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            // Entries before an enum tag are ignored by staying in this state.
            if (entry.StorageClass.EnumTag)
            {
                return new WaitingForMemberOfEnum(entry.Name, _builder);
            }
            return this;
        }
    }

    internal class WaitingForMemberOfEnum : TypeBuilderState
    {
        private ListDictionary _members;
        private readonly EnumInstanceBuilder _enumInstanceBuilder;
        private readonly string _enumName;

        public WaitingForMemberOfEnum(string enumName, EnumInstanceBuilder builder)
        {
            _enumName = enumName;
            _members = new ListDictionary();
            _enumInstanceBuilder = builder;
        }

        public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            // The closing entry's aux entry must be an AuxTagEntry, or the cast throws
            // InvalidCastException.
            if (entry.StorageClass.EndOfStruct)
            {
                var tagIndex = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
                var def = new EnumDefinition(_enumName, _members, tagIndex);
                _enumInstanceBuilder.AddEnumDefinition(def, listener);
                _members = new ListDictionary();
                return new WaitingForEnumTag(_enumInstanceBuilder);
            }
            // Inside an enum only member entries are allowed; anything else aborts with
            // SystemException.
            if (!entry.StorageClass.MemberOfEnum)
            {
                throw new SystemException("Incorrect symbol table entry for state.");
            }
            // ListDictionary rejects a duplicate member name with an ArgumentException.
            _members.Add(entry.Name, (int)entry.Value);
            return this;
        }
    }

    /// <summary>
    /// Collects the entries of one structure until its end marker, then hands the finished
    /// definition to the builder.
    /// </summary>
    internal class WaitingForMemberOfStruct : TypeBuilderState
    {
        private ArrayList _members;
        private readonly StructureInstanceBuilder _structInstanceBuilder;
        private readonly Builder[] _builders;
        private readonly CoffFileHeader _header;

        public WaitingForMemberOfStruct(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
        {
            _members = new ArrayList();
            _structInstanceBuilder = builder;
            _builders = builders;
            _header = header;
        }
        public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (entry.StorageClass.EndOfStruct)
            {
                var tagIndex = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
                var structureDefinition = StructureDefinition.Create(_header, _members, tagIndex, _builders);
                _structInstanceBuilder.AddStructureDefinition(structureDefinition, listener);
                _members = new ArrayList();
                return new WaitingForStructTag(_header, _structInstanceBuilder, _builders);
            }
            // Both plain members and bit fields are collected, as whole entries rather than
            // name-value pairs; any other entry aborts with SystemException.
            if (!entry.StorageClass.MemberOfStruct && !entry.StorageClass.Field)
            {
                throw new SystemException("Incorrect symbol table entry for state.");
            }
            _members.Add(entry);
            return this;
        }
    }


    internal class WaitingForStructTag : TypeBuilderState
    {
        private readonly StructureInstanceBuilder _structInstanceBuilder;
        private readonly Builder[] _builders;
        private readonly CoffFileHeader _header;

        public WaitingForStructTag(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
        {
            _structInstanceBuilder = builder;
            _builders = builders;
            _header = header;
        }
        public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            // Non-tag entries are skipped until a struct tag starts a new member collection.
            if (entry.StorageClass.StructTag)
            {
                return new WaitingForMemberOfStruct(_header, _structInstanceBuilder, _builders);
            }
            return this;
        }
    }
}
