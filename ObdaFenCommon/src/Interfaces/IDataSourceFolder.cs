using System;
using System.Collections.Generic;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Node in the data source tree; enumerating it yields subfolders and sources as objects.
    /// Folder points to the parent folder. Filter controls which children are visible, and
    /// FolderChanged announces changes to the folder.
    /// </summary>
    public interface IDataSourceFolder : IEnumerable<object>
    {
        event EventHandler<EventArgs> FolderChanged;

        string Name { get; }

        IDataSourceFolder Folder { get; set; }

        Predicate<object> Filter { get; set; }

        bool IsExpanded { get; set; }

        /// <summary>
        /// The expand and collapse calls include subfolders by default; pass false to affect only
        /// this folder.
        /// </summary>
        void CollapseAll(bool includeSubfolders = true);

        void ExpandAll(bool includeSubfolders = true);

        /// <summary>
        /// Returns an actual data interface while searching this folder.
        /// </summary>
        /// <param name="name">the name of the data interface.</param>
        IDataSource FindSource(string name);

        /// <summary>
        /// Gets the data sources of this folder, optionally including those of its subfolders.
        /// </summary>
        /// <param name="includeSubfolders">Whether or not to search subfolders as well.</param>
        IEnumerable<IDataSource> GetDataSources(bool includeSubfolders);

        /// <summary>
        /// Gets an IDataSourceFolder inside of this folder.
        /// </summary>
        /// <param name="name">The name of the folder to get.</param>
        IDataSourceFolder GetFolder(string name);
    }
}
