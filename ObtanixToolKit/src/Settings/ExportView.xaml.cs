using System.Windows;

namespace Obtanix.ToolKit.Settings
{
    public partial class ExportView
    {
        public ExportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepting only closes the dialog; the caller then reads the chosen format and file name.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
