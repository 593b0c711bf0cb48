/*
 * Tool tree node for one bar of a bar chart. The label is read from the bar through a delegate,
 * and the icon is drawn in code in the chart's current bar color. It listens to the chart
 * descriptor so that a BarColor change re-signals ImageSource and the icon is rebuilt. Dispose
 * removes that subscription.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool.BarChart;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class BarChartBarTreeNode : ToolGraphTreeNode
    {
        private readonly BarChartDescriptor _barChartDescriptor;
        public BarChartBarTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, Bar bar, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => bar.Label.ToString(), bar, null, parent, selectionService, userInteraction)
        {
            _barChartDescriptor = barChartDescriptor;
            // The descriptor holds a reference to this node until Dispose unsubscribes it.
            _barChartDescriptor.PropertyChanged += _barChartDescriptor_PropertyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _barChartDescriptor.PropertyChanged -= _barChartDescriptor_PropertyChanged;
        }

        public override System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                // A transparent 16 by 16 frame fixes the image size. On it sits a black 13 by 13
                // square at 1,1. The bar is 3 wide and 8 tall, spanning y 6 to 14, so it rests on
                // the black square's bottom edge at 1 plus 13.
                GeometryDrawing rectangleOutlineDrawing = new GeometryDrawing(Brushes.Transparent, null,
                    new RectangleGeometry(new Rect(0, 0, 16, 16)));
                GeometryDrawing rectangleDrawing = new GeometryDrawing(Brushes.Black, null,
                    new RectangleGeometry(new Rect(1, 1, 13, 13)));
                GeometryDrawing barDrawing = new GeometryDrawing(new SolidColorBrush(_barChartDescriptor.BarColor.WpfColor), null,
                    new RectangleGeometry(new Rect(6.5, 6, 3, 8)));
                var drawingImage = new DrawingImage(new DrawingGroup() {Children = {rectangleOutlineDrawing, rectangleDrawing, barDrawing}});
                // A new image is built on every read. Freezing it makes it immutable, so WPF can
                // share it across threads and render it more cheaply.
                drawingImage.Freeze();
                return drawingImage; 
            }
        }

        public override void UserSelectionInDesignerChanged()
        {
 	         base.UserSelectionInDesignerChanged();
             // Clears this node's selection after every designer selection change, following the
             // base handling.
             IsSelected = false;
        }

        private void _barChartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BarColor")
            {
                SignalPropertyChanged(() => ImageSource);
            }
        }
    }
}
