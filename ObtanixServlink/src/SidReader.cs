using System;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Reads the device's interface description out of band: the gzipped SID held behind a named
    /// value handle, fetched in ReadBytes blocks into the file the provider names.
    /// </summary>
    internal sealed class SidReader : ISidReader, IDisposable
    {
        /// <summary>
        /// Name of the value whose handle reads the interface description (assumed; no device
        /// document names it).
        /// </summary>
        private const string SidValueName = "SID";

        private readonly Session _session;
        private Request.Request _pending;
        private uint _handle;
        private uint _bytesAvailable;
        private MemoryStream _received;
        private string _sidFilePath;
        private Action<bool> _availabilityKnown;

        public event Action<ISidDocument> Finished;
        public event Action<string> Error;
        public event ProgressDelegate ProgressChanged;

        public SidReader(Session session)
        {
            _session = session;
        }

        public void IsSidAvailable(Action<bool> availabilityKnown)
        {
            _availabilityKnown = availabilityKnown;
            Send(new GetValueHandle(SidValueName, ValueHandleFinished));
        }

        public void Read(string sidFilePath)
        {
            _sidFilePath = sidFilePath;
            _received = new MemoryStream();
            ReadNextBlock();
        }

        public void Dispose()
        {
            _pending?.Abort();
            _pending = null;
            _availabilityKnown = null;
            Finished = null;
            Error = null;
            ProgressChanged = null;
        }

        private void Send(Request.Request request)
        {
            _pending = request;
            _session.Connection.Send(request);
        }

        private void ValueHandleFinished(Request.Request request)
        {
            if (!request.DidSucceed)
            {
                IndicateAvailability(false);
                return;
            }
            _handle = ((GetValueHandle)request).ValueHandle;
            Send(new ReadBytes(_handle, 0, 0, SizeFinished));
        }

        private void SizeFinished(Request.Request request)
        {
            var readBytes = (ReadBytes)request;
            _bytesAvailable = readBytes.BytesAvailable;
            IndicateAvailability(request.DidSucceed && readBytes.DataType == ReadBytes.DataTypes.GZippedXml && _bytesAvailable > 0);
        }

        private void IndicateAvailability(bool isAvailable)
        {
            _pending = null;
            Action<bool> availabilityKnown = _availabilityKnown;
            _availabilityKnown = null;
            availabilityKnown?.Invoke(isAvailable);
        }

        private void ReadNextBlock()
        {
            // The reply holds the result byte and then the data.
            uint blockSize = (uint)Math.Max(_session.Connection.ReplyByteCountLimit - 1, 1);
            uint offset = (uint)_received.Length;
            Send(new ReadBytes(_handle, offset, Math.Min(blockSize, _bytesAvailable - offset), BlockFinished));
        }

        private void BlockFinished(Request.Request request)
        {
            _pending = null;
            var readBytes = (ReadBytes)request;
            if (!request.DidSucceed || readBytes.Bytes.Length == 0)
            {
                Error?.Invoke("Reading the interface description from the device failed.");
                return;
            }
            _received.Write(readBytes.Bytes, 0, readBytes.Bytes.Length);
            // A progress handler returning true cancels the read.
            if (ProgressChanged != null && ProgressChanged(_bytesAvailable, (int)_received.Length))
            {
                Error?.Invoke("Reading the interface description was canceled.");
                return;
            }
            if (_received.Length < _bytesAvailable)
            {
                ReadNextBlock();
                return;
            }
            ISidDocument sidDocument;
            try
            {
                // The file keeps the gzipped form the device sent; SidDocument reads either form.
                File.WriteAllBytes(_sidFilePath, _received.ToArray());
                sidDocument = new SidDocument(_sidFilePath);
                // The document parses lazily; reading its identifier makes a bad file fail here.
                Trace.WriteLine("Interface description read: " + sidDocument.Identifier, "Servlink");
            }
            catch (Exception e)
            {
                Error?.Invoke("The interface description read from the device is not valid: " + e.Message);
                return;
            }
            Finished?.Invoke(sidDocument);
        }
    }
}
