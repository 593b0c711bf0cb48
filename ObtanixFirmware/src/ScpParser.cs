using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Obtanix.Utility;

namespace Obtanix.Firmware
{
    /// <summary>
    /// The ScpParser is used to parse SCP files. It parses the different commands out
    /// of the file and sends them to the update application using the 
    /// IScpParserListener interface.
    /// </summary>
    public class ScpParser : IDisposable
    {
        private StreamTokenizer _streamTokenizer;
        private IScpParserListener _listener;

        /// <summary>
        /// Converts the given stream to one that the parser can read as an Scp file.
        /// </summary>
        /// <param name="applicationStream">Scp file stream.</param>
        /// <returns>A Scp file stream.</returns>
        public static Stream ConvertStream(Stream applicationStream)
        {
            try
            {
               FormattedStream formatStream = new FormattedStream(applicationStream);
                if (formatStream.FormatType == FormattedStream.FormatTypes.WfsuFile)
                    return formatStream;
            }
            catch (Exception)
            { }
            
            applicationStream.Position = 0;
            return applicationStream;
        }

        /// <summary>
        /// Initializes a new instance of the ScpParser class. This constructor takes a stream
        /// and a listener. The stream is read one line at a time and each line is analyzed to see
        /// which Scp command it represents. The listener is then notified of each command.
        /// </summary>
        /// <param name="stream">A stream which contains Scp commands. The stream should be positioned
        /// at the beginning of the file or at the start of a command.</param>
        /// <param name="listener">The listener will be notified of all of the commands that are read fromthe Stream.
        /// This class will call all of the listener's methods when it encounters a command.</param>
        public ScpParser(Stream stream, IScpParserListener listener)
        {
            _listener = listener;
            _streamTokenizer = new StreamTokenizer(stream);
        }

        public void Dispose()
        {
            _listener = null;
            _streamTokenizer = null;
        }

        /// <summary>
        /// Parses the next Scp command and makes the appropriate xListener callback.
        /// This method returns true assuming that the command was successfully parsed
        /// and all the needed data was extracted. If anything goes wrong during the
        /// array parsing or data extraction then this method will return false.
        /// </summary>
        /// <returns>true if the next command could be successfully parsed, otherwise false</returns>
        public bool ParseNextCommand()
        {
            try
            {
                string command = _streamTokenizer.ReadNextToken();

                // Command names are matched without regard to case.
                if (command.ToLower().Equals("sididentifier"))
                {
                    // While the value is read, only line breaks count as separators, so SID and
                    // product values may contain spaces. The default separators are put back
                    // afterwards.
                    _streamTokenizer.WhitespaceChars = new[] { '\n', '\r' };
                    command = _streamTokenizer.ReadNextToken();
                    _streamTokenizer.WhitespaceChars = new[] { ' ', '\n', '\r' };
                    _listener.SidIdentifierParsed(command);
                }
                else if (command.ToLower().Equals("product"))
                {
                    _streamTokenizer.WhitespaceChars = new[] { '\n', '\r' };
                    command = _streamTokenizer.ReadNextToken();
                    _streamTokenizer.WhitespaceChars = new[] { ' ', '\n', '\r' };
                    _listener.ProductIdParsed(command);
                }
                else if (command.ToLower().Equals("begin"))
                {
                    // Addresses are bare hex without a prefix. Byte counts are decimal, limited to
                    // 0 through 65535.
                    uint beginAddress = UInt32.Parse(_streamTokenizer.ReadNextToken(), NumberStyles.AllowHexSpecifier);
                    uint endAddress = UInt32.Parse(_streamTokenizer.ReadNextToken(), NumberStyles.AllowHexSpecifier);
                    _listener.BeginCommandParsed(beginAddress, endAddress);
                }
                else if (command.ToLower().Equals("write"))
                {
                    uint address = UInt32.Parse(_streamTokenizer.ReadNextToken(), NumberStyles.AllowHexSpecifier);
                    ushort byteCount = UInt16.Parse(_streamTokenizer.ReadNextToken());
                    var bytes = new byte[byteCount];
                    for (var i = 0; i < byteCount; i++)
                    {
                        // A missing data byte reads as an empty token. Parsing it throws, which is
                        // caught below and reported as false.
                        bytes[i] = Byte.Parse(_streamTokenizer.ReadNextToken(), NumberStyles.AllowHexSpecifier);
                    }
                    _listener.WriteCommandParsed(address, bytes);
                }
                else if (command.ToLower().Equals("end"))
                {
                    _listener.EndCommandParsed();
                }
                else
                {
                    Trace.WriteLine("ScpParser - Parsing command - command was not recognized.");
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("ScpParser - Parsing command - exception: " + e.Message + ".");
                return false;
            }
            return true;
        }
    }
}
