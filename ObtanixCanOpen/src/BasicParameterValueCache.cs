/*
 * Keeps one CANopen parameter's value in step with a device, using SDO uploads to read it and SDO
 * downloads to write it, both addressed by the descriptor's CANopen multiplexor. Requests go
 * through the session's connection with a priority. Completion callbacks clear the tracked
 * operation and pass the outcome to the base class. At most one read is tracked at a time, and a
 * more urgent request replaces it.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using ISignal = Obtanix.DataAccess.ISignal;

namespace Obtanix.CanOpen
{
    internal class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        private SdoDownload _writeOperation;
        private SdoUpload _readOperation;
        private readonly uint _canOpenMultiplexor;
        private readonly IDataTypeDescriptor _dataType;
        private int _currentPriority = int.MaxValue;

        /// <summary>
        /// Throws ArgumentException when the descriptor has no multiplexor, since every transfer is
        /// addressed by it.
        /// </summary>
        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            if (!descriptor.CommunicationProperties.CANopenMultiplexor.HasValue)
            {
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include CANopen multiplexor value");
            }
            _canOpenMultiplexor = descriptor.CommunicationProperties.CANopenMultiplexor.Value;
            _dataType = descriptor.DataTypeDescriptor;
        }

        /// <summary>
        /// The copy shares the address and data type but starts with no read or write in flight.
        /// </summary>
        public BasicParameterValueCache(BasicParameterValueCache other) : base(other)
        {
            _canOpenMultiplexor = other._canOpenMultiplexor;
            _dataType = other._dataType;
        }

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        /// <summary>
        /// Lower numbers are more urgent. Example: with a read pending at priority 5, a request at
        /// 2 aborts it and resends at 2, while requests at 5 or 7 are dropped. Requests are also
        /// dropped when there is no connected session.
        /// </summary>
        public override void UpdateValue(int priority)
        {
            // only allow 1 read operation at a time
            if (IsUpdating && priority >= _currentPriority || Session == null || !Session.IsConnected)
            {
                return;
            }
            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            _readOperation = new SdoUpload(_canOpenMultiplexor, ReadFinished);
            Connection.Send(_readOperation, _currentPriority);
        }

        private bool IsUpdating { get { return _readOperation != null; } }

        /// <summary>
        /// Returns without reporting when no read is tracked or the tracked read was aborted.
        /// Otherwise it clears the field before UpdateFinished, so a new UpdateValue is no longer
        /// ignored.
        /// </summary>
        private void ReadFinished(IMessageExchange readOperation, DataStream dataStream)
        {
            if (_readOperation == null || _readOperation.Aborted)
            {
                return;
            }
            _readOperation = null;
            UpdateFinished(readOperation.DidSucceed, dataStream);
        }

        public override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        /// <summary>
        /// The value is serialized with the descriptor's data type, and the stream is rewound to 0
        /// so the download sends it from the first byte.
        /// </summary>
        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            var stream = new MemoryDataStream();
            _dataType.WriteValueToStream(value, stream);
            stream.Position = 0;
            _writeOperation = new SdoDownload(_canOpenMultiplexor, WriteOperationFinished, stream);
            Connection.Send(_writeOperation, priority);
        }

        public override bool IsWriting { get { return _writeOperation != null; } }

        protected override void AbortWrite()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
        }
        private void WriteOperationFinished(IMessageExchange sender, DataStream writtenValue)
        {
            _writeOperation = null;
            WriteOperationFinished(sender.DidSucceed, writtenValue);
        }

        /// <summary>
        /// Skips the abort when there is no operation or the session is missing or disconnected;
        /// callers clear their field either way.
        /// </summary>
        private void AbortOperation(IMessageExchange operation)
        {
            if (operation == null || Session == null || !Session.IsConnected)
            {
                return;
            }
            Connection.Abort(operation);
        }

        /// <summary>
        /// Casts to this namespace's Session, so any other session type throws InvalidCastException
        /// here.
        /// </summary>
        private Connection Connection { get { return ((Session)Session).Connection; } }
    }
}
