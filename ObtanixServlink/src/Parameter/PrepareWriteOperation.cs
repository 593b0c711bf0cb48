using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Implements the IWriteOperation interface needed to retry the write.
    /// </summary>
    internal class PrepareWriteOperation : IWriteOperation
    {
        // null for constructed-but-not-assigned objects, to force session reassignment
        private ISession _session;
        private readonly ParameterDescriptor _descriptor;
        private IParameterDocument _parameterDocument;

        private WriteOperationFinishedDelegate _finished;
        private FunctionWrite _functionWrite;
        private TextValue _writtenValue;
        private bool _callPrepare;
        private WriteValue _writeValue;
        private object _writeLock;

        /// <summary>
        /// PrepareWriteOperation constructor
        /// </summary>
        public PrepareWriteOperation(ParameterDescriptor descriptor, ISession session, IParameterDocument parameterDocument)
        {
            _descriptor = descriptor;
            _session = session;
            _parameterDocument = parameterDocument;
        }

        /// <summary>
        /// Whether another write operation can be started.
        /// </summary>
        public bool WriteAllowed
        {
            // A write is in progress both while the WriteValue is outstanding and while the
            // prepare function runs afterwards.
            get { return _writeValue == null && null == _functionWrite; }
        }

        /// <summary>
        /// Starts the actual write operation.
        /// </summary>
        public void SendWriteValue(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock)
        {
            _finished = finished;
            // The first portion runs the non-volatile prepare function after a successful write;
            // SendWriteValue2 skips it.
            _callPrepare = true;
            _writeLock = writeLock;
            WriteValue(newValue, priority);
        }

        /// <summary>
        /// Starts the second portion of a write operation.
        /// </summary>
        public void SendWriteValue2(TextValue newValue, WriteOperationFinishedDelegate finished, int priority, object writeLock)
        {
            _finished = finished;
            _callPrepare = false;
            _writeLock = writeLock;
            WriteValue(newValue, priority);
        }

        /// <summary>
        /// Writes the new value.
        /// </summary>
        private void WriteValue(TextValue value, int priority)
        {
            // convert from TextValue to native value
            DataStream newValue = new MemoryDataStream(false, true);
            _descriptor.DataTypeDescriptor.WriteValueToStream(value, newValue);
            
            // When disconnected nothing is sent and _finished is never called, so the caller gets
            // no completion.
            if (_session.IsConnected)
            {
                // send the request
                _writeValue = new WriteValue(_descriptor.CommunicationProperties.ServlinkHandle.Value, newValue, _descriptor.DataTypeDescriptor, WriteReplyReceived);
                _session.Connection.Send(_writeValue, priority);
            }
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
            if (_writeValue != null)
            {
                if ((_session != null) && _session.IsConnected)
                {
                    _session.Connection.AbortMessageExchange(_writeValue);
                }
                _writeValue = null;
            }
            if (_functionWrite != null)
            {
                // Abort comes before Dispose so an outstanding prepare request is cancelled rather
                // than left running.
                _functionWrite.Abort();
                _functionWrite.Dispose();
                _functionWrite = null;
            }
            _finished = null;
        }

        /// <summary>
        /// Reply handler for ServiceWriteValue/function response.
        /// </summary>
        private void WriteReplyReceived(Request.Request request)
        {
            // Cleared first so WriteAllowed reflects that the WriteValue stage is over, even while
            // prepare runs.
            _writeValue = null;
            var writeValue = (WriteValue)request;
            // The value is decoded before checking success, so a failed write still reports
            // whatever the reply stream holds.
            _writtenValue = _descriptor.DataTypeDescriptor.ReadValueFromStream(writeValue.Value);
            if (!writeValue.DidSucceed)
            {
                Trace.WriteLine(_descriptor.Name + @" WriteValue failed. Result code: " + writeValue.ResultCode, "Servlink");
                NotifyFinished(false, _writtenValue);
            }
            else if (_callPrepare)
            {
                var functionParameters = new[] { new TextValue(_descriptor.NonVolatileGroupId.ToString()) };
                // The prepare call takes the parameter's non-volatile group id as its only
                // argument; completion comes through WriteFinished or WriteFailed.
                _functionWrite = new FunctionWrite(_parameterDocument.Session.SidDocument.NonVolatileGroupPrepareFunction, functionParameters, WriteFinished, this.WriteFailed, _parameterDocument, _session.SynchronizingObject, _writeLock);
            }
            else
                NotifyFinished(true, _writtenValue);
        }

        /// <summary>
        /// Called if the write operation fails.
        /// </summary>
        private void WriteFailed(string error)
        {
            Trace.WriteLine(_descriptor.Name + @" WriteValue failed: Prepare failed. Error: " + error);
            NotifyFinished(false, _writtenValue);
        }

        /// <summary>
        /// Final reply handler, after Prepare successfully completed.
        /// </summary>
        private void WriteFinished()
        {
            NotifyFinished(true, _writtenValue);
        }

        /// <summary>
        /// Notify that the write is completed.
        /// </summary>
        private void NotifyFinished(bool didSucceed, TextValue writtenValue)
        {
            // The function write is released before the callback, so a callback that starts a new
            // write sees WriteAllowed.
            ReleaseFunctionWrite();
            if (_finished != null)
            {
                _finished(didSucceed, writtenValue);
            }
        }

        /// <summary>
        /// Release the function write, if there is one.
        /// </summary>
        private void ReleaseFunctionWrite()
        {
            if (_functionWrite != null)
            {
                _functionWrite.Dispose();
                _functionWrite = null;
            }
        }
    }
}
