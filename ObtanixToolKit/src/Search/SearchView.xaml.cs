/*
 * Code-behind for the search window. It focuses the search box and selects its text when the
 * window opens, and it runs the data context's commands by name through CommandExecutionManager:
 * Search when Enter is pressed, and NavigateToSearchResult when a result item is double-clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public partial class SearchView
    {
        public SearchView()
        {
            InitializeComponent();
            // Focusing and selecting all text lets typing replace any existing text straight away.
            _searchTextBox.Focus();
            _searchTextBox.SelectAll();
        }

        private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Enter searches for the box's text, gated by CanSearch, so a blank text is ignored.
            if (e.Key == Key.Enter)
            {
                bool handled = true;
                CommandExecutionManager.TryExecuteCommand(DataContext, _searchTextBox.Text, true, "Search", "CanSearch", out handled);
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on list items without content do nothing.
            if (((ListViewItem)sender).Content != null)
            {
                bool handled = true;
                // The parameter is null because the view model navigates to its
                // SelectedSearchResult, not to the item that was clicked.
                CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "NavigateToSearchResult", "CanNavigateToSearchResult", out handled);
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
