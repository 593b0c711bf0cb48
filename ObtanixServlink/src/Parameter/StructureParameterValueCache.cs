using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Provides implementation of the StructureParameterValueCache specific to the structure parameters on Servlink devices.
    /// </summary>
    internal class StructureParameterValueCache : StructureParameterValueCache<Request.Request>
    {
        /// <summary>
        /// Creates an instance of the cache
        /// </summary>
        /// <param name="session">Parameter's session</param>
        /// <param name="descriptor">Parameter's descriptor</param>
        public StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            // The handle is required up front because ServlinkHandleValue reads .Value later
            // without checking.
            if (!descriptor.Communication.ServlinkHandle.HasValue)
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include Servlink handle value");
        }

        /// <summary>
        /// Creates required context for the write operation.
        /// </summary>
        /// <param name="value">Value to write</param>
        /// <param name="priority">Operation priority</param>
        /// <returns>Operation context</returns>
        protected override Request.Request BeginWrite(TextValue value, int priority)
        {
            // The value is serialized into the descriptor's native format before it goes into the
            // WriteValue request.
            var stream = new MemoryDataStream(false, true);
            DataType.WriteValueToStream(value, stream);
            var operation = new WriteValue(ServlinkHandleValue, stream, DataType, WriteOperationFinished);
            Connection.Send(operation, priority);
            return operation;
        }

        /// <summary>
        /// Creates required context for the read operation.
        /// </summary>
        /// <param name="priority">Operation priority</param>
        /// <returns>Operation context</returns>
        protected override Request.Request BeginRead(int priority)
        {
            var operation = new ReadValue(ServlinkHandleValue, DataType, ReadFinished);
            Connection.Send(operation, priority);
            return operation;
        }

        /// <summary>
        /// Aborts currently running read or write operation.
        /// </summary>
        /// <param name="operation">Operation to abort</param>
        protected override void AbortOperation(Request.Request operation)
        {
            Connection.AbortMessageExchange(operation);
        }

        /// <summary>
        /// Checks if operation is aborted.
        /// </summary>
        /// <param name="operation">Operation to check</param>
        /// <returns></returns>
        protected override bool IsAborted(Request.Request operation)
        {
            return operation.Aborted;
        }

        /// <summary>
        /// Gets parameter's Servlink handle value
        /// </summary>
        private uint ServlinkHandleValue { get { return Communication.ServlinkHandle.Value; } }

        /// <summary>
        /// Callback for read completion
        /// </summary>
        /// <param name="request">Completed request</param>
        private void ReadFinished(Request.Request request)
        {
            // The value is passed even when the read failed; FinishRead gets the success flag to
            // decide what to do with it.
            FinishRead(request, request.DidSucceed, ((ReadValue)request).Value);
        }

        /// <summary>
        /// Callback for write completion
        /// </summary>
        /// <param name="request">Completed request</param>
        private void WriteOperationFinished(Request.Request request)
        {
            // The echoed value is decoded only on success; a failed write reports null.
            var writtenValue = request.DidSucceed ? ValueFromStream(((WriteValue)request).Value) : null;
            FinishWrite(request, request.DidSucceed, writtenValue);
        }

        /// <summary>
        /// Gets parameter's connection 
        /// </summary>
        private IConnection Connection { get { return ((ISession)Session).Connection; } }
    }
}
