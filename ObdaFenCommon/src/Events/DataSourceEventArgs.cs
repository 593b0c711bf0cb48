using System;
using System.Collections.Generic;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Common.Events
{
    /// <summary>
    /// Raised by an IDataReference when its data source changes.
    /// </summary>
    public class DataSourceUpdatedEventArgs : EventArgs
    {
        public IDataSource DataSource { get; private set; }

        public DataSourceUpdatedEventArgs(IDataSource dataSource)
        {
            DataSource = dataSource;
        }
    }

    /// <summary>
    /// Raised by an IDataReference when its connection source changes.
    /// </summary>
    public class ConnectionSourceUpdatedEventArgs : EventArgs
    {
        public IDataConnection ConnectionSource { get; private set; }

        public ConnectionSourceUpdatedEventArgs(IDataConnection connectionSource)
        {
            ConnectionSource = connectionSource;
        }
    }

    /// <summary>
    /// Handed to the completion handler of IDataConnectionUploadManager.AsyncUpload: the values read, empty when it failed.
    /// </summary>
    public class DataSourceUploadTaskCompleteEventArgs : EventArgs
    {
        public IEnumerable<IDataConnectionValue> Values { get; private set; }

        public bool IsCancelled { get; private set; }

        public DataSourceUploadTaskCompleteEventArgs(IEnumerable<IDataConnectionValue> values, bool isCancelled = false)
        {
            Values = values ?? new IDataConnectionValue[0];
            IsCancelled = isCancelled;
        }
    }
}
