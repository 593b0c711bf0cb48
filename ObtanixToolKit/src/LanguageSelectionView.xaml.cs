/*
 * Setting DialogResult to true in the OK handler closes the modally shown dialog and makes
 * ShowDialog return true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit
{
    public partial class LanguageSelectionView
    {
        public LanguageSelectionView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
