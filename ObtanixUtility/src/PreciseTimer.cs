// Obtanix.Utility: one-shot timer for short intervals, timed with a Stopwatch rather than the system timer tick; the callback runs through an optional synchronizing object.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Obtanix.Utility
{
    public class PreciseTimer
    {
        private readonly object _lock = new object();
        private readonly TimeSpan _interval;
        private readonly Action<PreciseTimer> _elapsed;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private int _generation;

        public PreciseTimer(TimeSpan interval, Action<PreciseTimer> elapsed, ISynchronizeInvoke synchronizingObject)
        {
            _interval = interval;
            _elapsed = elapsed;
            _synchronizingObject = synchronizingObject;
        }

        public void Start()
        {
            int generation;
            lock (_lock) generation = ++_generation;
            var stopwatch = Stopwatch.StartNew();
            ThreadPool.QueueUserWorkItem(state => Wait(stopwatch, generation));
        }

        public void Stop()
        {
            lock (_lock) _generation++;
        }

        private bool IsCurrent(int generation)
        {
            lock (_lock) return generation == _generation;
        }

        private void Wait(Stopwatch stopwatch, int generation)
        {
            while (stopwatch.Elapsed < _interval)
            {
                if (!IsCurrent(generation)) return;
                TimeSpan left = _interval - stopwatch.Elapsed;
                if (left.TotalMilliseconds > 20) Thread.Sleep(left - TimeSpan.FromMilliseconds(15));
                else Thread.Yield();
            }
            if (_synchronizingObject != null && _synchronizingObject.InvokeRequired)
                _synchronizingObject.BeginInvoke(new Action<int>(Run), new object[] { generation });
            else
                Run(generation);
        }

        private void Run(int generation)
        {
            if (!IsCurrent(generation)) return;
            _elapsed(this);
        }
    }
}
