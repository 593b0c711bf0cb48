using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolDesigner.DragDrop
{
    /// <summary>
    /// DragDropPlaceholder - Used as a temporary UI Element when dragging UI Elements on to a canvas
    /// </summary>
    public class DragDropPlaceholder : FrameworkElement
    {
        /// <summary>
        /// Holds only the descriptor. The placeholder's position and size are read from it instead
        /// of being copied.
        /// </summary>
        private readonly IControlDescriptor _controlDescriptor;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="controlDescriptor">The Control Descriptor that the Placeholder is representing.</param>
        public DragDropPlaceholder(IControlDescriptor controlDescriptor)
        {
            _controlDescriptor = controlDescriptor;

            // The Canvas position is set once, at construction. If the descriptor's Location
            // changes later, the placeholder does not move.
            Canvas.SetTop(this, _controlDescriptor.Location.Y);
            Canvas.SetLeft(this, _controlDescriptor.Location.X);
        }

        /// <summary>
        /// The override of MeasureOverride
        /// </summary>
        /// <param name="availableSize">Size : availableSize</param>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Always reports the descriptor's size, whatever size is available, so the placeholder
            // keeps the dropped item's footprint.
            return new Size(_controlDescriptor.Size.Width, _controlDescriptor.Size.Height);
        }

        #region Public Properties

        /// <summary>
        /// Read only property.  Width of the control. 
        /// This property is needed because the default "Width"
        /// property may not be set if there is not Parent assigned.
        /// </summary>
        public double Width
        {
            get
            {
                return _controlDescriptor.Size.Width;
            }
        }

        /// <summary>
        /// Read only property.  Height of the control. 
        /// This property is needed because the default "Height"
        /// property may not be set if there is not Parent assigned.
        /// </summary>
        public double Height
        {
            get
            {
                return _controlDescriptor.Size.Height;
            }
        }

        #endregion
    }
}
