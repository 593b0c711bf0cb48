using System.Collections.Generic;
using System.ComponentModel;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Defines the expected interface that all visualizable map types will be implemented to.
    /// </summary>
    public interface IMapVisualization<Tx, Ty, Tz> : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the item being visualized.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name of the x-map.
        /// </summary>
        string XName { get; }

        /// <summary>
        /// The name of the y-map.
        /// </summary>
        string YName { get; }

        /// <summary>
        /// The desired width of the x-axis.
        /// </summary>
        int X { get; }

        /// <summary>
        /// The desired height of the y-axis.
        /// </summary>
        int Y { get; }

        /// <summary>
        /// The amount of xy grid interpolation.
        /// </summary>
        int Interpolation { get; set; }

        /// <summary>
        /// The minimum data value.
        /// </summary>
        Tz Minimum { get; }

        /// <summary>
        /// The maximum data value.
        /// </summary>
        Tz Maximum { get; }

        /// <summary>
        /// The data assigned to the x-axis.
        /// </summary>
        IEnumerable<Tx> XData { get; }

        /// <summary>
        /// The data assigned to the y axis.
        /// </summary>
        IEnumerable<Ty> YData { get; }

        /// <summary>
        /// A visible range of the data in the x-axis.
        /// </summary>
        IEnumerable<Tx> XVisibleDataRange { get; }

        /// <summary>
        /// A visible range of the data in the y-axis.
        /// </summary>
        IEnumerable<Ty> YVisibleDataRange { get; }

        /// <summary>
        /// The data assigned to the z-axis.
        /// </summary>
        /// <remarks>
        /// This is a 2d array, as it's true length depends on the points defined on the x and y.
        /// If the lengths of XData, YData, and ZData are not correct the kernel may not service
        /// a request for a visualization change.
        /// </remarks>
        Tz[,] ZData { get; }

        /// <summary>
        /// The visible data set. If the number of rows and columns are greater than 10 it is just averaged.
        /// Could implement bicubic interpolation as dig deeper if needed.
        /// </summary>
        Tz[,] ZVisibleData { get; }

        /// <summary>
        /// Whether or not to show the x, y input fields. Differs from analysis item in that it does not imply
        /// that input is editable.
        /// </summary>
        bool ShowXYInput { get; set; }

        /// <summary>
        /// An optional, editable, x-axis input value.
        /// </summary>
        Tx XInput { get; }

        /// <summary>
        /// An optional, editable, y-axis input value.
        /// </summary>
        Ty YInput { get; }

        /// <summary>
        /// Performs a data update.
        /// </summary>
        /// <param name="onComplete">Action returning a bool on whether or not the request completed as the clients wished.</param>
        /// <param name="updateX">Whether or not to update the x-axis data.</param>
        /// <param name="updateY">Whether or not to update the y-axis data. </param>
        void RequestUpdateAsync(System.Action<bool> onComplete, bool updateX = false, bool updateY = false);
    }
}
