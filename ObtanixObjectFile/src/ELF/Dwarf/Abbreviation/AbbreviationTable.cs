// One abbreviation table of .debug_abbrev: the declarations that say how each .debug_info entry is laid out.
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
    internal class AbbreviationTable : ICompilationEntryProvider
    {
        private const int DW_TAG_array_type = 0x01;
        private const int DW_TAG_enumeration_type = 0x04;
        private const int DW_TAG_member = 0x0d;
        private const int DW_TAG_compile_unit = 0x11;
        private const int DW_TAG_structure_type = 0x13;
        private const int DW_TAG_typedef = 0x16;
        private const int DW_TAG_union_type = 0x17;
        private const int DW_TAG_subrange_type = 0x21;
        private const int DW_TAG_base_type = 0x24;
        private const int DW_TAG_const_type = 0x26;
        private const int DW_TAG_enumerator = 0x28;
        private const int DW_TAG_variable = 0x34;
        private const int DW_TAG_volatile_type = 0x35;

        private class Declaration
        {
            public int Tag;
            public bool HasChildren;
            public readonly List<AbbreviationAttribute> Attributes = new List<AbbreviationAttribute>();
        }

        private readonly Dictionary<int, Declaration> _declarations = new Dictionary<int, Declaration>();

        /// <summary>
        /// Whether the entry being created has children; read by CreateChildren, which the entry's
        /// constructor calls right after its attributes.
        /// </summary>
        private bool _entryHasChildren;

        /// <summary>
        /// Reads declarations up to and including the table's terminating 0 code.
        /// </summary>
        public AbbreviationTable(CompilationStream inStream)
        {
            while (true)
            {
                var code = new LEB128Value(inStream, false);
                if (code.IsEmpty)
                    break;

                var declaration = new Declaration
                {
                    Tag = new LEB128Value(inStream, false).Value,
                    HasChildren = inStream.ReadByte() != 0
                };
                while (true)
                {
                    int name = new LEB128Value(inStream, false).Value;
                    int form = new LEB128Value(inStream, false).Value;
                    if (name == 0 && form == 0)
                        break;
                    declaration.Attributes.Add(new AbbreviationAttribute(name, form));
                }
                _declarations[code.Value] = declaration;
            }
        }

        public CompilationEntry CreateCompilationEntry(ObjectFileStream inStream, long compilationOffset,
            LEB128Value abbrevCode, StringSectionHeader stringHeader)
        {
            Declaration declaration;
            if (!_declarations.TryGetValue(abbrevCode.Value, out declaration))
                throw new FormatException("Unknown abbreviation code " + abbrevCode + ".");

            var stream = inStream as CompilationStream ?? new CompilationStream(inStream);
            var attributes = declaration.Attributes;
            _entryHasChildren = declaration.HasChildren;
            switch (declaration.Tag)
            {
                case DW_TAG_compile_unit:
                    return new CompileUnitCompilationEntry(stream, attributes, stringHeader);
                case DW_TAG_base_type:
                    return new BaseTypeCompilationEntry(stream, attributes, stringHeader);
                case DW_TAG_variable:
                    return new VariableCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_typedef:
                    return new TypedefCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_const_type:
                case DW_TAG_volatile_type:
                    return new TypeModifierCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_structure_type:
                case DW_TAG_union_type:
                    return new StructureTypeCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_member:
                    return new MemberCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_enumeration_type:
                    return new EnumerationTypeCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_enumerator:
                    return new EnumeratorCompilationEntry(stream, attributes, stringHeader);
                case DW_TAG_array_type:
                    return new ArrayTypeCompilationEntry(stream, this, attributes, compilationOffset, stringHeader);
                case DW_TAG_subrange_type:
                    return new SubrangeCompilationEntry(stream, attributes, stringHeader);
                default:
                    return new NotUsedCompilationEntry(stream, attributes, stringHeader);
            }
        }

        /// <summary>
        /// Reads the children up to their terminating 0 code. The children of an unused child are
        /// skipped with it.
        /// </summary>
        public CompilationEntry[] CreateChildren(ObjectFileStream inStream, long compilationOffset, StringSectionHeader stringHeader)
        {
            var children = new List<CompilationEntry>();
            if (!_entryHasChildren)
                return children.ToArray();

            while (true)
            {
                var code = new LEB128Value(inStream, false);
                if (code.IsEmpty)
                    break;

                var child = CreateCompilationEntry(inStream, compilationOffset, code, stringHeader);
                if (child is NotUsedCompilationEntry)
                    CreateChildren(inStream, compilationOffset, stringHeader);
                children.Add(child);
            }
            return children.ToArray();
        }
    }
}
