/*
 * Empty row view for a parameter group, sized and placed on the canvas from a drawing size and
 * point given at construction. Like the other row views, it can drop its size and position
 * bindings.
 */
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;


namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    public partial class PlaceholderView : IParameterGroupRowView
    {
        private Point _location;
        private Size _size;

        /// <summary>
        /// Size and Point are System.Drawing types with integer members, converted to double when
        /// assigned to the WPF properties.
        /// </summary>
        public PlaceholderView(Size size, Point location)
        {
            _location = location;
            _size = size;
            this.InitializeComponent();
            // Set after InitializeComponent, so these values replace any size the markup gives.
            Width = _size.Width;
            Height = _size.Height;
            Canvas.SetTop(this, _location.Y);
            Canvas.SetLeft(this, _location.X);
        }

        public void ClearSizeLocationBindings()
        {
            // Clears the same four properties as LedView, so both row views respond alike.
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }
    }
}
