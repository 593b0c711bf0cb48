using System.Windows;
using System.Windows.Controls;

using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public partial class ArrayGridEditView
    {
        /// <summary>
        /// Layout and the value text box are defined in the XAML.
        /// </summary>
        public ArrayGridEditView()
        {
            this.InitializeComponent();            
        }

        /// <summary>
        /// Closes the dialog only when the view model has written the new values.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ArrayGridEditViewModel;
            if (viewModel != null && viewModel.CanCommitAction() && viewModel.CommitAndCloseAction())
            {
                DialogResult = true;
            }
        }
    }
}
