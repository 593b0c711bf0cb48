/*
 * Code-behind for the partial settings creation dialog; clicking OK sets DialogResult to true,
 * which closes a window shown with ShowDialog.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Interaction logic for PartialSettingsCreationView.xaml
    /// </summary>
    public partial class PartialSettingsCreationView : CustomWindow
    {
        public PartialSettingsCreationView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
