/*
 * Copies margins from its Array1DViewModel onto the root grid and the identifier text block each
 * time the data context changes. The values are copied once rather than bound, so later margin
 * changes on the same view model show only after the data context is set again.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for Array1DView.xaml
    /// </summary>
    public partial class Array1DView : UserControl
    {
        public Array1DView()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(Array1DView_DataContextChanged);
        }

        private Array1DViewModel Array1DViewModel
        {
            // The cast throws InvalidCastException when the data context is of another type; a
            // null data context gives null.
            get { return (Array1DViewModel)DataContext; }
        }

        private void Array1DView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the data context is cleared there is no view model to copy margins from.
            if (Array1DViewModel == null)
                return;

            // Each edge of the grid margin comes from the matching view model property, and the
            // Label margin values go to the identifier text block.
            _rootGrid.Margin = new Thickness()
            {
                Left = Array1DViewModel.MarginLeft,
                Top = Array1DViewModel.MarginTop,
                Right = Array1DViewModel.MarginRight,
                Bottom = Array1DViewModel.MarginBottom
            };

            _identifierTextBlock.Margin = new Thickness()
            {
                Left = Array1DViewModel.LabelMarginLeft,
                Top = Array1DViewModel.LabelMarginTop,
                Right = Array1DViewModel.LabelMarginRight,
                Bottom = Array1DViewModel.LabelMarginBottom
            };
        }
    }
}
