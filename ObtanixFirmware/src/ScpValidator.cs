/*
 * Checks the command order and address ranges of an SCP stream by acting as an ScpParser listener.
 * IsValid pulls commands one at a time. Each callback compares the new command with _lastCommand
 * and with the range of the latest begin, and clears _isValid on a violation. The accepted order
 * is an optional SID identifier and a product id, then groups of a begin followed by writes inside
 * its range, and finally end. Write data lengths are summed into TotalBytes, which is meaningful
 * after IsValid has run.
 */
using System.Diagnostics;
using System.IO;

namespace Obtanix.Firmware
{
    public class ScpValidator : IScpParserListener
    {
        private readonly ScpParser _scpParser;
        private ScpCommands _lastCommand = ScpCommands.None;
        private uint _beginAddress;
        private uint _endAddress;
        private int _totalBytes;
        private int _commandIndex;

        /// <summary>
        /// Starts true and is only ever cleared, so one failed check makes the whole stream
        /// invalid.
        /// </summary>
        private bool _isValid = true;

        public ScpValidator(Stream stream)
        {
            _scpParser = new ScpParser(stream, this);
        }

        public int TotalBytes { get { return _totalBytes; } }

        /// <summary>
        /// Stops once end is seen or a check fails. A parse failure, including running out of input
        /// before end, also marks the stream invalid.
        /// </summary>
        public bool IsValid()
        {
            while ((_isValid) && (_lastCommand != ScpCommands.End))
            {
                if (_scpParser.ParseNextCommand() == false)
                {
                    _isValid = false;
                }
            }
            return _isValid;
        }

        public void SidIdentifierParsed(string sidIdentifier)
        {
            if ((_lastCommand != ScpCommands.None) || (sidIdentifier.Length == 0))
            {
                Trace.WriteLine("ScpValidator - Error parsing Sid Identifier.");
                _isValid = false;
            }
            _lastCommand = ScpCommands.SidIdentifier;
            _commandIndex++;
        }

        public void ProductIdParsed(string productId)
        {
            // A product line may come first or right after the SID identifier; without one, the
            // first begin fails its check.
            if (((_lastCommand != ScpCommands.None) && (_lastCommand != ScpCommands.SidIdentifier)) || (productId.Length == 0))
            {
                Trace.WriteLine ("ScpValidator - Error parsing product Id.");
                _isValid = false;
            }
            _lastCommand = ScpCommands.ProductId;
            _commandIndex++;
        }

        public void BeginCommandParsed(uint beginAddress, uint endAddress)
        {
            if ((_lastCommand != ScpCommands.ProductId) && (_lastCommand != ScpCommands.Write))
            {
                Trace.WriteLine ("ScpValidator - CommandIndex " + _commandIndex + " - Parsing begin command and last parsed command was not product id or write.");
                _isValid = false;
            }
            // This tests the range left by the previous begin, so it only affects a second or
            // later begin.
            if ((_lastCommand == ScpCommands.Write) && (_beginAddress == 0) && (_endAddress == 0))
            {
                Trace.WriteLine("ScpValidator - CommandIndex " + _commandIndex + " - Parsing begin command - both begin address and end address are zero.");
                _isValid = false;
            }
            if (beginAddress == endAddress)
            {
                Trace.WriteLine("ScpValidator - CommandIndex " + _commandIndex + " - Parsing begin command - begin address and end address are the same.");
                _isValid = false;
            }
            _beginAddress = beginAddress;
            _endAddress = endAddress;
            _lastCommand = ScpCommands.Begin;
            _commandIndex++;
        }

        public void WriteCommandParsed(uint address, byte[] data)
        {
            if ((_lastCommand != ScpCommands.Begin) && (_lastCommand != ScpCommands.Write))
            {
                Trace.WriteLine ("ScpValidator - CommandIndex " + _commandIndex + " - Parsing write command - last command parsed was not a begin or write.");
                _isValid = false;
            }
            // The end address is inclusive. With begin 0x1000 and end 0x10FF, 16 bytes at 0x10F0
            // end at 0x10FF and pass, while 17 bytes end at 0x1100 and fail.
            if ((address < _beginAddress) || ((address + data.Length - 1) > _endAddress))
            {
                Trace.WriteLine("ScpValidator - CommandIndex " + _commandIndex + " - Parsing write command - command address is less than begin address or greater than end address.");
                _isValid = false;
            }
            _lastCommand = ScpCommands.Write;
            // Bytes are counted even when the command failed a check.
            _totalBytes += data.Length;
            _commandIndex++;
        }

        public void EndCommandParsed()
        {
            if (_lastCommand != ScpCommands.Write)
            {
                Trace.WriteLine("ScpValidator - CommandIndex " + _commandIndex + " - Parsing end command - last command parsed was not a write.");
                _isValid = false;
            }
            // End does not advance _commandIndex, which counts the commands before the current one
            // for the trace messages.
            _lastCommand = ScpCommands.End;
        }

        private enum ScpCommands
        {
            None,
            SidIdentifier,
            ProductId,
            Begin,
            Write,
            End
        }
    }
}
