/*
 * Public entry point: construction reads the ELF and section headers at once from the stream's
 * current position, which must be the start of the file, and Parse reports the DWARF debug
 * information to the listener.
 */
using System.IO;
using Obtanix.ObjectFile.ELF.Dwarf;

namespace Obtanix.ObjectFile.ELF
{
    public class ElfParser
    {
        private readonly ObjectFileStream _objStream;
        private readonly ElfHeader _header;

        public ElfParser(Stream stream)
        {
            _objStream = new ObjectFileStream(stream);
            _header = new ElfHeader(_objStream);
        }

        public void Parse(IObjectFileParserListener listener)
        {
            _header.ParseDebugInfo(listener);
        }
    }
}
