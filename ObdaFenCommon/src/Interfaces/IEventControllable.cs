using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObdaFen.Common.Collections;
using ObdaFen.Common.Events;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Defines a type that implements this interface are able to be 
    /// profiled for event controlled operation.
    /// </summary>
    public interface IEventControllable<TKey, TValue>
    {
        /// <summary>
        /// Gets or sets the maximum pre-buffer size. This value can be
        /// adjusted.
        /// </summary>
        int? PreBufferSize { get; set; }

        /// <summary>
        /// Gets or sets the maximum post-buffer size. This value can be
        /// adjusted.
        /// </summary>
        int? PostBufferSize { get; set; }

        /// <summary>
        /// Gets or sets whether event controlled behaviour of the logger
        /// is enabled.
        /// </summary>
        bool IsEventControllable { get; set; }

        /// <summary>
        /// Gets a value on the range [0, 1] representing how full the event buffers are.
        /// </summary>
        double? EventBufferProgress { get; }

        /// <summary>
        /// Gets the number of items stored in the current pre-buffer.
        /// </summary>
        int PreBufferCount { get; }

        /// <summary>
        /// Gets the number of items stored in the current post-buffer.
        /// </summary>
        int PostBufferCount { get; }

        /// <summary>
        /// Gets the available event groups that can be chosen by the user for this item.
        /// If no event groups exist, a collection with 0 items should be used instead of
        /// null.
        /// </summary>
        ObservableCollection<ControllableEventGroup> AvailableEventGroups { get; set; }

        /// <summary>
        /// Gets the event group this item uses.
        /// </summary>
        ControllableEventGroup EventGroup { get; set; }

        /// <summary>
        /// Writes all of the logged data in the pre and post buffers to the master buffer.
        /// </summary>
        bool GetEventBasedLoggedData(out IEnumerable<KeyValuePair<TKey, TValue>> data);

        /// <summary>
        /// Called to handle the control of the logger.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The new event state.</param>
        void ControlEventHandler(object sender, ControllableEventArgs e);
    }
}
