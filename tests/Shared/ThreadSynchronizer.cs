using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace Obtanix.Tests
{
    // Runs posted work on one thread, as a UI dispatcher would.
    internal sealed class ThreadSynchronizer : ISynchronizeInvoke, IDisposable
    {
        private sealed class Work : IAsyncResult
        {
            public Delegate Method; public object[] Args; public object Result;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object AsyncState { get { return null; } }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Done.WaitOne(0); } }
        }

        private readonly BlockingCollection<Work> _queue = new BlockingCollection<Work>();
        private readonly Thread _thread;

        public ThreadSynchronizer()
        {
            _thread = new Thread(() =>
            {
                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    try { work.Result = work.Method.DynamicInvoke(work.Args); }
                    catch (Exception e) { Console.WriteLine(e); }
                    work.Done.Set();
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public bool InvokeRequired { get { return Thread.CurrentThread != _thread; } }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var work = new Work { Method = method, Args = args };
            if (!_queue.IsAddingCompleted) _queue.Add(work);
            return work;
        }

        public object EndInvoke(IAsyncResult result) { ((Work)result).Done.WaitOne(); return ((Work)result).Result; }

        public object Invoke(Delegate method, object[] args)
        {
            return InvokeRequired ? EndInvoke(BeginInvoke(method, args)) : method.DynamicInvoke(args);
        }

        public T Run<T>(Func<T> func) { return (T)Invoke(func, null); }

        public void Run(Action action) { Invoke(action, null); }

        public void Dispose() { _queue.CompleteAdding(); }
    }
}
