/*
 * Base class for an XCP request sequence. A subclass supplies BeginExecute, CommandFinished and
 * ContinueAfterTimeOut, and the base sends commands, receives reader callbacks and handles
 * timeouts, busy errors and completion. Execute binds the transport, reader and configuration,
 * then calls BeginExecute. Send records the executing command, encodes it and starts the response
 * timer. A completed reply goes to CommandFinished, which sends the next command or calls
 * SignalFinished. On a timeout the channel is cleared and a Synch is sent, and after its reply the
 * subclass restarts its step; once the retries are used up, CommunicationFailed is raised and the
 * operation disposes itself.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal abstract class XcpOperation : IDisposable, IReaderListener
    {
        /// <summary>
        /// The number of timeouts allowed before failure. Any response or handled error resets the
        /// count, so only timeouts in a row use it up.
        /// </summary>
        private const int RetryLimit = 2;
        private ITransportChannel _transportChannel;
        private Reader _reader;
        private readonly Timer _responseTimer;
        private readonly Timer _busyErrorTimer;
        /// <summary>
        /// Set by the constructor and cleared by Abort and Dispose. It and _executionFinished are
        /// each copied and nulled before being called, so each fires at most once.
        /// </summary>
        private Action<XcpOperation> _finished;
        private Action<XcpOperation> _executionFinished;
        private ISynchronizeInvoke _synchObject;
        private Command.Command _executingCommand;
        /// <summary>
        /// True while the Synch sent after a timeout is awaited, so its reply resumes the
        /// subclass's step instead of reaching CommandFinished.
        /// </summary>
        private bool _resynching;
        /// <summary>
        /// Set by Abort and checked only when resuming after a timeout.
        /// </summary>
        private bool _aborted;
        private int _remainingRetriesCount = RetryLimit;

        protected abstract bool CanExecute { get; }
        protected abstract void BeginExecute();
        protected abstract void CommandFinished(Command.Command command);
        protected abstract void ContinueAfterTimeOut();

        public event Action CommunicationFailed;

        protected XcpOperation(Action<XcpOperation> finished)
        {
            _finished = finished;
            _responseTimer = new Timer(ResponseTimerElapsed, ex =>
                StopTimersSignalCommFailed(string.Format("Failure while processing response time out: {0}", ex)));
            _busyErrorTimer = new Timer(BusyErrorTimerElapsed, ex =>
                StopTimersSignalCommFailed(string.Format("Failure when resuming after busy error delay: {0}", ex)));
        }

        /// <summary>
        /// After this, IsDisposed makes every Accept method return early. No finished callback is
        /// called, including when a timeout failure disposes the operation.
        /// </summary>
        public void Dispose() {
            _finished = null;
            CommunicationFailed = null;
            _responseTimer.Dispose();
            _busyErrorTimer.Dispose();
            StopListening();
        }

        private bool IsDisposed { get { return _responseTimer.IsDisposed; } }

        public bool DidSucceed { get; private set; }

        public int TimeOutCount { get; private set; }

        public void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData)
        {
            if (IsDisposed)
                return;
            StopTimers();
            // A reply arrived, so the retry budget for the next timeout starts full again.
            _remainingRetriesCount = RetryLimit;
            ReadReply(transportChannel, responseData);
        }

        public void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation)
        {
            if (IsDisposed)
                return;
            // An error packet with code None that the command does not accept is dropped without
            // stopping the timers, so the response timer keeps running.
            if (errorCode == ErrorCode.None && !_executingCommand.CanHandleError(errorCode, errorInformation))
                return;

            StopTimers();
            // A command may treat some error codes as a normal result; such a reply counts as
            // completion, including for a pending Synch.
            if (_executingCommand.CanHandleError(errorCode, errorInformation))
            {
                _remainingRetriesCount = RetryLimit;
                if (_resynching)
                {
                    _resynching = false;
                    ResumeAfterTimeOut();
                    return;
                }
                CommandFinished(_executingCommand);
            }
            else if ((errorCode == ErrorCode.ErrCmdBusy) || (errorCode == ErrorCode.ErrPgmActive))
                RecoverFromBusyError();
            else if (errorCode != ErrorCode.None)
            {
                // Any other code ends the operation as failed, with no retry.
                Trace.WriteLine(string.Format("Communication error {0} in {1}",
                    errorCode.ToString(), _executingCommand.GetType().Name), "XCP");
                SignalFinished(false);
            }
            else
            {
                Trace.WriteLine("Error response recieved from device without a valid error code.");
                SignalCommunicationFailed();
            }
        }

        public void AcceptEventPacket(EventCode eventCode, DataStream eventData)
        {
            if (IsDisposed)
                return;

            // CmdPending means the device is still working, so the response timer is stopped and
            // started again and the command waits afresh.
            if (eventCode == EventCode.CmdPending)
            {
                _responseTimer.Stop();
                _responseTimer.Start();
            }
            else if (eventCode == EventCode.SessionTerminated)
                SignalCommunicationFailed();
        }

        public void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData)
        { }

        public void DiagnosticEventOccurred(string message)
        { Trace.WriteLine(message, "XCP"); }

        /// <summary>
        /// Drops the constructor callback and stops a pending busy resend, but the command in
        /// flight and its response timer carry on. The _executionFinished callback still fires, and
        /// the next timeout resume ends the operation as failed.
        /// </summary>
        public virtual void Abort()
        {
            _finished = null;
            _aborted = true;
            if (_busyErrorTimer.Enabled)
                _busyErrorTimer.Stop();
        }

        public void Execute(ITransportChannel transportChannel, Reader reader,
            XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, int requestByteCountLimit,
            Action<XcpOperation> finishedAndNotified, ISynchronizeInvoke synchronizingObject)
        {
            // In the shown subclasses CanExecute is true only in the Initialized state, so a
            // second Execute throws.
            if (!CanExecute)
                throw new InvalidOperationException();
            _transportChannel = transportChannel;
            _reader = reader;
            // From here the reader delivers packets to this operation; StopListening detaches it
            // when the operation finishes or is disposed.
            _reader.Listener = this;
            _executionFinished = finishedAndNotified;
            ApplicationProtocolConfiguration = xcpApplicationProtocolConfiguration;
            RequestByteCountLimit = requestByteCountLimit;
            // The setter also passes this object to both timers, and SignalCommunicationFailed
            // uses it to raise its event.
            SynchronizingObject = synchronizingObject;
            BeginExecute();
        }

        private bool ExecuteFinished { get { return _executionFinished == null; } }

        protected XcpApplicationProtocolConfiguration ApplicationProtocolConfiguration { get; private set; }

        protected int RequestByteCountLimit { get; private set; }

        protected ISynchronizeInvoke SynchronizingObject
        {
            get { return _synchObject; }
            private set
            {
                _synchObject = value;
                _responseTimer.SynchronizingObject = _synchObject;
                _busyErrorTimer.SynchronizingObject = _synchObject;
            }
        }

        protected void SendNoRetry(Command.Command command)
        {
            // With zero retries left, the first timeout of this command fails the operation.
            _remainingRetriesCount = 0;
            Send(command, true);
        }

        protected void Send(Command.Command command) { Send(command, true); }

        protected void Send(Command.Command command, bool requiresTimeout)
        {
            // Stored before encoding, so replies, errors, busy resends and timeouts all refer to
            // this command.
            _executingCommand = command;
            try
            {
                // Encoded in the reader's byte order, the same order in which replies are decoded.
                var requestData = new MemoryDataStream(_reader.IsLittleEndian, false);
                _executingCommand.WriteRequestTo(requestData);
                if (requiresTimeout)
                {
                    // Each command supplies its own MaxResponseTime as the timeout.
                    _responseTimer.Interval = _executingCommand.MaxResponseTime.TotalMilliseconds;
                    _responseTimer.Start();
                }

                _transportChannel.Send(requestData.EncodedData);
            }
            catch (Exception ex)
            {
                // A failure to encode or send does not call SignalFinished; it stops the timers
                // and raises CommunicationFailed.
                StopTimersSignalCommFailed(ex.ToString());
            }
        }

        private void ReadReply(ITransportChannel transportChannel, DataStream responseData)
        {
            try
            {
                // A reply may span several packets. Until the command reports that it has read
                // everything, the timer is started again to wait for the next packet.
                _executingCommand.ReadReplyArguments(transportChannel, responseData);
                if (!_executingCommand.FinishedReading)
                    _responseTimer.Start();
                else
                {
                    // This reply answered the Synch sent after a timeout, so the subclass restarts
                    // its current step.
                    if (_resynching)
                    {
                        _resynching = false;
                        ResumeAfterTimeOut();
                    }
                    else
                        CommandFinished(_executingCommand);
                }
            }
            catch (Exception ex)
            {
                ReadReplyFailed(ex);
            }
        }

        /// <summary>
        /// Virtual so subclasses can handle a reply that cannot be read; by default it ends the
        /// operation as failed.
        /// </summary>
        protected virtual void ReadReplyFailed(Exception e)
        {
            Trace.WriteLine(string.Format("Error reading response to command {0}: {1}", 
                _executingCommand.GetType().Name, e.Message), "Xcp");
            SignalFinished(false);
        }

        /// <summary>
        /// Stops listening first so that no later packet reaches a finished operation. It then
        /// calls the constructor callback before the Execute callback.
        /// </summary>
        protected virtual void SignalFinished(bool succeeded)
        {
            StopListening();
            DidSucceed = succeeded;
            if (_finished != null)
            {
                var finished = _finished;
                _finished = null;
                finished(this);
            }
            if (_executionFinished != null)
            {
                var finished = _executionFinished;
                _executionFinished = null;
                finished(this);
            }
        }

        protected void SignalCommunicationFailed() 
        {
            // Raised asynchronously through SynchronizingObject, which Execute must have set; the
            // null argument list fits the parameterless Action.
            if (CommunicationFailed != null)
                SynchronizingObject.BeginInvoke(CommunicationFailed, null);
        }

        private void StopTimers()
        {
            _responseTimer.Stop();
            _busyErrorTimer.Stop();
        }

        private void RecoverFromBusyError()
        {
            // Used for ErrCmdBusy and ErrPgmActive: the same command is sent again after
            // MinBusyDelay, and the retry count is not reduced.
            _busyErrorTimer.Interval = ApplicationProtocolConfiguration.MinBusyDelay.TotalMilliseconds;
            _busyErrorTimer.Start();
        }

        private void ResponseTimerElapsed()
        {
            // Counts every timeout, including those that are retried.
            TimeOutCount++;
            if (_remainingRetriesCount <= 0)
            {
                // Example: after two retried timeouts with no reply in between, the count is 0, so
                // the third timeout lands here.
                SignalCommunicationFailed();
                Dispose();
            }
            else
            {
                _remainingRetriesCount--;
                // Cleared so that bytes from the timed-out exchange are not read as the reply to
                // what is sent next.
                _transportChannel.Clear();
                // If the timed-out command is itself marked IsSynchronizing, the step resumes
                // directly instead of sending another Synch.
                if (_executingCommand.IsSynchronizing)
                    ResumeAfterTimeOut();
                else
                {
                    // Send resets the response timer for the Synch, and its reply or handled error
                    // clears this flag on the way back.
                    _resynching = true;
                    Send(new Synch(ApplicationProtocolConfiguration));
                }
            }

        }

        /// <summary>
        /// Once the device is back in step after a timeout, an aborted operation ends instead of
        /// starting its step over, so nothing more is sent for it.
        /// </summary>
        private void ResumeAfterTimeOut()
        {
            if (_aborted)
                SignalFinished(false);
            else
                ContinueAfterTimeOut();
        }

        /// <summary>
        /// Sends again the command that got the busy error, which also starts its response timer
        /// again.
        /// </summary>
        private void BusyErrorTimerElapsed() { Send(_executingCommand); }

        private void StopTimersSignalCommFailed(string diagnosticsMessage)
        {
            Trace.WriteLine(diagnosticsMessage, "Xcp");
            StopTimers();
            SignalCommunicationFailed();
        }

        /// <summary>
        /// Guarded because Dispose can run before Execute has set a reader, or after SignalFinished
        /// has cleared it.
        /// </summary>
        private void StopListening()
        {
            if (_reader != null)
            {
                _reader.Listener = null;
                _reader = null;
            }
        }
    }
}
