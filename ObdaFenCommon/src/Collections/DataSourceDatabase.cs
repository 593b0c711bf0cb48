/*
 * Keeps a root folder tree of data sources and two sorted sets holding the short and full names of
 * every data source beneath it. Assigning Root clears both sets and starts a background task that
 * walks the whole tree under the shared lock and refills them. The two name properties take the
 * same lock and return array copies. Name lookups and the filter are passed to the root folder;
 * with no root, FindSource returns null and Filter reads as null.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Interfaces;

    public class DataSourceDatabase : IDataSourceDatabase
    {
        private IDataSourceFolder mRoot;

        /// <summary>
        /// SortedSet drops duplicates, so a short name used in several folders appears only once
        /// here.
        /// </summary>
        private SortedSet<string> mShortNames;

        private SortedSet<string> mFullNames;

        /// <summary>
        /// Guards both name sets; taken by the background refill and by the two name properties.
        /// </summary>
        private object mSyncRoot;

        public IDataSourceFolder Root
        {
            get
            {
                return mRoot;
            }

            // Only constructors and derived types can replace the root, and each replacement
            // rebuilds the name sets.
            protected set
            {
                mRoot = value;
                UpdateNameSets();
            }
        }

        public IEnumerable<string> DataSourceShortNames
        {
            get
            {
                lock (mSyncRoot)
                {
                    // ToArray copies under the lock, so callers enumerate a snapshot rather than
                    // the set the refill task changes.
                    return mShortNames.ToArray();
                }
            }
        }

        public IEnumerable<string> DataSourceFullNames
        {
            get
            {
                lock (mSyncRoot)
                {
                    return mFullNames.ToArray();
                }
            }
        }

        public Predicate<object> Filter
        {
            get
            {
                return mRoot?.Filter;
            }

            set
            {
                // With no root set, an assigned filter is dropped.
                if (mRoot != null)
                {
                    mRoot.Filter = value;
                }
            }
        }

        /// <summary>
        /// The cast picks the folder overload, giving a database with no root and empty name sets.
        /// </summary>
        public DataSourceDatabase()
            : this((IDataSourceFolder)null)
        {
        }

        public DataSourceDatabase(IDataSourceFolder root)
        {
            mSyncRoot = new object();

            mShortNames = new SortedSet<string>();
            mFullNames = new SortedSet<string>();

            Root = root;
        }

        private void UpdateNameSets()
        {
            mShortNames.Clear();
            mFullNames.Clear();

            if (Root != null)
            {
                // The walk runs on a thread-pool task that nobody awaits, so the sets may still be
                // filling after UpdateNameSets returns.
                Task.Factory.StartNew(() =>
                    {
                        lock (mSyncRoot)
                        {
                            IEnumerable<string> shortNames, fullNames;

                            IEnumerable<IDataSource> datasources = mRoot.GetDataSources(true);

                            // A null or empty result leaves both sets empty.
                            if (datasources != null && datasources.Count() > 0)
                            {
                                shortNames = datasources.Select(x => x.ShortName).ToArray();
                                foreach (string name in shortNames)
                                {
                                    mShortNames.Add(name);
                                }

                                fullNames = datasources.Select(x => x.FullName).ToArray();
                                foreach (string name in fullNames)
                                {
                                    mFullNames.Add(name);
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Completes at once without reporting progress; it is virtual so a derived type can supply
        /// real loading.
        /// </summary>
        public virtual Task Load(IProgress<IDataSourceDatabaseLoadProgress> progress)
        {
            return Task.FromResult(0);
        }

        public async Task<IDataSource> FindSource(string name)
        {
            if (mRoot != null)
            {
                // The name travels as the task state and is cast back, so the recursive folder
                // search runs on the thread pool.
                return await Task<IDataSource>.Factory.StartNew((x) => mRoot.FindSource((string)x), name);
            }

            // With no root, no task is started.
            return null;
        }
    }
}
