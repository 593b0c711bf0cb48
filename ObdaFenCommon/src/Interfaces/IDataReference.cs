using ObdaFen.Common.Events;
using System;
using System.ComponentModel;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Binds a UI element to a data source and a connection. The Has flags tell whether each side
    /// has been set, and the events announce when either changes. Call Refresh after the UI element
    /// changes so that bound references stay consistent.
    /// </summary>
    public interface IDataReference : INotifyPropertyChanged
    {
        event EventHandler<DataSourceUpdatedEventArgs> DataSourceUpdated;

        event EventHandler<ConnectionSourceUpdatedEventArgs> ConnectionSourceUpdated;

        /// <summary>
        /// True if a data source is passed to this reference.
        /// </summary>
        bool HasDataSource { get; }

        /// <summary>
        /// True if a connection source is passed to this source.
        /// </summary>
        bool HasConnectionSource { get; }

        /// <summary>
        /// The data interface source to reference, passed from the set UI element.
        /// </summary>
        IDataSource DataSource { get; set; }

        /// <summary>
        /// The data connection source to reference, passed from the set UI element.
        /// </summary>
        IDataConnection ConnectionSource { get; set; }

        /// <summary>
        /// The value obtained from the connected data source.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// If the underlying UI element is updated, Refresh() should be called to keep
        /// all references bound in a consistent state.
        /// </summary>
        void Refresh();
    }
}
