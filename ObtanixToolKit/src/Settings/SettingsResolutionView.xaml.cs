/*
 * Code-behind for the settings resolution dialog; OK closes it with a true result.
 */
using System.Windows;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsResolutionView
    {
        public SettingsResolutionView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
