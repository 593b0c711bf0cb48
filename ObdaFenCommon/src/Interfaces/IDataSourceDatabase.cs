/*
 * Describes a data source database as a root folder with short and full name listings and a
 * filter, filled by an async Load that reports status text and optional progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObdaFen.Common.Interfaces
{
    public interface IDataSourceDatabase
    {
        IDataSourceFolder Root { get; }

        IEnumerable<string> DataSourceShortNames { get; }

        IEnumerable<string> DataSourceFullNames { get; }

        Predicate<object> Filter { get; set; }

        Task Load(IProgress<IDataSourceDatabaseLoadProgress> progress);
    }

    public interface IDataSourceDatabaseLoadProgress
    {
        string Status { get; }

        double? Progress { get; }
    }
}
