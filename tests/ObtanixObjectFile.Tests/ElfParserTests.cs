using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.ObjectFile.ELF;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder;
using Xunit;

namespace ObtanixObjectFile.Tests
{
    public class ElfParserTests
    {
        // DWARF tags, attributes and forms used by the file below.
        private const int CompileUnit = 0x11, BaseType = 0x24, Variable = 0x34, EnumerationType = 0x04, Enumerator = 0x28,
            StructureType = 0x13, Member = 0x0d, ArrayType = 0x01, Subrange = 0x21, Subprogram = 0x2e;
        private const int AtName = 0x03, AtByteSize = 0x0b, AtEncoding = 0x3e, AtType = 0x49, AtExternal = 0x3f,
            AtLocation = 0x02, AtConstValue = 0x1c, AtMemberLocation = 0x38, AtUpperBound = 0x2f;
        private const int String = 0x08, Data1 = 0x0b, Ref4 = 0x13, Flag = 0x0c, Block1 = 0x0a, Strp = 0x0e;

        private static Image Abbreviation(int code, int tag, bool children, params int[] attributes)
        {
            return new Image(true).U8(code, tag, children ? 1 : 0).U8(attributes).U8(0, 0);
        }

        private static Image Address(long address) => new Image(true).U8(5, 0x03).U32(address);

        // A big-endian ELF executable: header, section headers, then .shstrtab, .debug_str, .data,
        // .debug_abbrev and .debug_info, the last one written last so that it can be cut short.
        // With tailMerged, as linkers write them, the name of .data and of the variable "name" point
        // into the tail of a longer string.
        private static byte[] ElfFile(bool tailMerged = false)
        {
            var abbrev = new Image(true)
                .Add(Abbreviation(1, CompileUnit, true, AtName, String))
                .Add(Abbreviation(2, BaseType, false, AtName, String, AtByteSize, Data1, AtEncoding, Data1))
                .Add(Abbreviation(3, Variable, false, AtName, Strp, AtType, Ref4, AtExternal, Flag, AtLocation, Block1))
                .Add(Abbreviation(4, EnumerationType, true, AtName, String, AtByteSize, Data1))
                .Add(Abbreviation(5, Enumerator, false, AtName, String, AtConstValue, Data1))
                .Add(Abbreviation(6, StructureType, true, AtName, String, AtByteSize, Data1))
                .Add(Abbreviation(7, Member, false, AtName, String, AtType, Ref4, AtMemberLocation, Block1))
                .Add(Abbreviation(8, ArrayType, true, AtType, Ref4))
                .Add(Abbreviation(9, Subrange, false, AtUpperBound, Data1))
                .Add(Abbreviation(10, Variable, false, AtName, String, AtType, Ref4, AtLocation, Block1))
                .Add(Abbreviation(11, Subprogram, true, AtName, String))
                .U8(0);

            // Entries at their offsets from the unit start: int @19, char @26, enum @34, struct @54, array @80.
            var entries = new Image(true)
                .U8(1).Str("main.c")
                .U8(2).Str("int").U8(4, 5)
                .U8(2).Str("char").U8(1, 8)
                .U8(4).Str("state").U8(1)
                    .U8(5).Str("OFF").U8(0)
                    .U8(5).Str("ON").U8(1)
                    .U8(0)
                .U8(6).Str("pt").U8(8)
                    .U8(7).Str("x").U32(19).U8(2, 0x23, 0)
                    .U8(7).Str("y").U32(19).U8(2, 0x23, 4)
                    .U8(0)
                .U8(8).U32(26)
                    .U8(9).U8(3)
                    .U8(0)
                .U8(3).U32(0).U32(19).U8(1).Add(Address(0x1000))
                .U8(3).U32(6).U32(34).U8(1).Add(Address(0x1004))
                .U8(3).U32(11).U32(54).U8(1).Add(Address(0x1008))
                .U8(3).U32(tailMerged ? 27 : 18).U32(80).U8(1).Add(Address(0x1010))
                .U8(11).Str("main")
                    .U8(10).Str("hits").U32(19).Add(Address(0x1014))
                    .U8(0)
                .U8(0);
            var info = new Image(true).U32(7 + entries.Length).U16(2).U32(0).U8(4).Add(entries);
            var debugStr = new Image(true).Str("speed").Str("mode").Str("origin").Str("name");
            if (tailMerged) debugStr.Str("filename");
            var data = new Image(true).U32(1500).U8(1, 0, 0, 0).U32(-5).U32(7).U8('a', 'b', 'c', 0).U32(3);
            var names = new Image(true).U8(0).Str(".shstrtab").Str(".debug_str").Str(".data").Str(".debug_abbrev").Str(".debug_info");

            const int headerSize = 52, sectionCount = 6;
            var sections = new[] { names, debugStr, data, abbrev, info };
            var nameOffsets = new[] { 1, 11, 22, 28, 42 };
            if (tailMerged) { names.Str(".rel.data"); nameOffsets[2] = 58; }
            var header = new Image(true).U8(0x7F, 'E', 'L', 'F', 1, 2, 1).Pad(16)
                .U16(2).U16(20).U32(1).U32(0).U32(0).U32(headerSize).U32(0).U16(headerSize).U16(0).U16(0)
                .U16(40).U16(sectionCount).U16(1);
            header.Pad(headerSize + 40);
            int offset = headerSize + sectionCount * 40;
            for (int i = 0; i < sections.Length; i++)
            {
                bool isData = sections[i] == data;
                header.U32(nameOffsets[i]).U32(isData ? 1 : 3).U32(0).U32(isData ? 0x1000 : 0).U32(offset).U32(sections[i].Length)
                    .U32(0).U32(0).U32(1).U32(0);
                offset += sections[i].Length;
            }
            foreach (var section in sections)
                header.Add(section);
            return header.ToArray();
        }

        private static List<string> Parse(byte[] file)
        {
            var listener = new RecordingListener();
            new ElfParser(new MemoryStream(file)).Parse(listener);
            return listener.Calls;
        }

        [Fact]
        public void DebugInformationReportsItemsEnumerationsStructuresArraysAndStatics()
        {
            Assert.Equal(new[]
            {
                "item speed @1000 SignedInteger32 = 1500",
                "enumdef state {OFF=0,ON=1}",
                "enum mode : state @1004 = ON",
                "item origin.x @1008 SignedInteger32 = -5",
                "item origin.y @100C SignedInteger32 = 7",
                "string name @1010 size 4 = 97,98,99,0",
                "item name[0] @1010 UnsignedInteger8 = 97",
                "item name[1] @1011 UnsignedInteger8 = 98",
                "item name[2] @1012 UnsignedInteger8 = 99",
                "item name[3] @1013 UnsignedInteger8 = 0",
                "item main..c.hits @1014 SignedInteger32 = 3"
            }, Parse(ElfFile()));
        }

        [Fact]
        public void NamesPointingIntoTheTailOfAStringAreFound()
        {
            Assert.Equal(Parse(ElfFile()), Parse(ElfFile(true)));
        }

        // Builds a SID from a project holding one data item (with a Servlink handle) and the object file, as 001's BuildSid does.
        internal static CommunicationProperties BuildSid(byte[] objectFile, string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), project = Path.Combine(folder, "engine.sidproj");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "engine.out"), objectFile);
            File.WriteAllText(project, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" Specification=\"Engine\" Identifier=\"APP1\" " +
                "ApplicationDescription=\"Test\"><DataItem Name=\"" + name + "\" Handle=\"3\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/></DataItem></ServiceInterfaceDefinition>");
            try
            {
                SidProjectDocument.Create(project, Path.Combine(folder, "engine.out"), new List<string>()).WriteToSidFile();
                return ((ParameterDescriptor)new SidDocument(Path.ChangeExtension(project, ".sid")).ParameterDescriptors[new ParameterName(name)]).CommunicationProperties;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ABuiltSidPlacesItsDataItemsAtTheirXcpAddresses()
        {
            CommunicationProperties speed = BuildSid(ElfFile(), "speed");
            Assert.Equal(0x1000u, speed.XcpAddress);
            Assert.Equal(3u, speed.ServlinkHandle);
        }

        [Fact]
        public void TruncatedOrNonExecutableFileIsRefused()
        {
            var file = ElfFile();
            Array.Resize(ref file, file.Length - 20);
            Assert.ThrowsAny<IOException>(() => Parse(file));

            file[17] = 1;
            Assert.Throws<FormatException>(() => Parse(file));
        }
    }
}
