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
        /// Accepting only closes the dialog; this view contains nothing else.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
