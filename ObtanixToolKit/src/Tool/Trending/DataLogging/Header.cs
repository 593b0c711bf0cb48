using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Header of a WLog file.
    /// </summary>
    class Header
    {
        /// <summary>
        /// Size of the header stored on disk.
        /// </summary>
        public const long Size = 16;

        /// <summary>
        /// Location on disk of the block index location.
        /// </summary>
        private const long BlockIndexLocationLocation = 0;

        /// <summary>
        /// Location on disk of the parameter info location.
        /// </summary>
        private const long ParameterInfoLocationLocation = 8;

        /// <summary>
        /// Writer to file stream.
        /// </summary>
        private readonly BinaryWriter _writer;

        /// <summary>
        /// Location in the file of the block index location.
        /// </summary>
        private long _blockIndexLocation;

        /// <summary>
        /// Location in the file of the parameter info.
        /// </summary>
        private long _parameterInfoLocation;

        /// <summary>
        /// Reads the header block.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="reader">Reader to the file stream.</param>
        public Header(BinaryWriter writer, BinaryReader reader)
        {
            _writer = writer;
            reader.BaseStream.Position = BlockIndexLocationLocation;
            // The layout is two little-endian Int64 values: the block index location at byte 0 and
            // the parameter info location at byte 8.
            _blockIndexLocation = reader.ReadInt64();
            _parameterInfoLocation = reader.ReadInt64();
        }

        /// <summary>
        /// Creates a header block
        /// </summary>
        /// <param name="writer"></param>
        public Header(BinaryWriter writer)
        {
            _writer = writer;
            // Make space for the two initial locations
            _writer.BaseStream.Position = 0;
            // A zero for both locations means no footer has been written yet.
            _writer.Write((long)0);  //BlockIndexLocation
            _writer.Write((long)0);  //ParameterInfoLocation
            _writer.Flush();
        }

        /// <summary>
        /// Location in the file of the block index.
        /// </summary>
        public long BlockIndexLocation
        {
            get { return _blockIndexLocation; }

            set
            {
                _blockIndexLocation = value;
                // Each setter writes its value to disk and flushes it immediately. This leaves the
                // stream position just after the field, at byte 8 or 16, so callers that write
                // data afterwards must set the position again.
                _writer.BaseStream.Position = BlockIndexLocationLocation;
                _writer.Write(_blockIndexLocation);
                _writer.Flush();
            }
        }

        /// <summary>
        /// Location in the file of the parameter id mappings.
        /// </summary>
        public long ParameterInfoLocation
        {
            get { return _parameterInfoLocation; }

            set
            {
                _parameterInfoLocation = value;

                _writer.BaseStream.Position = ParameterInfoLocationLocation;
                _writer.Write(_parameterInfoLocation);
                _writer.Flush();
            }
        }
    }
}
