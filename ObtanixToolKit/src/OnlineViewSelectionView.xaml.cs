/*
 * Code-behind for a dialog where the user picks an online view. Clicking OK or double-clicking a
 * list item both set DialogResult to true, which closes a window shown with ShowDialog.
 */
namespace Obtanix.ToolKit
{
    using System.Windows;
    using System.Windows.Input;

    using Obtanix.ToolKit.WpfUtility;

    public partial class OnlineViewSelectionView : CustomWindow
    {
        public OnlineViewSelectionView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
        }
    }
}
