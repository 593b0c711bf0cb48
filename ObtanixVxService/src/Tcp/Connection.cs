// The TCP connection to a VxWorks service; sends one command at a time and hands each reply field to it.
namespace Obtanix.VxService.Tcp
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net.Sockets;
    using Obtanix.VxService.Commands;

    public sealed class Connection : IReaderListener, IDisposable
    {
        const double TimeoutCheckIntervalMilliseconds = 250;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Queue<Command> _pending = new Queue<Command>();
        private readonly Reader _reader;
        private readonly Obtanix.Utility.Timer _timeoutTimer;
        private Command _current;

        /// <summary>
        /// Raised once when a command fails or times out; the connection is closed by then.
        /// </summary>
        public event Action<string> Failed;

        public Connection(TcpClient client, ISynchronizeInvoke synchronizingObject)
        {
            _client = client;
            _stream = client.GetStream();
            _synchronizingObject = synchronizingObject;
            _timeoutTimer = new Obtanix.Utility.Timer(CheckTimeout, e => SignalFailed(e.Message));
            _timeoutTimer.Interval = TimeoutCheckIntervalMilliseconds;
            _timeoutTimer.SynchronizingObject = synchronizingObject;
            _reader = new Reader(_stream, this);
        }

        public bool IsDisposed { get; private set; }

        public void Send(Command command)
        {
            if (IsDisposed)
                return;
            _pending.Enqueue(command);
            if (_current == null)
                SendNext();
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            _timeoutTimer.Dispose();
            _reader.Dispose();
            foreach (var command in _pending)
                command.Abort();
            _pending.Clear();
            if (_current != null)
                _current.Abort();
            _current = null;
            _client.Close();
        }

        /// <summary>
        /// Runs on the reader thread; whether more fields follow is read there, before the field is
        /// handed to the synchronizing object's thread.
        /// </summary>
        void IReaderListener.AcceptString(string str)
        {
            var isMoreDataAvailable = _reader.IsDataAvailable;
            if (_synchronizingObject != null && _synchronizingObject.InvokeRequired)
                _synchronizingObject.BeginInvoke(new Action<string, bool>(AcceptReply), new object[] { str, isMoreDataAvailable });
            else
                AcceptReply(str, isMoreDataAvailable);
        }

        private void AcceptReply(string str, bool isMoreDataAvailable)
        {
            if (IsDisposed)
                return;
            if (_current == null)
            {
                SignalFailed("Unexpected data received. " + str);
                return;
            }
            _current.AcceptReply(str, isMoreDataAvailable);
        }

        private void SendNext()
        {
            _current = null;
            while (_current == null && _pending.Count > 0 && !IsDisposed)
            {
                var command = _pending.Dequeue();
                if (command.IsAborted)
                    continue;
                _current = command;
                command.Finished += CommandFinished;
                command.Failed += CommandFailed;
                command.Send(_stream);
            }
            if (_current != null && !IsDisposed)
                _timeoutTimer.Start();
        }

        private void CommandFinished(Command command)
        {
            if (command != _current)
                return;
            command.Finished -= CommandFinished;
            command.Failed -= CommandFailed;
            _timeoutTimer.Stop();
            SendNext();
        }

        private void CommandFailed(Command command, string message)
        {
            SignalFailed(command + ": " + message);
        }

        private void CheckTimeout()
        {
            if (IsDisposed || _current == null)
                return;
            if (_current.IsTimedout)
                SignalFailed(_current + ": no reply from the device.");
            else
                _timeoutTimer.Start();
        }

        private void SignalFailed(string message)
        {
            if (IsDisposed)
                return;
            System.Diagnostics.Trace.WriteLine(message, "VxService");
            var failed = Failed;
            Dispose();
            if (failed != null)
                failed(message);
        }
    }
}
