/*
 * Code-behind for the dialog that edits a settings file's load message; the OK button only sets
 * DialogResult to true, which closes a window shown with ShowDialog.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Interaction logic for EditPartialSettingsFileLoadMessagePropertiesView.xaml
    /// </summary>
    public partial class EditPartialSettingsFileLoadMessagePropertiesView : CustomWindow
    {
        public EditPartialSettingsFileLoadMessagePropertiesView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
