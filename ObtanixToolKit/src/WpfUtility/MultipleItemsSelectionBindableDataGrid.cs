/*
 * Data grid that copies its SelectedItems into a bindable SelectedItemsList, because the grid's
 * SelectedItems is not a dependency property. On each selection change the supplied list is
 * cleared and refilled in selection order. The grid never creates the list itself, so nothing is
 * copied while it is null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
    public class MultipleItemsSelectionBindableDataGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedItemsListProperty =
        DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(MultipleItemsSelectionBindableDataGrid), new PropertyMetadata(null));

        public MultipleItemsSelectionBindableDataGrid()
        {
            SelectionChanged += MultipleItemsSelectionBindableDataGrid_SelectionChanged;
        }

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        void MultipleItemsSelectionBindableDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The bound list must be writable. An observable collection reports a reset followed
            // by one add per selected item.
            if (SelectedItemsList != null)
            {
                SelectedItemsList.Clear();
                for (int i = 0; i < this.SelectedItems.Count; ++i)
                {
                    SelectedItemsList.Add(this.SelectedItems[i]);
                }
            }
        }
    }
}
