/*
 * Binds a single, non-array parameter's cache to XCP by supplying the device reads and writes that
 * the DataAccess base class asks for. Each read or write becomes an operation executed on the
 * session's connection. Its completion callback clears the tracked field and hands the outcome
 * back to the base class. An aborted operation has a null field, so any late callback is ignored.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        WriteValue _writeOperation;
        ReadValue _readOperation;
        readonly uint _xcpAddress;
        readonly IDataTypeDescriptor _dataType;
        int _currentPriority = int.MaxValue;

        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor) : base(session, descriptor)
        {
            // Without an XCP address there is nowhere to read or write, so construction fails
            // immediately.
            if(!descriptor.CommunicationProperties.XcpAddress.HasValue)
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include XCP Address");

            _xcpAddress = descriptor.CommunicationProperties.XcpAddress.Value;
            _dataType = descriptor.DataTypeDescriptor;
        }

        /// <summary>
        /// Copies only the address and data type; the new instance starts with no read or write in
        /// flight.
        /// </summary>
        public BasicParameterValueCache(BasicParameterValueCache other) : base(other)
        {
            this._xcpAddress = other._xcpAddress;
            this._dataType = other._dataType;
        }

        public override DataAccess.IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        public override void UpdateValue(int priority)
        {
            // Same priority rule as a fresh request: a pending read with an equal or smaller
            // number blocks the request, and a smaller new number preempts it.
            if ((IsUpdating && priority >= _currentPriority) || (Session == null) || !Session.IsConnected)
                return;
            if (IsUpdating && (priority < _currentPriority))
                AbortReadRequest();
            _currentPriority = priority;
            _readOperation = new ReadValue(_xcpAddress, _dataType, ReadValueFinished);
            Connection.Execute( _readOperation, _currentPriority);
        }

        bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        void ReadValueFinished(XcpOperation readOperation)
        {
            // Null or a different pending read means this read was aborted, so the late reply is dropped.
            if(_readOperation == null || !ReferenceEquals(readOperation, _readOperation))
                return;
            // The value is taken before the field is cleared, because the base class is given the
            // value and not the operation.
            TextValue read = _readOperation.Value;
            _readOperation = null;
            base.ReadValueFinished(readOperation.DidSucceed, read);
        }

        public override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            // The written value and the operation's success are reported back through
            // XcpWriteFinished to the base class's WriteOperationFinished.
            _writeOperation = new WriteValue(_xcpAddress, Connection.IsLittleEndian,
                                             Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime,
                                             value, _dataType, XcpWriteFinished);
            Connection.Execute( _writeOperation, priority);
        }

        public override bool IsWriting
        {
            get { return (_writeOperation != null); }
        }

        protected override void AbortWrite()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
        }

        void XcpWriteFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null)
                return;
            _writeOperation = null;
            // Passes along the value the operation carried, so the base class gets what was
            // written and not a fresh read.
            base.WriteOperationFinished(writeOperation.DidSucceed, ((WriteValue)writeOperation).Value);
        }

        void AbortOperation(XcpOperation operation)
        {
            if (operation == null)
                return;
            // When connected, the connection aborts it and removes it from its queue; otherwise
            // nothing will ever run it, so it is disposed directly.
            if ((Session != null) && Session.IsConnected)
                Connection.Abort(operation);
            else
                operation.Dispose();
        }

        Connection Connection
        {
            // Assumes the session is the XCP Session type; any other ISession makes this cast
            // throw.
            get { return ((Session)Session).Connection; }
        }
    }
}
