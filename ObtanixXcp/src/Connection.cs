/*
 * Runs XCP operations one at a time over a connected transport channel, using the transfer limits
 * and block settings negotiated by a successful connect. Callers queue operations with a priority.
 * The next one is dequeued only when no operation is pending, and it is started through the
 * synchronizing object. When an operation finishes, its time-out count is added to the total, it
 * is disposed, and the next queued operation starts. Communication failures from the running
 * operation are forwarded through CommunicationFailed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    class Connection
    {
        readonly Reader _reader;
        readonly ITransportChannel _transportChannel;
        readonly int _maximumCommandTransferObjectSize;
        readonly int _maximumDataTransferObjectSize;
        readonly ISynchronizeInvoke _synchronizingObject;
        readonly PriorityQueue<XcpOperation> _unsentOperations = new PriorityQueue<XcpOperation>();

        /// <summary>
        /// At most one operation is sent at a time; this holds it from dequeue until its finished
        /// callback runs.
        /// </summary>
        XcpOperation _pendingOperation;
        XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration = new XcpApplicationProtocolConfiguration();

        public event Action CommunicationFailed;

        public Connection(ITransportChannel transportChannel, ConnectOperation connectOperation, ISynchronizeInvoke synchronizingObject)
        {
            _transportChannel = transportChannel;
            _synchronizingObject = synchronizingObject;
            _maximumCommandTransferObjectSize = connectOperation.MaximumCommandTransferObjectSize;
            _maximumDataTransferObjectSize = connectOperation.MaximumDataTransferObjectSize;
            SupportsApplicationLoading = connectOperation.SupportsProgramming;
            SupportsBlockTransfer = connectOperation.SupportsBlockTransfer;
            MaximumBlockSize = connectOperation.MaximumBlockSize;
            MinimumBlockSeperationTime = connectOperation.MinimumSeperationTime;
            // The byte order reported by the connect reply is fixed into this connection's reader.
            _reader = new Reader(null, _transportChannel, connectOperation.IsLittleEndian, synchronizingObject);
        }

        public void Dispose()
        {
            // The reader's disposed state marks the whole connection as disposed, so a second
            // Dispose does nothing.
            if (_reader.IsDisposed)
                return;
            DisposeAllOperations();
            _reader.Dispose();
            CommunicationFailed = null;
            if (this.TimeOutCount <= 0)
                return;
            Trace.WriteLine(DateTime.Now.TimeOfDay + " Communication Errors");
            Trace.WriteLine("    Time outs: " + TimeOutCount);
        }

        public bool IsDisposed
        {
            get { return _reader.IsDisposed; }
        }

        public bool SupportsApplicationLoading { get; private set; }

        public bool SupportsBlockTransfer { get; private set; }

        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumBlockSeperationTime { get; private set; }

        public bool IsLittleEndian
        {
            get { return _reader.IsLittleEndian; }
        }

        public int TimeOutCount { get; private set; }

        public string CommunicationStatistics
        {
            get { return "Errors for this connection:\n Time outs " + TimeOutCount; }
        }

        public void SetXcpApplicationProtocolConfiguration(XcpApplicationProtocolConfiguration xcpAppConfig)
        {
            _xcpApplicationProtocolConfiguration = xcpAppConfig;
        }

        public void Abort(XcpOperation operation)
        {
            if(operation == null)
                return;
            operation.Abort();
            // A pending operation is only flagged as aborted and stays pending until its finished
            // callback frees the slot; a queued one is also taken out of the queue.
            _unsentOperations.Remove(operation);
        }

        void DisposeAllOperations()
        {
            if (_pendingOperation != null)
                _pendingOperation.Dispose();
            while (_unsentOperations.Count > 0)
                _unsentOperations.Dequeue().Dispose();
        }

        public void Execute(XcpOperation operation)
        {
            Execute(operation, DataAccess.UpdateGroup.DefaultPriority);
        }

        public void Execute(XcpOperation operation, int priority)
        {
            if (_reader.IsDisposed)
            {
                Trace.WriteLine(GetType() + ".Send() called after dispose().");
            }
            else
            {
                // The operation always joins the queue first; it starts immediately only if
                // nothing else is pending.
                _unsentOperations.Enqueue(operation, priority);
                ExecuteNextOperation();
            }
        }

        void ExecuteNextOperation()
        {
            if ((_reader.IsDisposed) || (_pendingOperation != null) || (_unsentOperations.Count == 0))
                return;
            // The slot is claimed before the BeginInvoke call, so further Execute calls queue
            // behind this operation even before it starts.
            _pendingOperation = _unsentOperations.Dequeue();

            _synchronizingObject.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The slot may be emptied before the posted delegate runs, in which case
                    // nothing is started.
                    if(_pendingOperation == null)
                        return;
                    _pendingOperation.CommunicationFailed += this.SignalCommunicationFailed;
                    // The request size limit passed here is the negotiated command transfer object
                    // size.
                    _pendingOperation.Execute(_transportChannel, _reader, _xcpApplicationProtocolConfiguration, this.RequestByteCountLimit, OperationFinishedAndNotified, _synchronizingObject);
                }
                catch(IOException)
                {
                    // A transport I/O error while starting is reported as a communication failure;
                    // the pending slot is left as it is.
                    SignalCommunicationFailed();
                }
            }), (object[])null);
        }

        /// <summary>
        /// Frees the pending slot and starts the next queued operation, so the queue drains one
        /// operation after another.
        /// </summary>
        void OperationFinishedAndNotified(XcpOperation operation)
        {
            TimeOutCount += _pendingOperation.TimeOutCount;
            _pendingOperation.CommunicationFailed -= SignalCommunicationFailed;
            _pendingOperation.Dispose();
            _pendingOperation = null;
            ExecuteNextOperation();
        }

        void SignalCommunicationFailed()
        {
            TimeOutCount += _pendingOperation.TimeOutCount;
            if (CommunicationFailed != null)
                this.CommunicationFailed();
        }

        public int RequestByteCountLimit
        {
            get { return _maximumCommandTransferObjectSize; }
        }

        public int ReplyByteCountLimit
        {
            get { return _maximumDataTransferObjectSize; }
        }

        public bool HasPendingExchanges
        {
            get { return (_pendingOperation != null) || (_unsentOperations.Count > 0); }
        }
    }
}
