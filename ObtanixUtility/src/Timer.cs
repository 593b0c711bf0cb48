// Obtanix.Utility: one-shot timer whose callback runs through an optional synchronizing object; an exception thrown by the callback goes to the exception handler.
using System;
using System.ComponentModel;

namespace Obtanix.Utility
{
    public class Timer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Action _elapsed;
        private readonly Action<Exception> _exceptionHandler;
        private System.Threading.Timer _timer;
        private int _generation;
        private bool _enabled;

        public Timer(Action elapsed, Action<Exception> exceptionHandler)
        {
            _elapsed = elapsed;
            _exceptionHandler = exceptionHandler;
            Interval = 100;
            _timer = new System.Threading.Timer(Fire);
        }

        public double Interval { get; set; }

        public ISynchronizeInvoke SynchronizingObject { get; set; }

        public bool Enabled { get { lock (_lock) return _enabled; } }

        public bool IsDisposed { get { lock (_lock) return _timer == null; } }

        public void Start()
        {
            lock (_lock)
            {
                if (_timer == null) throw new ObjectDisposedException(GetType().Name);
                _enabled = true;
                _generation++;
                _timer.Change((long)Math.Max(0, Interval), System.Threading.Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _enabled = false;
                _generation++;
                if (_timer != null) _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _enabled = false;
                _generation++;
                if (_timer != null) _timer.Dispose();
                _timer = null;
            }
        }

        private void Fire(object state)
        {
            int generation;
            ISynchronizeInvoke synchronizingObject;
            lock (_lock)
            {
                if (!_enabled) return;
                generation = _generation;
                synchronizingObject = SynchronizingObject;
            }
            if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                synchronizingObject.BeginInvoke(new Action<int>(Run), new object[] { generation });
            else
                Run(generation);
        }

        private void Run(int generation)
        {
            lock (_lock)
            {
                if (!_enabled || generation != _generation) return;
                _enabled = false;
            }
            try
            {
                _elapsed();
            }
            catch (Exception e)
            {
                if (_exceptionHandler == null) throw;
                _exceptionHandler(e);
            }
        }
    }
}
