// One (attribute name, form) pair of a .debug_abbrev declaration, and the readers of its value in .debug_info.
using System;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
    internal class AbbreviationAttribute
    {
        private const byte DW_OP_addr = 0x03;
        private const byte DW_OP_plus_uconst = 0x23;

        public enum NameCodes
        {
            DW_AT_location = 0x02,
            DW_AT_name = 0x03,
            DW_AT_byte_size = 0x0b,
            DW_AT_bit_size = 0x0d,
            DW_AT_const_value = 0x1c,
            DW_AT_upper_bound = 0x2f,
            DW_AT_count = 0x37,
            DW_AT_data_member_location = 0x38,
            DW_AT_encoding = 0x3e,
            DW_AT_external = 0x3f,
            DW_AT_type = 0x49
        }

        public enum FormCodes
        {
            DW_FORM_addr = 0x01,
            DW_FORM_block2 = 0x03,
            DW_FORM_block4 = 0x04,
            DW_FORM_data2 = 0x05,
            DW_FORM_data4 = 0x06,
            DW_FORM_data8 = 0x07,
            DW_FORM_string = 0x08,
            DW_FORM_block = 0x09,
            DW_FORM_block1 = 0x0a,
            DW_FORM_data1 = 0x0b,
            DW_FORM_flag = 0x0c,
            DW_FORM_sdata = 0x0d,
            DW_FORM_strp = 0x0e,
            DW_FORM_udata = 0x0f,
            DW_FORM_ref_addr = 0x10,
            DW_FORM_ref1 = 0x11,
            DW_FORM_ref2 = 0x12,
            DW_FORM_ref4 = 0x13,
            DW_FORM_ref8 = 0x14,
            DW_FORM_ref_udata = 0x15,
            DW_FORM_sec_offset = 0x17,
            DW_FORM_exprloc = 0x18,
            DW_FORM_flag_present = 0x19,
            DW_FORM_ref_sig8 = 0x20
        }

        public enum BaseTypeEncodings
        {
            DW_ATE_UNINITIALIZED = 0x00,
            DW_ATE_address = 0x01,
            DW_ATE_boolean = 0x02,
            DW_ATE_complex_float = 0x03,
            DW_ATE_float = 0x04,
            DW_ATE_signed = 0x05,
            DW_ATE_signed_char = 0x06,
            DW_ATE_unsigned = 0x07,
            DW_ATE_unsigned_char = 0x08
        }

        private readonly NameCodes _nameCode;
        private readonly FormCodes _formCode;

        public AbbreviationAttribute(int nameCode, int formCode)
        {
            _nameCode = (NameCodes)nameCode;
            _formCode = (FormCodes)formCode;
        }

        public NameCodes NameCode { get { return _nameCode; } }

        public FormCodes FormCode { get { return _formCode; } }

        public string GetName(CompilationStream inStream)
        {
            return inStream.ReadString();
        }

        public uint GetStringPointer(CompilationStream inStream)
        {
            return (uint)ReadInteger(inStream);
        }

        public int GetByteSize(CompilationStream inStream)
        {
            return (int)ReadInteger(inStream);
        }

        public int GetBitSize(CompilationStream inStream)
        {
            return (int)ReadInteger(inStream);
        }

        public BaseTypeEncodings GetEncoding(CompilationStream inStream)
        {
            return (BaseTypeEncodings)ReadInteger(inStream);
        }

        public int GetConstantValue(CompilationStream inStream)
        {
            return (int)ReadInteger(inStream);
        }

        /// <summary>
        /// Offset of the referenced entry from the start of its compilation unit.
        /// </summary>
        public int GetType(CompilationStream inStream)
        {
            return (int)ReadInteger(inStream);
        }

        public bool IsGlobal(CompilationStream inStream)
        {
            return ReadInteger(inStream) != 0;
        }

        /// <summary>
        /// A static location is a DW_OP_addr expression; any other location (register, frame, list) gives 0.
        /// </summary>
        public uint GetMemoryLocation(CompilationStream inStream)
        {
            if (!IsBlock)
            {
                ReadInteger(inStream);
                return 0;
            }

            byte[] expression = ReadBlock(inStream);
            if (expression.Length != 5 || expression[0] != DW_OP_addr)
                return 0;
            return (uint)(expression[1] << 24 | expression[2] << 16 | expression[3] << 8 | expression[4]);
        }

        /// <summary>
        /// A constant, or a DW_OP_plus_uconst expression whose operand is the member's byte offset.
        /// </summary>
        public uint GetMemberOffset(CompilationStream inStream)
        {
            if (!IsBlock)
                return (uint)ReadInteger(inStream);

            byte[] expression = ReadBlock(inStream);
            if (expression.Length < 2 || expression[0] != DW_OP_plus_uconst)
                throw new FormatException("Unsupported member location expression.");
            uint offset = 0;
            for (int i = 1, shift = 0; i < expression.Length; ++i, shift += 7)
            {
                offset |= (uint)(expression[i] & 0x7f) << shift;
                if ((expression[i] & 0x80) == 0)
                    break;
            }
            return offset;
        }

        public void ConsumeAttributeValue(CompilationStream inStream)
        {
            if (IsBlock)
                ReadBlock(inStream);
            else if (_formCode == FormCodes.DW_FORM_string)
                inStream.ReadString();
            else
                ReadInteger(inStream);
        }

        private bool IsBlock
        {
            get
            {
                return _formCode == FormCodes.DW_FORM_block || _formCode == FormCodes.DW_FORM_block1 ||
                       _formCode == FormCodes.DW_FORM_block2 || _formCode == FormCodes.DW_FORM_block4 ||
                       _formCode == FormCodes.DW_FORM_exprloc;
            }
        }

        private byte[] ReadBlock(CompilationStream inStream)
        {
            switch (_formCode)
            {
                case FormCodes.DW_FORM_block1:
                    return inStream.ReadBlock1();
                case FormCodes.DW_FORM_block2:
                    return inStream.ReadBlock2();
                case FormCodes.DW_FORM_block4:
                    return inStream.ReadBlock4();
                default:
                    return inStream.ReadBlock();
            }
        }

        /// <summary>
        /// Reads a value of any fixed, LEB128 or flag form.
        /// </summary>
        private long ReadInteger(CompilationStream inStream)
        {
            switch (_formCode)
            {
                case FormCodes.DW_FORM_flag_present:
                    return 1;
                case FormCodes.DW_FORM_data1:
                case FormCodes.DW_FORM_ref1:
                case FormCodes.DW_FORM_flag:
                    return inStream.ReadByte();
                case FormCodes.DW_FORM_data2:
                case FormCodes.DW_FORM_ref2:
                    return inStream.ReadUnsignedInteger16();
                case FormCodes.DW_FORM_addr:
                case FormCodes.DW_FORM_data4:
                case FormCodes.DW_FORM_ref4:
                case FormCodes.DW_FORM_ref_addr:
                case FormCodes.DW_FORM_strp:
                case FormCodes.DW_FORM_sec_offset:
                    return inStream.ReadUnsignedInteger32();
                case FormCodes.DW_FORM_data8:
                case FormCodes.DW_FORM_ref8:
                case FormCodes.DW_FORM_ref_sig8:
                    return (long)inStream.ReadUnsignedInteger64();
                case FormCodes.DW_FORM_sdata:
                    return new LEB128Value(inStream, true).Value;
                case FormCodes.DW_FORM_udata:
                case FormCodes.DW_FORM_ref_udata:
                    return (uint)new LEB128Value(inStream, false).Value;
                default:
                    throw new FormatException("Unsupported attribute form " + _formCode + ".");
            }
        }
    }
}
