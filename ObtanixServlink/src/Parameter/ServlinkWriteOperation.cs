using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Implements the IWriteOperation interface needed to retry a write operation.
    /// </summary>
    internal class ServlinkWriteOperation : IWriteOperation
    {
        // null for constructed-but-not-assigned objects, to force session reassignment
        private ISession _session;
        private WriteValue _writeValue;
        private readonly ParameterDescriptor _descriptor;
        private WriteOperationFinishedDelegate _finished;

        /// <summary>
        /// Constructs an instance based on descriptor associated with the target parameter.
        /// </summary>
        public ServlinkWriteOperation(ParameterDescriptor descriptor, ISession session)
        {
            _descriptor = descriptor;
            _session = session;
        }
        
        /// <summary>
        /// Indicates whether any write operation is in progress.
        /// </summary>
        public bool WriteAllowed { get { return _writeValue == null; } }
    
        /// <summary>
        /// Starts the actual write operation.
        /// </summary>
        public void SendWriteValue(TextValue newValue, WriteOperationFinishedDelegate finished, int priority,
                                   object writeLock = null)
        {
            _finished = finished;
            // When disconnected nothing is sent and _finished stays set without ever being called.
            if (_session.IsConnected)
            {
                // convert from TextValue to native value
                var value = new MemoryDataStream(false, true);
                _descriptor.DataTypeDescriptor.WriteValueToStream(newValue, value);
                
                // send the request
                _writeValue = new WriteValue(_descriptor.CommunicationProperties.ServlinkHandle.Value, value, _descriptor.DataTypeDescriptor, WriteReplyReceived);
                _session.Connection.Send(_writeValue, priority);
            }
        }
        
        /// <summary>
        /// Starts the second portion of the actual write operation.
        /// </summary>
        public void SendWriteValue2(TextValue newValue, WriteOperationFinishedDelegate finished, int priority,
                                    object writeLock = null)
        {
            // The writeLock is dropped; this class has no second stage, so both portions perform
            // the same plain write.
            SendWriteValue(newValue, finished, priority);
        }

        /// <summary>
        /// Session setter.
        /// </summary>
        public ISession Session { set { _session = value; } }

        /// <summary>
        /// Cancels any outstanding request.
        /// </summary>
        public void Abort()
        {
            // The abort is sent only on a live connection, but local state is cleared either way
            // so WriteAllowed returns true.
            if ((_writeValue != null) && (null != _session) && _session.IsConnected)
                _session.Connection.AbortMessageExchange(_writeValue);
            _writeValue = null;
            _finished = null;
        }

        /// <summary>
        /// Reply handler for WriteValue request.
        /// </summary>
        private void WriteReplyReceived(Request.Request request)
        {
            _writeValue = null;
            var writeValue = (WriteValue)request;
            if (!writeValue.DidSucceed)
            {
                Trace.WriteLine(_descriptor.Name + @" WriteValue failed. Result code: " + writeValue.ResultCode, "Servlink");
            }
            if (_finished != null)
            {
                // The written value is decoded and passed to the callback whether or not the write
                // succeeded.
                _finished(writeValue.DidSucceed, _descriptor.DataTypeDescriptor.ReadValueFromStream(writeValue.Value));
            }
        }
    }
}
