/*
 * Builds an in-memory copy of an SCP text stream and reads bytes back from it by address. The
 * stream constructor runs ScpValidator over the whole stream and rewinds it. It then drives an
 * ScpParser whose callbacks store the SID identifier, product id, begin range and each write
 * command in file order. GetData and GetNullTerminatedAscii start at the command FindData picks
 * for an address. They continue into later commands only while each one starts exactly where the
 * previous one ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.Firmware
{
    public sealed class ScpDocument : IScpParserListener, IApplicationDocument
    {
        private string _sidIdentifier;
        private string _productId;
        private uint _beginAddress;
        private uint _endAddress;
        /// <summary>
        /// Kept in parse order, not sorted by address, so two adjacent address ranges are only
        /// joined when they are also adjacent in this list.
        /// </summary>
        private readonly List<WriteCommand> _writes = new List<WriteCommand>();

        public ScpDocument()
        {}

        public ScpDocument(Stream stream)
        {
            //first validate the stream.
            ScpValidator scpValidator = new ScpValidator(stream);
            // The validator reads through to the end command, so the position must return to the
            // start before the real parse, which requires a seekable stream.
            if (scpValidator.IsValid() == false)
            {
                throw new FormatException("Invalid SCP stream.");
            }
            stream.Position = 0;

            //the stream is a valid SCP file, so we can create a document from it.
            ScpParser scpParser = new ScpParser(stream, this);

            // Parsing goes on past the end command until ParseNextCommand returns false, which
            // normally happens on the empty token read at the end of the stream.
            bool keepParsing = true;
            do
            {
                keepParsing = scpParser.ParseNextCommand();
            } while (keepParsing);
        }

        public String SidIdentifier
        {
            get { return _sidIdentifier; }
            set { _sidIdentifier = value; }
        }

        public String ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public UInt32 BeginAddress
        {
            get { return _beginAddress; }
            set { _beginAddress = value; }
        }

        public UInt32 EndAddress
        {
            get { return _endAddress; }
            set { _endAddress = value; }
        }

        public IList<WriteCommand> WriteCommands
        {
            get { return _writes; }
        }

        public void SidIdentifierParsed(string sidIdentifier)
        {
            _sidIdentifier = sidIdentifier;
        }

        public void ProductIdParsed(string productId)
        {
            _productId = productId;
        }

        public void BeginCommandParsed(uint beginAddress, uint endAddress)
        {
            _beginAddress = beginAddress;
            _endAddress = endAddress;
        }

        public void WriteCommandParsed(uint address, byte[] data)
        {
            _writes.Add(new WriteCommand(address, data));
        }

        public void EndCommandParsed() { }

        /// <summary>
        /// Looks for a zero byte from the start address and adds each command's remaining length to
        /// the count, then fetches the bytes before the terminator through GetData. Example:
        /// commands at 0x100 holding 41 42 43 44 and at 0x104 holding 45 00. Address 0x102 counts 2
        /// bytes, then 1 more, so GetData(0x102, 3) returns "CDE".
        /// </summary>
        public string GetNullTerminatedAscii(uint address, uint maximumLength)
        {
            int nullCharacterDataIndex = -1;
            uint stringLength = 0;
            uint firstDataIndex;
            IEnumerator<WriteCommand> writeCommands = FindData(address, out firstDataIndex);

            WriteCommand writeCommand = writeCommands.Current;
            do
            {
                nullCharacterDataIndex = Array.IndexOf(writeCommand.Data, (byte)0, (int)firstDataIndex);
                if (nullCharacterDataIndex >= 0)
                {
                    stringLength += (uint)nullCharacterDataIndex - firstDataIndex;
                    if (stringLength > maximumLength)
                        throw new ArgumentException("ScpDocument.GetNullTerminatedAscii; maximum length exceeded.");
                    return Encoding.ASCII.GetString(GetData(address, stringLength));
                }

                stringLength += (uint)writeCommand.Data.Length - firstDataIndex;
                if (stringLength > maximumLength)
                    throw new ArgumentException("ScpDocument.GetNullTerminatedAscii; maximum length exceeded.");
                // Throws when the list ends or an address gap appears before any zero byte.
                if ((writeCommands.MoveNext() == false) || (writeCommands.Current.Address != writeCommand.Address + writeCommand.Data.Length))
                    throw new ArgumentException("ScpDocument.GetNullTerminatedAscii; data spans non-contiguous write commands.");

                writeCommand = writeCommands.Current;
                firstDataIndex = 0;
            } while (true) ;
        }

        /// <summary>
        /// Copies length bytes from address, using the rest of the first command and then following
        /// contiguous commands. Example: commands at 0x10 and 0x18 with 8 bytes each. GetData(0x16,
        /// 4) takes 2 bytes from offset 6 of the first and 2 from offset 0 of the second.
        /// </summary>
        public byte[] GetData(uint address, uint length)
        {
            uint firstDataIndex;
            IEnumerator<WriteCommand> writeCommands = FindData(address, out firstDataIndex);

            byte[] dataBuffer = new byte[length];
            uint dataIndex = firstDataIndex;
            uint dataBufferIndex = 0;
            uint bytesRemaining = length;

            WriteCommand writeCommand;
            do
            {
                writeCommand = writeCommands.Current;
                uint bytesToCopy = Math.Min(bytesRemaining, (uint)writeCommand.Data.Length - dataIndex);
                Array.Copy(writeCommand.Data, dataIndex, dataBuffer, dataBufferIndex, bytesToCopy);
                bytesRemaining -= bytesToCopy;
                if (bytesRemaining <= 0)
                    return dataBuffer;

                dataBufferIndex += bytesToCopy;
                dataIndex = 0;
            } while (writeCommands.MoveNext() && (writeCommands.Current.Address == writeCommand.Address + writeCommand.Data.Length));

            throw new ArgumentException("ScpDocument.GetData; data spans non-contiguous write commands.");

        }

        /// <summary>
        /// Scans from the front and returns the enumerator resting on the first command whose range
        /// holds address, along with the offset into its data, so with overlapping ranges the
        /// earlier command wins. The enumerator is held through the interface, so it keeps its
        /// position for the caller's MoveNext calls.
        /// </summary>
        private IEnumerator<WriteCommand> FindData(uint address, out uint dataIndex)
        {
            dataIndex = 0;
            IEnumerator<WriteCommand> writeCommands = _writes.GetEnumerator();
            while (writeCommands.MoveNext())
            {
                var writeCommand = writeCommands.Current;
                if ((address >= writeCommand.Address) && (address < writeCommand.Address + writeCommand.Data.Length))
                {
                    dataIndex = address - writeCommand.Address;
                    return writeCommands;
                }
            }
            throw new ArgumentException("ScpDocument.FindData; invalid address.");
        }

        public class WriteCommand
        {
            private readonly uint _address;
            private readonly byte[] _data;

            public WriteCommand(uint address, byte[] data)
            {
                _address = address;
                _data = data;
            }

            public uint Address { get { return _address; } }
            public byte[] Data { get { return _data; } }

            /// <summary>
            /// Writes one line in the layout ScpParser reads: the address as eight hex digits, the
            /// byte count in decimal, and each byte as two hex digits. For example, address 0x1A
            /// with bytes 01 FF gives "write 0000001A 2 01 FF".
            /// </summary>
            public void WriteTo(TextWriter writer)
            {
                writer.Write("write " + _address.ToString("X8") + " " + _data.Length);
                foreach (var dataByte in _data)
                {
                    writer.Write(" " + dataByte.ToString("X2"));
                }
                writer.WriteLine();
            }
        }
    }
}
