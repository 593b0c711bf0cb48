using System.Windows;

namespace Obtanix.ToolKit
{
    public partial class LocalizationView
    {
        public LocalizationView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
