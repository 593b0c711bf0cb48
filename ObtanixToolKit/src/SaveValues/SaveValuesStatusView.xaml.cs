using System.Windows;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Interaction logic for SaveValuesStatusView.xaml
    /// </summary>
    public partial class SaveValuesStatusView : CustomWindow
    {
        /// <summary>
        /// Button visibility and enabling follow the view model's State through the styles in the
        /// XAML.
        /// </summary>
        public SaveValuesStatusView()
        {
            InitializeComponent();
        }

        private void ContinueClick(object sender, RoutedEventArgs e)
        {
            bool commandExecuted;
            CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "ContinueWithEnableSaveValues", null, out commandExecuted);
        }

        /// <summary>
        /// OK closes the dialog as approved once the view model no longer reports a save in progress.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            bool canClose;
            CommandExecutionManager.TryExecuteCommand(DataContext, null, false, null, "CanCloseByOk", out canClose);
            if (canClose)
            {
                DialogResult = true;
            }
        }
    }
}
