/*
 * Immutable load-progress message with optional status text and optional progress value, one
 * constructor for each combination.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using Interfaces;

    public sealed class DataSourceDatabaseLoadProgressUpdate : IDataSourceDatabaseLoadProgress
    {
        public String Status
        {
            get;
            private set;
        }

        public Double? Progress
        {
            get;
            private set;
        }

        public DataSourceDatabaseLoadProgressUpdate(String status, Double progress)
        {
            Status = status;
            Progress = progress;
        }

        /// <summary>
        /// Progress stays null, marking a status-only update.
        /// </summary>
        public DataSourceDatabaseLoadProgressUpdate(String status)
        {
            Status = status;
        }

        /// <summary>
        /// Chains to the status constructor with a null status, so only Progress carries data.
        /// </summary>
        public DataSourceDatabaseLoadProgressUpdate(Double progress)
            : this(null)
        {
            Progress = progress;
        }
    }
}
