using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Wizard
{
    public partial class FileSelectionView : UserControl
    {
        /// <summary>
        /// XAML bindings expect Message, FileName, UseAsDefaultDirectory, ErrorImage and ErrorMessage from DataContext;
        /// Browse runs its ClickBrowseButton.
        /// </summary>
        public FileSelectionView()
        {
            InitializeComponent();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            bool executed;
            CommandExecutionManager.TryExecuteCommand(DataContext, null, true, "ClickBrowseButton", null, out executed);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
