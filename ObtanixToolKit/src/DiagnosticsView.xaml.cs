/*
 * Code-behind for the diagnostics window that keeps the diagnostics text box scrolled to its
 * newest text.
 */
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public partial class DiagnosticsView : CustomWindow
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change, so newly appended diagnostics stay in view.
            _diagnosticsTextBox.ScrollToEnd();
        }
    }
}
