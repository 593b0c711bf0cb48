using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;
using ISession = Obtanix.Servlink.ISession;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Provides implementation of the most common parameter cache.
    /// </summary>
    internal class BasicParameterValueCache : Obtanix.DataAccess.BasicParameterValueCache
    {
        public BasicParameterValueCache(Obtanix.DataAccess.ISession session, ParameterDescriptor descriptor, IWriteOperation writeOperation) : base(session, descriptor)
        {
            _writeOperation = writeOperation;
            _handle = descriptor.CommunicationProperties.ServlinkHandle.Value;
            _dataType = descriptor.DataTypeDescriptor;
            // The shared write operation is pointed at this cache's session; a copy made by Clone
            // shares the same operation.
            _writeOperation.Session = (ISession) session;
        }

        public BasicParameterValueCache(BasicParameterValueCache other) : base(other)
        {
            // The copy shares the write operation, so writes and aborts on either cache affect
            // both.
            _writeOperation = other._writeOperation;
            _handle = other._handle;
            _dataType = other._dataType;
        }

        /// <summary>
        /// Makes a copy of the underlying parameter cache.
        /// </summary>
        /// <returns>Parameter cache copy.</returns>
        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        /// <summary>
        /// Aborts previously started read request.
        /// </summary>
        public override void AbortReadRequest()
        {
            if (_readRequest != null && Session != null && Session.IsConnected)
            {
                Connection.AbortMessageExchange(_readRequest);
            }
            _readRequest = null;
        }

        /// <summary>
        /// Aborts write operation.
        /// </summary>
        protected override void AbortWrite()
        {
            _writeOperation.Abort();
        }

        /// <summary>
        /// Checks if write operation has been started.
        /// </summary>
        public override bool IsWriting
        {
            get { return !_writeOperation.WriteAllowed; }
        }

        /// <summary>
        /// Performes asynchronous write operation.
        /// </summary>
        protected override void BeginWrite(TextValue value, int priority, object writeLock)
        {
            _writeOperation.SendWriteValue(value, WriteOperationFinished, priority, writeLock);
        }

        /// <summary>
        /// Performes second portion of asynchronous write operation.
        /// </summary>
        protected override void BeginWrite2(TextValue value, int priority, object writeLock)
        {
            _writeOperation.SendWriteValue2(value, WriteOperationFinished, priority, writeLock);
        }

        protected override void SessionAssigned()
        {
            // Write operation must reference the correct session object.
            _writeOperation.Session = (ISession) Session;
        }

        /// <summary>
        /// Starts read operation with the specified priority.
        /// Client should listen for OnValueChanged event to actually get the read result.
        /// </summary>
        /// <param name="priority">Operation priority.</param>
        public override void UpdateValue(int priority)
        {
            // With no connection the request is dropped and no value change is raised.
            if ((IsUpdating && (priority >= _currentPriority)) || (Session == null) ||
                !Session.IsConnected)
                return; // Don't abort or change priority.
            if (IsUpdating && (priority < _currentPriority))
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            _readRequest = new ReadValue(_handle, _dataType, ReadValueReplyReceived);
            Connection.Send(_readRequest, _currentPriority);
        }

        /// <summary>
        /// Gets whether the parameter's value is being read.  Returns false when the parameter is
        /// not bound to a device.
        /// </summary>
        private bool IsUpdating { get { return _readRequest != null; } }

        /// <summary>
        /// Parameter read operation completion callback.
        /// </summary>
        /// <param name="request">Completed request object</param>
        private void ReadValueReplyReceived(Request.Request request)
        {
            // The value is captured before the field is cleared, so ReadValueFinished can start a
            // new read without losing it.
            var value = _readRequest.Value;
            _readRequest = null;
            ReadValueFinished(request.DidSucceed, value);
        }

        /// <summary>
        /// Parameter connection
        /// </summary>
        private IConnection Connection { get { return ((ISession) Session).Connection; } }

        private IWriteOperation _writeOperation;
        private ReadValue _readRequest;
        private int _currentPriority = int.MaxValue;
        private uint _handle;
        private IDataTypeDescriptor _dataType;
    }
}
