/*
 * Code-behind for the options dialog. OK and list double-clicks are routed by name to methods on
 * the DataContext view model through CommandExecutionManager.
 */
namespace Obtanix.ToolKit
{
    using System.Windows;
    using System.Windows.Input;

    using Obtanix.ToolKit.WpfUtility;
    using Obtanix.ToolKit.WpfUtility.Commands;
    
    public partial class OptionsView : CustomWindow
    {
        public OptionsView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Writes the edited options back through the view model's SaveOptions before closing.
            bool commandExecuted = true;
            CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "SaveOptions", null, out commandExecuted);
            DialogResult = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on empty rows do nothing. The names passed here must match
            // OptionsViewModel's public ModifyFileLocation and CanModifyFileLocation methods, with
            // the second acting as the guard.
            if (((System.Windows.Controls.ListViewItem)sender).Content != null)
            {
                bool commandExecuted = true;
                CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "ModifyFileLocation", "CanModifyFileLocation", out commandExecuted);
            }
        }
    }
}
