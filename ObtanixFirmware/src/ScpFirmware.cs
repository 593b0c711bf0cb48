using System;
using System.Diagnostics;
using System.IO;
using Obtanix.Update;

namespace Obtanix.Firmware
{
    /// <summary>
    /// The ScpFirmware class is responsible for decomposing and transferring a scp firmware file to a communication device.
    /// </summary>
    public class ScpFirmware : IFirmware, IScpParserListener
    {
        private Stream _scpStream;
        private ScpParser _scpParser;
        private IFirmwareLoader _firmwareLoader;
        private int _byteCount;
        private string _sidId;
        private string _platformId;

        /// <summary>
        /// Initializes a new instance of the ScpFirmware class. This constructor opens the scp file stream, checks the file's validity and
        /// gets the total number of bytes in the file. The scp file's first line is then read.
        /// </summary>
        /// <param name="firmwareFileName">The path for the scp file that will be decomposed into commands.</param>
        public ScpFirmware(string firmwareFileName)
        {
            //open the scp file stream and create the parser
            var fileStream = new FileStream(firmwareFileName, FileMode.Open, FileAccess.Read);
            // The file may be a wrapped image, in which case the converted stream reads its inner
            // content.
            _scpStream = ScpParser.ConvertStream(fileStream);
            _scpParser = new ScpParser(_scpStream, this);

            //validate the firmware file
            var scpValidator = new ScpValidator(_scpStream);
            // Validation reads to the end command and counts the write bytes. It runs before any
            // command reaches the loader, so a bad file never starts a load.
            if (!scpValidator.IsValid())
            {
                CloseScpStream();
                throw new FormatException("Invalid file format");
            }

            TotalUpdateSize = scpValidator.TotalBytes;

            // Rewound so the real parse starts again at the first command.
            _scpStream.Position = 0;

            //read the first line of the file (it will contain the target device's Sid Id)
            _scpParser.ParseNextCommand();
        }

        public void Dispose()
        {
            _firmwareLoader = null;
            CloseScpStream();
        }

        private void CloseScpStream()
        {
            if (_scpStream != null)
            {
                _scpStream.Close();
                _scpStream = null;
            }
            if (_scpParser != null)
            {
                _scpParser.Dispose();
                _scpParser = null;
            }
        }

        //SCP firmware always contains a new application.
        public bool IncludesNewApplication
        {
            get { return true; }
        }

        //This Scp firmware object does not contain a softboot program in its file.
        public bool RequiresSoftBootLoading { get { return false; } }
        public long TotalUpdateSize { get; private set; }
        public string SidId { get { return _sidId; } }

        /// <summary>
        /// Is the platform Id of this update file identical to the given platform Id.
        /// </summary>
        /// <param name="platformId">The platform Id that we wish to determine if the
        /// update file is compatible with.</param>
        /// <returns> Return true if the platform Id of this update file is identical to
        /// the given platform Id. </returns>
        public bool IsCompatible(string platformId)
        {
            // This throws NullReferenceException if the product line was never parsed.
            return _platformId.Equals(platformId);
        }
        
        /// <summary>
        /// Load this firmware into the given update firmwareLoader. This will
        /// begin an asynchronous operation in which the first prepare command is parsed.
        /// </summary>
        /// <param name="firmwareLoader"></param>
        public void Load(IFirmwareLoader firmwareLoader)
        {
            // Load drives the rest of the file one command per round trip. Each loader callback
            // (PrepareFinished, WriteFinished) parses exactly one more command. The begin, write
            // and end callbacks then call back into the loader.
            _firmwareLoader = firmwareLoader;

            //start the load. parse and send the first begin command
            _scpParser.ParseNextCommand();
        }

        public void SidIdentifierParsed(string sidIdentifier)
        {
            _sidId = sidIdentifier;

            //parse the next command (which will be the product line)
            _scpParser.ParseNextCommand();
        }

        public void ProductIdParsed(string productId)
        {
            _platformId = productId;
        }

        public void BeginCommandParsed(uint beginAddress, uint endAddress)
        {
            _firmwareLoader.PrepareForLoading(beginAddress, endAddress);
        }

        /// <summary>
        /// Called by the firmwareLoader after it handles the prepare for loading event. 
        /// This method will parse the next write command and send it to the firmwareLoader.
        /// </summary>
        public void PrepareFinished()
        {
            SendNextWriteCommand();
        }
        
        /// <summary>
        /// Parses the next command of the file. If parsing fails the firmwareLoader is signalled
        /// that the load has failed.
        /// </summary>
        private void SendNextWriteCommand()
        {
            // A false result also covers a token that is not a command, so any line the validator
            // accepted but that cannot be parsed here ends the load as failed.
            if (false == _scpParser.ParseNextCommand())
            {
                Trace.WriteLine(" Application load failed: Error parsing the script file.");
                _firmwareLoader.SignalFailed("Error parsing the firmware file. The device application was partially loaded and may need to be reloaded.");
            }
        }

        /// <summary>
        /// Write the data in this command to the firmwareLoader, together with the running
        /// count of bytes written so far.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public void WriteCommandParsed(uint address, byte[] data)
        {
            // The third argument is the running total of bytes, not this block's length, unlike
            // WAppFirmware which passes the block length.
            _byteCount += data.Length;
            
            _firmwareLoader.Write(address, data, _byteCount);
        }

        /// <summary>
        /// Called by the firmwareLoader when the write command has been sent to the hardware.
        /// This will parse and send the next command.
        /// </summary>
        public void WriteFinished()
        {
            SendNextWriteCommand();
        }

        /// <summary>
        /// This is the end of the file. Signal the firmwareLoader that the send has finished so that
        /// it can notify the user when all bytes have successfully been sent.
        /// </summary>
        public void EndCommandParsed()
        {
            _firmwareLoader.FinishLoad();
        }

        public void SoftbootStarted() { throw new NotSupportedException(); }
        public bool AllBlocksLoaded() { throw new NotSupportedException(); }
    }
}
