namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;

    using System.ComponentModel;
    using System.Windows.Data;

    using Interfaces;

    /// <summary>
    /// A tree node whose children are subfolders and data sources in one observable collection. Its
    /// default collection view applies Filter for bound tree views.
    /// </summary>
    public class DataSourceFolder : ObservableCollection<Object>, IDataSourceFolder
    {
        private string mName;

        private IDataSourceFolder mFolder;

        private ICollectionView mCollectionView;

        private Predicate<Object> mFilter;

        private bool mIsExpanded;

        private IEnumerable<IDataSourceFolder> mAllFolders = new IDataSourceFolder[0];

        private object mSyncRoot;

        /// <summary>
        /// Triggered when the folder of this DataSourceFolder changes (also if it has been disconnected).
        /// </summary>
        public event EventHandler<EventArgs> FolderChanged;

        /// <summary>
        /// The name of this <see cref="IDataSourceFolder"/>. 
        /// This does not need to be unique.
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }
        
        /// <summary>
        /// The encasing <see cref="IDataSourceFolder"/> of this <see cref="IDataSourceFolder"/>.
        /// </summary>
        public IDataSourceFolder Folder
        {
            get
            {
                return mFolder;
            }

            set
            {
                // FolderChanged is raised even when the folder is set to null. Sources directly
                // inside this folder listen to it to recompute their qualified names.
                mFolder = value;
                FolderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the filter to determine which <see cref="IDataSource"/>s and <see cref="IDataSourceFolder"/>s contained in 
        /// this <see cref="IDataSourceFolder"/> are viewable.
        /// </summary>
        public Predicate<Object> Filter
        {
            get
            {
                return mFilter;
            }

            set
            {
                // The view and subfolders are updated through a post to the current
                // synchronization context, so this runs later on that thread. The filter value at
                // set time goes along as state. If SynchronizationContext.Current is null, only
                // mFilter is stored and the view is left unchanged.
                mFilter = value;
                (SynchronizationContext.Current)?.Post(
                    (x) =>
                        {
                            Predicate<object> filter = (x as Predicate<object>);
                            mCollectionView.Filter = filter;
                            // Each direct subfolder gets the same filter, so setting it on the
                            // root filters the whole tree.
                            foreach (IDataSourceFolder folder in mAllFolders)
                            {
                                folder.Filter = filter;
                            }
                        }, mFilter);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return mIsExpanded;
            }
            set
            {
                mIsExpanded = value;
                // Raises PropertyChanged so a bound tree item opens or closes.
                OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        /// <summary>
        /// Base Constructor.
        /// </summary>
        /// <param name="name">Name of this <see cref="IDataSourceFolder"/>, must not be null.</param>
        public DataSourceFolder(string name, IEnumerable<IDataSourceFolder> folders = null, IEnumerable<IDataSource> sources = null)
        {
            mSyncRoot = new object();

            // A null name becomes an empty string, so Name and GetFolder never compare against
            // null.
            mName = name ?? String.Empty;

            // This subscription comes before the initial children are added, so each of them gets
            // Folder set to this folder.
            CollectionChanged += OnCollectionChanged;

            if (folders != null)
            {
                foreach (IDataSourceFolder folder in folders)
                {
                    Add(folder);
                }
            }

            if (sources != null)
            {
                foreach (IDataSource source in sources)
                {
                    Add(source);
                }
            }

            // Filter is still null here, so the view starts unfiltered.
            mCollectionView = CollectionViewSource.GetDefaultView(this);
            mCollectionView.Filter = Filter;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The cache of direct subfolders is rebuilt on every change, moves included. Filter,
            // CollapseAll and ExpandAll iterate this cache.
            mAllFolders = this.OfType<IDataSourceFolder>().ToArray();

            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                // A move keeps the same parent, so no Folder reassignment is needed.
                return; // do nothing when items are only moved
            }

            // Removed children are detached before new ones are attached. On Replace, both
            // OldItems and NewItems are set.
            if (e.OldItems != null)
            {
                foreach (IDataSource source in e.OldItems.OfType<IDataSource>())
                {
                    source.Folder = null;
                }

                foreach (IDataSourceFolder folder in e.OldItems.OfType<IDataSourceFolder>())
                {
                    folder.Folder = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (IDataSource source in e.NewItems.OfType<IDataSource>())
                {
                    source.Folder = this;
                }

                foreach (IDataSourceFolder folder in e.NewItems.OfType<IDataSourceFolder>())
                {
                    folder.Folder = this;
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        
        public bool ContainsSource(IDataSource source)
        {
            foreach (IDataSource data in this.OfType<IDataSource>())
            {
                // Comparing interfaces with == compares references, so only the same instance
                // matches.
                if (data == source)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsFolder(IDataSourceFolder folder)
        {
            foreach (IDataSourceFolder data in this.OfType<IDataSourceFolder>())
            {
                if (data == folder)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A recursion finding an <see cref="IDataSource"/> in this <see cref="IDataSourceFolder"/>.
        /// </summary>
        /// <param name="name">Name of the data source.</param>
        /// <returns>The <see cref="IDataSource"/> for the provided name, or <see langword="null" /> if no match was found.</returns>
        public IDataSource FindSource(string name)
        {
            // check datasources in this folder
            foreach (IDataSource source in this.OfType<IDataSource>())
            {
                // A source matches on its short or its qualified name, for example
                // "Plant.Motor.Speed". The search is depth-first, with this folder's own sources
                // checked before its subfolders, and the first match wins.
                if (source.ShortName == name || source.QualifiedName == name)
                {
                    return source;
                }
            }

            // check datasource folders within this folder
            foreach (IDataSourceFolder folder in this.OfType<IDataSourceFolder>())
            {
                IDataSource source = folder.FindSource(name);
                if (source != null)
                {
                    return source;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first sub folder with the specified name in this folder.
        /// </summary>
        /// <param name="name">Name of the folder to find, must not be null.</param>
        /// <returns>The <see cref="IDataSourceFolder"/> for the provided name, or <see langword="null" /> if no match was found.</returns>
        public IDataSourceFolder GetFolder(string name)
        {
            foreach (IDataSourceFolder folder in this.OfType<IDataSourceFolder>())
            {
                // Only direct children are checked. Names need not be unique, so the first match
                // in collection order is returned.
                if (folder.Name == name)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a list of all <see cref="IDataSource"/>s in this and optionally sub-folders.
        /// </summary>
        /// <param name="includeSubfolders">Include <see cref="IDataSource"/>s from sub folders if true, otherwise only include the <see cref="IDataSource"/>s directly in this <see cref="IDataSourceFolder"/>.</param>
        /// <returns>A list of all <see cref="IDataSource"/>s in this and optionally sub-folders.</returns>
        public IEnumerable<IDataSource> GetDataSources(bool includeSubfolders)
        {
            // The result is always a new list, empty when nothing matches, never null.
            List<IDataSource> sources = new List<IDataSource>();

            foreach (IDataSource source in this.OfType<IDataSource>())
            {
                sources.Add(source);
            }

            if (includeSubfolders)
            {
                foreach (IDataSourceFolder folder in this.OfType<IDataSourceFolder>())
                {
                    IEnumerable<IDataSource> final = folder.GetDataSources(includeSubfolders);

                    if (final != null)
                    {
                        sources.AddRange(final);
                    }
                }
            }

            return sources;
        }

        public void CollapseAll(bool includeSubfolders = true)
        {
            IsExpanded = false;

            // Calls CollapseAll on each cached direct subfolder after collapsing this one.
            foreach (IDataSourceFolder folder in mAllFolders)
            {
                folder.CollapseAll(includeSubfolders);
            }
        }

        public void ExpandAll(bool includeSubfolders = true)
        {
            IsExpanded = true;

            foreach (IDataSourceFolder folder in mAllFolders)
            {
                folder.ExpandAll(includeSubfolders);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
