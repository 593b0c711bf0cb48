/*
 * Wraps one prepared command as an operation. BeginExecute sends it, the first completed reply
 * ends the operation with success, and a timeout sends the same command object again. Error codes,
 * busy delays and retries are handled by the XcpOperation base class.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class SingleCommandOperation : XcpOperation
    {
        private readonly Command.Command _command;
        private State _currentState;

        private enum State { Initialized, WaitForCommand, Finished }

        public SingleCommandOperation(Command.Command command, Action<XcpOperation> finished)
            : base(finished) { _command = command; }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute()
        {
            _currentState = State.WaitForCommand;
            Send(_command);
        }

        protected override void SignalFinished(bool succeeded)
        { 
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void CommandFinished(Command.Command command)
        { 
            // A completion that arrives after the operation has already finished fails this check
            // and throws.
            VerifyCurrentStateIs(State.WaitForCommand);
            SignalFinished(true);
        }

        protected override void ContinueAfterTimeOut() { BeginExecute(); }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
