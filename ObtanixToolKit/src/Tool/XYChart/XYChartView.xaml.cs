namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class XYChartView : UserControl
    {
        public XYChartView()
        {
            InitializeComponent();

            // For the chart view, wire up a brush to serialized gradient then into the expression
            // to allow for direct continuous updating from any flavor of brush, individual fixed, or
            // array driven.
            
            DependencyProperty property = XYChartView.BorderBrushProperty;
            // BorderBrush follows the data context's BorderFill through the gradient converter. If
            // a binding is already set, it is left in place.
            if (!BindingOperations.IsDataBound(this, property))
            {
                Binding newBinding = new Binding("BorderFill");
                newBinding.Converter = (IValueConverter)this.Resources["BrushToSerializableGradientConverter"];
                BindingOperations.SetBinding(this, property, newBinding);
            }

        }
    }
}
