// Runs a fixed list of commands one after another; a timeout starts the list again.
using System;

namespace Obtanix.Xcp.Operation
{
    internal abstract class CommandSequence : XcpOperation
    {
        private Command.Command[] _commands;
        private int _next = -1;

        protected CommandSequence(Action<XcpOperation> finished) : base(finished) { }

        protected abstract Command.Command[] CreateCommands();

        protected override bool CanExecute { get { return _next < 0; } }

        protected override void BeginExecute()
        {
            _commands = CreateCommands();
            _next = 0;
            Send(_commands[_next++]);
        }

        protected override void CommandFinished(Command.Command command)
        {
            if (_next < _commands.Length)
                Send(_commands[_next++]);
            else
                SignalFinished(true);
        }

        protected override void ContinueAfterTimeOut() { BeginExecute(); }
    }
}
