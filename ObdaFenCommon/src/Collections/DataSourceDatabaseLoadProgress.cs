/*
 * Progress sink that forwards each load-progress update to a callback on the synchronization
 * context captured when it was constructed.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Threading;

    using Interfaces;

    public sealed class DataSourceDatabaseLoadProgress : IProgress<IDataSourceDatabaseLoadProgress>
    {
        private SynchronizationContext UIContext
        {
            get;
            set;
        }

        private SendOrPostCallback ReportCallback
        {
            get;
            set;
        }

        public DataSourceDatabaseLoadProgress(SendOrPostCallback statusCallback)
        {
            // Current belongs to the constructing thread, so construct this on the thread that
            // should receive reports.
            UIContext = SynchronizationContext.Current;
            ReportCallback = statusCallback;
        }

        public void Report(IDataSourceDatabaseLoadProgress value)
        {
            // Post queues the callback and returns without waiting for it.
            UIContext.Post(ReportCallback, value);
        }
    }
}
