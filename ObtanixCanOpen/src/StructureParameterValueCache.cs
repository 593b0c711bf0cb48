/*
 * Binds a structure parameter cache to CANopen SDO transfers. Reads become SDO uploads and writes
 * become SDO downloads, both addressed by the descriptor's CANopen multiplexor and sent on the
 * session's current Connection. The completion callbacks decode the stream and pass the success
 * flag and value to the base class's FinishRead or FinishWrite.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal class StructureParameterValueCache : StructureParameterValueCache<IMessageExchange>
    {
        public StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor) :
                base(session, descriptor)
        {
            // Rejecting descriptors without a multiplexor ensures the later Value reads always
            // find one.
            if (!descriptor.Communication.CANopenMultiplexor.HasValue)
            {
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include CANopen multiplexor value");
            }
        }

        protected override IMessageExchange BeginWrite(TextValue value, int priority)
        {
            var stream = new MemoryDataStream(true, false);
            DataType.WriteValueToStream(value, stream);
            // Rewinds the stream after writing so the download sends the value from its start.
            stream.Position = 0;
            var download = new SdoDownload(Communication.CANopenMultiplexor.Value, WriteOperationFinished, stream);
            Connection.Send(download, priority);
            return download;
        }

        protected override IMessageExchange BeginRead(int priority)
        {
            var upload = new SdoUpload(Communication.CANopenMultiplexor.Value, ReadFinished);
            Connection.Send(upload, priority);
            return upload;
        }

        protected override bool IsAborted(IMessageExchange operation)
        {
            return operation.Aborted;
        }

        protected override void AbortOperation(IMessageExchange operation)
        {
            Connection.Abort(operation);
        }

        private void ReadFinished(IMessageExchange read, DataStream dataStream)
        {
            // A failed exchange passes a null value along with the false success flag.
            var value = (read.DidSucceed) ? ValueFromStream(dataStream) : null;
            FinishRead(read, read.DidSucceed, value);
        }

        private void WriteOperationFinished(IMessageExchange write, DataStream writtenValue)
        {
            var value = (write.DidSucceed) ? ValueFromStream(writtenValue) : null;
            FinishWrite(write, write.DidSucceed, value);
        }

        private Connection Connection
        {
            // Read on every access, so after a reconnect the session's new connection is used.
            get { return ((Session)Session).Connection; }
        }

    }
}
