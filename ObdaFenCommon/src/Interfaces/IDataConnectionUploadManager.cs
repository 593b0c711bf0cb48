using ObdaFen.Common.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Coordinates reading values from a connection. AsyncUpload reports completion through the
    /// supplied handler, CancelAsyncUpload stops an active request, and Upload blocks and returns
    /// null on failure. IsRequestPending and LastRequestTimeStamp let callers throttle requests
    /// against EmulatedUpdateFrequency.
    /// </summary>
    public interface IDataConnectionUploadManager : INotifyPropertyChanged
    {
        /// <summary>
        /// True if an upload is currently taking place.
        /// </summary>
        bool IsRequestPending { get; }

        /// <summary>
        /// Time stamp of when the last upload request was made.
        /// </summary>
        DateTime LastRequestTimeStamp { get; }

        /// <summary>
        /// The requested value to throttle the upload frequency to.
        /// </summary>
        double EmulatedUpdateFrequency { get; }

        /// <summary>
        /// Cancels and active upload if there is one.
        /// </summary>
        void CancelAsyncUpload();

        /// <summary>
        /// Uploads all of the sources in the references using a normal upload.
        /// </summary>
        /// <param name="sources">The references to upload.</param>
        /// <param name="complete">The event to call when complete.</param>
        void AsyncUpload(IEnumerable<IDataSource> sources, EventHandler<DataSourceUploadTaskCompleteEventArgs> complete);

        /// <summary>
        /// Uploads a value synchronously.
        /// </summary>
        /// <param name="source">The data source to upload.</param>
        /// <returns>The value received or null if upload failed.</returns>
        IDataConnectionValue Upload(IDataSource source);
    }
}
