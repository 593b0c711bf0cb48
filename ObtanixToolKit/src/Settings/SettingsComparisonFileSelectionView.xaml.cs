/*
 * Code-behind for the comparison file selection window; clicking OK sets DialogResult to true,
 * which closes the modal dialog.
 */
using System.Windows;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsComparisonFileSelectionView : WpfUtility.CustomWindow
    {
        //Ctor
        public SettingsComparisonFileSelectionView()
        {
            InitializeComponent();
        }

        // Event Handlers
        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
